// Stand-in for ClockStone Audio Toolkit's AudioController, AudioObject and SingletonMonoBehaviour.
// Silent: each sound and music started is an AudioObject that is known while it plays, so that
// IsPlaying, GetCurrentMusic and the category volumes answer as the toolkit would.
using System.Collections.Generic;
using UnityEngine;

public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null) instance = (T)Object.FindObjectOfType(typeof(T));
			return instance;
		}
	}
}

public class AudioController : SingletonMonoBehaviour<AudioController>
{
	/// <summary>How long a sound effect plays; sounds have no clips here.</summary>
	public float soundLength = 1f;
	/// <summary>The audio items set to loop: they play until stopped.</summary>
	public string[] loopingSounds = new string[0];
	/// <summary>Kept across scene loads.</summary>
	public bool Persistent;

	readonly Dictionary<string, float> categoryVolumes = new Dictionary<string, float>();
	readonly List<AudioObject> playing = new List<AudioObject>();
	AudioObject currentMusic;
	bool isMusicEnabled = true;

	public bool musicEnabled
	{
		get { return isMusicEnabled; }
		set
		{
			isMusicEnabled = value;
			if (!value && currentMusic != null) StopMusic(0f);
		}
	}

	static AudioController Controller
	{
		get
		{
			AudioController c = Instance;
			if (c == null) c = SingletonUtilStandIn.Create<AudioController>();
			return c;
		}
	}

	AudioObject Start(string audioID, Transform parentObj, float volume, float delay, bool music)
	{
		GameObject go = new GameObject("AudioObject " + audioID);
		go.transform.parent = parentObj != null ? parentObj : transform;
		go.AddComponent<AudioSource>().volume = volume;
		AudioObject audio = go.AddComponent<AudioObject>();
		audio.audioID = audioID;
		audio.category = music ? "Music" : "SFX";
		audio.volume = volume;
		bool loops = music || System.Array.IndexOf(loopingSounds, audioID) >= 0;
		audio.endTime = loops ? float.MaxValue : Time.time + delay + soundLength;
		playing.Add(audio);
		return audio;
	}

	void Awake()
	{
		if (Persistent) DontDestroyOnLoad(gameObject);
	}

	void Update()
	{
		foreach (AudioObject a in playing.ToArray())
			if (a == null || Time.time >= a.endTime) { playing.Remove(a); if (a != null) Destroy(a.gameObject); }
	}

	internal void Stopped(AudioObject a)
	{
		playing.Remove(a);
		if (currentMusic == a) currentMusic = null;
		Destroy(a.gameObject);
	}

	public static AudioObject Play(string audioID) { return Play(audioID, 1f); }

	public static AudioObject Play(string audioID, float volume, float delay = 0f, float startTime = 0f)
	{
		// The startTime argument is ignored here, and delay only pushes back when the sound counts
		// as finished; in the toolkit, Play waits delay seconds before the sound starts and begins
		// its clip at startTime.
		return Controller.Start(audioID, null, volume, delay, false);
	}

	public static AudioObject Play(string audioID, Transform parentObj, float volume, float delay = 0f, float startTime = 0f)
	{
		return Controller.Start(audioID, parentObj, volume, delay, false);
	}

	/// <summary>Replaces the current music; nothing plays while music is disabled.</summary>
	public static AudioObject PlayMusic(string audioID)
	{
		AudioController c = Controller;
		if (!c.isMusicEnabled) return null;
		if (c.currentMusic != null) c.currentMusic.Stop();
		c.currentMusic = c.Start(audioID, null, 1f, 0f, true);
		return c.currentMusic;
	}

	public static bool StopMusic(float fadeOut)
	{
		AudioController c = Controller;
		if (c.currentMusic == null) return false;
		// The fadeOut argument is ignored, so the music stops at once; the toolkit fades it out
		// over fadeOut seconds.
		c.currentMusic.Stop();
		return true;
	}

	public static bool PauseMusic(float fadeOut)
	{
		AudioObject music = Controller.currentMusic;
		if (music == null) return false;
		music.IsPaused = true;
		return true;
	}

	public static bool UnpauseMusic(float fadeIn)
	{
		AudioObject music = Controller.currentMusic;
		if (music == null) return false;
		music.IsPaused = false;
		return true;
	}

	public static AudioObject GetCurrentMusic() { return Controller.currentMusic; }

	public static bool IsPlaying(string audioID)
	{
		foreach (AudioObject a in Controller.playing)
			if (a != null && a.audioID == audioID) return true;
		return false;
	}

	/// <summary>
	/// Only stores the value; the toolkit also applies it to the sounds already playing in that
	/// category.
	/// </summary>
	public static void SetCategoryVolume(string name, float volume) { Controller.categoryVolumes[name] = volume; }

	public static float GetCategoryVolume(string name)
	{
		float v;
		return Controller.categoryVolumes.TryGetValue(name, out v) ? v : 1f;
	}
}

public class AudioObject : MonoBehaviour
{
	public string audioID;
	public string category;
	public float volume = 1f;
	internal float endTime;

	public bool IsPaused { get; internal set; }

	public void Stop()
	{
		AudioController c = AudioController.Instance;
		if (c != null) c.Stopped(this);
	}
}

static class SingletonUtilStandIn
{
	/// <summary>The object a library creates for itself when the scene holds none.</summary>
	internal static T Create<T>() where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name);
		Object.DontDestroyOnLoad(go);
		return go.AddComponent<T>();
	}
}
