using UnityEngine;

/// <summary>
/// Loops a sound on this transform whose volume and pitch follow how fast the object moves.
/// </summary>
public class SwooshAudio : MonoBehaviourBase
{
	public string audioClipName;
	public float maxSpeed = 500;
	public float minPitch = 0.8f;
	public float maxPitch = 1.2f;
	public float minSpeed;
	public float minVolume;
	public float speedFilterRate = 4;

	private float speedFilter;
	private Vector3 lastPosition;
	private float lastVolume;
	private bool isActive;

	private AudioObject audioObject;
	private AudioSource audioSource;

	private static float speedFilterTolerance = 0.001f;

	void Start()
	{
		Play();
	}

	public void Play()
	{
		isActive = true;

		if (audioObject == null)
		{
			// Starts nearly silent; Update raises the volume from the movement speed.
			audioObject = AudioController.Play(audioClipName, this.transform, 0.01f, 0, 0);
			if (audioObject == null)
			{
				Debug.LogError("Could not play sound " + audioClipName);
				// Without an audio object Update does nothing, so this is logged loudly.
				return;
			}

			audioSource = audioObject.GetComponent<AudioSource>();
		}

		audioObject.gameObject.SetActive(true);

		lastPosition = this.transform.position;
	}

	public void Stop()
	{
		isActive = false;
	}

	void Update()
	{
		if (audioObject == null)
			return;
		float dt = Time.deltaTime;
		// When inactive, speed stays 0, so the filter decays toward silence instead of cutting
		// off.
		float speed = 0f;

		if (isActive)
		{
			Vector3 position = this.transform.position;
			// Frame speed in units per second, the distance moved divided by the frame time.
			speed = ((this.lastPosition - position) / dt).magnitude;
			
			lastPosition = position;
		}

		// Only recomputes once the filtered speed differs from the target by more than the
		// tolerance; otherwise it is treated as settled, and settled at rest is silent.
		if (Mathf.Abs(speed - speedFilter) > speedFilterTolerance)
		{
			speedFilter = StepTowardValue(speedFilter, speed, speedFilterRate, dt);

			// Normalised speed, not clamped. With defaults minSpeed 0 and maxSpeed 500, a speed of
			// 250 gives t 0.5 and pitch 1.0. Mathf.Lerp clamps t, so faster motion stays at full
			// volume and top pitch.
			float t = (speedFilter - minSpeed) / (maxSpeed - minSpeed);

			lastVolume = Mathf.Lerp(minVolume, 1.0f, t);
			audioObject.volume = lastVolume;

			audioSource.pitch = Mathf.Lerp(minPitch, maxPitch, t);
		}
		else if (lastVolume > 0 && speed == 0f)
		{
			lastVolume = 0f;
			audioObject.volume = 0f;
		}
	}
}
