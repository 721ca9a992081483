/*
 * Builds a single sale message box on first use, under the camera that renders the NGUI Layer, and
 * then shows or closes it. Show gets the box through the MessageBox property and hands it the
 * callback and text.
 */
using UnityEngine;

public class UIMessageBoxSale : Singleton<UIMessageBoxSale> {

	public GameObject prefab; // Points to a prefab containing the UIMessageBoxContainer script
	private GameObject mChild;
	private UIMessageBoxContainer mBox;

	//////////////////////////////////////////////////
	// Properties
	//////////////////////////////////////////////////
	
	UIMessageBoxContainer MessageBox {
		get {
			if (mBox == null && prefab != null) {
				int layer = LayerMask.NameToLayer("NGUI Layer");
				Camera cam = NGUITools.FindCameraForLayer( layer );
				mChild = NGUITools.AddChild(cam.gameObject, prefab);
				mBox = mChild.GetComponent<UIMessageBoxContainer>();
				if (mBox == null) {
					Debug.LogError("No message box found", this);
					// box not found, destroy and reset prefab;
					Destroy(mChild);
					// Clearing the prefab makes later reads return null at once, instead of
					// retrying a prefab that has no container.
					prefab = null;
				}
			}
			return mBox;
		}
	}

	//////////////////////////////////////////////////
	// Methods
	//////////////////////////////////////////////////
	public void Show(string body, bool showYes, bool showNo, UIMessageBoxContainer.Callback callback) {
		UIMessageBoxContainer box = MessageBox;
		if (box != null) {
			box.callback = callback;
			box.Show(body, showYes, showNo);
		}
	}
	
	public void Close() {
		// Close never creates the box, so it does nothing before the first Show.
		if (mBox != null) {
			mBox.Close();
		}
	}
}
