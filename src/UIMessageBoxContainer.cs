using UnityEngine;

/// <summary>
/// The panel of a message box: its text, and Yes and No buttons that close it and answer the
/// callback.
/// </summary>
public class UIMessageBoxContainer : MonoBehaviour {

	public delegate void Callback(bool confirmed);

	public UILabel bodyLabel;
	public GameObject yesButton;
	public GameObject noButton;

	public Callback callback;

	public void Show(string body, bool showYes, bool showNo) {
		gameObject.SetActive(true);
		bodyLabel.text = body;
		yesButton.SetActive(showYes);
		noButton.SetActive(showNo);
	}

	public void Close() {
		gameObject.SetActive(false);
	}

	public void OnYes() {
		Answer(true);
	}

	public void OnNo() {
		Answer(false);
	}

	/// <summary>
	/// Closes before answering, so a callback may show the box again.
	/// </summary>
	void Answer(bool confirmed) {
		Callback answer = callback;
		callback = null;
		Close();
		if (answer != null) {
			answer(confirmed);
		}
	}
}
