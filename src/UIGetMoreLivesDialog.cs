/*
 * Dialog offering to refill lives for 2 gems while showing the countdown to the next life. Show
 * plays the open animation and stores the callback. While visible, the label refreshes only when
 * the whole-second count changes, and the dialog closes itself once a life exists. Cancelling
 * reports false to the callback and closing after a refill reports true; without enough gems, a
 * message box offers to open the gem shop instead.
 */
using UnityEngine;
using System;
using SIS;

public class UIGetMoreLivesDialog : MonoBehaviourBase
{
    public UILabel timerLabel;
    public UILabel costLabel;

    private bool isVisible;
    private int lastLifeCount;
    private int lastLifeSeconds = -1;

    public UIMessageBoxContainer.Callback _callback;

    void Start()
    {
        UpdateTimerLabel();

        costLabel.text = 2.ToString();
    }

    void Update()
    {
        UpdateTimerLabel();
    }

    private void UpdateTimerLabel()
    {
        if (isVisible)
        {
            TimeSpan timeSpan = SaveManager.Instance.GetNextLifeTimeSpan();
            // lastLifeSeconds starts at -1, so the first visible check always writes the label;
            // after that the label changes once per whole second.
            if ((int)timeSpan.TotalSeconds != lastLifeSeconds)
            {
                // Close window if we got a life
				if(SaveManager.Instance.GetLifeCount() > 0) {
					OnCancel();
				}
                String remainingTimeLabel;
                // Otherwise the label shows minutes and two-digit seconds, e.g. 125 seconds left
                // shows 2:05.
                if (timeSpan.TotalSeconds == 0 && lastLifeCount == 4)
                    remainingTimeLabel = Localization.Get("full");
                else
                    remainingTimeLabel = String.Format("{0}:{1:D2}", timeSpan.Minutes, timeSpan.Seconds);

                timerLabel.text = remainingTimeLabel;
                lastLifeSeconds = (int)timeSpan.TotalSeconds;
            }
        }
    }

    public void Show(UIMessageBoxContainer.Callback callback)
    {
        isVisible = true;
        NGUITools.SetActive(gameObject, true);
        _callback = callback;
        ActiveAnimation.Play(GetComponent<Animation>(), "GetMoreLivesDialogAnim", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
    }
	
    public void RefillPressed()
    {
		int gems = DBManager.GetFunds("gems");
		// The refill price is 2 gems, matching the cost label set in Start.
		if(gems >= 2) {
			DBManager.SetFunds("gems", gems - 2);
			SaveManager.Instance.FillLives();
			UnityEngine.Analytics.Analytics.CustomEvent("Purchase", new System.Collections.Generic.Dictionary<string, object> { {"item", "RefillLives"} });
			// Closing this way reports true to the stored callback, unlike OnCancel.
			CloseAfterPurchase();
		} else {
            Singleton<UIMessageBox>.Instance.Show(Localization.Get ("need more gems"), true, true, PurchaseGemsToContinue);
		}
    }

    void PurchaseGemsToContinue(bool doPurchase)
    {
        if (doPurchase)
        {
            Singleton<Shop>.Instance.OpenGemTab();
        }
    }

    public void OnCancel()
    {
		isVisible = false;
        // Reverse playback with DisableAfterReverse turns the dialog off when the animation ends.
        ActiveAnimation.Play(GetComponent<Animation>(), null, AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
        if (_callback != null)
        {
            _callback(false);
        }
    }

    private void CloseAfterPurchase()
    {
		isVisible = false;
        ActiveAnimation.Play(GetComponent<Animation>(), null, AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
        if (_callback != null)
        {
            _callback(true);
        }
    }
}
