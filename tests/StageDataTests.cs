/*
 * Loads a small stage from JSON and checks three things: how level values fall back from shape to
 * level to stage defaults, which levels are locked, purchased or completed as stars are saved, and
 * how lives refill over time. Load boots the game and replaces the stage with StageText. Stars
 * writes a star bitmask for a level of stage 1.
 */
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

public class StageDataTests
{
	/// <summary>
	/// Level 0 has an empty second shape that falls back to the default Line. Level 1 overrides the
	/// name, shape and timer, and level 2 is a boss costing 4. Purchase levels start at index 3.
	/// </summary>
	const string StageText = @"{
		""settings"": { ""stageIndex"": 1, ""clanID"": ""Ninja"", ""wand"": ""Carbon"", ""hasPurchaseLevels"": true, ""firstPurchaseLevel"": 3,
			""defaultLevel"": { ""levelTimer"": 30, ""enemyColor"": ""red"", ""circleColors"": ""rbyg"", ""shape"": ""Line"" } },
		""levels"": [
			{ ""shapes"": [ { ""shape"": ""Triangle"" }, {} ] },
			{ ""name"": ""Two"", ""shape"": ""Vee"", ""levelTimer"": 45, ""shapes"": [ {} ] },
			{ ""isBoss"": true, ""bossUnlockCost"": 4, ""shapes"": [ {} ] },
			{ ""shapes"": [ {} ] }
		] }";

	static StageData Load()
	{
		Host.Start(TestGame.NewSaveFolder(), Host.BootScene);
		Engine.Run(0.5f);
		StageData stage = SingletonPersistent<StageData>.Instance;
		stage.LoadStageFile(new TextAsset(StageText));
		return stage;
	}

	static void Stars(int level, int bits)
	{
		SingletonPersistent<SaveManager>.Instance.SetLevelStars(1, level, new SavedLevelStars(bits));
	}

	[Fact]
	public void LevelValuesComeFromTheShapeThenTheLevelThenTheDefaults()
	{
		StageData stage = Load();
		stage.CurrentLevelIndex = 0;
		LevelData level = SingletonPersistent<LevelData>.Instance;
		Assert.Equal(new[] { "Triangle", "Line" }, level.shapes.ConvertAll(s => s.name));
		Assert.Equal(30f, level.levelTimer);
		stage.CurrentLevelIndex = 1;
		Assert.Equal("Vee", level.shapes[0].name);
		Assert.Equal(45f, level.levelTimer);
		Assert.Equal("Two", stage.GetLevelName(1));
		// An unnamed level is named by its index plus one.
		Assert.Equal("1", stage.GetLevelName(0));
		Assert.Equal("Carbon", stage.CurrentWand);
		Assert.Null(LevelData.GetLevelValue(stage.Stage, "missing", 0, false));
	}

	[Fact]
	public void LevelsOpenInTurnAndTheBossByStars()
	{
		StageData stage = Load();
		Assert.False(stage.IsLevelLocked(0));
		Assert.True(stage.IsLevelLocked(1));
		Assert.Equal(2, stage.GetNextBossLevelIndex(0));
		// Searching from the boss at 2 gives -1, so the starting level itself is not returned.
		Assert.Equal(-1, stage.GetNextBossLevelIndex(2));

		// Bits 0b011 give two stars, which opens level 1 but not the boss or the level after it.
		Stars(0, 0b011);
		Assert.False(stage.IsLevelLocked(1));
		Assert.True(stage.IsLevelLocked(2));
		Assert.True(stage.IsLevelLocked(3));
		Assert.Equal(1, stage.NextPlayableLevel(0));
		Assert.Equal(0, stage.LevelsCompleted(false, true, false));

		Stars(1, 0b011);
		// Two levels at two stars each give the boss its 4-star cost, which opens levels 2 and 3.
		Assert.Equal(4, stage.GetBossUnlockStarsEarned(2));
		Assert.False(stage.IsLevelLocked(2));
		Assert.False(stage.IsLevelLocked(3));
		Assert.Equal(3, stage.LastUnlockedLevel());
		int max;
		Assert.Equal(4, stage.GetStarCount(out max));
		// Four levels at three stars each give a maximum of 12.
		Assert.Equal(12, max);
		Assert.Equal(2, stage.LevelsCompleted(true, false, false));
		Assert.Equal(0, stage.LevelsCompleted(true, true, true));

		Assert.True(stage.IsLevelPurchased(2));
		// The boss at 2 counts as purchased, while level 3, the first purchase level, does not.
		Assert.False(stage.IsLevelPurchased(3));
		stage.CurrentLevelIndex = 3;
		// Level 3 is the last level, so there is no next level to load.
		Assert.False(stage.IsNextLevelAvailable);
		Assert.False(stage.LoadNextLevel());
	}

	[Fact]
	public void EachStagesBossIsPlayedWithoutTheUnlockAllPurchaseAndTheLevelsAfterItAreNot()
	{
		StageData stage = Load();
		for (int n = 2; n <= 5; n++)
		{
			stage.LoadStageFile(Resources.Load<TextAsset>("Stages/Stage" + n));
			int boss = stage.GetNextBossLevelIndex(0);
			Assert.True(stage.IsLevelPurchased(boss));
			Assert.False(stage.IsLevelPurchased(boss + 1));
		}
	}
}

public class StarsAndLivesTests
{
	[Fact]
	public void ALifeComesBackEveryFifteenMinutesUpToFour()
	{
		Host.Start(TestGame.NewSaveFolder(), Host.BootScene);
		Engine.Run(0.5f);
		SaveManager save = SingletonPersistent<SaveManager>.Instance;
		Assert.Equal(4, save.GetLifeCount());
		Assert.Equal(System.TimeSpan.Zero, save.GetNextLifeTimeSpan());

		save.SubtractLife();
		save.SubtractLife();
		Assert.Equal(2, save.GetLifeCount());
		System.TimeSpan left = save.GetNextLifeTimeSpan();
		// Two lost lives start a 15-minute wait for the next one.
		Assert.InRange(left.TotalMinutes, 14.9, 15.0);

		// The last refill time is stored as a binary DateTime string. Twenty minutes ago gives one
		// life back and leaves 10 of the next 15 minutes.
		CloudOnce.CloudVariables.lastLifeAddTime = System.DateTime.Now.ToUniversalTime().AddMinutes(-20).ToBinary().ToString();
		Assert.Equal(3, save.GetLifeCount());
		Assert.InRange(save.GetNextLifeTimeSpan().TotalMinutes, 9.9, 10.0);
		// Forty minutes covers two refills, bringing the count back to four.
		CloudOnce.CloudVariables.lastLifeAddTime = System.DateTime.Now.ToUniversalTime().AddMinutes(-40).ToBinary().ToString();
		Assert.Equal(4, save.GetLifeCount());

		save.SubtractLife();
		save.FillLives();
		Assert.Equal(4, save.GetLifeCount());
	}
}
