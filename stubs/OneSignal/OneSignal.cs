// Stand-in for the OneSignal push SDK: initialisation and ids complete at once; registration and
// posted notifications are printed; nothing leaves the machine.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public class OSNotificationOpenedResult
{
}

public class OneSignal : MonoBehaviour
{
	public delegate void NotificationOpened(OSNotificationOpenedResult result);
	public delegate void IdsAvailableCallback(string playerID, string pushToken);
	public delegate void OnPostNotificationSuccess(Dictionary<string, object> response);
	public delegate void OnPostNotificationFailure(Dictionary<string, object> response);

	public class UnityBuilder
	{
		internal string appID;
		internal NotificationOpened opened;

		public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate)
		{
			opened = inNotificationOpenedDelegate;
			return this;
		}

		public void EndInit() { Debug.output("Push: initialized for " + appID); }
	}

	/// <summary>
	/// googleProjectNumber is ignored here, while OneSignal passes it on for Android registration.
	/// </summary>
	public static UnityBuilder StartInit(string appID, string googleProjectNumber = null)
	{
		return new UnityBuilder { appID = appID };
	}

	public static void IdsAvailable(IdsAvailableCallback inIdsAvailableDelegate)
	{
		inIdsAvailableDelegate("local-player", "local-push-token");
	}

	public static void RegisterForPushNotifications() { Debug.output("Push: registered"); }

	public static void PostNotification(Dictionary<string, object> data, OnPostNotificationSuccess inOnPostNotificationSuccess, OnPostNotificationFailure inOnPostNotificationFailure)
	{
		Debug.output("Push: notification posted " + OneSignalPush.MiniJSON.Json.Serialize(data));
		// Nothing is sent. Success always gets this fixed response, and the failure delegate is
		// never called, whereas OneSignal's server can answer either way.
		inOnPostNotificationSuccess?.Invoke(new Dictionary<string, object> { { "id", "local-notification" }, { "recipients", 1 } });
	}
}

namespace OneSignalPush.MiniJSON
{
	public static class Json
	{
		public static string Serialize(object obj) { return JsonSerializer.Serialize(obj); }
	}
}
