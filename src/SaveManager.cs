using UnityEngine;

using CloudOnce;

using System;
using System.Collections.Generic;
using SIS;

using System.Text;

using SimpleJSON;

public class SaveManager : SingletonPersistent<SaveManager> {
	// Setting variables
	public bool cloudSaveEnabled = true;
	
	float saveTimer = 0.0f;
	public float saveDelay = 1.0f;
	
	DateTime lastLifeAddTime;

	DateTime LastLifeAddTime {
		get {
			lastLifeAddTime = GetDateTimeFromString(CloudVariables.lastLifeAddTime);
			return lastLifeAddTime;
		}
		set {
			lastLifeAddTime = value;
			CloudVariables.lastLifeAddTime = lastLifeAddTime.ToBinary().ToString();
			Save();
		}
	}
	
	DateTime lastTimedGiftTime;
	public DateTime LastTimedGiftTime {
		get {
			lastTimedGiftTime = GetDateTimeFromString(CloudVariables.lastTimedGiftTime);
			return lastTimedGiftTime;
		}
		set {
			lastTimedGiftTime = value;
			CloudVariables.lastTimedGiftTime = lastTimedGiftTime.ToBinary().ToString();
			Save();
		}
	}
	
	bool isCloudInitialized = false;
	public bool IsCloudInitialized {
		get {
			return isCloudInitialized;
		}
	}
	
	public event System.Action onCloudInitialized;
	
	/***********
	 * Upgrades
	 ***********/
	public string[] wandNames;
	const int wandMagicCount = 4; // Red, Blue, Yellow, Green
	List<CloudPrefs.CloudInt> wandCloudInt;
	
	/***********
	 * Stages
	 ***********/
	[System.Serializable]
	public struct StageEssentials {
		public string stageName;
		public int levelCount;
	}
	public StageEssentials[] stageEssentials;
	CloudPrefs.CloudInt[] levelStars;
	int maxLevelCount;
	
	/***********
	 * DBManager
	 ***********/
	Dictionary<string, CloudPrefs.CloudBool> dBManagerContent;
	CloudPrefs.CloudString dBManagerSelected;
	public const string IAPIdPrefix = "IAP";
	
	bool isStarted = false;
	
