using UnityEngine;

/// <summary>
/// The scene builders: each makes what the engine scene of that name holds, with the values its
/// inspector would set.
/// </summary>
public static partial class Scenes
{
	public static void RegisterAll()
	{
		Engine.RegisterScene(Host.BootScene, Boot);
		// Each other scene is named as its builder.
		System.Action[] builders =
		{
			Intro, StageMenu, LevelMenu, UpgradeMenu, Draw, Effects, SwooshTest, MagicFightProtoA, MagicFightProtoB,
			MagicFightProtoC, TestJSON, SkullzTest, EnergyBeamTest
		};
		foreach (System.Action build in builders) Engine.RegisterScene(build.Method.Name, build);
	}

	/// <summary>A main camera, orthographic, looking down +z from z = -10.</summary>
	static Camera MainCamera()
	{
		GameObject go = new GameObject("Main Camera");
		go.tag = "MainCamera";
		go.transform.position = new Vector3(0f, 0f, -10f);
		Camera camera = go.AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = 8f;
		return camera;
	}
}

public static partial class Scenes
{
	static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		go.layer = parent.layer;
		return go;
	}

	/// <summary>A blank sprite collection holding the named sprites and one atlas material.</summary>
	static tk2dSpriteCollectionData SpriteCollection(string name, params string[] spriteNames)
	{
		tk2dSpriteCollectionData data = Engine.CreatePrefab(name).AddComponent<tk2dSpriteCollectionData>();
		data.materialInsts = new[] { new Material(new Shader()) { name = name + "Atlas" } };
		data.spriteDefinitions = new tk2dSpriteDefinition[spriteNames.Length];
		for (int i = 0; i < spriteNames.Length; i++)
			data.spriteDefinitions[i] = new tk2dSpriteDefinition { name = spriteNames[i], material = data.materialInsts[0], materialInst = data.materialInsts[0] };
		return data;
	}

	static GameObject SpritePrefab(string name, tk2dSpriteCollectionData collection, string spriteName)
	{
		GameObject prefab = Engine.CreatePrefab(name);
		tk2dSprite sprite = prefab.AddComponent<tk2dSprite>();
		sprite.collection = collection;
		sprite.SetSprite(spriteName);
		return prefab;
	}

	/// <summary>A pooled animated sprite playing the named clip once.</summary>
	static GameObject AnimatedSpritePrefab(string name, tk2dSpriteCollectionData collection, params string[] clipNames)
	{
		GameObject prefab = Engine.CreatePrefab(name);
		tk2dAnimatedSprite sprite = prefab.AddComponent<tk2dAnimatedSprite>();
		sprite.collection = collection;
		sprite.clips = System.Array.ConvertAll(clipNames, n => new tk2dSpriteAnimationClip { name = n });
		return prefab;
	}
}
