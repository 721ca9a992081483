/*
 * Builds the boot scene and the service objects that outlive scene loads. Boot adds a camera and
 * GameInitialize, then calls PersistentObjects, which the effects test scenes also call through
 * SpellPointStage. PersistentObjects fills each service with its inspector values under one root,
 * reads every stage file through StageFile to count its levels, and hands the store catalogue to
 * Store. Store's two Product overloads build real-money items and items priced in a virtual
 * currency.
 */
using SIS;
using UnityEngine;
using UnityEngine.Purchasing;

public static partial class Scenes
{
	/// <summary>GameInitialize, the persistent objects and a camera.</summary>
	static void Boot()
	{
		MainCamera();
		new GameObject("GameInitialize").AddComponent<GameInitialize>();
		// SpellPointStage makes the same PersistentObjects call, so the test scenes get the
		// services without a GameInitialize.
		PersistentObjects();
	}

	/// <summary>
	/// The persistent objects with their inspector values, under the root PersistentObjects that
	/// the game keeps across scene loads, as the boot scene holds them; the test scenes, started on
	/// their own, hold them too.
	/// </summary>
	public static void PersistentObjects()
	{
		GameObject root = new GameObject("PersistentObjects");
		Constants constants = Child(root, "Constants").AddComponent<Constants>();
		constants.magicColors = new[]
		{
			new Color(1f, 0.15f, 0f, 1f), new Color(0f, 0.5f, 1f, 1f), new Color(1f, 0.75f, 0f, 1f),
			new Color(0f, 1f, 0.15f, 1f), new Color(0.5f, 0.5f, 0.5f, 1f)
		};
		// Five entries in the same order as magicColors, each a lighter shade of the entry at the
		// same index: (1, 0.15, 0) becomes (1, 0.35, 0.1).
		constants.hotMagicColors = new[]
		{
			new Color(1f, 0.35f, 0.1f, 1f), new Color(0.3f, 0.7f, 1f, 1f), new Color(1f, 0.9f, 0.3f, 1f),
			new Color(0.3f, 1f, 0.4f, 1f), new Color(0.75f, 0.75f, 0.75f, 1f)
		};
		// Six full colours, then five dark counterparts whose names end in Grad, all made opaque
		// by Named.
		constants.namedColors = new[]
		{
			Named("green", 0.1f, 0.8f, 0.2f), Named("magenta", 0.9f, 0.1f, 0.8f), Named("red", 0.9f, 0.1f, 0.1f),
			Named("blue", 0.1f, 0.3f, 0.9f), Named("brightYellow", 1f, 0.95f, 0.2f), Named("orange", 1f, 0.55f, 0.1f),
			Named("redGrad", 0.25f, 0.02f, 0.05f), Named("blueGrad", 0.02f, 0.07f, 0.25f), Named("magentaGrad", 0.22f, 0.02f, 0.2f),
			Named("greenGrad", 0.02f, 0.2f, 0.05f), Named("orangeGrad", 0.25f, 0.12f, 0.02f)
		};
		// An empty array rather than null, so code reading the ramp colours finds zero entries.
		constants.rampColors = new Constants.NamedColor[0];

		AudioController audio = Child(root, "AudioController").AddComponent<AudioController>();
		audio.loopingSounds = new[] { "Swoosh", "ChimesFlangeLoop", "IncantatemLoop" };
		audio.Persistent = true;
		Child(root, "PlayerData").AddComponent<PlayerData>();
		Child(root, "Performance").AddComponent<Performance>().settings.cobblestoneMaterial = new Material(new Shader()) { name = "Cobblestone" };
		Child(root, "MusicManager").AddComponent<MusicManager>();
		Child(root, "Achievements").AddComponent<Achievements>();
		Store(root);

		SaveManager save = Child(root, "SaveManager").AddComponent<SaveManager>();
		save.wandNames = new[] { "BasicCherry", "Carbon", "Whitebone", "Bamboo", "Iron" };
		// One entry per stage, StageCount in all; for i = 0 the entry is named Stage1, and its
		// levelCount is the length of the levels array parsed from Stages/Stage1.
		save.stageEssentials = new SaveManager.StageEssentials[StageCount];
		for (int i = 0; i < StageCount; i++)
			save.stageEssentials[i] = new SaveManager.StageEssentials { stageName = "Stage" + (i + 1), levelCount = Boomlagoon.JSON.JSONObject.Parse(StageFile(i + 1).text).GetArray("levels").Length };

		Child(root, "UpgradeData").AddComponent<UpgradeData>().upgradeFile = Resources.Load<TextAsset>("Upgrades");

		GameObject levelData = Child(root, "LevelData");
		levelData.AddComponent<ShapesReader>().shapesFile = Resources.Load<TextAsset>("Shapes");
		levelData.AddComponent<LevelData>();
	}

