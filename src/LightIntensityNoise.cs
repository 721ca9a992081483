using UnityEngine;

/// <summary>
/// Drives the spell light's intensity toward a target with Perlin noise and a decaying boost; while
/// dim the target is scaled down.
/// </summary>
public class LightIntensityNoise : MonoBehaviourBase
{
	public float frequency = 1f;
	public float amplitude = 0.2f;
	public float dimFactor = 0.3f;
	public bool dim;

	private float intensity = 1f;
	private float actualIntensity;
	private float boostIntensity;
	private float time;
	private Light myLight;
	private Perlin perlin;

	public float Intensity
	{
		get { return intensity; }
		set { intensity = value; }
	}

	public void Boost(float i)
	{
		boostIntensity = i;
	}

	void Awake()
	{
		myLight = GetComponent<Light>();
		perlin = new Perlin(1);
	}

	void Update()
	{
		float dt = Time.deltaTime;

		time += dt;

		boostIntensity = StepTowardValue(boostIntensity, 0, 5f, dt);

		float target = dim ? intensity*dimFactor : intensity;
		actualIntensity = 0.8f*actualIntensity+0.2f*target;

		myLight.intensity = actualIntensity*(1f+amplitude*perlin.Noise(time*frequency))+boostIntensity;
	}
}
