using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// The title scene: the spell circle with the intro's demo gem, the terms menu, the play button
	/// with its flashing hint, the hint label, the message box, the dimmer and the back button.
	/// </summary>
	static void Intro()
	{
		SpellCircleStage();
		new GameObject("BackButtonManager").AddComponent<BackButtonManager>();
		GameObject ui = UIRootAndCamera();
		IntroManager intro = new GameObject("IntroManager").AddComponent<IntroManager>();

		intro.spellGemPrefab = SpellGemPrefab;
		intro.gemRevealPrefab = GemRevealPrefab();
		intro.DrawTimeSparklePrefab = DrawTimeSparklePrefab();
		intro.swipeHintPrefab = SwipeHintPrefab();
		intro.gradBgSpritePrefab = GradBackgroundPrefab();
		intro.rampFgColor = new Color(0.45f, 0.1f, 0.6f, 1f);
		intro.rampBgColor = new Color(0.1f, 0f, 0.2f, 1f);
		intro.firstStageFile = Resources.Load<TextAsset>("Stages/Stage1");
		intro.TOSLink = "https://example.com/terms";
		intro.TOSBaseVersion = "1";

		intro.hintLabel = Label(ui, "HintLabel", "Draw from the top", 0f, 450f).gameObject;
		intro.enableObjectsOnStart = new[] { Label(ui, "Title", "Spell Duel", 0f, 400f).gameObject };
		intro.enableObjectsOnStart[0].SetActive(false);
		GameObject play = Button(ui, "PlayButton", "Play", 0f, -300f, intro, "PlayPressed");
		intro.playButton = play.transform;
		GameObject flash = Child(play, "FlashHint");
		flash.AddComponent<UISprite>().spriteName = "ButtonGlow";
		intro.playButtonFlashHint = flash.AddComponent<FlashHint>();

		GameObject tos = Child(ui, "TOSMenu");
		Label(tos, "Text", "Please accept the terms of service.", 0f, 150f);
		Button(tos, "OK", "OK", -150f, -50f, intro, "TOSOkayPressed");
		Button(tos, "Link", "Terms", 150f, -50f, intro, "TOSLinkPressed");
		intro.TOSMenu = tos;

		MessageBox(ui);
		Dimmer(ui);
	}

	/// <summary>The sparkles while drawing, with the ignition burst the managers find by name.</summary>
	static GameObject DrawTimeSparklePrefab()
	{
		GameObject prefab = Engine.CreatePrefab("DrawTimeSparkles");
		prefab.AddComponent<ParticleSystem>();
		Child(prefab, "DrawTimeIgnite").AddComponent<ParticleSystem>();
		return prefab;
	}

	static GameObject SwipeHintPrefab()
	{
		GameObject prefab = Engine.CreatePrefab("SwipeHint");
		AddSprite(prefab, "SwipeHint");
		prefab.AddComponent<SwipeHint>();
		return prefab;
	}

	static GameObject GemRevealPrefab()
	{
		GameObject prefab = AnimatedSprite("GemReveal", "RevealA");
		prefab.AddComponent<GemReveal>().spritePrefab = AnimatedSprite("GemRevealRay", "ExplodeLineA");
		return prefab;
	}

	/// <summary>The ramp behind the circle: a blank background texture coloured by GradBackground.</summary>
	static GameObject GradBackgroundPrefab()
	{
		GameObject prefab = Engine.CreatePrefab("GradBackground");
		BackgroundSprite background = prefab.AddComponent<BackgroundSprite>();
		background.texture = new Texture2D(64, 1024) { name = "Ramp" };
		background.shader = new Shader { name = "Gradient" };
		prefab.AddComponent<GradBackground>();
		return prefab;
	}
}
