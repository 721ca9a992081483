// Stand-in for NGUI 3: widgets kept as data (text, sprite name, colour, size, fill), the UI camera
// that turns the device's finger and keys into OnPress/OnDrag/OnClick messages and onKey, buttons
// with their onClick delegates, the tweeners, grid, scroll view, spring panel, toggles, anchors and
// the NGUITools helpers the game calls. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AnimationOrTween
{
	public enum Direction { Reverse = -1, Toggle = 0, Forward = 1 }
	public enum EnableCondition { DoNothing, EnableThenPlay, IgnoreDisabledState }
	public enum DisableCondition { DisableAfterReverse = -1, DoNotDisable = 0, DisableAfterForward = 1 }
}

public class EventDelegate
{
	public delegate void Callback();

	readonly Callback callback;
	public MonoBehaviour target;
	public string methodName;

	public EventDelegate(Callback call) { callback = call; }
	public EventDelegate(MonoBehaviour target, string methodName) { this.target = target; this.methodName = methodName; }

	/// <summary>Runs the callback, or the target's method found by name.</summary>
	public void Execute()
	{
		if (callback != null) callback();
		else if (target != null) Engine.CallMessage(target, methodName, null);
	}

	/// <summary>Replaces what the list held with the callback.</summary>
	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		EventDelegate d = new EventDelegate(callback);
		list.Clear();
		list.Add(d);
		return d;
	}

	public static void Execute(List<EventDelegate> list)
	{
		foreach (EventDelegate d in list.ToArray()) d.Execute();
	}
}

public class UIWidget : MonoBehaviour
{
	public Color mColor = Color.white;
	public int mWidth = 100;
	public int mHeight = 100;

	public virtual Color color { get { return mColor; } set { mColor = value; } }
	public float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public int width { get { return mWidth; } set { mWidth = value; } }
	public int height { get { return mHeight; } set { mHeight = value; } }

	/// <summary>Bottom-left, top-left, top-right, bottom-right, around the object's centre.</summary>
	public Vector3[] worldCorners
	{
		get
		{
			// Corners are always taken around the object's centre here, whereas NGUI places them
			// by the widget's pivot.
			float w = mWidth / 2f, h = mHeight / 2f;
			return new[]
			{
				transform.TransformPoint(new Vector3(-w, -h, 0f)), transform.TransformPoint(new Vector3(-w, h, 0f)),
				transform.TransformPoint(new Vector3(w, h, 0f)), transform.TransformPoint(new Vector3(w, -h, 0f))
			};
		}
	}

	/// <summary>
	/// This is empty here, and UISprite does not override it; NGUI rounds the widget to whole
	/// pixels, and a sprite there takes its sprite's size.
	/// </summary>
	public virtual void MakePixelPerfect() { }
}

public class UIBasicSprite : UIWidget
{
	public float mFillAmount = 1f;
	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UISprite : UIBasicSprite
{
	public string mSpriteName = "";
	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

public class UITexture : UIBasicSprite
{
	public Texture mTexture;
	public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }

	/// <summary>Takes the texture's size.</summary>
	public override void MakePixelPerfect()
	{
		Texture2D t = mTexture as Texture2D;
		if (t != null) { width = t.width; height = t.height; }
	}
}

public class UILabel : UIWidget
{
	public string mText = "";
	public string text { get { return mText; } set { mText = value ?? ""; } }
}

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 1280;

	/// <summary>
	/// This is always manualHeight, whatever the screen; NGUI's root picks its active height from
	/// its scaling style and the screen size.
	/// </summary>
	public int activeHeight { get { return manualHeight; } }

	/// <summary>UI units per screen pixel.</summary>
	public float pixelSizeAdjustment { get { return manualHeight / (float)Screen.height; } }
}

public class UIButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public bool isEnabled = true;

	void OnClick()
	{
		if (isEnabled && enabled) EventDelegate.Execute(onClick);
	}
}

public class UIEventTrigger : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	void OnClick() { EventDelegate.Execute(onClick); }
}

/// <summary>
/// The class is empty in this stub; NGUI's popup list holds its items, the selection and change
/// callbacks.
/// </summary>
public class UIPopupList : MonoBehaviour
{
}

