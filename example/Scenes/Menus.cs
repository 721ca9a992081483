/*
 * Builds the menu scenes. MenuStage lays down what every menu scene shares and returns the UI root
 * that StageMenu and LevelMenu hang their widgets from. It also stores the message box it makes in
 * messageBoxPrefab, which LevelMenu then gives to the sale box, so MenuStage has to run before
 * that. Helpers such as BackButton, SettingsMenu, LogInButtons, Lives and GetMoreLivesDialog each
 * add one group under a given parent and wire its buttons to a target's method by name. Most
 * widgets sit at x of -250, 0 or 250, with a top row at y = 550 and a bottom row at y = -550.
 */
using UnityEngine;

public static partial class Scenes
{
	/// <summary>The UI of a menu scene: cameras, game manager, back button manager, message box, dimmer.</summary>
	static GameObject messageBoxPrefab;

	static GameObject MenuStage()
	{
		Camera camera = MainCamera();
		// Clears only UILayer's bit, so the main camera draws every other layer and leaves the UI
		// to the camera made by UIRootAndCamera.
		camera.cullingMask = ~(1 << UILayer);
		new GameObject("GameManager").AddComponent<GameManager>();
		new GameObject("BackButtonManager").AddComponent<BackButtonManager>();
		GameObject ui = UIRootAndCamera();
		// The static field is overwritten on each call, so it holds the message box of the scene
		// built most recently.
		messageBoxPrefab = MessageBox(ui);
		Dimmer(ui);
		return ui;
	}

	/// <summary>A back button: a click, or the back key through its event trigger, calls the handler.</summary>
	static void BackButton(GameObject ui, MonoBehaviour target, string method)
	{
		GameObject back = Button(ui, "BackButton", "Back", -250f, 550f, target, method);
		back.AddComponent<UIEventTrigger>().onClick.Add(new EventDelegate(target, method));
		back.AddComponent<UIBackButton>();
	}

	/// <summary>The stage menu: a button for each stage file, in order.</summary>
	static void StageMenu()
	{
		GameObject ui = MenuStage();
		StageMenuManager manager = new GameObject("StageMenuManager").AddComponent<StageMenuManager>();
		// The array is zero-based while the object names and stage files are one-based: slot i
		// holds "Stage" + (i + 1) and StageFile(i + 1).
		manager.stageButtons = new UIStageButton[StageCount];
		for (int i = 0; i < StageCount; i++)
		{
			// Each button is 200 below the one before it. Stage 1 sits at y = 400, stage 2 at 200
			// and stage 3 at 0.
			UISprite background = Sprite(ui, "Stage" + (i + 1), "StageButton", 0f, 400f - 200f * i, 500, 160);
			GameObject go = background.gameObject;
			// The collider matches the 500 by 160 background sprite, so a tap anywhere on the
			// button hits it.
			go.AddComponent<BoxCollider>().size = new Vector3(500f, 160f, 1f);
			go.AddComponent<UIButtonACSound>();
			// The highlight is 20 larger each way (520 by 180) than the background it frames.
			Sprite(go, "BgHighlight", "StageHighlight", 0f, 0f, 520, 180);
			GameObject lockGroup = Child(go, "Lock");
			// Both labels start with empty text and sit inside their own child groups ("Lock" and
			// "Stars").
			Label(Child(lockGroup, "LockStar"), "LockStarLabel", "", 0f, 0f);
			Label(Child(go, "Stars"), "StarLabel", "", 0f, 0f);
			UIStageButton button = go.AddComponent<UIStageButton>();
			button.stageFile = StageFile(i + 1);
			manager.stageButtons[i] = button;
		}
		BackButton(ui, manager, "OnBackClick");
		SettingsMenu(ui);
		LogInButtons(ui);
	}

