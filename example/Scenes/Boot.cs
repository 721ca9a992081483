using UnityEngine;

public static partial class Scenes
{
	/// <summary>GameInitialize, the persistent objects and a camera.</summary>
	static void Boot()
	{
		MainCamera();
		new GameObject("GameInitialize").AddComponent<GameInitialize>();
		PersistentObjects();
	}

	/// <summary>
	/// The persistent objects with their inspector values, as the boot scene holds them; the test
	/// scenes, started on their own, hold them too.
	/// </summary>
	static void PersistentObjects()
	{
		Constants constants = new GameObject("Constants").AddComponent<Constants>();
		constants.magicColors = new[]
		{
			new Color(1f, 0.15f, 0f, 1f), new Color(0f, 0.5f, 1f, 1f), new Color(1f, 0.75f, 0f, 1f),
			new Color(0f, 1f, 0.15f, 1f), new Color(0.5f, 0.5f, 0.5f, 1f)
		};
		constants.hotMagicColors = new[]
		{
			new Color(1f, 0.35f, 0.1f, 1f), new Color(0.3f, 0.7f, 1f, 1f), new Color(1f, 0.9f, 0.3f, 1f),
			new Color(0.3f, 1f, 0.4f, 1f), new Color(0.75f, 0.75f, 0.75f, 1f)
		};
		constants.namedColors = new[]
		{
			Named("green", 0.1f, 0.8f, 0.2f), Named("magenta", 0.9f, 0.1f, 0.8f), Named("red", 0.9f, 0.1f, 0.1f),
			Named("blue", 0.1f, 0.3f, 0.9f), Named("brightYellow", 1f, 0.95f, 0.2f), Named("orange", 1f, 0.55f, 0.1f)
		};
		constants.rampColors = new Constants.NamedColor[0];

		AudioController audio = new GameObject("AudioController").AddComponent<AudioController>();
		audio.loopingSounds = new[] { "Swoosh", "ChimesFlangeLoop", "IncantatemLoop" };
		audio.Persistent = true;
		new GameObject("PlayerData").AddComponent<PlayerData>();
		new GameObject("MusicManager").AddComponent<MusicManager>();
	}

	static Constants.NamedColor Named(string name, float r, float g, float b)
	{
		return new Constants.NamedColor { name = name, color = new Color(r, g, b, 1f) };
	}
}
