/*
 * Shows a sign-in button to valid-age players, labels it from CloudOnce's signed-in state, and on
 * click either confirms a sign-out or starts a sign-in; later label changes come from the sign-in
 * change event.
 */
using UnityEngine;

public class GooglePlayLogInButton : MonoBehaviour 
{
	public UILabel logInLabel;

	void Start() 
	{
		bool showGoogleButton = SingletonPersistent<PlayerData>.Instance.IsValidAge;
		gameObject.SetActive( showGoogleButton );

		if( showGoogleButton )
		{
			// Subscribed only when shown; removing a handler that was never added does nothing, so
			// OnDestroy works either way.
			CloudOnce.Cloud.OnSignedInChanged += UpdateButtonText;
			UpdateButtonText( CloudOnce.Cloud.IsSignedIn );
		}
	}

	void OnDestroy() 
	{
		CloudOnce.Cloud.OnSignedInChanged -= UpdateButtonText;
	}

	void UpdateButtonText( bool isSignedIn )
	{
		if( isSignedIn )
		{
			logInLabel.text = Localization.Get( "log out" );
		}
		else
		{
			logInLabel.text = Localization.Get( "log in fb" );
		}
	}

	public void OnClick()
	{
		if( CloudOnce.Cloud.IsSignedIn )
		{
			Singleton<UIMessageBox>.Instance.Show( Localization.Get( "log out google play" ),  true, true, delegate(bool confirm) {
				if( confirm )
				{
					CloudOnce.Cloud.SignOut();
				}
			} );			
		}
		else
		{
			CloudOnce.Cloud.SignIn( true, null );
		}
	}
}
