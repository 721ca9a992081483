/*
 * Destroys this component's own game object through GameManager when DestroyMe is called.
 */
using UnityEngine;

public class UIDestroy : MonoBehaviourBase {
    public void DestroyMe() {
        GameManager.Destroy(gameObject);
    }
}
