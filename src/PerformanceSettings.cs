using UnityEngine;

/// <summary>
/// A quality profile: how often the magic effects emit, the flare's detail, the spell gem's border,
/// the energy beam's glow width and the ground's material.
/// </summary>
[System.Serializable]
public class PerformanceSettings {
	/// <summary>
	/// Emissions per update of a magic effect: 1 emits every update, 0.5 every second one.
	/// </summary>
	public float magicEffectRes = 1f;
	public bool magicLensFlairHighDetail = true;
	public bool spellGemBorder = true;
	public float energyBeamGlowWidthMultiplier = 1f;
	public Material cobblestoneMaterial;
}
