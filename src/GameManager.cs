/*
 * Holds game-wide setup and object helpers. Awake keeps a single instance and destroys any
 * duplicates. It then sets the frame rate, makes sure the audio, input and tween singletons exist,
 * and picks a default language. The spawn, parent and destroy helpers place objects under a root
 * named DynamicObjects, which is found or created on first use. While usePooling is set, these
 * helpers route through the object pool, so objects spawned here should be removed with the
 * matching Destroy.
 */
using UnityEngine;
using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class GameManager : Singleton<GameManager> {
	public int targetFrameRate = 60;
	
	private static bool usePooling = true;
	
	private static Transform dynamicObjectGroup;
	private static Transform persistentObjectGroup;
	
	public static Transform DynamicObjectGroup
	{
		get
		{
			// Unity's null check becomes true once the cached root is destroyed, for example by a
			// scene load, so the next access finds or recreates it.
			if(dynamicObjectGroup == null)
			{
				dynamicObjectGroup = GetRootTransform("DynamicObjects");
			}
			
			return dynamicObjectGroup;
		}
	}

	public static Transform PersistentObjectGroup
	{
		get
		{
			if(persistentObjectGroup == null)
			{
				persistentObjectGroup = GetRootTransform("PersistentObjects");
				
				// Only this root survives scene loads, and everything parented under it survives
				// along with it.
				DontDestroyOnLoad(persistentObjectGroup.gameObject);
			}
			
			return persistentObjectGroup;
		}
	}
	
	
	void Awake()
	{
		if(Singleton<GameManager>.Instance != this)
		{
			UnityEngine.Object.Destroy(gameObject);
				
			return;
		}

		
		Application.targetFrameRate = targetFrameRate;
		
		SingletonUtil.GetInstance<AudioController>(true);
		SingletonUtil.GetInstance<EasyTouch>(false);
		
		SingletonPersistent<PlayerData>.Instance.UpdateAudio();

		HOTween.Init(true,false,true);
		HOTween.EnableOverwriteManager(true);
		
		//Instantiate HOTween if not in the scene
		SingletonUtil.GetInstance<HOTween>(true);
		
		Camera.main.transparencySortMode = TransparencySortMode.Orthographic;
		
		StartLocalization();
	}
	
	public override GameObject InstantiateDynamic(GameObject original)
	{
		GameObject go;
		
		if(usePooling)
		{
			go = ObjectPoolController.Instantiate(original);
		}
		else
		{
			go = (GameObject)Instantiate(original);
		}

		go.transform.parent = DynamicObjectGroup;

		return go;
	}
	
	public override GameObject InstantiateDynamic(GameObject original, Vector3 position, Quaternion quaternion)
	{
		// Goes through the pool and resets scale to 1 after parenting.
		GameObject go = ObjectPoolController.Instantiate(original, position, quaternion);
		
		Transform t = go.transform;
		
		t.parent = DynamicObjectGroup;
		t.localScale = Vector3.one;
		
		return go;
	}
	
	/*! \brief For pooled objects we need to do a special destroy. 
	 */
	public static void Destroy(GameObject go)
	{
		if(usePooling)
			ObjectPoolController.Destroy(go);
		else
			UnityEngine.Object.Destroy(go);
	}
	
	public static void SpriteAnimComplete(tk2dAnimatedSprite sprite, int clipId)
	{
		// Resets the tint before pooling so a reused instance does not keep a faded or tinted
		// color.
		sprite.color = Color.white;
		ObjectPoolController.Destroy(sprite.gameObject);
	}
	
	public static void SpriteAnimatorComplete(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
	{
		sprite.Sprite.color = Color.white;
		ObjectPoolController.Destroy(sprite.gameObject);
	}
	
	public Transform CreateTransform(string name)
	{
		Transform t = new GameObject(name).transform;
		t.parent = DynamicObjectGroup;
		t.localScale = Vector3.one;
		
		return t;
	}
	
	public static void ParentDynamic(GameObject go)
	{
		Transform t = go.transform;
		
		t.parent = DynamicObjectGroup;
		t.localScale = Vector3.one;
	}
	
	public void ParentDynamic(Transform t)
	{
		t.parent = DynamicObjectGroup;
		t.localScale = Vector3.one;
	}
	
	public GameObject GetObjectByPrefab(GameObject prefab)
	{
		GameObject go = GameObject.Find(prefab.name);
		
		if(go == null)
		{
			go = InstantiateDynamic(prefab);
		}
		
		return go;
	}
	
	
	public static Transform GetRootTransform(string name)
	{
		// The leading slash limits the search to root-level objects, so a nested object with the
		// same name is not picked up.
		GameObject go = GameObject.Find("/" + name);
		
		if(go == null)
		{
			go = new GameObject(name);
		}
		
		return go.transform;
	}

	public static void KillTweens(object fromObject, bool includeNestedTweens)
	{
		foreach(Tweener tweener in HOTween.GetTweenersByTarget(fromObject,includeNestedTweens))
		{
			// Jumping to 1000 s moves any shorter tween to its end state before it is killed, so
			// targets are left at final values rather than midway.
			tweener.GoTo(1000f);
			tweener.Kill();
		}
	}

	private void StartLocalization()
	{
		if(!Localization.localizationHasBeenSet)
		{
			string language;
				
			// For example, a Chinese Traditional system also gets ChineseSimplified and French
			// falls back to English; a language set earlier is left untouched.
			switch(Application.systemLanguage)
			{
			case SystemLanguage.Chinese:
			case SystemLanguage.ChineseSimplified:
			case SystemLanguage.ChineseTraditional:
				language = "ChineseSimplified";
				break;
			case SystemLanguage.Spanish:
				language = "Spanish";
				break;
			default:
				language = "English";
				break;
			}
			
			Localization.language = language;
		}
	}
}
