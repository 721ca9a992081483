/*
 * Shows a Facebook log-in button only to players whose saved data marks a valid age, and keeps its
 * label and picture in step with the social singleton's profile. Start refreshes once the SDK is
 * ready and subscribes to profile updates, and OnDestroy removes that subscription. A click either
 * asks to confirm a log-out or starts a read log-in, whose outcome reaches the button later
 * through the profile-update event.
 */
using UnityEngine;
using Facebook.Unity;

public class FBLogInButton : MonoBehaviour
{
	public UILabel logInLabel;
	public UISprite fbLogoSprite;
	public UITexture fbProfilePic;

	void Start() 
	{
		bool showFBButton = SingletonPersistent<PlayerData>.Instance.IsValidAge;
		gameObject.SetActive( showFBButton );

		if( showFBButton )
		{
			SingletonPersistent<SocialFB>.Instance.InvokeNowOrOnInitialize( UpdateProfile );
		}
		// The subscription is made even when the button is hidden, so the removal in OnDestroy
		// matches it in both cases.
		SingletonPersistent<SocialFB>.Instance.onProfileUpdate += UpdateProfile;
	}

	void OnDestroy() 
	{
		SingletonPersistent<SocialFB>.Instance.onProfileUpdate -= UpdateProfile;
	}

	void UpdateProfile()
	{
		Debug.Log( "UpdateProfile called" );
		// Unity's null check also matches a destroyed sprite, so the method stops before touching
		// any widget.
		if( fbLogoSprite == null )
		{
			Debug.LogError(  "logo sprite found to be null. Perhaps this object didn't unregister from SocialFB.Instance.onProfileUpdate event" );
			return;
		}

		Texture2D profilePic = SingletonPersistent<SocialFB>.Instance.ProfilePic;
		// A texture still held by the singleton while logged out counts as no picture, so the logo
		// shows instead.
		bool hasProfilePic = SingletonPersistent<SocialFB>.Instance.FBIsLoggedIn && profilePic != null;	
		fbLogoSprite.gameObject.SetActive( !hasProfilePic );
		fbProfilePic.gameObject.SetActive( hasProfilePic );
		if( hasProfilePic )
		{
			fbProfilePic.mainTexture = profilePic;
			fbProfilePic.MakePixelPerfect();
		}

		string profileFirstName = SingletonPersistent<SocialFB>.Instance.ProfileFirstName;
		bool hasProfileFirstName = SingletonPersistent<SocialFB>.Instance.FBIsLoggedIn && ! string.IsNullOrEmpty( profileFirstName );		
		if( hasProfileFirstName )
		{
			logInLabel.text = profileFirstName;
		}
		else
		{
			logInLabel.text = Localization.Get( "log in fb" );
		}
	}

	public void OnClick()
	{
		if( SingletonPersistent<SocialFB>.Instance.FBIsLoggedIn )
		{
			// The message box answers later through this callback; only a confirmed answer logs
			// out.
			Singleton<UIMessageBox>.Instance.Show( Localization.Get( "log out fb" ),  true, true, delegate(bool confirm) {
				if( confirm )
				{
					SingletonPersistent<SocialFB>.Instance.LogOut();
				}
			} );			
		}
		else
		{
			SingletonPersistent<SocialFB>.Instance.LogInRead();
		}
	}
}
