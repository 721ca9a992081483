using UnityEngine;

public class WraithChar : Enemy {

	public ParticleSystem headSmoke;
	private float headSmokeEmissionRate;

	// Use this for initialization
	public override void Start () {
		base.Start();

		// Trick: put the particle system under the Head bone, so that it follows it and can have a RateOverDistance measurement
		headSmokeEmissionRate = headSmoke.emission.rateOverTime.constantMax;
		var emission = headSmoke.emission;
		emission.rateOverTime = new ParticleSystem.MinMaxCurve(0);

		Transform head = charAnim.GetBoneTransform("Head");
		Transform t = headSmoke.transform;
		// Local transform values are saved and reapplied after reparenting, so the offset is kept
		// relative to the head bone rather than the old parent.
		Vector3 localPos = t.localPosition;
		Quaternion localRot = t.localRotation;
		Vector3 localScale = t.localScale;
		t.parent = head;
		t.localPosition = localPos;
		t.localRotation = localRot;
		t.localScale = localScale;
	}

	public override int VariationCount {
		get {
			return 8;
		}
	}

	/// <summary>
	/// Valid variations are 0 to 7, matching VariationCount; textures are restored first so a swap
	/// from an earlier variation does not linger.
	/// </summary>
	public override void SetVariation(int variation) {
		charAnim.RestoreTextures();
		bool hasSpike = true;
		bool hasSmoke = false;

		switch(variation) {
			// Standard
			case 0:
				break;
			case 1:
				charAnim.SwapTexture("WraithAtlas", "HeadA", "WraithAtlas", "HeadC");
				break;
			case 2:
				charAnim.SwapTexture("WraithAtlas", "HeadA", "WraithAtlas", "HeadD");
				break;
			case 3:
				charAnim.SwapTexture("WraithAtlas", "HeadA", "WraithAtlas", "HeadH");
				break;
			case 4:
				charAnim.SwapTexture("WraithAtlas", "HeadA", "WraithAtlas", "HeadI");
				break;
			case 5:
				charAnim.SwapTexture("WraithAtlas", "HeadA", "WraithAtlas", "HeadJ");
				break;
			case 6:
				charAnim.SwapTexture("WraithAtlas", "HeadA", "WraithAtlas", "HeadK");
				break;
			// Smoke diver - No Spikes and smoke coming out of his head
			case 7:
				charAnim.SwapTexture("WraithAtlas", "HeadA", "WraithAtlas", "HeadF");
				hasSpike = false;
				hasSmoke = true;
				break;
			default:
				Debug.LogError("Enemy " + gameObject.name + " has no variation " + variation);
				// Returns before the spike and smoke updates, so an unknown variation leaves those
				// as they were.
				return;
		}

		// Spikes are hidden for variation 7 only; smoke is emitted only there, at the rate saved
		// in Start.
		charAnim.HideBone("RBackSpike", !hasSpike);
		charAnim.HideBone("LBackSpike", !hasSpike);
		var emission = headSmoke.emission;
		emission.rateOverTime = new ParticleSystem.MinMaxCurve(hasSmoke ? headSmokeEmissionRate : 0);
	}

	// Update is called once per frame
	protected override void Update () {
		base.Update();
	}
}
