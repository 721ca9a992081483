/*
 * Lets the player review a screenshot with an editable localized caption before posting it to
 * Facebook. Open fills the dialog and has to run before Yes, since Yes posts the texture that Open
 * stored. Yes and No both hide the dialog at once, and the post result arrives later in
 * HandleResult, which shows a message and records a success flag when analytics are enabled. The
 * profile picture widgets follow the social singleton's profile updates.
 */
using UnityEngine;
using Facebook.Unity;
using UnityEngine.Analytics;
using System.Collections.Generic;
using System;

public class FBShareDialog : MonoBehaviour
{
	public UISprite fbLogoSprite;
	public UITexture fbProfileUITexture;
	/// <summary>
	/// Set only by Open, and stays null if Open was never given a texture.
	/// </summary>
	private Texture2D screenshotTex;
	public UITexture screenshotUITexture;
	public UIInput uiInput;

	void Start() 
	{
		SingletonPersistent<SocialFB>.Instance.InvokeNowOrOnInitialize( UpdateProfile );
		SingletonPersistent<SocialFB>.Instance.onProfileUpdate += UpdateProfile;
	}
	
	void OnDestroy() 
	{
		SingletonPersistent<SocialFB>.Instance.onProfileUpdate -= UpdateProfile;
	}

	void UpdateProfile()
	{
		Texture2D profilePic = SingletonPersistent<SocialFB>.Instance.ProfilePic;
		bool hasProfilePic = SingletonPersistent<SocialFB>.Instance.FBIsLoggedIn && profilePic != null;	
		fbLogoSprite.gameObject.SetActive( !hasProfilePic );
		fbProfileUITexture.gameObject.SetActive( hasProfilePic );
		if( hasProfilePic )
		{
			fbProfileUITexture.mainTexture = profilePic;
			fbProfileUITexture.MakePixelPerfect();
		}

	}

	void SetActive( bool active )
	{
		gameObject.SetActive( active );
	}

	public void OnButtonYes()
	{
		// The label text is read, so an unedited caption posts the localized default description.
		string text = uiInput.label.text;
		SingletonPersistent<SocialFB>.Instance.PostScreenshot( screenshotTex, text, HandleResult );
		// HandleResult uses only singletons, so it still works after the dialog is hidden here.
		SetActive( false );
	}

	public void OnButtonNo()
	{
		SetActive( false );
	}

	void HandleResult( IResult result )
	{
		// A post counts as a success only with no error text and no cancel, so a cancelled post is
		// reported as a failure.
		if( string.IsNullOrEmpty( result.Error ) && ! result.Cancelled )
		{
			Singleton<UIMessageBox>.Instance.Show( Localization.Get( "fb post success" ), true, false );
			if( SingletonPersistent<SaveManager>.Instance.IsAnalyticsEnabled )
			{
				Analytics.CustomEvent("ShareFacebook", new Dictionary<string, object>
				{
					{ "success", true},
				});
			}
		}
		else
		{
			Singleton<UIMessageBox>.Instance.Show( Localization.Get( "fb post fail" ), true, false );	
			if( SingletonPersistent<SaveManager>.Instance.IsAnalyticsEnabled )
			{
				Analytics.CustomEvent("ShareFacebook", new Dictionary<string, object>
				{
					{ "success", false},
				});
			}
		}
	}

	public void Open( Texture2D screenshot, bool levelSuccess )
	{
		// Unity's object test fails for a null or destroyed texture, so nothing opens then.
		if( screenshot )
		{
			SetActive( true );
			screenshotTex = screenshot;
			screenshotUITexture.mainTexture = screenshot;
			// Keeps the screenshot's aspect: a 1920 by 1080 image gives a ratio of about 1.78, so
			// a widget 400 wide becomes 225 high.
			float ratio = (float)screenshot.width / (float)screenshot.height;
			screenshotUITexture.height = Mathf.RoundToInt( screenshotUITexture.width / ratio );

			string description;
			if( levelSuccess )
			{
				description = "fb description success";
			}
			else
			{
				description = "fb description fail";
			}
			string descriptionLocalized = Localization.Get( description );
			// The placeholder LLL in the localized text is replaced by the level name with its
			// enemy.
			descriptionLocalized = descriptionLocalized.Replace( "LLL", SingletonPersistent<LevelData>.Instance.LevelFullNameWithEnemy );
			uiInput.label.text = descriptionLocalized; 
			// The default text is set too, so an emptied field shows the same caption.
			uiInput.defaultText = descriptionLocalized;
			// Nothing is shared until Yes; No closes the dialog with nothing posted.
		}
		else
		{
			Debug.LogError( "Opening share dialog with null texture" );
		}
	}
}
