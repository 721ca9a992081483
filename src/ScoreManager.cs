/*
 * Shows the coin and gem totals in the UI, read from SIS.DBManager funds once cloud data is ready
 * and again after each successful purchase. Start runs its setup once, guarded by started, and the
 * count properties and Add methods call it first so they work even before Unity starts the object.
 * Fund changes animate through the CountTo coroutine, which feeds UpdateScore; UpdateScore
 * rewrites a label only when its value changed or a force flag is set, and can pulse its scale.
 */
using UnityEngine;
using System.Collections;

using Holoville.HOTween;

public class ScoreManager : Singleton<ScoreManager> {
	public UILabel coinLabel;
	public Transform coinTransform;
	int coinCount = 0;
	public UILabel gemLabel;
	public Transform gemTransform;
	int gemCount = 0;
	
	bool started = false;
	
	public float countToDuration = 1.0f;
	Coroutine countTo;
	
	/// <summary>
	/// With -1 here, any other count counts as a change on the first UpdateScore call.
	/// </summary>
	int lastCoinCount = -1;
	int lastGemCount = -1;
	public float changeScale = 1.1f;
	public float tweenDuration = 0.2f;
	/// <summary>
	/// Taken from the world position in Awake, before StartSingleton runs, and written back as the
	/// local Z in Start.
	/// </summary>
	float scoreOffsetZ = -1.0f;
	
	public GameObject scoreCoinPrefab;
	public GameObject scoreGemPrefab;
	public float labelAnimOffset = 40.0f;
	public float labelDuration = 1.0f;
	public int minCountAnimAmount = 2;
	
	public Transform circleSheenRotator;
	public Transform circleSheen;
	float circleSheenOffset = 0.0f;
	float circleSheenRot1 = 0.0f;
	float circleSheenTxRot1 = 0.0f;
	
	void Awake() {
		scoreOffsetZ = transform.position.z;
	}
	
	// Use this for initialization
	void Start () {
		if (Singleton<ScoreManager>.Instance != instance) {
			GameManager.Destroy(gameObject);
			return;
		}
		
		if (!started) {
			MyNGUITools.StartSingleton(transform, SingletonPersistent<Constants>.Instance.UILayerIndex);
			
			// Workaround for otherwise some Z position error occuring on webgl load
			Vector3 pos = transform.localPosition;
			pos.z = scoreOffsetZ;
			transform.localPosition = pos;
			
			// StartAfterCloud runs at once if SaveManager's cloud load has already finished, and
			// otherwise waits for it; the same delegate is not queued twice.
			SingletonPersistent<SaveManager>.Instance.InvokeNowOrOnInitialize(StartAfterCloud);
			
			SIS.IAPManager.purchaseSucceededEvent += HandleSuccessfulPurchase;
			
			circleSheenOffset = circleSheen.localPosition.x;
			
			started = true;
		}
	}
	
	void StartAfterCloud() {
		coinCount = (int)SIS.DBManager.GetFunds("coins");
		gemCount = (int)SIS.DBManager.GetFunds("gems");
		// Both labels are forced so they are written on first load, without a scale pulse.
		UpdateScore(false, true, true);
	}
	
	void OnDestroy() {
		SIS.IAPManager.purchaseSucceededEvent -= HandleSuccessfulPurchase;
	}
	
	void HandleSuccessfulPurchase(string s) {
		UpdateFromSISFunds();
	}
	
	public void UpdateFromSISFunds() {
		// Only one count may run at a time; the new one starts from whatever intermediate count
		// the old one reached.
		if (countTo != null) {
			StopCoroutine(countTo);
		}
		// When the object is inactive, no coroutine is started and the shown counts stay as they
		// were.
		if (gameObject.activeInHierarchy) {
			countTo = StartCoroutine(CountTo(SIS.DBManager.GetFunds("coins"), SIS.DBManager.GetFunds("gems")));
		}
	}
	
	IEnumerator CountTo(int coinTarget, int gemTarget) {
		int coinStart = coinCount;
		int gemStart = gemCount;
		
		float startTime = Time.realtimeSinceStartup;
		float endTime = startTime + countToDuration;
		
		// Animate the count change if it is above minCount
		if (Mathf.Abs(coinTarget - coinStart) > minCountAnimAmount ||
			Mathf.Abs(gemTarget - gemStart) > minCountAnimAmount) {
			
			float timer = startTime;
			while (timer < endTime) {
				// Progress runs on real time, so counting continues while timeScale is 0; with a 1
				// second duration at 0.5 seconds, 100 to 200 coins shows 150.
				float progress = Mathf.InverseLerp(startTime, endTime, timer);
				
				coinCount = (int)Mathf.Lerp(coinStart, coinTarget, progress);
				gemCount = (int)Mathf.Lerp(gemStart, gemTarget, progress);
				UpdateScore(false, false, false);
				
				yield return null;
				timer = Time.realtimeSinceStartup;
			}
		}
		coinCount = coinTarget;
		gemCount = gemTarget;
		// The scale pulse and forced label write apply only to a currency whose target differs
		// from where the count started.
		UpdateScore(true, coinTarget != coinStart, gemTarget != gemStart);
	}
	
