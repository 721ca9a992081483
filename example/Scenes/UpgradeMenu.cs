using SIS;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// HelpDialog turns each name into a prefab whose title label shows the name, and registers it
	/// at "Help/" plus the name, in this order.
	/// </summary>
	public static readonly string[] HelpPageNames =
	{
		"DrawShape", "DrawShapeMistake", "DrawOrientation", "Fighting", "VisionPotion", "HeartPotion", "ReviveStrongPotion",
		"NoTimerPotion", "ConsumeMagic", "ChooseMagic", "ChooseIce", "IceMagic", "LifeMagic", "ElectricMagic", "FireMagic",
		"UseAllMagic3Star", "Upgrades", "DrawCompoundShape", "DirectionalSegment", "HiddenSegment", "HiddenSegmentCompound",
		"HiddenSegmentCompound2", "HiddenShape", "FlipVertical", "FlipHorizontal", "Rotate45", "Rotate90", "Swap2Vertices", "Swap3Vertices",
		"GoalFinish", "GoalFastTime", "GoalNoMistakes", "GoalUseAllMagic"
	};

	/// <summary>
	/// The upgrade menu: the four magic buttons, the wand, a display-only spell circle, the level and
	/// hint labels, Play, Back, Character and Colors, with the coin counter, the store and the help.
	/// </summary>
	static void UpgradeMenu()
	{
		GameObject ui = MenuStage();
		SpellCircle circle = Object.Instantiate(SpellCirclePrefab).GetComponent<SpellCircle>();
		circle.name = "SpellCircle";
		circle.transform.position = new Vector3(0f, -2f, 0f);
		SpellPoint();
		UpgradeMenuManager manager = new GameObject("UpgradeMenuManager").AddComponent<UpgradeMenuManager>();
		manager.spellCircle = circle;
		manager.pageGrid = Child(ui, "Pages").AddComponent<UIGrid>();
		manager.levelLabel = Label(ui, "LevelLabel", "", 0f, 450f);
		manager.wandSprite = Sprite(ui, "Wand", "WandBasicCherry", 0f, 350f, 200, 40);
		GameObject wandMessage = Child(ui, "WandMessage");
		manager.wandMessageParent = wandMessage.transform;
		manager.wandMessageLabel = Label(wandMessage, "Label", "", 0f, 0f);
		// The upgrade label and the tap-to-upgrade label sit at the same spot, y 250, and the
		// manager gets only their transforms.
		manager.upgradeLabel = Label(ui, "UpgradeLabel", "Upgrade your wand", 0f, 250f).transform;
		manager.tapToUpgradeLabel = Label(ui, "TapToUpgradeLabel", "Tap to upgrade", 0f, 250f).transform;
		manager.shopUpgradeHelpLabel = Label(ui, "ShopHelpLabel", "", 0f, 200f);
		manager.playLabel = Label(ui, "PlayLabel", "Tap Play to fight!", 0f, -380f).transform;
		manager.fightBackgroundTextureName = "Forest";
		manager.bossBackgroundTextureName = "Lair";
		manager.backgroundSpritePrefab = BackgroundPrefab();
		manager.highlightCirclePrefab = Engine.CreatePrefab("HighlightCircle");
		manager.highlightCirclePrefab.AddComponent<UISprite>().spriteName = "HighlightCircle";
		manager.highlightCirclePrefab.AddComponent<UIHighlightCircle>();
		manager.characterButton = Button(ui, "CharacterButton", "Character", -250f, -520f, manager, "OnCharacterClick");
		manager.colorsButton = Button(ui, "ColorsButton", "Colors", 250f, -520f, manager, "OnColorsClick");
		GameObject play = Button(ui, "PlayButton", "Play", 0f, -450f, manager, "OnPlayClick");
		// FlashHint's Update sets a UIWidget's alpha when it finds one, so the UISprite on this
		// child is what makes the glow over Play flash.
		GameObject flash = Child(play, "FlashHint");
		flash.AddComponent<UISprite>().spriteName = "ButtonGlow";
		manager.playButtonFlashHint = flash.AddComponent<FlashHint>();
		BackButton(ui, manager, "OnBackClick");

		// The array order sets each button's index in magicUpgradeButtons, and x = -270 + 180·i
		// gives -270, -90, 90 and 270, centred on zero.
		MagicColor[] colors = { MagicColor.Red, MagicColor.Blue, MagicColor.Yellow, MagicColor.Green };
		manager.magicUpgradeButtons = new UIMagicUpgradeButton[colors.Length];
		for (int i = 0; i < colors.Length; i++)
			manager.magicUpgradeButtons[i] = MagicUpgradeButton(ui, colors[i], -270f + 180f * i, 100f);

		ScoreCounter(ui);
		StorePanel(ui);
		HelpDialog(ui);
	}

	static UIMagicUpgradeButton MagicUpgradeButton(GameObject ui, MagicColor color, float x, float y)
	{
		// The enum value is concatenated by name, so Red gives "RedUpgrade". The collider matches
		// the 160×220 sprite so that taps anywhere on it reach the button.
		UISprite background = Sprite(ui, color + "Upgrade", "UpgradeButton", x, y, 160, 220);
		GameObject go = background.gameObject;
		go.AddComponent<BoxCollider>().size = new Vector3(160f, 220f, 1f);
		UIMagicUpgradeButton button = go.AddComponent<UIMagicUpgradeButton>();
		button.magicColor = color;
		button.levelLabel = Label(go, "LevelLabel", "", 0f, 80f);
		button.costLabel = Label(go, "CostLabel", "", 0f, -80f);
		button.descriptionLabel = Label(go, "DescriptionLabel", "", 0f, -130f);
		button.highlightSprite = Sprite(go, "Highlight", "UpgradeHighlight", 0f, 0f, 170, 230).transform;
		button.buyButton = Sprite(go, "Buy", "Buy", 0f, -80f, 100, 40).gameObject;
		button.wandGemSprite = Sprite(go, "WandGem", "WandGem", 0f, 30f, 40, 40);
		GameObject magic = Child(go, "Magic");
		UpgradeMagic upgradeMagic = magic.AddComponent<UpgradeMagic>();
		upgradeMagic.magicColorId = color;
		upgradeMagic.magicSpritePrefab = AnimatedSprite("UpgradeMagicSprite", "FlameletC", "LifeLeafA", "LifeShootB", "ElectricB", "IceA");
		upgradeMagic.emitRect = new Rect(-40f, -40f, 80f, 80f);
		button.upgradeMagic = upgradeMagic;
		go.AddComponent<UIButtonACSound>();
		return button;
	}

	/// <summary>A background sprite; its textures are blank and registered under Backgrounds/.</summary>
	static GameObject BackgroundPrefab()
	{
		// The texture names match the manager's "Forest" and "Lair" background names, so lookups
		// under Backgrounds/ succeed.
		foreach (string name in new[] { "Forest", "Lair" })
			Resources.Register("Backgrounds/" + name, new Texture2D(1024, 1024) { name = name });
		GameObject prefab = Engine.CreatePrefab("Background");
		prefab.AddComponent<BackgroundSprite>().shader = new Shader { name = "Background" };
		return prefab;
	}

	/// <summary>The coin and gem counter; pressing it opens the store.</summary>
	static ScoreManager ScoreCounter(GameObject ui)
	{
		// The manager centres itself on the UI camera; its counter is anchored at the top.
		GameObject root = Child(ui, "ScoreManager");
		// The z offsets used here (counter -1, shop panel -3, help dialog -4), together with the
		// message box's -5, give each layer of the menu its own depth.
		root.transform.localPosition = new Vector3(0f, 0f, -1f);
		ScoreManager score = root.AddComponent<ScoreManager>();
		GameObject go = Child(root, "Score");
		go.transform.localPosition = new Vector3(0f, 600f, 0f);
		go.AddComponent<BoxCollider>().size = new Vector3(400f, 80f, 1f);
		score.coinLabel = Label(go, "CoinLabel", "", -100f, 0f);
		score.coinTransform = score.coinLabel.transform;
		score.gemLabel = Label(go, "GemLabel", "", 100f, 0f);
		score.gemTransform = score.gemLabel.transform;
		score.scoreCoinPrefab = CountPrefab("ScoreCoin");
		score.scoreGemPrefab = CountPrefab("ScoreGem");
		score.scoreCoinPrefab.AddComponent<UIScoreItem>();
		score.scoreGemPrefab.AddComponent<UIScoreItem>();
		GameObject rotator = Child(go, "SheenRotator");
		score.circleSheenRotator = rotator.transform;
		score.circleSheen = Sprite(rotator, "Sheen", "Sheen", 10f, 0f, 60, 60).transform;
		// The UIButton uses the 400×80 collider above, and a click calls the ScoreManager's
		// OnScorePressed by name.
		UIButton press = go.AddComponent<UIButton>();
		press.onClick.Add(new EventDelegate(score, "OnScorePressed"));
		return score;
	}

	static GameObject CountPrefab(string name)
	{
		// Each prefab is put on the NGUI layer and gets one empty label for its count.
		GameObject prefab = Engine.CreatePrefab(name);
		prefab.layer = UILayer;
		Label(prefab, "Label", "", 0f, 0f);
		return prefab;
	}

	/// <summary>The store panel: a tab for each of Character, Colors, Potions and Gems, holding SIS's shop items.</summary>
	static Shop StorePanel(GameObject ui)
	{
		GameObject go = Child(ui, "Shop");
		Shop shop = go.AddComponent<Shop>();
		go.AddComponent<ShopManager>();
		GameObject panel = Child(go, "Panel");
		panel.transform.localPosition = new Vector3(0f, 0f, -3f);
		shop.panel = panel;
		Button(panel, "CloseButton", "Close", 250f, 500f, shop, "OnCloseClick");
		// The tabs and handlers arrays are paired by index, so both must keep the same length and
		// order.
		string[] tabs = { "Character", "Colors", "Potions", "Gems" };
		string[] handlers = { "OnCharacterTabClick", "OnColorsTabClick", "OnPotionsTabClick", "OnGemsTabClick" };
		shop.tabContents = new GameObject[tabs.Length];
		for (int i = 0; i < tabs.Length; i++)
		{
			Button(panel, tabs[i] + "Tab", tabs[i], -270f + 180f * i, 400f, shop, handlers[i]);
			// The scroll content: a UI grid that IAPContainer sizes to its items.
			GameObject content = RectChild(panel, tabs[i] + "Items", 500f, 700f);
			GridLayoutGroup grid = content.AddComponent<GridLayoutGroup>();
			grid.startAxis = GridLayoutGroup.Axis.Vertical;
			grid.spacing = new Vector2(0f, 20f);
			grid.enabled = false;
			content.AddComponent<IAPContainer>().maxCellSizeY = 100;
			shop.tabContents[i] = content;
			int row = 0;
			// When no IAPManager instance exists, an empty list is used, and every tab is left
			// with no items.
			foreach (IAPObject product in IAPManager.GetInstance() != null ? IAPManager.GetInstance().products : new System.Collections.Generic.List<IAPObject>())
			{
				// An item is kept when its group equals the tab's name. The Gems tab also takes
				// the "Coins" and "Stages" groups, so a "Coins" product appears under Gems.
				if (product.group != tabs[i] && !(tabs[i] == "Gems" && (product.group == "Coins" || product.group == "Stages"))) continue;
				// Keeps the text after the last dot, so "pack.gems" gives "gems". With no dot,
				// LastIndexOf returns -1 and the whole id is kept.
				string name = product.id.Substring(product.id.LastIndexOf('.') + 1);
				GameObject item = RectChild(content, name, 500f, 80f);
				// row counts only the kept items and restarts for each tab, so the items sit at y
				// 250, 150, 50 and so on. That 100 step is the 80-unit item height plus the grid's
				// spacing of 20.
				item.transform.localPosition = new Vector3(0f, 250f - 100f * row++, 0f);
				item.AddComponent<UISprite>().spriteName = "ShopItem";
				item.AddComponent<BoxCollider>().size = new Vector3(500f, 80f, 1f);
				item.AddComponent<IAPItem>().productId = product.id;
				// A virtual price shows only the first entry of virtualPrice, as its amount and
				// name (for example "100 coins"). A real price shows realPrice as it is.
				string price = product.isVirtual ? product.virtualPrice[0].amount + " " + product.virtualPrice[0].name : product.realPrice;
				Label(item, "Label", name + " " + price, 0f, 0f);
			}
		}
		// Button is passed a null target, so it adds no click delegate, and the restore call is
		// added to onClick directly instead.
		Button(panel, "RestoreButton", "Restore", -250f, 500f, null, null).GetComponent<UIButton>().onClick.Add(new EventDelegate(IAPManager.RestoreTransactions));
		GameObject debug = Child(panel, "DebugButtons");
		debug.AddComponent<UIEnableOptional>();
		DebugCalls calls = debug.AddComponent<DebugCalls>();
		// The Reset and Level up buttons call the DebugCalls methods of those names on the same
		// object.
		Button(debug, "ResetButton", "Reset", -150f, -500f, calls, "Reset");
		Button(debug, "LevelUpButton", "Level up", 150f, -500f, calls, "LevelUp");
		return shop;
	}

	static GameObject RectChild(GameObject parent, string name, float width, float height)
	{
		// The RectTransform is requested in the constructor so the cast below holds. SetParent
		// with false keeps the local values instead of the world position.
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent.transform, false);
		go.layer = parent.layer;
		((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
		return go;
	}

	/// <summary>The help dialog with its page arrows; blank pages are registered under Help/.</summary>
	static HelpMenuManager HelpDialog(GameObject ui)
	{
		// Each page prefab gets a Title label showing its own name before it is registered at
		// "Help/" plus the name.
		foreach (string page in HelpPageNames)
		{
			GameObject prefab = Engine.CreatePrefab(page);
			Label(prefab, "Title", page, 0f, 0f);
			Resources.Register("Help/" + page, prefab);
		}
		GameObject go = Child(ui, "Help");
		HelpMenuManager help = go.AddComponent<HelpMenuManager>();
		GameObject dialog = Child(go, "Dialog");
		dialog.transform.localPosition = new Vector3(0f, 0f, -4f);
		help.dialogParent = dialog.transform;
		help.dialogBgSprite = Sprite(dialog, "Background", "HelpBg", 0f, 0f, 600, 800);
		help.helpPagesParent = Child(dialog, "Pages").transform;
		help.helpLabel = Label(dialog, "HelpLabel", "", 0f, 300f);
		// The back arrow calls ShowPreviousPage, while the forward arrow calls HideOrNext.
		help.prevPageButton = Button(dialog, "PrevPage", "<", -250f, -350f, help, "ShowPreviousPage");
		help.nextPageButton = Button(dialog, "NextPage", ">", 250f, -350f, help, "HideOrNext");
		GameObject edges = Child(dialog, "Edges");
		// Four edge objects are built, each with a HelpEdge sprite and its own sprite animator.
		for (int i = 0; i < 4; i++)
		{
			GameObject edge = Child(edges, "Edge" + i);
			AddSprite(edge, "HelpEdge");
			edge.AddComponent<tk2dSpriteAnimator>();
		}
		help.edgeSpriteParent = edges.transform;
		GameObject helpButton = Button(ui, "HelpButton", "?", 300f, 450f, help, "OnHelpClick");
		// The help circle and the dialog are fully built first and then deactivated, so the menu
		// opens with both hidden.
		help.helpButtonCircle = Sprite(helpButton, "Circle", "HelpCircle", 0f, 0f, 120, 120).gameObject;
		help.helpButtonCircle.SetActive(false);
		dialog.SetActive(false);
		return help;
	}
}
