using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The library of named spell shapes, read from the shapes file: {"shapes":[{"name":..,"vertices":..}]}.
/// </summary>
public class ShapesReader : MonoBehaviour {

	[System.Serializable]
	public class Shape {
		public string name;
		public string vertices;
	}

	[System.Serializable]
	class ShapesFile : SavedData {
		public List<Shape> shapes = new List<Shape>();
	}

	public TextAsset shapesFile;

	Dictionary<string, Shape> shapes = new Dictionary<string, Shape>();

	public void ReadJson() {
		ShapesFile file = new ShapesFile();
		file.SetFromJSONString(shapesFile.text);
		shapes.Clear();
		foreach (Shape shape in file.shapes) {
			shapes[shape.name] = shape;
		}
	}

	/// <summary>
	/// Null, with an error logged, for a name the file does not hold.
	/// </summary>
	public Shape GetByName(string name) {
		Shape shape;
		if (name != null && shapes.TryGetValue(name, out shape)) {
			return shape;
		}
		Debug.LogError("Shape " + name + " not found in the shapes file");
		return null;
	}
}