	void Awake() {
		if (this != SingletonPersistent<SaveManager>.Instance) {
			GameManager.Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(this.gameObject);
		
		if (isStarted) {
			return;
		}
		isStarted = true;
		
		InitSIS();
		InitWandsCloud(); // Must be before Cloud.Initialize
		InitStagesCloud(); // Must be before cloud Initialize
		
		Cloud.OnCloudLoadComplete += CloudLoadComplete;
		Cloud.OnNewCloudValues += OnNewCloudValues;
		Cloud.OnInitializeComplete += CloudInitializeComplete;
		Cloud.OnSignInFailed += CloudSignInFailed;
		Cloud.OnSignedInChanged += CloudOnSignedInChanged; 
		
		Cloud.Initialize(cloudSaveEnabled, true, true);
		
		// Call this after 10 seconds just in case Cloud callbacks don't happen and game is frozen on start
		Invoke(FallbackContinue, 10.0f);
	}
	
	void FallbackContinue() {
		if (!isCloudInitialized) {
			CloudLoadComplete(false);
		}
	}
	
	void CloudInitializeComplete() {
	}
	
	void OnNewCloudValues(string[] cloudValues) {
		Debug.Log("OnNewCloudValues called");
		CloudLoadComplete(true);
	}
	
	void CloudLoadComplete(bool success) {
		if (isCloudInitialized) {
			return;
		}
		isCloudInitialized = true;
		LoadDBManager();
		
		if (onCloudInitialized != null) {
			onCloudInitialized();
		}
		onCloudInitialized = null;
	}
	
	void CloudSignInFailed() {
	}
	
	void CloudOnSignedInChanged(bool isSignedIn) {
	}

	void OnApplicationPause(bool pause) {
		Debug.Log("SaveManager OnApplicationPause(" + pause + ") called");
		if (pause) {
			if (saveTimer > 0.0f) {
				SaveImmediate();
			}
		}
	}
	
	public bool IsAnalyticsEnabled {
		get {
			#if UNITY_WEBPLAYER
				return false;
			#else
				return true;
			#endif // UNITY_WEBPLAYER
		}
	}
	
	DateTime GetDateTimeFromString(string s) {
		if (!isStarted) {
			// Started is refering to the Awake method
			Awake();
		}

		if (string.IsNullOrEmpty(s)) {
			return default(DateTime);
		}
		return DateTime.FromBinary(Convert.ToInt64(s));
	}
	
	public void InvokeNowOrOnInitialize(System.Action func) {
		if (isCloudInitialized) {
			func();
			return;
		}
		
		bool found = false;
		if (onCloudInitialized != null) {
			// Check if function has been added, if so, don't add it
			foreach (System.Action d in onCloudInitialized.GetInvocationList()) {
				if (d == func) {
					found = true;
					break;
				}
			}
		}
		
		if (!found) {
			onCloudInitialized += func;
		}
	}
	
	void InitWandsCloud() {
		wandCloudInt = new List<CloudPrefs.CloudInt>(wandNames.Length * wandMagicCount);
		
		for (int i = 0; i < wandNames.Length; ++i) {
			wandCloudInt.Add(
				new CloudPrefs.CloudInt(
					string.Format("WandLevel{0}{1}",
						wandNames[i],
						MagicColor.Red.ToString()),
					PersistenceType.Highest,
					0)
			);
			wandCloudInt.Add(
				new CloudPrefs.CloudInt(
					string.Format("WandLevel{0}{1}",
						wandNames[i],
						MagicColor.Blue.ToString()),
					PersistenceType.Highest,
					0)
			);
			wandCloudInt.Add(
				new CloudPrefs.CloudInt(
					string.Format("WandLevel{0}{1}",
						wandNames[i],
						MagicColor.Yellow.ToString()),
					PersistenceType.Highest,
					0)
			);
			wandCloudInt.Add(
				new CloudPrefs.CloudInt(
					string.Format("WandLevel{0}{1}",
						wandNames[i],
						MagicColor.Green.ToString()),
					PersistenceType.Highest,
					0)
			);
		}
	}
	
	int GetWandIndex(string wandName) {
		for (int i = 0; i < wandNames.Length; ++i) {
			if (wandName == wandNames[i]) {
				return i;
			}
		}
		Debug.LogError("Could not find wand " + wandName + " in wandNames list.");
		return -1;
	}
	
	public int GetWandUpgradeLevel(string wandName, MagicColor magicColor) {
		if (!isCloudInitialized) {
			Debug.LogError("Cloud not initialized");
			return 0;
		}
		
		int wandIndex = GetWandIndex(wandName);
		if (wandIndex < 0) {
			return 0;
		}
		int wandCloudIntIndex = (wandIndex * wandMagicCount) + (int)magicColor;
		return wandCloudInt[wandCloudIntIndex].Value;
	}
	
	public void SetWandUpgradeLevel(string wandName, MagicColor magicColor, int level) {
		int wandIndex = GetWandIndex(wandName);
		if (wandIndex < 0) {
			return;
		}
		int wandCloudIntIndex = (wandIndex * wandMagicCount) + (int)magicColor;
		wandCloudInt[wandCloudIntIndex].Value = level;
		Save();
	}
	
	public int GetWandUpgradeCount(string wandName) {
		int wandIndex = GetWandIndex(wandName);
		if (wandIndex < 0) {
			return 0;
		}
		
		return (GetWandUpgradeLevel(wandName, MagicColor.Red) +
			GetWandUpgradeLevel(wandName, MagicColor.Blue) +
			GetWandUpgradeLevel(wandName, MagicColor.Yellow) +
			GetWandUpgradeLevel(wandName, MagicColor.Green));
	}
	
	void InitStagesCloud() {
		maxLevelCount = 0;
		for (int i = 0; i < stageEssentials.Length; ++i) {
			if (stageEssentials[i].levelCount > maxLevelCount) {
				maxLevelCount = stageEssentials[i].levelCount;
			}
		}
		levelStars = new CloudPrefs.CloudInt[stageEssentials.Length * maxLevelCount];
		
		for (int i = 0; i < stageEssentials.Length; ++i) {
			int stageIndex = i + 1;
			
			for (int j = 0; j < stageEssentials[i].levelCount; ++j) {
				string cloudName = string.Format("s{0}l{1}Stars", stageIndex, j);
				CloudPrefs.CloudInt cloudInt = new CloudPrefs.CloudInt(
					cloudName,
					PersistenceType.Highest,
					0);
					
				int levelIndex = GetStageLevelIndex(stageIndex, j);
				if (levelIndex >= 0) {
					levelStars[levelIndex] = cloudInt;
				}
			}
		}
	}
	
	int GetStageLevelIndex(int stageIndex, int levelIndex) {
		int cloudIndex = ((stageIndex - 1) * maxLevelCount) + levelIndex;
		if (stageIndex - 1 < 0 || stageIndex > stageEssentials.Length) {
			Debug.LogError("Stage index " + stageIndex + " out of range (starts at 1).");
			return -1;
		}
		if (levelIndex < 0 || levelIndex >= stageEssentials[stageIndex - 1].levelCount) {
			Debug.LogError("LevelIndex " + levelIndex + " out of range for stage " + stageIndex);
			return -1;
		}
		return cloudIndex;
	}
	
	public SavedLevelStars GetLevelStars(int stageIndex, int levelIndex) {
		if (!isCloudInitialized) {
			Debug.LogError("Cloud not initialized");
			return new SavedLevelStars(0);
		}
		int cloudIndex = GetStageLevelIndex(stageIndex, levelIndex);
		return (cloudIndex >= 0) ? new SavedLevelStars(levelStars[cloudIndex].Value) : new SavedLevelStars(0);
	}
	
	public void SetLevelStars(int stageIndex, int levelIndex, SavedLevelStars stars) {
		int cloudIndex = GetStageLevelIndex(stageIndex, levelIndex);
		if (cloudIndex >= 0) {
			levelStars[cloudIndex].Value = stars.starBits;
			Save();
		}
	}
	
	public StageEssentials GetStageEssentials(int stageIndex) {
		return stageEssentials[stageIndex - 1];
	}

	public bool IsLevelPassed(int stageIndex, int levelIndex) {
		if (stageIndex < 1 || stageIndex > stageEssentials.Length || levelIndex < 0 || levelIndex >= stageEssentials[stageIndex - 1].levelCount) {
			return false;
		}
		return (GetLevelStars(stageIndex, levelIndex).StarsEarned > 0);
	}
	
	public int GetPotionCount(PotionType potionType) {
		if (!isStarted) {
			// Started is refering to the Awake method
			Awake();
		}
		if (!isCloudInitialized) {
			Debug.LogError("Cloud not initialized");
			return 0;
		}
		
		switch (potionType) {
		case PotionType.Vision:
			return CloudVariables.visionPotionCount;
		case PotionType.Heart:
			return CloudVariables.heartPotionCount;
		case PotionType.ReviveStrong:
			return CloudVariables.reviveStrongPotionCount;
		case PotionType.NoTimer:
			return CloudVariables.noTimerPotionCount;
		default:
			Debug.LogError("No count for potion type " + potionType);
			return -1;
		}
	}
	
	public void SetPotionCount(PotionType potionType, int value) {
		if (!isCloudInitialized) {
			Debug.LogError("Cloud not initialized");
			return;
		}
		
		switch (potionType) {
		case PotionType.Vision:
			CloudVariables.visionPotionCount = value;
			break;
		case PotionType.Heart:
			CloudVariables.heartPotionCount = value;
			break;
		case PotionType.ReviveStrong:
			CloudVariables.reviveStrongPotionCount = value;
			break;
		case PotionType.NoTimer:
			CloudVariables.noTimerPotionCount = value;
			break;
		default:
			Debug.LogError("SetPotionCount for potionType " + potionType + " because it is has not been implemented yet.");
			break;
		}
		Save();
	}
	
	/******************
	 * SIS Integration
	 ******************/
	
	public void InitSIS() { // SIS.DBManager and SIS.IAPManager should start before this (pre-Start)
		// Dictionary for saving purchased types
		dBManagerContent = new Dictionary<string, CloudPrefs.CloudBool>();
		
		string[] iapKeys = null;
		if (IAPManager.GetInstance()) {
			iapKeys = IAPManager.GetIAPKeys();
		} else {
			Debug.LogError("Could not get IAPs from IAPManager");
			return;
		}
		
		// Find all purchasables and save their purchase status locally
		// Add all non-consumable IAPs
		for (int i = 0; i < iapKeys.Length; ++i) {
			string iapKey = iapKeys[i];
			IAPObject iapObject = IAPManager.GetIAPObject(iapKey);
			if (iapObject != null && iapObject.type == UnityEngine.Purchasing.ProductType.NonConsumable) {
				// If the IAP has no virtual price, it is free
				bool isFree = false;
				if (iapObject.isVirtual) {
					isFree = true;
					for (int j = 0; j < iapObject.virtualPrice.Count; ++j) {
						if (iapObject.virtualPrice[j].amount > 0) {
							isFree = false;
							break;
						}
					}
				}
				string cloudString = IAPIdPrefix + iapKey;
				dBManagerContent.Add(iapKey, new CloudPrefs.CloudBool(cloudString, PersistenceType.Highest, isFree));
			}
		}
		
		// Selected IAP
		dBManagerSelected = new CloudPrefs.CloudString("IAPSelected", PersistenceType.Latest, string.Empty);
	}
	
	public void SaveFromDBManager(JSONNode gameData) {
		if (!isCloudInitialized) {
			Debug.LogError("Cloud not initialized");
			return;
		}
		
		#if UNITY_WEBPLAYER // Cloud saver not initialized in WebPlayer
			return;
		#else

		DBManager dbManager = DBManager.GetInstance();
		
		// Selected
		JSONNode gameDataNode = gameData[dbManager.selected];
		if (gameDataNode != null) {
			dBManagerSelected.Value = ToBase64String(gameDataNode.ToString());
		}

		Save ();
		#endif
	}
	
	public void LoadDBManager() {
		#if UNITY_WEBPLAYER // Cloud saver not initialized in WebPlayer
			return;
		#else

		DBManager dbManager = DBManager.GetInstance();
		if (dbManager == null) {
			Debug.LogError("Could not access dbManager to write selection info");
			return;
		}
		
		// Update data node based on saved data
		JSONNode gameData = dbManager.GameData;
		// Selected
		if (!string.IsNullOrEmpty(dBManagerSelected.Value)) {
			gameData[dbManager.selected] = JSON.Parse(FromBase64String(dBManagerSelected.Value));
		}
		#endif
	}
	
	string ToBase64String(string source) { // Encode - source is string
		byte[] temp = Encoding.UTF8.GetBytes(source); // Convert string to array
		return Convert.ToBase64String(temp);
	}
	
	string FromBase64String(string source) { // Decode - source is base64 string
		byte[] temp = Convert.FromBase64String(source);
		return Encoding.UTF8.GetString(temp);
	}
	
	public bool IsPurchasedSIS(string id) {
		if (dBManagerContent.ContainsKey(id)) {
			return dBManagerContent[id].Value;
		}
		return false;
	}
	
	public void SetPurchasedSIS(string id, bool purchased) {
		if (dBManagerContent.ContainsKey(id)) {
			dBManagerContent[id].Value = purchased;
			Save();
			return;
		}
		Debug.LogError("SIS id " + id + " not found in SaveManager");
	}
	
	public List<string> GetAllPurchasedSIS() {
		List<string> purchasedList = new List<string>();
		foreach (string key in dBManagerContent.Keys) {
			if (dBManagerContent[key].Value) {
				purchasedList.Add(key);
			}
		}
		return purchasedList;
	}
	
	public int GetCurrencySIS(string currency) {
		if (currency == "coins") {
			return CloudVariables.coins;
		}
		if (currency == "gems") {
			return CloudVariables.gems;
		}
		Debug.LogError("Currency " + currency + " not found in SaveManager");
		return -1;
	}
	
	public void SetCurrencySIS(string currency, int amount) {
		if (currency == "coins") {
			CloudVariables.coins = amount;
			Save();
			return;
		}
		if (currency == "gems") {
			CloudVariables.gems = amount;
			Save();
			return;
		}
		Debug.LogError("Currency " + currency + " not found in SaveManager");
	}
	
	public void AddCurrencySIS(string currency, int amount) {
		SetCurrencySIS(currency, GetCurrencySIS(currency) + amount);
	}
	
	/***************
	 * Lives System
	 ***************/
	
	public void FillLives() {
		if (!isStarted) {
			// Started is refering to the Awake method
			Awake();
		}
		CloudVariables.lifeCount = 4;
		Save();
	}
	
	public int GetLifeCount() {
		if (!isStarted) {
			// Started is refering to the Awake method
			Awake();
		}
		if (!isCloudInitialized) {
			Debug.LogError("Cloud not initialized");
			return 0;
		}
		
		if (CloudVariables.lifeCount >= 4) {
			return 4;
		}
		
		GetNextLifeTimeSpan();
		return CloudVariables.lifeCount;
	}
	
	// Incrementally adds time and returns TimeSpan to next life or TimeSpan 0 is full
	public TimeSpan GetNextLifeTimeSpan() {
		if (!isStarted) {
			// Started is refering to the Awake method
			Awake();
		}
		
		if (CloudVariables.lifeCount >= 4) { // No new life required (full)
			return new TimeSpan(0L);
		}
		
		DateTime now = UnbiasedTime.Instance.Now().ToUniversalTime();
		TimeSpan lifeTimePassed = now - LastLifeAddTime;
		int livesToAdd = (int)lifeTimePassed.TotalMinutes / 15;
		
		if (livesToAdd > 0) {
			// Hit full life again, return 0
			if (CloudVariables.lifeCount + livesToAdd >= 4) {
				CloudVariables.lifeCount = 4;
				Save();
				return new TimeSpan(0L);
			}
			
			// Update ahead to this life
			TimeSpan timeSpanToLastLife = new TimeSpan(0, livesToAdd * 15, 0);
			lifeTimePassed = lifeTimePassed - timeSpanToLastLife;
			LastLifeAddTime = LastLifeAddTime.Add(timeSpanToLastLife);
			
			CloudVariables.lifeCount = CloudVariables.lifeCount + livesToAdd;
		}
		
		return new TimeSpan(0, 15, 0) - lifeTimePassed;
	}
	
	public void SubtractLife() {
		GetNextLifeTimeSpan();
		if (CloudVariables.lifeCount >= 4) {
			// When filling up the last life, track when
			CloudVariables.lifeCount = 4;
			LastLifeAddTime = UnbiasedTime.Instance.Now().ToUniversalTime();
		}
		CloudVariables.lifeCount = CloudVariables.lifeCount - 1;
		Save();
	}

	/*********
	 * General
	 *********/
	public void Save() {
		saveTimer = saveDelay;
	}
	
	public void SaveImmediate() {
		// For saving when app about to be turned off
		
		if (!isCloudInitialized) {
			Debug.LogError("Cloud not initialized");
			return;
		}
		
		saveTimer = 0.0f;
		
		// Cloud
		Cloud.Storage.Save();
	}
	
	void Update() {
		if (saveTimer > 0.0f) {
			saveTimer -= Time.unscaledDeltaTime;
			if (saveTimer <= 0.0f) {
				SaveImmediate();
			}
		}
	}
	
	public void Reset() { // Cheat/testing method
		CloudOnce.Internal.DataManager.DeleteAllCloudVariables();
	}
}