	/// <summary>The Facebook and Google Play log-in buttons; each handles its own click.</summary>
	static void LogInButtons(GameObject ui)
	{
		// The label text, target and method are null here. The log-in component added next is what
		// reacts to the click.
		GameObject fb = Button(ui, "FBLogInButton", null, -250f, -550f, null, null);
		FBLogInButton fbButton = fb.AddComponent<FBLogInButton>();
		fbButton.logInLabel = Label(fb, "Label", "", 30f, 0f);
		// The logo sits left of centre at x = -80, and the label is offset to x = 30 to clear it.
		fbButton.fbLogoSprite = Sprite(fb, "FBLogo", "FBLogo", -80f, 0f, 60, 60);
		fbButton.fbProfilePic = Child(fb, "ProfilePic").AddComponent<UITexture>();
		GameObject google = Button(ui, "GooglePlayLogInButton", null, 250f, -550f, null, null);
		google.AddComponent<GooglePlayLogInButton>().logInLabel = Label(google, "Label", "", 0f, 0f);
	}

	/// <summary>The settings menu: sound, music and push toggles, achievements, and the credits.</summary>
	static void SettingsMenu(GameObject ui)
	{
		GameObject go = Child(ui, "Settings");
		SettingsMenuPanel settings = go.AddComponent<SettingsMenuPanel>();
		// This button is a direct child of Settings, not of Buttons, so it stays outside
		// buttonsParent.
		Button(go, "SettingsButton", "Settings", 250f, 550f, settings, "OnMenuClick");
		GameObject buttons = Child(go, "Buttons");
		settings.buttonsParent = buttons.transform;
		// The toggles form a column at x = 250 that steps down by 120: 430, 310 and 190.
		// Achievements (70) and Info (-50) continue the same step.
		settings.sfxButton = Button(buttons, "SfxButton", null, 250f, 430f, settings, "ToggleSFX").transform;
		settings.musicButton = Button(buttons, "MusicButton", null, 250f, 310f, settings, "ToggleMusic").transform;
		settings.pushNotificationButton = Button(buttons, "PushButton", null, 250f, 190f, settings, "TogglePushNotification").transform;
		// Each of the three toggles gets a 60 by 60 Icon child with an empty sprite name.
		foreach (Transform button in new[] { settings.sfxButton, settings.musicButton, settings.pushNotificationButton })
			Sprite(button.gameObject, "Icon", "", 0f, 0f, 60, 60);
		// The cancel sprite is added after the Icon, so it is a later child of the same push
		// button.
		settings.pushCancelIcon = Sprite(settings.pushNotificationButton.gameObject, "Cancel", "Cancel", 0f, 0f, 60, 60).transform;
		Button(buttons, "AchievementsButton", "Achievements", 250f, 70f, settings, "OnAchievementClick");
		Button(buttons, "InfoButton", "Info", 250f, -50f, settings, "OnInfoClick");
		GameObject credits = Child(go, "Credits");
		// The credits group is moved 2 along negative z relative to its siblings, which stay at z
		// = 0.
		credits.transform.localPosition = new Vector3(0f, 0f, -2f);
		settings.creditsParent = credits.transform;
		Label(credits, "Text", "Credits", 0f, 200f);
		Button(credits, "CloseButton", "Close", 0f, -300f, settings, "OnCreditCloseClick");
	}

