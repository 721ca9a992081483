using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The stage menu: each stage button is opened by the stars earned on the stage before it, the
/// furthest open stage is highlighted, and a pressed stage is loaded into StageData before the
/// level menu.
/// </summary>
public class StageMenuManager : Singleton<StageMenuManager> {

	public UIStageButton[] stageButtons;
	public string levelMenuScene = "LevelMenu";
	public string backScene = "Intro";

	/// <summary>
	/// Each button is opened by the stars of the stage before it; the furthest open one is then
	/// highlighted.
	/// </summary>
	void Start() {
		int lastOpen = 0;
		int previousStars = 0;
		for (int i = 0; i < stageButtons.Length; i++) {
			stageButtons[i].LockStarsEarned = previousStars;
			stageButtons[i].DoHighlight = false;
			stageButtons[i].UpdateButton();
			previousStars = stageButtons[i].StarsEarned;
			if (!IsLocked(stageButtons[i])) {
				lastOpen = i;
			}
		}
		if (stageButtons.Length > 0) {
			stageButtons[lastOpen].LockStarsEarned = lastOpen > 0 ? stageButtons[lastOpen - 1].StarsEarned : 0;
			stageButtons[lastOpen].DoHighlight = true;
			stageButtons[lastOpen].UpdateButton();
		}
	}

	static bool IsLocked(UIStageButton button) {
		return MonoBehaviourBase.FindTransform(button.transform, "Lock").gameObject.activeSelf;
	}

	public void StageButtonPressed(UIStageButton button) {
		SingletonPersistent<StageData>.Instance.LoadStageFile(button.stageFile);
		SingletonPersistent<PlayerData>.Instance.SavedData.lastStagePageIndex = System.Array.IndexOf(stageButtons, button);
		SingletonPersistent<PlayerData>.Instance.Save();
		LoadScene(levelMenuScene);
	}

	public void OnBackClick() {
		LoadScene(backScene);
	}

	void LoadScene(string scene) {
		Singleton<UIDimmer>.Instance.OnActivated += () => SceneManager.LoadScene(scene);
		Singleton<UIDimmer>.Instance.SetActive(true, true);
	}
}
