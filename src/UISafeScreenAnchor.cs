/*
 * Moves a top or bottom NGUI anchor inward so the UI stays inside a band whose aspect ratio
 * matches the minimum in Constants. This runs on enable, in edit mode as well, and again after
 * each inspector change through OnValidate.
 */
using UnityEngine;

[ExecuteInEditMode][RequireComponent(typeof(UIAnchor))]
public class UISafeScreenAnchor : MonoBehaviour {
	private void OnEnable() {
		UIAnchor anchor = GetComponent<UIAnchor> ();

		if (anchor == null) {
			Debug.LogError("No UIAnchor found on " + gameObject.name);
			return;
		}

		float clip = GetVerticalClip ();

		switch (anchor.side) {
		case UIAnchor.Side.BottomLeft:
		case UIAnchor.Side.BottomRight:
		case UIAnchor.Side.Bottom:
			// Replaces the whole offset, so the horizontal relative offset becomes 0; centre and
			// side anchors keep theirs.
			anchor.relativeOffset = new Vector2 (0, clip);
			break;
		case UIAnchor.Side.TopLeft:
		case UIAnchor.Side.Top:
		case UIAnchor.Side.TopRight:
			anchor.relativeOffset = new Vector2 (0, -clip);
			break;
		case UIAnchor.Side.Center:
		case UIAnchor.Side.Left:
		case UIAnchor.Side.Right:
		default:
			break;
		}
	}
	
	private float GetVerticalClip() {
		UICamera uiCamera = MyNGUITools.GetUICamera ();
		Camera cam = uiCamera.GetComponent<Camera> ();
		
		Rect pixelRect = cam.pixelRect;
		float cameraWidth = pixelRect.width;
		float cameraHeight = pixelRect.height;
		
		float minAspectRatio = SingletonPersistent<Constants>.Instance.minimumScreenAspectWidth / SingletonPersistent<Constants>.Instance.minimumScreenAspectHeight;
		
		// the number of view height pixels that clip the view width to the aspect ratio
		float target = cameraHeight - cameraWidth / minAspectRatio;
		
		// Screens no taller than the minimum ratio get 0 and keep the anchor at the edge.
		float ret = 0;
		if (target > 0.00001f) {
			// Half the excess height, as a fraction of screen height: a 1000x2400 view with a
			// minimum ratio of 0.5 gives a target of 400 and a result of 400/2/2400, about 0.083.
			ret = target / 2 / cameraHeight;
		}

		return ret;
	}

	private void OnValidate() {
		OnEnable();
	}
}
