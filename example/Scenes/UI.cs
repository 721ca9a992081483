using UnityEngine;

/// <summary>
/// NGUI pieces as the scenes hold them: a UI root with its own camera on the NGUI layer (one unit a
/// pixel, kept away from the world), labels, sprites, buttons wired to their handlers by name, the
/// dimmer and the message box.
/// </summary>
public static partial class Scenes
{
	static int UILayer { get { return LayerMask.NameToLayer("NGUI Layer"); } }

	/// <summary>The UI root and its camera; widgets go under the camera.</summary>
	static GameObject UIRootAndCamera()
	{
		GameObject root = new GameObject("UI Root");
		root.layer = UILayer;
		root.transform.position = new Vector3(5000f, 0f, 0f);
		root.AddComponent<UIRoot>().manualHeight = Screen.height;
		GameObject camera = Child(root, "Camera");
		Camera cam = camera.AddComponent<Camera>();
		cam.orthographicSize = Screen.height / 2f;
		cam.cullingMask = 1 << UILayer;
		cam.nearClipPlane = -100f;
		cam.depth = 1f;
		camera.AddComponent<UICamera>().eventReceiverMask = 1 << UILayer;
		return camera;
	}

	static UILabel Label(GameObject parent, string name, string text, float x, float y)
	{
		GameObject go = Child(parent, name);
		go.transform.localPosition = new Vector3(x, y, 0f);
		UILabel label = go.AddComponent<UILabel>();
		label.text = text;
		return label;
	}

	static UISprite Sprite(GameObject parent, string name, string spriteName, float x, float y, int width, int height)
	{
		GameObject go = Child(parent, name);
		go.transform.localPosition = new Vector3(x, y, 0f);
		UISprite sprite = go.AddComponent<UISprite>();
		sprite.spriteName = spriteName;
		sprite.width = width;
		sprite.height = height;
		return sprite;
	}

	/// <summary>A button whose click calls the target's method by name, with its click sound.</summary>
	static GameObject Button(GameObject parent, string name, string text, float x, float y, MonoBehaviour target, string method)
	{
		UISprite background = Sprite(parent, name, "Button", x, y, 240, 100);
		GameObject go = background.gameObject;
		go.AddComponent<BoxCollider>().size = new Vector3(240f, 100f, 1f);
		UIButton button = go.AddComponent<UIButton>();
		if (target != null) button.onClick.Add(new EventDelegate(target, method));
		go.AddComponent<UIButtonACSound>();
		if (text != null) Label(go, "Label", text, 0f, 0f);
		return go;
	}

	static TweenAlpha Fade(GameObject go, float duration)
	{
		TweenAlpha tween = go.AddComponent<TweenAlpha>();
		tween.from = 0f;
		tween.to = 1f;
		tween.duration = duration;
		tween.enabled = false;
		return tween;
	}

	/// <summary>The black fade (and loading sprite) that covers scene changes.</summary>
	static UIDimmer Dimmer(GameObject uiCamera)
	{
		GameObject go = Child(uiCamera, "Dimmer");
		UIDimmer dimmer = go.AddComponent<UIDimmer>();
		dimmer.blackSprite = Sprite(go, "Black", "Black", 0f, 0f, Screen.width, Screen.height);
		dimmer.blackSprite.alpha = 0f;
		Fade(dimmer.blackSprite.gameObject, 0.4f);
		dimmer.loadSprite = Sprite(go, "Loading", "Loading", 0f, -500f, 100, 100);
		dimmer.loadSprite.alpha = 0f;
		Fade(dimmer.loadSprite.gameObject, 0.4f);
		dimmer.loadSprite.gameObject.SetActive(false);
		return dimmer;
	}

	/// <summary>The message box, built from its prefab (returned) on first use.</summary>
	static GameObject MessageBox(GameObject parent)
	{
		GameObject prefab = Engine.CreatePrefab("MessageBoxPanel");
		prefab.layer = UILayer;
		prefab.transform.localPosition = new Vector3(0f, 0f, -5f);
		UIMessageBoxContainer box = prefab.AddComponent<UIMessageBoxContainer>();
		box.bodyLabel = Label(prefab, "Body", "", 0f, 100f);
		box.yesButton = Button(prefab, "Yes", "Yes", -150f, -100f, box, "OnYes");
		box.noButton = Button(prefab, "No", "No", 150f, -100f, box, "OnNo");
		Child(parent, "MessageBox").AddComponent<UIMessageBox>().prefab = prefab;
		return prefab;
	}
}
