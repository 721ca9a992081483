using UnityEngine;
using Boomlagoon.JSON;
using SIS;

/// <summary>
/// The loaded stage (one enemy clan's levels) and the player's place in it. Beside what LevelData
/// reads, the stage file's settings hold stageIndex (1-based), clanID, clanInternalName,
/// starUnlockCost, wand, hasPurchaseLevels and firstPurchaseLevel; each level may hold name and
/// isBoss, and each boss its bossUnlockCost.
/// </summary>
public class StageData : SingletonPersistent<StageData> {

	const string introPlayedKey = "IntroPlayed";

	JSONObject stage;
	int currentLevelIndex;

	public int stageIndex;
	public string clanID;
	public string clanInternalName;
	public int starUnlockCost;
	public bool hasPurchaseLevels;
	public int firstPurchaseLevel;
	public SavedStageData savedData = new SavedStageData();

	string wand = "BasicCherry";

	public JSONObject Stage {
		get { return stage; }
	}

	public string CurrentWand {
		get { return wand; }
	}

	public bool IntroPlayed {
		get { return PlayerPrefs.GetInt(introPlayedKey, 0) != 0; }
		set { PlayerPrefs.SetInt(introPlayedKey, value ? 1 : 0); }
	}

	public int LevelCount {
		get { return stage != null ? stage.GetArray("levels").Length : 0; }
	}

	/// <summary>
	/// Levels that are not bosses; the bosses are the stage's bonus levels.
	/// </summary>
	public int NormalLevelsCount {
		get {
			int count = 0;
			for (int i = 0; i < LevelCount; i++) {
				if (!IsBossLevel(i)) {
					count++;
				}
			}
			return count;
		}
	}

	/// <summary>
	/// Setting it loads the level into LevelData.
	/// </summary>
	public int CurrentLevelIndex {
		get { return currentLevelIndex; }
		set {
			currentLevelIndex = value;
			SingletonPersistent<LevelData>.Instance.LoadFromJSON(stage, currentLevelIndex);
		}
	}

	public SavedLevelStars CurrentLevelStars {
		get { return GetLevelStars(currentLevelIndex); }
	}

	/// <summary>
	/// Only a real stage (not a test stage, whose index is below 1) pays coins into the funds.
	/// </summary>
	public bool IsScoringLevel {
		get { return stageIndex > 0; }
	}

	public bool IsNextLevelAvailable {
		get { return NextPlayableLevel(currentLevelIndex) >= 0; }
	}

	public void LoadStageFile(TextAsset stageFile) {
		stage = JSONObject.Parse(stageFile.text);
		JSONObject settings = stage.GetObject("settings");
		stageIndex = SettingInt(settings, "stageIndex", -1);
		clanID = SettingStr(settings, "clanID", "");
		clanInternalName = SettingStr(settings, "clanInternalName", "");
		starUnlockCost = SettingInt(settings, "starUnlockCost", 0);
		wand = SettingStr(settings, "wand", "BasicCherry");
		hasPurchaseLevels = settings.ContainsKey("hasPurchaseLevels") && settings.GetValue("hasPurchaseLevels").Boolean;
		firstPurchaseLevel = SettingInt(settings, "firstPurchaseLevel", LevelCount);
		Load();
	}

	static int SettingInt(JSONObject settings, string key, int missing) {
		return settings.ContainsKey(key) ? settings.GetValue(key).Int : missing;
	}

	static string SettingStr(JSONObject settings, string key, string missing) {
		return settings.ContainsKey(key) ? settings.GetValue(key).Str : missing;
	}

	JSONValue LevelValue(int levelIndex, string key) {
		if (stage == null || levelIndex < 0 || levelIndex >= LevelCount) {
			return null;
		}
		return LevelData.GetLevelValue(stage, key, levelIndex, false);
	}

	string SaveKey {
		get { return "Stage" + stageIndex; }
	}

	public void Load() {
		savedData.LoadPlayerPref(SaveKey);
	}

	public void Save() {
		savedData.SavePlayerPref(SaveKey);
	}

	public string GetLevelName(int levelIndex) {
		JSONValue value = stage.GetArray("levels")[levelIndex].Obj.GetValue("name");
		return value != null ? value.Str : (levelIndex + 1).ToString();
	}

	public bool IsBossLevel(int levelIndex) {
		JSONValue value = LevelValue(levelIndex, "isBoss");
		return value != null && value.Boolean;
	}

