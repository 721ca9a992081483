/*
 * Runs the in-level pause panel: Start caches the saved player settings, shows the level name,
 * paints the music and sound buttons, and starts with the menu closed and the pause button
 * visible. Pause and Play swap those two objects and raise OnPause with the new state so listeners
 * can stop or resume play. Toggling music or sound goes through the player-data singleton and then
 * repaints the buttons from the cached settings.
 */
using UnityEngine;

public class PauseMenuPanel : MonoBehaviourBase
{
	public delegate void OnPauseDelegate( bool pause );

	public event OnPauseDelegate OnPause;
	public Color disableColorFg = new Color( 1.0f, 0.2f, 0.05f, 1.0f );
	public Color disableColorBg = new Color( 1.0f, 0.2f, 0.05f, 1.0f );
	public Color enableColorFg = new Color( 0.7f, 1.0f, 0.1f );
	public Color enableColorBg = new Color( 0.7f, 1.0f, 0.1f );

	public UILabel levelLabel;
	public Transform sfxButton;
	public Transform musicButton;
	public Transform pauseButton;
	public Transform pauseMenuTransform;
	public string levelMenu = "LevelMenu";
	
	/// <summary>
	/// UpdateButtons reads the flags from this reference, not from the singleton again.
	/// </summary>
	public SavedPlayerData savedPlayerData;

	void Start()
	{
		savedPlayerData = SingletonPersistent<PlayerData>.Instance.SavedData;
		levelLabel.text = SingletonPersistent<LevelData>.Instance.LevelFullName;
		UpdateButtons();
		pauseMenuTransform.gameObject.SetActive( false );
		pauseButton.gameObject.SetActive( true );
	}

	void UpdateButtons()
	{
		if( savedPlayerData.musicEnabled )	{	SetButtonSpriteColor( musicButton, enableColorFg, enableColorBg, "MusicOn" );	}
		else																{	SetButtonSpriteColor( musicButton, disableColorFg, disableColorBg, "MusicOff" );	}
		if( savedPlayerData.sfxEnabled )	{	SetButtonSpriteColor( sfxButton, enableColorFg, enableColorBg, "SoundOn" );		}
		else 																{	SetButtonSpriteColor( sfxButton, disableColorFg, disableColorBg, "SoundOff" );	}
	}

	/// <summary>
	/// Looks up children named Icon and Background; a missing child or sprite is skipped, so such a
	/// button keeps its look.
	/// </summary>
	void SetButtonSpriteColor( Transform buttonTransform, Color colorFg, Color colorBg, string spriteName )
	{
		UnityEngine.Transform iconTransform = buttonTransform.Find( "Icon" );
		if( iconTransform != null )
		{
			UISprite iconSprite = iconTransform.GetComponent<UISprite>();
			if( iconSprite != null )
			{
				iconSprite.color = colorFg;
				iconSprite.spriteName = spriteName;
			}
		}

		UnityEngine.Transform bgTransform = buttonTransform.Find( "Background" );
		if( bgTransform != null )
		{
			UISprite bgSprite = bgTransform.GetComponent<UISprite>();
			if( bgSprite != null )
			{
				bgSprite.color = colorBg;
			}
		}
	}

	public void ToggleSFX()
	{
		SingletonPersistent<PlayerData>.Instance.ToggleSFX();
		UpdateButtons();
	}

	public void ToggleMusic()
	{
		SingletonPersistent<PlayerData>.Instance.ToggleMusic();
		UpdateButtons();
	}

	public void OnLevelMenuClick()
	{
		// Leaving goes through the level manager; the pause menu is not closed here.
		Singleton<DrawLevelManager>.Instance.OnLevelMenu();
	}

	public void OnPlayClick()
	{
		ActivatePauseMenu( false );
	}

	public void OnPauseClick()
	{
		ActivatePauseMenu( true );
	}

	void ActivatePauseMenu( bool active )
	{
		pauseMenuTransform.gameObject.SetActive( active );
		pauseButton.gameObject.SetActive( ! active );

		// With no subscribers the event is null, so it is raised only when someone listens.
		if( OnPause != null )
		{
			OnPause( active );
		}
	}
}
