/*
 * Runs a reward button that plays an interstitial ad once per Activate and, when the ad closes,
 * shows a reveal effect and grants coins. A click disables the UI and marks the reward earned
 * before showing the ad, and the ad manager's hidden event re-enables the UI and starts the reward
 * coroutine.
 */
using UnityEngine;
using System.Collections;

public class UIAdvertiseButton : MonoBehaviourBase 
{
	public float revealTime = 0.1f;

	public Transform iconTransform;
	public GameObject starRevealPrefab;
	public Transform earnedIcon;
	private int rewardCoinCount;
	private bool isEarned;

	public int RewardCoinCount{ set{ rewardCoinCount = value; } }

	void OnEnable()
	{
		SingletonPersistent<AppLovinManager>.Instance.onEventReceived += OnAppLovingEventReceived;
	}
	
	void OnDisable()
	{
		SingletonPersistent<AppLovinManager>.Instance.onEventReceived -= OnAppLovingEventReceived;
	}

	public bool IsAdReady()
	{
		return AppLovin.HasPreloadedInterstitial();
	}

	/// <summary>
	/// Clears the earned flag so each activation allows one ad; the reward amount is set here or
	/// through RewardCoinCount.
	/// </summary>
	public void Activate( int rewardCoinCountParm )
	{
		gameObject.SetActive( true );
		rewardCoinCount = rewardCoinCountParm;
		SetEarned( false );
	}

	void OnClick()
	{
		if( ! isEarned )
		{
			MyNGUITools.UISetActive( false );

			SetEarned( true );
			AppLovin.ShowInterstitial();
		}
	}

	void SetEarned( bool earned )
	{  
		isEarned = earned;
		if( earnedIcon != null )
		{
			earnedIcon.gameObject.SetActive( isEarned );
		}
	}

	void OnAppLovingEventReceived(string ev) 
	{
		if (ev.Contains("DISPLAYEDINTER"))
		{
		}
		else if (ev.Contains("HIDDENINTER"))
		{
			MyNGUITools.UISetActive( true );
			StartCoroutine( ShowEarnedCoins() );
		}
	}

	System.Collections.IEnumerator ShowEarnedCoins()
	{
		yield return new WaitForSeconds( revealTime );
		GemReveal starReveal = Singleton<GameManager>.Instance.InstantiateDynamic( starRevealPrefab, iconTransform.position + new Vector3( 0, 0, - 2 ), Quaternion.identity ).GetComponent<GemReveal>();
		starReveal.DoReveal( SingletonPersistent<Constants>.Instance.GetMagicColor( MagicColor.Yellow ) );
		AudioController.Play( "CollectCoin" );

		// A reward of 50 becomes 100 with FlowerBrooch; funds are saved only on scoring levels,
		// but the score label adds the coins either way.
		int coins = rewardCoinCount;

		if( SIS.DBManager.isPurchased( "FlowerBrooch" ) )
		{
			coins *= 2;
		}

		if( SingletonPersistent<StageData>.Instance.IsScoringLevel )
		{
			SIS.DBManager.IncreaseFunds( "coins", coins );
		}
		Singleton<ScoreManager>.Instance.AddToCoinsWithLabel( coins, iconTransform );
	}
}