	SavedLevelStars GetLevelStars(int levelIndex) {
		return SingletonPersistent<SaveManager>.Instance.GetLevelStars(stageIndex, levelIndex);
	}

	/// <summary>
	/// The first boss after the level; -1 when none follows.
	/// </summary>
	public int GetNextBossLevelIndex(int levelIndex) {
		for (int i = levelIndex + 1; i < LevelCount; i++) {
			if (IsBossLevel(i)) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Stars needed to open the boss: its "bossUnlockCost".
	/// </summary>
	public int GetBossUnlockCost(int levelIndex) {
		return stage.GetArray("levels")[levelIndex].Obj.GetValue("bossUnlockCost").Int;
	}

	/// <summary>
	/// Stars earned on the levels before the boss since the last boss.
	/// </summary>
	public int GetBossUnlockStarsEarned(int levelIndex) {
		int stars = 0;
		for (int i = PreviousBoss(levelIndex) + 1; i < levelIndex; i++) {
			stars += GetLevelStars(i).StarsEarned;
		}
		return stars;
	}

	int PreviousBoss(int levelIndex) {
		for (int i = levelIndex - 1; i >= 0; i--) {
			if (IsBossLevel(i)) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// A boss opens with enough stars; any other level once the level before it (bosses skipped) is
	/// passed. The first level is always open.
	/// </summary>
	public bool IsLevelLocked(int levelIndex) {
		if (Constants.forceUnlock || levelIndex <= 0) {
			return false;
		}
		if (IsBossLevel(levelIndex)) {
			return GetBossUnlockStarsEarned(levelIndex) < GetBossUnlockCost(levelIndex);
		}
		for (int i = levelIndex - 1; i >= 0; i--) {
			if (!IsBossLevel(i)) {
				return !SingletonPersistent<SaveManager>.Instance.IsLevelPassed(stageIndex, i);
			}
		}
		return false;
	}

	/// <summary>
	/// Levels from firstPurchaseLevel on need the unlock-all purchase when the stage has purchase
	/// levels.
	/// </summary>
	public bool IsLevelPurchased(int levelIndex) {
		return !hasPurchaseLevels || levelIndex < firstPurchaseLevel || DBManager.isPurchased(Constants.unlockAllStagesProductId);
	}

	public int LastUnlockedLevel() {
		int last = 0;
		for (int i = 0; i < LevelCount; i++) {
			if (!IsLevelLocked(i)) {
				last = i;
			}
		}
		return last;
	}

	/// <summary>
	/// The next level after this one that is not locked; -1 when there is none.
	/// </summary>
	public int NextPlayableLevel(int levelIndex) {
		for (int i = levelIndex + 1; i < LevelCount; i++) {
			if (!IsLevelLocked(i)) {
				return i;
			}
		}
		return -1;
	}

	public bool LoadNextLevel() {
		int next = NextPlayableLevel(currentLevelIndex);
		if (next < 0) {
			return false;
		}
		CurrentLevelIndex = next;
		return true;
	}

	/// <summary>
	/// Stars earned over the stage; maxStars is three for each level.
	/// </summary>
	public int GetStarCount(out int maxStars) {
		int stars = 0;
		for (int i = 0; i < LevelCount; i++) {
			stars += GetLevelStars(i).StarsEarned;
		}
		maxStars = 3 * LevelCount;
		return stars;
	}

	/// <summary>
	/// Levels passed among the normal and/or bonus (boss) levels; with allStars, only those with
	/// every star.
	/// </summary>
	public int LevelsCompleted(bool normalLevels, bool bonusLevels, bool allStars) {
		int count = 0;
		for (int i = 0; i < LevelCount; i++) {
			bool boss = IsBossLevel(i);
			if ((boss && !bonusLevels) || (!boss && !normalLevels)) {
				continue;
			}
			int stars = GetLevelStars(i).StarsEarned;
			if (allStars ? stars >= 3 : stars > 0) {
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Cheat: forgets the stars of this level and every later one.
	/// </summary>
	public void ResetToLevel(int levelIndex) {
		for (int i = Mathf.Max(0, levelIndex); i < LevelCount; i++) {
			SingletonPersistent<SaveManager>.Instance.SetLevelStars(stageIndex, i, new SavedLevelStars(0));
		}
		savedData.lastLevelIndex = levelIndex - 1;
	}
}
