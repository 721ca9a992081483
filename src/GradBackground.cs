using UnityEngine;

/// <summary>
/// The gradient background of draw mode: its foreground and background colours on the background
/// sprite's material, a fade in from black, and a red tint while a wrong node is reported.
/// </summary>
public class GradBackground : MonoBehaviourBase {

	public Color errorFgColor = new Color(0.6f, 0f, 0f, 1f);
	public Color errorBgColor = new Color(0.15f, 0f, 0f, 1f);
	public float fadeDuration = 1f;

	Color fgColor = Color.black;
	Color bgColor = Color.black;
	bool hasError;
	float fade = 1f;

	Color FgColor {
		get { return ShownColor(fgColor, errorFgColor); }
	}

	Color BgColor {
		get { return ShownColor(bgColor, errorBgColor); }
	}

	Color ShownColor(Color color, Color errorColor) {
		return Color.Lerp(Color.black, hasError ? errorColor : color, fade);
	}

	public void SetColors(Color fg, Color bg) {
		fgColor = fg;
		bgColor = bg;
		Apply();
	}

	public void FadeFromBlack(Color fg, Color bg) {
		fade = 0f;
		SetColors(fg, bg);
	}

	public void ReportError() {
		hasError = true;
		Apply();
	}

	public void ClearError() {
		hasError = false;
		Apply();
	}

	void Apply() {
		BackgroundSprite background = GetComponent<BackgroundSprite>();
		if (background != null && background.Sprite != null) {
			Material material = background.GetMaterial();
			material.SetColor("_ColorFg", FgColor);
			material.SetColor("_ColorBg", BgColor);
		}
	}

	void Update() {
		if (fade < 1f) {
			fade = fadeDuration > 0f ? Mathf.Clamp01(fade + Time.deltaTime / fadeDuration) : 1f;
			Apply();
		}
	}
}
