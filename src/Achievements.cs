/*
 * Maps the game's own achievement names to Google Play Games ids and reports progress on them.
 * Start activates Play Games and waits for CloudOnce to finish initializing; Init then loads the
 * player's achievements. The ReportProgress methods turn counts into a 0..1 fraction, look up the
 * platform id through the dictionary and send only the missing incremental steps. Each public
 * report method does nothing unless a user is signed in.
 */
using UnityEngine;
using System.Collections.Generic;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using CloudOnce;

public class Achievements : SingletonPersistent<Achievements> {
    /// <summary>
    /// Set by AchievementsLoaded to whatever the platform returned, which may be null or empty.
    /// </summary>
    UnityEngine.SocialPlatforms.IAchievement[] achievements;

    /// <summary>
    /// Set by the first Start, so the platform is activated and Init subscribed only once, even
    /// when StartSocial calls Start again.
    /// </summary>
    bool isStarted = false;

    /// <summary>
    /// Keys are the names the report methods build from counts, wand names and clan ids. Values are
    /// the ids passed to Play Games. A key missing here is logged and reported under its own text.
    /// </summary>
    Dictionary<string, string> achievementIdDict =
        new Dictionary<string, string> {
            // Zone Completion
            {"ShamanComplete", "ACHIEVEMENT_ID_SHAMAN_COMPLETE"},
            {"ShamanChallenger", "ACHIEVEMENT_ID_SHAMAN_CHALLENGER"},
            {"ShamanDomination", "ACHIEVEMENT_ID_SHAMAN_DOMINATION"},
            {"WitchComplete", "ACHIEVEMENT_ID_WITCH_COMPLETE"},
            {"WitchChallenger", "ACHIEVEMENT_ID_WITCH_CHALLENGER"},
            {"WitchDomination", "ACHIEVEMENT_ID_WITCH_DOMINATION"},
            {"NinjaComplete", "ACHIEVEMENT_ID_NINJA_COMPLETE"},
            {"NinjaChallenger", "ACHIEVEMENT_ID_NINJA_CHALLENGER"},
            {"NinjaDomination", "ACHIEVEMENT_ID_NINJA_DOMINATION"},
            {"WraithComplete", "ACHIEVEMENT_ID_WRAITH_COMPLETE"},
            {"WraithChallenger", "ACHIEVEMENT_ID_WRAITH_CHALLENGER"},
            {"WraithDomination", "ACHIEVEMENT_ID_WRAITH_DOMINATION"},
            {"BeastComplete", "ACHIEVEMENT_ID_BEAST_COMPLETE"},
            {"BeastChallenger", "ACHIEVEMENT_ID_BEAST_CHALLENGER"},
            {"BeastDomination", "ACHIEVEMENT_ID_BEAST_DOMINATION"},
            // Shape Segments Ever Formed
            {"HandOfTheApprentice", "ACHIEVEMENT_ID_HAND_OF_THE_APPRENTICE"},
            {"HandOfTheWizard", "ACHIEVEMENT_ID_HAND_OF_THE_WIZARD"},
            {"HandOfTheMage", "ACHIEVEMENT_ID_HAND_OF_THE_MAGE"},
            // Perfect Shapes Formed
            {"HocusFocus", "ACHIEVEMENT_ID_HOCUS_FOCUS"},
            {"EnhancedFocus", "ACHIEVEMENT_ID_ENHANCED_FOCUS"},
            {"BrilliantFocus", "ACHIEVEMENT_ID_BRILLIANT_FOCUS"},
            // Wand Levels
            {"BasicCherryWandFullyUpgraded", "ACHIEVEMENT_ID_BASIC_CHERRY_WAND"},
            {"CarbonWandFullyUpgraded", "ACHIEVEMENT_ID_CARBON_WAND"},
            {"WhiteboneWandFullyUpgraded", "ACHIEVEMENT_ID_WHITEBONE_WAND"},
            {"BambooWandFullyUpgraded", "ACHIEVEMENT_ID_BAMBOO_WAND"},
            {"IronWandFullyUpgraded", "ACHIEVEMENT_ID_IRON_WAND"},
        };

    // Use this for initialization
    void Start()
    {
        if (isStarted)
            return;
        isStarted = true;

        // Play Games must be the active social platform before Init uses Social. Loading
        // achievements waits for CloudOnce to signal that initialization is complete.
        PlayGamesPlatform.Activate();
        Cloud.OnInitializeComplete += Init;
    }

    public void Init()
    {
        string logText = ("Initializing Achievements for User: " +
                          Social.localUser.userName + "\nUser ID: " +
                          Social.localUser.id + "\nIsUnderage: " +
                          Social.localUser.underage);
        Debug.Log(logText);
        // The answer arrives asynchronously through AchievementsLoaded.
        Social.LoadAchievements(AchievementsLoaded);
    }

