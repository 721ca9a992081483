using System.Collections.Generic;
using System.Linq;
using CloudOnce;
using SIS;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>A returning player who picks a level of a stage in the menus and plays it in the Draw scene.</summary>
class Duel
{
	public readonly ReturningPlayer player;

	/// <summary>With begin false, it stops a second into the level, before the potion choice.</summary>
	public Duel(int stage, int level, System.Action<StageStars> stars = null, bool begin = true)
	{
		player = new ReturningPlayer(stars, false);
		ReturningPlayer.Click("Stage" + stage);
		Engine.Run(1f);
		ReturningPlayer.Click(ReturningPlayer.LevelButtons[level].gameObject);
		if (begin) Begin(); else Engine.Run(1f);
	}

	/// <summary>Runs the level's start, through the potion choice when it opens, to the first gem on the circle.</summary>
	public static void Begin()
	{
		Engine.Run(1f);
		if (Shown("SelectPotionDialog")) ReturningPlayer.Click("SelectPotionDialog/Close");
		Engine.Run(4f);
	}

	public static DrawLevelManager Manager { get { return Singleton<DrawLevelManager>.Instance; } }
	public static MagicFightManager Fight { get { return Singleton<MagicFightManager>.Instance; } }
	public static SpellShape Shape { get { return Manager.SpellGem.SpellShape; } }
	public static bool Shown(string name) { return Shell.Find(name) != null; }

	/// <summary>Traces the staged gem's shape, segment after segment.</summary>
	public static void DrawGem() { Drawing.Draw(Shell.ShapePath(Shape)); }

	/// <summary>Draws each gem of the level in turn, then runs to the result.</summary>
	public static void WinTheLevel()
	{
		DrawEveryGem();
		RunToResult();
	}

	/// <summary>Draws each gem of the level in turn, giving each shot its time.</summary>
	public static void DrawEveryGem()
	{
		for (int gem = 0; gem < SingletonPersistent<LevelData>.Instance.shapes.Count; gem++)
		{
			DrawGem();
			Engine.Run(6f);
		}
	}

	/// <summary>Plays the level, retrying it until the result panel shows the button, which it does at random.</summary>
	public static void PlayUntilShown(string button)
	{
		Begin();
		for (int i = 0; i < 40; i++)
		{
			WinTheLevel();
			if (Shown(button)) return;
			ReturningPlayer.Click("RetryButton");
			Begin();
		}
	}

	/// <summary>A stroke from a node that is no vertex of the gem's shape.</summary>
	public static void DrawWrong()
	{
		int a = Enumerable.Range(0, 8).First(n => !Enumerable.Range(0, Shape.SegmentCount).Any(i => Shape.GetSegment(i).begin == n || Shape.GetSegment(i).end == n));
		Drawing.Draw(a, (a + 4) % 8);
	}

	/// <summary>Runs until the level's result panel is up, or gives up after a minute.</summary>
	public static void RunToResult()
	{
		for (int i = 0; i < 600 && !Shown("LevelCompletePanel"); i++) Engine.Run(0.1f);
		Engine.Run(6f);
	}

	public static void LoseThroughTheReviveMenu()
	{
		for (int i = 0; i < 900 && !Shown("ReviveMenu"); i++) Engine.Run(0.1f);
		ReturningPlayer.Click("ReviveMenu/No");
		RunToResult();
	}

	/// <summary>The first level of the first stage, won.</summary>
	public static Duel FirstLevelWon()
	{
		Duel duel = new Duel(1, 0);
		DrawGem();
		RunToResult();
		return duel;
	}

	public static int Stars(int stage, int level) { return SingletonPersistent<SaveManager>.Instance.GetLevelStars(stage, level).starBits; }
}

