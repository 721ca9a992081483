/*
 * Destroys its object destroyTimer seconds after Start, and OnDestroy cancels that pending call.
 */
using UnityEngine;

public class UIScoreItem : MonoBehaviourBase {

	public float destroyTimer = 2.0f;

	void Start () {
		Invoke("destroyObject", destroyTimer);
	}

	void destroyObject(){
		GameManager.Destroy (gameObject);
	}

	void OnDestroy() {
		CancelInvoke();
	}
}