    public void AchievementsLoaded(UnityEngine.SocialPlatforms.IAchievement[] parmAchievements)
    {
        achievements = parmAchievements;
        if (achievements != null && achievements.Length > 0)
        {
            Debug.Log("Got " + achievements.Length + " achievement instances");
        }
        else
        {
            Debug.Log("No achievements returned");
        }
    }

    public void StartSocial()
    {
        Start();
    }

    string GetPlatformAchievementId(string achievementId)
    {
        string platformId;
        if (!achievementIdDict.TryGetValue(achievementId, out platformId))
        {
            Debug.LogError("Could not find Google Play AchievementId for " + achievementId);
            platformId = achievementId; // avoid null id in database
        }

        return platformId;
    }

    /// <summary>
    /// Converts a completion fraction into incremental steps: goal = (int)(fraction * TotalSteps),
    /// truncated, and then only the difference from CurrentSteps is sent. For example, with
    /// TotalSteps 100, CurrentSteps 30 and a fraction of 0.5, the goal is 50 and 20 steps are sent.
    /// If GetAchievement returns null, nothing is reported.
    /// </summary>
    void ReportProgress(string id, float fraction)
    {
        string platformId = GetPlatformAchievementId(id);

        fraction = Mathf.Clamp01(fraction);

        Achievement a = PlayGamesPlatform.Instance.GetAchievement(platformId);
        if (a != null)
        {
            int goalProgress = (int)(fraction * a.TotalSteps);
            int updateProgress = goalProgress - a.CurrentSteps;
            // Only positive differences are sent. A lower count never takes progress back, and
            // reporting the same count twice sends nothing.
            if (updateProgress > 0)
            {
                PlayGamesPlatform.Instance.IncrementAchievement(platformId, updateProgress, null);
            }
        }
    }

    public void ReportProgressSegments(int segmentCount)
    {
        if (!Social.localUser.authenticated)
            return;
        // Save Shape Segments Matched
        ReportProgress("HandOfTheApprentice", segmentCount / (float)500);
        // Each tier is full at its own total of 500, 5000 or 25000 segments. For example, 2500
        // segments give 1.0 (5.0 clamped), 0.5 and 0.1.
        ReportProgress("HandOfTheWizard", segmentCount / (float)5000);
        ReportProgress("HandOfTheMage", segmentCount / (float)25000);
    }

    public void ReportProgressPerfectShapes(int shapeCount)
    {
        if (!Social.localUser.authenticated)
            return;
        // Save Perfect Shapes Matched
        ReportProgress("HocusFocus", shapeCount / (float)100);
        // The tiers are full at 100, 500 and 2000 perfect shapes. For example, 250 shapes give
        // 1.0, 0.5 and 0.125.
        ReportProgress("EnhancedFocus", shapeCount / (float)500);
        ReportProgress("BrilliantFocus", shapeCount / (float)2000);
    }

    public void ReportProgressWandUpgrade(string wandName, int upgradeCount, int upgradeMax)
    {
        if (!Social.localUser.authenticated)
            return;
        // Save Wand Levels
        string achieveString = wandName + "WandFullyUpgraded";
        // The key is built from the wand name, so "Carbon" becomes CarbonWandFullyUpgraded. For
        // example, 3 of 5 upgrades report a fraction of 0.6.
        ReportProgress(achieveString, upgradeCount / (float)upgradeMax);
    }

    public void ReportProgressLevelStars()
    {
        if (!Social.localUser.authenticated)
            return;
        // Save Station Ranks
        int complete = SingletonPersistent<StageData>.Instance.LevelsCompleted(true, false, false);
        int challenger = SingletonPersistent<StageData>.Instance.LevelsCompleted(false, true, false);
        int domination = SingletonPersistent<StageData>.Instance.LevelsCompleted(true, true, true);

        int normalLevelCount = SingletonPersistent<StageData>.Instance.NormalLevelsCount;
        int levelCount = SingletonPersistent<StageData>.Instance.LevelCount;
        // Challenger progress is measured over the levels beyond the normal ones. Domination uses
        // all levels, and Complete uses only the normal levels.
        int bonusLevelCount = levelCount - normalLevelCount;

        string clanId = SingletonPersistent<StageData>.Instance.clanID;
        // Save Domination Levels Completed
        ReportProgress(clanId + "Domination", domination / (float)levelCount);
        ReportProgress(clanId + "Challenger", challenger / (float)bonusLevelCount);
        ReportProgress(clanId + "Complete", complete / (float)normalLevelCount);
    }
}
