/*
 * Plays the named audio clip when the button event matching the chosen trigger arrives, and only
 * while the component is enabled.
 */
using UnityEngine;

// Placed on a UIButton to play sounds on different button events.
public class UIButtonACSound : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
	}

	public Trigger trigger = Trigger.OnClick;
	public string audioClip = "ButtonBlip";

	void OnHover(bool isOver) {
        // Hover covers both enter and leave: isOver true matches OnMouseOver, false matches
        // OnMouseOut.
        if (enabled && (isOver && trigger == Trigger.OnMouseOver || !isOver && trigger == Trigger.OnMouseOut))
        {
            AudioController.Play(audioClip);
        }
    }

    void OnPress (bool isPressed)
    {
        if (enabled && (isPressed && trigger == Trigger.OnPress || !isPressed && trigger == Trigger.OnRelease))
        {
            AudioController.Play(audioClip);
        }
	}

	void OnClick ()
	{
	    if (enabled && trigger == Trigger.OnClick)
	    {
            AudioController.Play(audioClip);
	    }
	}

}
