/*
 * Loads the prototype fight scenes, the JSON, rig and beam test scenes, and a tall-screen duel
 * layout. The tests tap named objects and check positions, labels and component state; one also
 * reads a small XML string with the tiny reader. Start gives each scene a fresh save folder and
 * routes debug output into printed, which the JSON test searches.
 */
using System.Collections.Generic;
using System.Linq;
using SmoothMoves;
using UnityEngine;
using Xunit;

public class PrototypeTests
{
	readonly List<string> printed = new List<string>();

	void Start(string scene)
	{
		Host.Prepare(TestGame.NewSaveFolder());
		// Output is redirected before the scene loads, so lines logged while the scene starts are
		// captured.
		Debug.output = printed.Add;
		Engine.LoadSceneNow(scene);
	}

	/// <summary>
	/// The x position of the Sparks object, compared across runs to tell which way it moves.
	/// </summary>
	static float Meeting { get { return Shell.Find("Sparks").transform.position.x; } }
	static void Tap(string name) { Finger.Tap(Shell.Point(name)); }
	/// <summary>
	/// Returns null when the object is gone, so asserts can check that a label is absent.
	/// </summary>
	static string Text(string name) { GameObject go = Shell.Find(name); return go != null ? go.GetComponent<TextMesh>().text : null; }

	[Fact]
	public void PrototypeATapsChargeTheHerosBarAndHoldTheBoltsAndRestartReloads()
	{
		Start("MagicFightProtoA");
		Engine.Run(0.5f);
		float before = Meeting;
		Engine.Run(0.5f);
		// With no taps, Sparks moves left.
		Assert.True(Meeting < before);
		Tap("Button0");
		WandBarProto hero = Shell.Find("HeroWandBar").GetComponent<WandBarProto>();
		Assert.True(hero.Charge > 0.9f);
		Assert.Null(Shell.Find("Button0"));
		before = Meeting;
		Engine.Run(0.5f);
		// Once the hero's bar is charged and the button is used up, Sparks stops moving left.
		Assert.True(Meeting >= before);

		GUILayout.Click("Restart");
		Engine.Step();
		// The reload is checked after two steps: Button0 is back and the bar is empty.
		Engine.Step();
		Assert.NotNull(Shell.Find("Button0"));
		Assert.Equal(0f, Shell.Find("HeroWandBar").GetComponent<WandBarProto>().Charge);
	}

	[Fact]
	public void PrototypeBWinsOnTheRhythmAndLosesOnLateTaps()
	{
		Start("MagicFightProtoB");
		Engine.Run(3.5f);
		for (int i = 0; i < 4; i++)
		{
			Tap("Button" + i);
			// Four taps 0.45 s apart, starting after 3.5 s, keep the rhythm and win.
			Engine.Run(0.45f);
		}
		Assert.Equal("Victory", Text("FightText"));

		Start("MagicFightProtoB");
		Engine.Run(3.5f);
		Tap("Button0");
		Engine.Run(1.5f);
		// A 1.5 s gap before the second tap marks it late.
		Tap("Button1");
		Assert.Equal("Late", Text("RhythmText"));
		// The miss restarts the chain: its first button is there to tap again.
		Assert.NotNull(Shell.Find("Button0"));
		Engine.Run(30f);
		Assert.Equal("Defeat", Text("FightText"));
	}

	[Fact]
	public void PrototypeCsPerfectShotsDropBonusesThatDoWhatTheirColourSays()
	{
		Start("MagicFightProtoC");
		MagicFightProtoC proto = (MagicFightProtoC)Object.FindObjectOfType(typeof(MagicFightProtoC));
		// A 5 s enemy check keeps the enemy idle while the bonuses are tested.
		proto.enemyCheckTime = 5f;
		Engine.Run(1.8f);
		Assert.False(Duel.Shown("HeroShield"));
		float before = Meeting;
		Tap("Button3");
		Tap("Button1");
		Engine.Run(0.3f);
		Assert.True(Meeting > before);
		MagicFightBonusProto[] bonuses = Engine.ActiveObjects().Select(go => go.GetComponent<MagicFightBonusProto>()).Where(b => b != null).ToArray();
		// Ordering by the bool puts Blue (false) before Yellow (true), so the comparison does not
		// depend on spawn order.
		Assert.Equal(new[] { MagicColor.Blue, MagicColor.Yellow }, bonuses.Select(b => b.MagicColor).OrderBy(c => c == MagicColor.Yellow));
		foreach (MagicFightBonusProto bonus in bonuses) Finger.Tap(Shell.ScreenPoint(bonus.gameObject));
		// After both bonuses are tapped, the shield shows and every button is charged.
		Assert.True(Duel.Shown("HeroShield"));
		Assert.All(proto.buttons, b => Assert.True(b.GetComponent<MagicFightButtonProto>().IsCharged));
		// The shield lasts bonusShieldDuration.
		Engine.Run(proto.bonusShieldDuration);
		Assert.False(Duel.Shown("HeroShield"));

		// Left alone, the enemy's own buttons win.
		proto.enemyCheckTime = 0.2f;
		// With the enemy checking every 0.2 s, 40 s without taps ends in defeat.
		Engine.Run(40f);
		Assert.Equal("Defeat", Text("FightText"));
	}