	public int CoinCount {
		get {
			if (!started) {
				Start();
			}
			return coinCount;
		}
		set {
			if (!started) {
				Start();
			}
			coinCount = value;
			// The scale pulse runs only if the new value differs from the last one shown.
			UpdateScore(true, false, false);
		}
	}
	
	public int GemCount {
		get {
			if (!started) {
				Start();
			}
			return gemCount;
		}
		set {
			if (!started) {
				Start();
			}
			gemCount = value;
			UpdateScore(true, false, false);
		}
	}
	
	public void AddToCoinsWithLabel(int addCoins, Transform targetTransform) {
		if (!started) {
			Start();
		}
		GameObject instance = NGUITools.AddChild(targetTransform.gameObject, scoreCoinPrefab);
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localScale = scoreCoinPrefab.transform.localScale;
		instance.transform.rotation = Quaternion.identity; // For animating 3D coin
		
		// The spawned label rises by labelAnimOffset from where it was placed, over labelDuration.
		HOTween.To(instance.transform, labelDuration, new TweenParms().Prop("localPosition", new Vector3(0.0f, labelAnimOffset, 0.0f), true).Ease(EaseType.EaseOutCubic));
		
		instance.transform.Find("Label").GetComponent<UILabel>().text = addCoins.ToString();
		
		// Going through the property updates the label and pulses it.
		CoinCount += addCoins;
	}
	
	public void AddToGemsWithLabel(int addGems, Transform targetTransform) {
		if (!started) {
			Start();
		}
		GameObject instance = NGUITools.AddChild(targetTransform.gameObject, scoreGemPrefab);
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localScale = scoreGemPrefab.transform.localScale;
		
		HOTween.To(instance.transform, labelDuration, new TweenParms().Prop("localPosition", new Vector3(0.0f, labelAnimOffset, 0.0f), true).Ease(EaseType.EaseOutCubic));
		
		instance.transform.Find("Label").GetComponent<UILabel>().text = addGems.ToString();
		
		GemCount += addGems;
	}
	
	void UpdateScore(bool doScaleTween, bool forceCoin, bool forceGem) {
		if (forceCoin || coinCount != lastCoinCount) {
			if (doScaleTween) {
				coinTransform.localScale = new Vector3(changeScale, changeScale, changeScale);
				TweenScale ts = TweenScale.Begin(coinTransform.gameObject, tweenDuration, Vector3.one);
				ts.method = UITweener.Method.EaseInOut;
				ts.ignoreTimeScale = true; // Occurring on mission complete
			}
			coinLabel.text = coinCount.ToString();
			lastCoinCount = coinCount;
		}
		if (forceGem || gemCount != lastGemCount) {
			if (doScaleTween) {
				gemTransform.localScale = new Vector3(changeScale, changeScale, changeScale);
				TweenScale ts = TweenScale.Begin(gemTransform.gameObject, tweenDuration, Vector3.one);
				ts.method = UITweener.Method.EaseInOut;
			}
			gemLabel.text = gemCount.ToString();
			lastGemCount = gemCount;
		}
	}
	
	public void OnScorePressed() {
		Singleton<Shop>.Instance.ToggleOpen(false, Shop.Tab.Character);
	}

	public void Show() {
	}

	public void Update() {
		// Circle Sheen
		circleSheenRot1 += 0.314f * Time.deltaTime;
		// The phase grows by 0.314 per second, so the sheen swings between -540 and 540 degrees
		// about once every 20 seconds.
		float circleSheenRot2 = 540.0f * Mathf.Sin(circleSheenRot1);
		circleSheenRotator.localRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, circleSheenRot2));
		
		circleSheenTxRot1 += 0.3862200f * Time.deltaTime;
		// The sheen slides between minus and plus its starting X, captured in Start, about once
		// every 16 seconds.
		float circleSheenOffsetLocal = circleSheenOffset * Mathf.Sin(circleSheenTxRot1);
		circleSheen.localPosition = new Vector3(circleSheenOffsetLocal, 0.0f, 0.0f);
	}
}
