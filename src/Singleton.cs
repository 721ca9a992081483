/// <summary>
/// Base of the managers that belong to one scene. Instance finds the scene's manager, or makes one
/// when the scene holds none; duplicates remove themselves in their own Awake or Start.
/// </summary>
public class Singleton<T> : MonoBehaviourBase where T : MonoBehaviourBase {

	protected static T instance;

	public static T Instance {
		get {
			if (instance == null) {
				instance = SingletonUtil.GetInstance<T>(false);
			}
			return instance;
		}
	}

	/// <summary>
	/// True while the cached instance lives, so shutdown code can skip making a new one.
	/// </summary>
	public static bool HasInstance {
		get { return instance != null; }
	}
}
