using UnityEngine;

/// <summary>
/// The game's message box, built from its prefab under the UI camera on first use.
/// </summary>
public class UIMessageBox : Singleton<UIMessageBox> {

	public GameObject prefab; // Points to a prefab containing the UIMessageBoxContainer script
	private GameObject mChild;
	private UIMessageBoxContainer mBox;

	UIMessageBoxContainer MessageBox {
		get {
			if (mBox == null && prefab != null) {
				int layer = LayerMask.NameToLayer("NGUI Layer");
				Camera cam = NGUITools.FindCameraForLayer( layer );
				mChild = NGUITools.AddChild(cam.gameObject, prefab);
				mBox = mChild.GetComponent<UIMessageBoxContainer>();
				if (mBox == null) {
					Debug.LogError("No message box found", this);
					Destroy(mChild);
					prefab = null;
				}
			}
			return mBox;
		}
	}

	public void Show(string body, bool showYes, bool showNo, UIMessageBoxContainer.Callback callback = null) {
		UIMessageBoxContainer box = MessageBox;
		if (box != null) {
			box.callback = callback;
			box.Show(body, showYes, showNo);
		}
	}

	public void Close() {
		if (mBox != null) {
			mBox.Close();
		}
	}
}
