/*
 * Drives whole duels through the game's screens and checks what happens around the fight: potions,
 * goal help, revives, drop bonuses, pause and settings, boss rewards, ads, the timed gift and the
 * boss button. Each test builds a scene with Duel and presses buttons by their scene path with
 * ReturningPlayer.Click. It advances time with Engine.Step (one frame) or Engine.Run (seconds). It
 * then reads save data, funds, Time.timeScale, what is shown and what the player printed. Save and
 * Settings read persistent singletons, so a test sees the values the game wrote earlier in that
 * same run.
 */
using System.Linq;
using SIS;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class AroundTheDuelTests
{
	static SaveManager Save { get { return SingletonPersistent<SaveManager>.Instance; } }
	static SavedPlayerData Settings { get { return SingletonPersistent<PlayerData>.Instance.SavedData; } }
	/// <summary>
	/// Joins the player's printed lines so that Assert.Contains can match one whole line, such as a
	/// message box with its buttons.
	/// </summary>
	static string Printed(Duel duel) { return string.Join("\n", duel.player.printed); }

	/// <summary>
	/// Steps one frame at a time until a DropBonus exists in the scene, for at most 600 frames; if
	/// none appears it returns null.
	/// </summary>
	static DropBonus WaitForBonus()
	{
		DropBonus bonus = null;
		for (int i = 0; i < 600 && bonus == null; i++)
		{
			Engine.Step();
			bonus = (DropBonus)Object.FindObjectOfType(typeof(DropBonus));
		}
		return bonus;
	}

	[Fact]
	public void ThePotionDialogUsesTheChosenPotionsFromTheirLevels()
	{
		// This first duel only checks which potion buttons the dialog offers for that setup:
		// Vision is shown and Heart is absent.
		new Duel(1, 2, stars => { stars.Set(1, 0, 1); stars.Set(1, 1, 1); }, false);
		Assert.True(Duel.Shown("SelectPotionDialog/Grid/Vision"));
		Assert.Null(Shell.Find("SelectPotionDialog/Grid/Heart"));

		// This setup also saves one Heart potion; a timeScale of 0 shows the dialog holds the game
		// still until a choice is made.
		Duel duel = new Duel(1, 3, stars => { for (int i = 0; i < 3; i++) stars.Set(1, i, 7); Save.SetPotionCount(PotionType.Heart, 1); }, false);
		Assert.Equal(0f, Time.timeScale);
		// No Vision potion is saved, so clicking Vision asks about more potions; Yes opens the
		// shop's potions, and closing the shop returns to the dialog.
		ReturningPlayer.Click("SelectPotionDialog/Grid/Vision");
		Assert.Contains("Message box: " + Localization.Get("more potion") + " [Yes] [No]", Printed(duel));
		ReturningPlayer.Click("MessageBoxPanel(Clone)/Yes");
		Assert.True(Duel.Shown("Shop/Panel/PotionsItems"));
		ReturningPlayer.Click("Shop/Panel/CloseButton");

		// Choosing Heart and closing the dialog resumes time and spends the one Heart, while the
		// vision effect stays off.
		ReturningPlayer.Click("SelectPotionDialog/Grid/Heart");
		ReturningPlayer.Click("SelectPotionDialog/Close");
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(0, Save.GetPotionCount(PotionType.Heart));
		Assert.False(Duel.Manager.SpellCircle.ShowActiveNodeOnSpellGemEnabled);
		// The Heart choice shows four seconds in, when the next drop bonus to appear is a heart.
		Engine.Run(4f);
		Assert.Equal(DropBonus.BonusType.Heart, WaitForBonus().BonusTypeProperty);
	}

	[Fact]
	public void TheVisionPotionShowsTheNextNodeOnceAndWithNoneOpensTheStore()
	{
		// With no Vision potion saved, the button opens the store and the effect stays off.
		new Duel(1, 0);
		ReturningPlayer.Click("VisionPotion");
		Assert.True(Duel.Shown("Shop/Panel/PotionsItems"));
		ReturningPlayer.Click("Shop/Panel/CloseButton");
		Assert.False(Duel.Manager.SpellCircle.ShowActiveNodeOnSpellGemEnabled);

		Save.SetPotionCount(PotionType.Vision, 2);
		// UpdatePotion is called after the count changes so that the button takes up the new
		// count; one click then turns the effect on, hides the hand and spends one of the two
		// potions.
		Duel.Manager.visionPotion.UpdatePotion();
		ReturningPlayer.Click("VisionPotion");
		Assert.True(Duel.Manager.SpellCircle.ShowActiveNodeOnSpellGemEnabled);
		Assert.False(Duel.Shown("VisionPotion/Hand"));
		Assert.Equal(1, Save.GetPotionCount(PotionType.Vision));
		// A second click while the effect is on spends nothing, so the count stays at 1.
		ReturningPlayer.Click("VisionPotion");
		Assert.Equal(1, Save.GetPotionCount(PotionType.Vision));
	}

	[Fact]
	public void AGoalIconOpensThatGoalsHelpPage()
	{
		new Duel(1, 0);
		ReturningPlayer.Click("Goals/Goal1");
		// The help page opens after a short delay, so 0.3 seconds are run before its page and
		// label are checked.
		Engine.Run(0.3f);
		Assert.True(Duel.Shown("Help/Dialog/Pages/GoalFastTime"));
		Assert.Equal("Goal: Fast Time", ReturningPlayer.Text(Shell.Find("Help/Dialog"), "HelpLabel"));
	}

	[Fact]
	public void ALostDuelRevivesFreeThenByPotionAndTheNoTimerPotionShieldsTheBeam()
	{
		new Duel(1, 1, stars =>
		{
			stars.Set(1, 0, 1);
			DBManager.SetToPurchased("Uncloaked");
			Save.SetPotionCount(PotionType.ReviveStrong, 1);
			Save.SetPotionCount(PotionType.NoTimer, 1);
		});
		// At 49 seconds the duel is still going: no revive menu, and the beam's param is above 0.
		Engine.Run(49f);
		Assert.False(Duel.Shown("ReviveMenu"));
		Assert.True(Duel.Fight.EnergyBeam.param > 0f);

		// Runs in 0.1-second steps, at most 200 of them (20 seconds), until the revive menu shows;
		// the menu stops time.
		for (int i = 0; i < 200 && !Duel.Shown("ReviveMenu"); i++) Engine.Run(0.1f);
		Assert.Equal(0f, Time.timeScale);
		// ReviveStrong spends the only such potion and resumes time, and 25 seconds later no
		// revive menu has come back.
		ReturningPlayer.Click("ReviveMenu/ReviveStrong");
		Assert.Equal(0, Save.GetPotionCount(PotionType.ReviveStrong));
		Assert.Equal(1f, Time.timeScale);
		Engine.Run(25f);
		Assert.False(Duel.Shown("ReviveMenu"));

		for (int i = 0; i < 200 && !Duel.Shown("ReviveMenu"); i++) Engine.Run(0.1f);
		// At the next loss NoTimer is used: the fight turns into a permanent block, and the magic
		// balance stays the same over another 60 seconds.
		ReturningPlayer.Click("ReviveMenu/NoTimer");
		Assert.Equal(0, Save.GetPotionCount(PotionType.NoTimer));
		Assert.True(Duel.Fight.IsPermanentBlock());
		float balance = Duel.Fight.MagicBalance;
		Engine.Run(60f);
		Assert.Equal(balance, Duel.Fight.MagicBalance);
		Assert.False(Duel.Shown("ReviveMenu"));
		// The drained enemy casts tired: the clips' weights stay between 0 and 1.
		foreach (SmoothMoves.AnimationStateSM state in Duel.Fight.EnergyBeam.rightChar.GetComponentInChildren<SmoothMoves.BoneAnimation>())
			Assert.InRange(state.weight, 0f, 1f);
	}

	[Fact]
	public void ADropBonusIsCollectedByDrawingOverItAndFadesIfLeft()
	{
		new Duel(1, 0);
		// Coins and life are read before the stroke so that either kind of bonus can be checked
		// afterwards.
		DropBonus bonus = WaitForBonus();
		int coins = DBManager.GetFunds("coins");
		float life = Duel.Fight.HeroLifePoints;
		// A stroke that strays over a wrong node on its way out costs a heart of its own.
		int wrong = 0;
		Duel.Manager.SpellCircle.OnReportWrongNode += isWrong => { if (isWrong) wrong++; };
		// The stroke starts on the first segment's begin node and passes over the bonus, which is
		// deactivated before the finger lifts.
		Finger.Down(Drawing.Node(Duel.Shape.GetSegment(0).begin));
		Finger.MoveTo(Shell.ScreenPoint(bonus.gameObject));
		Assert.False(bonus.gameObject.activeSelf);
		Finger.Up();
		Engine.Run(2f);
		// A coin bonus adds exactly one coin. Any other bonus adds one life, less one for each
		// wrong node reported during the stroke; for example, one wrong node leaves life
		// unchanged.
		if (bonus.BonusTypeProperty == DropBonus.BonusType.Coin) Assert.Equal(coins + 1, DBManager.GetFunds("coins"));
		else Assert.Equal(life + 1f - wrong, Duel.Fight.HeroLifePoints);

		// In a second duel the bonus is left alone, and half a second after its aliveDuration it
		// is inactive.
		new Duel(1, 1, stars => stars.Set(1, 0, 1));
		bonus = WaitForBonus();
		Engine.Run(bonus.aliveDuration + 0.5f);
		Assert.False(bonus.gameObject.activeSelf);
	}

	[Fact]
	public void PauseFreezesTheGameAndTheTogglesFlipTheSettings()
	{
		new Duel(1, 0);
		// Pause stops time and the current music and shows the lives. Each toggle flips its
		// setting, and the sfx icon then shows the new state: SoundOff when sound had been on.
		ReturningPlayer.Click("PauseButton");
		Assert.Equal(0f, Time.timeScale);
		Assert.True(AudioController.GetCurrentMusic().IsPaused);
		Assert.True(Duel.Shown("Lives"));
		bool sfx = Settings.sfxEnabled, music = Settings.musicEnabled;
		ReturningPlayer.Click("PauseMenu/SfxButton");
		ReturningPlayer.Click("PauseMenu/MusicButton");
		Assert.Equal(!sfx, Settings.sfxEnabled);
		Assert.Equal(!music, Settings.musicEnabled);
		Assert.Equal(sfx ? "SoundOff" : "SoundOn", Shell.Find("SfxButton/Icon").GetComponent<UISprite>().spriteName);
		ReturningPlayer.Click("PauseMenu/PlayButton");
		Assert.Equal(1f, Time.timeScale);

		// A system pause, broadcast as OnApplicationPause(true), opens the same pause menu and
		// stops time.
		Engine.Broadcast("OnApplicationPause", true);
		Assert.True(Duel.Shown("PauseMenu"));
		Assert.Equal(0f, Time.timeScale);
	}

	[Fact]
	public void TheSettingsMenuTogglesAndSavesAtOnce()
	{
		ReturningPlayer player = new ReturningPlayer();
		// Outside a duel the settings buttons do not exist until SettingsButton is clicked.
		Assert.Null(Shell.Find("Settings/Buttons"));
		ReturningPlayer.Click("SettingsButton");
		bool push = Settings.doPushNotification;
		ReturningPlayer.Click("Settings/Buttons/PushButton");
		// A fresh SavedPlayerData loaded from the "PlayerData" pref shows the push toggle was
		// written at once, not only changed in memory.
		SavedPlayerData saved = new SavedPlayerData();
		saved.LoadPlayerPref("PlayerData");
		Assert.Equal(!push, saved.doPushNotification);
		Assert.Equal(push, Duel.Shown("PushButton/Cancel"));
		ReturningPlayer.Click("Settings/Buttons/InfoButton");
		Assert.True(Duel.Shown("Settings/Credits"));
		ReturningPlayer.Click("Settings/Credits/CloseButton");
		Assert.False(Duel.Shown("Settings/Credits"));
		// The achievements button is checked only through a printed line that mentions
		// Achievements.
		ReturningPlayer.Click("Settings/Buttons/AchievementsButton");
		Assert.Contains(player.printed, p => p.Contains("Achievements"));
	}

	[Fact]
	public void ABossLevelsFirstWinPaysTheGemAndThePotionReward()
	{
		new Duel(1, 3, stars => { for (int i = 0; i < 3; i++) stars.Set(1, i, 7); });
		// The saved count of the boss's reward potion is read first, so the reward can be checked
		// as an increase of one.
		int potions = Save.GetPotionCount(SingletonPersistent<LevelData>.Instance.bossReward);
		Duel.DrawEveryGem();
		// Steps up to 600 frames for the "+1" gem label. At the result screen the gem shows and
		// one reward potion has been added.
		for (int i = 0; i < 600 && !Duel.Shown("RewardBg/PlusOne(Clone)"); i++) Engine.Step();
		Assert.Equal("+1", Shell.Find("RewardBg/PlusOne(Clone)/Label").GetComponent<UILabel>().text);
		Duel.RunToResult();
		Assert.True(Duel.Shown("RewardGemButton/Gem"));
		Assert.Equal(potions + 1, Save.GetPotionCount(SingletonPersistent<LevelData>.Instance.bossReward));
	}

	[Fact]
	public void TheAdPaysWhenItClosesAndTheSpecialOfferEndsUnpaid()
	{
		Duel duel = new Duel(1, 2, stars => { stars.Set(1, 0, 1); stars.Set(1, 1, 1); }, false);
		Duel.PlayUntilShown("AdvertiseButton");
		int coins = DBManager.GetFunds("coins");
		ReturningPlayer.Click("AdvertiseButton");
		Engine.Run(1f);
		Assert.Contains("Ads: interstitial shown", Printed(duel));
		// The ad pays adCoinReward once, within the second after its interstitial shows; a second
		// click adds nothing more.
		Assert.Equal(coins + SingletonPersistent<LevelData>.Instance.adCoinReward, DBManager.GetFunds("coins"));
		ReturningPlayer.Click("AdvertiseButton");
		Engine.Run(1f);
		Assert.Equal(coins + SingletonPersistent<LevelData>.Instance.adCoinReward, DBManager.GetFunds("coins"));

		// After a retry, the special offer is played until it shows; accepting it fails because
		// billing is unavailable, so the unlock-all product stays unbought.
		ReturningPlayer.Click("RetryButton");
		Duel.PlayUntilShown("SpecialOfferButton");
		ReturningPlayer.Click("SpecialOfferButton");
		ReturningPlayer.Click("MessageBoxPanel(Clone)/Yes");
		Engine.Run(1f);
		Assert.Contains("Billing is not available", Printed(duel));
		Assert.False(DBManager.isPurchased(Constants.unlockAllStagesProductId));
	}

	[Fact]
	public void TheTimedGiftCountsDownThenPaysAndOffersThePushOnce()
	{
		// The last gift was 119 minutes ago, so the gift is not ready. Its label ends in " 0:" and
		// two digits below 60, and clicking it tells the player to wait.
		Duel duel = new Duel(1, 0, stars => Save.LastTimedGiftTime = System.DateTime.Now.AddMinutes(-119));
		Duel.DrawGem();
		Duel.RunToResult();
		UITimedGiftButton gift = Duel.Manager.timedGiftButton;
		Assert.False(gift.IsGiftReady);
		Assert.Matches(" 0:[0-5][0-9]$", gift.giftLabel.text);
		gift.SendMessage("OnClick");
		Engine.Step();
		Assert.Contains("Message box: " + Localization.Get("wait for gift") + " [Yes]", Printed(duel));

		// Moving the last gift to 121 minutes ago makes it ready. The click pays coins within the
		// level's min and max, resets the gift time to now and offers push notices once, so the
		// offer count is 1.
		Save.LastTimedGiftTime = System.DateTime.Now.AddMinutes(-121);
		ReturningPlayer.Click("RetryButton");
		Duel.Begin();
		Duel.DrawGem();
		Duel.RunToResult();
		int coins = DBManager.GetFunds("coins");
		ReturningPlayer.Click("TimedGiftButton");
		Engine.Run(3f);
		LevelData level = SingletonPersistent<LevelData>.Instance;
		Assert.InRange(DBManager.GetFunds("coins") - coins, level.timedGiftCoinRewardMin, level.timedGiftCoinRewardMax);
		Assert.True((System.DateTime.Now - Save.LastTimedGiftTime).TotalMinutes < 1);
		Assert.Contains("Message box: " + Localization.Get("push notice") + " [Yes]", Printed(duel));
		Assert.Equal(1, Settings.pushNotificationOfferCount);
	}

	[Fact]
	public void TheBossButtonPlaysAnUnlockedBossAndTellsHowToUnlockALockedOne()
	{
		// After the first level is won, the boss button starts level index 3, which is a boss
		// level.
		Duel.FirstLevelWon();
		ReturningPlayer.Click("BossButton");
		Duel.Begin();
		Assert.Equal(3, SingletonPersistent<StageData>.Instance.CurrentLevelIndex);
		Assert.True(SingletonPersistent<LevelData>.Instance.isBoss);

		Duel duel = new Duel(1, 0);
		StageData data = SingletonPersistent<StageData>.Instance;
		// Loading stage file 2 at level index 2 and winning it does not unlock the boss: the
		// button only explains how to unlock it, and the level index stays at 2.
		data.LoadStageFile(Scenes.StageFile(2));
		data.CurrentLevelIndex = 2;
		SceneManager.LoadScene("Draw");
		Duel.Begin();
		Duel.WinTheLevel();
		ReturningPlayer.Click("BossButton");
		Assert.Contains("Message box: " + Localization.Get("how to unlock boss") + " [Yes]", Printed(duel));
		Assert.Equal(2, data.CurrentLevelIndex);
	}
}
