/*
 * Provides the ReturningPlayer and StageStars helpers, and tests the stage and level menus, the
 * lives refill, the paid unlock and the debug buttons. ReturningPlayer saves settings with the
 * terms accepted and the intro played, optionally replaces Draw with an empty scene, and boots. It
 * then lets the caller set level stars before clicking Play, so the stage menu opens on those
 * stars. Duel builds on it with emptyDraw false to play the real Draw scene. Both Click overloads
 * step one frame after clicking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CloudOnce;
using SIS;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>A player past the first play, booted into the stage menu; Draw loads as an empty scene.</summary>
class ReturningPlayer
{
	public readonly List<string> printed = new List<string>();

	public ReturningPlayer(Action<StageStars> stars = null, bool emptyDraw = true)
	{
		Host.Prepare(TestGame.NewSaveFolder());
		SavedPlayerData settings = new SavedPlayerData();
		settings.Clear();
		settings.TOSAccepted = true;
		settings.SavePlayerPref("PlayerData");
		PlayerPrefs.SetInt("IntroPlayed", 1);
		// The play count starts at 1; a duel test reads it and expects one more after a won level.
		CloudVariables.totalTimesPlayed = 1;
		if (emptyDraw) Engine.RegisterScene("Draw", () => { });
		Debug.output = printed.Add;
		Engine.LoadSceneNow(Host.BootScene);
		Engine.Run(0.5f);
		// Runs after boot but before Play, so the stars are saved before the stage menu reads
		// them.
		if (stars != null) stars(new StageStars());
		Click("PlayButton");
		Engine.Run(1f);
	}

	public static void Click(string name)
	{
		UICamera.Click(Shell.Find(name));
		Engine.Step();
	}

	public static void Click(GameObject go)
	{
		UICamera.Click(go);
		Engine.Step();
	}

	public static string Scene { get { return SceneManager.GetActiveScene().name; } }

	public static UILevelButton[] LevelButtons
	{
		// Sorted by levelIndex, so index i is level i of the stage shown, whichever page is in
		// view.
		get { return Engine.ActiveObjects().Select(go => go.GetComponent<UILevelButton>()).Where(b => b != null).OrderBy(b => b.levelIndex).ToArray(); }
	}

	public static string Text(GameObject go, string child) { return Shell.FindBelow(go, child).GetComponent<UILabel>().text; }
}

/// <summary>Sets the stars a level has earned.</summary>
class StageStars
{
	/// <summary>
	/// Bits stand for stars: the level menu shows 1 star for 1, 2 for 3 and 3 for 7.
	/// </summary>
	public void Set(int stage, int level, int bits) { SingletonPersistent<SaveManager>.Instance.SetLevelStars(stage, level, new SavedLevelStars(bits)); }
}

public class MenuTests
{
	[Fact]
	public void TheStageMenuOpensStagesByTheStarsBeforeThem()
	{
		// Two levels at 7 give 6 of stage 1's 12 stars. Stage 3 stays locked, needing 12 stars on
		// stage 2, and stage 2 is highlighted.
		new ReturningPlayer(stars => { stars.Set(1, 0, 7); stars.Set(1, 1, 7); });
		Assert.Equal("StageMenu", ReturningPlayer.Scene);
		GameObject first = Shell.Find("Stage1"), second = Shell.Find("Stage2"), third = Shell.Find("Stage3");
		Assert.Equal("6/12", ReturningPlayer.Text(first, "StarLabel"));
		Assert.Equal("0/15", ReturningPlayer.Text(second, "StarLabel"));
		Assert.Equal("0/12", ReturningPlayer.Text(third, "LockStarLabel"));
		Assert.True(Shell.FindBelow(second, "BgHighlight").activeSelf);

		ReturningPlayer.Click(third);
		Assert.NotNull(Shell.Find("MessageBoxPanel(Clone)"));
		Assert.Equal("Earn 12 stars on the stage before to unlock this stage.", ReturningPlayer.Text(Shell.Find("MessageBoxPanel(Clone)"), "Body"));
		ReturningPlayer.Click("MessageBoxPanel(Clone)/Yes");

		ReturningPlayer.Click(second);
		Engine.Run(1f);
		Assert.Equal("LevelMenu", ReturningPlayer.Scene);
		Assert.Equal(2, SingletonPersistent<StageData>.Instance.stageIndex);
	}

	[Fact]
	public void TheLevelMenuPagesTheLevelsAndPlaysAnUnlockedOne()
	{
		// Stage 2 shows five unlocked buttons. The fifth is transparent and highlighted, and the
		// first three show 2, 3 and 1 stars.
		new ReturningPlayer(stars => { stars.Set(1, 0, 7); stars.Set(1, 1, 7); stars.Set(2, 0, 3); stars.Set(2, 1, 7); stars.Set(2, 2, 1); });
		ReturningPlayer.Click("Stage2");
		Engine.Run(1f);
		UILevelButton[] buttons = ReturningPlayer.LevelButtons;
		Assert.Equal(5, buttons.Length);
		Assert.Equal(new[] { false, false, false, false, false }, buttons.Select(b => b.locked));
		Assert.Equal(new[] { 2, 3, 1 }, buttons.Take(3).Select(b => b.Stars));
		Assert.Equal("2", ReturningPlayer.Text(buttons[1].gameObject, "LevelLabel"));
		Assert.True(Shell.FindBelow(buttons[4].gameObject, "BgHighlight").activeSelf);
		Assert.Equal(new[] { false, false, false, false, true }, buttons.Select(b => b.isTransparent));

		Transform panel = Shell.Find("Panel").transform;
		Assert.Equal(0f, panel.localPosition.x);
		Vector2 from = Shell.ScreenPoint(buttons[1].gameObject);
		// Dragging 300 px left snaps the panel to x -1000, page 1; dragging back returns it to 0.
		Finger.Drag(from, from - new Vector2(300, 0));
		Engine.Run(1f);
		Assert.Equal(-1000f, panel.localPosition.x);
		Assert.Equal(1, Shell.Find("Panel").GetComponent<UISnapPageContents>().Page);
		Finger.Drag(from - new Vector2(300, 0), from);
		Engine.Run(1f);
		Assert.Equal(0f, panel.localPosition.x);

		// Choosing the first level leads to the UpgradeMenu scene, with level index 0.
		ReturningPlayer.Click(buttons[0].gameObject);
		Engine.Run(0.2f);
		Assert.Equal("UpgradeMenu", ReturningPlayer.Scene);
		Assert.Equal(0, SingletonPersistent<LevelData>.Instance.levelIndex);
	}

	[Fact]
	public void ALockedLevelDoesNothingAndBackReturnsToTheTitle()
	{
		new ReturningPlayer();
		ReturningPlayer.Click("Stage1");
		Engine.Run(1f);
		// Without stars, level 1 is locked, so the click leaves the level menu unchanged.
		ReturningPlayer.Click(ReturningPlayer.LevelButtons[1].gameObject);
		Assert.Equal("LevelMenu", ReturningPlayer.Scene);
		ReturningPlayer.Click("BackButton");
		Engine.Run(0.2f);
		Assert.Equal("Intro", ReturningPlayer.Scene);
	}

	[Fact]
	public void WithoutLivesALevelOffersARefillForTwoGems()
	{
		ReturningPlayer player = new ReturningPlayer();
		ReturningPlayer.Click("Stage1");
		Engine.Run(1f);
		// With no lives and the last life added five minutes ago, the labels read 0 and 9:59.
		CloudVariables.lifeCount = 0;
		CloudVariables.lastLifeAddTime = DateTime.Now.ToUniversalTime().AddMinutes(-5).ToBinary().ToString();
		Engine.Run(0.1f);
		Assert.Equal("0", ReturningPlayer.Text(Shell.Find("Lives"), "LivesLabel"));
		Assert.Equal("9:59", ReturningPlayer.Text(Shell.Find("Lives"), "TimerLabel"));

		// The refill costs 2 gems. With none, Yes opens the shop at its gems, where tapping a pack
		// prints the billing-unavailable message.
		ReturningPlayer.Click(ReturningPlayer.LevelButtons[0].gameObject);
		Engine.Run(0.5f);
		GameObject dialog = Shell.Find("GetMoreLivesDialog");
		Assert.Equal("2", ReturningPlayer.Text(dialog, "CostLabel"));
		ReturningPlayer.Click("GetMoreLivesDialog/Refill");
		Assert.Equal("You need more gems. Get some now?", ReturningPlayer.Text(Shell.Find("MessageBoxPanel(Clone)"), "Body"));
		ReturningPlayer.Click("MessageBoxPanel(Clone)/Yes");
		// The store opens at its gems in front of the dialog; a gem pack is tapped where it shows.
		Assert.True(Duel.Shown("Shop/Panel/GemsItems"));
		Finger.Tap(Shell.ScreenPoint(Shell.Find("GemsItems/GemPack3")));
		Engine.Step();
		Assert.Contains("Shop message: " + Localization.Get("Billing is not available"), player.printed);
		ReturningPlayer.Click("Shop/Panel/CloseButton");

		// With 3 gems, the refill spends 2, leaving 1, sets the lives to 4 and loads Draw.
		DBManager.IncreaseFunds("gems", 3);
		ReturningPlayer.Click("GetMoreLivesDialog/Refill");
		Engine.Run(0.5f);
		Assert.Equal(1, DBManager.GetFunds("gems"));
		Assert.Equal(4, CloudVariables.lifeCount);
		Assert.Equal("Draw", ReturningPlayer.Scene);
	}

	[Fact]
	public void ThePaidLevelsOfferTheUnlockWhichEndsUnpaid()
	{
		ReturningPlayer player = new ReturningPlayer(stars => { stars.Set(1, 0, 7); stars.Set(1, 1, 7); stars.Set(1, 2, 7); });
		ReturningPlayer.Click("Stage2");
		Engine.Run(1f);
		// The fifth button is the paid level. Accepting the offer prints a failed purchase, the
		// product stays unbought and the button stays transparent.
		UILevelButton paid = ReturningPlayer.LevelButtons[4];
		Assert.True(paid.isTransparent);
		ReturningPlayer.Click(paid.gameObject);
		Assert.Equal("Unlock every level of every stage for $4.99?", ReturningPlayer.Text(Shell.Find("MessageBoxPanel(Clone)"), "Body"));
		ReturningPlayer.Click("MessageBoxPanel(Clone)/Yes");
		Assert.Contains(player.printed, line => line.StartsWith("Purchase: ") && line.EndsWith("failed: Billing is not available"));
		Assert.Contains("Shop message: " + Localization.Get("Billing is not available"), player.printed);
		Assert.False(DBManager.isPurchased(Constants.unlockAllStagesProductId));
		Assert.Equal("LevelMenu", ReturningPlayer.Scene);
		Assert.True(ReturningPlayer.LevelButtons[4].isTransparent);
	}

	[Fact]
	public void InADebugBuildTheLevelMenuAddsAndTakesCoinsAndRefillsTheLives()
	{
		// The debug buttons need a debug build; the finally resets the flag for later tests.
		Debug.isDebugBuild = true;
		try
		{
			new ReturningPlayer();
			ReturningPlayer.Click("Stage1");
			Engine.Run(1f);
			CloudVariables.lifeCount = 0;
			ReturningPlayer.Click("DebugButtons/CoinPlusButton");
			ReturningPlayer.Click("DebugButtons/CoinPlusButton");
			ReturningPlayer.Click("DebugButtons/CoinMinusButton");
			// Two adds and one take leave 10 coins, and the refill brings the lives back to 4.
			ReturningPlayer.Click("DebugButtons/RefillLivesButton");
			Engine.Run(3f);
			Assert.Equal(10, DBManager.GetFunds("coins"));
			Assert.Equal("10", ReturningPlayer.Text(Shell.Find("ScoreManager"), "CoinLabel"));
			Assert.Equal(4, CloudVariables.lifeCount);
		}
		finally
		{
			Debug.isDebugBuild = false;
		}
	}
}
