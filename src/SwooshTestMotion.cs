/*
 * Drives the MagicEffectsController with one test effect: Start activates it and begins emitting,
 * and every frame this object taps the controller at its position while moving along a looping
 * curve.
 */
using UnityEngine;

public class SwooshTestMotion : MonoBehaviourBase {

	public MagicColor testEffect;

	// Use this for initialization
	void Start () {
		Singleton<MagicEffectsController>.Instance.activateEffect(testEffect);
		Singleton<MagicEffectsController>.Instance.StartEmitting();
	}
	
	// Update is called once per frame
	void Update () {
		Singleton<MagicEffectsController>.Instance.Tap(transform.position);

		// co swings between -1 and 1 with a period of 1/0.15 ≈ 6.7 s, so the object traces the
		// same figure back and forth inside 25 units of the origin on each axis.
		float co = Mathf.Cos(2.0f * 0.15f * Mathf.PI * Time.time);
		transform.localPosition = new Vector3(25.0f * Mathf.Cos(Mathf.PI * co), 
		                                      25.0f * Mathf.Sin(Mathf.PI * 3.0f * co), 
		                                      0.0f);
	}
}
