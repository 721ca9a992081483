/*
 * Runs a pre-level potion toggle: a click with stock flips the selection, a click at zero offers
 * the shop, and Disable hides it and blocks clicks. UpdatePotion rereads the saved count, swaps
 * the count label for a selected marker, and tweens the scale only when the selection changed
 * since the last call. It first runs once the save manager is ready and again a frame after any
 * purchase.
 */
using UnityEngine;
using System.Collections;
using SIS;

public class PotionSelectButton : MonoBehaviourBase 
{
	public UILabel countLabel;
	public UISprite selectedSprite;
	public PotionType potionType;
	public bool Selected{ get { return selected; } }
	private bool isDisabled;	
	private bool lastSelected;
	private bool selected;
	private int count;
	public float selectScale = 1.1f;

	void Start()
	{
		SingletonPersistent<SaveManager>.Instance.InvokeNowOrOnInitialize( UpdatePotion );
	}

	void OnEnable()
	{
		IAPManager.purchaseSucceededEvent += HandleSuccessfulPurchase;
	}
	
	void OnDisable()
	{
		IAPManager.purchaseSucceededEvent -= HandleSuccessfulPurchase;
	}

	public void Disable()
	{
		isDisabled = true;
		gameObject.SetActive( false );
	}

	public void OnClick()
	{
		if( isDisabled )
		{
			return;
		}

		// Selecting neither reserves nor spends a potion; the count only gates the toggle.
		if( count > 0 )
		{
			selected = ! selected;
			UpdatePotion();
		}
		else 
		{
			Singleton<UIMessageBox>.Instance.Show( Localization.Get( "more potion" ), true, true, OnLikeToPurchase );
		}
	}

	void OnLikeToPurchase( bool confirmed )
	{
		if( confirmed )
		{
			Singleton<Shop>.Instance.OpenTab( Shop.Tab.Potions );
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
	}

	public void UpdatePotion()
	{
		count = SingletonPersistent<SaveManager>.Instance.GetPotionCount( potionType );
		selectedSprite.gameObject.SetActive( selected );
		countLabel.gameObject.SetActive( ! selected );
		if( ! selected )
		{
			countLabel.text = count > 0 ? count.ToString() : "+";
		}
		// Selecting with selectScale 1.1 tweens to 1.1 over 0.1 s; repeated refreshes with no
		// change start no new tween.
		if( lastSelected != selected )
		{
			float scale = selected ? selectScale : 1.0f;
			TweenScale.Begin( gameObject, 0.1f, new Vector3( scale, scale, scale ) );
			lastSelected = selected;
		}
	}
}
