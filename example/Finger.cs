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
		Input.SetTouch(true, points[0]);
		Engine.Step();
		for (int i = 1; i < points.Length; i++)
			for (int f = 1; f <= FramesPerSegment; f++)
			{
				Input.SetTouch(true, Vector2.Lerp(points[i - 1], points[i], f / (float)FramesPerSegment));
				Engine.Step();
			}
		Input.SetTouch(false, points[points.Length - 1]);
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
