/*
 * Shows an in-level potion button with the saved count, reporting a valid click when stock remains
 * or opening the potion shop at zero. Counts are read from and written to the save manager, and
 * ConsumeOne rereads the saved count before spending one, so the field is only a cached copy.
 * Purchases refresh the count a frame later and flash the label when the bought item matches this
 * potion. Highlight draws a circle and can play a hand tween that moves in, pauses and moves back.
 */
using UnityEngine;
using System.Collections;
using SIS;
using Holoville.HOTween;

public class PotionButton : MonoBehaviourBase 
{
	/// <summary>
	/// open is true when a purchase prompt opens and false when it closes; purchased tells whether
	/// the player confirmed.
	/// </summary>
	public delegate void OnPurchaseDelegate( PotionButton potion, bool open, bool purchased );
	public delegate void OnValidClickDelegate( PotionButton button );

	public event OnPurchaseDelegate OnPurchaseDialog;
	public event OnValidClickDelegate OnValidClick;

	public UISprite iconSprite;
	public UISprite bgSprite;
	public UILabel countLabel;

	public PotionType potionType;

	public Color baseColor;
	public GameObject highlightCirclePrefab;
	private UIHighlightCircle highlightCircle;

	public float iconIntensity = 1.5f;

	private int count;

	public UISprite handSprite;
	public Vector3 fingerMoveFrom;
	public float fingerStayTime = 0.5f;
	public float fingerMoveTime = 2.0f;

	public Tweener handTween;
	
	void Start()
	{
		UpdatePotion();
		if( handSprite != null )
		{
			handSprite.gameObject.SetActive( false );
		}
	}

	void OnEnable()
	{
		IAPManager.purchaseSucceededEvent += HandleSuccessfulPurchase;
	}
	
	void OnDisable()
	{
		IAPManager.purchaseSucceededEvent -= HandleSuccessfulPurchase;
	}

	public void OnClick()
	{
		// Uses the count cached by the last UpdatePotion or ConsumeOne.
		if( count > 0 )
		{
			if( OnValidClick != null )
			{
				OnValidClick( this );
			}
		}
		else 
		{
			if( OnPurchaseDialog != null )
			{
				OnPurchaseDialog( this, true, false );
			}
			Singleton<Shop>.Instance.OpenTab( Shop.Tab.Potions );
		}
	}

	public int GetReviveSeconds()
	{
		// ReviveStrong gives 30 seconds, or 40 with HeavyTunic purchased; any other type logs an
		// error and returns -1.
		int secondsOfRevive = -1;
		switch( potionType )
		{
		case PotionType.ReviveStrong:
			secondsOfRevive = 30;
			break;
		default:
			Debug.LogError( "There is not a revive value for potion type " + potionType );
			return -1;
		}
		if( DBManager.isPurchased( "HeavyTunic" ) == true )
		{
			secondsOfRevive += 10;
		}
		return secondsOfRevive;
	}

	void OnLikeToPurchase( bool confirmed )
	{
		if( confirmed )
		{
			Singleton<Shop>.Instance.OpenTab( Shop.Tab.Potions );
		}
		if( OnPurchaseDialog != null )
		{
			OnPurchaseDialog( this, false, confirmed );
		}
	}

	void HandleSuccessfulPurchase( string id )
	{
		//Sometimes the purchase is applied after the callback is invoked, so we have to delay the callback.
		StartCoroutine( DelayHandleSuccessfulPurchase( id ) );

	}

	System.Collections.IEnumerator DelayHandleSuccessfulPurchase( string id )
	{
		//As far as I could tell it is good enough to delay one frame.
		yield return null;
		UpdatePotion();

		// Product ids are the enum name plus Potion, so a ReviveStrong button matches
		// ReviveStrongPotion.
		if( id == potionType.ToString() + "Potion" )
		{
			FlareCountLabel();
		}
	}
	
	void SaveCount()
	{
		SingletonPersistent<SaveManager>.Instance.SetPotionCount( potionType, count );
	}
	
	public bool ConsumeOne()
	{
		// Rereading the saved count keeps a stale cached count from spending a potion that is no
		// longer saved.
		count = SingletonPersistent<SaveManager>.Instance.GetPotionCount( potionType );
		if( count <= 0 )
		{
			return false;
		}
		
		count--;
		SaveCount();
		UpdatePotion();
		return true;
	}
	
	public void UpdatePotion()
	{
		count = SingletonPersistent<SaveManager>.Instance.GetPotionCount( potionType );
		Color bgColor = baseColor;
		
		// The icon and the count label share one color derived from the base color and
		// iconIntensity.
		Color iconColor = MultiplyColor( iconIntensity, bgColor );
		iconSprite.color = iconColor;
		
		// A count of zero or less shows a plus sign in place of a number.
		countLabel.text = count > 0 ? count.ToString() : "+";
		countLabel.color = iconColor;

		bgSprite.color = bgColor;		
	}

	public void Highlight( bool highlightActive  )
	{
		Color iconColor = MultiplyColor( iconIntensity, baseColor );
		// The previous circle is passed in and the returned one kept, so each call works on the
		// circle left by the call before.
		highlightCircle = UIHighlightCircle.CreateAndShow( highlightCircle, highlightCirclePrefab, gameObject, highlightActive, iconColor );

		// The finger animation plays only when highlighting, and only with a hand sprite.
		if( highlightActive && handSprite != null )
		{
			StartCoroutine( PlayFingerCoroutine() );
		}
	}
	
	System.Collections.IEnumerator PlayFingerCoroutine()
	{
		handSprite.gameObject.SetActive( true );
		handTween = HOTween.From( handSprite.transform, fingerMoveTime, new TweenParms()
			.Prop( "localPosition", fingerMoveFrom )
			.Ease( EaseType.EaseInOutCubic )
		                                          );
		// With the defaults the hand moves in for 2 s, holds 0.5 s and moves back for 2 s, hiding
		// 4.5 s after it starts.
		yield return new WaitForSeconds( fingerMoveTime + fingerStayTime );		
		handTween = HOTween.To( handSprite.transform, fingerMoveTime, new TweenParms()
			.Prop( "localPosition", fingerMoveFrom )
			.Ease( EaseType.EaseInOutCubic )
		                                          );
		
		yield return new WaitForSeconds( fingerMoveTime );		
		handSprite.gameObject.SetActive( false );

	}
	
	void FlareCountLabel()
	{
		Color iconColor = MultiplyColor( iconIntensity, baseColor );
		highlightCircle = UIHighlightCircle.CreateOneShot( highlightCirclePrefab, countLabel.gameObject, iconColor );
		
	}
}
