using UnityEngine;

/// <summary>
/// A flashing hint: on a button it simply flashes while active; on the spell circle it is placed at
/// a node and points toward the next node to draw.
/// </summary>
public class FlashHint : MonoBehaviourBase {

	public float flashFrequency = 2f;
	public float minAlpha = 0.2f;

	float time;

	public void SetActive(bool active) {
		gameObject.SetActive(active);
		time = 0f;
	}

	/// <summary>
	/// Shows the hint at circlePosition, pointing along delta toward the node to draw next.
	/// </summary>
	public void Activate(Vector3 circlePosition, Vector3 delta, Vector3 touchPosition) {
		SetActive(true);
		transform.position = circlePosition;
		transform.rotation = Quaternion.Euler(0f, 0f, SpriteBase.GetZRotationFromXYDir(delta));
	}

	void Update() {
		time += Time.unscaledDeltaTime;
		float alpha = Mathf.Lerp(minAlpha, 1f, 0.5f + 0.5f * Mathf.Cos(2f * Mathf.PI * flashFrequency * time));
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if (sprite != null) {
			Color c = sprite.color;
			c.a = alpha;
			sprite.color = c;
		}
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null) {
			widget.alpha = alpha;
		}
	}
}
