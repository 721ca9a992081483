using UnityEngine;

public static partial class Scenes
{
	const string FireCore = "FlameCoreASingleTailCrop", AshCore = "AshCoreA", LifeCore = "LifeCoreA", ElectricCore = "ElectricCoreA";

	/// <summary>
	/// The effects test scene: an effect of each element following the finger (FollowTouch) and
	/// emitting while it drags or for a moment after a tap (EmitOnTouch), a finger marker shown only
	/// while dragging (EnableDisableOnTouch), and the spell point (MagicEffectsController) with its
	/// flare and the spell light.
	/// </summary>
	static void Effects()
	{
		SpellPointStage();

		string[] names = { "Fire", "Ice", "Life", "Electricity", "Ash" };
		for (int i = 0; i < names.Length; i++)
		{
			GameObject touch = Object.Instantiate(EffectPrefab(names[i]));
			touch.name = names[i] + "Touch";
			FollowTouch follow = touch.AddComponent<FollowTouch>();
			follow.zDepth = 10f;
			touch.AddComponent<EmitOnTouch>();
		}

		GameObject marker = new GameObject("FingerMarker");
		marker.AddComponent<FollowTouch>().zDepth = 10f;
		marker.AddComponent<EnableDisableOnTouch>();
	}

	/// <summary>The swoosh test scene: SwooshTestMotion flies the spell point's ice effect in loops.</summary>
	static void SwooshTest()
	{
		SpellPointStage();
		new GameObject("SwooshTest").AddComponent<SwooshTestMotion>().testEffect = MagicColor.Blue;
	}

	/// <summary>What both test scenes hold: a wide camera, the services, the spell point.</summary>
	static void SpellPointStage()
	{
		MainCamera().orthographicSize = 32f;
		new GameObject("GameManager").AddComponent<GameManager>();
		PersistentObjects();
		SpellPoint();
	}

	/// <summary>The spell light and the MagicEffectsController with its five effects and flare.</summary>
	static MagicEffectsController SpellPoint()
	{
		GameObject light = Engine.CreatePrefab("SpellLight");
		light.AddComponent<Light>();
		light.AddComponent<LightIntensityNoise>();
		new GameObject("LightManager").AddComponent<LightManager>().spellLightPrefab = light;

		GameObject go = new GameObject("MagicEffects");
		MagicEffectsController controller = go.AddComponent<MagicEffectsController>();
		controller.zDepth = 10f;
		controller.brightnessMin = 0.2f;
		controller.lightIntensityMin = 0.2f;
		controller.flarePrefabHighDetail = new Flare { name = "FlareHighDetail" };
		controller.flarePrefabLowDetail = new Flare { name = "FlareLowDetail" };
		controller.firePrefab = EffectPrefab("Fire");
		controller.icePrefab = EffectPrefab("Ice");
		controller.lifePrefab = EffectPrefab("Life");
		controller.electricityPrefab = EffectPrefab("Electricity");
		controller.ashPrefab = EffectPrefab("Ash");

		GameObject flare = Child(go, "Flare");
		flare.AddComponent<LensFlare>();
		flare.AddComponent<FlareBrightnessNoise>();
		return controller;
	}

	/// <summary>An effect of the element as its prefab is set up: its sprites, its swoosh sound.</summary>
	static GameObject EffectPrefab(string element)
	{
		GameObject prefab = Engine.CreatePrefab(element);
		tk2dSpriteCollectionData sprites = SpriteCollection(element + "Sprites", FireCore, AshCore, LifeCore, ElectricCore);
		EmittingEffect effect;
		switch (element)
		{
			case "Ice":
				Ice ice = prefab.AddComponent<Ice>();
				ice.spriteCollectionData = sprites;
				ice.icicleSpritePrefab = AnimatedSpritePrefab("Icicle", sprites, "IceA");
				effect = ice;
				break;
			case "Life":
				Life life = prefab.AddComponent<Life>();
				life.spriteCollectionData = sprites;
				life.shootletSpritePrefab = AnimatedSpritePrefab("Shootlet", sprites, "LifeShootB");
				life.leafSpritePrefab = AnimatedSpritePrefab("Leaf", sprites, "LifeLeafA");
				effect = life;
				break;
			case "Electricity":
				Electricity electricity = prefab.AddComponent<Electricity>();
				electricity.spriteCollectionData = sprites;
				electricity.shockSpritePrefab = AnimatedSpritePrefab("Shock", sprites, "ElectricB");
				effect = electricity;
				break;
			default:
				Fire fire = prefab.AddComponent<Fire>();
				fire.spriteCollectionData = sprites;
				fire.flameletSpritePrefab = AnimatedSpritePrefab("Flamelet", sprites, "FlameletC");
				fire.fireHeadSpritePrefab = SpritePrefab("FireHead", sprites, FireCore);
				if (element == "Ash") fire.coreSpriteName = AshCore;
				effect = fire;
				break;
		}
		GameObject swoosh = Engine.CreatePrefab("Swoosh" + element);
		swoosh.AddComponent<SwooshAudio>().audioClipName = "Swoosh";
		effect.swooshAudioPrefab = swoosh;
		return prefab;
	}
}
