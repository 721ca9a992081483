using UnityEngine;

/// <summary>
/// Tutorial hint that moves along the waypoints of a shape, pausing between runs, for as long as it
/// is shown.
/// </summary>
public class SwipeHint : MonoBehaviourBase {

	public Vector3[] waypoints;
	public float speed = 30f;
	public float pauseTime = 0.5f;

	bool playing;
	float distance;
	float pause;

	public void Play() {
		playing = true;
		distance = 0f;
		pause = 0f;
		if (waypoints != null && waypoints.Length > 0) {
			transform.position = waypoints[0];
		}
	}

	void Update() {
		if (!playing || waypoints == null || waypoints.Length < 2) {
			return;
		}
		if (pause > 0f) {
			pause -= Time.deltaTime;
			if (pause <= 0f) {
				distance = 0f;
			}
			return;
		}
		distance += speed * Time.deltaTime;
		float left = distance;
		for (int i = 1; i < waypoints.Length; i++) {
			float length = Vector3.Distance(waypoints[i - 1], waypoints[i]);
			if (left <= length) {
				transform.position = Vector3.Lerp(waypoints[i - 1], waypoints[i], length > 0f ? left / length : 1f);
				return;
			}
			left -= length;
		}
		transform.position = waypoints[waypoints.Length - 1];
		pause = pauseTime;
	}
}
