/*
 * A countdown button for a free coin gift that becomes ready a fixed delay after the last gift was
 * taken. The next gift time is computed once SaveManager is initialised. Update then counts down
 * on the label until that time passes. A click either grants coins and restarts the timer, or
 * shows a wait message. After a gift, a push notification may be sent or offered, depending on
 * saved player settings.
 */
using System;
using UnityEngine;

public class UITimedGiftButton : MonoBehaviourBase {

	public UILabel giftLabel;
	public Transform iconTransform;
	public GameObject starRevealPrefab;

	private bool isGiftReady;
	private DateTime nextGiftTime;
	private bool isStarted;

	public bool IsGiftReady {
		get { 
			// Runs Start and Update on demand, so the answer is current even before Unity has
			// called them.
			if (!isStarted) Start();
			Update();
			return isGiftReady;
		}
	}

	public void Start() {
		if (isStarted) return;
		// Reading the last gift time is deferred until SaveManager can provide it.
		SingletonPersistent<SaveManager>.Instance.InvokeNowOrOnInitialize(InitNextGiftTime);
		isStarted = true;
	}

	private void InitNextGiftTime() {
		int delayMinutes = 120;
		if (SIS.DBManager.isPurchased("JewelBelt")) {
			// The purchase halves the delay, so 120 minutes become 60.
			delayMinutes = (int)(delayMinutes * 0.5f);
		}
		nextGiftTime = SingletonPersistent<SaveManager>.Instance.LastTimedGiftTime.AddMinutes(delayMinutes);
	}
	
	void OnClick() {
		if (isGiftReady) {
			AcceptGift();
		} else {
			Singleton<UIMessageBox>.Instance.Show(Localization.Get("wait for gift"), true, false, null);
		}
	}
	
	void SetGiftReady(bool isReady) {
		isGiftReady = isReady;
		if (isReady) {
			giftLabel.text = Localization.Get("free gift");
		}
	}
	
	public void Update() {
		// Once the gift is ready, checks stop and the label keeps the free gift text until the
		// gift is accepted. Until InitNextGiftTime runs, nextGiftTime holds the earliest DateTime,
		// so the first check finds the gift ready.
		if (!isGiftReady) {
			DateTime now = UnbiasedTime.Instance.Now();
			if (now > nextGiftTime) {
				SetGiftReady(true);
			} else {
				TimeSpan timeRemaining = nextGiftTime - now;
				string timeStr;
				if ((int)timeRemaining.TotalHours == 0) {
					// Under an hour the label shows m:ss, such as 5:07; otherwise it shows
					// h:mm:ss, such as 1:02:03.
					timeStr = string.Format("{0}:{1:D2}", timeRemaining.Minutes, timeRemaining.Seconds);
				} else {
					timeStr = string.Format("{0}:{1:D2}:{2:D2}", timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds);
				}
				string text = Localization.Get("next gift");
				text = text.Replace("TTT", timeStr);
				giftLabel.text = text;
			}
		}
	}

	private void AcceptGift() {
		ShowEarnedGift();
		SetGiftReady(false);
		// The new last gift time must be stored before InitNextGiftTime, which builds the next
		// time from it.
		SingletonPersistent<SaveManager>.Instance.LastTimedGiftTime = UnbiasedTime.Instance.Now();
		SingletonPersistent<PlayerData>.Instance.Save();

		InitNextGiftTime();

		if (SingletonPersistent<PlayerData>.Instance.IsValidAge) {
			if (SingletonPersistent<PlayerData>.Instance.SavedData.doPushNotification) { // push notifications enabled
				SingletonPersistent<PushManager>.Instance.SendTimedGiftPush();
			}
			// The offer is made only once, because OfferPushNotification raises this count and
			// saves it.
			if (SingletonPersistent<PlayerData>.Instance.SavedData.pushNotificationOfferCount < 1) {
				Invoke(OfferPushNotification, 2f);
			}
		}
	}

	private void OfferPushNotification() {
		Singleton<UIMessageBox>.Instance.Show(Localization.Get("push notice"), true, false, null);
		SingletonPersistent<PlayerData>.Instance.SavedData.pushNotificationOfferCount++;
		SingletonPersistent<PlayerData>.Instance.Save();
	}

	private void ShowEarnedGift() {
		GameManager g = Singleton<GameManager>.Instance;
		GemReveal r = g.InstantiateDynamic(starRevealPrefab, iconTransform.position+new Vector3(0,0,-2), Quaternion.identity).GetComponent<GemReveal>();
		r.DoReveal(SingletonPersistent<Constants>.Instance.GetMagicColor(MagicColor.Yellow));
		AudioController.Play("CollectCoin");

		// Raising the random value to timedGiftCoinRewardExp skews the reward, and an exponent
		// above 1 pulls it toward the minimum.
		float rn = Mathf.Pow(UnityEngine.Random.value, SingletonPersistent<LevelData>.Instance.timedGiftCoinRewardExp);
		// The +1 lets truncation reach the maximum: a min of 10, max of 20, exponent of 2 and
		// random value of 0.5 give rn 0.25, a Lerp of 12.75 and a reward of 12.
		int reward = (int)Mathf.Lerp(SingletonPersistent<LevelData>.Instance.timedGiftCoinRewardMin, SingletonPersistent<LevelData>.Instance.timedGiftCoinRewardMax+1f, rn );
		if (SingletonPersistent<StageData>.Instance.IsScoringLevel) {
			// Funds go up only on scoring levels, but AddToCoinsWithLabel is called either way.
			SIS.DBManager.IncreaseFunds("coins", reward);
		}
		Singleton<ScoreManager>.Instance.AddToCoinsWithLabel(reward, iconTransform);
	}
}
