using System;
using UnityEngine;

/// <summary>
/// The engine's part of a start: a fresh engine with the save folder, every scene builder
/// registered, scene loads printed, and the first scene loaded.
/// </summary>
public static class Host
{
	public const string BootScene = "Boot";

	public static void Start(string dataPath, string firstScene)
	{
		Application.persistentDataPath = dataPath;
		Engine.Reset();
		Scenes.RegisterAll();
		Engine.SceneLoaded += name => Debug.output("Scene loaded: " + name);
		Engine.LoadSceneNow(firstScene);
	}
}