public class DuelTests
{
	[Fact]
	public void AnUntimedLevelIsWonByDrawingItsGemAndPaysStarsAndCoins()
	{
		new Duel(1, 0);
		Assert.Equal("Draw", ReturningPlayer.Scene);
		Assert.Equal(3f, Duel.Fight.HeroLifePoints);
		// Three hearts against the enemy's three: the beam stands in the middle.
		Assert.Equal(0.5f, Duel.Fight.MagicBalance);
		int played = CloudVariables.totalTimesPlayed;

		Duel.DrawGem();
		Engine.Run(1.5f);
		Assert.True(Duel.Fight.HeroLifePoints > 3f);
		Duel.RunToResult();

		Assert.True(Duel.Shown("LevelCompletePanel/Winner"));
		Assert.False(Duel.Fight.IsFighting);
		Assert.Equal(1f, Duel.Fight.EnergyBeam.param);
		Assert.DoesNotContain(Duel.Fight.EnergyBeam.transform.Find("EnergyRightCore").GetComponent<MeshFilter>().sharedMesh.uv, uv => float.IsNaN(uv.x));
		Assert.Equal(7, Duel.Stars(1, 0));
		Assert.Equal(3, DBManager.GetFunds("coins"));
		Assert.Equal(1, CloudVariables.totalShapesDrawn);
		Assert.Equal(1, CloudVariables.totalShapesDrawnPerfectly);
		Assert.Equal(played + 1, CloudVariables.totalTimesPlayed);
		Assert.Equal(4, SingletonPersistent<SaveManager>.Instance.GetLifeCount());
	}

	[Fact]
	public void OnAnUntimedLevelMistakesCostHeartsAndLosingThemAllCostsALife()
	{
		new Duel(1, 0);
		Duel.DrawWrong();
		Engine.Run(1f);
		Assert.Equal(2f, Duel.Fight.HeroLifePoints);
		Assert.Equal(2f / 6f, Duel.Fight.EnergyBeam.param, 3);

		// Each time the gem's progress ring runs out is another hit.
		for (int i = 0; i < 400 && Duel.Fight.HeroLifePoints == 2f; i++) Engine.Run(0.1f);
		Assert.Equal(1f, Duel.Fight.HeroLifePoints);
		Duel.LoseThroughTheReviveMenu();
		Assert.Equal(0f, Duel.Fight.HeroLifePoints);
		Assert.False(Duel.Shown("LevelCompletePanel/Winner"));
		Assert.Equal(0, Duel.Stars(1, 0));
		Assert.Equal(3, SingletonPersistent<SaveManager>.Instance.GetLifeCount());
	}

	[Fact]
	public void OnAnUntimedLevelTheFirstRedStrokeLengthensTheGemsTimerByTheFireUpgrade()
	{
		new Duel(1, 0);
		// Every panel red, so the gem's first node is red whichever way the gem is turned.
		Duel.Manager.SpellCircle.SetPanelColors("rrrr");
		int red = Duel.Shape.GetSegment(0).begin;
		// The gem's 10 s timer, begun as the gem was staged, grows by half (the fire's base level)
		// to 15 s when the stroke starts on a red node; running out costs a heart.
		Finger.Down(Drawing.Node(red));
		Finger.MoveTo(Drawing.Node(red) + new Vector2(20, 20));
		Engine.Run(10f);
		Assert.Equal(3f, Duel.Fight.HeroLifePoints);
		Engine.Run(7f);
		Assert.Equal(2f, Duel.Fight.HeroLifePoints);
		Finger.Up();
	}

	[Fact]
	public void ATimedLevelRunsOutItsSplitTimeWhateverTheMistakes()
	{
		new Duel(1, 1, stars => stars.Set(1, 0, 1));
		float start = Duel.Fight.EnergyBeam.param;
		Duel.DrawWrong();
		Engine.Run(1f);
		Assert.Equal(0f, Duel.Fight.HeroLifePoints);
		Assert.True(Duel.Fight.EnergyBeam.param < start);

		// 60 s over two gems, the shot adding back a quarter of the first gem's time: 48 s for the
		// first, of which about 2 s ran before the duel was handed over.
		Engine.Run(44f);
		Assert.False(Duel.Shown("ReviveMenu"));
		Engine.Run(2f);
		Assert.True(Duel.Shown("ReviveMenu"));
		Duel.LoseThroughTheReviveMenu();
		Assert.Equal(0, Duel.Stars(1, 1));
		Assert.Equal(3, SingletonPersistent<SaveManager>.Instance.GetLifeCount());
	}

