/*
 * Selects the tk2d 2x platform assets, then immediately loads the scene named by nextScene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameInitialize : Singleton<GameInitialize> {

	public string nextScene = "Intro";

	void Start()
	{
		UpdateResolution();
		SceneManager.LoadScene(nextScene);
		
	}

	void UpdateResolution()
	{
		tk2dSystem.CurrentPlatform = "2x";
	}
}
