// Stand-in for UnityEngine's platform services: Debug (printed), Application, Screen, SystemInfo,
// PlayerPrefs (a file under Application.persistentDataPath), Resources (objects the example
// registered, else files under Resources/ beside the build) and TextAsset.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>Where log lines go; the console unless the host points it elsewhere.</summary>
		public static Action<string> output = Console.WriteLine;

		public static bool isDebugBuild { get; set; }

		public static void Log(object message) { output("Log: " + message); }
		public static void LogWarning(object message) { output("Warning: " + message); }
		public static void LogError(object message) { output("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { output("Exception: " + exception); }
	}

	/// <summary>
	/// The numeric values differ from Unity's enum, which starts at Afrikaans = 0 and has many more
	/// languages; any language other than these gives Unknown here.
	/// </summary>
	public enum SystemLanguage { Chinese, English, Spanish, ChineseSimplified, ChineseTraditional, Unknown }

	public static class Application
	{
		static string dataPath = Path.Combine(Path.GetTempPath(), "unity-standin");

		public static int targetFrameRate { get; set; } = -1;
		public static bool isQuitting { get; private set; }

		/// <summary>Set by the host (the example, a test) before the game starts.</summary>
		public static string persistentDataPath
		{
			get { return dataPath; }
			set { dataPath = value; PlayerPrefs.Unload(); }
		}

		/// <summary>From the machine's UI culture.</summary>
		public static SystemLanguage systemLanguage
		{
			get
			{
				CultureInfo c = CultureInfo.CurrentUICulture;
				switch (c.TwoLetterISOLanguageName)
				{
					case "zh":
						if (c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") || c.Name.EndsWith("MO")) return SystemLanguage.ChineseTraditional;
						return c.Name == "zh" ? SystemLanguage.Chinese : SystemLanguage.ChineseSimplified;
					case "es": return SystemLanguage.Spanish;
					case "en": return SystemLanguage.English;
					default: return SystemLanguage.Unknown;
				}
			}
		}

		public static void OpenURL(string url) { Debug.output("Open URL: " + url); }

		/// <summary>
		/// Only sets isQuitting and prints; the program keeps running, unlike a Unity player, which
		/// quits.
		/// </summary>
		public static void Quit()
		{
			isQuitting = true;
			Debug.output("Application.Quit");
		}

		internal static void ResetQuit() { isQuitting = false; }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 720;
		public static int height { get; private set; } = 1280;

		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in device"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string deviceUniqueIdentifier { get { return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName))).Substring(0, 16).ToLowerInvariant(); } }
	}

	/// <summary>Kept in PlayerPrefs.json under Application.persistentDataPath, written at every change.</summary>
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
		}

		static Store store;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Store Data
		{
			get
			{
				if (store == null)
					store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
				return store;
			}
		}

		internal static void Unload() { store = null; }

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
		}

		public static bool HasKey(string key) { return Data.strings.ContainsKey(key) || Data.ints.ContainsKey(key); }

		public static void DeleteKey(string key)
		{
			Data.strings.Remove(key); Data.ints.Remove(key);
			Save();
		}

		public static string GetString(string key, string defaultValue = "") { string v; return Data.strings.TryGetValue(key, out v) ? v : defaultValue; }
		public static int GetInt(string key, int defaultValue = 0) { int v; return Data.ints.TryGetValue(key, out v) ? v : defaultValue; }

		/// <summary>
		/// A key can hold a string and an int at once here, since the two stores are separate;
		/// Unity keeps one value per key, replacing the old one.
		/// </summary>
		public static void SetString(string key, string value) { Data.strings[key] = value; Save(); }
		public static void SetInt(string key, int value) { Data.ints[key] = value; Save(); }
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; private set; }
		public override string ToString() { return text; }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
		static readonly string[] extensions = { "", ".json", ".txt", ".csv", ".xml", ".bytes" };

		static Resources() { Engine.Resetting += registered.Clear; }

		/// <summary>The host registers what the engine's asset folders would hold (prefabs, blank art).</summary>
		public static void Register(string path, Object asset) { registered[path] = asset; }

		public static Object Load(string path)
		{
			Object asset;
			if (registered.TryGetValue(path, out asset)) return asset;
			string basePath = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			foreach (string ext in extensions)
			{
				if (!File.Exists(basePath + ext)) continue;
				TextAsset text = new TextAsset(File.ReadAllText(basePath + ext));
				text.name = Path.GetFileName(path);
				return text;
			}
			return null;
		}

		public static T Load<T>(string path) where T : Object { return Load(path) as T; }

		/// <summary>
		/// Does nothing here; Unity frees the asset's memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
	}

	public enum KeyCode { None = 0, Escape = 27, A = 97 }

	public enum TransparencySortMode { Default, Perspective, Orthographic }
}
