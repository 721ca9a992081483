using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game through the example's host in a save folder of the test's own.</summary>
static class TestGame
{
	public static string NewSaveFolder()
	{
		return Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
	}

	public static void Boot(string saveFolder, string scene = Host.BootScene)
	{
		Host.Start(saveFolder, scene);
	}

	public static int Count<T>()
	{
		return Engine.ActiveObjects().Count(go => go.GetComponent<T>() != null);
	}
}
