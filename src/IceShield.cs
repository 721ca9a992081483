using UnityEngine;

/// <summary>
/// A duel character's ice shield: it faces the centre (rotationBase, in degrees) and wavers about
/// that direction.
/// </summary>
public class IceShield : MonoBehaviourBase {

	public float rotationBase;
	public float waverDegrees = 5f;
	public float waverFrequency = 1.5f;

	float time;

	void Update() {
		time += Time.deltaTime;
		transform.localRotation = Quaternion.Euler(0f, 0f, rotationBase + waverDegrees * Mathf.Sin(2f * Mathf.PI * waverFrequency * time));
	}
}
