using System;
using UnityEngine;

/// <summary>
/// The device's finger and keys: puts them into the engine's input and runs the frames they take.
/// </summary>
public static class Finger
{
	/// <summary>Frames the finger takes from one point of a drag to the next.</summary>
	public const int FramesPerSegment = 6;

	/// <summary>Down for two frames, then lifted.</summary>
	public static void Tap(Vector2 at)
	{
		Input.SetTouch(true, at);
		Engine.Step();
		Engine.Step();
		Input.SetTouch(false, at);
		Engine.Step();
	}

	/// <summary>Down at the first point, moved evenly through the others, lifted at the last.</summary>
	public static void Drag(params Vector2[] points)
	{
		Down(points[0]);
		for (int i = 1; i < points.Length; i++) MoveTo(points[i]);
		Up();
	}

	static Vector2 at;

	/// <summary>The finger touches the point for a frame.</summary>
	public static void Down(Vector2 point)
	{
		at = point;
		Input.SetTouch(true, at);
		Engine.Step();
	}

	/// <summary>The finger, down, moves evenly to the point.</summary>
	public static void MoveTo(Vector2 point)
	{
		Vector2 from = at;
		for (int f = 1; f <= FramesPerSegment; f++)
		{
			at = Vector2.Lerp(from, point, f / (float)FramesPerSegment);
			Input.SetTouch(true, at);
			Engine.Step();
		}
	}

	/// <summary>The finger lifts where it is.</summary>
	public static void Up()
	{
		Input.SetTouch(false, at);
		Engine.Step();
	}

	/// <summary>Releases the key ("escape") during the next frame.</summary>
	public static void Key(string name)
	{
		KeyCode key;
		if (!Enum.TryParse(name, true, out key)) throw new ArgumentException("Unknown key " + name);
		Input.ReleaseKey(key);
		Engine.Step();
	}
}