	/// <summary>
	/// Bounds both the stageEssentials array and the 1-based stage numbers passed to StageFile.
	/// </summary>
	public const int StageCount = 5;

	/// <summary>The stage file of stage n (1-based) in Resources/Stages.</summary>
	public static TextAsset StageFile(int n) { return Resources.Load<TextAsset>("Stages/Stage" + n); }

	/// <summary>The store's products, as SIS's inspector holds them, and the player's funds.</summary>
	static void Store(GameObject root)
	{
		GameObject go = Child(root, "IAPManager");
		DBManager db = go.AddComponent<DBManager>();
		// Both currencies start at zero; the virtual prices in Store name them as coins and gems.
		db.currencies.Add(new IAPCurrency { name = "coins", amount = 0 });
		db.currencies.Add(new IAPCurrency { name = "gems", amount = 0 });
		IAPManager iap = go.AddComponent<IAPManager>();
		go.AddComponent<IAPListener>();
		// Keeps the unlock product id up to and including its last dot, so the packs share that
		// prefix; an id with no dot gives LastIndexOf -1, a length of 0 and an empty prefix.
		string productPrefix = Constants.unlockAllStagesProductId.Substring(0, Constants.unlockAllStagesProductId.LastIndexOf('.') + 1);
		for (int i = 1; i <= 3; i++)
		{
			// i * 2 - 1 gives the prices $1.99, $3.99 and $5.99 for packs 1 to 3.
			iap.products.Add(Product(productPrefix + "CoinPack" + i, "Coins", ProductType.Consumable, "$" + (i * 2 - 1) + ".99"));
			iap.products.Add(Product(productPrefix + "GemPack" + i, "Gems", ProductType.Consumable, "$" + (i * 2 - 1) + ".99"));
		}
		iap.products.Add(Product(Constants.unlockAllStagesProductId, "Stages", ProductType.NonConsumable, "$4.99"));
		// Potions, character pieces and colours use their bare ids with no prefix and are priced
		// in the currencies set up above.
		foreach (string potion in new[] { "VisionPotion", "HeartPotion", "ReviveStrongPotion", "NoTimerPotion" })
			iap.products.Add(Product(potion, "Potions", ProductType.Consumable, "gems", 2));
		foreach (string piece in new[] { Constants.upgradeUncloakedId, Constants.upgradeJewelBeltId, Constants.upgradeFlowerBroochId,
			Constants.upgradeCharmedSashId, Constants.upgradeMysticCuffsId, Constants.upgradeHeavyTunicId })
			iap.products.Add(Product(piece, "Character", ProductType.NonConsumable, "coins", 50));
		foreach (string color in new[] { "AdaGreen", "AdaMagenta", "AdaRed", "AdaBlue", "AdaBrightYellow", "AdaOrange" })
			iap.products.Add(Product(color, "Colors", ProductType.NonConsumable, "coins", color == "AdaGreen" ? 0 : 20));
	}

	static IAPObject Product(string id, string group, ProductType type, string realPrice)
	{
		return new IAPObject { id = id, group = group, type = type, realPrice = realPrice };
	}

	/// <summary>
	/// This overload marks the item isVirtual and adds a single currency entry to its price list;
	/// the other overload sets only the real price string.
	/// </summary>
	static IAPObject Product(string id, string group, ProductType type, string currency, int price)
	{
		IAPObject o = new IAPObject { id = id, group = group, type = type, isVirtual = true };
		o.virtualPrice.Add(new IAPCurrency { name = currency, amount = price });
		return o;
	}

	static Constants.NamedColor Named(string name, float r, float g, float b)
	{
		return new Constants.NamedColor { name = name, color = new Color(r, g, b, 1f) };
	}
}