public class UIToggle : MonoBehaviour
{
	bool isOn;
	/// <summary>
	/// Setting only stores the state; NGUI's toggle also runs its onChange delegates and turns off
	/// the other toggles of its group.
	/// </summary>
	public bool value { get { return isOn; } set { isOn = value; } }
}

public class UIInput : MonoBehaviour
{
	public UILabel label;
	string mDefaultText = "";
	public string value = "";
	public string defaultText { get { return mDefaultText; } set { mDefaultText = value; if (label != null && string.IsNullOrEmpty(this.value)) label.text = value; } }
}

/// <summary>
/// This only holds settings and nothing moves the object, while NGUI's anchor keeps it at the
/// chosen side of the camera's view.
/// </summary>
public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

	public Camera uiCamera;
	public Side side = Side.Center;
	public Vector2 relativeOffset = Vector2.zero;
}

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool repositionNow;

	void Start() { Reposition(); }

	void Update()
	{
		if (repositionNow) { repositionNow = false; Reposition(); }
	}

	/// <summary>Lays the active children out in a row (or column), a cell apart, in sibling order.</summary>
	public void Reposition()
	{
		// Children are laid out in one line only, in sibling order, with no wrapping or sorting;
		// NGUI's grid can wrap after a set count per line and sort its children.
		int i = 0;
		foreach (Transform child in transform)
		{
			if (!child.gameObject.activeSelf) continue;
			child.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * i, 0f, child.localPosition.z)
				: new Vector3(0f, -cellHeight * i, child.localPosition.z);
			i++;
		}
	}
}

public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical }

	public Movement movement = Movement.Horizontal;
	public float scrollWheelFactor = 0.25f;
	bool pressed;

	public void Press(bool pressed)
	{
		this.pressed = pressed;
		if (pressed)
		{
			SpringPanel spring = GetComponent<SpringPanel>();
			if (spring != null) spring.enabled = false;
		}
	}

	/// <summary>Moves the panel with the finger's movement in this frame, along its axis.</summary>
	public void Drag()
	{
		if (!pressed) return;
		Vector2 d = UICamera.currentDelta * UICamera.UnitsPerPixel;
		// There is no clamping to the panel's bounds and no momentum after release, unlike NGUI's
		// scroll view.
		transform.localPosition += movement == Movement.Horizontal ? new Vector3(d.x, 0f, 0f) : new Vector3(0f, d.y, 0f);
	}

	public void Scroll(float delta)
	{
		transform.localPosition += movement == Movement.Horizontal ? new Vector3(delta * scrollWheelFactor * 100f, 0f, 0f) : new Vector3(0f, delta * scrollWheelFactor * 100f, 0f);
	}
}

public class SpringPanel : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	/// <summary>Springs the object's local position to the target.</summary>
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>() ?? go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}

	void Update()
	{
		// This is a plain lerp with no finish callback; NGUI's spring panel can call an onFinished
		// delegate when it arrives.
		transform.localPosition = Vector3.Lerp(transform.localPosition, target, strength * Time.unscaledDeltaTime);
		if ((transform.localPosition - target).sqrMagnitude < 0.01f)
		{
			transform.localPosition = target;
			enabled = false;
		}
	}
}

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut }

	public Method method = Method.Linear;
	public float duration = 1f;
	public bool ignoreTimeScale = true;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	float factor;
	float direction = 1f;

	/// <summary>Plays toward the end (forward) or the start, from where it is.</summary>
	public void Play(bool forward)
	{
		direction = forward ? 1f : -1f;
		enabled = true;
	}

	public void PlayForward() { Play(true); }

	public void ResetToBeginning()
	{
		factor = direction > 0f ? 0f : 1f;
		Sample(factor);
	}

	/// <summary>
	/// A tween plays once only: there is no delay and no loop or ping-pong style, which NGUI's
	/// tweeners have.
	/// </summary>
	void Update()
	{
		float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		factor = duration > 0f ? Mathf.Clamp01(factor + direction * dt / duration) : (direction > 0f ? 1f : 0f);
		Sample(factor);
		if ((direction > 0f && factor >= 1f) || (direction < 0f && factor <= 0f))
		{
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
	}

	void Sample(float f)
	{
		if (method == Method.EaseInOut) f = f - Mathf.Sin(f * 2f * Mathf.PI) / (2f * Mathf.PI);
		else if (method == Method.EaseIn) f = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - f));
		else if (method == Method.EaseOut) f = Mathf.Sin(0.5f * Mathf.PI * f);
		OnUpdate(f);
	}

	protected abstract void OnUpdate(float factor);

	/// <summary>Adds or reuses the tweener on the object and plays it from the start.</summary>
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>() ?? go.AddComponent<T>();
		comp.duration = duration;
		comp.factor = 0f;
		comp.direction = 1f;
		comp.method = Method.Linear;
		comp.enabled = true;
		return comp;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate(float f) { transform.localScale = Vector3.Lerp(from, to, f); }

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale comp = Begin<TweenScale>(go, duration);
		comp.from = go.transform.localScale;
		comp.to = scale;
		return comp;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float f) { transform.localPosition = Vector3.Lerp(from, to, f); }
}

