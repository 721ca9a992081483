// Stand-in for Google Play Games: the social platform the game activates. Signing in (through
// CloudOnce) completes at once as a local player; achievements and their steps are kept in
// PlayerPrefs on this machine; the achievements screen is printed.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
	public class Achievement
	{
		public string Id { get; set; }
		public int CurrentSteps { get; set; }
		public int TotalSteps { get; set; }
	}
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	public interface ISavedGameMetadata
	{
	}
}

namespace GooglePlayGames
{
	using GooglePlayGames.BasicApi;

	public class PlayGamesPlatform : ISocialPlatform
	{
		class LocalUser : ILocalUser
		{
			public bool signedIn;
			public string userName { get { return signedIn ? "Player" : ""; } }
			public string id { get { return signedIn ? "local-player" : ""; } }
			public bool authenticated { get { return signedIn; } }
			public bool underage { get { return false; } }
		}

		static PlayGamesPlatform instance;
		readonly LocalUser user = new LocalUser();

		/// <summary>Steps an achievement needs; each of this game's achievements counts to 100.</summary>
		public int achievementTotalSteps = 100;

		public static PlayGamesPlatform Instance { get { return instance ?? (instance = new PlayGamesPlatform()); } }

		/// <summary>Makes Play Games the platform of UnityEngine.Social.</summary>
		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser { get { return user; } }

		internal void SetSignedIn(bool signedIn) { user.signedIn = signedIn; }

		public Achievement GetAchievement(string achId)
		{
			return new Achievement { Id = achId, CurrentSteps = PlayerPrefs.GetInt("PlayGames." + achId), TotalSteps = achievementTotalSteps };
		}

		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
		{
			int current = Math.Min(achievementTotalSteps, PlayerPrefs.GetInt("PlayGames." + achievementID) + steps);
			PlayerPrefs.SetInt("PlayGames." + achievementID, current);
			Debug.output("Achievement " + achievementID + ": " + current + "/" + achievementTotalSteps);
			if (callback != null) callback(user.signedIn);
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			callback(new IAchievement[0]);
		}

		public void ShowAchievementsUI()
		{
			Debug.output("Achievements screen shown");
		}
	}
}
