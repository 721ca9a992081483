/// <summary>
/// Base of the services that live across scenes. Instance finds or makes the object and keeps it
/// under GameManager.PersistentObjectGroup, which scene loads leave alone.
/// </summary>
public class SingletonPersistent<T> : MonoBehaviourBase where T : MonoBehaviourBase {

	protected static T instance;

	public static T Instance {
		get {
			if (instance == null) {
				instance = SingletonUtil.GetInstance<T>(false);
				if (instance.transform.parent != GameManager.PersistentObjectGroup) {
					instance.transform.parent = GameManager.PersistentObjectGroup;
				}
			}
			return instance;
		}
	}

	/// <summary>
	/// Keeps the first instance; a copy from a newly loaded scene removes itself. Subclasses with an
	/// Awake of their own make the same check there.
	/// </summary>
	protected virtual void Awake() {
		if (Instance != this) {
			Destroy(gameObject);
		}
	}
}
