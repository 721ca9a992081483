using UnityEngine;

/// <summary>
/// Base of the components on a tk2d sprite, with the helpers that place the animated magic sprites
/// and stretch line sprites between two points. A line sprite runs along its local up axis from its
/// position, one unit long at scale 1.
/// </summary>
public class SpriteBase : MonoBehaviourBase {

	protected tk2dSprite sprite;

	public tk2dSprite Sprite {
		get {
			if (sprite == null) {
				sprite = GetComponent<tk2dSprite>();
			}
			return sprite;
		}
	}

	/// <summary>
	/// A small random depth offset, so overlapping sprites do not fight over the same depth.
	/// </summary>
	public static float RandOffsetZ {
		get { return Random.Range(-0.01f, 0.01f); }
	}

	/// <summary>
	/// Angle in degrees about z that turns the up axis toward dir.
	/// </summary>
	public static float GetZRotationFromXYDir(Vector3 dir) {
		return Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90f;
	}

	/// <summary>
	/// Moves the point along the main camera's line of sight onto the plane at depth z.
	/// </summary>
	public static Vector3 ProjectPointToPlane(Vector3 p, float z) {
		Camera cam = Camera.main;
		if (cam == null || cam.orthographic) {
			return new Vector3(p.x, p.y, z);
		}
		Vector3 eye = cam.transform.position;
		float t = (z - eye.z) / (p.z - eye.z);
		return eye + (p - eye) * t;
	}

	public static tk2dAnimatedSprite CreateAnimSprite(GameObject prefab, string clipName, Vector3 position, Quaternion rotation, float scale) {
		return CreateAnimSprite(prefab, clipName, position, rotation, scale, Color.white);
	}

	/// <summary>
	/// Spawns the pooled animated sprite, plays the clip (the default one for null or empty) and
	/// returns it to the pool when the clip completes.
	/// </summary>
	public static tk2dAnimatedSprite CreateAnimSprite(GameObject prefab, string clipName, Vector3 position, Quaternion rotation, float scale, Color color) {
		GameObject go = Singleton<GameManager>.Instance.InstantiateDynamic(prefab, position, rotation);
		tk2dAnimatedSprite animSprite = go.GetComponent<tk2dAnimatedSprite>();
		animSprite.scale = prefab.GetComponent<tk2dAnimatedSprite>().scale * scale;
		animSprite.color = color;
		if (string.IsNullOrEmpty(clipName)) {
			animSprite.Play(0);
		}
		else {
			animSprite.Play(clipName);
		}
		animSprite.animationCompleteDelegate = GameManager.SpriteAnimComplete;
		return animSprite;
	}

	/// <summary>
	/// Places the line sprite at start, turned toward end, z moved by offsetZ. With stretch its
	/// length reaches end plus overshootLength at both ends; width is its thickness.
	/// </summary>
	public static void SetEndPoints(tk2dBaseSprite s, Vector3 start, Vector3 end, float offsetZ, float overshootLength, bool stretch, float width = 1) {
		Vector3 dir = end - start;
		dir.z = 0f;
		float length = dir.magnitude;
		Vector3 along = length > 0f ? dir / length : Vector3.up;
		Transform t = s.transform;
		t.localPosition = start - along * overshootLength + new Vector3(0f, 0f, offsetZ);
		t.localRotation = Quaternion.Euler(0f, 0f, GetZRotationFromXYDir(along));
		if (stretch) {
			s.scale = new Vector3(width, length + 2f * overshootLength, 1f);
		}
	}

	public void SetEndPoints(Vector3 start, Vector3 end, float offsetZ, float overshootLength, bool stretch, float width = 1) {
		SetEndPoints(Sprite, start, end, offsetZ, overshootLength, stretch, width);
	}
}