	[Fact]
	public void TimedGoalsScoreTheFinishTheTimeAndTheMistakes()
	{
		new Duel(1, 1, stars => stars.Set(1, 0, 1));
		Duel.DrawWrong();
		Engine.Run(1f);
		Duel.DrawGem();
		Engine.Run(6f);
		Duel.DrawGem();
		Duel.RunToResult();
		// Finish and FastTime met; NoMistakes missed: two stars, two coins.
		Assert.Equal(3, Duel.Stars(1, 1));
		Assert.Equal(2, DBManager.GetFunds("coins"));
	}

	[Fact]
	public void StarsPayOnceAndTheBossLevelsFirstFullWinGivesAGem()
	{
		new Duel(1, 3, stars => { for (int i = 0; i < 3; i++) stars.Set(1, i, 7); });
		Assert.True(SingletonPersistent<LevelData>.Instance.isBoss);
		Duel.WinTheLevel();
		Assert.Equal(7, Duel.Stars(1, 3));
		Assert.Equal(1, DBManager.GetFunds("gems"));
		Assert.Equal(3, DBManager.GetFunds("coins"));

		ReturningPlayer.Click("RetryButton");
		Duel.Begin();
		Duel.WinTheLevel();
		Assert.Equal(1, DBManager.GetFunds("gems"));
		Assert.Equal(3, DBManager.GetFunds("coins"));
	}

	[Fact]
	public void EachStagesEnemyFightsInItsOwnKindAndColour()
	{
		new ReturningPlayer(null, false);
		for (int stage = 1; stage <= Scenes.StageCount; stage++)
		{
			StageData data = SingletonPersistent<StageData>.Instance;
			data.LoadStageFile(Scenes.StageFile(stage));
			data.CurrentLevelIndex = 0;
			SceneManager.LoadScene("Draw");
			Duel.Begin();
			CharBase enemy = Duel.Fight.EnergyBeam.rightChar;
			Assert.Equal(data.clanInternalName, enemy.GetType().Name);
			Assert.Equal(SingletonPersistent<Constants>.Instance.GetColor(SingletonPersistent<LevelData>.Instance.enemyColor), enemy.newMat.GetColor("_AltColor"));
			Assert.True(enemy.MagicOn);
			// The wraith's standard variations wear their back spikes.
			if (enemy is WraithChar) Assert.False(enemy.GetComponentInChildren<SmoothMoves.BoneAnimation>().IsBoneHidden("RBackSpike"));
			Assert.IsType<AdaChar>(Duel.Fight.EnergyBeam.leftChar);
		}
	}

	[Fact]
	public void TheWandsSavedUpgradeLevelsSetTheAssists()
	{
		new Duel(1, 1, stars =>
		{
			stars.Set(1, 0, 1);
			foreach (MagicColor color in new[] { MagicColor.Red, MagicColor.Yellow, MagicColor.Blue, MagicColor.Green })
				SingletonPersistent<SaveManager>.Instance.SetWandUpgradeLevel("BasicCherry", color, 1);
		});
		UpgradeData upgrades = SingletonPersistent<UpgradeData>.Instance;
		SpellCircle circle = Duel.Manager.SpellCircle;
		Assert.Equal(upgrades.GetWandMagicLevel(MagicColor.Red).time, Duel.Manager.fireUpgradeTimer);
		Assert.Equal(upgrades.GetWandMagicLevel(MagicColor.Yellow).time, circle.shockHintDelay);
		Assert.Equal(upgrades.GetWandMagicLevel(MagicColor.Blue).time, circle.frozenSegmentDuration);
		Assert.Equal(upgrades.GetWandMagicLevel(MagicColor.Green).time, circle.bonusLifeDuration);
		Assert.NotEqual(upgrades.GetWandByName("BasicCherry").fire.levels[0].time, upgrades.GetWandMagicLevel(MagicColor.Red).time);
	}

