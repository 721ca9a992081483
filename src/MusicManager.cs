/*
 * Plays the game's music through AudioController and keeps the last requested song, its speed and
 * its volume so they can be restored. PlayMusic either starts a song at once, or stops the current
 * music and schedules PlayMusicDelayed to start lastSong once the fade-out ends. The fight methods
 * only choose song names and route them through PlayMusic. MusicEnable replays the stored song
 * with its pitch and volume when music comes back on.
 */
using UnityEngine;
using Holoville.HOTween;

public class MusicManager : SingletonPersistent<MusicManager> {

	string lastSong;
	AudioObject musicAudioObject;
	public float musicNormalBPM = 78f;
	/// <summary>
	/// Beats per minute scaled by the current pitch, so beat-timed code follows slowed or sped-up
	/// music; for example 78 at speed 1.2 gives 93.6.
	/// </summary>
	public float MusicBPM{
		get {
			return musicNormalBPM * musicSpeed;
		}
	}
	float musicSpeed = 1f;
	float musicVolume = 1f;

	public float fadeOutDuration = 1f;
	
	bool musicEnabled = true;

	bool isBossMusic;
	
	public void PlayMusic(string song, bool doFade, bool restoreVolumeAndPitch) {
		if (musicEnabled) {
			if( AudioController.IsPlaying( song )) { // This is the case on both video and rally points scenes, restarting song when fight over it
				Debug.Log("Already playing song " +  song + ". Skipping.");
				return;
			}

			// Cancels any pending delayed start, so an earlier request cannot start its song after
			// this one.
			CancelInvoke();
			if (doFade && AudioController.GetCurrentMusic() != null) {
				StopMusic();
				Invoke(PlayMusicDelayed, fadeOutDuration+0.1f);
			}
			else {
				musicAudioObject = AudioController.PlayMusic(song);
			}
			if (restoreVolumeAndPitch) {
				if (musicAudioObject != null) {
					musicAudioObject.GetComponent<AudioSource>().pitch = musicSpeed;
					musicAudioObject.volume = musicVolume;
				}
			}
			else {
				musicSpeed = 1f;
				musicVolume = 1f;
			}
		}
		// This is set after StopMusic has cleared it, so PlayMusicDelayed starts this song; it is
		// kept even while music is disabled so MusicEnable can replay it.
		lastSong = song;
	}
	
	void PlayMusicDelayed() {
		musicAudioObject = AudioController.PlayMusic(lastSong);
	}
	
	public void StopMusic() {
		lastSong = string.Empty;
		AudioController.StopMusic(fadeOutDuration);
		musicAudioObject = null;
	}
	
	public void PlayFightMusic(bool isBoss) {
		AudioController.StopMusic(0f); // Stop music immediately, because there might be a song restarting on the rally point (from incomplete backbutton flow)
		isBossMusic = isBoss;
		string song;
		if (isBossMusic) {
			song = "MusicMaliceRising";
		}
		else {
			song = "MusicForgedInFire";	
		}
		Debug.Log ("from Playfight, calling PlayMusic with song " + song);
		PlayMusic(song,true,false);
	}
	
	public void PlayFightStinger(bool win) {
		string song;
		if (isBossMusic) {
			if (win) {
				// boss victory
				song = "MusicForest";
				AudioController.Play("MusicMaliceStinger");
			}
			else {
				// enemy victory
				song = "MusicWindsOfGobi";
			}
		}
		else {
			if (win) {
				// hero victory
				song = "MusicForest";
				AudioController.Play("MusicMaliceStinger");
			}
			else {
				// enemy victory
				song = "MusicWindsOfGobi";
			}
			
		}
		PlayMusic(song,false,false);
	}
	
	public void SlideSpeedAndVolume(float newSpeed, float newVolume, float transitionDuration) {
		if (musicAudioObject == null) {
			Debug.LogError("SlidePitchAndVolume called before Play()");
			return;
		}

		// Pitch is tweened only when it changes, while the volume is set at once either way.
		if (newSpeed != musicSpeed) {
			musicSpeed = newSpeed;
			if (transitionDuration > 0f) {
				HOTween.To(musicAudioObject.GetComponent<AudioSource>(), transitionDuration, "pitch", newSpeed);
			}
			else {
				musicAudioObject.GetComponent<AudioSource>().pitch = newSpeed;
			}
		}
		musicVolume = newVolume;
		musicAudioObject.volume = newVolume;
	}
	
	public void MusicEnable(bool enable) {
		
		SingletonMonoBehaviour<AudioController>.Instance.musicEnabled = enable;
		if (musicEnabled == false && enable == true) { // coming on
			musicEnabled = enable;
			PlayMusic(lastSong,false,true); // don't fade, restore pitch and volume
		}
		
		musicEnabled = enable;
	}
}
