/*
 * A persistent singleton holds the settings of the one level currently loaded from a stage JSON
 * object. Awake runs once on the instance that Instance returns: it reads the shape definitions
 * through the ShapesReader on the same GameObject and destroys any duplicate. LoadFromJSON calls
 * Reset and then fills each public field with the value found first in the level's own object,
 * then in the stage's settings.defaultLevel, and otherwise with a hard-coded default. The static
 * helpers GetLevelValue, GetShapeValue and GetStageValue do these lookups. Other code reads the
 * fields, goals and name properties after a load, and it counts attempts through
 * IncrementLevelAttempt.
 */
using UnityEngine;
using Boomlagoon.JSON;
using System;
using System.Collections.Generic;

/// <summary>
/// A persistent singleton that contains the current level information loaded from the stage JSON
/// </summary>
public class LevelData :  SingletonPersistent<LevelData>
{
	/// <summary>
	/// Sets the length of goals and the number of keys read, "goal0" up to "goal2". Reset
	/// reallocates goals whenever its length differs from this count.
	/// </summary>
	private static int goalCount = 3;

	public int levelIndex = -1;
	public bool doDrawingTimes = false;
	public bool testLevelComplete = false;
	public string drawTimeCategory = "default"; // the character set for SaveDrawingTime and LoadDrawingTime
	public bool bonusMagicEnabled = true;
	public bool doTimedLevel = true;
	/// <summary>
	/// After a load, a level with no "levelTimer" key in either place still gets 1000, but an error
	/// is logged because the lookup reports missing keys.
	/// </summary>
	public float levelTimer = 1000f;
	/// <summary>
	/// After a load, this comes from the "fastTimer" key, or from levelTimer times "fastFraction".
	/// If both are absent it is 0, not the 1000 set here.
	/// </summary>
	public float fastTimer = 1000f;
	public float drawShapeAttackTimeFraction = 0.25f;
	public float drawProgressTimer = 10f;
	public float heroLifePoints = 3f;
	public float heroLifePointsReward = .5f;
	public float heroLifePointsRewardFire = 1f; // increased decay for the _Fire shapes
	public float goalLifePointMistakes1 = 2f;
	public float goalLifePointMistakes2 = 0f;
	public List<Shape> shapes;
	public string circleColors = "bgyr";
	public bool avoidTopNode = true;
	public bool doRotateExplicit = true;
	public bool rotateExplicitBy90Degrees = false;
	public bool doFlipExplicit = true;
	public float flipExplicitChance = .5f;
	/// <summary>
	/// Not read from JSON. When false, LoadFromJSON skips doFlipImplicit through
	/// doHideWhileDrawing, so those keep whatever values the previous level or the inspector gave
	/// them.
	/// </summary>
	public bool updateShapeModifiers = true;
	public bool doFlipImplicit = false;
	public float flipDirectionHorizontalRatio = 0.5f; // Otherwise vertical
	public bool doRotateImplicit = false;
	public int rotateImplicitCount = 1;
	public bool doSwapVertices = false;
	public bool swapVertexBySegment = false;
	public int swapVertexCount = 2;
	public int swapVertexSpacing = 1; // Default for no missing vertices (1), 2 is default for one missing vertex (assuming nothing else is missing)
	public bool doMissingSegment = false;
	public bool doDirectionalSegment = false;
	public int directionalSegmentMax = 1;
	public bool doHideWhileDrawing = false;
	public bool doAnimateSpellGemDots = false;
	/// <summary>
	/// Each entry is parsed from "goalN". A missing or unparsable entry becomes LevelGoal.Finish,
	/// and duplicates are logged but kept.
	/// </summary>
	public LevelGoal[] goals = new LevelGoal[goalCount];

	public int goalCoinReward = 1;
	/// <summary>
	/// A load with no "adCoinReward" key sets 8, not this initial 5.
	/// </summary>
	public int adCoinReward = 5;

	/// <summary>
	/// A load with no matching keys sets min 15, max 25 and exponent 1, not the 10, 30 and 2 set
	/// here.
	/// </summary>
	public int timedGiftCoinRewardMin = 10;
	public int timedGiftCoinRewardMax = 30;
	public float timedGiftCoinRewardExp = 2f;

