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
		Engine.RegisterScene("Intro", Intro);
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
