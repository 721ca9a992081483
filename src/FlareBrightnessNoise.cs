/*
 * Flickers a LensFlare's brightness. A smoothed base intensity is modulated by Perlin noise over
 * accumulated time, and a burst term set by BurstIntensity is added on top and decays toward zero.
 */
using UnityEngine;

public class FlareBrightnessNoise : MonoBehaviourBase
{
	public float intensity = 1f;
	public float frequency = 1f;
	public float amplitude = 1f;

	private float actualIntensity;
	private float burstIntensity;
	private float time;
	private LensFlare myFlare;
	private Perlin perlin;

	public void BurstIntensity(float i)
	{
		burstIntensity = i;
	}

	void Start()
	{
		myFlare = GetComponent<LensFlare>();
		perlin = new Perlin(0);
		actualIntensity = intensity;
	}

	void Update()
	{
		float dt = Time.deltaTime;


		time += dt;
		
		burstIntensity = StepTowardValue(burstIntensity, 0, 5f, Time.deltaTime);
		
		// Per-frame smoothing. For example, when intensity jumps from 0 to 1, the value reaches
		// 0.2, 0.36 and 0.488 over three frames.
		actualIntensity = 0.8f*actualIntensity+0.2f*intensity;
		
		myFlare.brightness = actualIntensity*(1f+amplitude*perlin.Noise(time*frequency))+burstIntensity;
	}
}
