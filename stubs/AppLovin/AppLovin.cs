// Stand-in for the AppLovin ad SDK: an interstitial is ready once preloaded; showing it prints the
// ad and sends "DISPLAYEDINTER" then "HIDDENINTER" to the listener object by name, as the SDK does.
using UnityEngine;

public static class AppLovin
{
	static string listener;
	static bool loaded;

	static AppLovin()
	{
		Engine.Resetting += () => { listener = null; loaded = false; };
	}

	public static void InitializeSdk() { Debug.output("Ads: initialized"); }

	public static void SetUnityAdListener(string gameObjectToNotify) { listener = gameObjectToNotify; }

	public static void PreloadInterstitial(string zoneId = null)
	{
		loaded = true;
		Notify("LOADEDINTER");
	}

	public static bool HasPreloadedInterstitial(string zoneId = null) { return loaded; }

	public static void ShowInterstitial(string placement = null)
	{
		if (!loaded)
		{
			Notify("LOADINTERFAILED");
			return;
		}
		loaded = false;
		Debug.output("Ads: interstitial shown");
		Notify("DISPLAYEDINTER");
		Notify("HIDDENINTER");
	}

	static void Notify(string ev)
	{
		GameObject go = listener != null ? GameObject.Find(listener) : null;
		if (go != null) go.SendMessage("onAppLovinEventReceived", ev);
	}
}