public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float f) { transform.localRotation = Quaternion.Euler(Vector3.Lerp(from, to, f)); }
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	protected override void OnUpdate(float f)
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w != null) w.color = Color.Lerp(from, to, f);
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	protected override void OnUpdate(float f)
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w != null) w.alpha = Mathf.Lerp(from, to, f);
	}
}

/// <summary>Plays a legacy Animation clip and, when set so, turns the object off after playing it backward.</summary>
public class ActiveAnimation : MonoBehaviour
{
	Animation anim;
	float remaining;
	AnimationOrTween.Direction direction;
	AnimationOrTween.DisableCondition disable;

	public static ActiveAnimation Play(Animation anim, string clipName, AnimationOrTween.Direction playDirection,
		AnimationOrTween.EnableCondition enableBeforePlay, AnimationOrTween.DisableCondition disableCondition)
	{
		ActiveAnimation aa = anim.GetComponent<ActiveAnimation>() ?? anim.gameObject.AddComponent<ActiveAnimation>();
		aa.anim = anim;
		aa.direction = playDirection;
		aa.disable = disableCondition;
		AnimationClip clip = anim.FindClip(clipName);
		// The clip always plays forward from its start and enableBeforePlay is ignored; NGUI's
		// plays Reverse by running the clip backward and can enable the object first.
		anim.Play(clipName);
		aa.remaining = clip != null ? clip.length : 0f;
		aa.enabled = true;
		return aa;
	}

	void Update()
	{
		remaining -= Time.unscaledDeltaTime;
		if (remaining > 0f) return;
		enabled = false;
		anim.Stop();
		if ((int)disable == (int)direction) anim.gameObject.SetActive(false);
	}
}

public class UICamera : MonoBehaviour
{
	public delegate void KeyCodeDelegate(GameObject go, KeyCode key);

	/// <summary>Called with each key released.</summary>
	public static KeyCodeDelegate onKey;
	public static RaycastHit lastHit;
	/// <summary>How far the finger moved in this frame, in pixels, while dragging.</summary>
	public static Vector2 currentDelta;

	/// <summary>
	/// useMouse is never read: input comes only from the single touch point, with no mouse
	/// handling, unlike NGUI, which handles mouse buttons and hover.
	/// </summary>
	public bool useMouse = true;
	public bool useTouch = true;
	public LayerMask eventReceiverMask = -1;
	/// <summary>Pixels the finger may move before a press stops counting as a click.</summary>
	public float touchClickThreshold = 40f;

	GameObject pressed;
	bool down;
	Vector2 start, last;

	static UICamera()
	{
		Engine.Resetting += () => { onKey = null; lastHit = new RaycastHit(); currentDelta = Vector2.zero; };
	}

	public Camera cachedCamera { get { return GetComponent<Camera>(); } }

	/// <summary>The first active UI camera.</summary>
	public static UICamera first
	{
		get
		{
			foreach (GameObject go in Engine.ActiveObjects())
			{
				UICamera c = go.GetComponent<UICamera>();
				if (c != null && c.enabled) return c;
			}
			return null;
		}
	}

	/// <summary>World units of the UI per screen pixel.</summary>
	internal static float UnitsPerPixel
	{
		get
		{
			UICamera c = first;
			Camera cam = c != null ? c.cachedCamera : null;
			return cam != null && cam.orthographic ? 2f * cam.orthographicSize / cam.pixelHeight : 1f;
		}
	}