	public int enemyVariation = 0;

	public string helpPage;
	public bool helpPageShowOnStart = false;
	public int helpPageShowOnStartCount = 1; // The number of times to show the helpPageOnStart
	public bool helpPageShowBeforePotion = false;

	public bool forceUseMagic = false; // Forces the use of magic that the user has optionally selected on the Upgrade Menu
	public MagicColor forceUseMagicColor = MagicColor.Gray;

	public bool upgradeMenuShow = true;
	public string upgradeMenuHelpPage;
	public bool upgradeMenuHelpPageShowOnStart = false;
	public int upgradeMenuHelpPageShowOnStartCount = 1; // The number of times to show the upgradeMenuHelpPageOnStart
	public bool upgradeMenuShowShopButtons = true;
	public bool upgradeMenuHighlightShopButtons = false;
	public bool isBoss = false;
	public string enemyColor;

	public PotionType bossReward;

	public int ageAskLevel = -1;
	public int analyticsOfferLevel = -1;
	public int askForRatingLevel = -1;
	/// <summary>
	/// A load with no key sets 2 here, not -1.
	/// </summary>
	public int minSpecialOfferLevel = -1; // the offer is only available for this level and later
	/// <summary>
	/// A load with no key sets -1 here, not 5.
	/// </summary>
	public int minShareLevel = 5; // minimum level at which you can share
	public int maxAutoReviveLevel = -1; // maximum level at which you can automatically use a revive potion, instead of asking
	public int showPotionsLevel = -1; // Shows the potion HUD elements starting at this level
	public int heartPotionActiveLevel = -1; // Refills the heart at this level, to make sure that you can use it

	public bool showElapsedTime = false;

	public float swipeHintTimer = 0f;
	public bool showLivesOnLevelStart = false; // Show the hearts at the beginning of the level for this level

	/// <summary>
	/// Long name that appears in the info screen, the actual level number rather than the index
	/// </summary>
	public string LevelFullNameWithEnemy
	{
		get
		{
			// The localized clan ID comes first, then the level name that StageData gives for
			// levelIndex. Before any load, levelIndex is still -1 and is passed on as is.
			return string.Format ("{0}-{1}", Localization.Get (SingletonPersistent<StageData>.Instance.clanID), 
				SingletonPersistent<StageData>.Instance.GetLevelName (levelIndex)
			);
		}
	}

	public string LevelFullName
	{
		get
		{
			// Uses the numeric stageIndex where LevelFullNameWithEnemy uses the clan name. For
			// example, stage 2 and a level name of 5 give "2-5".
			return string.Format ("{0}-{1}", SingletonPersistent<StageData>.Instance.stageIndex,
				SingletonPersistent<StageData>.Instance.GetLevelName (levelIndex)
			);
		}
	}

	public string LevelNameForAnalytics
	{
		get
		{
			// Adds a "level-" prefix to the same stage and level pair, so stage 2 and a level name
			// of 5 give "level-2-5".
			return string.Format ("level-{0}-{1}", SingletonPersistent<StageData>.Instance.stageIndex,
				SingletonPersistent<StageData>.Instance.GetLevelName (levelIndex)
			);
		}
	}

	/// <summary>
	/// Set to zero by Reset, which every LoadFromJSON call runs; raised only by
	/// IncrementLevelAttempt.
	/// </summary>
	private int levelAttempt;

	/// <summary>
	/// Returns the number of times that we have attempted to start this level.  This is reset every time the level is reloaded.
	/// </summary>
	/// <value>The level attempt.</value>
	public int LevelAttempt
	{
		get { return levelAttempt; }
	}

	[Serializable]
	public class Shape
	{
		public string name;
	}

	private ShapesReader shapesReader;
	/// <summary>
	/// Stays null until Awake has run on the singleton instance, so reading it on a destroyed
	/// duplicate gives null.
	/// </summary>
	public ShapesReader ShapesReader {
		get { return shapesReader; }
	}

