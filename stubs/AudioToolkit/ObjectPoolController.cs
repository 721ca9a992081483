// Stand-in for ClockStone's ObjectPoolController: a real pool. An object destroyed through it is
// deactivated and kept for reuse (OnDisable, then OnEnable when handed out again); an object that
// did not come from the pool is destroyed for real.
using System.Collections.Generic;
using UnityEngine;

public static class ObjectPoolController
{
	static readonly Dictionary<GameObject, List<GameObject>> pools = new Dictionary<GameObject, List<GameObject>>();
	static readonly Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>();

	static ObjectPoolController()
	{
		Engine.Resetting += () => { pools.Clear(); prefabOf.Clear(); };
	}

	public static GameObject Instantiate(GameObject prefab)
	{
		return Instantiate(prefab, prefab.transform.position, prefab.transform.rotation);
	}

	public static GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion quaternion)
	{
		List<GameObject> pool;
		if (!pools.TryGetValue(prefab, out pool)) pools[prefab] = pool = new List<GameObject>();
		pool.RemoveAll(go => go == null);
		if (pool.Count > 0)
		{
			GameObject reused = pool[pool.Count - 1];
			pool.RemoveAt(pool.Count - 1);
			reused.transform.position = position;
			reused.transform.rotation = quaternion;
			reused.SetActive(true);
			return reused;
		}
		GameObject created = Object.Instantiate(prefab, position, quaternion);
		prefabOf[created] = prefab;
		return created;
	}

	public static void Destroy(GameObject obj)
	{
		if (obj == null) return;
		GameObject prefab;
		if (!prefabOf.TryGetValue(obj, out prefab))
		{
			Object.Destroy(obj);
			return;
		}
		if (pools[prefab].Contains(obj)) return;
		obj.SetActive(false);
		pools[prefab].Add(obj);
	}
}