	/// <summary>
	/// The level menu: pages of level buttons in a scroll view that snaps a page at a time, the page
	/// dots, the lives, the buy-levels buttons, the get-more-lives dialog, the coin counter with the
	/// store, and the optional debug buttons.
	/// </summary>
	static void LevelMenu()
	{
		// This must come before the next lines, which read messageBoxPrefab set by MenuStage.
		GameObject ui = MenuStage();
		LevelMenuManager manager = new GameObject("LevelMenuManager").AddComponent<LevelMenuManager>();
		Child(ui, "MessageBoxSale").AddComponent<UIMessageBoxSale>().prefab = messageBoxPrefab;

		GameObject panel = Child(ui, "Panel");
		UISnapPageContents snap = panel.AddComponent<UISnapPageContents>();
		snap.draggablePanel = panel.AddComponent<UIScrollView>();
		GameObject grid = Child(panel, "Grid");
		grid.transform.localPosition = new Vector3(-125f, 250f, 0f);
		// The manager and the snapper share this grid. A cellWidth of 1000 makes one grid cell the
		// width of one page.
		UIGrid uiGrid = grid.AddComponent<UIGrid>();
		uiGrid.cellWidth = 1000f;
		manager.pageGrid = uiGrid;
		snap.pageGrid = uiGrid;
		GameObject dots = Child(ui, "PageDots");
		dots.transform.localPosition = new Vector3(0f, -350f, 0f);
		manager.pageDotParent = dots.transform;
		// The dot parent is shared too: the manager fills it from pageDotPrefab, and the snapper
		// treats it as the root of its radio buttons.
		snap.radioButtonRoot = dots.transform;
		GameObject dot = Engine.CreatePrefab("PageDot");
		dot.AddComponent<UISprite>().spriteName = "PageDot";
		dot.AddComponent<UIToggle>();
		manager.pageDotPrefab = dot;
		manager.buttonPrefab = LevelButtonPrefab();
		// Two rows by two columns gives four level buttons per page, 250 apart each way.
		manager.buttonRowCount = 2;
		manager.buttonColumnCount = 2;
		manager.buttonSpacingWidth = 250f;
		manager.buttonSpacingHeight = 250f;

		manager.buyLevelsButtons = new Transform[5];
		for (int i = 0; i < manager.buyLevelsButtons.Length; i++)
		{
			// Button i is placed at x = 250 + 1000 * i: 250, 1250, 2250, 3250 and 4250. That puts
			// one button at the same spot on each of the first five pages. It is parented to the
			// panel so it scrolls with the pages.
			GameObject buy = Button(panel, "BuyLevels" + i, "Unlock all", 250f + uiGrid.cellWidth * i, -450f, manager, "ReleaseLevelsButtonPressed");
			buy.SetActive(false);
			manager.buyLevelsButtons[i] = buy.transform;
		}

		GameObject debug = Child(ui, "DebugButtons");
		debug.AddComponent<UIEnableOptional>();
		// The manager keeps the UIButton components of the two reset buttons, not their
		// GameObjects.
		manager.resetButton = Button(debug, "ResetButton", "Reset", -250f, -550f, manager, "OnResetPressed").GetComponent<UIButton>();
		manager.resetLevelButton = Button(debug, "ResetLevelButton", "Level", 0f, -550f, manager, "OnResetLevelClick").GetComponent<UIButton>();
		Button(debug, "SetLevelButton", "Set level", 250f, -550f, manager, "OnSetLevelPressed");
		// Unlocking every level without payment (OnFreeLevelsPressed) has no button.
		Button(debug, "CoinPlusButton", "Coins +", -250f, -200f, manager, "OnCoinPlusClick");
		Button(debug, "CoinMinusButton", "Coins -", 0f, -200f, manager, "OnCoinMinusClick");
		Button(debug, "RefillLivesButton", "Lives", 250f, -200f, manager, "OnRefillLivesClick");
		manager.shapeModifierPopupList = Child(debug, "ShapeModifiers").AddComponent<UIPopupList>();

		Lives(ui);
		manager.getMoreLivesDialog = GetMoreLivesDialog(ui);
		// The top row is shared: Back at x = -250, the lives at 0 and Achievements at 250, all at
		// y = 550.
		Button(ui, "AchievementsButton", "Achievements", 250f, 550f, manager, "OnAchievementClick");
		BackButton(ui, manager, "OnBackClick");
		ScoreCounter(ui);
		StorePanel(ui);
	}

