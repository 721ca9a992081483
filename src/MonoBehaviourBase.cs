using UnityEngine;

/// <summary>
/// Base of the game's scripts: Invoke with a method instead of its name, spawning through the
/// GameManager's pool, and small colour, number and transform helpers.
/// </summary>
public class MonoBehaviourBase : MonoBehaviour {

	public delegate void Task();

	/// <summary>
	/// Invokes the task by its method's name, so the method must belong to this script and
	/// CancelInvoke cancels it like any other invoke.
	/// </summary>
	public void Invoke(Task task, float time) {
		Invoke(task.Method.Name, time);
	}

	public virtual GameObject InstantiateDynamic(GameObject original) {
		return Singleton<GameManager>.Instance.InstantiateDynamic(original);
	}

	public virtual GameObject InstantiateDynamic(GameObject original, Vector3 position, Quaternion rotation) {
		return Singleton<GameManager>.Instance.InstantiateDynamic(original, position, rotation);
	}

	/// <summary>
	/// Scales the colour's brightness; alpha is kept.
	/// </summary>
	public static Color MultiplyColor(float intensity, Color color) {
		return new Color(color.r * intensity, color.g * intensity, color.b * intensity, color.a);
	}

	/// <summary>
	/// Moves current toward target by the fraction rate * dt of the distance left.
	/// </summary>
	public static float StepTowardValue(float current, float target, float rate, float dt) {
		return current + (target - current) * Mathf.Clamp01(rate * dt);
	}

	public static Vector3 StepTowardValue(Vector3 current, Vector3 target, float rate, float dt) {
		return current + (target - current) * Mathf.Clamp01(rate * dt);
	}

	/// <summary>
	/// Snaps a value lying within bias of a whole number onto it, so 5.000001 counts as 5.
	/// </summary>
	public static float BiasToInteger(float value, float bias) {
		float rounded = Mathf.Floor(value + 0.5f);
		return Mathf.Abs(value - rounded) < bias ? rounded : value;
	}

	/// <summary>
	/// The first descendant of parent with that name, searched depth first; null if none.
	/// </summary>
	public static Transform FindTransform(Transform parent, string name) {
		foreach (Transform child in parent) {
			if (child.name == name) {
				return child;
			}
			Transform found = FindTransform(child, name);
			if (found != null) {
				return found;
			}
		}
		return null;
	}

	public static Quaternion GetRandomZRotation() {
		return Quaternion.Euler(0f, 0f, Random.Range(0f, 360f));
	}

	/// <summary>
	/// Reparents this script's transform and keeps its local scale.
	/// </summary>
	public void SetParentWithoutScale(Transform parent) {
		Vector3 scale = transform.localScale;
		transform.parent = parent;
		transform.localScale = scale;
	}
}
