using UnityEngine;
using System.Collections.Generic;

public class PushManager : SingletonPersistent<PushManager> {
	// Get these IDs from your account: https://onesignal.com/users/login
	const string appID = "YOUR_ONESIGNAL_APP_ID";
	const string googleProjectNumber = "YOUR_GOOGLE_PROJECT_NUMBER";
	
	public event Task onRegistered;
	
	bool idsInitialized = false;
	string _playerID;
	
	void Start () {
		if (this != SingletonPersistent<PushManager>.Instance) {
			GameObject.Destroy(gameObject);
			return;
		}
		
		// Runs in Start rather than Awake, so only the instance that survived the duplicate check
		// keeps itself across scene loads.
		instance = this;
		DontDestroyOnLoad(this.gameObject);
		
		if (SingletonPersistent<PlayerData>.Instance.IsValidAge) {
			Init();
		}
	}
	
	public void Init() {
		if (!SingletonPersistent<PlayerData>.Instance.IsValidAge) {
			return;
		}

		OneSignal.StartInit(appID, googleProjectNumber).HandleNotificationOpened(HandleNotificationOpened).EndInit();
		
		OneSignal.IdsAvailable(
			// Called each time the app is opened, player and pushToken objects
			(playerID, pushToken) => {
				_playerID = playerID;
				// Counts as registered only once a push token exists; a player ID alone is not
				// enough to send gift pushes.
				idsInitialized = !string.IsNullOrEmpty(pushToken);
				Debug.Log("OneSignal playerID: " + playerID + " and pushToken: " + pushToken);
				if (onRegistered != null) {
					// The queued handler runs 30 seconds after the IDs arrive, not at once. This
					// callback can fire on every app open, so the handler may run again later.
					Invoke(onRegistered, 30.0f);
				}
			}
		);
	}
	
	// Called when your app is in focus and a notification is opened.
	private static void HandleNotificationOpened(OSNotificationOpenedResult result) {
	}
	
	
	// Optional method to prompt native dialog asking the user's permission to receive push notifications.
	// OneSignal.RegisterForPushNotifications can be called multiple times and will just restate the
	// user's decision if they have already accepted or declined to receive notifications.
	public void RegisterForPushNotifications() {
		if (!SingletonPersistent<PlayerData>.Instance.IsValidAge) {
			return;
		}

		OneSignal.RegisterForPushNotifications();
	}


	public void SendTimedGiftPush() {
		if (!SingletonPersistent<PlayerData>.Instance.IsValidAge) {
			return;
		}

		if (!SingletonPersistent<PlayerData>.Instance.SavedData.doPushNotification) {
			return;
		}

		if (!idsInitialized) {
			// Replaces any handler queued earlier, so at most one deferred gift push waits for
			// registration. It retries this same method, and the age and opt-in checks run again
			// then.
			onRegistered = SendTimedGiftPush;
			return;
		}
		// Delay in minutes, so the push is scheduled 120 minutes (two hours) after this call.
		int delay = 120;
		Dictionary<string, object> notification = new Dictionary<string, object>();
		/* For other platforms, add them to the dictionary
		 * Refer to these links for more information about including other platforms
		 * GCM: https://documentation.onesignal.com/docs/android-gcm-setup#section-6-server-configuration	
		 * APN: https://documentation.onesignal.com/docs/generating-an-ios-push-certificate#section-2-generating-your-push-certificate */
		notification["contents"] = new Dictionary<string, string>() {{ "en", Localization.Get("push gift ready")}};
		notification["include_player_ids"] = new List<string>() { _playerID }; // Current device
		// Scheduled from the current UTC time plus the delay, so the device's local time zone does
		// not shift when it is sent.
		notification["send_after"] = System.DateTime.Now.ToUniversalTime().AddMinutes(delay).ToString("U"); // Optional; Notification will be sent at the specified time (aka delayed push notification)
		
		OneSignal.PostNotification(notification, delegate(Dictionary<string, object> responseSuccess) {
			Debug.Log(string.Concat("Notification posted successful! Delayed by about " + delay + " minutes.\n" + OneSignalPush.MiniJSON.Json.Serialize(responseSuccess)));
		}, delegate(Dictionary<string, object> responseFailure) {
			Debug.Log("Notification failed to post:\n" + OneSignalPush.MiniJSON.Json.Serialize(responseFailure));
		});
	}
}
