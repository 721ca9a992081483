/*
 * Runs the menu settings panel: a menu button shows or hides the settings buttons, an info button
 * opens the credits, and an achievements button opens the platform's achievements UI. Each toggle
 * changes the player-data singleton, saves it at once, and repaints the icons from the singleton's
 * saved data. Both child groups start hidden.
 */
using UnityEngine;

public class SettingsMenuPanel : MonoBehaviourBase
{
	public Color disableColorFg = new Color( 1.0f, 0.2f, 0.05f, 1.0f );
	public Color enableColorFg = new Color( 0.7f, 1.0f, 0.1f );

	public Transform sfxButton;
	public Transform musicButton;
	public Transform pushNotificationButton;
	public Transform pushCancelIcon;

	/// <summary>
	/// Records whether the buttons are shown so OnMenuClick can flip it; after Start only
	/// ActivateMenu changes it.
	/// </summary>
	private bool isActive;
	public Transform buttonsParent;
	public Transform creditsParent;

	void Start()
	{
		UpdateButtons();
		buttonsParent.gameObject.SetActive( false );
		creditsParent.gameObject.SetActive( false );
		isActive = false;
	}

	void UpdateButtons()
	{
		if( SingletonPersistent<PlayerData>.Instance.SavedData.musicEnabled ){	SetButtonSpriteColor( musicButton, enableColorFg, "MusicOn" );	}
		else 																{	SetButtonSpriteColor( musicButton, disableColorFg, "MusicOff" );	}
		if( SingletonPersistent<PlayerData>.Instance.SavedData.sfxEnabled )	{ 	SetButtonSpriteColor( sfxButton, enableColorFg,  "SoundOn" );	}
		else 																{	SetButtonSpriteColor( sfxButton, disableColorFg, "SoundOff" );	}
		// The bell sprite is used both ways; only its color changes, and a cancel icon is shown
		// over it when notifications are off.
		if( SingletonPersistent<PlayerData>.Instance.SavedData.doPushNotification )
		{
			SetButtonSpriteColor( pushNotificationButton, enableColorFg, "Bell" );			
		}
		else 																
		{	
			SetButtonSpriteColor( pushNotificationButton, disableColorFg, "Bell" );			
		}
		pushCancelIcon.gameObject.SetActive( ! SingletonPersistent<PlayerData>.Instance.SavedData.doPushNotification );
	}

	/// <summary>
	/// Only the icon is recolored; a missing Icon child or sprite leaves the button unchanged.
	/// </summary>
	void SetButtonSpriteColor( Transform button, Color colorFg, string spriteName )
	{
		UnityEngine.Transform iconTransform = button.Find( "Icon" );
		if( iconTransform != null )
		{
			UISprite iconSprite = iconTransform.GetComponent<UISprite>();
			if( iconSprite != null )
			{
				iconSprite.color = colorFg;
				iconSprite.spriteName = spriteName;
			}
		}
	}

	public void OnAchievementClick()
	{
		UnityEngine.Social.ShowAchievementsUI();
	}

	public void OnInfoClick()
	{
		creditsParent.gameObject.SetActive( true );
	}

	public void OnCreditCloseClick()
	{
		creditsParent.gameObject.SetActive( false );
	}

	void OnCreditCloseAndFinished()
	{
		creditsParent.gameObject.SetActive( false );
	}

	public void ToggleSFX()
	{
		SingletonPersistent<PlayerData>.Instance.ToggleSFX();
		// Saving right after each toggle keeps the new setting without waiting for a later save.
		SingletonPersistent<PlayerData>.Instance.Save();
		UpdateButtons();
	}
	
	public void ToggleMusic()
	{
		SingletonPersistent<PlayerData>.Instance.ToggleMusic();
		SingletonPersistent<PlayerData>.Instance.Save();
		UpdateButtons();
	}

	public void TogglePushNotification()
	{
		SingletonPersistent<PlayerData>.Instance.TogglePushNotification();
		SingletonPersistent<PlayerData>.Instance.Save();
		UpdateButtons();
	}

	public void OnMenuClick()
	{
		ActivateMenu( ! isActive );
	}

	void ActivateMenu( bool active )
	{
		buttonsParent.gameObject.SetActive( active );
		isActive = active;
	}
}
