/*
 * Builds the prototype duel scenes and three test scenes. ProtoStage sets up what each duel shares
 * and hands back the two bolts, the sparks and their parent. ProtoButtons, WandBar and ProtoText
 * then add the pieces a given prototype uses. Sprites come from ProtoSprites, a collection made on
 * first use and reused by every prototype in the run; the test scenes mostly wire one test
 * component to what it drives.
 */
using SmoothMoves;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// The index of a name here is the button's index in ProtoButtons, so the order fixes which
	/// colour each button slot shows.
	/// </summary>
	static readonly string[] protoButtonSprites = { "ButtonFire", "ButtonElectric", "ButtonLife", "ButtonIce" };
	static tk2dSpriteCollectionData protoSprites;

	static tk2dSpriteCollectionData ProtoSprites
	{
		get
		{
			// Built on the first read and cached in protoSprites. The list has to include every
			// name in protoButtonSprites, or SetSprite in ProtoButtons would ask for a sprite the
			// collection lacks.
			if (protoSprites == null) protoSprites = SpriteCollection("ProtoSprites", "ButtonFire", "ButtonElectric", "ButtonLife", "ButtonIce", "Bar", "Bonus", "Shield", "Spark");
			return protoSprites;
		}
	}

	/// <summary>
	/// What each prototype duel holds: a camera wide enough for the bolts, buttons and bars (x from
	/// -27 to 27), the services, and the hero's and enemy's bolts meeting in the sparks.
	/// </summary>
	static GameObject ProtoStage(out GameObject heroBolt, out GameObject enemyBolt, out GameObject sparks)
	{
		// An orthographic size of 48 makes the visible height 96 units, six times the default of 8
		// set by MainCamera.
		MainCamera().orthographicSize = 48f;
		new GameObject("GameManager").AddComponent<GameManager>();
		PersistentObjects();
		GameObject bolts = new GameObject("Bolts");
		bolts.transform.position = new Vector3(0f, 10f, 0f);
		heroBolt = Child(bolts, "HeroBolt");
		// With the parent at y = 10, the hero's bolt ends up at world (-25, 10) and the enemy's at
		// (25, 10).
		heroBolt.transform.localPosition = new Vector3(-25f, 0f, 0f);
		enemyBolt = Child(bolts, "EnemyBolt");
		enemyBolt.transform.localPosition = new Vector3(25f, 0f, 0f);
		foreach (GameObject bolt in new[] { heroBolt, enemyBolt })
			bolt.AddComponent<MeshRenderer>().material = new Material(new Shader()) { name = "Bolt" };
		sparks = Child(bolts, "Sparks");
		sparks.AddComponent<ParticleSystem>();
		// Prototype A ignores this return value. B and C keep it as boltsParent.
		return bolts;
	}

	/// <summary>A row of the four colour buttons, tapped through their colliders.</summary>
	static GameObject[] ProtoButtons(string name, float y)
	{
		GameObject[] buttons = new GameObject[protoButtonSprites.Length];
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i] = new GameObject(name + i);
			// x = -21 + 14 * i gives -21, -7, 7 and 21: four buttons 14 apart, centred on x = 0.
			buttons[i].transform.position = new Vector3(-21f + 14f * i, y, 0f);
			tk2dSprite sprite = AddSprite(buttons[i], ProtoSprites, protoButtonSprites[i]);
			// This scales the sprite itself. The transform keeps a scale of 1, so the collider
			// below is sized in world units.
			sprite.scale = new Vector3(115f, 115f, 115f);
			// A 10 by 10 collider on buttons 14 apart leaves a gap of 4 between neighbours, so a
			// tap hits at most one button.
			buttons[i].AddComponent<BoxCollider>().size = new Vector3(10f, 10f, 1f);
		}
		return buttons;
	}

	static WandBarProto WandBar(string name, float x, float y)
	{
		GameObject go = new GameObject(name);
		go.transform.position = new Vector3(x, y, 0f);
		WandBarProto bar = go.AddComponent<WandBarProto>();
		bar.barSprite = AddSprite(go, ProtoSprites, "Bar");
		return bar;
	}

	static TextMesh ProtoText(string name, float y)
	{
		GameObject go = new GameObject(name);
		go.transform.position = new Vector3(0f, y, 0f);
		return go.AddComponent<TextMesh>();
	}

	/// <summary>
	/// This overload takes the collection explicitly. The two-argument AddSprite always uses
	/// CircleSprites.
	/// </summary>
	static tk2dSprite AddSprite(GameObject go, tk2dSpriteCollectionData collection, string spriteName)
	{
		tk2dSprite sprite = go.AddComponent<tk2dSprite>();
		sprite.collection = collection;
		sprite.SetSprite(spriteName);
		return sprite;
	}

	/// <summary>Prototype A: taps on the colour buttons charge the hero's wand bar; the enemy recharges its own.</summary>
	static void MagicFightProtoA()
	{
		GameObject heroBolt, enemyBolt, sparks;
		ProtoStage(out heroBolt, out enemyBolt, out sparks);
		MagicFightProtoA proto = new GameObject("MagicFightProtoA").AddComponent<MagicFightProtoA>();
		proto.buttons = ProtoButtons("Button", -20f);
		// The two bars mirror each other at x = -20 and 20, above the button row at y = -20.
		proto.heroWandBar = WandBar("HeroWandBar", -20f, 20f);
		proto.enemyWandBar = WandBar("EnemyWandBar", 20f, 20f);
		proto.heroBolt = heroBolt;
		proto.enemyBolt = enemyBolt;
		// Prototype A takes the sparks as a Transform. B and C take the GameObject.
		proto.sparks = sparks.transform;
		SparksController spawner = sparks.AddComponent<SparksController>();
		spawner.sparkPrefab = SpritePrefab("Spark", ProtoSprites, "Spark");
		// The Rigidbody is added to the shared spark prefab, so every spark made from it has one.
		spawner.sparkPrefab.AddComponent<Rigidbody>();
	}

	/// <summary>Prototype B: the buttons are tapped in a rhythm that the demo plays first.</summary>
	static void MagicFightProtoB()
	{
		GameObject heroBolt, enemyBolt, sparks;
		GameObject bolts = ProtoStage(out heroBolt, out enemyBolt, out sparks);
		MagicFightProtoB proto = new GameObject("MagicFightProtoB").AddComponent<MagicFightProtoB>();
		proto.buttons = ProtoButtons("Button", -20f);
		proto.heroBolt = heroBolt;
		proto.enemyBolt = enemyBolt;
		proto.sparks = sparks;
		proto.boltsParent = bolts;
		proto.enemyBoltBaseRate = 0.02f;
		proto.magicRhythmItems = new MagicFightProtoB.MagicRhythmItem[4];
		for (int i = 0; i < proto.magicRhythmItems.Length; i++)
			proto.magicRhythmItems[i] = new MagicFightProtoB.MagicRhythmItem { buttonId = i, duration = 0.5f };
		// The three texts share x = 0 and differ only in height: 25, -10 and 0.
		proto.comboText = ProtoText("ComboText", 25f);
		proto.rhythmText = ProtoText("RhythmText", -10f);
		proto.fightText = ProtoText("FightText", 0f);
	}

	/// <summary>Prototype C: each side's buttons charge over time; perfectly timed shots drop bonuses.</summary>
	static void MagicFightProtoC()
	{
		GameObject heroBolt, enemyBolt, sparks;
		GameObject bolts = ProtoStage(out heroBolt, out enemyBolt, out sparks);
		// One charge box prefab is shared by all eight buttons on both sides.
		GameObject box = Engine.CreatePrefab("ChargeBox");
		box.AddComponent<MeshRenderer>().material = new Material(new Shader()) { name = "ChargeBox" };
		// The enemy's row sits at y = 26, across the bolts (y = 10) from the hero's row at y =
		// -20.
		GameObject[] buttons = ProtoButtons("Button", -20f), enemyButtons = ProtoButtons("EnemyButton", 26f);
		foreach (GameObject button in buttons) button.AddComponent<MagicFightButtonProto>().boxPrefab = box;
		foreach (GameObject button in enemyButtons) button.AddComponent<MagicFightButtonProto>().boxPrefab = box;
		MagicFightProtoC proto = new GameObject("MagicFightProtoC").AddComponent<MagicFightProtoC>();
		proto.buttons = buttons;
		proto.enemyButtons = enemyButtons;
		proto.heroBolt = heroBolt;
		proto.enemyBolt = enemyBolt;
		proto.sparks = sparks;
		proto.boltsParent = bolts;
		proto.fightText = ProtoText("FightText", 0f);
		proto.heroStaminaBar = WandBar("HeroStaminaBar", -20f, 20f);
		proto.enemyStaminaBar = WandBar("EnemyStaminaBar", 20f, 20f);
		proto.heroShield = new GameObject("HeroShield");
		AddSprite(proto.heroShield, ProtoSprites, "Shield");
		// The rectangle spans x from -20 to 20 and y from -8 to 2.
		proto.bonusDropBounds = new Rect(-20f, -8f, 40f, 10f);
		proto.bonusDropPrefab = SpritePrefab("Bonus", ProtoSprites, "Bonus");
		proto.bonusDropPrefab.AddComponent<BoxCollider>().size = new Vector3(6f, 6f, 1f);
		// The magic sprite prefab carries four clips, one per name, in the given order.
		proto.bonusDropPrefab.AddComponent<MagicFightBonusProto>().magicSpritePrefab = AnimatedSprite("BonusMagic", "FlameletC", "LifeLeafA", "ElectricB", "IceA");
	}

	/// <summary>The test scene that writes and reads SavedData as JSON.</summary>
	static void TestJSON()
	{
		new GameObject("TestJSON").AddComponent<TestJSON>();
	}

	/// <summary>The test rig "SkullzTest": a skeleton whose animations a tap cycles.</summary>
	static void SkullzTest()
	{
		// This camera keeps MainCamera's default size of 8, unlike the duel scenes.
		MainCamera();
		new GameObject("GameManager").AddComponent<GameManager>();
		GameObject rig = new GameObject("SkullzTest");
		rig.AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh();
		BoneAnimation anim = rig.AddComponent<BoneAnimation>();
		// Each bone name becomes a new child of the rig, and its transform goes into the array in
		// the same order: Head, then RArmSkull.
		anim.mBoneTransforms = System.Array.ConvertAll(new[] { "Head", "RArmSkull" }, bone => Child(rig, bone).transform);
		// Stand and CastLoop are passed true and the other two false. Lengths are 1 second except
		// BeginCast at 0.5.
		anim.mAnimationClips = new[] { Clip("Stand", 1f, true), Clip("BeginCast", 0.5f, false), Clip("CastLoop", 1f, true), Clip("Defeat", 1f, false) };
		SkullzTest test = rig.AddComponent<SkullzTest>();
		test.charAnim = anim;
		test.origMat = new Material(new Shader()) { name = "Skullz" };
		test.newMat = new Material(new Shader()) { name = "SkullzAlt" };
		test.headColor = Color.red;
		test.doDuplicateMesh = true;
		test.doSwapTexture = true;
	}

	/// <summary>The energy beam between two points, its balance and critical strike swept by EnergyBeamTest.</summary>
	static void EnergyBeamTest()
	{
		// A size of 32 gives a visible height of 64 units.
		MainCamera().orthographicSize = 32f;
		new GameObject("GameManager").AddComponent<GameManager>();
		PersistentObjects();
		GameObject go = new GameObject("EnergyBeam");
		Child(go, "Middle");
		EnergyBeam beam = go.AddComponent<EnergyBeam>();
		beam.beamMaterial = new Material(new Shader()) { name = "EnergyBeam" };
		beam.splashSpritePrefab = AnimatedSprite("Splash", "ElectricB");
		new GameObject("EnergyBeamTest").AddComponent<EnergyBeamTest>().energyBeam = beam;
	}
}
