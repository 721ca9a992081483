/*
 * Serializable per-player settings and prompt state; Clear resets them to a new player's defaults,
 * with sound and music on and push notifications allowed.
 */
using System;


// SavedPlayerData
// Data that is specific to each player

[System.Serializable]
public class SavedPlayerData : SavedData {

	public bool sfxEnabled;
	public bool musicEnabled;
	public int lastStagePageIndex;

	public string lastWandName;
	
	public int levelsPlayedSinceLastAd;
	
	public bool ageAsked;
	public bool isValidAge;
	
	public bool doPushNotification;
	public int pushNotificationOfferCount;
	
	public bool TOSAccepted;
	public string TOSAcceptedVersion;
	
	public SavedPlayerData() {
	}
	
	public override void Clear() {
		sfxEnabled = true;
		musicEnabled = true;
		// -1 marks that no stage page has been recorded yet.
		lastStagePageIndex = -1;
		levelsPlayedSinceLastAd = 0;
		ageAsked = false;
		isValidAge = false;
		doPushNotification = true;
		pushNotificationOfferCount = 0;
		TOSAccepted = false;
		TOSAcceptedVersion = string.Empty;
	}
}
