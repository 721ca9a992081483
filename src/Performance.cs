using UnityEngine;

/// <summary>
/// Holds the quality profile and measures the frame rate, so the effects can leave out their
/// optional particles while frames come too slowly.
/// </summary>
public class Performance : SingletonPersistent<Performance> {

	public PerformanceSettings settings = new PerformanceSettings();

	/// <summary>
	/// Frames per second below which the frame rate no longer counts as solid.
	/// </summary>
	public float solidFrameRate = 40f;

	/// <summary>
	/// How quickly the measured frame rate follows the latest frame, per second.
	/// </summary>
	public float frameRateFilterRate = 2f;

	float frameRate = -1f;

	/// <summary>
	/// True until a measured rate falls below solidFrameRate.
	/// </summary>
	public bool IsSolidFrameRate {
		get { return frameRate < 0f || frameRate >= solidFrameRate; }
	}

	void Update() {
		float dt = Time.unscaledDeltaTime;
		if (dt <= 0f) {
			return;
		}
		frameRate = frameRate < 0f ? 1f / dt : StepTowardValue(frameRate, 1f / dt, frameRateFilterRate, dt);
	}
}
