/*
 * Creates the spell light from its prefab through GameManager on first access, parents it under
 * the "Lights" root transform and caches it; the root is also looked up once.
 */
using UnityEngine;

public class LightManager : Singleton<LightManager> {
	public GameObject spellLightPrefab;
	private Light spellLight;
	private Transform lightParent;

	public Light SpellLight {
		get {
			if (spellLight == null) {
				spellLight = Singleton<GameManager>.Instance.GetObjectByPrefab(spellLightPrefab).GetComponent<Light>();
				spellLight.transform.parent = LightParent;
				spellLight.transform.localScale = Vector3.one;
			}
			return spellLight;
		}
	}

	public Transform LightParent {
		get {
			if (lightParent == null) {
				lightParent = GameManager.GetRootTransform("Lights");
			}
			return lightParent;
		}
	}
}
