/*
 * Lives counter and next-life countdown in the HUD, read from SaveManager. Start fills in the
 * count once the save is ready. Each frame, the timer label refreshes when the whole-second count
 * changes, or on every frame while the timer is at zero with fewer than 4 lives. LoseLife
 * subtracts a life, refreshes both labels and plays the lose-life animation, whose end handler
 * restores the icon with a small scale bounce.
 */
using UnityEngine;
using System;
using Holoville.HOTween;

public class UILives : MonoBehaviourBase
{
    public UILabel timerLabel;
    public UILabel livesLabel;
    public Transform iconTransform;
    public Transform loseLifeTransform;
    public Transform loseLifeIcon;
    public float changeScale = 1.1f;
    public float tweenDuration = 0.2f;

    private int lastLifeCount;
    private int lastLifeSeconds = -1;

    void Start()
    {
		SaveManager.Instance.InvokeNowOrOnInitialize(() => UpdateLives(true));
    }
    
    void Update()
    {
        UpdateTimerLabel();
    }

    private void UpdateTimerLabel()
    {
        TimeSpan timeSpan = SaveManager.Instance.GetNextLifeTimeSpan();
        int totalTimeLeft = (int)timeSpan.TotalSeconds;
        if (totalTimeLeft != lastLifeSeconds || (totalTimeLeft == 0 && lastLifeCount < 4))
        {
            UpdateLives(false);

            string remainingTimeLabel;
            // At zero seconds with 4 lives the label reads the localized full text; otherwise it
            // shows minutes and padded seconds, e.g. 65 seconds shows 1:05.
            if (timeSpan.TotalSeconds == 0 && lastLifeCount == 4)
                remainingTimeLabel = Localization.Get("full");
            else
                remainingTimeLabel = String.Format("{0}:{1:D2}", timeSpan.Minutes, timeSpan.Seconds);

            timerLabel.text = remainingTimeLabel;
            lastLifeSeconds = totalTimeLeft;
        }
    }
	
    public void LoseLife() 
	{
        SaveManager.Instance.SubtractLife();
		UpdateLives(true);

		UpdateTimerLabel();
		PlayLoseLifeAnim();

    }

    public void PlayLoseLifeAnim()
    {
        loseLifeTransform.gameObject.SetActive(true);
        // Each tween is reset before playing, so the animation restarts from its beginning on
        // every lost life.
        loseLifeIcon.GetComponent<TweenColor>().ResetToBeginning();
        loseLifeIcon.GetComponent<TweenColor>().PlayForward();
        loseLifeIcon.GetComponent<TweenRotation>().ResetToBeginning();
        loseLifeIcon.GetComponent<TweenRotation>().PlayForward();
        loseLifeIcon.GetComponent<TweenPosition>().ResetToBeginning();
        loseLifeIcon.GetComponent<TweenPosition>().PlayForward();
        iconTransform.gameObject.SetActive(false);
    }

    public void OnLoseLifeIconFinished()
    {
        iconTransform.gameObject.SetActive(true);
        loseLifeTransform.gameObject.SetActive(false);

        ScaleIcon();
    }

    void ScaleIcon()
    {
        // The icon starts at changeScale and tweens to one, giving a quick shrink bounce that also
        // runs when time is scaled.
        iconTransform.localScale = new Vector3(changeScale, changeScale, changeScale);

        TweenScale ts = TweenScale.Begin(iconTransform.gameObject, tweenDuration, Vector3.one);
        ts.method = UITweener.Method.EaseInOut;
        ts.ignoreTimeScale = true;
    }

    void UpdateLives(bool force)
    {
        int lives = SaveManager.Instance.GetLifeCount();
        if (force || lives != lastLifeCount)
        {
            livesLabel.text = lives.ToString();
            lastLifeCount = lives;
        }
    }
}
