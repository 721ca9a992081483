/*
 * Takes a returning player with stage 1's first two levels starred into stage 2, whose first level
 * opens the upgrade menu. From there the tests drive magic upgrades, the coin counter and the
 * shop, the play and back buttons, and the help pages. ToUpgradeMenu sets the coin balance before
 * the menu opens, so the labels start from it. One more test checks how the saved upgrade level
 * maps to a wand's magic level.
 */
using System.Collections.Generic;
using System.Linq;
using SIS;
using UnityEngine;
using Xunit;

public class UpgradeMenuTests
{
	/// <summary>A returning player with stage 1 passed, at the upgrade menu before stage 2's first level.</summary>
	static ReturningPlayer ToUpgradeMenu(int coins)
	{
		// Bitmask 7 sets three star bits on levels 0 and 1 of stage 1.
		ReturningPlayer player = new ReturningPlayer(stars => { stars.Set(1, 0, 7); stars.Set(1, 1, 7); });
		DBManager.SetFunds("coins", coins);
		ReturningPlayer.Click("Stage2");
		Engine.Run(1f);
		ReturningPlayer.Click(ReturningPlayer.LevelButtons[0].gameObject);
		Engine.Run(0.5f);
		Assert.Equal("UpgradeMenu", ReturningPlayer.Scene);
		return player;
	}

	static string Text(string path) { return Shell.Find(path).GetComponent<UILabel>().text; }

	[Fact]
	public void CoinsBuyTheNextLevelOfAMagicUntilItIsFull()
	{
		ToUpgradeMenu(200);
		Assert.Equal("Level 0 of 3", Text("RedUpgrade/LevelLabel"));
		// The first red level costs 20 coins.
		Assert.Equal("20", Text("RedUpgrade/CostLabel"));
		Assert.Equal("Level 1: fire holds the timer 75.0% longer, for 20 coins", Text("RedUpgrade/DescriptionLabel"));
		Assert.Null(Shell.Find("GreenUpgrade"));

		ReturningPlayer.Click("RedUpgrade");
		// The purchase bursts flares around the button's magic.
		Transform magic = Shell.Find("RedUpgrade/Magic").transform;
		// The purchase leaves at least ten flares, each within 60 units of the magic.
		Assert.True(magic.childCount >= 10);
		foreach (Transform flare in magic)
			Assert.InRange((flare.position - magic.position).magnitude, 0f, 60f);
		// 200 - 20 leaves 180, and the next red level costs 50.
		Assert.Equal(180, DBManager.GetFunds("coins"));
		Assert.Equal(1, SingletonPersistent<SaveManager>.Instance.GetWandUpgradeLevel("Carbon", MagicColor.Red));
		Assert.Equal("Level 1 of 3", Text("RedUpgrade/LevelLabel"));
		Assert.Equal("50", Text("RedUpgrade/CostLabel"));
		Engine.Run(1.5f);
		// The coin label catches up with the funds after 1.5 s.
		Assert.Equal("180", Text("Score/CoinLabel"));

		ReturningPlayer.Click("RedUpgrade");
		ReturningPlayer.Click("RedUpgrade");
		// 180 - 50 - 100 = 30, so the third red level costs 100; at the top level the cost label
		// is removed.
		Assert.Equal(30, DBManager.GetFunds("coins"));
		Assert.Equal("Level 3 of 3", Text("RedUpgrade/LevelLabel"));
		Assert.Null(Shell.Find("RedUpgrade/CostLabel"));
		ReturningPlayer.Click("RedUpgrade");
		Assert.Equal("This magic is fully upgraded.", Text("MessageBoxPanel(Clone)/Body"));
		ReturningPlayer.Click("MessageBoxPanel(Clone)/Yes");
		// Clicking a full upgrade only shows the message, and the coins stay at 30.
		Assert.Equal(30, DBManager.GetFunds("coins"));

		ReturningPlayer.Click("BlueUpgrade");
		Assert.Equal(10, DBManager.GetFunds("coins"));
		ReturningPlayer.Click("BlueUpgrade");
		// Ten coins are not enough for the next blue level, so a prompt opens instead.
		Assert.Equal("You need more coins. Get some now?", Text("MessageBoxPanel(Clone)/Body"));
		// Time is paused while the prompt is open; Yes resumes it and opens the gems tab without
		// spending.
		Assert.Equal(0f, Time.timeScale);
		ReturningPlayer.Click("MessageBoxPanel(Clone)/Yes");
		Assert.Equal(1f, Time.timeScale);
		Assert.NotNull(Shell.Find("Shop/Panel/GemsItems"));
		Assert.Equal(10, DBManager.GetFunds("coins"));
	}

