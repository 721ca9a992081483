using UnityEngine;

public static class TransformExtension {

	/// <summary>
	/// Reparents without changing the local position, rotation and scale.
	/// </summary>
	public static void SetParentWithNoTransform(this Transform t, Transform parent) {
		t.SetParent(parent, false);
	}
}
