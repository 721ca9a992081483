/*
 * Builds the duel scene. Draw sets each manager's inspector fields to objects and prefabs it
 * creates, and each helper builds one piece and returns it to be stored on a manager. The UI root
 * from UIRootAndCamera parents every panel. DrawLevelManager is created before the goals, menus
 * and level-complete panel, so their buttons can name it as target. RegisterCharacters puts a
 * prefab for each character under Characters/ through Resources.Register, all with the same bones
 * and clips. Dialogs that start hidden are deactivated only after their children are built.
 */
using SmoothMoves;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// The duel: the spell circle, the fight (the beam, the two characters on their cliffs, the shoot
	/// effects, the hearts), the environment's backgrounds, the level's goal icons, the pause menu,
	/// the potions, the revive menu, the drop bonus and the level-complete panel with its buttons.
	/// </summary>
	static void Draw()
	{
		SpellCircleStage();
		new GameObject("BackButtonManager").AddComponent<BackButtonManager>();
		// RegisterCharacters runs before the fight manager is set up, and heroTypeName below names
		// AdaChar, one of the characters it registers.
		RegisterCharacters();
		GameObject ui = UIRootAndCamera();
		Child(ui, "MessageBoxSale").AddComponent<UIMessageBoxSale>().prefab = MessageBox(ui);
		Dimmer(ui);

		EnvironmentManager environment = new GameObject("EnvironmentManager").AddComponent<EnvironmentManager>();
		// The black circle prefab gets a mesh renderer with its own named material; fight and boss
		// levels take their backgrounds from the Forest and Lair texture names set below.
		environment.blackCirclePrefab = Engine.CreatePrefab("BlackCircle");
		environment.blackCirclePrefab.AddComponent<MeshRenderer>().material = new Material(new Shader()) { name = "BlackCircle" };
		environment.backgroundSpritePrefab = BackgroundPrefab();
		environment.gradBgSpritePrefab = GradBackgroundPrefab();
		environment.fightBackgroundTextureName = "Forest";
		environment.bossBackgroundTextureName = "Lair";

		GameObject fightObject = new GameObject("MagicFightManager");
		MagicFightManager fight = fightObject.AddComponent<MagicFightManager>();
		fight.heroTypeName = "AdaChar";
		// Both fighters start Gray, and DuelCharacterPrefab makes only the Left side player
		// controlled, so the hero is the player's fighter and the enemy is not.
		fight.heroPrefab = DuelCharacterPrefab("Hero", FightSide.Left, MagicColor.Gray);
		fight.enemyPrefab = DuelCharacterPrefab("Enemy", FightSide.Right, MagicColor.Gray);
		fight.enemyAIPrefab = Engine.CreatePrefab("EnemyAI");
		fight.enemyAIPrefab.AddComponent<DuelCharacterAI>();
		fight.energyBeamPrefab = Engine.CreatePrefab("EnergyBeam");
		EnergyBeam beam = fight.energyBeamPrefab.AddComponent<EnergyBeam>();
		beam.splashSpritePrefab = AnimatedSprite("Splash", "ElectricB");
		beam.beamMaterial = new Material(new Shader()) { name = "EnergyBeam" };
		// The beam's Middle child carries a lens flare and its brightness noise, the same pair the
		// spell point's Flare child gets in SpellPoint.
		GameObject middle = Child(fight.energyBeamPrefab, "Middle");
		middle.AddComponent<LensFlare>();
		middle.AddComponent<FlareBrightnessNoise>();
		// Cliff places both cliffs at (0, -20, 90); the hearts below anchor to the left one.
		fight.cliffLeftTransform = Cliff("CliffLeft");
		fight.cliffRightTransform = Cliff("CliffRight");
		fight.countdownWarnings = new[] { 4f, 2f };
		fight.criticalStrikeTimePrefab = SpritePrefab("CriticalStrikeTime", CircleSprites, "Node");
		fight.criticalStrikeTimePrefab.AddComponent<SpriteAppear>();
		fight.energyBeamWarningPrefab = AnimatedSprite("EnergyBeamWarning", "ExplodeLineA");
		// The hearts stay over the hero's cliff.
		UIAnchorToWorld heartsAnchor = Child(ui, "HeartsAnchor").AddComponent<UIAnchorToWorld>();
		heartsAnchor.targetTransform = fight.cliffLeftTransform;
		GameObject hearts = Child(heartsAnchor.gameObject, "Hearts");
		// Hearts sit 100 units above the anchor; with cells 50 wide and heart sprites 40 wide,
		// neighbouring hearts are 10 apart.
		hearts.transform.localPosition = new Vector3(0f, 100f, 0f);
		fight.heartsGrid = Child(hearts, "Grid").AddComponent<UIGrid>();
		fight.heartsGrid.cellWidth = 50f;
		fight.heartPrefab = Engine.CreatePrefab("Heart");
		// The heart prefab lives on the UI layer; its full-heart foreground is stacked over the
		// empty-heart background at the same spot and size.
		fight.heartPrefab.layer = UILayer;
		UIHeart heart = fight.heartPrefab.AddComponent<UIHeart>();
		heart.bgSprite = Sprite(fight.heartPrefab, "Background", "HeartEmpty", 0f, 0f, 40, 40);
		heart.fgSprite = Sprite(fight.heartPrefab, "Foreground", "HeartFull", 0f, 0f, 40, 40);
		fight.heartStarGoalPrefab = Engine.CreatePrefab("HeartStarGoal");
		fight.heartStarGoalPrefab.AddComponent<UISprite>().spriteName = "StarMarker";
		fight.elapsedTimeLabel = Label(ui, "ElapsedTime", "", 0f, 450f);

		ShootMagicController shoot = new GameObject("ShootMagicController").AddComponent<ShootMagicController>();
		// numEffects is 3, while one shot prefab is set for each of the five elements.
		shoot.numEffects = 3;
		shoot.fireShootEffect = ShootEffectPrefab("Fire");
		shoot.iceShootEffect = ShootEffectPrefab("Ice");
		shoot.electricityShootEffect = ShootEffectPrefab("Electricity");
		shoot.lifeShootEffect = ShootEffectPrefab("Life");
		shoot.ashShootEffect = ShootEffectPrefab("Ash");

		DrawLevelManager manager = new GameObject("DrawLevelManager").AddComponent<DrawLevelManager>();
		// Takes the SpellGem component of the shared SpellGemPrefab rather than the GameObject
		// itself.
		manager.spellGemPrefab = SpellGemPrefab.GetComponent<SpellGem>();
		manager.gemRevealPrefab = GemRevealPrefab();
		// The star reveal prefab is the same object as the gem reveal prefab; LevelCompletePanel
		// later hands this one prefab to the boss, reward, advertise and gift buttons.
		manager.StarRevealPrefab = manager.gemRevealPrefab;
		manager.magicSpritePrefab = AnimatedSprite("MagicSprite", "FlameletC", "LifeLeafA", "ElectricB", "IceA");
		// The mono magic sprite is the same prefab as the four-clip magic sprite above.
		manager.monoMagicSpritePrefab = manager.magicSpritePrefab;
		manager.lcChimePitches = new[] { 0f, 2f, 3f, 5f, 7f, 8f };
		manager.DrawTimeSparklePrefab = DrawTimeSparklePrefab();
		manager.swipeHintPrefab = SwipeHintPrefab();
		manager.helpForceMagicLabel = Label(ui, "HelpForceMagic", "Draw with the glowing magic", 0f, 300f).gameObject;
		// Three separate prefabs, each given a label with its own status text just after.
		manager.recordingPrefabs = new RecordingPrefabs
		{
			indicator = Engine.CreatePrefab("RecordingIndicator"),
			saved = Engine.CreatePrefab("RecordingSaved"),
			errored = Engine.CreatePrefab("RecordingErrored")
		};
		manager.recordingPrefabs.indicator.AddComponent<UILabel>().text = "Sending the drawing";
		manager.recordingPrefabs.saved.AddComponent<UILabel>().text = "Drawing saved";
		manager.recordingPrefabs.errored.AddComponent<UILabel>().text = "Drawing not saved";
		manager.dynamicGuiParent = Child(ui, "DynamicGui");
		manager.dropBonusPrefab = DropBonusPrefab();
		// The rectangle starts at (-12, 8) and is 24 by 6, so it covers x from -12 to 12 and y
		// from 8 to 14.
		manager.dropBonusBounds = new Rect(-12f, 8f, 24f, 6f);
		manager.expandingCirclePrefab = Engine.CreatePrefab("ExpandingCircle");
		manager.expandingCirclePrefab.AddComponent<UISprite>().spriteName = "ExpandingCircle";
		TweenScale expand = manager.expandingCirclePrefab.AddComponent<TweenScale>();
		expand.from = Vector3.one;
		expand.to = 4f * Vector3.one;
		expand.duration = 0.5f;
		// When the 0.5 second scale from 1 to 4 ends, the tween calls DestroyMe on the UIDestroy
		// added to the same prefab, so each instance removes itself.
		expand.onFinished.Add(new EventDelegate(manager.expandingCirclePrefab.AddComponent<UIDestroy>(), "DestroyMe"));

		GameObject goals = Child(ui, "Goals");
		// Goals sit at (150, 550) under a top UIAnchor and a UISafeScreenAnchor.
		goals.transform.localPosition = new Vector3(150f, 550f, 0f);
		goals.AddComponent<UIAnchor>().side = UIAnchor.Side.Top;
		goals.AddComponent<UISafeScreenAnchor>();
		manager.goalIconParent = goals.transform;
		// Handler names are picked by the loop counter, so Goal0 calls OnGoal0Clicked, and the
		// three entries must stay in step with the three icons.
		string[] goalHandlers = { "OnGoal0Clicked", "OnGoal1Clicked", "OnGoal2Clicked" };
		for (int i = 0; i < 3; i++)
		{
			// Icons are laid out at x 0, 70 and 140.
			GameObject goal = Button(goals, "Goal" + i, null, 70f * i, 0f, manager, goalHandlers[i]);
			GoalIcon icon = goal.AddComponent<GoalIcon>();
			icon.iconSprite = Sprite(goal, "Icon", "Win", 0f, 0f, 50, 50);
			icon.bgSprite = Sprite(goal, "Background", "GoalBg", 0f, 0f, 60, 60);
			icon.circleSprite = Sprite(goal, "Circle", "GoalCircle", 0f, 0f, 60, 60);
			icon.baseColor = Color.white;
			icon.unearnedColor = Color.gray;
		}

		manager.pauseMenuPanel = PauseMenu(ui);
		manager.lives = Lives(ui);
		manager.getMoreLivesDialog = GetMoreLivesDialog(ui);
		manager.visionPotion = PotionButtonOf(ui, "VisionPotion", PotionType.Vision, -300f, -550f);
		manager.reviveMenu = ReviveMenu(ui);
		GameObject select = Child(ui, "SelectPotionDialog");
		// The dialog is set at z -2, like the pause and revive menus.
		select.transform.localPosition = new Vector3(0f, 0f, -2f);
		manager.selectPotionDialog = select.transform;
		manager.selectPotionGrid = Child(select, "Grid").AddComponent<UIGrid>();
		// Two select buttons in the grid: Vision at x -100 and Heart at x 100.
		manager.visionSelectPotion = PotionSelectButtonOf(manager.selectPotionGrid.gameObject, "Vision", PotionType.Vision, -100f);
		manager.heartSelectPotion = PotionSelectButtonOf(manager.selectPotionGrid.gameObject, "Heart", PotionType.Heart, 100f);
		Button(select, "Close", "Play", 0f, -200f, manager, "OnSelectPotionDialogClosed");
		// Deactivated only after every child is built, so the manager keeps references into a
		// dialog that starts hidden.
		select.SetActive(false);

		// LevelCompletePanel reads manager.StarRevealPrefab, so it must run after that field is
		// set above.
		LevelCompletePanel(ui, manager);
		ScoreCounter(ui);
		StorePanel(ui);
		HelpDialog(ui);
	}

	/// <summary>A cliff under a fighter: a ground mesh shaded by CobbleStoneScript.</summary>
	static Transform Cliff(string name)
	{
		GameObject go = new GameObject(name);
		go.transform.position = new Vector3(0f, -20f, 90f);
		Mesh mesh = new Mesh();
		// Four corners of a 20 by 10 rectangle from (-10, -5) to (10, 5), centred on the cliff's
		// position.
		mesh.vertices = new[] { new Vector3(-10f, -5f, 0f), new Vector3(10f, -5f, 0f), new Vector3(-10f, 5f, 0f), new Vector3(10f, 5f, 0f) };
		go.AddComponent<MeshFilter>().mesh = mesh;
		go.AddComponent<MeshRenderer>();
		go.AddComponent<CobbleStoneScript>();
		return go.transform;
	}

	/// <summary>The level-complete panel, with the named children the manager finds, its labels and buttons.</summary>
	static void LevelCompletePanel(GameObject ui, DrawLevelManager manager)
	{
		GameObject panel = Child(ui, "LevelCompletePanel");
		manager.lcPanel = panel.transform;
		GameObject ends = Child(panel, "GoalEndPositions");
		// End points Goal0 to Goal2 at x -150, 0 and 150, y 250, one for each goal icon built in
		// Draw.
		for (int i = 0; i < 3; i++) Child(ends, "Goal" + i).transform.localPosition = new Vector3(-150f + 150f * i, 250f, 0f);
		GameObject stars = Child(panel, "BigStars");
		for (int i = 0; i < 3; i++)
		{
			GameObject star = Child(stars, "Star" + i);
			// The big stars use the same x spacing 100 units higher, at y 350.
			star.transform.localPosition = new Vector3(-150f + 150f * i, 350f, 0f);
			Sprite(star, "Icon", "BigStarEmpty", 0f, 0f, 120, 120);
		}
		Child(stars, "StarSpark").AddComponent<ParticleSystem>();
		// The buttons hang from a Buttons child inside BottomAnchor, not directly from the panel.
		GameObject buttons = Child(Child(panel, "BottomAnchor"), "Buttons");
		foreach (string name in new[] { "NextButton", "RetryButton" })
		{
			// NextButton sits at x 150 with a green Next icon and calls OnNextLevel; RetryButton
			// sits at x -150 with a white Retry icon and calls OnReplayLevel.
			GameObject button = Button(buttons, name, null, name == "NextButton" ? 150f : -150f, -450f, manager, name == "NextButton" ? "OnNextLevel" : "OnReplayLevel");
			Sprite(button, "Icon", name == "NextButton" ? "Next" : "Retry", 0f, 0f, 60, 60).color = name == "NextButton" ? Color.green : Color.white;
			Sprite(button, "Background", "ButtonBg", 0f, 0f, 240, 100);
		}
		Button(buttons, "MenuButton", null, 0f, -550f, manager, "OnLevelMenu");
		manager.lcLevelLabel = Label(panel, "LevelLabel", "", 0f, 500f);
		manager.lcWinnerTransform = Label(panel, "Winner", "Victory!", 0f, 430f).transform;
		manager.achievementButtonTransform = Button(panel, "AchievementButton", "Achievements", 250f, -550f, manager, "OnAchievementClick").transform;
		manager.screenshotBoundsSprite = Sprite(panel, "ScreenshotBounds", "Bounds", 0f, 0f, 600, 600);

		// Every reward button below is placed at (0, 0) inside the Rewards column.
		GameObject column = Child(panel, "Rewards");
		UIBossButton boss = Button(column, "BossButton", null, 0f, 0f, manager, "OnBossButtonClick").AddComponent<UIBossButton>();
		boss.starsTransform = Child(boss.gameObject, "Stars").transform;
		// CostLabel is a child of the Stars object, not of the button itself.
		Label(boss.starsTransform.gameObject, "CostLabel", "", 0f, 0f);
		boss.buttonLabel = Label(boss.gameObject, "ButtonLabel", "Boss", 0f, 30f);
		boss.levelLabel = Label(boss.gameObject, "LevelLabel", "", 0f, -30f);
		boss.lockedTransform = Sprite(boss.gameObject, "Locked", "Lock", 0f, 0f, 60, 60).transform;
		boss.bgSprite = Sprite(boss.gameObject, "Background", "ButtonBg", 0f, 0f, 240, 100);
		boss.StarRevealPrefab = manager.StarRevealPrefab;
		manager.bossButton = boss;

		// Passes no target or handler to Button; only the UIRewardGemButton added here is
		// attached.
		UIRewardGemButton reward = Button(column, "RewardGemButton", null, 0f, 0f, null, null).AddComponent<UIRewardGemButton>();
		reward.gemRewardTransform = Sprite(reward.gameObject, "Gem", "Gem", 0f, 0f, 60, 60).transform;
		reward.rewardBgGO = Sprite(reward.gameObject, "RewardBg", "RewardBg", 0f, 0f, 240, 100).gameObject;
		reward.visionGO = Sprite(reward.gameObject, "Vision", "VisionPotion", 0f, 0f, 60, 60).gameObject;
		reward.heartGO = Sprite(reward.gameObject, "Heart", "HeartPotion", 0f, 0f, 60, 60).gameObject;
		reward.reviveStrongGO = Sprite(reward.gameObject, "ReviveStrong", "ReviveStrongPotion", 0f, 0f, 60, 60).gameObject;
		reward.noTimerGO = Sprite(reward.gameObject, "NoTimer", "NoTimerPotion", 0f, 0f, 60, 60).gameObject;
		// Both star reveal fields of the reward button point to the manager's shared star reveal
		// prefab.
		reward.StarRevealPrefab = reward.starRevealPrefab = manager.StarRevealPrefab;
		reward.plusOnePrefab = CountPrefab("PlusOne");
		manager.rewardGemButton = reward;

		UIAdvertiseButton advertise = Button(column, "AdvertiseButton", "Watch an ad", 0f, 0f, null, null).AddComponent<UIAdvertiseButton>();
		advertise.iconTransform = Sprite(advertise.gameObject, "Icon", "Coin", -80f, 0f, 60, 60).transform;
		advertise.earnedIcon = Sprite(advertise.gameObject, "Earned", "Check", 80f, 0f, 60, 60).transform;
		advertise.starRevealPrefab = manager.StarRevealPrefab;
		manager.advertiseButton = advertise;

		UITimedGiftButton gift = Button(column, "TimedGiftButton", null, 0f, 0f, null, null).AddComponent<UITimedGiftButton>();
		gift.giftLabel = Label(gift.gameObject, "GiftLabel", "", 0f, 0f);
		gift.iconTransform = Sprite(gift.gameObject, "Icon", "Gift", -80f, 0f, 60, 60).transform;
		gift.starRevealPrefab = manager.StarRevealPrefab;
		manager.timedGiftButton = gift;

		manager.lcSpecialOfferButton = Button(column, "SpecialOfferButton", "Unlock all", 0f, 0f, manager, "RequestPurchaseLevels");
		manager.lcFBShareButton = Button(column, "ShareButton", "Share", 0f, 0f, manager, "OnFbClick");
		// The share button's transform is stored on its own as well as the button.
		manager.fbShareButtonTransform = manager.lcFBShareButton.transform;

		GameObject share = Child(ui, "FBShareDialog");
		// The share dialog sits at z -3, against the -2 of the select, pause and revive dialogs.
		share.transform.localPosition = new Vector3(0f, 0f, -3f);
		FBShareDialog dialog = share.AddComponent<FBShareDialog>();
		dialog.fbLogoSprite = Sprite(share, "Logo", "FBLogo", -200f, 300f, 60, 60);
		dialog.fbProfileUITexture = Child(share, "Profile").AddComponent<UITexture>();
		dialog.screenshotUITexture = Child(share, "Screenshot").AddComponent<UITexture>();
		dialog.uiInput = Child(share, "Input").AddComponent<UIInput>();
		dialog.uiInput.label = Label(dialog.uiInput.gameObject, "Label", "", 0f, 0f);
		Button(share, "Yes", "Post", -150f, -300f, dialog, "OnButtonYes");
		Button(share, "No", "Cancel", 150f, -300f, dialog, "OnButtonNo");
		manager.fbShareDialog = dialog;
		// Deactivated after the manager holds it, so it starts hidden.
		share.SetActive(false);
	}

	static PauseMenuPanel PauseMenu(GameObject ui)
	{
		GameObject go = Child(ui, "PauseMenuPanel");
		PauseMenuPanel pause = go.AddComponent<PauseMenuPanel>();
		// The pause button is a direct child of the panel, not of the PauseMenu child built next.
		pause.pauseButton = Button(go, "PauseButton", "Pause", 250f, 450f, pause, "OnPauseClick").transform;
		GameObject menu = Child(go, "PauseMenu");
		menu.transform.localPosition = new Vector3(0f, 0f, -2f);
		pause.pauseMenuTransform = menu.transform;
		pause.levelLabel = Label(menu, "LevelLabel", "", 0f, 300f);
		pause.sfxButton = Button(menu, "SfxButton", null, -150f, 100f, pause, "ToggleSFX").transform;
		pause.musicButton = Button(menu, "MusicButton", null, 150f, 100f, pause, "ToggleMusic").transform;
		// Both toggle buttons get the same Icon and Background pair.
		foreach (Transform button in new[] { pause.sfxButton, pause.musicButton })
		{
			Sprite(button.gameObject, "Icon", "", 0f, 0f, 60, 60);
			Sprite(button.gameObject, "Background", "ButtonBg", 0f, 0f, 240, 100);
		}
		Button(menu, "PlayButton", "Play", 0f, -100f, pause, "OnPlayClick");
		Button(menu, "LevelMenuButton", "Menu", 0f, -250f, pause, "OnLevelMenuClick");
		return pause;
	}

	static PotionButton PotionButtonOf(GameObject parent, string name, PotionType type, float x, float y)
	{
		GameObject go = Button(parent, name, null, x, y, null, null);
		PotionButton potion = go.AddComponent<PotionButton>();
		potion.potionType = type;
		// The icon's sprite name is the button name, so callers pass a name that is also a sprite,
		// as with VisionPotion.
		potion.iconSprite = Sprite(go, "Icon", name, 0f, 0f, 60, 60);
		potion.bgSprite = Sprite(go, "Background", "PotionBg", 0f, 0f, 100, 100);
		// The count label sits at (40, -40), below and to the right of the 60-wide icon.
		potion.countLabel = Label(go, "CountLabel", "", 40f, -40f);
		potion.baseColor = new Color(0.4f, 0.2f, 0.6f, 1f);
		// Each call creates its own HighlightCircle prefab.
		potion.highlightCirclePrefab = Engine.CreatePrefab("HighlightCircle");
		potion.highlightCirclePrefab.AddComponent<UISprite>().spriteName = "HighlightCircle";
		potion.highlightCirclePrefab.AddComponent<UIHighlightCircle>();
		// The hand sprite sits 60 below the icon.
		potion.handSprite = Sprite(go, "Hand", "Hand", 0f, -60f, 60, 60);
		return potion;
	}

	static PotionSelectButton PotionSelectButtonOf(GameObject parent, string name, PotionType type, float x)
	{
		// Select buttons all lie at y 0; only x is given.
		GameObject go = Button(parent, name, null, x, 0f, null, null);
		PotionSelectButton potion = go.AddComponent<PotionSelectButton>();
		potion.potionType = type;
		potion.countLabel = Label(go, "CountLabel", "", 40f, -40f);
		potion.selectedSprite = Sprite(go, "Selected", "Check", 0f, 0f, 60, 60);
		return potion;
	}

	static UIReviveMenu ReviveMenu(GameObject ui)
	{
		GameObject go = Child(ui, "ReviveMenu");
		go.transform.localPosition = new Vector3(0f, 0f, -2f);
		// A single clip named ReviveMenuAnim, 0.3 long, is set on the Animation component.
		go.AddComponent<Animation>().clips = new[] { new AnimationClip { name = "ReviveMenuAnim", length = 0.3f } };
		UIReviveMenu revive = go.AddComponent<UIReviveMenu>();
		revive.buttonNo = Button(go, "No", "No", 0f, -300f, revive, "OnButtonNo");
		// Three potion buttons at x -250, 0 and 250; the WeakRevive one is given
		// PotionType.Vision.
		revive.buttonWeakRevive = PotionButtonOf(go, "WeakRevive", PotionType.Vision, -250f, 0f);
		revive.buttonStrongRevive = PotionButtonOf(go, "ReviveStrong", PotionType.ReviveStrong, 0f, 0f);
		revive.buttonNoTimer = PotionButtonOf(go, "NoTimer", PotionType.NoTimer, 250f, 0f);
		return revive;
	}

	static GameObject DropBonusPrefab()
	{
		GameObject prefab = SpritePrefab("DropBonus", CircleSprites, "Node");
		// The bonus goes on the SpellButton layer with a sphere collider of radius 2.
		prefab.layer = LayerMask.NameToLayer("SpellButton");
		prefab.AddComponent<SphereCollider>().radius = 2f;
		DropBonus bonus = prefab.AddComponent<DropBonus>();
		bonus.magicSpritePrefab = AnimatedSprite("BonusMagic", "ElectricB");
		bonus.monoMagicSpritePrefab = bonus.magicSpritePrefab;
		bonus.glowSprite = AddSprite(Child(prefab, "Glow"), "Node");
		return prefab;
	}

	/// <summary>A pooled shot of the element flying along its arc, with the element's effect.</summary>
	static GameObject ShootEffectPrefab(string element)
	{
		GameObject prefab = Engine.CreatePrefab(element + "Shot");
		// The effect comes from EffectPrefab, so each shot gets the same element component and
		// swoosh sound as the spell point's effect of that element.
		prefab.AddComponent<ShootEffect>().effectPrefab = EffectPrefab(element);
		return prefab;
	}

	/// <summary>A fighter's duel side: its start colour and the ice shield it raises.</summary>
	static GameObject DuelCharacterPrefab(string name, FightSide side, MagicColor color)
	{
		GameObject prefab = Engine.CreatePrefab(name);
		DuelCharacter duel = prefab.AddComponent<DuelCharacter>();
		duel.side = side;
		duel.startMagicColor = color;
		duel.isPlayerControlled = side == FightSide.Left;
		// Each call builds a new IceShield prefab, so the hero and the enemy do not share one.
		duel.shieldPrefab = SpritePrefab("IceShield", CircleSprites, "Node");
		duel.shieldPrefab.AddComponent<IceShield>();
		return prefab;
	}

	/// <summary>
	/// Thirteen names whose order fixes each bone's index in mBoneTransforms; MagicSource is at
	/// index 2.
	/// </summary>
	static readonly string[] boneNames = { "Body", "Head", "MagicSource", "Core", "Wand", "Hood", "HoodBack", "HeadBand", "Sash", "Collar", "HeadJaw", "RBackSpike", "LBackSpike" };

	/// <summary>
	/// The hero and each enemy kind of the stage files under Characters/: the character's class with
	/// its skeleton (bones, and the clips with their MagicOn and ClipEnd triggers) and its materials.
	/// </summary>
	static void RegisterCharacters()
	{
		GameObject common = Engine.CreatePrefab("CharCommonData");
		// One CharCommonData is shared by all six characters.
		CharCommonData data = common.AddComponent<CharCommonData>();
		data.duelMagicSpritePrefab = AnimatedSprite("DuelMagic", "LifeDepletedA");
		Register<AdaChar>("AdaChar", data);
		Register<NinjaChar>("NinjaChar", data);
		// Wraith and Hord load their prefab back from Resources under Characters/ after Register
		// has put it there, then add a particle system to a new child of it, so the load must
		// follow the Register call.
		Register<WraithChar>("WraithChar", data).headSmoke = Child(Resources.Load<GameObject>("Characters/WraithChar"), "HeadSmoke").AddComponent<ParticleSystem>();
		Register<SorceressChar>("SorceressChar", data);
		Register<WitchDrChar>("WitchDrChar", data);
		Register<HordChar>("HordChar", data).coreParticleSystem = Child(Resources.Load<GameObject>("Characters/HordChar"), "CoreParticles").AddComponent<ParticleSystem>();
	}

	static T Register<T>(string name, CharCommonData data) where T : CharBase
	{
		GameObject prefab = Engine.CreatePrefab(name);
		T character = prefab.AddComponent<T>();
		character.charData = data;
		// Each character gets two materials, named after it and after it with Costume.
		character.origMat = new Material(new Shader()) { name = name };
		character.newMat = new Material(new Shader()) { name = name + "Costume" };
		character.charAnimPrefab = Engine.CreatePrefab(name + "Anim");
		character.charAnimPrefab.AddComponent<SkinnedMeshRenderer>();
		BoneAnimation anim = character.charAnimPrefab.AddComponent<BoneAnimation>();
		// ConvertAll makes one child of the anim prefab per bone name, in order, so index 2 is
		// MagicSource, which gets the offset (4, 12, 0).
		anim.mBoneTransforms = System.Array.ConvertAll(boneNames, bone => Child(character.charAnimPrefab, bone).transform);
		anim.mBoneTransforms[2].localPosition = new Vector3(4f, 12f, 0f);
		// The same twelve clips for every character; only CastBegin and CastStrong carry triggers.
		anim.mAnimationClips = new[]
		{
			Clip("Stand", 1f, true), Clip("CastBegin", 0.5f, false, "MagicOn", 0.6f, "ClipEnd", 1f), Clip("CastLoop", 1f, true),
			Clip("CastTired", 1f, true), Clip("CastAgain", 0.4f, false), Clip("CastRevive", 0.6f, false), Clip("CastHit", 0.3f, false),
			Clip("CastStrong", 0.6f, false, "MagicOn", 0.5f), Clip("CastStrongLoop", 1f, true), Clip("Win", 1f, false), Clip("WinLoop", 1f, true),
			Clip("Defeat", 1f, false)
		};
		// Registering last means the prefab under Characters/<name> already holds its component,
		// materials and animation.
		Resources.Register("Characters/" + name, prefab);
		return character;
	}

	/// <summary>A clip with its length, and pairs of trigger tag and time (0..1 of the clip).</summary>
	static AnimationClipSM Clip(string name, float length, bool loop, params object[] triggers)
	{
		AnimationClipSM clip = new AnimationClipSM { animationName = name, length = length, loop = loop };
		// Counts use integer division: CastBegin's four arguments give two triggers, MagicOn at
		// 0.6 and ClipEnd at 1, and a trailing odd argument would be ignored.
		clip.triggerTags = new string[triggers.Length / 2];
		clip.triggerTimes = new float[triggers.Length / 2];
		for (int i = 0; i < clip.triggerTags.Length; i++)
		{
			clip.triggerTags[i] = (string)triggers[2 * i];
			// Unboxing with (float) needs a boxed float such as 0.6f; a boxed int or double throws
			// InvalidCastException.
			clip.triggerTimes[i] = (float)triggers[2 * i + 1];
		}
		return clip;
	}
}