	[Fact]
	public void PlayGoesToTheDuelAndBackToTheLevelMenu()
	{
		ToUpgradeMenu(0);
		ReturningPlayer.Click("PlayButton");
		Engine.Run(1f);
		Assert.Equal("Draw", ReturningPlayer.Scene);

		ToUpgradeMenu(0);
		ReturningPlayer.Click("BackButton");
		Engine.Run(0.2f);
		Assert.Equal("LevelMenu", ReturningPlayer.Scene);
	}

	[Fact]
	public void TheCounterCountsAddedCoinsWithALabelAndOpensTheStore()
	{
		ToUpgradeMenu(5);
		ScoreManager score = Singleton<ScoreManager>.Instance;
		Assert.Equal("5", Text("Score/CoinLabel"));
		score.AddToGemsWithLabel(3, Shell.Find("Score/GemLabel").transform);
		Assert.Equal("3", Text("Score/GemLabel"));
		// The gem label and the spawned ScoreGem clone under it both show the added 3.
		Assert.Equal("3", Text("GemLabel/ScoreGem(Clone)/Label"));

		DBManager.IncreaseFunds("coins", 50);
		score.UpdateFromSISFunds();
		Engine.Run(0.5f);
		int halfway = int.Parse(Text("Score/CoinLabel"));
		// Half a second in, the counter lies strictly between 5 and 55.
		Assert.InRange(halfway, 6, 54);
		Engine.Run(1f);
		Assert.Equal("55", Text("Score/CoinLabel"));

		List<bool> activated = new List<bool>();
		Singleton<Shop>.Instance.onShopActivated += activated.Add;
		ReturningPlayer.Click("Score");
		// Clicking the score opens the shop on the character tab; OpenTab switches to potions.
		Assert.NotNull(Shell.Find("Shop/Panel/CharacterItems"));
		Assert.Null(Shell.Find("Shop/Panel/GemsItems"));
		Singleton<Shop>.Instance.OpenTab(Shop.Tab.Potions);
		Assert.NotNull(Shell.Find("Shop/Panel/PotionsItems"));
		ReturningPlayer.Click("Score");
		Assert.Null(Shell.Find("Shop/Panel"));
		// The event reports true when the shop opens and false when it closes.
		Assert.Equal(new[] { true, false }, activated);
	}

	[Fact]
	public void TheHelpShowsTheLevelsPageAndPagesToTheEnd()
	{
		ToUpgradeMenu(0);
		ReturningPlayer.Click("HelpButton");
		Engine.Run(0.3f);
		Assert.Equal("Upgrades", Text("Help/Dialog/HelpLabel"));
		ReturningPlayer.Click("Help/Dialog/PrevPage");
		// From the Upgrades page, Prev goes to the page before it and Next comes back.
		Assert.Equal("Use All Magic 3 Star", Text("Help/Dialog/HelpLabel"));
		ReturningPlayer.Click("Help/Dialog/NextPage");
		Assert.Equal("Upgrades", Text("Help/Dialog/HelpLabel"));
		ReturningPlayer.Click("HelpButton");
		Engine.Run(0.3f);
		Assert.Null(Shell.Find("Help/Dialog"));

		HelpMenuManager help = Singleton<HelpMenuManager>.Instance;
		// Restricting help to two pages starting at Rotate90 hides Prev on the first page and Next
		// on the last.
		help.ShowHelpPageRestricted("Rotate90", 2);
		Engine.Run(0.3f);
		Assert.Equal("Rotate 90", Text("Help/Dialog/HelpLabel"));
		Assert.Null(Shell.Find("Help/Dialog/PrevPage"));
		ReturningPlayer.Click("Help/Dialog/NextPage");
		Assert.Equal("Swap 2 Vertices", Text("Help/Dialog/HelpLabel"));
		Assert.Null(Shell.Find("Help/Dialog/NextPage"));
		// On the last page HideOrNext closes the dialog.
		help.HideOrNext();
		Engine.Run(0.3f);
		Assert.Null(Shell.Find("Help/Dialog"));
	}
}

public class UpgradeDataTests
{
	[Fact]
	public void TheWandsMagicLevelStopsAtTheEndOfTheUpgradeTable()
	{
		Host.Start(TestGame.NewSaveFolder(), Host.BootScene);
		Engine.Run(0.5f);
		UpgradeData data = SingletonPersistent<UpgradeData>.Instance;
		// The BasicCherry wand allows 12 upgrades in all.
		Assert.Equal(12, data.GetWandByName("BasicCherry").GetUpgradeMaxTotal());
		SingletonPersistent<SaveManager>.Instance.SetWandUpgradeLevel("BasicCherry", MagicColor.Red, 7);
		// After red is set to 7, its magic level has a time of 1.25, while the saved total count
		// reads 7.
		Assert.Equal(1.25f, data.GetWandMagicLevel(MagicColor.Red).time);
		Assert.Equal(7, SingletonPersistent<SaveManager>.Instance.GetWandUpgradeCount("BasicCherry"));
	}
}
