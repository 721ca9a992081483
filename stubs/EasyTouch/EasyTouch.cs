// Stand-in for EasyTouch: turns the device's finger (UnityEngine.Input) into its gesture events
// during its Update. A touch starts with On_TouchStart, picking the object whose collider lies under
// the finger on the pickable layers; moving past a small tolerance starts a drag (On_DragStart,
// On_Drag each frame it moves); lifting ends it (On_TouchUp, then On_DragEnd, or On_SimpleTap for a
// short touch that did not drag).
using UnityEngine;

public class Gesture
{
	public int fingerIndex;
	public Vector2 position;
	public Vector2 startPosition;
	public Vector2 deltaPosition;
	public float actionTime;
	public GameObject pickObject;
}

public class EasyTouch : MonoBehaviour
{
	public delegate void TouchStartHandler(Gesture gesture);
	public delegate void TouchUpHandler(Gesture gesture);
	public delegate void SimpleTapHandler(Gesture gesture);
	public delegate void DragStartHandler(Gesture gesture);
	public delegate void DragHandler(Gesture gesture);
	public delegate void DragEndHandler(Gesture gesture);

	public static event TouchStartHandler On_TouchStart;
	public static event TouchUpHandler On_TouchUp;
	public static event SimpleTapHandler On_SimpleTap;
	public static event DragStartHandler On_DragStart;
	public static event DragHandler On_Drag;
	public static event DragEndHandler On_DragEnd;

	public static EasyTouch instance;

	public LayerMask pickableLayers = -1;
	/// <summary>Pixels the finger may move before a touch becomes a drag.</summary>
	public float StationnaryTolerance = 15f;
	/// <summary>Seconds after which a touch is no longer a tap.</summary>
	public float longTapTime = 1f;

	bool down, dragging;
	Vector2 start, last;
	float downTime;
	GameObject picked;

	static EasyTouch()
	{
		Engine.Resetting += () => { On_TouchStart = null; On_TouchUp = null; On_SimpleTap = null; On_DragStart = null; On_Drag = null; On_DragEnd = null; };
	}

	void Awake()
	{
		instance = this;
	}

	public static Camera GetCamera() { return Camera.main; }

	Gesture Make(Vector2 position)
	{
		return new Gesture { position = position, startPosition = start, deltaPosition = position - last, actionTime = Time.realtimeSinceStartup - downTime, pickObject = picked };
	}

	GameObject Pick(Vector2 position)
	{
		Camera camera = GetCamera();
		RaycastHit hit;
		if (camera != null && Physics.Raycast(camera.ScreenPointToRay(position), out hit, float.MaxValue, pickableLayers))
			return hit.collider.gameObject;
		return null;
	}

	void Update()
	{
		Vector2 position = Input.touchPoint;
		if (Input.touchDown && !down)
		{
			down = true;
			dragging = false;
			start = last = position;
			downTime = Time.realtimeSinceStartup;
			picked = Pick(position);
			On_TouchStart?.Invoke(Make(position));
		}
		else if (Input.touchDown && down)
		{
			if (!dragging && (position - start).magnitude > StationnaryTolerance)
			{
				dragging = true;
				On_DragStart?.Invoke(Make(position));
			}
			if (dragging && position != last) On_Drag?.Invoke(Make(position));
		}
		else if (!Input.touchDown && down)
		{
			down = false;
			Gesture g = Make(position);
			On_TouchUp?.Invoke(g);
			if (dragging) On_DragEnd?.Invoke(g);
			else if (g.actionTime < longTapTime) On_SimpleTap?.Invoke(g);
		}
		last = position;
	}
}
