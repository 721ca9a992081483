/*
 * Hides its game object on Awake when Constants turns optional UI off.
 */
using UnityEngine;

public class UIEnableOptional : MonoBehaviourBase {
    void Awake()
    {
        if (!Constants.enableOptionalUI)
        {
            gameObject.SetActive(false);
        }
    }
}
