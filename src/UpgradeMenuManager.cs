/*
 * Drives the wand upgrade screen. Start reads the current wand and may slide in a wand-switch
 * message. It then loads the background, sets up each upgrade button from the saved level and
 * upgrade data, and starts the hint and shop coroutines. A purchase spends coins, saves the new
 * level and rebuilds that button. Dialogs and the help page pause the screen through
 * Time.timeScale, and leaving kills all HOTween tweens before loading a scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

using System.Collections;
using System.Collections.Generic;

using Boomlagoon.JSON;

using SIS;

using Holoville.HOTween;

public class UpgradeMenuManager : Singleton<UpgradeMenuManager>
{
	public UIGrid pageGrid;

	public UIMagicUpgradeButton[] magicUpgradeButtons;
	public GameObject pageDotPrefab;
	public Transform pageDotParent;
	public UILabel levelLabel;

	private SavedWandUpgradeData wandPlayerState;
	/// <summary>
	/// Set in Start for the current wand and read by InitButton and purchases, so neither can run
	/// before Start.
	/// </summary>
	private UpgradeFileData.Wand wandData;
	
	public UISprite wandSprite;

	public Transform wandMessageParent;
	public UILabel wandMessageLabel;
	private Sequence wandTweenSequence;

	public Transform upgradeLabel;
	public Transform tapToUpgradeLabel;
	public UILabel shopUpgradeHelpLabel;
	/// <summary>
	/// upgradeLabelActive marks the window in which HintStart allows highlighting.
	/// shopUpgradeHelpLabelActive stops UpgradeLabelUpdate from swapping labels while the shop hint
	/// shows.
	/// </summary>
	private bool upgradeLabelActive;
	private bool shopUpgradeHelpLabelActive;

	public Transform playLabel;
	public FlashHint playButtonFlashHint;
	
	public string fightBackgroundTextureName;
	public string bossBackgroundTextureName;
	public GameObject backgroundSpritePrefab;
	private BackgroundSprite backgroundSprite;

	public float pageDotSpacingWidth = 60;
	
	public float wandMessageAnimDuration = 2.0f;
	public float wandMessageDuration = 5.0f;
	
	public float upgradeLabelDelay = 2.0f;
	public float upgradeLabelDuration = 2.0f;
	
	public float playLabelDelay = 3.0f;
	public float playLabelDuration = 3.0f;
	
	private bool helpHintStartAfterClosing = false;
	public float showHelpPageDelay = 0.5f;
	
	public float showShopButtonChance = 0.1f;
	public GameObject characterButton = null;
	public GameObject colorsButton = null;
	public GameObject highlightCirclePrefab = null;

	public string backScene = "LevelMenu";
	public string playScene = "Draw";
	
	public SpellCircle spellCircle = null;
	/// <summary>
	/// Finds the circle in the scene on first use when none is assigned. It stays null if the scene
	/// has none, and callers check for that.
	/// </summary>
	public SpellCircle SpellCircle
	{
		get
		{
			if(spellCircle == null)
			{
				spellCircle = (SpellCircle)FindObjectOfType(typeof(SpellCircle));
			}

			return spellCircle;
		}
	}

	void Awake()
	{
		
	}
	
	void Start()
	{
		string currentWand = SingletonPersistent<StageData>.Instance.CurrentWand;
		wandData = SingletonPersistent<UpgradeData>.Instance.GetWandByName(currentWand);
		
		wandSprite.spriteName = "Wand" + currentWand;

		bool showWandMessage = false;
		
		// Comparing with the last saved wand shows the message only on the first visit after a
		// wand change. The name is saved right after.
		if(SingletonPersistent<PlayerData>.Instance.SavedData.lastWandName != currentWand)
		{
			wandMessageLabel.text = Localization.Get("switch wand");
			
			showWandMessage = true;
		}
		
		if(showWandMessage)
		{
			wandMessageParent.gameObject.SetActive(true);

			wandTweenSequence = new Sequence(new SequenceParms().OnComplete(OnCompleteWandMessage));
			// The message slides in from y -320, holds through a relative move by zero, then
			// slides back. With the defaults that takes 2 + 5 + 2 = 9 seconds before
			// OnCompleteWandMessage hides it.
			wandTweenSequence.Append(HOTween.From(wandMessageParent, wandMessageAnimDuration, new TweenParms()
				.Prop("localPosition", new Vector3(0, -320, 0))
				.Ease(EaseType.EaseOutCubic)));
			wandTweenSequence.Append(HOTween.To(wandMessageParent, wandMessageDuration, new TweenParms()
			                                    .Prop("localPosition", Vector3.zero, true)));
			wandTweenSequence.Append(HOTween.To(wandMessageParent, wandMessageAnimDuration, new TweenParms()
				.Prop("localPosition", new Vector3(0, -320, 0))
				.Ease(EaseType.EaseInCubic)));
			wandTweenSequence.Play();
			
			SingletonPersistent<PlayerData>.Instance.SavedData.lastWandName = currentWand;
			SingletonPersistent<PlayerData>.Instance.Save();
		}
		else
		{
			wandMessageParent.gameObject.SetActive(false);
		}
		
		levelLabel.text = string.Format("{0} {1}", Localization.Get("Level"), SingletonPersistent<LevelData>.Instance.LevelFullName);

		LoadBackground();
		// spellCircle must be found before StartPages, because InitButton updates its panels and
		// nodes only when it is not null.
		spellCircle = SpellCircle;
		if(spellCircle != null)
		{
			spellCircle.Start();
		}
		
		StartPages();
		UpdateSpellCircle();
		
		StartCoroutine(StartShopButtons());
		
		AudioController.Play("SparkleAmnesia");

		HelpMenuManager.Instance.onHelpDialogActivated += OnHelpDialogActivated;
		HelpMenuManager.Instance.SetStartPage(SingletonPersistent<LevelData>.Instance.upgradeMenuHelpPage);

		// When the help page opens on start, the hints are deferred until it closes, through
		// OnHelpDialogActivated.
		if(SingletonPersistent<LevelData>.Instance.upgradeMenuHelpPageShowOnStart)
		{
			Invoke(ShowHelpDelayed, showHelpPageDelay);
			helpHintStartAfterClosing = true;
		}
		else
		{
			StartCoroutine(HintStart());
		}
	}
	
	void OnCompleteWandMessage()
	{
		wandMessageParent.gameObject.SetActive(false);
		wandTweenSequence.Kill();
		wandTweenSequence = null;
	}

	void UpdateSpellCircle()
	{
		if(spellCircle != null)
		{
			spellCircle.ShowUpgradeCircle();
		}
	}

	/// <summary>
	/// WaitForSeconds runs on scaled time, so a pause at timeScale 0 also stalls these steps. With
	/// the defaults, the tap label shows at 2 s for 2 s, and the play label 3 s later for 3 s. The
	/// first part is skipped when no button qualifies.
	/// </summary>
	IEnumerator HintStart()
	{
		playButtonFlashHint.SetActive(true);
		
		// The first call with false only learns whether any button qualifies. It leaves the labels
		// and highlights in their resting state.
		bool anyButtonActive = UpgradeLabelUpdate(false);
		playLabel.gameObject.SetActive(false);
		
		if(anyButtonActive)
		{
			upgradeLabelActive = true;
			yield return new WaitForSeconds(upgradeLabelDelay);
			HOTween.To(tapToUpgradeLabel, 0.2f, new TweenParms().Prop("localScale", tapToUpgradeLabel.transform.localScale * 1.1f, false).Loops(3, LoopType.Yoyo).Ease(EaseType.EaseInOutQuad));
			UpgradeLabelUpdate(true);
			yield return new WaitForSeconds(upgradeLabelDuration);
			upgradeLabelActive = false;
			UpgradeLabelUpdate(false);
		}
		
		yield return new WaitForSeconds(playLabelDelay);
		HOTween.To(playLabel, 0.1f, new TweenParms().Prop("localScale", playLabel.localScale * 1.1f, false).Loops(2, LoopType.Yoyo).Ease(EaseType.EaseInOutQuad));
		playLabel.gameObject.SetActive(true);
		yield return new WaitForSeconds(playLabelDuration);
		playLabel.gameObject.SetActive(false);
	}
	
	bool UpgradeLabelUpdate(bool isActive)
	{
		// Highlighting needs both the caller's request and the window that HintStart opens. Calls
		// outside that window only reset the labels and highlights.
		isActive = isActive && upgradeLabelActive;
		
		// disable highlighting of upgraded buttons
		bool anyButtonActive = false;
		foreach(UIMagicUpgradeButton upgradeButton in magicUpgradeButtons)
		{
			// A button qualifies when its color is still at level 0 for the current wand and it is
			// not locked. A color bought once stops qualifying.
			bool hasUpgrade = (SingletonPersistent<SaveManager>.Instance.GetWandUpgradeLevel(SingletonPersistent<StageData>.Instance.CurrentWand, upgradeButton.magicColor) == 0) && !upgradeButton.Locked;
			
			if(hasUpgrade)
			{
				anyButtonActive = true;
			}
			upgradeButton.Highlight(isActive && hasUpgrade);
		}

		if(!shopUpgradeHelpLabelActive)
		{
			bool showTapToUpgrade = isActive && anyButtonActive;
			upgradeLabel.gameObject.SetActive(!showTapToUpgrade);
			tapToUpgradeLabel.gameObject.SetActive(showTapToUpgrade);
		}

		return anyButtonActive;
	}
	
	void StartPages()
	{
		foreach(UIMagicUpgradeButton magicUpgradeButton in magicUpgradeButtons)
		{
			InitButton(magicUpgradeButton);
		}
	}
	
	IEnumerator StartShopButtons()
	{
		bool displayButtons = SingletonPersistent<LevelData>.Instance.upgradeMenuShowShopButtons;
		characterButton.SetActive(displayButtons);
		colorsButton.SetActive(displayButtons);

		if(displayButtons)
		{
			// Highlighting is either forced by the level data or chosen at random with
			// showShopButtonChance. One of the two buttons is then picked with even odds.
			if(SingletonPersistent<LevelData>.Instance.upgradeMenuHighlightShopButtons || UnityEngine.Random.value < showShopButtonChance)
			{
				shopUpgradeHelpLabelActive = true;
				upgradeLabel.gameObject.SetActive(false);
				tapToUpgradeLabel.gameObject.SetActive(false);
				shopUpgradeHelpLabel.gameObject.SetActive(true);
				
				if(UnityEngine.Random.value < 0.5f)
				{
					UIHighlightCircle.CreateAndShow(null, highlightCirclePrefab, characterButton, true, SingletonPersistent<Constants>.Instance.GetMagicColor(MagicColor.Yellow));
					shopUpgradeHelpLabel.text = Localization.Get("shop upgrades help");
				}
				else
				{
					UIHighlightCircle.CreateAndShow(null, highlightCirclePrefab, colorsButton, true, SingletonPersistent<Constants>.Instance.GetMagicColor(MagicColor.Yellow));
					shopUpgradeHelpLabel.text = Localization.Get("shop colors help");
				}
				
				// Waits as long as the highlight prefab lasts, then hands the label area back.
				// UpgradeLabelUpdate(true) shows the plain upgrade label unless HintStart's window
				// is open.
				yield return new WaitForSeconds(highlightCirclePrefab.GetComponent<UIHighlightCircle>().highlightDuration);
				shopUpgradeHelpLabel.gameObject.SetActive(false);

				shopUpgradeHelpLabelActive = false;
				UpgradeLabelUpdate(true);

				yield break;
			}
		}

		shopUpgradeHelpLabel.gameObject.SetActive(false);
	}
	
	void LoadBackground()
	{
		if(backgroundSprite == null)
		{
			GameObject backgroundGObj = Singleton<GameManager>.Instance.InstantiateDynamic(backgroundSpritePrefab);
			backgroundSprite = backgroundGObj.GetComponent<BackgroundSprite>();

			string textureName = SingletonPersistent<LevelData>.Instance.isBoss ? bossBackgroundTextureName : fightBackgroundTextureName;
			Texture2D texture = Resources.Load("Backgrounds/" + textureName) as Texture2D;
			
			// The texture already on the sprite is unloaded only when it differs from the one just
			// loaded, so reusing the same asset keeps it.
			if((backgroundSprite.texture != null) && !object.ReferenceEquals(backgroundSprite.texture, texture))
			{
				Resources.UnloadAsset(backgroundSprite.texture);
			}
			
			backgroundSprite.texture = texture;
			
			backgroundSprite.CreateSprite();
		}
	}

	public void InitButton(UIMagicUpgradeButton button)
	{
		int level = SingletonPersistent<SaveManager>.Instance.GetWandUpgradeLevel(wandData.name, button.magicColor);
		UpgradeFileData.WandMagic magic = SingletonPersistent<UpgradeData>.Instance.GetWandMagic(wandData, button.magicColor);

		// check for locked upgrade levels
		int unlockCondition = -1;
		string stageMinLevelKey = string.Empty;
		switch(button.magicColor)
		{
		case MagicColor.Red:
			stageMinLevelKey = "upgradeFireMinLevel";
			break;
		case MagicColor.Blue:
			stageMinLevelKey = "upgradeIceMinLevel";
			break;
		case MagicColor.Green:
			stageMinLevelKey = "upgradeLifeMinLevel";
			break;
		case MagicColor.Yellow:
			stageMinLevelKey = "upgradeElectricMinLevel";
			break;
		}
		
		JSONValue unlockConditionJSON = LevelData.GetStageValue(SingletonPersistent<StageData>.Instance.Stage, stageMinLevelKey, false);
		unlockCondition = (unlockConditionJSON != null) ? unlockConditionJSON.Int : -1;

		if(unlockCondition >= 0)
		{
			int currentLevel = SingletonPersistent<StageData>.Instance.CurrentLevelIndex;
			// The button is locked while the current level index is below the minimum, for example
			// index 3 with a minimum of 5. This method only sets locks and never clears them.
			if(currentLevel < unlockCondition)
			{
				button.LockUpgrade(currentLevel, unlockCondition);
			}
		}
		if(spellCircle != null)
		{
			spellCircle.SetPanelActive(button.magicColor, !button.Locked);
		}
		
		// setup level dependent data
		int maxLevel = magic.levels.Count - 1;
		button.maxLevel = maxLevel;
		
		int nextLevel = level + 1;
		if(nextLevel <= maxLevel)
		{
			button.level = level;
			button.coins = magic.levels[nextLevel].coins;
		}
		else
		{
			button.level = level;
			button.coins = -1;

			if(spellCircle != null)
			{
				spellCircle.ActivateNodesByColor(button.magicColor);
			}
		}
		
		button.UpdateButton();
		// At the top level, the button is boosted every time it is set up, not only after a
		// purchase.
		if(level == maxLevel)
		{
			button.Boost();
		}
	}
	
	private void ShowHelpDelayed()
	{
		HelpMenuManager.Instance.ShowHelpPageRestricted(SingletonPersistent<LevelData>.Instance.upgradeMenuHelpPage, SingletonPersistent<LevelData>.Instance.upgradeMenuHelpPageShowOnStartCount);
	}

	public void MagicUpgradeButtonPressed(UIMagicUpgradeButton button)
	{
		if (!button.HasUpgrade)
		{
			// Each dialog pauses the screen, and its callback unpauses it through
			// OnGenericDialogFinished.
			SetPause(true);
			UIMessageBox.Instance.Show(Localization.Get("no upgrades available"), true, false, OnGenericDialogFinished);

			return;
		}
		
		// Coins are checked before spending: 120 coins and a price of 50 leave 70 saved. A
		// negative result spends nothing and offers the shop instead.
		int newGemValue = SIS.DBManager.GetFunds("coins") - button.coins;

		if(newGemValue >= 0)
		{
			SIS.DBManager.SetFunds("coins", newGemValue);
			ScoreManager.Instance.UpdateFromSISFunds();

			int newLevel = button.level + 1;
			// The new level is saved before InitButton, which reads it back to show the next price
			// or the maxed state.
			SingletonPersistent<SaveManager>.Instance.SetWandUpgradeLevel(wandData.name, button.magicColor, newLevel);
			InitButton(button);

			UpdateSpellCircle();
			button.Boost();

			if(spellCircle != null)
			{
				spellCircle.ActivateNodesByColor(button.magicColor);
			}
			
			AudioController.Play("WhizQueen");

			UpgradeLabelUpdate(true);

			// Reports the wand's upgrade count from the save manager against the maximum total
			// that wandData defines.
			SingletonPersistent<Achievements>.Instance.ReportProgressWandUpgrade(wandData.name, SingletonPersistent<SaveManager>.Instance.GetWandUpgradeCount(wandData.name), wandData.GetUpgradeMaxTotal());

			if(SingletonPersistent<SaveManager>.Instance.IsAnalyticsEnabled)
			{
				string eventName = "Upgrade" + wandData.name;
				Dictionary<string,object> paramMap = new Dictionary<string,object>();
				// The analytics event is named after the wand and maps the magic's name to the new
				// level.
				paramMap.Add(SingletonPersistent<Constants>.Instance.GetMagicNameByColor(button.magicColor), newLevel);
				UnityEngine.Analytics.Analytics.CustomEvent(eventName, paramMap);
			}
		}
		else
		{
			SetPause(true);
			UIMessageBox.Instance.Show(Localization.Get("need more coins"), true, true, OnCoinPurchaseConfirm);
			return;
		}
	}
	
	private void OnCoinPurchaseConfirm(bool confirmed)
	{
		if(confirmed)
		{
			Shop.Instance.OpenTab(Shop.Tab.Gems);
		}
		
		// Unpauses whether or not the player chose the shop.
		OnGenericDialogFinished(true);
	}

	void OnHelpDialogActivated(bool helpOn)
	{
		SetPause(helpOn);

		// The deferred hint sequence runs only when the help page first closes.
		if(!helpOn && helpHintStartAfterClosing)
		{
			StartCoroutine(HintStart());
			helpHintStartAfterClosing = false;
		}
	}
	
	private void SetPause(bool pause)
	{
		// Time.timeScale is global, so pausing also halts scaled-time waits. The wand message
		// sequence is paused and resumed explicitly.
		playButtonFlashHint.SetActive(!pause);
		
		if(pause)
		{
			if(wandTweenSequence != null) wandTweenSequence.Pause();

			Time.timeScale = 0.0f;
		}
		else
		{
			if(wandTweenSequence != null) wandTweenSequence.Play();

			Time.timeScale = 1.0f;
		} 
	}
	
	private void OnGenericDialogFinished(bool confirmed)
	{
		SetPause(false);
	}
	
	public void OnBackClick()
	{
		SaveMenuState();
		
		// Kills every HOTween tween, not only this screen's, before the scene changes.
		HOTween.Kill();

		SceneManager.LoadScene(backScene);
	}
	
	public void OnPlayClick()
	{
		SaveMenuState();

		// The scene loads only after the dimmer reports it is active, through LoadPlayScene.
		Singleton<UIDimmer>.Instance.OnActivated += LoadPlayScene;
		Singleton<UIDimmer>.Instance.SetActive(true, true);
	}
	
	public void OnCharacterClick()
	{
		Shop.Instance.OpenTab(Shop.Tab.Character);
	}
	
	public void OnColorsClick()
	{
		Shop.Instance.OpenTab(Shop.Tab.Colors);
	}
	
	void LoadPlayScene()
	{	
		HOTween.Kill();
		// Restores timeScale before loading, since Time.timeScale carries over into the next
		// scene.
		SetPause(false);

		SceneManager.LoadScene(playScene);
	}
	
	void SaveMenuState()
	{

	}
}
