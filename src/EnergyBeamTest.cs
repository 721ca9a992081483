/*
 * Sweeps an EnergyBeam back and forth for viewing. Start switches on the beam and its critical
 * strike, then starts a tween that swings beamParam between 0 and 1.
 */
using UnityEngine;

using Holoville.HOTween;

public class EnergyBeamTest : MonoBehaviour
{
	public EnergyBeam energyBeam;

	public float beamParam = 0.0f;
	public float beamParamMin = 0.5f;
	public float beamParamMax = 0.56f;

	public float criticalStrikeParam = 0.53f;

	// Use this for initialization
	void Start ()
	{
		energyBeam.SetActive(true);
		energyBeam.CriticalStrikeSetActive(true);

		energyBeam.CriticalStrikeParam = criticalStrikeParam;

		beamParam = 0.0f;
		HOTween.To(this, 5.0f, new TweenParms().Prop("beamParam", 1.0f).Loops(10000, LoopType.Yoyo).Ease(EaseType.Linear));
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Maps the 0..1 tween value into the beam's range. Midway, 0.5 gives 0.5 + 0.5 × 0.06 =
		// 0.53.
		energyBeam.param = Mathf.Lerp(beamParamMin, beamParamMax, beamParam);
		energyBeam.CriticalStrikeParam = Mathf.Clamp01(criticalStrikeParam);
	}
}
