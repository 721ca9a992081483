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
		Prepare(dataPath);
		Engine.LoadSceneNow(firstScene);
	}

	/// <summary>A fresh engine with the save folder and every scene registered, nothing loaded yet.</summary>
	public static void Prepare(string dataPath)
	{
		Application.persistentDataPath = dataPath;
		Engine.Reset();
		Scenes.RegisterAll();
		Engine.SceneLoaded += name => Debug.output("Scene loaded: " + name);
	}
}
