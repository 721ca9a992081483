// Stand-in for UnityEngine's rendering types. Nothing is drawn: meshes keep the vertices, colours,
// uvs and indices the game sets (checked as the engine checks them), materials their colour, lights
// and flares their values, particle systems whether they play.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum MeshTopology { Triangles = 0, TriangleStrip = 1, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

	public class Mesh : Object
	{
		Vector3[] meshVertices = new Vector3[0];
		Color[] meshColors = new Color[0];
		Vector2[] meshUv = new Vector2[0];
		Vector3[] meshNormals = new Vector3[0];
		int[] meshIndices = new int[0];
		MeshTopology meshTopology = MeshTopology.Triangles;

		public bool isDynamic { get; private set; }
		public void MarkDynamic() { isDynamic = true; }

		public void Clear()
		{
			meshVertices = new Vector3[0];
			meshColors = new Color[0];
			meshUv = new Vector2[0];
			meshNormals = new Vector3[0];
			meshIndices = new int[0];
		}

		public int vertexCount { get { return meshVertices.Length; } }

		/// <summary>Rejected, as by the engine, when the indices refer past the new vertices.</summary>
		public Vector3[] vertices
		{
			get { return (Vector3[])meshVertices.Clone(); }
			set
			{
				foreach (int i in meshIndices)
					if (i >= value.Length)
					{
						Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
						return;
					}
				meshVertices = (Vector3[])value.Clone();
			}
		}

		public Color[] colors { get { return (Color[])meshColors.Clone(); } set { meshColors = (Color[])value.Clone(); } }

		public Color32[] colors32
		{
			get { return Array.ConvertAll(meshColors, c => (Color32)c); }
			set { meshColors = Array.ConvertAll(value, c => (Color)c); }
		}

		public Vector2[] uv { get { return (Vector2[])meshUv.Clone(); } set { meshUv = (Vector2[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])meshNormals.Clone(); } set { meshNormals = (Vector3[])value.Clone(); } }

		public int[] triangles
		{
			get { return GetIndices(0); }
			set { SetIndices(value, MeshTopology.Triangles, 0); }
		}

		/// <summary>Rejected, as by the engine, when an index refers past the vertices.</summary>
		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			foreach (int i in indices)
				if (i < 0 || i >= meshVertices.Length)
				{
					Debug.LogError("Mesh.SetIndices: some indices are referencing out of bounds vertices.");
					return;
				}
			meshIndices = (int[])indices.Clone();
			// The submesh argument is ignored here and in GetIndices: every call replaces one
			// shared index list and topology, unlike Unity, which keeps indices per submesh.
			meshTopology = topology;
		}

		public int[] GetIndices(int submesh) { return (int[])meshIndices.Clone(); }

		/// <summary>
		/// Does nothing in this stub; Unity recomputes the mesh bounds from its vertices.
		/// </summary>
		public void RecalculateBounds() { }

		/// <summary>Triangles with three different vertices; a strip's degenerate joins are left out.</summary>
		public int VisibleTriangleCount
		{
			get
			{
				int count = 0;
				if (meshTopology == MeshTopology.TriangleStrip)
				{
					for (int i = 2; i < meshIndices.Length; i++)
						if (Distinct(meshIndices[i - 2], meshIndices[i - 1], meshIndices[i])) count++;
				}
				else if (meshTopology == MeshTopology.Triangles)
				{
					for (int i = 2; i < meshIndices.Length; i += 3)
						if (Distinct(meshIndices[i - 2], meshIndices[i - 1], meshIndices[i])) count++;
				}
				return count;
			}
		}

		static bool Distinct(int a, int b, int c) { return a != b && b != c && a != c; }

		internal override Object CloneAsset()
		{
			Mesh copy = (Mesh)base.CloneAsset();
			copy.meshVertices = (Vector3[])meshVertices.Clone();
			copy.meshColors = (Color[])meshColors.Clone();
			copy.meshUv = (Vector2[])meshUv.Clone();
			copy.meshNormals = (Vector3[])meshNormals.Clone();
			copy.meshIndices = (int[])meshIndices.Clone();
			return copy;
		}
	}

	public class MeshFilter : Component
	{
		Mesh shared;
		bool owned;

		public Mesh sharedMesh { get { return shared; } set { shared = value; owned = false; } }

		/// <summary>This filter's own mesh: a shared one is copied on first use, as in the engine.</summary>
		public Mesh mesh
		{
			get
			{
				if (!owned && shared != null) { shared = Instantiate(shared); owned = true; }
				return shared;
			}
			set { shared = value; owned = true; }
		}
	}

	public class Shader : Object
	{
	}

	public class Texture : Object
	{
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> colorValues = new Dictionary<string, Color>();

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			mainTexture = source.mainTexture;
			foreach (KeyValuePair<string, Color> pair in source.colorValues) colorValues[pair.Key] = pair.Value;
		}

		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public void SetColor(string propertyName, Color value) { colorValues[propertyName] = value; }

		public Color GetColor(string propertyName)
		{
			Color c;
			return colorValues.TryGetValue(propertyName, out c) ? c : Color.white;
		}

		internal override Object CloneAsset() { return new Material(this); }
	}

	public class Renderer : Component
	{
		Material sharedMat;
		bool ownMaterial;

		public bool enabled { get; set; } = true;

		/// <summary>This renderer's own copy of its material, made on first use, as in the engine.</summary>
		public Material material
		{
			get
			{
				if (!ownMaterial && sharedMat != null) { sharedMat = new Material(sharedMat); ownMaterial = true; }
				return sharedMat;
			}
			set { sharedMat = value; ownMaterial = false; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
	}

	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
	}

	public class Flare : Object
	{
	}

	public class LensFlare : Behaviour
	{
		public float brightness = 1f;
		public Color color = Color.white;
		public Flare flare;
	}

	public class ParticleSystem : Component
	{
		public struct MinMaxCurve
		{
			public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
			public float constantMin { get; set; }
			public float constantMax { get; set; }
		}

		public struct MinMaxGradient
		{
			public MinMaxGradient(Color color) { this.color = color; }
			public Color color { get; set; }
			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
		}

		/// <summary>A handle: what is set on a copy is set on the system.</summary>
		public struct MainModule
		{
			readonly ParticleSystem system;
			internal MainModule(ParticleSystem system) { this.system = system; }
			public MinMaxGradient startColor { get { return system.startColor; } set { system.startColor = value; } }
		}

		/// <summary>A handle: what is set on a copy is set on the system.</summary>
		public struct EmissionModule
		{
			readonly ParticleSystem system;
			internal EmissionModule(ParticleSystem system) { this.system = system; }
			public MinMaxCurve rateOverTime { get { return system.rateOverTime; } set { system.rateOverTime = value; } }
		}

		public MinMaxGradient startColor = new MinMaxGradient(Color.white);
		public MinMaxCurve rateOverTime = new MinMaxCurve(10f);
		bool playing;

		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }

		public void Play() { playing = true; }
		public void Stop() { playing = false; }
	}
}