	/// <summary>What the UI camera's ray hits at a screen point, on its layers.</summary>
	public GameObject Raycast(Vector2 position)
	{
		RaycastHit hit;
		Camera cam = cachedCamera;
		if (cam == null || !Physics.Raycast(cam.ScreenPointToRay(position), out hit, float.MaxValue, eventReceiverMask & cam.cullingMask)) return null;
		lastHit = hit;
		return hit.collider.gameObject;
	}

	/// <summary>A press and release on the object, as a tap on it would give.</summary>
	public static void Click(GameObject go)
	{
		Collider c = go.GetComponent<Collider>();
		if (c != null) { RaycastHit hit = new RaycastHit(); hit.collider = c; lastHit = hit; }
		go.SendMessage("OnPress", true);
		go.SendMessage("OnPress", false);
		go.SendMessage("OnClick");
	}

	void Update()
	{
		if (this != first) return;
		// Only Escape reaches onKey here; NGUI passes every key to onKey and to the selected
		// object.
		if (Input.GetKeyUp(KeyCode.Escape) && onKey != null) onKey(pressed, KeyCode.Escape);
		if (!useTouch) { down = false; return; }

		Vector2 position = Input.touchPoint;
		if (Input.touchDown && !down)
		{
			down = true;
			start = last = position;
			pressed = Raycast(position);
			if (pressed != null) pressed.SendMessage("OnPress", true);
		}
		else if (Input.touchDown && down)
		{
			currentDelta = position - last;
			if (pressed != null && currentDelta != Vector2.zero) pressed.SendMessage("OnDrag", currentDelta);
		}
		else if (!Input.touchDown && down)
		{
			down = false;
			if (pressed != null)
			{
				pressed.SendMessage("OnPress", false);
				if ((position - start).magnitude < touchClickThreshold && Raycast(position) == pressed) pressed.SendMessage("OnClick");
			}
		}
		last = position;
	}
}

public static class NGUITools
{
	/// <summary>An empty child at the parent's origin, on its layer.</summary>
	public static GameObject AddChild(GameObject parent)
	{
		GameObject go = new GameObject("GameObject");
		Attach(go, parent);
		return go;
	}

	/// <summary>A copy of the prefab under the parent, its local transform reset, on the parent's layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = UnityEngine.Object.Instantiate(prefab);
		Attach(go, parent);
		return go;
	}

	static void Attach(GameObject go, GameObject parent)
	{
		if (parent == null) return;
		go.transform.SetParent(parent.transform, false);
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	/// <summary>A box collider around the widgets of the object and its children.</summary>
	public static BoxCollider AddWidgetCollider(GameObject go)
	{
		BoxCollider box = go.GetComponent<BoxCollider>() ?? go.AddComponent<BoxCollider>();
		Vector3 min = new Vector3(float.MaxValue, float.MaxValue, 0f), max = new Vector3(float.MinValue, float.MinValue, 0f);
		bool any = false;
		foreach (UIWidget w in Widgets(go.transform))
		{
			foreach (Vector3 corner in w.worldCorners)
			{
				Vector3 p = go.transform.InverseTransformPoint(corner);
				min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), 0f);
				max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), 0f);
				any = true;
			}
		}
		box.center = any ? (min + max) / 2f : Vector3.zero;
		box.size = any ? new Vector3(max.x - min.x, max.y - min.y, 0f) : Vector3.zero;
		return box;
	}

	static IEnumerable<UIWidget> Widgets(Transform t)
	{
		foreach (UIWidget w in t.GetComponents<UIWidget>()) yield return w;
		foreach (Transform child in t)
			foreach (UIWidget w in Widgets(child)) yield return w;
	}

	/// <summary>The active camera whose culling mask holds the layer.</summary>
	public static Camera FindCameraForLayer(int layer)
	{
		foreach (GameObject go in Engine.ActiveObjects())
		{
			Camera c = go.GetComponent<Camera>();
			if (c != null && c.enabled && (c.cullingMask & (1 << layer)) != 0) return c;
		}
		return null;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
		{
			T found = t.GetComponent<T>();
			if (found != null) return found;
		}
		return null;
	}

	public static void SetActive(GameObject go, bool state) { go.SetActive(state); }
}

public static class NGUIMath
{
	public static Rect MakePixelPerfect(Rect rect)
	{
		return new Rect(Mathf.Round(rect.x), Mathf.Round(rect.y), Mathf.Round(rect.width), Mathf.Round(rect.height));
	}
}
