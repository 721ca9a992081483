// Stand-in for UnityEngine.Social and its platform interfaces. The active platform is the one a
// sign-in service (Google Play's stand-in) activates; with none, the local user is not signed in.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
		bool underage { get; }
	}

	public interface IAchievement
	{
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void LoadAchievements(Action<IAchievement[]> callback);
		void ShowAchievementsUI();
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		class NoUser : ILocalUser
		{
			public string userName { get { return ""; } }
			public string id { get { return ""; } }
			public bool authenticated { get { return false; } }
			public bool underage { get { return false; } }
		}

		static readonly ILocalUser nobody = new NoUser();

		/// <summary>Set by the sign-in service that makes itself the platform.</summary>
		public static ISocialPlatform Active { get; set; }

		public static ILocalUser localUser { get { return Active != null ? Active.localUser : nobody; } }

		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
			if (Active != null) Active.LoadAchievements(callback);
			else callback(new IAchievement[0]);
		}

		public static void ShowAchievementsUI()
		{
			if (Active != null) Active.ShowAchievementsUI();
			else Debug.output("Achievements: not signed in");
		}
	}
}
