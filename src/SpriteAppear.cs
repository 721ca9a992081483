/*
 * Shows a sprite with a HOTween scale and fade, then hides or destroys it. PlayForward settles it
 * in from large and clear, PlayReverse sends it back out the same way, and both schedule
 * DisableDelayed.
 */
using UnityEngine;
using Holoville.HOTween;

public class SpriteAppear : SpriteBase
{
	public bool destroyWhenFinished = false;

	private bool isStarted = false;
	private Color baseColor;
	private Vector3 baseScale;

	public float transitionDuration = 0.75f;
	public float showDuration = 1.0f;
	public float largeScale = 1.5f;

	private Tweener tweener;

	void Start()
	{
		// Base color and scale are captured once, so every later play returns to those first
		// values.
		if (isStarted) return;

		sprite = Sprite;
		baseColor = sprite.color;
		baseScale = sprite.scale;

		isStarted = true;
	}

	void Rewind()
	{
		// Killing the tween and cancelling the pending disable lets a new play interrupt the
		// previous one without the sprite being hidden early.
		if (tweener != null) tweener.Kill();
		sprite.scale = baseScale;
		sprite.color = baseColor;
		gameObject.SetActive(true);
		CancelInvoke();
	}

	public void PlayForward()
	{
		if (!isStarted) Start();

		Rewind();
		tweener = HOTween.From(sprite, transitionDuration, new TweenParms()
			.Prop("scale", baseScale * largeScale)
			.Prop("color", new Color(baseColor.r, baseColor.g, baseColor.b, 0))
			.Ease(EaseType.EaseOutCubic));

		// With the defaults the sprite goes away 1.75 seconds after the call; PlayReverse waits
		// only for the 0.75 transition.
		Invoke(DisableDelayed, transitionDuration + showDuration);
	}

	public void PlayReverse()
	{
		if (!isStarted) Start();

		Rewind();
		tweener = HOTween.To(sprite, transitionDuration, new TweenParms()
			.Prop("scale", baseScale * largeScale)
			.Prop("color", new Color(baseColor.r, baseColor.g, baseColor.b, 0))
			.Ease(EaseType.EaseOutCubic));

		Invoke(DisableDelayed, transitionDuration);
	}

	void DisableDelayed()
	{
		if (destroyWhenFinished)
		{
			GameManager.Destroy(this.gameObject);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
