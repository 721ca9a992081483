using UnityEngine;


public class MyNGUITools {

	/// <summary>
	/// Cached on first lookup; Unity's overloaded null check makes a destroyed camera read as null,
	/// so the next call searches again.
	/// </summary>
	static private UICamera uiCamera = null;


	// -------------------------------------

	static public UICamera GetUICamera() {

		if (uiCamera == null) {
			uiCamera = (UICamera)GameObject.FindObjectOfType(typeof(UICamera));
			if (uiCamera == null) {
				Debug.LogError("Could not get NGUI camera object");
			}
		}
		return uiCamera;

	}


	static public Transform GetUICameraTransform() {

		UICamera curUiCamera = UICamera.first;
		if (curUiCamera != null) {
			return curUiCamera.transform;
		}
		return null;

	}


	static public void UISetActive(bool active) {

		UICamera uiCamera = UICamera.first;
		if (uiCamera == null) return;

		uiCamera.useMouse = active;
		uiCamera.useTouch = active;

	}


	// just like NGUITools.AddChild, but doesn't change the local scale
	static public GameObject AddChildNoScale(GameObject parent, GameObject prefab) {

		GameObject go = GameObject.Instantiate(prefab) as GameObject;
		if ((go != null) && (parent != null)) {
			Transform t = go.transform;
			Vector3 goScale = t.localScale;

			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			// Reapplies the scale read before reparenting, since setting parent keeps world scale
			// and would otherwise rescale the child under a scaled parent.
			t.localScale = goScale;

			// Copies the parent's layer to the root object only, not its children.
			go.layer = parent.layer;
		}
		return go;

	}


	static public void	StartSingleton(Transform t, int uiLayer) {

		Camera cam = NGUITools.FindCameraForLayer(uiLayer);
		Transform camTransform = (cam != null) ? cam.transform : null;

		// Only z survives reattaching; x and y are zeroed so the element centres on the camera.
		float originalZ = t.localPosition.z;

		if (camTransform != null) {
			t.parent        = camTransform;
			t.localPosition = new Vector3(0.0f, 0.0f, originalZ);
			t.localScale    = Vector3.one;
			UIAnchor anchor = t.GetComponent<UIAnchor>();
			if (anchor != null) {
				anchor.uiCamera = camTransform.GetComponent<Camera>();
			}
		}

	}


	/// <summary>
	/// This was ripped from UISlider.Update(). 
	/// </summary>

	static public Rect	GetScreenspaceRect(UIWidget widget) {

		// Get the corners
		Vector3[] corners = widget.worldCorners;
		// Throws if no UICamera exists; unlike GetUICamera, this path has no null check.
		UICamera cam = UICamera.first;

		// Calculate the screen position
		Vector3 v0 = cam.cachedCamera.WorldToScreenPoint(corners[0]);
		Vector3 v2 = cam.cachedCamera.WorldToScreenPoint(corners[2]);
		Rect r = new Rect(v0.x, v0.y, v2.x - v0.x, v2.y - v0.y);

		// Snap to a single pixel
		r = NGUIMath.MakePixelPerfect(r);

		// Make sure it's actually on the screen, since if it's on an offscreen
		// UI (like the heart row), it can cause problems with the clipping.
		int w = Screen.width;
		int h = Screen.height;
		// Moving xMin or yMin also shrinks the width or height, so the far edge stays put while
		// the rect is clipped to the screen.
		if (r.xMin < 0) {
			r.xMin = 0;
		}
		if (r.yMin < 0) {
			r.yMin = 0;
		}
		if (r.xMax > w) {
			r.xMax = w;
		}
		if (r.yMax > h) {
			r.yMax = h;
		}

		return r;

	}


}
