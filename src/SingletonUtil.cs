using UnityEngine;

/// <summary>
/// Finds a library's service component in the scene, or makes an object holding it.
/// </summary>
public static class SingletonUtil {

	/// <summary>
	/// A persistent instance is kept across scene loads; otherwise each scene makes its own.
	/// </summary>
	public static T GetInstance<T>(bool persistent) where T : Component {
		T found = (T)Object.FindObjectOfType(typeof(T));
		if (found == null) {
			found = new GameObject(typeof(T).Name).AddComponent<T>();
		}
		if (persistent) {
			Object.DontDestroyOnLoad(found.gameObject);
		}
		return found;
	}
}
