// Stand-in for UnityEngine.Input: the device's one finger and its keys, as the host (the example,
// a test) sets them before each frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> releasedNext = new HashSet<KeyCode>();

		static Input()
		{
			Engine.Resetting += () => { touching = false; released.Clear(); releasedNext.Clear(); };
		}

		static bool touching;
		static Vector2 touchPosition;

		public static bool touchDown { get { return touching; } }
		public static Vector2 touchPoint { get { return touchPosition; } }

		/// <summary>The host puts the finger down at a screen point, moves it, or lifts it.</summary>
		public static void SetTouch(bool down, Vector2 position)
		{
			touching = down;
			touchPosition = position;
		}

		/// <summary>The host releases a key; GetKeyUp answers true during the next frame.</summary>
		public static void ReleaseKey(KeyCode key) { releasedNext.Add(key); }

		public static bool GetKeyUp(KeyCode key) { return released.Contains(key); }

		internal static void NextFrame()
		{
			released.Clear();
			released.UnionWith(releasedNext);
			releasedNext.Clear();
		}
	}
}