	/// <summary>
	/// Makes the one-time JSON read idempotent. Reset checks it so that a LoadFromJSON call made
	/// before Unity delivers Awake still reads the shapes first.
	/// </summary>
	bool isStarted = false;

	public void Awake()
	{
		if (!isStarted)
		{
			// Only the object that Instance returns does the setup. A second copy, for example
			// from reloading a scene that contains this object, takes the else branch.
			if (this == LevelData.Instance)
			{
				// Want to read these before adding the script
				shapesReader = this.GetComponent<ShapesReader> ();
				// The shape data must be read before any level is loaded, because LoadFromJSON
				// passes every shape name to shapesReader.
				shapesReader.ReadJson ();
				isStarted = true;
			}
			else
			{
				// Destroys the whole GameObject, not just this component. isStarted stays false on
				// the duplicate.
				GameManager.Destroy(this.gameObject);				
			}
		}
	}

	/// <summary>
	/// Unity also calls a MonoBehaviour method named Reset in the editor when the component is
	/// added or reset, so this can run outside a load too.
	/// </summary>
	public void Reset()
	{
		if (!isStarted) {
			Awake ();
		}
		if (shapes == null)
			shapes = new List<Shape> ();
		// Clears the list so the shapes of the previous level do not carry over into the next one.
		shapes.Clear ();
		// Existing entries are not cleared, because LoadFromJSON overwrites every index up to
		// goalCount.
		if (goals == null || goals.Length != goalCount)
			goals = new LevelGoal[goalCount];



		levelAttempt = 0;
	}

