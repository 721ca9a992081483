using UnityEngine;
using System;

public class AppLovinManager : SingletonPersistent<AppLovinManager> {
    
    void Start () {
        AppLovin.InitializeSdk();
        // SDK callbacks arrive by message to this GameObject's name, which must not change.
        AppLovin.SetUnityAdListener(gameObject.name);
        AppLovin.PreloadInterstitial(null);
    }

    public event Action<string> onEventReceived;
    /// <summary>
    /// Callback reached by name through the listener set in Start.
    /// </summary>
    void onAppLovinEventReceived (string ev)
    {
        // Process incoming events
        if (onEventReceived != null)
            onEventReceived(ev);

        // Once a full screen ad has been dismissed, preload another one.
        if (ev.Contains("HIDDENINTER"))
            AppLovin.PreloadInterstitial(null);
    }
}