	[Fact]
	public void TheTestScenesLogTheJsonCycleTheRigAndSweepTheBeam()
	{
		Start("TestJSON");
		Engine.Step();
		Assert.Contains("Log: foo JSON: {\"junkerDict\":{\"a\":{\"yum\":0},\"b\":{\"yum\":1}},\"junkerList\":[{\"yum\":2},{\"yum\":3}]}", printed);
		Assert.Contains("Log: bar.junkerDict[\"four\"].yum: 5", printed);
		Assert.Contains("Log: bar.junkerList[1].yum: 7", printed);

		Start("SkullzTest");
		Engine.Step();
		BoneAnimation rig = Shell.Find("SkullzTest").GetComponent<BoneAnimation>();
		Assert.Equal("Stand", rig.CurrentClipName);
		Tap("360,640");
		// Taps move the rig from Stand to BeginCast, then after a second to CastLoop, then to
		// Defeat and back to Stand.
		Assert.Equal("BeginCast", rig.CurrentClipName);
		Engine.Run(1f);
		Assert.Equal("CastLoop", rig.CurrentClipName);
		Tap("360,640");
		Assert.Equal("Defeat", rig.CurrentClipName);
		Tap("360,640");
		Assert.Equal("Stand", rig.CurrentClipName);

		Start("EnergyBeamTest");
		EnergyBeam beam = (EnergyBeam)Object.FindObjectOfType(typeof(EnergyBeam));
		Engine.Run(1f);
		float early = beam.param;
		Engine.Run(2f);
		// The beam's param keeps rising but stays at or below 0.56.
		Assert.True(beam.param > early && beam.param <= 0.56f);
		Assert.True(beam.CriticalStrikeActive);
	}

	[Fact]
	public void TheLayoutHelpersInsetForATallScreenFollowTheirTargetAndShadeTheGround()
	{
		// A 720x1600 screen is taller than the usual 720x1280. The finally block restores the
		// usual size even if the duel fails.
		Screen.SetResolution(720, 1600, true);
		try
		{
			new Duel(1, 0);
			Assert.True(Shell.Find("Goals").GetComponent<UIAnchor>().relativeOffset.y < 0f);
		}
		finally
		{
			Screen.SetResolution(720, 1280, true);
		}
		Transform cliff = Shell.Find("CliffLeft").transform;
		Vector3 viewport = Camera.main.WorldToViewportPoint(cliff.position);
		Camera ui = UICamera.first.GetComponent<Camera>();
		// HeartsAnchor sits at the cliff's viewport x mapped through the UI camera, to three
		// decimal places.
		Assert.Equal(ui.ViewportToWorldPoint(viewport).x, Shell.Find("HeartsAnchor").transform.position.x, 3);
		Assert.Equal("Cobblestone", cliff.GetComponent<Renderer>().material.name);
		Assert.Equal(new[] { Color.black, Color.black, Color.white, Color.white }, cliff.GetComponent<MeshFilter>().mesh.colors);
	}

	[Fact]
	public void TinyXmlReaderReadsOpeningAndClosingTagsAndSkipsComments()
	{
		TinyXmlReader reader = new TinyXmlReader("<level name=\"1\"><!-- a note --><shape> Vee </shape></level>");
		List<string> read = new List<string>();
		// Read stops at the closing level tag, so no "/level" entry appears; the comment is
		// skipped and the content is trimmed to "Vee".
		while (reader.Read("level"))
			read.Add((reader.isOpeningTag ? "" : "/") + reader.tagName + (reader.isOpeningTag ? "=" + reader.content : ""));
		Assert.Equal(new[] { "level=", "shape=Vee", "/shape" }, read);
	}
}