	/// <summary>
	/// Loads the level from JSON.
	/// </summary>
	/// <param name="stage">Stage.</param>
	/// <param name="loadLevelIndex">Load level index.</param>
	public void LoadFromJSON(JSONObject stage, int loadLevelIndex)
	{
		Reset ();
		levelIndex = loadLevelIndex;

		JSONValue value;

		// The loop length comes from this level's own "shapes" array. GetShapeValue then reads
		// each element, and may fall back to level or default values for keys the element lacks.
		JSONArray shapesArray = stage.GetArray("levels")[levelIndex].Obj.GetArray("shapes");
		int shapesCount = shapesArray.Length;
		for (int i = 0; i < shapesCount; i++)
		{
			Shape shape = new Shape();
			// A "shape" key missing from the shape element, the level and defaultLevel is logged
			// as an error. A null would then be dereferenced by .Str.
			shape.name = GetShapeValue (stage, "shape", levelIndex, i, true).Str;
			shapesReader.GetByName (shape.name);
			shapes.Add (shape);
		}

		// Every line below follows one pattern. The level's key wins, then settings.defaultLevel,
		// and the literal after the colon applies only when both lack the key.
		value = GetLevelValue (stage, "enemyVariation", levelIndex, false); enemyVariation = value != null ? value.Int : 0;
		value = GetLevelValue (stage, "doDrawingTimes", levelIndex, false); doDrawingTimes = value != null ? value.Boolean : false;
		value = GetLevelValue (stage, "drawTimeCategory", levelIndex, false); drawTimeCategory = value != null ? value.Str : "default";
		value = GetLevelValue (stage, "testLevelComplete", levelIndex, false); testLevelComplete = value != null ? value.Boolean : false;
		value = GetLevelValue (stage, "bonusMagicEnabled", levelIndex, false); bonusMagicEnabled = value != null ? value.Boolean : true;
		value = GetLevelValue (stage, "doTimedLevel", levelIndex, false); doTimedLevel = value != null ? value.Boolean : true;
		// Must run before the fastTimer block, which scales this value when only "fastFraction" is
		// given.
		value = GetLevelValue (stage, "levelTimer", levelIndex, true); levelTimer = value != null ? value.Float : 1000f;
		value = GetLevelValue (stage, "circleColors", levelIndex, false); circleColors = value != null ? value.Str : "bgyr";

		//New key, old key deprecated
		value = GetLevelValue (stage, "fastTimer", levelIndex, false);
		// A local that shadows the field and starts at 0, so a level with neither key ends with
		// fastTimer 0.
		float fastTimer = 0f;
		if (value != null) {
			fastTimer = (float)value.Number;
		} else {
			// The older key is looked up only when "fastTimer" is absent, and it logs an error if
			// it is missing too. For example, levelTimer 60 and fastFraction 0.5 give a fastTimer
			// of 30.
			value = GetLevelValue (stage, "fastFraction", levelIndex, true);
			if (value != null) {
				fastTimer = levelTimer * value.Float;
			} else {
			}
		}
		// The local has to be written back explicitly because it shadows the field.
		this.fastTimer = fastTimer;

		value = GetLevelValue (stage, "drawShapeAttackTimeFraction", levelIndex, false); drawShapeAttackTimeFraction = value != null ? value.Float : 0.25f;
		value = GetLevelValue (stage, "drawProgressTimer", levelIndex, false); drawProgressTimer = value != null ? value.Float : 10f;
		value = GetLevelValue (stage, "heroLifePoints", levelIndex, false); heroLifePoints = value != null ? value.Float : 3f;
		value = GetLevelValue (stage, "heroLifePointsReward", levelIndex, false); heroLifePointsReward = value != null ? value.Float : .5f;
		value = GetLevelValue (stage, "heroLifePointsRewardFire", levelIndex, false); heroLifePointsRewardFire = value != null ? value.Float : 1f;
		value = GetLevelValue (stage, "goalLifePointMistakes1", levelIndex, false); goalLifePointMistakes1 = value != null ? value.Float : 2f;
		value = GetLevelValue (stage, "goalLifePointMistakes2", levelIndex, false); goalLifePointMistakes2 = value != null ? value.Float : 0f;
		value = GetLevelValue (stage, "avoidTopNode", levelIndex, false); avoidTopNode = value != null ? value.Boolean : true;
		value = GetLevelValue (stage, "doRotateExplicit", levelIndex, false); doRotateExplicit = value != null ? value.Boolean : true;
		value = GetLevelValue (stage, "rotateExplicitBy90Degrees", levelIndex, false); rotateExplicitBy90Degrees = value != null ? value.Boolean : false;
		value = GetLevelValue (stage, "doFlipExplicit", levelIndex, false); doFlipExplicit = value != null ? value.Boolean : true;
		value = GetLevelValue (stage, "flipExplicitChance",levelIndex, false); flipExplicitChance = value != null ? value.Float : .5f;

		if (updateShapeModifiers)
		{
			value = GetLevelValue (stage, "doFlipImplicit", levelIndex, false); doFlipImplicit = value != null ? value.Boolean : false;
			value = GetLevelValue (stage, "flipDirectionHorizontalRatio", levelIndex, false); flipDirectionHorizontalRatio = value != null ? value.Float : 0.5f;
			value = GetLevelValue (stage, "doRotateImplicit", levelIndex, false); doRotateImplicit = value != null ? value.Boolean : false;
			value = GetLevelValue (stage, "rotateImplicitCount", levelIndex, false); rotateImplicitCount = value != null ? value.Int : 1;
			value = GetLevelValue (stage, "doSwapVertices", levelIndex, false); doSwapVertices = value != null ? value.Boolean : false;
			value = GetLevelValue (stage, "swapVertexBySegment", levelIndex, false); swapVertexBySegment = value != null ? value.Boolean : false;
			value = GetLevelValue (stage, "swapVertexCount", levelIndex, false); swapVertexCount = value != null ? value.Int : 2;
			value = GetLevelValue (stage, "swapVertexSpacing", levelIndex, false); swapVertexSpacing = value != null ? value.Int : 1;
			value = GetLevelValue (stage, "doMissingSegment", levelIndex, false); doMissingSegment = value != null ? value.Boolean : false;
			value = GetLevelValue (stage, "doDirectionalSegment", levelIndex, false); doDirectionalSegment = value != null ? value.Boolean : false;
			value = GetLevelValue (stage, "directionalSegmentMax", levelIndex, false); directionalSegmentMax = value != null ? value.Int : 1;
			value = GetLevelValue (stage, "doHideWhileDrawing", levelIndex, false); doHideWhileDrawing = value != null ? value.Boolean : false;
		}

		// Defaults to the Vision name. Only the four exact, case-sensitive names below are
		// accepted; any other string logs an error and leaves Vision.
		value = GetLevelValue (stage, "bossReward", levelIndex, false);
		string potionTypeString = value != null ? value.Str : PotionType.Vision.ToString ();
		bossReward = PotionType.Vision;
		if (potionTypeString == PotionType.Vision.ToString ())
		{
			bossReward = PotionType.Vision;
		}
		else if (potionTypeString == PotionType.Heart.ToString ())
		{
			bossReward = PotionType.Heart;
		}
		else if (potionTypeString == PotionType.ReviveStrong.ToString ())
		{
			bossReward = PotionType.ReviveStrong;
		}
		else if (potionTypeString == PotionType.NoTimer.ToString ())
		{
			bossReward = PotionType.NoTimer;
		}
		else
		{
			Debug.LogError (string.Format ("Could not parse value {0} for {1} in level {2}", potionTypeString, "bossReward", levelIndex));	
		}

		// Each goal is checked against the earlier ones only, so each duplicate pair is logged
		// once. Two missing goals both become Finish and are therefore also reported as
		// duplicates.
		for (int i = 0; i < goalCount; i++)
		{
			goals [i] = GetLevelGoalValue (stage, "goal" + i, levelIndex);
			for (int i2 = 0; i2 < i; i2++)
			{
				if (goals [i2] == goals [i])
				{
					Debug.LogError (string.Format ("goals {0} and {1} are both set to {2} in level {3}", i2, i, goals [i], levelIndex));
				}
			}
		}

		value = GetLevelValue (stage, "goalCoinReward", levelIndex, false); goalCoinReward = value != null ? value.Int : 1;
		value = GetLevelValue (stage, "adCoinReward", levelIndex, false); adCoinReward = value != null ? value.Int : 8;

		value = GetLevelValue (stage, "timedGiftCoinRewardMin", levelIndex, false); timedGiftCoinRewardMin = value != null ? value.Int : 15;
		value = GetLevelValue (stage, "timedGiftCoinRewardMax", levelIndex, false); timedGiftCoinRewardMax = value != null ? value.Int : 25;
		value = GetLevelValue (stage, "timedGiftCoinRewardExp", levelIndex, false); timedGiftCoinRewardExp = value != null ? value.Float : 1f;
		// string.Empty here is what the check further down uses to tell "no help page".
		value = GetLevelValue (stage, "helpPage", levelIndex, false); helpPage = value != null ? value.Str : string.Empty;
		value = GetLevelValue (stage, "helpPageShowOnStart", levelIndex, false); helpPageShowOnStart = value != null ? value.Boolean : false;
		value = GetLevelValue (stage, "helpPageShowBeforePotion", levelIndex, false); helpPageShowBeforePotion = value != null ? value.Boolean : false;
		value = GetLevelValue (stage, "helpPageShowOnStartCount", levelIndex, false); helpPageShowOnStartCount = value != null ? value.Int : 1;

		value = GetLevelValue (stage, "forceUseMagic", levelIndex, false); forceUseMagic = value != null ? value.Boolean : false;
		// The color is read only when forcing is on. Otherwise forceUseMagicColor keeps its value
		// from the previous level.
		if (forceUseMagic)
		{
			value = GetLevelValue (stage, "forceUseMagicColor", levelIndex, false); string forceUseMagicColorString = value != null ? value.Str : MagicColor.Gray.ToString ();
			// Enum.Parse throws ArgumentException for a name that is not a MagicColor member. The
			// throw ends the load at this point, and the fields after it keep their earlier
			// values.
			forceUseMagicColor = (MagicColor)System.Enum.Parse (typeof(MagicColor), forceUseMagicColorString);
		}

		if (helpPage != string.Empty)
		{
			HelpMenuManager.GetPageIndex (helpPage);
		}

		value = GetLevelValue (stage, "upgradeMenuShow", levelIndex, false); upgradeMenuShow = value != null ? value.Boolean : true;
		// Defaults to "FireMagic", unlike helpPage, so the check below is skipped only when the
		// JSON sets this to an empty string.
		value = GetLevelValue (stage, "upgradeMenuHelpPage", levelIndex, false); upgradeMenuHelpPage = value != null ? value.Str : "FireMagic";
		value = GetLevelValue (stage, "upgradeMenuHelpPageShowOnStart", levelIndex, false); upgradeMenuHelpPageShowOnStart = value != null ? value.Boolean : false;
		value = GetLevelValue (stage, "upgradeMenuHelpPageShowOnStartCount", levelIndex, false); upgradeMenuHelpPageShowOnStartCount = value != null ? value.Int : 1;
		value = GetLevelValue (stage, "upgradeMenuShowShopButtons", levelIndex, false); upgradeMenuShowShopButtons = value != null ? value.Boolean : true;
		value = GetLevelValue (stage, "upgradeMenuHighlightShopButtons", levelIndex, false); upgradeMenuHighlightShopButtons = value != null ? value.Boolean : false;

		if (upgradeMenuHelpPage != string.Empty)
		{
			HelpMenuManager.GetPageIndex (upgradeMenuHelpPage);
		}

		value = GetLevelValue (stage, "ageAskLevel", levelIndex, false); ageAskLevel = value != null ? value.Int : -1;

		value = GetLevelValue (stage, "analyticsOfferLevel", levelIndex, false); analyticsOfferLevel = value != null ? value.Int : -1;
		value = GetLevelValue (stage, "askForRatingLevel", levelIndex, false); askForRatingLevel = value != null ? value.Int : -1;


		value = GetLevelValue (stage, "minSpecialOfferLevel", levelIndex, false); minSpecialOfferLevel = value != null ? value.Int : 2;

		value = GetLevelValue (stage, "minShareLevel", levelIndex, false); minShareLevel = value != null ? value.Int : -1;
		value = GetLevelValue (stage, "maxAutoReviveLevel", levelIndex, false); maxAutoReviveLevel = value != null ? value.Int : -1;
		value = GetLevelValue (stage, "showPotionsLevel", levelIndex, false); showPotionsLevel = value != null ? value.Int : -1;
		value = GetLevelValue (stage, "heartPotionActiveLevel", levelIndex, false); heartPotionActiveLevel = value != null ? value.Int : -1;


		value = GetLevelValue (stage, "isBoss", levelIndex, false);
		isBoss = value != null ? value.Boolean : false;
		// Uses the same level-then-default lookup as the other fields, and also checks that the
		// color exists.
		enemyColor = GetEnemyColor (stage, levelIndex);

		value = GetLevelValue (stage, "doAnimateSpellGemDots", levelIndex, false);
		doAnimateSpellGemDots = value != null ? value.Boolean : false;

		value = GetLevelValue (stage, "showElapsedTime", levelIndex, false);
		showElapsedTime = value != null ? value.Boolean : false;

		value = GetLevelValue (stage, "swipeHintTimer", levelIndex, false);
		swipeHintTimer = value != null ? value.Float : 0f;
	}

