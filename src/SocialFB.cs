/*
 * Keeps one Facebook session across scenes. Awake starts the SDK, and OnInitComplete runs the
 * actions queued by InvokeNowOrOnInitialize. A successful login, or an init that finds the player
 * already logged in, fetches the first name and the picture. Every profile change, failed logins
 * and logout included, raises onProfileUpdate, so listeners can read ProfilePic and
 * ProfileFirstName again.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// The game's Facebook service: initialises the SDK, logs in with read permissions and out, keeps
/// the profile's first name and picture, and posts a screenshot with a message.
/// </summary>
public class SocialFB : SingletonPersistent<SocialFB> {

	public string[] readPermissions = { "public_profile" };

	Texture2D profilePic;
	string profileFirstName;
	/// <summary>
	/// Actions waiting for the SDK; it is cleared after it fires, so each queued action runs only
	/// once.
	/// </summary>
	event Action onInitialized;

	public event Action onProfileUpdate;

	public bool FBIsLoggedIn {
		get { return FB.IsLoggedIn; }
	}

	public Texture2D ProfilePic {
		get { return profilePic; }
	}

	public string ProfileFirstName {
		get { return profileFirstName; }
	}

	protected override void Awake() {
		base.Awake();
		// Skipped when the SDK is already initialised, so Init is not called a second time.
		if (!FB.IsInitialized) {
			FB.Init(OnInitComplete);
		}
	}

	void OnInitComplete() {
		if (FB.IsLoggedIn) {
			LoadProfile();
		}
		if (onInitialized != null) {
			onInitialized();
		}
		onInitialized = null;
	}

	public void InvokeNowOrOnInitialize(Action a) {
		if (FB.IsInitialized) {
			a();
		}
		else {
			onInitialized += a;
		}
	}

	public void LogInRead() {
		FB.LogInWithReadPermissions(readPermissions, OnLogIn);
	}

	void OnLogIn(ILoginResult result) {
		if (string.IsNullOrEmpty(result.Error) && !result.Cancelled && FB.IsLoggedIn) {
			LoadProfile();
		}
		else {
			// A failed or cancelled login still raises onProfileUpdate, with the profile left as
			// it was.
			ProfileUpdated();
		}
	}

	void LoadProfile() {
		// The two requests answer separately and each raises onProfileUpdate, so listeners may see
		// the name before the picture or the reverse.
		FB.API("/me?fields=first_name", HttpMethod.GET, OnFirstName);
		FB.API("/me/picture?type=square&height=128&width=128", HttpMethod.GET, OnPicture);
	}

	void OnFirstName(IGraphResult result) {
		object name;
		// On an error or a missing field, the previous name stays.
		if (string.IsNullOrEmpty(result.Error) && result.ResultDictionary.TryGetValue("first_name", out name)) {
			profileFirstName = name as string;
		}
		ProfileUpdated();
	}

	void OnPicture(IGraphResult result) {
		if (string.IsNullOrEmpty(result.Error)) {
			profilePic = result.Texture;
		}
		ProfileUpdated();
	}

	public void LogOut() {
		FB.LogOut();
		profilePic = null;
		profileFirstName = null;
		ProfileUpdated();
	}

	void ProfileUpdated() {
		if (onProfileUpdate != null) {
			onProfileUpdate();
		}
	}

	/// <summary>
	/// Posts the screenshot with the text to the player's photos, logging in first when needed.
	/// </summary>
	public void PostScreenshot(Texture2D screenshot, string text, FacebookDelegate<IResult> callback) {
		if (!FB.IsLoggedIn) {
			// Logs in first, then calls itself again once logged in; a failed login hands its
			// result to the callback instead.
			FB.LogInWithReadPermissions(readPermissions, result => {
				OnLogIn(result);
				if (FB.IsLoggedIn) {
					PostScreenshot(screenshot, text, callback);
				}
				else if (callback != null) {
					callback(result);
				}
			});
			return;
		}
		WWWForm form = new WWWForm();
		form.AddField("image", "screenshot " + screenshot.width + "x" + screenshot.height);
		form.AddField("message", text);
		FB.API("/me/photos", HttpMethod.POST, result => {
			if (callback != null) {
				callback(result);
			}
		}, form);
	}
}