	/// <summary>A level button with the named children UILevelButton looks for; it forwards drags to the page.</summary>
	static GameObject LevelButtonPrefab()
	{
		GameObject prefab = Engine.CreatePrefab("LevelButton");
		// The layer is set before any child is made, because Child copies the parent's layer onto
		// each new child.
		prefab.layer = UILayer;
		// The collider matches the 180 by 180 background. The highlight is 20 larger.
		prefab.AddComponent<BoxCollider>().size = new Vector3(180f, 180f, 1f);
		Sprite(prefab, "Background", "LevelBg", 0f, 0f, 180, 180);
		Sprite(prefab, "BgHighlight", "LevelHighlight", 0f, 0f, 200, 200);
		Label(prefab, "LevelLabel", "", 0f, 20f);
		Sprite(prefab, "LockedSprite", "Lock", 0f, 0f, 80, 80);
		Sprite(prefab, "GemIcon", "Gem", 0f, 40f, 60, 60);
		GameObject stars = Child(prefab, "Stars");
		// Three stars at x = -50, 0 and 50, all starting with the "NoStar" sprite.
		for (int i = 0; i < 3; i++) Sprite(stars, "Star" + i, "NoStar", -50f + 50f * i, -50f, 40, 40);
		Label(stars, "CostLabel", "", 0f, -80f);
		prefab.AddComponent<UILevelButton>();
		prefab.AddComponent<UIButtonDragPage>();
		prefab.AddComponent<UIButtonACSound>();
		return prefab;
	}

	/// <summary>The lives counter with its timer and the lose-a-life animation's tweens.</summary>
	static UILives Lives(GameObject ui)
	{
		GameObject go = Child(ui, "Lives");
		// The icon sits at x = -80, the count at 0 and the timer at 80, on the top row.
		go.transform.localPosition = new Vector3(0f, 550f, 0f);
		UILives lives = go.AddComponent<UILives>();
		lives.livesLabel = Label(go, "LivesLabel", "", 0f, 0f);
		lives.timerLabel = Label(go, "TimerLabel", "", 80f, 0f);
		lives.iconTransform = Sprite(go, "Icon", "Heart", -80f, 0f, 60, 60).transform;
		GameObject lose = Child(go, "LoseLife");
		lives.loseLifeTransform = lose.transform;
		GameObject icon = Sprite(lose, "LoseLifeIcon", "Heart", -80f, 0f, 60, 60).gameObject;
		// The tweens start disabled, so none of them plays until something enables it.
		icon.AddComponent<TweenColor>().enabled = false;
		icon.AddComponent<TweenRotation>().enabled = false;
		icon.AddComponent<TweenPosition>().enabled = false;
		lives.loseLifeIcon = icon.transform;
		// The group is deactivated only after all its children exist, so it starts hidden with its
		// tweens in place.
		lose.SetActive(false);
		return lives;
	}

	/// <summary>The dialog that refills the lives for gems, hidden until shown.</summary>
	static UIGetMoreLivesDialog GetMoreLivesDialog(GameObject ui)
	{
		GameObject go = Child(ui, "GetMoreLivesDialog");
		// At z = -2.5 the dialog is offset further along negative z than the credits panel (-2).
		go.transform.localPosition = new Vector3(0f, 0f, -2.5f);
		Animation anim = go.AddComponent<Animation>();
		// The clip carries only a name and a 0.3 second length.
		anim.clips = new[] { new AnimationClip { name = "GetMoreLivesDialogAnim", length = 0.3f } };
		UIGetMoreLivesDialog dialog = go.AddComponent<UIGetMoreLivesDialog>();
		dialog.timerLabel = Label(go, "TimerLabel", "", 0f, 100f);
		dialog.costLabel = Label(go, "CostLabel", "", 0f, 0f);
		Button(go, "Refill", "Refill", -150f, -150f, dialog, "RefillPressed");
		Button(go, "Cancel", "Cancel", 150f, -150f, dialog, "OnCancel");
		go.SetActive(false);
		return dialog;
	}
}
