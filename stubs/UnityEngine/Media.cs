// Stand-in for UnityEngine's textures, legacy animation, text meshes, rigid bodies, rect transforms
// and the immediate-mode GUI button. Art is blank: a texture keeps its size, an animation clip its
// name and length.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4 }

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { format = textureFormat; }

		public int width { get; private set; }
		public int height { get; private set; }
		public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
		/// <summary>True once ReadPixels has copied the screen into it.</summary>
		public bool hasScreenPixels { get; private set; }

		public void ReadPixels(Rect source, int destX, int destY) { hasScreenPixels = true; }
		public void Apply() { }
	}

	public class AnimationClip : Object
	{
		public float length = 0.5f;
	}

	public class Animation : Behaviour
	{
		public AnimationClip clip;
		public AnimationClip[] clips = new AnimationClip[0];
		AnimationClip playing;

		internal AnimationClip FindClip(string name)
		{
			if (string.IsNullOrEmpty(name)) return clip;
			return Array.Find(clips, c => c.name == name) ?? (clip != null && clip.name == name ? clip : null);
		}

		/// <summary>Plays the named clip, or the default one for null.</summary>
		public bool Play(string animation)
		{
			playing = FindClip(animation);
			return playing != null;
		}

		public void Stop() { playing = null; }
	}

	public class TextMesh : Component
	{
		public string text = "";
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
	}

	public class RectOffset
	{
		public int left, right, top, bottom;
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta = new Vector2(100f, 100f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
	}

	public sealed class GUILayoutOption
	{
	}

	/// <summary>The immediate-mode GUI: a button is pressed in the frame after the host clicks it.</summary>
	public static class GUILayout
	{
		static string clicked;
		static int clickFrame = -1;

		static GUILayout()
		{
			Engine.Resetting += () => { clicked = null; clickFrame = -1; };
		}

		/// <summary>The host clicks the button with this text; it answers true during the next frame.</summary>
		public static void Click(string text)
		{
			clicked = text;
			clickFrame = Time.frameCount + 1;
		}

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			return clickFrame == Time.frameCount && clicked == text;
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
	}
}

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UnityEngine.EventSystems.UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }

		public Axis startAxis { get; set; }
		public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
		public Vector2 spacing { get; set; }
	}
}

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled }

	/// <summary>Stand-in for Unity Analytics: each event is printed; nothing leaves the machine.</summary>
	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			List<string> parts = new List<string>();
			if (eventData != null)
				foreach (KeyValuePair<string, object> pair in eventData) parts.Add(pair.Key + "=" + pair.Value);
			Debug.output("Analytics: " + customEventName + " {" + string.Join(", ", parts) + "}");
			return AnalyticsResult.Ok;
		}
	}
}

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
}
