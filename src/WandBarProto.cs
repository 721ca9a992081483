using UnityEngine;

/// <summary>
/// The prototypes' charge bar for a wand: recharged in a magic colour, draining over time, shown by
/// its sprite's length.
/// </summary>
public class WandBarProto : MonoBehaviourBase {

	public tk2dSprite barSprite;
	public float fullLength = 10f;
	public float drainRate = 0.25f;

	float charge;

	public float Charge {
		get { return charge; }
	}

	/// <summary>
	/// Adds the amount (1 fills the bar) in the colour's tint.
	/// </summary>
	public void Recharge(MagicColor color, float amount) {
		charge = Mathf.Clamp01(charge + amount);
		barSprite.color = SingletonPersistent<Constants>.Instance.GetMagicColor(color);
		UpdateBar();
	}

	void Update() {
		if (charge > 0f) {
			charge = Mathf.Max(0f, charge - drainRate * Time.deltaTime);
			UpdateBar();
		}
	}

	void UpdateBar() {
		Vector3 s = barSprite.scale;
		s.x = fullLength * charge;
		barSprite.scale = s;
	}
}
