using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Reads the commands of the README, one a line, and runs them against the running game.
/// </summary>
public class Shell
{
	readonly TextWriter output;

	public Shell(TextWriter output) { this.output = output; }

	public void Run(TextReader input)
	{
		string line;
		while (!Application.isQuitting && (line = input.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			if (line == "quit") break;
			Execute(line);
		}
	}

	public void Execute(string line)
	{
		string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		switch (words[0])
		{
			case "wait":
				Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
				break;
			case "show":
				Show();
				break;
			case "click":
				GameObject target = Find(words[1]);
				if (target == null) output.WriteLine("Nothing to click named " + words[1]);
				else
				{
					UICamera.Click(target);
					Engine.Step();
				}
				break;
			case "button":
				GUILayout.Click(line.Substring(line.IndexOf(' ') + 1));
				Engine.Step();
				break;
			case "tap":
			case "drag":
				Vector2[] points = new Vector2[words.Length - 1];
				try { for (int i = 1; i < words.Length; i++) points[i - 1] = Point(words[i]); }
				catch (ArgumentException e) { output.WriteLine(e.Message); break; }
				if (words[0] == "tap") Finger.Tap(points[0]);
				else Finger.Drag(points);
				break;
			case "key":
				Finger.Key(words[1]);
				break;
			default:
				output.WriteLine("Unknown command: " + line);
				break;
		}
	}

	/// <summary>"X,Y" in pixels, or the screen position of the active object whose name or path ends with the word.</summary>
	public static Vector2 Point(string word)
	{
		string[] xy = word.Split(',');
		float x, y;
		if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
			&& float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
			return new Vector2(x, y);
		GameObject go = Find(word);
		if (go == null) throw new ArgumentException("No active object named " + word);
		return ScreenPoint(go);
	}

	/// <summary>Where the object is on the screen, through the camera that draws its layer.</summary>
	public static Vector2 ScreenPoint(GameObject go)
	{
		Camera camera = NGUITools.FindCameraForLayer(go.layer) ?? Camera.main;
		return camera.WorldToScreenPoint(go.transform.position);
	}

	/// <summary>The active object whose name, or path from its root, ends with the given text.</summary>
	public static GameObject Find(string name)
	{
		foreach (GameObject go in Engine.ActiveObjects())
			if (("/" + PathOf(go)).EndsWith("/" + name)) return go;
		return null;
	}

	/// <summary>The first object below go (go included) with that name.</summary>
	public static GameObject FindBelow(GameObject go, string name)
	{
		if (go.name == name) return go;
		foreach (Transform child in go.transform)
		{
			GameObject found = FindBelow(child.gameObject, name);
			if (found != null) return found;
		}
		return null;
	}

	static string PathOf(GameObject go)
	{
		string path = go.name;
		for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
		return path;
	}

	void Show()
	{
		output.WriteLine("scene: " + SceneManager.GetActiveScene().name);
		if (Camera.main != null) output.WriteLine("camera background: " + Camera.main.backgroundColor);
		foreach (GameObject go in Engine.ActiveObjects())
		{
			UILabel label = go.GetComponent<UILabel>();
			if (label != null && label.text.Length > 0) output.WriteLine("label " + PathOf(go) + ": " + label.text);
			if (go.layer == LayerMask.NameToLayer("NGUI Layer") && go.GetComponent<Collider>() != null && go.GetComponent<UIScrollView>() == null)
			{
				Vector2 at = ScreenPoint(go);
				output.WriteLine("button " + PathOf(go) + " at " + (int)at.x + "," + (int)at.y);
			}
			MeshFilter filter = go.GetComponent<MeshFilter>();
			if (filter != null && filter.sharedMesh != null)
				output.WriteLine("mesh " + PathOf(go) + ": " + filter.sharedMesh.vertexCount + " vertices, " + filter.sharedMesh.VisibleTriangleCount + " triangles");
			SmoothMoves.BoneAnimation anim = go.GetComponent<SmoothMoves.BoneAnimation>();
			if (anim != null) output.WriteLine("animation " + PathOf(go) + ": " + anim.CurrentClipName);
			EnergyBeam beam = go.GetComponent<EnergyBeam>();
			if (beam != null)
				output.WriteLine("beam " + PathOf(go) + ": halves meet at " + beam.param.ToString("0.000", CultureInfo.InvariantCulture)
					+ (beam.CriticalStrikeActive ? ", critical strike marker at x " + beam.GetCriticalStrikePosition().x.ToString("0.00", CultureInfo.InvariantCulture) : ""));
			WandBarProto bar = go.GetComponent<WandBarProto>();
			if (bar != null) output.WriteLine("bar " + PathOf(go) + ": charge " + bar.Charge.ToString("0.00", CultureInfo.InvariantCulture));
			if (go.name == "Sparks") output.WriteLine("bolts meet at x " + go.transform.position.x.ToString("0.0", CultureInfo.InvariantCulture));
			TextMesh text = go.GetComponent<TextMesh>();
			if (text != null && text.text.Length > 0) output.WriteLine("text " + PathOf(go) + ": " + text.text);
		}
		ShowDuel();
	}

	/// <summary>The nodes a stroke passes through to draw the shape: its first node, then each segment's end.</summary>
	public static int[] ShapePath(SpellShape shape)
	{
		int[] nodes = new int[shape.SegmentCount + 1];
		nodes[0] = shape.GetSegment(0).begin;
		for (int i = 0; i < shape.SegmentCount; i++) nodes[i + 1] = shape.GetSegment(i).end;
		return nodes;
	}

	/// <summary>The hero's outfit bones that AdaChar shows or hides, and those it gives other textures.</summary>
	static readonly string[] hideableBones = { "Hood", "HoodBack", "HeadBand", "Sash" };
	static readonly string[] swappedBones = { "Wand", "LLowArm", "RLowArm", "Brooch", "Belt", "Torso" };

	/// <summary>In a duel: the gem on the circle as the nodes to drag through, the hearts, the beam and the hero's outfit.</summary>
	void ShowDuel()
	{
		DrawLevelManager draw = (DrawLevelManager)UnityEngine.Object.FindObjectOfType(typeof(DrawLevelManager));
		MagicFightManager fight = (MagicFightManager)UnityEngine.Object.FindObjectOfType(typeof(MagicFightManager));
		if (draw == null || fight == null || fight.EnergyBeam == null) return;
		if (draw.SpellGem != null && draw.SpellCircle.gameObject.activeSelf)
		{
			output.WriteLine("gem to draw: " + string.Join(" ", Array.ConvertAll(ShapePath(draw.SpellGem.SpellShape), n => "Node" + n)));
		}
		output.WriteLine("duel: " + (fight.IsFighting ? "fighting" : "over") + ", hero's life points " + fight.HeroLifePoints);
		SmoothMoves.BoneAnimation anim = fight.adaChar.GetComponentInChildren<SmoothMoves.BoneAnimation>();
		string pieces = "";
		foreach (string bone in hideableBones)
			if (!anim.IsBoneHidden(bone)) pieces += " " + bone;
		foreach (string bone in swappedBones)
			if (anim.GetBoneTexture(bone) != null) pieces += " " + bone + "=" + anim.GetBoneTexture(bone);
		output.WriteLine("hero: costume colour " + fight.adaChar.newMat.GetColor("_AltColor") + ", shown:" + pieces);
	}
}
