/*
 * Tests the first-run title scene: the terms screen, the tutorial gem, the returning player's play
 * button, and the back key's quit prompt. Boot loads the boot scene into a given save folder, with
 * Draw and StageMenu as empty scenes. It also routes Debug output into printed, so link opening
 * and message boxes can be checked as text lines. Booting the same folder twice, as the terms test
 * does, starts over the saved preferences.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class IntroTests
{
	readonly List<string> printed = new List<string>();

	/// <summary>Boots into Intro in the save folder; Draw and StageMenu load as empty scenes.</summary>
	void Boot(string save)
	{
		Host.Prepare(save);
		Engine.RegisterScene("Draw", () => { });
		Engine.RegisterScene("StageMenu", () => { });
		// Set before the scene loads, so output printed while booting is captured too.
		Debug.output = printed.Add;
		Engine.LoadSceneNow(Host.BootScene);
		Engine.Run(1f);
	}

	static GameObject Find(string name) { return Shell.Find(name); }

	static void Click(string name)
	{
		UICamera.Click(Find(name));
		// One step after the click lets the handler's effects show before the test asserts.
		Engine.Step();
	}

	[Fact]
	public void TheTermsShowUntilAcceptedAndStayAccepted()
	{
		string save = TestGame.NewSaveFolder();
		Boot(save);
		Assert.NotNull(Find("TOSMenu"));
		Assert.False(Singleton<IntroManager>.Instance.SpellCircle.gameObject.activeSelf);
		// Tapping the link prints an open-URL line rather than leaving the game.
		Click("TOSMenu/Link");
		Assert.Contains("Open URL: https://example.com/terms", printed);

		Click("TOSMenu/OK");
		Assert.Null(Find("TOSMenu"));
		Assert.True(Singleton<IntroManager>.Instance.SpellCircle.gameObject.activeSelf);
		// Reads the saved preferences back: the terms are accepted, with version "1".
		SavedPlayerData saved = new SavedPlayerData();
		saved.LoadPlayerPref("PlayerData");
		Assert.True(saved.TOSAccepted);
		Assert.Equal("1", saved.TOSAcceptedVersion);

		// A second boot on the same folder skips the terms and shows the play button.
		Boot(save);
		Assert.Null(Find("TOSMenu"));
		Assert.NotNull(Find("PlayButton"));
	}

	[Fact]
	public void TheTutorialHintsAtTheShapeAndDrawingItStartsTheFirstStage()
	{
		Boot(TestGame.NewSaveFolder());
		Click("TOSMenu/OK");
		IntroManager intro = Singleton<IntroManager>.Instance;
		Assert.True(intro.SpellGem.SpellShape.IsEqual(new SpellShape("7257")));
		Assert.Null(Object.FindObjectOfType(typeof(SwipeHint)));

		// The swipe hint appears after swipeHintDelay and moves every frame. Its waypoints share
		// their x with nodes 7, 2, 5 and 7. The label follows once hintLabelDelay has passed in
		// total.
		Engine.Run(intro.swipeHintDelay + 0.1f);
		SwipeHint hint = (SwipeHint)Object.FindObjectOfType(typeof(SwipeHint));
		Vector3 start = hint.transform.position;
		Engine.Step();
		Assert.NotEqual(start, hint.transform.position);
		Vector3[] nodes = intro.SpellCircle.ChildNodePositions;
		Assert.Equal(new[] { 7, 2, 5, 7 }.Select(i => nodes[i].x), hint.waypoints.Select(p => p.x));
		Assert.Null(Find("HintLabel"));
		Engine.Run(intro.hintLabelDelay - intro.swipeHintDelay);
		Assert.NotNull(Find("HintLabel"));

		GradBackground ramp = (GradBackground)Object.FindObjectOfType(typeof(GradBackground));
		// Node 0 is off the shape, so the background's foreground takes the error colour until the
		// finger lifts.
		Finger.Down(Drawing.Node(7));
		Finger.MoveTo(Drawing.Node(0));
		Material rampMaterial = ramp.GetComponent<BackgroundSprite>().GetMaterial();
		Assert.Equal(ramp.errorFgColor, rampMaterial.GetColor("_ColorFg"));
		Finger.Up();
		Assert.NotEqual(ramp.errorFgColor, rampMaterial.GetColor("_ColorFg"));

		Drawing.Draw(7, 2, 5, 7);
		// After the completion pause, the circle is hidden while the scene is still Intro. A
		// second later, Draw loads stage 1, level 0, whose first shape is Triangle.
		Engine.Run(intro.gemCompletePauseTime + 0.1f);
		Assert.False(intro.SpellCircle.gameObject.activeSelf);
		Assert.Null(Object.FindObjectOfType(typeof(SwipeHint)));
		Assert.Equal("Intro", SceneManager.GetActiveScene().name);
		Engine.Run(1f);
		Assert.Equal("Draw", SceneManager.GetActiveScene().name);
		Assert.Equal(1, SingletonPersistent<StageData>.Instance.stageIndex);
		Assert.Equal(0, SingletonPersistent<LevelData>.Instance.levelIndex);
		Assert.Equal("Triangle", SingletonPersistent<LevelData>.Instance.shapes[0].name);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void AReturningPlayersPlayGoesToTheStageMenu()
	{
		string save = TestGame.NewSaveFolder();
		Host.Prepare(save);
		// With the terms accepted and the intro marked played, boot shows no gem, and Play leads
		// to the stage menu.
		new SavedPlayerData { TOSAccepted = true }.SavePlayerPref("PlayerData");
		PlayerPrefs.SetInt("IntroPlayed", 1);
		CloudOnce.CloudVariables.totalTimesPlayed = 2;
		Boot(save);
		Assert.Null(Object.FindObjectOfType(typeof(SpellGem)));
		Click("PlayButton");
		Engine.Run(1f);
		Assert.Equal("StageMenu", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void TheBackKeyAsksBeforeQuitting()
	{
		Boot(TestGame.NewSaveFolder());
		// Escape prints the quit box. No closes it without quitting; a second escape and Yes
		// quits.
		Finger.Key("escape");
		Assert.Contains("Message box: Do you want to quit? [Yes] [No]", printed);
		Click("MessageBoxPanel(Clone)/No");
		Assert.False(Application.isQuitting);
		Assert.Null(Find("MessageBoxPanel(Clone)"));
		Finger.Key("escape");
		Click("MessageBoxPanel(Clone)/Yes");
		Assert.True(Application.isQuitting);
	}
}
