/*
 * Keeps one persistent instance holding the player's saved settings, loaded lazily from player
 * prefs under a fixed key the first time SavedData is read; a duplicate instance destroys itself
 * in Awake. The toggle methods flip a flag and, for music and sound effects, push the new state to
 * the audio systems, but they never call Save themselves.
 */
using UnityEngine;

public class PlayerData : SingletonPersistent<PlayerData> {
	const string playerPref = "PlayerData";
	
	SavedPlayerData savedData;
	public SavedPlayerData SavedData {
		get {
			if (savedData == null) {
				Load();
			}
			return savedData;
		}
	}
	
	public SavedPlayerData overrideSavedData;
	
	public bool doSave = false;
	
	public void Awake() {
		if (this != SingletonPersistent<PlayerData>.Instance) {
			GameManager.Destroy(gameObject);
			return;
		}

		savedData = SavedData;	
	}
	
	public void Load() {
		Debug.Log("Loading General Player Data");
		if (savedData == null) {
			savedData = new SavedPlayerData();
		}
		savedData.LoadPlayerPref(playerPref);
	}

	public bool IsValidAge {
		get { return true; }
	}

	public void Reset() { // Cheat/testing method
		savedData.ClearComplete();
	}
	
	public void Save() {
		savedData.SavePlayerPref(playerPref);
	}
	
	public void ToggleMusic() {
		// The left side goes through SavedData first, which loads the data if needed, so savedData
		// is no longer null when the right side reads it.
		SavedData.musicEnabled = !savedData.musicEnabled;
		UpdateAudio();
	}
	
	public void ToggleSFX() {
		SavedData.sfxEnabled = !savedData.sfxEnabled;
		UpdateAudio();
	}

	public void TogglePushNotification() {
		SavedData.doPushNotification = !savedData.doPushNotification;
	}
	
	public void UpdateAudio() {
		SingletonPersistent<MusicManager>.Instance.MusicEnable(SavedData.musicEnabled);
		AudioController.SetCategoryVolume("SFX", SavedData.sfxEnabled ? 1.0f : 0.0f);
	}
}
