using UnityEngine;

public static partial class Scenes
{
	/// <summary>The title scene; for now its camera and GameManager.</summary>
	static void Intro()
	{
		MainCamera();
		new GameObject("GameManager").AddComponent<GameManager>();
	}
}