	[Fact]
	public void NextRetryAndTheMenuLeaveTheLevel()
	{
		Duel.FirstLevelWon();
		ReturningPlayer.Click("NextButton");
		Duel.Begin();
		Assert.Equal(1, SingletonPersistent<StageData>.Instance.CurrentLevelIndex);
		Assert.True(SingletonPersistent<LevelData>.Instance.doTimedLevel);

		// Leaving after a mistake asks first; a lost level costs a life, and Retry plays it again.
		Duel.DrawWrong();
		Engine.Run(1f);
		ReturningPlayer.Click("PauseButton");
		Assert.Equal(0f, Time.timeScale);
		ReturningPlayer.Click("PauseMenu/LevelMenuButton");
		Assert.NotNull(Shell.Find("MessageBoxPanel(Clone)"));
		ReturningPlayer.Click("MessageBoxPanel(Clone)/No");
		Assert.Equal(4, SingletonPersistent<SaveManager>.Instance.GetLifeCount());
		ReturningPlayer.Click("PauseMenu/PlayButton");
		Assert.Equal(1f, Time.timeScale);
		Duel.LoseThroughTheReviveMenu();
		ReturningPlayer.Click("RetryButton");
		Engine.Run(4f);
		Assert.Equal(3, SingletonPersistent<SaveManager>.Instance.GetLifeCount());
		Assert.Equal("Draw", ReturningPlayer.Scene);
		Assert.Equal(1, SingletonPersistent<StageData>.Instance.CurrentLevelIndex);

		// Without lives, the get-more-lives dialog opens instead.
		Duel.LoseThroughTheReviveMenu();
		for (int i = 0; i < 2; i++) SingletonPersistent<SaveManager>.Instance.SubtractLife();
		Assert.Equal(0, SingletonPersistent<SaveManager>.Instance.GetLifeCount());
		ReturningPlayer.Click("RetryButton");
		Assert.NotNull(Shell.Find("GetMoreLivesDialog"));

		ReturningPlayer.Click("MenuButton");
		Engine.Run(2f);
		Assert.Equal("LevelMenu", ReturningPlayer.Scene);
	}

	[Fact]
	public void NextGoesThroughTheUpgradeMenuWhenTheLevelAsks()
	{
		new ReturningPlayer(null, false);
		StageData data = SingletonPersistent<StageData>.Instance;
		data.LoadStageFile(Scenes.StageFile(2));
		data.CurrentLevelIndex = 0;
		SceneManager.LoadScene("Draw");
		Duel.Begin();
		Duel.WinTheLevel();
		ReturningPlayer.Click("NextButton");
		Engine.Run(1f);
		Assert.Equal("UpgradeMenu", ReturningPlayer.Scene);
		Assert.Equal(1, data.CurrentLevelIndex);
	}

	[Fact]
	public void ADrawingTimesLevelReportsEachGemAndShowsTheAnswer()
	{
		int port;
		System.Net.Sockets.TcpListener free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		free.Start();
		port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		string host = "http://127.0.0.1:" + port;
		System.Environment.SetEnvironmentVariable("REPORT_HOST", host);
		try
		{
			using (ReportServer.ReportServer server = new ReportServer.ReportServer(host))
			{
				new Duel(1, 2, stars => { stars.Set(1, 0, 1); stars.Set(1, 1, 1); });
				Duel.DrawWrong();
				Engine.Run(1f);
				Duel.DrawGem();
				for (int i = 0; i < 100 && !Duel.Shown("RecordingSaved(Clone)"); i++) { System.Threading.Thread.Sleep(20); Engine.Step(); }
				Assert.True(Duel.Shown("RecordingSaved(Clone)"));
				Dictionary<string, string> report = server.Reports.Single();
				Assert.Equal("2", report["drawing[attempts]"]);
				Assert.Equal("Diamond", report["shape[name]"]);
				Assert.True(float.Parse(report["drawing[time]"], System.Globalization.CultureInfo.InvariantCulture) > 1f);
			}
			// With no server answering, the errored sign shows.
			Engine.Run(6f);
			Duel.DrawGem();
			for (int i = 0; i < 200 && !Duel.Shown("RecordingErrored(Clone)"); i++) { System.Threading.Thread.Sleep(20); Engine.Step(); }
			Assert.True(Duel.Shown("RecordingErrored(Clone)"));
		}
		finally
		{
			System.Environment.SetEnvironmentVariable("REPORT_HOST", null);
		}
	}
}
