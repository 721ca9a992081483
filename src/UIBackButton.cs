/*
 * Registers this game object with the back button manager while enabled, and unregisters it on
 * disable only if that manager still exists.
 */
using UnityEngine;

public class UIBackButton : MonoBehaviour {



    void OnEnable()
    {
        Singleton<BackButtonManager>.Instance.AddBackButton(gameObject);
    }

    void OnDisable()
    {
        if (Singleton<BackButtonManager>.HasInstance)
        {
            Singleton<BackButtonManager>.Instance.RemoveBackButton(gameObject);
        }
    }
}
