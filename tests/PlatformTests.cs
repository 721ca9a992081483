/*
 * Drives the store, the hero's outfit, Facebook and Google Play sign-in, achievement progress and
 * the debug buttons by clicking named scene objects. The tests then check funds, bone states,
 * labels and the lines the player printed. Each test starts its own duel or returning player.
 * Printed joins those lines with newlines, so one substring assert can find a store message, a
 * message box or an analytics event.
 */
using System.Linq;
using GooglePlayGames;
using SIS;
using SmoothMoves;
using UnityEngine;
using Xunit;

public class PlatformTests
{
	/// <summary>
	/// Builds another product's id from the unlock-all id by swapping the name part, so CoinPack2
	/// gets the same prefix and suffix.
	/// </summary>
	static string Product(string name) { return Constants.unlockAllStagesProductId.Replace("UnlockAllStages", name); }
	static string Printed(ReturningPlayer player) { return string.Join("\n", player.printed); }
	static string Text(string name) { return Shell.Find(name).GetComponent<UILabel>().text; }

	[Fact]
	public void TheStoreReportsItsResultsAndCreditsWhatIsPaid()
	{
		Duel duel = new Duel(1, 0);
		// A new duel starts with AdaGreen as the only selected colour.
		Assert.Equal(new[] { "AdaGreen" }, DBManager.GetAllSelected()["Colors"]);
		ReturningPlayer.Click("ScoreManager/Score");
		ReturningPlayer.Click("Shop/Panel/GemsTab");
		ReturningPlayer.Click("GemsItems/GemPack1");
		// While billing is unavailable the click only prints a shop message, and no gems are
		// credited.
		Assert.Contains("Shop message: " + Localization.Get("Billing is not available"), Printed(duel.player));
		Assert.Equal(0, DBManager.GetFunds("gems"));
		ReturningPlayer.Click("Shop/Panel/RestoreButton");
		Assert.Contains("Shop message: " + Localization.Get("purchases restored"), Printed(duel.player));

		// Completing purchases directly credits CoinPack2 with 100 coins and GemPack3 with 40
		// gems.
		IAPManager.CompletePurchase(Product("CoinPack2"));
		IAPManager.CompletePurchase(Product("GemPack3"));
		Assert.Equal(100, DBManager.GetFunds("coins"));
		Assert.Equal(40, DBManager.GetFunds("gems"));
		Assert.Contains("Shop message: 100 coins added!", Printed(duel.player));
		IAPManager.CompletePurchase(Constants.unlockAllStagesProductId);
		// One step lets the unlock-all purchase finish. It adds 80 coins (180 - 100) and 8 gems
		// (48 - 40) and shows a message box.
		Engine.Step();
		Assert.Equal(180, DBManager.GetFunds("coins"));
		Assert.Equal(48, DBManager.GetFunds("gems"));
		Assert.Contains("Message box: " + Localization.Get("buy levels purchased") + " [Yes]", Printed(duel.player));

		ReturningPlayer.Click("Shop/Panel/PotionsTab");
		ReturningPlayer.Click("PotionsItems/VisionPotion");
		Assert.Equal(4, SingletonPersistent<SaveManager>.Instance.GetPotionCount(PotionType.Vision));
		Assert.Contains("Analytics: Purchase {item=VisionPotion}", Printed(duel.player));
		RectTransform potions = (RectTransform)Shell.Find("Shop/Panel/PotionsItems").transform;
		Assert.Equal(new Vector2(500f, 80f), potions.GetComponent<UnityEngine.UI.GridLayoutGroup>().cellSize);
		// Four rows of 80 plus three 20-unit gaps give a grid height of 380.
		Assert.Equal(4 * 80f + 3 * 20f, potions.sizeDelta.y);
	}

	[Fact]
	public void TheHeroIsDressedFromThePurchasedPiecesAndTheSelectedColour()
	{
		new Duel(1, 0);
		AdaChar hero = Duel.Fight.adaChar;
		BoneAnimation anim = hero.GetComponentInChildren<BoneAnimation>();
		// The default outfit hides the sash, shows the hood, leaves the torso with no texture,
		// uses the basic cherry wand and tints green.
		Assert.True(anim.IsBoneHidden("Sash"));
		Assert.False(anim.IsBoneHidden("Hood"));
		Assert.Null(anim.GetBoneTexture("Torso"));
		Assert.Equal("WandBasicCherry", anim.GetBoneTexture("Wand"));
		Assert.Equal(SingletonPersistent<Constants>.Instance.GetColor("green"), hero.newMat.GetColor("_AltColor"));

		// Four hundred coins fund the four character pieces bought below.
		DBManager.IncreaseFunds("coins", 400);
		ReturningPlayer.Click("ScoreManager/Score");
		foreach (string piece in new[] { "CharmedSash", "Uncloaked", "HeavyTunic", "MysticCuffs" })
			ReturningPlayer.Click("CharacterItems/" + piece);
		ReturningPlayer.Click("Shop/Panel/ColorsTab");
		ReturningPlayer.Click("ColorsItems/AdaRed");
		ReturningPlayer.Click("ColorsItems/AdaRed");
		Assert.False(anim.IsBoneHidden("Sash"));
		Assert.True(anim.IsBoneHidden("Hood"));
		Assert.Equal("TorsoB", anim.GetBoneTexture("Torso"));
		Assert.Equal("LLowArmB", anim.GetBoneTexture("LLowArm"));
		Assert.Null(anim.GetBoneTexture("Belt"));
		Assert.Equal(SingletonPersistent<Constants>.Instance.GetColor("red"), hero.newMat.GetColor("_AltColor"));
	}

