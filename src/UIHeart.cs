/*
 * A heart whose background and foreground fill amounts show capacity and filled share. On Start it
 * grows to 1.2 times its size and back once.
 */
using UnityEngine;
using Holoville.HOTween;

public class UIHeart : MonoBehaviourBase
{
    public UISprite fgSprite;
    public UISprite bgSprite;

    public float Capacity
    {
        set { bgSprite.fillAmount = value; }
    }

    public float Filled
    {
        set { fgSprite.fillAmount = value; }
    }

    // Use this for initialization
    void Start()
    {
        HOTween.To(transform, 0.5f, new TweenParms().Prop("localScale", new Vector3(1.2f, 1.2f, 1.2f)).Loops(2, LoopType.Yoyo).Ease(EaseType.EaseInOutCubic));
    }
}
