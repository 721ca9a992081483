/*
 * Boots the game in fresh or reused save folders under chosen system cultures. The tests check the
 * first scene, the frame rate, that each service object exists once, which language is picked, and
 * that sound settings survive a reboot.
 */
using System.Globalization;
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
	[Fact]
	public void BootLoadsIntroWithTheServicesStartedOnce()
	{
		// The culture is set before booting, so the Spanish system language is picked.
		CultureInfo.CurrentUICulture = new CultureInfo("es-ES");
		TestGame.Boot(TestGame.NewSaveFolder());
		Engine.Run(1f);

		Assert.Equal("Intro", SceneManager.GetActiveScene().name);
		Assert.Equal(60, Application.targetFrameRate);
		Assert.Equal(1, TestGame.Count<AudioController>());
		Assert.Equal(1, TestGame.Count<EasyTouch>());
		Assert.Equal(1, TestGame.Count<HOTween>());
		Assert.Equal(1, TestGame.Count<GameManager>());
		Assert.Equal(1f, AudioController.GetCategoryVolume("SFX"));
		Assert.True(AudioController.Instance.musicEnabled);
		Assert.Equal("Spanish", Localization.language);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Theory]
	[InlineData("zh-TW", "ChineseSimplified")]
	[InlineData("fr-FR", "English")]
	public void TheLanguageFollowsTheSystemUntilOneIsChosen(string culture, string language)
	{
		string save = TestGame.NewSaveFolder();
		CultureInfo.CurrentUICulture = new CultureInfo(culture);
		TestGame.Boot(save);
		Engine.Run(0.5f);
		Assert.Equal(language, Localization.language);

		CultureInfo.CurrentUICulture = new CultureInfo("es-ES");
		// The second boot reuses the save folder. It keeps the first language even though the
		// culture is now Spanish.
		TestGame.Boot(save);
		Engine.Run(0.5f);
		Assert.Equal(language, Localization.language);
	}

	[Fact]
	public void SavedSoundSettingsComeBackAtTheNextStart()
	{
		string save = TestGame.NewSaveFolder();
		TestGame.Boot(save);
		Engine.Run(0.5f);
		SavedPlayerData first = SingletonPersistent<PlayerData>.Instance.SavedData;
		Assert.True(first.musicEnabled);
		Assert.True(first.sfxEnabled);
		// A fresh save has no last stage page, shown as -1.
		Assert.Equal(-1, first.lastStagePageIndex);

		SingletonPersistent<PlayerData>.Instance.ToggleMusic();
		SingletonPersistent<PlayerData>.Instance.ToggleSFX();
		// Saving before the reboot puts both toggles on disk.
		SingletonPersistent<PlayerData>.Instance.Save();

		TestGame.Boot(save);
		Engine.Run(0.5f);
		SavedPlayerData again = SingletonPersistent<PlayerData>.Instance.SavedData;
		Assert.False(again.musicEnabled);
		Assert.False(again.sfxEnabled);
		// With SFX off, the reloaded settings mute the SFX category.
		Assert.Equal(0f, AudioController.GetCategoryVolume("SFX"));
		Assert.False(AudioController.Instance.musicEnabled);
	}
}
