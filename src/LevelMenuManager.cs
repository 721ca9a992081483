/*
 * Builds a stage's level-select screen and handles its buttons. Start loads the persistent stage
 * data, lays out level buttons in pages of rows and columns under the page grid, and enlarges the
 * scroll view's collider. It then adds page dots and snaps to a start page. Button presses lead to
 * the purchase dialog, the lives dialog or a scene load, and the play and back paths first save
 * the current page into the stage data. While the component is enabled, a purchase handler reloads
 * the scene when the unlock-all product is bought.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class LevelMenuManager : Singleton<LevelMenuManager> {
	private const string UnlockAllStagesProductId = "com.rennoro.shazap.UnlockAllStages";

	public string drawScene = "Draw";
	public string upgradeScene = "UpgradeMenu";
	public string backScene = "Intro";
	private StageData stageData;
	public GameObject buttonPrefab;
	public float buttonSpacingHeight = 200;
	public float buttonSpacingWidth = 200;
	public int buttonRowCount = 3;
	public int buttonColumnCount = 5;
	public float dragPanelWidthExtend = 500; // Sides
	public float dragPanelHeightExtend = 500; // Top and bottom
	public float dragPanelOffsetZ = 5;
	public UIGrid pageGrid;
	/// <summary>
	/// Caps how many pages are built. StartPages indexes buyLevelsButtons by page number, so that
	/// array needs an entry for each page built.
	/// </summary>
	private static int pageCountMax = 5;
	private UIScrollView dragPanel;
	public GameObject pageDotPrefab;
	public Transform pageDotParent;
	public float pageDotSpacingWidth = 60;
	public UIPopupList shapeModifierPopupList;
	public UIButton resetButton;
	public UIButton resetLevelButton;
	/// <summary>
	/// Level chosen by the reset-level button. OnResetLevelClick cycles it from 0 up to LevelCount
	/// - 1 and then wraps.
	/// </summary>
	private int resetLevel;
	public Transform[] buyLevelsButtons;
	public UIGetMoreLivesDialog getMoreLivesDialog;

	void Start() {
		stageData = SingletonPersistent<StageData>.Instance;
		stageData.Load();
		StartPages();
		StartOptionalUI();
		SingletonPersistent<MusicManager>.Instance.PlayMusic("Intro", true, false);
	}

	void OnEnable() {
		SIS.IAPManager.purchaseSucceededEvent += HandleSuccessfulPurchase;
	}

	void OnDisable() {
		SIS.IAPManager.purchaseSucceededEvent -= HandleSuccessfulPurchase;
	}

	void StartPages() {
		int levelCount = stageData.LevelCount;
		int levelIndex = 0;
		int pageCount = 0;

		// Only the button whose index equals this value gets the highlight.
		int lastUnlockedIndex = stageData.LastUnlockedLevel();

		// Levels past pageCountMax * rows * columns get no button; with the defaults that is 5 * 3
		// * 5 = 75.
		for (int p = 0; p < pageCountMax; p++) {
			if (levelIndex >= levelCount) {
				break;
			}
			
			GameObject page = new GameObject("Page");
			page.layer = pageGrid.gameObject.layer;
			Transform pageTransform = page.transform;
			pageTransform.SetParentWithNoTransform(pageGrid.transform);

			pageCount++;

			for (int r = 0; r < buttonRowCount; r++) {
				if (levelIndex >= levelCount) {
					break;
				}
				
				for (int c = 0; c < buttonColumnCount; c++) {
					if (levelIndex >= levelCount) {
						break;
					}
					// With the defaults, column 2 of row 1 sits at (400, -200, 0); rows go
					// downward.
					Vector3 pos = new Vector3(c * buttonSpacingWidth, -r * buttonSpacingHeight, 0);

					GameObject button = NGUITools.AddChild(pageTransform.gameObject, buttonPrefab);
					button.transform.localPosition = pos;

					UILevelButton levelButton = button.GetComponent<UILevelButton>();
					levelButton.locked = stageData.IsLevelLocked(levelIndex);
					// Stars are read only for unlocked levels, so locked buttons leave Stars
					// unset.
					if (!levelButton.locked) {
						levelButton.Stars = SingletonPersistent<SaveManager>.Instance.GetLevelStars(
							SingletonPersistent<StageData>.Instance.stageIndex,
							levelIndex
						).StarsEarned;
					}
					levelButton.levelIndex = levelIndex;
					levelButton.LevelName = stageData.GetLevelName(levelIndex);

					// Boss level
					if (stageData.IsBossLevel(levelIndex)) {
						int unlockCost = stageData.GetBossUnlockCost(levelIndex);
						int unlockStarsEarned = stageData.GetBossUnlockStarsEarned(levelIndex);

						string enemyColorName = LevelData.GetEnemyColor(stageData.Stage, levelIndex);
						Color normalColor = SingletonPersistent<Constants>.Instance.GetColor(enemyColorName);

						levelButton.SetBoss(unlockCost, unlockStarsEarned, normalColor);
					}

					// Highlight
					levelButton.DoHighlight = (levelIndex == lastUnlockedIndex);

					// Release levels
					if (!stageData.IsLevelPurchased(levelIndex)) {
						levelButton.isTransparent = true;
					}

					// Called after every field is assigned, so the button is drawn from its final
					// state.
					levelButton.UpdateButton();

					levelIndex += 1;
				}

				// This runs after each row, so the last row of a page decides its buy button. The
				// button shows when the stage sells levels, unlock-all is not owned, and
				// levelIndex, now the next unbuilt level, is past firstPurchaseLevel.
				var showPurchaseLevels = stageData.hasPurchaseLevels && !SIS.DBManager.isPurchased(UnlockAllStagesProductId);
				bool activeButton = showPurchaseLevels && levelIndex > stageData.firstPurchaseLevel;
				buyLevelsButtons[p].gameObject.SetActive(activeButton);;
			}
		}

		// Pages are laid out here, before the drag collider is built from the scroll view's
		// contents.
		pageGrid.Reposition();

		// Make drag panel take up room of grid (possibly plus extra room to be able to drag off screen)
		dragPanel = NGUITools.FindInParents<UIScrollView>(pageGrid.gameObject);
		NGUITools.AddWidgetCollider(dragPanel.gameObject);
		BoxCollider dragPanelCollider = dragPanel.GetComponent<BoxCollider>();
		Vector3 dragSize = dragPanelCollider.size;
		// Both sides grow, so a 1000-wide collider with the default extend of 500 becomes 2000
		// wide.
		dragSize.x += 2 * dragPanelWidthExtend;
		dragSize.y += 2 * dragPanelHeightExtend;
		dragPanelCollider.size = dragSize;
		// Also push forward a little so that center items don't get cut off
		Vector3 dragCenter = dragPanelCollider.center;
		dragCenter.z += dragPanelOffsetZ;
		dragPanelCollider.center = dragCenter;

		if (pageCount > 1) {
			for (int p = 0; p < pageCount; p++) {
				// Dots are centred on the parent; three pages at spacing 60 give x = -60, 0 and
				// 60.
				Vector3 pos = new Vector3((p - ((float)0.5 * (pageCount - 1))) * pageDotSpacingWidth, 0, 0);

				GameObject button = NGUITools.AddChild(pageDotParent.gameObject, pageDotPrefab);
				button.transform.localPosition = pos;

				UIToggle toggle = button.GetComponent<UIToggle>();
				// Only the first dot starts switched on.
				toggle.value = (p == 0);
			}
		}

		int startPageIndex = GetStartPageIndex();
		UISnapPageContents snapPageContents = dragPanel.GetComponent<UISnapPageContents>();
		snapPageContents.Page = startPageIndex;

		// Clear last level so upgrade menu doesn't appear if user just completed a level, then
		//  pressed 'play game' before all animations had finished.
		// Do this after history page index, so we still get to the correct history page
		stageData.savedData.lastLevelIndex = -1;
	}

	void StartOptionalUI() {
		JSONValue val = LevelData.GetStageValue(stageData.Stage, "showResetButton", false);
		// A missing key counts as false.
		bool showReset = (val != null) ? val.Boolean : false;
		
		UpdateResetLevel();

		resetButton.gameObject.SetActive(showReset);
		resetLevelButton.gameObject.SetActive(showReset);
	}

	public void OnFreeLevelsPressed() {
		// Marks the product as owned and then reloads the scene, so the buy buttons are rebuilt
		// against the new purchase state.
		SIS.DBManager.SetToPurchased(UnlockAllStagesProductId);
		UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
	}

	public void OnResetPressed() {
		Singleton<UIMessageBox>.Instance.Show("Reset all data?", true, true, OnResetConfirmed);
	}

	public void OnSetLevelPressed() {
		// Progress is saved before the reload, so the rebuilt menu reflects the chosen level.
		stageData.ResetToLevel(resetLevel);
		stageData.Save();
		UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
	}

	private void UpdateResetLevel() {
		// Expects a child named "Label" that carries a UILabel.
		UILabel label = resetLevelButton.transform.Find("Label").GetComponent<UILabel>();
		label.text = "Level: " + resetLevel;
	}

	public void OnResetLevelClick() {
		// With 20 levels, a click at 19 wraps back to 0.
		resetLevel += 1;
		if (resetLevel >= stageData.LevelCount) {
			resetLevel = 0;
		}
		UpdateResetLevel();
	}

	void OnResetConfirmed(bool confirmed ) {
		// Clears saved progress, stage progress and the purchase store, then re-initialises the
		// store. It resets and saves player data and reloads the scene. A declined dialog changes
		// nothing.
		if (confirmed) {
			SingletonPersistent<SaveManager>.Instance.Reset();
			stageData.ResetToLevel(0);
			SIS.DBManager.ClearAll();
			SIS.DBManager.GetInstance().Init();
			SingletonPersistent<PlayerData>.Instance.Reset();
			SingletonPersistent<PlayerData>.Instance.Save();

			UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		}
	}

	public void OnCoinPlusClick() {
		// The score display is refreshed from the store after each change to the funds.
		SIS.DBManager.IncreaseFunds("coins", 10);
		Singleton<ScoreManager>.Instance.UpdateFromSISFunds();
	}

	public void OnCoinMinusClick() {
		SIS.DBManager.IncreaseFunds("coins", -10);
		Singleton<ScoreManager>.Instance.UpdateFromSISFunds();
	}

	public void OnRefillLivesClick() {
		SingletonPersistent<SaveManager>.Instance.FillLives();
	}

	public void LevelButtonPressed(UILevelButton button) {
		// Transparency is checked first, so an unpurchased level opens the buy dialog whatever its
		// lock state. A locked level that is purchased does nothing.
		if (button.isTransparent) {
			ReleaseLevelsButtonPressed();
		} else if (!button.locked) {
			// The level is stored before the lives check, so a later refill can go straight to
			// LoadPlayScene.
			SingletonPersistent<StageData>.Instance.CurrentLevelIndex = button.levelIndex;
			if (SingletonPersistent<SaveManager>.Instance.GetLifeCount() > 0) {
				LoadPlayScene();

			} else {
				getMoreLivesDialog.Show(RefillLivesClosed);
			}
		}
	}

	public void ReleaseLevelsButtonPressed() {
		var priceString = SIS.IAPManager.GetLocalizedPriceString(UnlockAllStagesProductId);
		// Shows "---" when no price is available; the price replaces the "NNN" placeholder in the
		// localized text.
		if (priceString == null) { priceString = "---"; }
		var message = Localization.Get("buy levels dialog").Replace("NNN", priceString);
		Singleton<UIMessageBoxSale>.Instance.Show(message, true, true, delegate(bool doPurchase) {
			if (doPurchase) {
				SIS.IAPManager.PurchaseProduct(UnlockAllStagesProductId);
			}
		});
	}

	public void HandleSuccessfulPurchase(string id) {
		// Purchases of any other product are ignored.
		if (id == UnlockAllStagesProductId) {
			Debug.Log("Reloading scene due to purchasing unlock all stages");
			UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		}
	}

	void RefillLivesClosed(bool didRefill) {
		if (didRefill) {
			LoadPlayScene();
		}
	}

	void LoadPlayScene() {
		SaveMenuState();
		// Goes to the upgrade scene only when upgradeMenuShow is set and either level 0 of the
		// current stage has stars or stageIndex is above 1. Stage 1 with no stars on level 0 goes
		// straight to Draw.
		if (SingletonPersistent<LevelData>.Instance.upgradeMenuShow &&
			(SingletonPersistent<SaveManager>.Instance.GetLevelStars(SingletonPersistent<StageData>.Instance.stageIndex, 0).StarsEarned > 0 ||
			SingletonPersistent<StageData>.Instance.stageIndex > 1)) {
			UnityEngine.SceneManagement.SceneManager.LoadScene(upgradeScene);
		} else {
			UnityEngine.SceneManagement.SceneManager.LoadScene(drawScene);
		}
	}

	public void OnBackClick() {
		SaveMenuState();
		UnityEngine.SceneManagement.SceneManager.LoadScene(backScene);
	}

	public void OnAchievementClick() {
		Social.ShowAchievementsUI();
	}

	int GetStartPageIndex() {
		int lastLevelIndex = stageData.savedData.lastLevelIndex;
		if (lastLevelIndex >= 0) {
			// Just completed level, so jump to next unlocked level page
			int nextLevelIndex = Mathf.Min(lastLevelIndex + 1, stageData.LevelCount - 1);

			// Go from levelIndex to button index
			int buttonsPerPage = (buttonRowCount * buttonColumnCount);
			int pageIndex = (nextLevelIndex / buttonsPerPage);
			return pageIndex;

		} else {
			// Just opened menu, so move to saved history index
			return stageData.savedData.lastPageIndex;
		}
	}
	
	void SaveMenuState() {
		// Needs dragPanel, which StartPages sets.
		SingletonPersistent<StageData>.Instance.savedData.lastPageIndex = dragPanel.GetComponent<UISnapPageContents>().Page;
		SingletonPersistent<StageData>.Instance.Save();
	}
}