	[Fact]
	public void FacebookLogsInSharesTheResultAndAsksBeforeLoggingOut()
	{
		ReturningPlayer player = new ReturningPlayer();
		Assert.Equal(Localization.Get("log in fb"), Text("FBLogInButton/Label"));
		ReturningPlayer.Click("FBLogInButton");
		Assert.True(SingletonPersistent<SocialFB>.Instance.FBIsLoggedIn);
		Assert.Equal(SingletonPersistent<SocialFB>.Instance.ProfileFirstName, Text("FBLogInButton/Label"));
		Assert.True(Duel.Shown("FBLogInButton/ProfilePic"));
		ReturningPlayer.Click("FBLogInButton");
		// Logging out asks for confirmation first, and only the Yes button signs the player out.
		ReturningPlayer.Click("MessageBoxPanel(Clone)/Yes");
		Assert.False(SingletonPersistent<SocialFB>.Instance.FBIsLoggedIn);
		Assert.Equal(Localization.Get("log in fb"), Text("FBLogInButton/Label"));

		Duel duel = new Duel(1, 0, null, false);
		Duel.PlayUntilShown("ShareButton");
		ReturningPlayer.Click("ShareButton");
		Engine.Run(0.5f);
		Assert.True(Duel.Shown("FBShareDialog"));
		string text = Shell.Find("FBShareDialog/Input").GetComponent<UIInput>().label.text;
		// The dialog's text is the success description with LLL replaced by the level's full name
		// with the enemy.
		Assert.Equal(Localization.Get("fb description success").Replace("LLL", SingletonPersistent<LevelData>.Instance.LevelFullNameWithEnemy), text);
		// Nothing is shared before Yes, and Yes shares once.
		Assert.DoesNotContain(Localization.Get("fb post success"), Printed(duel.player));
		ReturningPlayer.Click("FBShareDialog/Yes");
		Engine.Step();
		Assert.False(Duel.Shown("FBShareDialog"));
		// Exactly one posted line proves that a single Yes shares once.
		Assert.Single(duel.player.printed, line => line.StartsWith("Facebook: posted"));
		Assert.Contains("Facebook: posted", Printed(duel.player));
		Assert.Contains("Message box: " + Localization.Get("fb post success") + " [Yes]", Printed(duel.player));
	}

	[Fact]
	public void GooglePlaySignsInAndOutAndShowsTheAchievements()
	{
		ReturningPlayer player = new ReturningPlayer();
		// The player starts signed in, so the button offers to log out.
		Assert.Equal(Localization.Get("log out"), Text("GooglePlayLogInButton/Label"));
		ReturningPlayer.Click("SettingsButton");
		ReturningPlayer.Click("Settings/Buttons/AchievementsButton");
		Assert.Contains("Achievements screen shown", Printed(player));
		// Clearing the lines makes the later assert prove that the achievements screen was shown a
		// second time.
		player.printed.Clear();
		ReturningPlayer.Click("GooglePlayLogInButton");
		ReturningPlayer.Click("MessageBoxPanel(Clone)/Yes");
		Assert.False(CloudOnce.Cloud.IsSignedIn);
		// Once signed out, the button label uses the same localisation key as the Facebook login.
		Assert.Equal(Localization.Get("log in fb"), Text("GooglePlayLogInButton/Label"));
		ReturningPlayer.Click("GooglePlayLogInButton");
		Assert.True(CloudOnce.Cloud.IsSignedIn);
		ReturningPlayer.Click("Settings/Buttons/AchievementsButton");
		Assert.Contains("Achievements screen shown", Printed(player));
	}

	[Fact]
	public void AchievementStepsAreTheFractionsStepsAndNeverGoDown()
	{
		new ReturningPlayer();
		Achievements achievements = SingletonPersistent<Achievements>.Instance;
		Engine.Step();
		// Reads an achievement's current steps from the id suffix.
		System.Func<string, int> steps = id => PlayGamesPlatform.Instance.GetAchievement("ACHIEVEMENT_ID_" + id).CurrentSteps;
		achievements.ReportProgressSegments(251);
		Assert.Equal(50, steps("HAND_OF_THE_APPRENTICE"));
		achievements.ReportProgressSegments(100);
		// Reporting 100 after 251 keeps the steps at 50, so progress is never lowered.
		Assert.Equal(50, steps("HAND_OF_THE_APPRENTICE"));
		achievements.ReportProgressSegments(900);
		// A report of 900 raises the apprentice steps to 100 and gives the wizard achievement 18.
		Assert.Equal(100, steps("HAND_OF_THE_APPRENTICE"));
		Assert.Equal(18, steps("HAND_OF_THE_WIZARD"));
	}

	[Fact]
	public void TheDebugCallsResetTheStoreAndLevelThePlayerUp()
	{
		// The debug buttons are tested as a debug build. The finally block restores the flag so
		// later tests see a release build.
		Debug.isDebugBuild = true;
		try
		{
			new Duel(1, 0);
			DBManager.IncreaseFunds("coins", 50);
			ReturningPlayer.Click("ScoreManager/Score");
			ReturningPlayer.Click("DebugButtons/LevelUpButton");
			ReturningPlayer.Click("DebugButtons/LevelUpButton");
			// Adding zero reads the level back without changing it, so the value shows the two
			// level-up clicks.
			Assert.Equal(2, DBManager.IncrementPlayerData("level", 0));
			ReturningPlayer.Click("DebugButtons/ResetButton");
			// Reset clears both the 50 coins and the level.
			Assert.Equal(0, DBManager.GetFunds("coins"));
			Assert.Equal(0, DBManager.IncrementPlayerData("level", 0));
		}
		finally
		{
			Debug.isDebugBuild = false;
		}
	}
}
