/*
 * Swaps the renderer's material for the one in the performance settings and paints a two-tone
 * vertex-color gradient on the mesh at Start.
 */
using UnityEngine;

public class CobbleStoneScript : MonoBehaviour {
	public Color bottomVertColor = Color.black;
	public Color topVertColor = Color.white;
	public float bottomVertY = -1;

	// Use this for initialization
	void Start () {
		GetComponent<Renderer>().material = Performance.Instance.settings.cobblestoneMaterial;
		SetMeshColor();
	}

	// Gradient
	void SetMeshColor() {
		// MeshFilter.mesh gives this object its own mesh instance, so the colors change only this
		// stone. Vertices below bottomVertY in mesh space get the bottom color, and all others the
		// top color.
		Mesh mesh = GetComponent<MeshFilter> ().mesh;
		Vector3[] verts = mesh.vertices;
		Color[] colors = new Color[verts.Length];

		for (int i = 0; i < verts.Length; i++) {
			if (verts[i].y < bottomVertY) {
				colors [i] = bottomVertColor;
			} else {
				colors [i] = topVertColor;
			}
		}

		mesh.colors = colors;
	}
}