	/// <summary>
	/// A missing key yields "undefined", which is then checked like any other name. The value is
	/// returned even when Constants lacks it; the only effect is the logged error.
	/// </summary>
	public static string GetEnemyColor (JSONObject stage, int levelIndex)
	{
		JSONValue jsonValue = GetLevelValue (stage, "enemyColor", levelIndex, false);
		string value = jsonValue != null ? jsonValue.Str : "undefined";

		if (!Constants.Instance.HasColor(value))
		{
			Debug.LogError ("EnemyColor " + value + " is not found in Constants");
		}

		return value;	

	}

	/// <summary>
	/// True when GetGoalIndex finds the goal at any of the goalCount slots.
	/// </summary>
	public bool HasGoal (LevelGoal goal)
	{
		if (GetGoalIndex (goal) >= 0) {
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// A linear scan that returns the lowest matching index, so with duplicate goals it gives the
	/// first one, and -1 when none match.
	/// </summary>
	public int GetGoalIndex (LevelGoal goal)
	{
		for (int i = 0; i < goals.Length; i++)
		{
			if (goal == goals [i])
			{
				return i;
			}
		}

		return -1;
	}

	public void IncrementLevelAttempt ()
	{
		levelAttempt++;
	}

	/// <summary>
	/// The lookup logs missing keys, so a goal missing from both the level and defaultLevel is
	/// logged there and then falls back to Finish here.
	/// </summary>
	private LevelGoal GetLevelGoalValue (JSONObject stage, string key, int levelIndex)
	{
		JSONValue value = GetLevelValue (stage, key, levelIndex, true);
		string valueString = value != null ? value.Str : string.Empty;

		if (value == null)
		{
			return LevelGoal.Finish;
		}

		try
		{
			// Enum.Parse is case-sensitive, and it also accepts numeric strings, returning that
			// number as a LevelGoal even if no member has it. Names it cannot match throw
			// ArgumentException, which is caught below.
			return (LevelGoal)Enum.Parse (typeof(LevelGoal), valueString);
		}
		catch (ArgumentException)
		{
			Debug.LogError (string.Format ("Could not parse value {0} for {1} in level {2}", valueString, key, levelIndex));
		}

		return LevelGoal.Finish;
	}

	/// <summary>
	/// Lookup order: the shape element, then its level, then settings.defaultLevel, then null.
	/// Unlike GetLevelValue, a null stage is not checked for here.
	/// </summary>
	public static JSONValue GetShapeValue (JSONObject stage, string key, int levelIndex, int shapeIndex, bool reportError)
	{
		JSONArray stageLevelsArray = stage.GetArray ("levels");
		JSONObject level = stageLevelsArray [levelIndex].Obj;
		JSONArray shapesArray = level.GetArray ("shapes");
		JSONObject shape = shapesArray [shapeIndex].Obj;

		if (shape.ContainsKey (key))
		{
			return shape.GetValue (key);
		}
		if (level.ContainsKey (key))
		{
			return level.GetValue (key);
		}

		JSONObject settings = stage.GetObject ("settings");
		// defaultLevel is checked for presence before it is read, so a stage without it falls
		// through to the error or null.
		if (settings.ContainsKey ("defaultLevel") && settings.GetObject ("defaultLevel").ContainsKey (key))
		{
			return settings.GetObject ("defaultLevel").GetValue (key);
		}

		if (reportError)
		{
			Debug.LogError (string.Format ("Could not find a shape value for {0} in level {1}, shape {2}",
				key,
				levelIndex,
				shapeIndex));
		}
		return null;
	}

	/// <summary>
	/// Lookup order: the level's object, then settings.defaultLevel, then null.
	/// </summary>
	public static JSONValue GetLevelValue (JSONObject stage, string key, int levelIndex, bool reportError)
	{
		// A null stage returns null before reportError is consulted, so callers silently get their
		// defaults and no error is logged.
		if (stage == null)
		{
			return null;
		}

		JSONArray stageLevelsArray = stage.GetArray ("levels");
		JSONObject level = stageLevelsArray [levelIndex].Obj;

		if (level.ContainsKey (key))
		{
			return level.GetValue (key);
		}

		JSONObject settings = stage.GetObject ("settings");
		if (settings.ContainsKey ("defaultLevel") && settings.GetObject ("defaultLevel").ContainsKey (key))
		{
			return settings.GetObject ("defaultLevel").GetValue (key);
		}

		if (reportError)
		{
			Debug.LogError (string.Format ("Could not find a level value for {0} in level {1}",
				key,
				levelIndex));
		}
		return null;
	}

	/// <summary>
	/// Reads only the top level of "settings", never the defaultLevel block or any level.
	/// </summary>
	public static JSONValue GetStageValue (JSONObject stage, string key, bool reportError)
	{
		JSONObject settings = stage.GetObject ("settings");

		if (settings.ContainsKey (key))
		{
			return settings.GetValue (key);
		}

		if (reportError)
		{
			Debug.LogError (string.Format ("Could not find a settings value for {0} in stage {1}",
				key,
				settings.GetValue ("clanID").Str));
		}
		return null;
	}
}
