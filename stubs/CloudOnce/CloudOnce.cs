// Stand-in for CloudOnce, the cloud-save front end over Google Play Games. Cloud values are kept in
// PlayerPrefs on this machine (prefixed "CloudOnce."); initialisation, sign-in and cloud load
// complete at once through the same events, and each is printed.
using System;
using System.Collections.Generic;
using GooglePlayGames;
using UnityEngine;

namespace CloudOnce
{
	public enum PersistenceType { Latest, Highest, Lowest }

	public interface ICloudStorageProvider
	{
		void Save();
	}

	public static class Cloud
	{
		class Storage_ : ICloudStorageProvider
		{
			public void Save() { PlayerPrefs.Save(); }
		}

		static readonly ICloudStorageProvider storage = new Storage_();

		public static event Action OnInitializeComplete;
		public static event Action<bool> OnCloudLoadComplete;
		public static event Action<string[]> OnNewCloudValues;
		/// <summary>
		/// Neither this event nor OnNewCloudValues is ever raised here, because sign-in always
		/// succeeds and no values arrive from other devices; in CloudOnce both can fire.
		/// </summary>
		public static event Action OnSignInFailed;
		public static event Action<bool> OnSignedInChanged;

		static Cloud()
		{
			Engine.Resetting += () =>
			{
				OnInitializeComplete = null; OnCloudLoadComplete = null; OnNewCloudValues = null;
				OnSignInFailed = null; OnSignedInChanged = null; IsInitialized = false;
			};
		}

		public static bool IsInitialized { get; private set; }
		public static bool IsSignedIn { get { return PlayGamesPlatform.Instance.localUser.authenticated; } }
		public static ICloudStorageProvider Storage { get { return storage; } }

		/// <summary>
		/// cloudSaveEnabled is ignored here; in CloudOnce, false keeps the values on the device
		/// without saving them to the cloud.
		/// </summary>
		public static void Initialize(bool cloudSaveEnabled = true, bool autoSignIn = true, bool autoCloudLoad = true)
		{
			Debug.output("Cloud: initialized");
			IsInitialized = true;
			if (autoSignIn) SignIn(autoCloudLoad, null);
			OnInitializeComplete?.Invoke();
		}

		public static void SignIn(bool autoCloudLoad = true, Action<bool> callback = null)
		{
			PlayGamesPlatform.Instance.SetSignedIn(true);
			Debug.output("Cloud: signed in as " + PlayGamesPlatform.Instance.localUser.userName);
			OnSignedInChanged?.Invoke(true);
			callback?.Invoke(true);
			if (autoCloudLoad)
			{
				Debug.output("Cloud: loaded");
				OnCloudLoadComplete?.Invoke(true);
			}
		}

		public static void SignOut()
		{
			PlayGamesPlatform.Instance.SetSignedIn(false);
			Debug.output("Cloud: signed out");
			OnSignedInChanged?.Invoke(false);
		}
	}

	public static class CloudPrefs
	{
		internal static readonly HashSet<string> keys = new HashSet<string>();
		internal static string Key(string key) { keys.Add(key); return "CloudOnce." + key; }

		public class CloudInt
		{
			readonly string key;
			/// <summary>
			/// persistenceType is ignored in this stub; in CloudOnce it decides which of a local
			/// and a cloud value wins when they differ: the latest, the highest or the lowest.
			/// </summary>
			public CloudInt(string key, PersistenceType persistenceType, int defaultValue = 0)
			{
				this.key = Key(key);
				if (!PlayerPrefs.HasKey(this.key)) PlayerPrefs.SetInt(this.key, defaultValue);
			}
			public int Value { get { return PlayerPrefs.GetInt(key); } set { PlayerPrefs.SetInt(key, value); } }
		}

		public class CloudBool
		{
			readonly string key;
			public CloudBool(string key, PersistenceType persistenceType, bool defaultValue = false)
			{
				this.key = Key(key);
				if (!PlayerPrefs.HasKey(this.key)) PlayerPrefs.SetInt(this.key, defaultValue ? 1 : 0);
			}
			public bool Value { get { return PlayerPrefs.GetInt(key) != 0; } set { PlayerPrefs.SetInt(key, value ? 1 : 0); } }
		}

		public class CloudString
		{
			readonly string key;
			public CloudString(string key, PersistenceType persistenceType, string defaultValue = "")
			{
				this.key = Key(key);
				if (!PlayerPrefs.HasKey(this.key)) PlayerPrefs.SetString(this.key, defaultValue);
			}
			public string Value { get { return PlayerPrefs.GetString(key); } set { PlayerPrefs.SetString(key, value ?? ""); } }
		}
	}

	/// <summary>The cloud variables of this game, as CloudOnce generates them from its settings.</summary>
	public static class CloudVariables
	{
		static int Int(string key, int defaultValue) { return PlayerPrefs.GetInt(CloudPrefs.Key(key), defaultValue); }
		static void SetInt(string key, int value) { PlayerPrefs.SetInt(CloudPrefs.Key(key), value); }
		static string Str(string key) { return PlayerPrefs.GetString(CloudPrefs.Key(key), ""); }
		static void SetStr(string key, string value) { PlayerPrefs.SetString(CloudPrefs.Key(key), value ?? ""); }

		public static string lastLifeAddTime { get { return Str("lastLifeAddTime"); } set { SetStr("lastLifeAddTime", value); } }
		public static string lastTimedGiftTime { get { return Str("lastTimedGiftTime"); } set { SetStr("lastTimedGiftTime", value); } }
		public static int coins { get { return Int("coins", 0); } set { SetInt("coins", value); } }
		public static int gems { get { return Int("gems", 0); } set { SetInt("gems", value); } }
		/// <summary>A new player starts with full lives.</summary>
		public static int lifeCount { get { return Int("lifeCount", 4); } set { SetInt("lifeCount", value); } }
		public static int visionPotionCount { get { return Int("visionPotionCount", 0); } set { SetInt("visionPotionCount", value); } }
		public static int heartPotionCount { get { return Int("heartPotionCount", 0); } set { SetInt("heartPotionCount", value); } }
		public static int reviveStrongPotionCount { get { return Int("reviveStrongPotionCount", 0); } set { SetInt("reviveStrongPotionCount", value); } }
		public static int noTimerPotionCount { get { return Int("noTimerPotionCount", 0); } set { SetInt("noTimerPotionCount", value); } }
		public static int totalSegmentsDrawn { get { return Int("totalSegmentsDrawn", 0); } set { SetInt("totalSegmentsDrawn", value); } }
		public static int totalShapesDrawn { get { return Int("totalShapesDrawn", 0); } set { SetInt("totalShapesDrawn", value); } }
		public static int totalShapesDrawnPerfectly { get { return Int("totalShapesDrawnPerfectly", 0); } set { SetInt("totalShapesDrawnPerfectly", value); } }
		public static int totalTimesPlayed { get { return Int("totalTimesPlayed", 0); } set { SetInt("totalTimesPlayed", value); } }
	}
}

namespace CloudOnce.Internal
{
	public static class DataManager
	{
		/// <summary>Forgets every cloud value this run has touched.</summary>
		public static void DeleteAllCloudVariables()
		{
			foreach (string key in CloudPrefs.keys) PlayerPrefs.DeleteKey("CloudOnce." + key);
		}
	}
}
