/*
 * Runs one drawing level. It builds a lineup of spell gems from the level data and stages them one
 * at a time on the spell circle for the player to trace. It also reacts to the circle's events to
 * reward, penalise and advance. Each gem goes through DrawNextGem, GemPrepState, a tween,
 * OnGemStaged, OnDrawingEnded, CompleteGem, TransitionToFight and GemReturnToLineup, which loops
 * to the next gem or, after the last gem or a loss, to DrawLevelComplete and ActivateLCPanel for
 * stars, coins and end buttons. spellGemIndex, isGameOver and heroWon carry the level's progress
 * across these steps, and a shared pause counter gates Time.timeScale for the help, shop, potion
 * and revive dialogs. Leaving or replaying an unfinished level that the player has committed to
 * asks for confirmation and costs a life.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using SimpleJSON;
using SIS;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DrawLevelManager : Singleton<DrawLevelManager>
{
  /// <summary>
  /// Caps how many shapes become gems: InitGems takes the smaller of this and the level's shape
  /// count, so a level listing 10 shapes still gets 8 gems.
  /// </summary>
  private static int maxSpellGems = 8;
  private LevelSelection levelSelection;
  public RecordingPrefabs recordingPrefabs;
  private LevelData levelData;
  /// <summary>
  /// One timer per gem, allocated only when the level records drawing times; drawingTimer points at
  /// the entry for the gem being drawn.
  /// </summary>
  private DrawingTimer[] drawingTimers;
  private DrawingTimer drawingTimer;
  /// <summary>
  /// Comma-separated ids of the directional segments, built by AddSpellShapeDirectionality and
  /// copied into the drawing timer; ids are negated when the shape was reversed, though segment 0
  /// prints as 0 either way.
  /// </summary>
  private string directionalSegmentStr = string.Empty;
  public SpellGem spellGemPrefab;
  private SpellGem activeSpellGem;
  public Vector3 spellGemsCenter = new Vector3(0.0f, 70f, 120f);
  public float spellGemSpacingX = 18f;
  public float spellGemSpacingZ = 1.5f;
  public float spellGemIconScale = 0.25f;
  public float spellGemMoveTime = 2f;
  public Vector3 spellGemsEndCenterBig = new Vector3(0.0f, 63f, 70f);
  public Vector3 spellGemsEndCenter = new Vector3(-16f, 49f, 5f);
  public float spellGemEndSpacingX = 16f;
  public float spellGemEndSpacingZ = 0.4f;
  public float showHelpPageDelay = 0.5f;
  public int showHelpOnLevelAttempt = 2;
  public bool doSetSpellCircleUpgrades = true;
  public float fireUpgradeTimer = 1f;
  public float blockShootOffsetZ = 1f;
  public float blockShootWidth = 10f;
  public float completeGemBlockTimer = 0.5f;
  public float gemCompleteShootTime = 1f;
  public float gemCompletePauseTime = 1f;
  public float gemRevealBoostColor = 1.5f;
  public float gemRevealPrefabOffsetZ = 1f;
  public float spellGemReturnDelay = 0.4f;
  public float enemyWonShotDelay = 0.4f;
  public float lcGemPlaybackMax = 5f;
  public float lcGemPlaybackDelay = 1f;
  public float lcStarLineWidth = 20f;
  public float lcSpellGemMoveTime = 0.5f;
  public float lcGemDisappearDelay = 0.1f;
  public float lcLastShotHitDelay = 0.5f;
  public float lcGoalMoveDuration = 1f;
  public float lcGoalStarRevealDuration = 1f;
  public float lcFinishButtonDelay = 2f;
  public float timedGiftButtonShowChance = 0.3f;
  public float advertiseShowChance = 0.25f;
  public float lcShareButtonShowChance = 0.25f;
  public float lcSpecialOfferButtonShowChance = 0.25f;
  public float lcRowButtonSpacing = 110f;
  public float lcRowButtonDuration = 0.5f;
  public float showLivesOnStartDuration = 4f;
  public string levelsScene = "LevelMenu";
  public string upgradeScene = "UpgradeMenu";
  private bool isActive = true;
  /// <summary>
  /// isPerfectDrawing covers the whole level and feeds the NoMistakes goal;
  /// activeShapeDrawnPerfectly covers only the current gem and is reset in DrawNextGem.
  /// </summary>
  private bool isPerfectDrawing = true;
  private bool activeShapeDrawnPerfectly = true;
  private SpellGem[] spellGems;
  private tk2dSprite[] spellGemIconSprites;
  /// <summary>
  /// Index of the gem being drawn; TransitionToFight advances it, so after the last gem it equals
  /// spellGems.Length.
  /// </summary>
  private int spellGemIndex;
  /// <summary>
  /// Per-gem count of wrong nodes and progress timeouts, indexed by spellGemIndex.
  /// </summary>
  private int[] spellGemMistakes;
  /// <summary>
  /// Lineup position of the active gem, saved before it tweens to the circle so GemReturnToLineup
  /// can put it back.
  /// </summary>
  private Vector3 lastSpellGemPosition;
  private Vector3[] spellGemEndPositions;
  /// <summary>
  /// Shapes as read from level data. GemPrepState hands the same object to the gem and applies
  /// explicit rotation and flips to it in place.
  /// </summary>
  private SpellShape[] untransformedSpellShapes;
  private bool helpWasActivated;
  private SpellCircle spellCircle;
  public bool fireTimerUpgraded;
  /// <summary>
  /// Last vertex index that triggered a timer block, one entry per panel id 0 to 3; Start sets all
  /// entries to -1 so the first block on any panel counts.
  /// </summary>
  private int[] blockLastVertexId;
  public GameObject gemRevealPrefab;
  public GameObject magicSpritePrefab;
  public GameObject monoMagicSpritePrefab;
  public float[] lcChimePitches;
  /// <summary>
  /// Count of end-of-level playbacks that have fired their shot; when it reaches lcGemScore the
  /// result panel opens.
  /// </summary>
  private int lcGemHeroIndex;
  /// <summary>
  /// Number of gems completed this level; it equals the gem count exactly when the hero won.
  /// </summary>
  private int lcGemScore;
  private tk2dSprite[] lcStarSprites;
  private const int lcStarCount = 3;
  public Transform goalIconParent;
  public UILabel lcLevelLabel;
  public Transform lcWinnerTransform;
  private GoalIcon[] goalIcons;
  private Transform lcGoalEndParent;
  private Transform lcStarParent;
  private ParticleSystem lcStarSpark;
  private Transform lcNextButtonTransform;
  private Transform lcRetryButtonTransform;
  public GameObject StarRevealPrefab;
  public UIRewardGemButton rewardGemButton;
  public UIAdvertiseButton advertiseButton;
  public UITimedGiftButton timedGiftButton;
  public UIBossButton bossButton;
  public GameObject lcSpecialOfferButton;
  public GameObject lcFBShareButton;
  public Transform fbShareButtonTransform;
  public Transform achievementButtonTransform;
  public FBShareDialog fbShareDialog;
  public UISprite screenshotBoundsSprite;
  private Texture2D socialScreenShot;
  public UILives lives;
  private bool playerCommittedToLevel;
  public GameObject DrawTimeSparklePrefab;
  private ParticleSystem drawTimeSparkles;
  private AudioObject chimesAudioObject;
  public Transform lcPanel;
  private bool doAnalytics;
  /// <summary>
  /// Nesting counter for pauses: only the step from 0 to 1 really pauses and only the step back to
  /// 0 resumes.
  /// </summary>
  private int pauseStack;
  public PauseMenuPanel pauseMenuPanel;
  private bool heroWon;
  private bool isGameOver;
  /// <summary>
  /// Indexed by MagicColor value; sized in GoalsStart and set in OnDrawingEnded.
  /// </summary>
  private bool[] magicTypeUsed;
  /// <summary>
  /// Active panel count right after the circle starts, used by the UseAllMagic goal to work out how
  /// many panels were spent.
  /// </summary>
  private int spellCircleActivePanelsStart;
  private int segmentsDrawn;
  private int shapesDrawn;
  private int shapesDrawnPerfectly;
  public GameObject dynamicGuiParent;
  private List<GameObject> bonuses;
  public GameObject dropBonusPrefab;
  public Rect dropBonusBounds;
  public float dropBonusZ = -5f;
  public float dropBonusDelayMax = 8f;
  public float dropBonusDelayFirst = 5f;
  public float dropBonusHeartFraction = 0.4f;
  public int dropBonusMax = 2;
  private float dropBonusTimer;
  public GameObject expandingCirclePrefab;
  /// <summary>
  /// Gem indices at which a drop bonus gets scheduled, chosen in DropBonusStart.
  /// </summary>
  public int[] dropBonusGemIndex;
  /// <summary>
  /// Set when a heart potion is taken, making every dropped bonus a heart.
  /// </summary>
  private bool dropBonusHeartForce;
  public int lastDropBonusGemIndex = -1;
  private float swipeHintTimer;
  public GameObject swipeHintPrefab;
  public float swipeHintOffsetZ = 1f;
  private SwipeHint swipeHint;
  private float helpForceMagicTimer;
  public float helpForceMagicDelay = 8f;
  public GameObject helpForceMagicLabel;
  public PotionButton visionPotion;
  public UIReviveMenu reviveMenu;
  /// <summary>
  /// Free revivals left, set to 1 or 0 in StartAfterCloud from a purchase check.
  /// </summary>
  private int autoReviveCount;
  public float autoReviveDuration = 5f;
  private int potionReviveBonusHearts;
  public Transform selectPotionDialog;
  public UIGrid selectPotionGrid;
  public PotionSelectButton visionSelectPotion;
  public PotionSelectButton heartSelectPotion;
  /// <summary>
  /// Which potion types were used this level, indexed by PotionType value and reported in
  /// analytics.
  /// </summary>
  private bool[] potionsUsed;
  public UIGetMoreLivesDialog getMoreLivesDialog;

  public SpellGem SpellGem
  {
    get
    {
      return this.activeSpellGem;
    }
  }

  public SpellCircle SpellCircle
  {
    // Looks up the scene's SpellCircle on first read and caches it; later reads return the cached
    // reference.
    get
    {
      if (this.spellCircle == null)
        this.spellCircle = (SpellCircle) Object.FindObjectOfType(typeof (SpellCircle));
      return this.spellCircle;
    }
  }

  private void Start()
  {
    // Start order matters: the circle is wired before InitGems builds gems, TestLevelComplete
    // needs those gems, GoalsStart allocates magicTypeUsed before any stroke can end, and
    // DropBonusStart reads the gem count.
    this.levelData = SingletonPersistent<LevelData>.Instance;
    // Object.Destroy is deferred to the end of the frame, so the rest of Start still runs on a
    // duplicate manager.
    if (Singleton<DrawLevelManager>.Instance != this)
      Object.Destroy(this.gameObject);
    this.SpellCircleStart();
    this.blockLastVertexId = new int[4];
    for (int index = 0; index < 4; ++index)
      this.blockLastVertexId[index] = -1;
    this.InitGems();
    this.SetActive(false);
    // Test mode fakes finished gems and a win so the result sequence can be reached directly.
    if (this.levelData.testLevelComplete)
      this.TestLevelComplete();
    this.lcPanel.gameObject.SetActive(false);
    this.lives.gameObject.SetActive(this.levelData.showLivesOnLevelStart);
    // Lives show on entry only after a quit or replay that cost a life, as set in the confirm
    // handlers; the flag is cleared afterwards so it shows once.
    if (this.levelData.showLivesOnLevelStart)
    {
      this.lives.PlayLoseLifeAnim();
      this.Invoke(this.HideLivesDelayed, this.showLivesOnStartDuration);
    }
    this.levelData.showLivesOnLevelStart = false;
    this.pauseMenuPanel.OnPause += this.OnPauseMenu;
    this.pauseMenuPanel.gameObject.SetActive(true);
    Singleton<HelpMenuManager>.Instance.onHelpDialogActivated += this.OnHelpDialogActivated;
    if (this.levelData.helpPage != null && this.levelData.helpPage != string.Empty)
      Singleton<HelpMenuManager>.Instance.SetStartPage(this.levelData.helpPage);
    this.helpForceMagicLabel.SetActive(false);
    this.StartCoroutine(this.PotionStart());
    this.reviveMenu.SetActive(false);
    this.GoalsStart();
    this.DropBonusStart();
    SingletonPersistent<MusicManager>.Instance.PlayFightMusic(this.levelData.isBoss);
    Singleton<EnvironmentManager>.Instance.IsBoss = this.levelData.isBoss;
    string gradColorName;
    Color gradColor;
    // The background gradient uses a constants entry named after the enemy colour plus "Grad"; if
    // that is missing, the enemy colour scaled by 0.25 is used and a warning logged.
    if (SingletonPersistent<Constants>.Instance.HasColor(gradColorName = this.levelData.enemyColor + "Grad"))
    {
      gradColor = SingletonPersistent<Constants>.Instance.GetColor(gradColorName);
    }
    else
    {
      gradColor = MultiplyColor(0.25f, SingletonPersistent<Constants>.Instance.GetColor(this.levelData.enemyColor));
      Debug.LogWarning("enemyGradColor " + gradColorName + " not defined in Constants");
    }
    Singleton<EnvironmentManager>.Instance.SetDrawBgColor(SingletonPersistent<Constants>.Instance.GetColor(this.levelData.enemyColor), gradColor);
    // Analytics stay off in the editor and for a negative stage index.
    this.doAnalytics = !Constants.IsInEditor;
    if (SingletonPersistent<StageData>.Instance.stageIndex < 0)
      this.doAnalytics = false;
    Singleton<BackButtonManager>.Instance.OnBackButtonPressed += this.OnBackButtonPressed;
    // Purchase and upgrade reads happen in StartAfterCloud, handed to the save manager instead of
    // being called here.
    SingletonPersistent<SaveManager>.Instance.InvokeNowOrOnInitialize(this.StartAfterCloud);
  }

  private void OnEnable()
  {
    // The purchase handler is attached only while this component is enabled and removed in
    // OnDisable.
    SIS.IAPManager.purchaseSucceededEvent += this.HandleSuccessfulPurchase;
  }

  private void OnDisable()
  {
    SIS.IAPManager.purchaseSucceededEvent -= this.HandleSuccessfulPurchase;
  }

  private void HideLivesDelayed()
  {
    this.lives.gameObject.SetActive(false);
  }

  private void SpellCircleStart()
  {
    // Subscribes to the circle's drawing, blocking and wrong-node events and records the active
    // panel count before any panel is used. All four bonus-magic features follow the single
    // bonusMagicEnabled flag.
    this.spellCircle = this.SpellCircle;
    this.spellCircle.Start();
    this.spellCircle.OnDrawingStarted += this.OnDrawingStarted;
    this.spellCircle.OnDrawingEnded += this.OnDrawingEnded;
    this.spellCircle.OnBlocking += this.OnSpellCircleBlocking;
    this.spellCircle.OnReportWrongNode += this.OnSpellCircleWrongNode;
    this.spellCircle.SetPanelColors(SingletonPersistent<LevelData>.Instance.circleColors);
    this.spellCircleActivePanelsStart = this.spellCircle.ActivePanelCount();
    this.spellCircle.MuteCircle();
    this.spellCircle.blockingEnabled = SingletonPersistent<LevelData>.Instance.bonusMagicEnabled;
    this.spellCircle.shockHintEnabled = SingletonPersistent<LevelData>.Instance.bonusMagicEnabled;
    this.spellCircle.frozenSegmentEnabled = SingletonPersistent<LevelData>.Instance.bonusMagicEnabled;
    this.spellCircle.bonusLifeEnabled = SingletonPersistent<LevelData>.Instance.bonusMagicEnabled;
  }

  private void StartAfterCloud()
  {
    // Revive counts come from purchase checks. In the editor with doSetSpellCircleUpgrades off,
    // the return keeps the inspector timing values instead of the wand upgrade times.
    this.autoReviveCount = DBManager.isPurchased("Uncloaked") ? 1 : 0;
    this.potionReviveBonusHearts = DBManager.isPurchased("HeavyTunic") ? 1 : 0;
    if (Constants.IsInEditor && !this.doSetSpellCircleUpgrades)
      return;
    this.fireUpgradeTimer = SingletonPersistent<UpgradeData>.Instance.GetWandMagicLevel(MagicColor.Red).time;
    this.spellCircle.shockHintDelay = SingletonPersistent<UpgradeData>.Instance.GetWandMagicLevel(MagicColor.Yellow).time;
    this.spellCircle.frozenSegmentDuration = SingletonPersistent<UpgradeData>.Instance.GetWandMagicLevel(MagicColor.Blue).time;
    this.spellCircle.bonusLifeDuration = SingletonPersistent<UpgradeData>.Instance.GetWandMagicLevel(MagicColor.Green).time;
  }

  private IEnumerator PotionStart()
  {
    // Coroutine run from Start. It hooks the potion callbacks, sizes potionsUsed by the number of
    // PotionType names, and from showPotionsLevel on opens the potion picker, which pauses the
    // game. When help must come first, it shows help and waits 0.1 s before the picker.
    this.spellCircle.ShowActiveNodeOnSpellGem(false);
    this.reviveMenu.SetPotionClickCallback(this.OnRevivePotionValidClick);
    this.reviveMenu.SetPurchaseOpenCallback(this.OnPotionPurchaseOpen);
    this.visionPotion.OnValidClick += this.OnVisionPotionClick;
    this.reviveMenu.OnClose += this.OnReviveCancel;
    int potionCount = System.Enum.GetNames(typeof (PotionType)).Length;
    this.potionsUsed = new bool[potionCount];
    if (this.levelData.levelIndex >= this.levelData.showPotionsLevel)
    {
      if (this.levelData.helpPageShowBeforePotion)
      {
        this.ShowHelp();
        yield return new WaitForSeconds(0.1f);
      }
      if (this.levelData.levelIndex < this.levelData.heartPotionActiveLevel)
        this.heartSelectPotion.Disable();
      this.selectPotionGrid.repositionNow = true;
      this.ShowSelectPotionDialog();
    }
  }

  private void SetPotionHelpPage(PotionType potionType)
  {
    // Maps a potion to its help page; any other type passes an empty page name.
    string helpPage;
    switch (potionType)
    {
      case PotionType.Vision:
        helpPage = "VisionPotion";
        break;
      case PotionType.ReviveStrong:
        helpPage = "ReviveStrongPotion";
        break;
      case PotionType.NoTimer:
        helpPage = "NoTimerPotion";
        break;
      default:
        helpPage = string.Empty;
        break;
    }
    Singleton<HelpMenuManager>.Instance.SetStartPage(helpPage);
  }

  private void OnPotionPurchaseOpen(PotionButton potion, bool open, bool purchased)
  {
    this.SetPotionHelpPage(potion.potionType);
  }

  public void OnVisionPotionClick(PotionButton potion)
  {
    // A click while vision is already on does nothing; the rest runs only if ConsumeOne succeeds.
    if (this.spellCircle.ShowActiveNodeOnSpellGemEnabled)
      return;
    potion.Highlight(false);
    this.SetPotionHelpPage(potion.potionType);
    if (!potion.ConsumeOne())
      return;
    this.spellCircle.ShowActiveNodeOnSpellGem(true);
    AudioController.Play("WhizQueen");
  }

  private void ShowSelectPotionDialog()
  {
    this.Pause(true);
    this.selectPotionDialog.gameObject.SetActive(true);
  }

  public void OnSelectPotionDialogClosed()
  {
    // Closing the picker spends each selected potion straight from the saved counts. Vision shows
    // the next node on the gem, and heart forces every dropped bonus to be a heart.
    this.Pause(false);
    this.selectPotionDialog.gameObject.SetActive(false);
    if (this.visionSelectPotion.Selected)
    {
      this.ConsumePotion(PotionType.Vision);
      this.spellCircle.ShowActiveNodeOnSpellGem(true);
      this.potionsUsed[0] = true;
      AudioController.Play("WhizQueen");
    }
    if (!this.heartSelectPotion.Selected)
      return;
    this.ConsumePotion(PotionType.Heart);
    this.dropBonusHeartForce = true;
    this.potionsUsed[1] = true;
    AudioController.Play("WhizQueen");
  }

  private void ConsumePotion(PotionType potionType)
  {
    // Reads, decrements and writes back the saved count; no lower bound is applied here.
    int potionCount = SingletonPersistent<SaveManager>.Instance.GetPotionCount(potionType);
    --potionCount;
    SingletonPersistent<SaveManager>.Instance.SetPotionCount(potionType, potionCount);
  }

  public void OnRevivePotionValidClick(PotionButton potion)
  {
    // Revive menu handler. ReviveStrong resumes the level timer and revives for the potion's
    // seconds. NoTimer stops the gem timer, blocks the level timer permanently and revives with
    // zero seconds. Both add potionReviveBonusHearts, close the menu and unpause; any other type
    // only logs and returns.
    if (potion.potionType == PotionType.ReviveStrong)
    {
      if (!potion.ConsumeOne())
        return;
      float reviveSeconds = potion.GetReviveSeconds();
      Singleton<MagicFightManager>.Instance.CountdownTimerContinue();
      this.spellCircle.ResetGemCountdownTimer();
      this.ShowHeroRevival(reviveSeconds, this.potionReviveBonusHearts);
      this.potionsUsed[(int) potion.potionType] = true;
    }
    else if (potion.potionType == PotionType.NoTimer)
    {
      if (!potion.ConsumeOne())
        return;
      this.activeSpellGem.CountdownTimerStop();
      Singleton<MagicFightManager>.Instance.CountdownTimerBlockPermanent(SingletonPersistent<Constants>.Instance.GetMagicColor(this.spellCircle.DrawColorId));
      this.ShowHeroRevival(0.0f, this.potionReviveBonusHearts);
      this.potionsUsed[(int) potion.potionType] = true;
    }
    else
    {
      Debug.LogError("OnPotionClick invoked from Invalid potion type " + potion.potionType);
      return;
    }
    this.SetPotionHelpPage(potion.potionType);
    this.reviveMenu.SetActive(false);
    AudioController.Play("WhizQueen");
    this.Pause(false);
  }

  private void InitGems()
  {
    // Builds the lineup. Each gem gets its base shape, an optional initial vertex swap, a colour
    // (only gem 0 may be forced), icon scale, a start slot and an end-of-level slot.
    int length = Mathf.Min(this.levelData.shapes.Count, maxSpellGems);
    this.untransformedSpellShapes = new SpellShape[length];
    this.spellGems = new SpellGem[length];
    this.spellGemMistakes = new int[length];
    if (this.levelData.doDrawingTimes)
      this.drawingTimers = new DrawingTimer[length];
    this.lcGemScore = 0;
    this.spellGemEndPositions = new Vector3[length];
    // Up to four gems use the larger end layout.
    Vector3 endCenter = length <= 4 ? this.spellGemsEndCenterBig : this.spellGemsEndCenter;
    for (int index = 0; index < length; ++index)
    {
      ShapesReader.Shape shape = this.levelData.ShapesReader.GetByName(this.levelData.shapes[index].name);
      // Horizontal offset centred on zero: for 5 gems the offsets are -2, -1, 0, 1, 2.
      float offsetX = index - 0.5f * (length - 1);
      int middleIndex = (int) Mathf.Floor(length / 2f);
      // Depth rank grows away from the middle and alternates sides. For 5 gems the middle is 2, so
      // indices 0 to 4 get 3, 1, 0, 2, 4 and the centre gem sits at the base depth.
      int depthOrder = index < middleIndex ? (middleIndex - index) * 2 - 1 : (index - middleIndex) * 2;
      Vector3 startPosition = this.spellGemsCenter + new Vector3(offsetX * this.spellGemSpacingX, 0.0f, SpriteBase.RandOffsetZ + depthOrder * this.spellGemSpacingZ);
      this.spellGemEndPositions[index] = endCenter + new Vector3(offsetX * this.spellGemEndSpacingX, 0.0f, SpriteBase.RandOffsetZ + depthOrder * this.spellGemEndSpacingZ);
      this.untransformedSpellShapes[index] = new SpellShape(shape.vertices);
      this.activeSpellGem = Singleton<GameManager>.Instance.InstantiateDynamic(this.spellGemPrefab.gameObject, startPosition, Quaternion.identity).GetComponent<SpellGem>();
      this.spellGems[index] = this.activeSpellGem;
      this.activeSpellGem.SpellShape = this.untransformedSpellShapes[index];
      if (this.levelData.doSwapVertices)
      {
        // The swap runs on a copy, so the stored untransformed shape stays unswapped.
        SpellShape spellShape = new SpellShape(this.untransformedSpellShapes[index]);
        this.activeSpellGem.SpellShape = spellShape;
        this.activeSpellGem.SwapVertices(this.levelData.swapVertexBySegment, this.levelData.swapVertexCount, this.levelData.swapVertexSpacing, false);
      }
      this.activeSpellGem.MagicColor = index == 0 && this.levelData.forceUseMagic ? this.levelData.forceUseMagicColor : MagicColor.Gray;
      this.activeSpellGem.SetDrawStage(true);
      this.activeSpellGem.transform.localScale = new Vector3(this.spellGemIconScale, this.spellGemIconScale, this.spellGemIconScale);
      this.spellGems[index].CreateLines(false);
      this.spellGems[index].FlattenSprites(true);
    }
  }

  private void GemPrepState(int gemIndex)
  {
    // Prepares the gem about to be drawn. Explicit rotation and flip change the base shape, then
    // the display turns away from the top node and onto an active panel. Implicit rotation, flip,
    // vertex swap and segment removal then retry up to fixed limits until the gem reports itself
    // transformed, and the choices are stored in the drawing timer when enabled.
    this.activeSpellGem = this.spellGems[gemIndex];
    this.activeSpellGem.FlattenSprites(false);
    bool flippedHorizontally = false;
    bool flippedVertically = false;
    int rotated = 0;
    SpellShape untransformedSpellShape = this.untransformedSpellShapes[gemIndex];
    this.spellGems[gemIndex].SpellShape = untransformedSpellShape;
    if (this.levelData.doRotateExplicit)
    {
      int rotateSteps;
      // Even steps only: with 8 vertex ids the rotation is 0, 2, 4 or 6.
      if (this.levelData.rotateExplicitBy90Degrees)
        rotateSteps = 2 * Random.Range(0, untransformedSpellShape.vertexIdCount / 2);
      else
        rotateSteps = Random.Range(0, untransformedSpellShape.vertexIdCount);
      untransformedSpellShape.Rotate(rotateSteps);
    }
    if (this.levelData.doFlipExplicit && Random.value < this.levelData.flipExplicitChance)
    {
      ReflectDirection direction = Random.value < 0.5f ? ReflectDirection.Horizontal : ReflectDirection.Vertical;
      untransformedSpellShape.Reflect(direction);
    }
    if (this.levelData.doDirectionalSegment)
      this.AddSpellShapeDirectionality(untransformedSpellShape);
    if (this.levelData.avoidTopNode && this.spellCircle.IsPanelActive(0))
      this.AvoidTopNode(this.spellGems[gemIndex]);
    this.ShapeRotateToActivePanel(this.spellGems[gemIndex]);
    if (this.levelData.doRotateImplicit)
    {
      // Up to five random-direction attempts; rotated keeps the last amount applied.
      for (int index = 0; index < 5; ++index)
      {
        int direction = Random.value < 0.5f ? -1 : 1;
        rotated = direction * this.levelData.rotateImplicitCount;
        this.activeSpellGem.RotateImplicit(rotated);
        if (this.activeSpellGem.IsTransformed())
          break;
      }
    }
    if (this.levelData.doFlipImplicit)
    {
      if (Random.value < this.levelData.flipDirectionHorizontalRatio)
      {
        this.activeSpellGem.ReflectImplicit(ReflectDirection.Horizontal);
        flippedHorizontally = true;
      }
      else
      {
        this.activeSpellGem.ReflectImplicit(ReflectDirection.Vertical);
        flippedVertically = true;
      }
      // If the first reflection leaves the gem untransformed, the other axis is applied and the
      // flags then describe only that second axis.
      if (!this.activeSpellGem.IsTransformed())
      {
        ReflectDirection reflectDirection = flippedHorizontally ? ReflectDirection.Vertical : ReflectDirection.Horizontal;
        this.activeSpellGem.ReflectImplicit(reflectDirection);
        flippedVertically = reflectDirection == ReflectDirection.Vertical;
        flippedHorizontally = !flippedVertically;
      }
    }
    if (this.levelData.doSwapVertices)
    {
      // Up to five swap attempts, stopping at the first that leaves the gem transformed.
      for (int index = 0; index < 5; ++index)
      {
        this.activeSpellGem.SwapVertices(this.levelData.swapVertexBySegment, this.levelData.swapVertexCount, this.levelData.swapVertexSpacing, true);
        if (this.activeSpellGem.IsTransformed())
          break;
      }
    }
    // -1 means no segment was picked.
    int hiddenSegment = -1;
    if (this.levelData.doMissingSegment)
    {
      // Directional segments are never removed. If all five random picks land on one, no segment
      // is hidden, but hiddenSegment still holds the last pick.
      for (int index = 0; index < 5; ++index)
      {
        hiddenSegment = Random.Range(0, untransformedSpellShape.SegmentCount);
        if (!this.activeSpellGem.SpellShape.GetSegment(hiddenSegment).directional)
        {
          this.activeSpellGem.RemoveSegmentImplicit(hiddenSegment);
          break;
        }
      }
    }
    if (this.levelData.doHideWhileDrawing)
      this.activeSpellGem.DoHideWhileDrawing = true;
    if (!this.levelData.doDrawingTimes)
      return;
    ShapesReader.Shape shape = this.levelData.ShapesReader.GetByName(this.levelData.shapes[gemIndex].name);
    this.drawingTimers[gemIndex] = new DrawingTimer();
    this.drawingTimers[gemIndex].category = this.levelData.drawTimeCategory;
    this.drawingTimers[gemIndex].shape = shape;
    this.drawingTimers[gemIndex].startQuadrant = this.spellCircle.ActiveQuadrant();
    this.drawingTimers[gemIndex].implicitTransform = this.activeSpellGem.IsTransformed();
    this.drawingTimers[gemIndex].rotated = rotated;
    this.drawingTimers[gemIndex].flippedVertically = flippedVertically;
    this.drawingTimers[gemIndex].flippedHorizontally = flippedHorizontally;
    this.drawingTimers[gemIndex].hiddenSegment = hiddenSegment;
    this.drawingTimers[gemIndex].hideWhileDrawing = this.levelData.doHideWhileDrawing;
    if (!this.levelData.doDirectionalSegment)
      return;
    this.drawingTimers[gemIndex].directionalSegments = this.directionalSegmentStr;
  }

  public bool DrawNextGem()
  {
    // Returns false once every gem is used. Otherwise it prepares the next gem, saves its lineup
    // spot and tweens it to the circle's gem centre at full scale; OnGemStaged takes over when the
    // tween ends.
    if (this.spellGemIndex >= this.spellGems.Length)
      return false;
    this.GemPrepState(this.spellGemIndex);
    this.activeSpellGem.CreateLines(true);
    this.activeSpellGem.CreateSymbols();
    this.lastSpellGemPosition = this.activeSpellGem.transform.position;
    HOTween.To(this.activeSpellGem.transform, this.spellGemMoveTime, new TweenParms().Prop("position", this.spellCircle.GemCenterReferenceTransform.position).Prop("localScale", Vector3.one).Ease(EaseType.EaseInOutCubic).OnComplete(this.OnGemStaged));
    // The swipe hint counts down from the level setting, and a value of zero or less disables it.
    if (this.levelData.swipeHintTimer > 0f)
      this.swipeHintTimer = this.levelData.swipeHintTimer;
    else
      this.swipeHintTimer = 0.0f;
    this.activeShapeDrawnPerfectly = true;
    return true;
  }

  private void OnGemStaged()
  {
    // Runs when the gem arrives. The first gem starts the level countdown with EnemyWon as its
    // expiry, plus optional critical strike, help and forced colour; later gems resume the
    // countdown paused in CompleteGem. In untimed levels each gem also gets its own progress timer
    // unless the level timer is permanently blocked.
    Singleton<EnvironmentManager>.Instance.TransitionGame(EnvironmentManager.GameMode.Draw);
    this.activeSpellGem.BrightenBase();
    if (this.spellGemIndex == 0)
    {
      float levelTime = this.GetLevelTime();
      Singleton<MagicFightManager>.Instance.CountdownTimerStart(levelTime, this.EnemyWon);
      if (this.levelData.doTimedLevel && this.levelData.HasGoal(LevelGoal.FastTime))
        Singleton<MagicFightManager>.Instance.CriticalStrikeEnable(this.GetCriticalStrikeTime());
      if (!this.levelData.helpPageShowBeforePotion)
        this.Invoke(this.ShowHelp, this.showHelpPageDelay);
      if (this.levelData.forceUseMagic)
      {
        this.spellCircle.ConstrainDrawColor = true;
        this.helpForceMagicTimer = this.helpForceMagicDelay;
      }
    }
    else
    {
      Singleton<MagicFightManager>.Instance.CountdownTimerSetActive(true);
      this.spellCircle.ConstrainDrawColor = false;
    }
    this.spellCircle.SpellGem = this.activeSpellGem;
    this.spellCircle.SetStartColor(this.activeSpellGem.MagicColor);
    if (this.levelData.doDrawingTimes)
    {
      this.drawingTimer = this.drawingTimers[this.spellGemIndex];
      this.drawingTimer.BeginDrawing();
    }
    this.activeSpellGem.dotAnimate = SingletonPersistent<LevelData>.Instance.doAnimateSpellGemDots;
    this.activeSpellGem.DotActivated += this.SpellGemDotActivated;
    this.activeSpellGem.CreateDots();
    if (!this.levelData.doTimedLevel && !Singleton<MagicFightManager>.Instance.IsPermanentBlock())
      this.activeSpellGem.CountdownTimerStart(this.levelData.drawProgressTimer, this.DrawProgressTimeout);
    this.DropBonusStartGem();
  }

  private float GetLevelTime()
  {
    // The first gem counts fully and each later gem by drawShapeAttackTimeFraction. Example:
    // levelTimer 60 with 5 gems and fraction 0.5 gives 60/(4×0.5+1) = 20, GetHeroShotTime gives
    // 10, and 20 + 4×10 = 60.
    return this.levelData.levelTimer / ((this.spellGems.Length - 1f) * this.levelData.drawShapeAttackTimeFraction + 1f);
  }

  private float GetHeroShotTime()
  {
    return this.levelData.drawShapeAttackTimeFraction * this.GetLevelTime();
  }

  private float GetCriticalStrikeTime()
  {
    // With the numbers above and fastTimer 40: 60 - 40 + 10 = 30.
    return this.levelData.levelTimer - this.levelData.fastTimer + this.GetHeroShotTime();
  }

  private void ShowHelp()
  {
    // Help shows only when the level asks for it, no help dialog has opened yet, and the attempt
    // count is below showHelpOnLevelAttempt.
    if (!this.levelData.helpPageShowOnStart || this.helpWasActivated || this.levelData.LevelAttempt >= this.showHelpOnLevelAttempt)
      return;
    Singleton<HelpMenuManager>.Instance.ShowHelpPageRestricted(this.levelData.helpPage, this.levelData.helpPageShowOnStartCount);
  }

  public void OnGoalClicked()
  {
    // Finds the clicked goal from the UI camera's last hit collider; a click on anything without a
    // GoalIcon is ignored.
    Collider lastHit = UICamera.lastHit.collider;
    if (lastHit == null)
      return;
    GoalIcon component = lastHit.GetComponent<GoalIcon>();
    if (component == null)
      return;
    Singleton<HelpMenuManager>.Instance.ShowHelpPageRestricted(HelpMenuManager.GetHelpPageName(component.Goal), 1);
  }

  public void OnGoal0Clicked()
  {
    // These handlers index goals directly, so the level must define at least that many goals.
    Singleton<HelpMenuManager>.Instance.ShowHelpPageRestricted(HelpMenuManager.GetHelpPageName(this.levelData.goals[0]), 1);
  }

  public void OnGoal1Clicked()
  {
    Singleton<HelpMenuManager>.Instance.ShowHelpPageRestricted(HelpMenuManager.GetHelpPageName(this.levelData.goals[1]), 1);
  }

  public void OnGoal2Clicked()
  {
    Singleton<HelpMenuManager>.Instance.ShowHelpPageRestricted(HelpMenuManager.GetHelpPageName(this.levelData.goals[2]), 1);
  }

  private void SpellGemDotActivated(int dotIndex)
  {
    AudioController.Play("Ping");
    this.spellCircle.BoostNode(dotIndex, false);
  }

  private void ShapeRotateToActivePanel(SpellGem spellGem)
  {
    // Turns the display two steps at a time in a random direction until a vertex sits on an active
    // panel. It checks before each turn and makes at most vertexIdCount/2 checks, 4 for 8 ids,
    // logging an error if no check succeeds.
    if (!this.spellCircle.HasActivePanel())
      return;
    int step = Random.value < 0.5f ? -2 : 2;
    int maxTries = spellGem.SpellShape.vertexIdCount / 2;
    bool foundActivePanel = false;
    for (int index = 0; index < maxTries; ++index)
    {
      if (this.spellCircle.ShapeHasActivePanelVertex(spellGem.SpellShape))
      {
        foundActivePanel = true;
        break;
      }
      spellGem.RotateDisplayAndBase(step);
    }
    if (foundActivePanel)
      return;
    Debug.LogError("Could not rotate shape to active panel, even though there is at least one active panel.");
  }

  private void AvoidTopNode(SpellGem spellGem)
  {
    // Walks backwards from vertex 0 (0, L-1, L-2, ...) to the first vertex the shape does not use,
    // then rotates by the number of steps walked. Nothing turns when vertex 0 is free or every
    // vertex is used. Example with L = 8, vertices 0 and 7 used and 6 free: it turns by 2.
    int vertexId = 0;
    bool[] vertexMask = spellGem.SpellShape.GetVertexMask();
    for (int index1 = 0; index1 < vertexMask.Length; ++index1)
    {
      int index2 = (vertexId + vertexMask.Length - index1) % vertexMask.Length;
      if (!vertexMask[index2])
      {
        if (index1 > 0)
          spellGem.RotateDisplayAndBase(index1);
        break;
      }
    }
  }

  private void AddSpellShapeDirectionality(SpellShape spellShape)
  {
    // Half the time reverses the shape. It then shuffles all segment ids and marks the first
    // min(directionalSegmentMax, SegmentCount) as directional. Example: reversed shape, max 2,
    // shuffle starting 3, 1 gives "-3,-1".
    int sign = 1;
    if (Random.value < 0.5f)
    {
      spellShape.ReverseDirection();
      sign = -1;
    }
    StringBuilder stringBuilder = new StringBuilder();
    int directionalCount = Mathf.Min(this.levelData.directionalSegmentMax, spellShape.SegmentCount);
    int[] segmentIds = new int[spellShape.SegmentCount];
    for (int index = 0; index < spellShape.SegmentCount; ++index)
      segmentIds[index] = index;
    ListExtension.Shuffle<int>(segmentIds);
    for (int index = 0; index < directionalCount; ++index)
    {
      int segmentId = segmentIds[index];
      if (index > 0)
        stringBuilder.Append(',');
      stringBuilder.Append(sign * segmentId);
      spellShape.SetDirectional(segmentId, true);
    }
    this.directionalSegmentStr = stringBuilder.ToString();
  }

  private void OnSpellCircleBlocking(int vertexIndex, int panelId, Vector3 startPosition)
  {
    // Acts only in timed levels, and only when the vertex index beats the last one recorded for
    // that panel. If panel 2 last blocked at vertex 3, vertex 3 is ignored and vertex 4 blocks the
    // level timer for fireUpgradeTimer seconds.
    if (!this.levelData.doTimedLevel || this.blockLastVertexId[panelId] >= vertexIndex)
      return;
    this.blockLastVertexId[panelId] = vertexIndex;
    AudioController.Play("FireBlock");
    Singleton<MagicFightManager>.Instance.CountdownTimerBlock(this.fireUpgradeTimer, SingletonPersistent<Constants>.Instance.GetMagicColor(this.spellCircle.DrawColorId));
  }

  public void OnDrawingStarted()
  {
    if (this.levelData.doHideWhileDrawing)
      this.activeSpellGem.SetLinesVisible(false);
    Singleton<MagicFightManager>.Instance.SetSideMagicColor(FightSide.Left, this.spellCircle.DrawColorId);
    // In untimed levels, the first red stroke extends the gem timer by fireUpgradeTimer;
    // fireTimerUpgraded then stops further extensions.
    if (!this.levelData.doTimedLevel && !this.fireTimerUpgraded && this.spellCircle.DrawColorId == MagicColor.Red)
    {
      this.activeSpellGem.CountdownTimerAddFraction(this.fireUpgradeTimer);
      this.fireTimerUpgraded = true;
    }
    this.HelpForceMagicStop();
  }

  public IEnumerator ShowRecordingIndicator(WWW w)
  {
    // Shows an indicator while the upload request runs. Afterwards it shows the error marker
    // unless the request finished without error and answered exactly "ok".
    GameObject indicator = this.InstantiateDynamic(this.recordingPrefabs.indicator);
    yield return w;
    Object.Destroy(indicator);
    if (!string.IsNullOrEmpty(w.error) || w.text != "ok")
      this.InstantiateDynamic(this.recordingPrefabs.errored);
    else
      this.InstantiateDynamic(this.recordingPrefabs.saved);
  }

  public void OnDrawingEnded(bool shapeMatch)
  {
    // Called by the circle when a stroke ends. A mismatch clears both perfection flags. A match
    // updates the counters, counting the shape as perfect only if this gem had no earlier miss,
    // stops the gem timer and starts CompleteGem.
    if (this.levelData.doHideWhileDrawing)
      this.activeSpellGem.SetLinesVisible(true);
    if (this.levelData.doDrawingTimes)
    {
      if (!shapeMatch)
      {
        this.drawingTimer.FailedAttempt();
      }
      else
      {
        WWW www = this.drawingTimer.CompleteDrawing();
        this.StartCoroutine(this.ShowRecordingIndicator(www));
      }
    }
    // Marked on every attempt, match or not, under the gem's colour.
    this.magicTypeUsed[(int) this.activeSpellGem.MagicColor] = true;
    if (!shapeMatch)
    {
      this.isPerfectDrawing = false;
      this.activeShapeDrawnPerfectly = false;
    }
    else
    {
      if (this.activeShapeDrawnPerfectly)
        ++this.shapesDrawnPerfectly;
      ++this.shapesDrawn;
      this.segmentsDrawn += this.activeSpellGem.SpellShape.SegmentCount;
      this.activeSpellGem.CountdownTimerStop();
      this.StartCoroutine(this.CompleteGem());
    }
  }

  private void OnSpellCircleWrongNode(bool isWrong)
  {
    // A wrong node commits the player, so leaving later costs a life. In untimed levels without a
    // permanent block, each mistake also fires an enemy shot and restarts the gem timer.
    Singleton<EnvironmentManager>.Instance.ShowError(isWrong);
    if (isWrong)
    {
      this.playerCommittedToLevel = true;
      this.spellGemMistakes[this.spellGemIndex]++;
    }
    if (this.levelData.doTimedLevel || !isWrong || Singleton<MagicFightManager>.Instance.IsPermanentBlock())
      return;
    this.StartCoroutine(Singleton<MagicFightManager>.Instance.ShootMagic(false, 0.0f, 0.0f, 0.0f, false, false));
    this.spellCircle.ResetGemCountdownTimer();
  }

  private IEnumerator CompleteGem()
  {
    // Decides before any yield whether this was the last gem. Gray strokes give no points and no
    // shot, and red uses the fire reward. The level timer is blocked over the pause, the gem move
    // and a margin, then the gem is revealed and counted.
    this.isGameOver = this.spellGemIndex >= this.spellGems.Length - 1;
    float addTime = this.GetHeroShotTime();
    float addPoints = this.levelData.heroLifePointsReward;
    if (this.spellCircle.DrawColorId == MagicColor.Gray)
      addPoints = 0.0f;
    else if (this.spellCircle.DrawColorId == MagicColor.Red)
      addPoints = this.levelData.heroLifePointsRewardFire;
    this.SwipeHintStop();
    Singleton<MagicFightManager>.Instance.CountdownTimerSetActive(false);
    if (addPoints > 0f)
    {
      this.StartCoroutine(Singleton<MagicFightManager>.Instance.ShootMagic(true, 0.0f, addTime, addPoints, false, true));
      yield return new WaitForSeconds(this.gemCompleteShootTime);
    }
    // With the defaults: 1 + 2 + 0.5 = 3.5 s.
    float blockTime = this.gemCompletePauseTime + this.spellGemMoveTime + this.completeGemBlockTimer;
    Singleton<MagicFightManager>.Instance.CountdownTimerBlock(blockTime, SingletonPersistent<Constants>.Instance.GetMagicColor(this.spellCircle.DrawColorId));
    yield return new WaitForSeconds(this.gemCompletePauseTime);
    Color gemColor = MultiplyColor(this.gemRevealBoostColor, SingletonPersistent<Constants>.Instance.GetMagicColor(this.activeSpellGem.MagicColor));
    Vector3 revealPosition = this.activeSpellGem.transform.position + new Vector3(0.0f, 0.0f, this.gemRevealPrefabOffsetZ);
    GemReveal gemReveal = Singleton<GameManager>.Instance.InstantiateDynamic(this.gemRevealPrefab, revealPosition, Quaternion.identity).GetComponent<GemReveal>();
    gemReveal.DoReveal(gemColor);
    this.activeSpellGem.BoostLinesAndFlare();
    ++this.lcGemScore;
    this.heroWon = this.lcGemScore == this.spellGems.Length;
    this.TransitionToFight();
  }

  private void EnemyWon()
  {
    // The circle is paused through Invoke rather than directly, and after enemyWonShotDelay the
    // hero is either revived or shown the revive menu.
    this.Invoke(this.DelayPauseSpellCircle, 0.0f);
    this.Invoke(this.EnemyWonDelayed, this.enemyWonShotDelay);
  }

  private void DelayPauseSpellCircle()
  {
    this.spellCircle.OnPause(true);
  }

  private void EnemyWonDelayed()
  {
    // Levels below maxAutoReviveLevel revive for free whatever autoReviveCount holds, and the
    // count is decremented on this path either way; otherwise the revive menu opens and pauses.
    if (this.autoReviveCount > 0 || SingletonPersistent<StageData>.Instance.CurrentLevelIndex < this.levelData.maxAutoReviveLevel)
    {
      --this.autoReviveCount;
      Singleton<MagicFightManager>.Instance.CountdownTimerContinue();
      if (!this.levelData.doTimedLevel)
        this.spellCircle.ResetGemCountdownTimer();
      this.SpellCircle.OnPause(false);
      this.ShowHeroRevival(this.autoReviveDuration, 0);
    }
    else
    {
      this.reviveMenu.SetActive(true);
      this.Pause(true);
    }
  }

  private void ShowHeroRevival(float reviveSeconds, int bonusLifePoints)
  {
    // Revival heals the level's base reward plus any bonus hearts.
    float amount = this.levelData.heroLifePointsReward + bonusLifePoints;
    this.StartCoroutine(Singleton<MagicFightManager>.Instance.ShootMagic(true, 0.0f, reviveSeconds, amount, true, true));
  }

  private void DrawProgressTimeout()
  {
    // A progress timeout counts like a mistake: it restarts the timer, commits the player, fires
    // an enemy shot and adds to the gem's mistakes.
    this.spellCircle.ResetGemCountdownTimer();
    this.playerCommittedToLevel = true;
    this.StartCoroutine(Singleton<MagicFightManager>.Instance.ShootMagic(false, 0.0f, 0.0f, 0.0f, false, false));
    this.spellGemMistakes[this.spellGemIndex]++;
  }

  private void OnReviveCancel()
  {
    // Declining revival ends the level as a loss. It resumes time, stops drawing and hints, and
    // marks gems as lost starting one before spellGemIndex, or from 0 when still on the first gem.
    this.Pause(false);
    this.heroWon = false;
    this.isGameOver = true;
    this.isPerfectDrawing = false;
    this.spellCircle.DrawSegmentsFinish(false);
    this.SwipeHintStop();
    this.TransitionToFight();
    AudioController.Play("DrawTimeout");
    int firstLostIndex = Mathf.Max(0, this.spellGemIndex - 1);
    for (int index = firstLostIndex; index < this.spellGems.Length; ++index)
      this.spellGems[index].LostGem();
  }

  private void TransitionToFight()
  {
    // Advances spellGemIndex first. On the final step it mutes the circle and switches to fight
    // mode, and a timed-level loss adds a final enemy shot.
    this.activeSpellGem.ClearSymbols(true);
    ++this.spellGemIndex;
    this.activeSpellGem.DimLines(1f);
    this.activeSpellGem.transform.position += new Vector3(0.0f, 100f, 0.0f);
    if (this.isGameOver)
    {
      this.spellCircle.MuteCircle();
      Singleton<EnvironmentManager>.Instance.TransitionGame(EnvironmentManager.GameMode.Fight);
      if (!this.heroWon && this.levelData.doTimedLevel)
        this.StartCoroutine(Singleton<MagicFightManager>.Instance.ShootMagic(false, 0.0f, 0.0f, 0.0f, false, false));
    }
    this.StartCoroutine(this.GemReturnToLineup(this.activeSpellGem));
  }

  private IEnumerator GemReturnToLineup(SpellGem completeGem)
  {
    // After spellGemReturnDelay, restores the gem's saved lineup spot and icon scale, then
    // continues with the next gem or the result sequence.
    yield return new WaitForSeconds(this.spellGemReturnDelay);
    this.activeSpellGem.transform.position = this.lastSpellGemPosition;
    this.activeSpellGem.transform.localScale = new Vector3(this.spellGemIconScale, this.spellGemIconScale, this.spellGemIconScale);
    this.activeSpellGem.BoostLinesAndFlare();
    if (this.isGameOver)
      this.StartCoroutine(this.DrawLevelComplete());
    else
      this.DrawNextGem();
  }

  public IEnumerator DrawLevelComplete()
  {
    // On a win, gems tween to their end slots and replay their recorded drawings together, each
    // shooting when its playback ends. On a loss, gems are hidden and the panel opens straight
    // away.
    if (this.levelData.testLevelComplete)
      Singleton<MagicFightManager>.Instance.SetMagicBalance(0.2f);
    this.visionPotion.gameObject.SetActive(false);
    if (Constants.IsInEditor)
      Debug.Log(string.Format("Level times: {0} (time excluding blocking), {1} (time with blocking)", Singleton<MagicFightManager>.Instance.GetTimeWithoutBlocking(), Singleton<MagicFightManager>.Instance.GetTotalTime()));
    for (int index = 0; index < this.spellGems.Length; ++index)
    {
      if (this.heroWon)
        HOTween.To(this.spellGems[index].transform, this.lcSpellGemMoveTime, new TweenParms().Prop("position", this.spellGemEndPositions[index]).Prop("localScale", Vector3.one).Ease(EaseType.EaseInOutCubic));
      else
        this.spellGems[index].gameObject.SetActive(false);
    }
    yield return new WaitForSeconds(this.lcGemPlaybackDelay);
    AudioController.Play("Suck");
    SingletonPersistent<MusicManager>.Instance.PlayFightStinger(this.heroWon);
    if (this.heroWon)
    {
      // The longest recording sets the playback speed for all gems.
      float maxTotalTime = 0.0f;
      for (int index = 0; index < this.spellGems.Length; ++index)
      {
        this.spellGems[index].spellGemTimes.startTimeAtFirstEvent = true;
        float totalTime = this.spellGems[index].spellGemTimes.TotalTime();
        if (totalTime > maxTotalTime)
          maxTotalTime = totalTime;
      }
      float hitFraction;
      // Example: balance 0.3 with 5 gems gives (1 - 0.3 - 0.05)/4 = 0.1625 per hit; a single gem
      // gets 1 - 0.3 + 0.2 = 0.9.
      if (this.spellGems.Length > 1)
        hitFraction = (1f - Singleton<MagicFightManager>.Instance.GetMagicBalance() - 0.05f) / (this.spellGems.Length - 1);
      else
        hitFraction = 1f - Singleton<MagicFightManager>.Instance.GetMagicBalance() + 0.2f;
      // Recordings longer than lcGemPlaybackMax are sped up. 10 s against a max of 5 gives 2, so
      // every playback ends within 5 s; the floor keeps the later division away from zero.
      float playbackTimeMult = maxTotalTime > this.lcGemPlaybackMax ? maxTotalTime / this.lcGemPlaybackMax : 1f;
      playbackTimeMult = Mathf.Max(playbackTimeMult, 0.0001f);
      this.lcGemHeroIndex = 0;
      for (int index = 0; index < this.spellGems.Length; ++index)
        this.spellGems[index].spellGemTimes.SetTime(0.0f);
      for (int index = 0; index < this.spellGems.Length; ++index)
      {
        this.spellGems[index].spellGemTimes.PlaybackTimeMult = playbackTimeMult;
        this.spellGems[index].spellGemTimes.Play();
        float totalTime = this.spellGems[index].spellGemTimes.TotalTime();
        this.StartCoroutine(this.LCGemPlaybackFinished(this.spellGems[index], totalTime / playbackTimeMult, hitFraction));
      }
      Singleton<MagicFightManager>.Instance.StartHeroCasting();
    }
    else
      this.StartCoroutine(this.ActivateLCPanel());
  }

  private IEnumerator LCGemPlaybackFinished(SpellGem gem, float delayTime, float hitFraction)
  {
    // Waits out the scaled playback, fires a hero shot in the gem's colour, then counts it. The
    // shot that brings lcGemHeroIndex up to lcGemScore opens the panel after lcLastShotHitDelay.
    yield return new WaitForSeconds(delayTime);
    AudioController.Play("WhizQueen");
    Singleton<MagicFightManager>.Instance.SetSideMagicColor(FightSide.Left, gem.MagicColor);
    this.StartCoroutine(Singleton<MagicFightManager>.Instance.ShootMagic(true, hitFraction, 0.0f, 0.0f, false, false));
    yield return new WaitForSeconds(this.lcGemDisappearDelay);
    gem.CreateSymbols();
    ++this.lcGemHeroIndex;
    if (this.lcGemHeroIndex == this.lcGemScore)
    {
      yield return new WaitForSeconds(this.lcLastShotHitDelay);
      this.StartCoroutine(this.ActivateLCPanel());
    }
  }

  private void TestLevelComplete()
  {
    // Gives gems random colours and recorded star events and marks a win. This needs at least as
    // many gems as lcChimePitches has entries.
    for (int index = 0; index < this.lcChimePitches.Length; ++index)
    {
      this.spellGems[index].MagicColor = (MagicColor) Random.Range(0, 5);
      if (Random.value >= 0f)
      {
        this.spellGems[index].spellGemTimes.RecordStarEvents(1.5f + 0.4f * index + 1.5f * Random.value, this.spellGems[index].MagicColor);
        ++this.lcGemScore;
      }
      else
      {
        this.spellGems[index].LostGem();
        this.spellGems[index].spellGemTimes.RecordEndIncorrectDrawing();
      }
      this.spellGems[index].spellGemTimes.SetTime(0.0f);
      this.spellGems[index].spellGemTimes.SetTime(this.spellGems[index].spellGemTimes.TotalTime());
    }
    this.spellGemIndex = this.spellGems.Length;
    this.heroWon = true;
    this.isGameOver = true;
  }

  private void DrawTimeSparklesSetActive(bool active)
  {
    // Creates the sparkle effect on first use. Activation tints it with the enemy colour ×10 and
    // tints its ignite child with the gem colour, then starts a single looping chime; deactivation
    // stops both.
    if (this.drawTimeSparkles == null)
      this.drawTimeSparkles = Singleton<GameManager>.Instance.InstantiateDynamic(this.DrawTimeSparklePrefab).GetComponent<ParticleSystem>();
    if (active)
    {
      ParticleSystem.MainModule sparklesMain = this.drawTimeSparkles.main;
      sparklesMain.startColor = MultiplyColor(10f, SingletonPersistent<Constants>.Instance.GetColor(SingletonPersistent<LevelData>.Instance.enemyColor));
      ParticleSystem.MainModule igniteMain = this.drawTimeSparkles.transform.Find("DrawTimeIgnite").GetComponent<ParticleSystem>().main;
      igniteMain.startColor = this.activeSpellGem.GemColor;
      this.drawTimeSparkles.Play();
      if (this.chimesAudioObject == null)
        this.chimesAudioObject = AudioController.Play("ChimesFlangeLoop");
    }
    else
    {
      this.drawTimeSparkles.Stop();
      if (this.chimesAudioObject == null)
        return;
      this.chimesAudioObject.Stop();
      this.chimesAudioObject = null;
    }
  }

  private void SwipeHintStart()
  {
    // Builds a path over circle nodes: the first segment's start, then each segment's end, so n
    // segments give n+1 waypoints pushed by swipeHintOffsetZ. The path follows the shape only when
    // each segment begins where the previous one ended.
    if (this.activeSpellGem == null)
    {
      Debug.LogError("SpellGem is not initialized. Disabling SwipeHint.");
      return;
    }
    if (this.swipeHint == null)
      this.swipeHint = Singleton<GameManager>.Instance.InstantiateDynamic(this.swipeHintPrefab).GetComponent<SwipeHint>();
    this.swipeHint.gameObject.SetActive(true);
    int segmentCount = this.activeSpellGem.SpellShape.SegmentCount;
    int length = segmentCount + 1;
    Vector3[] vector3Array = new Vector3[length];
    for (int index = 0; index < segmentCount; ++index)
    {
      SpellShapeSegment segment = this.activeSpellGem.SpellShape.GetSegment(index);
      if (index == 0)
        vector3Array[index] = this.spellCircle.ChildNodePositions[segment.begin] + new Vector3(0.0f, 0.0f, this.swipeHintOffsetZ);
      vector3Array[index + 1] = this.spellCircle.ChildNodePositions[segment.end] + new Vector3(0.0f, 0.0f, this.swipeHintOffsetZ);
    }
    this.swipeHint.waypoints = vector3Array;
    this.swipeHint.Play();
  }

  private void SwipeHintStop()
  {
    this.swipeHintTimer = 0.0f;
    if (this.swipeHint != null)
      this.swipeHint.gameObject.SetActive(false);
    this.HelpForceMagicStop();
  }

  private void HelpForceMagicStop()
  {
    this.helpForceMagicTimer = 0.0f;
    this.helpForceMagicLabel.SetActive(false);
  }

  public void SetActive(bool active)
  {
    // Start calls this with false before any gem is staged.
    this.spellCircle = this.SpellCircle;
    if (this.spellCircle != null)
      this.spellCircle.SetActive(active);
    this.DrawTimeSparklesSetActive(active);
    this.isActive = active;
  }

  private void OnApplicationPause(bool pause)
  {
    // Going to the background opens the pause menu, unless the level is over or a pause is already
    // held.
    if (this.isGameOver || !pause || this.pauseStack != 0)
      return;
    this.pauseMenuPanel.OnPauseClick();
  }

  private void OnPauseMenu(bool pause)
  {
    this.Pause(pause);
    this.lives.gameObject.SetActive(pause);
  }

  private void Pause(bool pause)
  {
    // Only the 0→1 and 1→0 transitions act: they hide or show the active gem (while active), pause
    // the circle and music, and set Time.timeScale to 0 or 1. A pause to 2 or an unpause back to 1
    // only changes the count, and an unpause below 0 is logged and clamped.
    this.pauseStack += !pause ? -1 : 1;
    if (this.pauseStack < 0)
    {
      Debug.LogError("Unpausing invoked when already unpaused");
      this.pauseStack = 0;
    }
    else
    {
      if (this.pauseStack > 1 || this.pauseStack == 1 && !pause)
        return;
      if (this.isActive)
        this.activeSpellGem.gameObject.SetActive(!pause);
      this.SpellCircle.OnPause(pause);
      if (pause)
        AudioController.PauseMusic(0.0f);
      else
        AudioController.UnpauseMusic(0.0f);
      // With time scale 0, WaitForSeconds coroutines and the Update timers driven by deltaTime
      // also stop.
      Time.timeScale = !pause ? 1f : 0.0f;
    }
  }

  public void UnPauseAbsolute()
  {
    // Pops every pending pause, used before scene loads so time is running again.
    while (this.pauseStack > 0)
      this.Pause(false);
  }

  private void OnHelpDialogActivated(bool helpOn)
  {
    // Any help dialog, even one already closed, blocks the automatic start help. Opening pushes a
    // pause; closing pops it through Invoke rather than in this callback.
    this.helpWasActivated = true;
    if (helpOn)
      this.Pause(helpOn);
    else
      this.Invoke(this.UnPauseDelay, 0.0f);
  }

  private void UnPauseDelay()
  {
    this.Pause(false);
  }

  public void ShopStarted()
  {
    // The shop's pause hook is attached only once this is called.
    Singleton<Shop>.Instance.onShopActivated += this.OnShopActivated;
  }

  private void OnShopActivated(bool shopOn)
  {
    this.Pause(shopOn);
  }

  private void GoalsStart()
  {
    // Binds goal icons named Goal0, Goal1 and so on under goalIconParent to the level goals with
    // their saved star state. A missing icon leaves a null slot and logs an error.
    SavedLevelStars currentLevelStars = SingletonPersistent<StageData>.Instance.CurrentLevelStars;
    this.goalIcons = new GoalIcon[this.levelData.goals.Length];
    for (int index = 0; index < this.levelData.goals.Length; ++index)
    {
      LevelGoal goal = this.levelData.goals[index];
      string name = "Goal" + index;
      Transform child = this.goalIconParent.Find(name);
      if (child != null)
      {
        this.goalIcons[index] = child.GetComponent<GoalIcon>();
        bool isStar = currentLevelStars.GetStar(index);
        this.goalIcons[index].Initialize(goal, isStar);
      }
      else
        Debug.LogError("Could not find goal icon " + name);
    }
    this.magicTypeUsed = new bool[System.Enum.GetNames(typeof (MagicColor)).Length];
    for (int index = 0; index < this.magicTypeUsed.Length; ++index)
      this.magicTypeUsed[index] = false;
  }

  private IEnumerator ActivateLCPanel()
  {
    // Result sequence: it ends the duel, resolves each goal against saved stars, and pays new-star
    // coins and boss rewards. It updates achievements, analytics and lives, waits for the goal
    // icons to move, shows the end buttons, then reveals each newly met star in turn with spark,
    // chime and reveal effect.
    Singleton<MagicFightManager>.Instance.EndDuel(this.heroWon);
    this.lcGoalEndParent = this.lcPanel.Find("GoalEndPositions");
    this.lcStarParent = this.lcPanel.Find("BigStars");
    this.lcStarSpark = this.lcStarParent.Find("StarSpark").GetComponent<ParticleSystem>();
    this.lcNextButtonTransform = this.lcPanel.Find("BottomAnchor/Buttons/NextButton");
    this.lcRetryButtonTransform = this.lcPanel.Find("BottomAnchor/Buttons/RetryButton");
    this.achievementButtonTransform.gameObject.SetActive(true);
    this.lcPanel.gameObject.SetActive(true);
    this.pauseMenuPanel.gameObject.SetActive(false);
    this.lcGoalEndParent.gameObject.SetActive(false);
    this.lcStarSpark.gameObject.SetActive(false);
    this.lives.gameObject.SetActive(true);
    this.bossButton.gameObject.SetActive(false);
    this.rewardGemButton.gameObject.SetActive(false);
    this.advertiseButton.gameObject.SetActive(false);
    this.timedGiftButton.gameObject.SetActive(false);
    this.lcFBShareButton.SetActive(false);
    this.lcSpecialOfferButton.SetActive(false);
    this.lcWinnerTransform.gameObject.SetActive(this.heroWon);
    this.fbShareDialog.gameObject.SetActive(false);
    SavedLevelStars savedLevelStars = SingletonPersistent<StageData>.Instance.CurrentLevelStars;
    this.lcLevelLabel.text = SingletonPersistent<LevelData>.Instance.LevelFullName;
    int goalCount = this.levelData.goals.Length;
    bool[] wasGoalMet = new bool[goalCount];
    UISprite[] starSprites = new UISprite[goalCount];
    // Chime pitch index: stars saved earlier but not met now advance it first, then each revealed
    // star takes the next entry.
    int chimeBaseIndex = 2;
    int newCoins = 0;
    int starCount = 0;
    bool atLeastOneGoalMet = false;
    bool wasAnyGoalMet = false;
    bool wasAllGoalsMet = true;
    bool allGoalsMet = true;
    int levelIndex = SingletonPersistent<StageData>.Instance.CurrentLevelIndex;
    bool isBossLevel = SingletonPersistent<StageData>.Instance.IsBossLevel(levelIndex);
    int nextBossLevelIndex = SingletonPersistent<StageData>.Instance.GetNextBossLevelIndex(levelIndex);
    bool bossWasLocked = nextBossLevelIndex >= 0 && SingletonPersistent<StageData>.Instance.IsLevelLocked(nextBossLevelIndex);
    int goalCoinReward = this.GetGoalCoinReward();
    for (int index = 0; index < goalCount; ++index)
    {
      starSprites[index] = this.GetChild("Star" + index + "/Icon", this.lcStarParent).GetComponent<UISprite>();
      bool goalMet = this.heroWon && this.IsGoalMet(index);
      // A goal counts towards allGoalsMet if it is met now or was saved earlier.
      allGoalsMet = allGoalsMet && (goalMet || savedLevelStars.GetStar(index));
      wasGoalMet[index] = savedLevelStars.GetStar(index);
      wasAnyGoalMet = wasAnyGoalMet || wasGoalMet[index];
      wasAllGoalsMet = wasAllGoalsMet && wasGoalMet[index];
      this.goalIcons[index].EnableBackground(true, goalMet);
      if (!goalMet && wasGoalMet[index])
      {
        starSprites[index].spriteName = "BigStarFull";
        ++chimeBaseIndex;
      }
      if (goalMet)
        ++starCount;
      // Coins and the saved star are granted only the first time a goal is met.
      if (goalMet && !wasGoalMet[index])
      {
        newCoins += goalCoinReward;
        savedLevelStars.SetStar(index, true);
        SingletonPersistent<SaveManager>.Instance.SetLevelStars(SingletonPersistent<StageData>.Instance.stageIndex, SingletonPersistent<StageData>.Instance.CurrentLevelIndex, savedLevelStars);
      }
      if (goalMet)
        atLeastOneGoalMet = true;
      Transform goalEnd = this.GetChild("Goal" + index, this.lcGoalEndParent);
      if (goalEnd != null)
        HOTween.To(this.goalIcons[index].transform, this.lcGoalMoveDuration + 0.1f * index, new TweenParms().Prop("position", goalEnd.position).Prop("localScale", goalEnd.localScale).Ease(EaseType.EaseInOutCubic));
    }
    bool isFirstWin = this.heroWon && !wasAnyGoalMet;
    Singleton<ScoreManager>.Instance.Show();
    bool firstTimeAllGoalsMet = allGoalsMet && !wasAllGoalsMet;
    // A boss level pays one gem the first time all its goals are complete.
    if (firstTimeAllGoalsMet && isBossLevel)
      DBManager.IncreaseFunds("gems", 1);
    this.UpdateAchievements();
    this.UpdateStageStarCount();
    if (SingletonPersistent<StageData>.Instance.IsScoringLevel && newCoins > 0)
    {
      DBManager.IncreaseFunds("coins", newCoins);
      SingletonPersistent<StageData>.Instance.Save();
    }
    this.AddLevelAnalytics(starCount);
    if (!this.heroWon)
      this.lives.LoseLife();
    yield return new WaitForSeconds(this.lcGoalMoveDuration);
    // Comparing the boss lock state from before the stars were saved with the state now detects a
    // new unlock.
    bool newBossUnlocked = nextBossLevelIndex >= 0 && bossWasLocked && !SingletonPersistent<StageData>.Instance.IsLevelLocked(nextBossLevelIndex);
    bool anyGoalMet = atLeastOneGoalMet || wasAnyGoalMet;
    Singleton<MagicFightManager>.Instance.HeartEnable(false);
    this.ShowFinishLCButtons(isFirstWin, anyGoalMet, firstTimeAllGoalsMet, newBossUnlocked, nextBossLevelIndex, starCount);
    if (atLeastOneGoalMet)
      this.lcStarSpark.gameObject.SetActive(true);
    for (int index = 0; index < goalCount; ++index)
    {
      if (!this.heroWon || !this.IsGoalMet(index))
        continue;
      starSprites[index].spriteName = "BigStarFull";
      if (!wasGoalMet[index])
      {
        if (this.levelData.doTimedLevel)
          Singleton<ScoreManager>.Instance.AddToCoinsWithLabel(goalCoinReward, this.goalIcons[index].transform);
        else
          Singleton<ScoreManager>.Instance.AddToCoinsWithLabel(goalCoinReward, starSprites[index].transform);
      }
      // Angles the spark around the middle icon: with 3 icons the middle index is 1, giving -170,
      // -180 and -190 degrees for goals 0, 1 and 2.
      float sparkRotationY = -10f * (index - Mathf.Floor(this.goalIconParent.childCount / 2f)) - 180f;
      this.lcStarSpark.transform.localRotation = Quaternion.Euler(0.0f, sparkRotationY, 0.0f);
      this.lcStarSpark.transform.position = starSprites[index].transform.position + new Vector3(0.0f, 0.0f, -1f);
      this.lcStarSpark.Play();
      AudioObject audioObject = AudioController.Play("Chime_Eb");
      if (audioObject == null)
        Debug.LogError("Unexpected null audioObject");
      else if (audioObject.GetComponent<AudioSource>() == null)
        Debug.LogError("Unexpected null audioObject.audio");
      else
        audioObject.GetComponent<AudioSource>().pitch = Mathf.Pow(2f, this.lcChimePitches[chimeBaseIndex] / 12f);
      ++chimeBaseIndex;
      GemReveal starReveal = Singleton<GameManager>.Instance.InstantiateDynamic(this.StarRevealPrefab, starSprites[index].transform.position + new Vector3(0.0f, 0.0f, -2f), Quaternion.identity).GetComponent<GemReveal>();
      starReveal.DoReveal(SingletonPersistent<Constants>.Instance.GetMagicColor(MagicColor.Yellow));
      yield return new WaitForSeconds(this.lcGoalStarRevealDuration);
    }
    this.lcStarSpark.Stop();
    if (this.heroWon && SingletonPersistent<PlayerData>.Instance.IsValidAge && SingletonPersistent<LevelData>.Instance.levelIndex >= SingletonPersistent<LevelData>.Instance.askForRatingLevel && UniRate.Instance.ShouldPromptForRating())
      UniRate.Instance.PromptIfNetworkAvailable();
  }

  private int GetGoalCoinReward()
  {
    // The per-goal coin reward, one higher with a particular purchase; coin drops pay the same
    // amount.
    int coinReward = SingletonPersistent<LevelData>.Instance.goalCoinReward;
    if (DBManager.isPurchased("CharmedSash"))
      ++coinReward;
    return coinReward;
  }

  private void AddLevelAnalytics(int starCount)
  {
    if (!SingletonPersistent<SaveManager>.Instance.IsAnalyticsEnabled || !this.doAnalytics)
      return;
    // The reported potion is the last used type by index, "Multiple" when more than one was used,
    // and "None" when none was used.
    string potionName = "None";
    int potionsUsedCount = 0;
    for (int index = 0; index < this.potionsUsed.Length; ++index)
    {
      if (this.potionsUsed[index])
      {
        potionName = System.Enum.GetName(typeof (PotionType), (PotionType) index);
        ++potionsUsedCount;
      }
    }
    if (potionsUsedCount > 1)
      potionName = "Multiple";
    UnityEngine.Analytics.Analytics.CustomEvent("LevelEnd", new Dictionary<string, object>()
    {
      {
        "levelName",
        SingletonPersistent<LevelData>.Instance.LevelFullName
      },
      {
        "complete",
        this.heroWon
      },
      {
        "stars",
        starCount
      },
      {
        "potion",
        potionName
      }
    });
  }

  private void UpdateAchievements()
  {
    // Adds this level's counters to the cloud totals, counts one play, saves, and reports
    // progress.
    CloudOnce.CloudVariables.totalSegmentsDrawn += this.segmentsDrawn;
    CloudOnce.CloudVariables.totalShapesDrawn += this.shapesDrawn;
    CloudOnce.CloudVariables.totalShapesDrawnPerfectly += this.shapesDrawnPerfectly;
    CloudOnce.CloudVariables.totalTimesPlayed++;
    SingletonPersistent<SaveManager>.Instance.Save();
    SingletonPersistent<Achievements>.Instance.ReportProgressLevelStars();
    SingletonPersistent<Achievements>.Instance.ReportProgressPerfectShapes(CloudOnce.CloudVariables.totalShapesDrawnPerfectly);
    SingletonPersistent<Achievements>.Instance.ReportProgressSegments(CloudOnce.CloudVariables.totalSegmentsDrawn);
  }

  private void UpdateStageStarCount()
  {
    int part;
    // Stores the stage star count in player data under the stage's internal name plus "Stars".
    DBManager.SetPlayerData(SingletonPersistent<StageData>.Instance.clanInternalName + "Stars", new JSONData(SingletonPersistent<StageData>.Instance.GetStarCount(out part)));
  }

  private Transform GetChild(string name, Transform parent)
  {
    // Returns null and logs an error when the child is missing.
    Transform transform = parent.Find(name);
    if (transform == null)
    {
      Debug.LogError(string.Format("Could not find {0} under {1}", name, parent.name));
      return null;
    }
    return transform;
  }

  private bool IsGoalMet(int goalIndex)
  {
    // Timed levels judge each goal by its type; UseAllMagic is met when no panel is left or the
    // panels spent equal the gem count. Untimed levels judge by slot: 0 is finishing, while 1 and
    // 2 require life within a per-goal allowance of the base capacity.
    if (this.levelData.doTimedLevel)
    {
      switch (this.levelData.goals[goalIndex])
      {
        case LevelGoal.Finish:
          return this.heroWon;
        case LevelGoal.FastTime:
          return Singleton<MagicFightManager>.Instance.IsCriticalStrikeActive();
        case LevelGoal.NoMistakes:
          return this.isPerfectDrawing;
        case LevelGoal.UseAllMagic:
          int activePanelCount = this.spellCircle.ActivePanelCount();
          int panelsUsed = this.spellCircleActivePanelsStart - activePanelCount;
          return activePanelCount == 0 || panelsUsed == this.spellGems.Length;
        default:
          return false;
      }
    }
    else
    {
      float heartCapacityBase = Singleton<MagicFightManager>.Instance.HeartCapacityBase;
      bool goalMet = false;
      switch (goalIndex)
      {
        case 0:
          goalMet = this.heroWon;
          break;
        case 1:
          // Example: capacity 3 with 1 point allowed needs at least 1.99, so a value a hair under
          // 2 still counts.
          goalMet = Singleton<MagicFightManager>.Instance.HeroLifePoints >= heartCapacityBase - this.levelData.goalLifePointMistakes1 - 0.01f;
          break;
        case 2:
          goalMet = Singleton<MagicFightManager>.Instance.HeroLifePoints >= heartCapacityBase - this.levelData.goalLifePointMistakes2 - 0.01f;
          break;
      }
      return goalMet;
    }
  }

  private void ShowFinishLCButtons(bool isFirstWin, bool anyGoalMet, bool firstTimeAllGoalsMet, bool isNewBossUnlocked, int bossLevelIndex, int starCount)
  {
    // Collects extra result buttons and stacks them. Non-boss levels may get the boss button,
    // while boss levels get reward buttons whose content appears after lcFinishButtonDelay.
    // Special offer, share, ad and timed gift are added on chance and conditions, the gift only
    // while fewer than three are listed.
    int currentLevelIndex = SingletonPersistent<StageData>.Instance.CurrentLevelIndex;
    bool isBossLevel = SingletonPersistent<StageData>.Instance.IsBossLevel(currentLevelIndex);
    List<GameObject> goList = new List<GameObject>(3);
    if (!isBossLevel)
    {
      bool bossIsNext = SingletonPersistent<StageData>.Instance.GetNextBossLevelIndex(currentLevelIndex) == currentLevelIndex + 1;
      int unlockStarsEarned = SingletonPersistent<StageData>.Instance.GetBossUnlockStarsEarned(bossLevelIndex);
      int bossUnlockCost = SingletonPersistent<StageData>.Instance.GetBossUnlockCost(bossLevelIndex);
      // The boss button needs at least one star on this level and either a newly unlocked boss or
      // the boss being the very next level.
      if (anyGoalMet && (isNewBossUnlocked || bossIsNext))
      {
        this.bossButton.gameObject.SetActive(true);
        goList.Add(this.bossButton.gameObject);
        bool isLocked = SingletonPersistent<StageData>.Instance.IsLevelLocked(bossLevelIndex);
        bool isNew = isNewBossUnlocked;
        string enemyColor = LevelData.GetEnemyColor(SingletonPersistent<StageData>.Instance.Stage, bossLevelIndex);
        Color color = SingletonPersistent<Constants>.Instance.GetColor(enemyColor);
        this.bossButton.StartButton(SingletonPersistent<StageData>.Instance.GetLevelName(bossLevelIndex), color, isLocked, unlockStarsEarned, bossUnlockCost, isNew);
      }
    }
    else
    {
      bool showRewardButton = false;
      if (firstTimeAllGoalsMet)
      {
        showRewardButton = true;
        this.Invoke(this.CreateRewardGemButton, this.lcFinishButtonDelay + 0.5f);
      }
      if (isFirstWin)
      {
        showRewardButton = true;
        this.Invoke(this.CreateReward, this.lcFinishButtonDelay);
      }
      if (showRewardButton)
        goList.Add(this.rewardGemButton.gameObject);
    }
    // The special offer needs the unlock-all purchase to be absent, a late enough level, and a
    // successful roll.
    if (!DBManager.isPurchased("com.rennoro.shazap.UnlockAllStages") && currentLevelIndex >= this.levelData.minSpecialOfferLevel && Random.value < this.lcSpecialOfferButtonShowChance)
      goList.Add(this.lcSpecialOfferButton);
    // Sharing needs a valid age, three or more stars and a late enough level, and is then offered
    // by chance or always on a boss level.
    if (SingletonPersistent<PlayerData>.Instance.IsValidAge && starCount >= 3 && currentLevelIndex >= this.levelData.minShareLevel && (Random.value < this.lcShareButtonShowChance || isBossLevel))
      goList.Add(this.lcFBShareButton.gameObject);
    // Counts levels since the last ad; the count resets only when the ad button is offered.
    ++SingletonPersistent<PlayerData>.Instance.SavedData.levelsPlayedSinceLastAd;
    bool adReady = this.advertiseButton.IsAdReady();
    if (Random.value < this.advertiseShowChance && adReady)
    {
      goList.Add(this.advertiseButton.gameObject);
      this.advertiseButton.RewardCoinCount = this.levelData.adCoinReward;
      SingletonPersistent<PlayerData>.Instance.SavedData.levelsPlayedSinceLastAd = 0;
    }
    if (this.timedGiftButton.IsGiftReady || Random.value < this.timedGiftButtonShowChance)
    {
      if (goList.Count < 3)
        goList.Add(this.timedGiftButton.gameObject);
    }
    this.ArrangeButtonsInColumn(goList);
    // Without a next level, the retry button takes the next button's scale and colours.
    bool hasNextLevel = SingletonPersistent<StageData>.Instance.IsNextLevelAvailable;
    this.lcNextButtonTransform.gameObject.SetActive(hasNextLevel);
    if (hasNextLevel)
      return;
    this.lcRetryButtonTransform.localScale = this.lcNextButtonTransform.localScale;
    this.lcRetryButtonTransform.Find("Icon").GetComponent<UISprite>().color = this.lcNextButtonTransform.Find("Icon").GetComponent<UISprite>().color;
    this.lcRetryButtonTransform.Find("Background").GetComponent<UISprite>().color = this.lcNextButtonTransform.Find("Background").GetComponent<UISprite>().color;
  }

  private void ArrangeButtonsByCollider(List<GameObject> goList)
  {
    // Lays buttons side by side centred on zero, using collider widths (0 when there is no
    // collider) and 20 units between them. Example widths 100 and 200: the total is 320, giving
    // centres at -110 and 60.
    if (goList.Count == 0)
      return;
    float[] widths = new float[goList.Count];
    float totalWidth = 0.0f;
    float spacing = 20f;
    for (int index = 0; index < goList.Count; ++index)
    {
      widths[index] = 0.0f;
      BoxCollider component = goList[index].GetComponent<BoxCollider>();
      if (component != null)
        widths[index] = component.size.x;
      if (index > 0)
        totalWidth += spacing;
      totalWidth += widths[index];
    }
    float x = -totalWidth / 2f;
    for (int index = 0; index < goList.Count; ++index)
    {
      Transform transform = goList[index].transform;
      Vector3 localPosition = transform.localPosition;
      transform.localPosition = new Vector3(x + widths[index] / 2f, localPosition.y, localPosition.z);
      x += widths[index] + spacing;
    }
  }

  private void ArrangeButtonsInColumn(List<GameObject> goList)
  {
    // Stacks up to five buttons downward from y = 0 by lcRowButtonSpacing and slides each in from
    // the left. The start offset is half the screen width plus half the button width: 1920 and 400
    // give -1160 from its place, and a button without a collider assumes 1400.
    UIRoot uiRoot = NGUITools.FindInParents<UIRoot>(this.dynamicGuiParent);
    float screenWidth = uiRoot.pixelSizeAdjustment * Camera.main.pixelWidth;
    float y = 0.0f;
    int rowCount = Mathf.Min(goList.Count, 5);
    for (int index = 0; index < rowCount; ++index)
    {
      Transform transform = goList[index].transform;
      Vector3 localPosition = transform.localPosition;
      localPosition.y = y;
      transform.localPosition = localPosition;
      y -= this.lcRowButtonSpacing;
      float buttonWidth = 1400f;
      BoxCollider component = goList[index].GetComponent<BoxCollider>();
      if (component != null)
        buttonWidth = component.size.x;
      Vector3 offscreenOffset = new Vector3(screenWidth * -0.5f - buttonWidth * 0.5f, 0.0f, 0.0f);
      HOTween.From(transform, this.lcRowButtonDuration, new TweenParms().Prop("localPosition", offscreenOffset, true).Ease(EaseType.EaseOutCubic));
      goList[index].SetActive(true);
    }
  }

  private IEnumerator TakeScreenshot()
  {
    // Waits for end of frame so ReadPixels copies the finished render of the bounds area. Any
    // earlier screenshot texture is destroyed before the new one is made.
    yield return new WaitForEndOfFrame();
    Rect screenshotRect = MyNGUITools.GetScreenspaceRect(this.screenshotBoundsSprite);
    if (this.socialScreenShot != null)
      Object.Destroy(this.socialScreenShot);
    this.socialScreenShot = new Texture2D((int) screenshotRect.width, (int) screenshotRect.height, TextureFormat.RGB24, false);
    this.socialScreenShot.ReadPixels(screenshotRect, 0, 0);
    this.socialScreenShot.Apply();
    yield return null;
    this.fbShareDialog.Open(this.socialScreenShot, this.heroWon);
  }

  private void CreateRewardGemButton()
  {
    this.rewardGemButton.ShowGemReward();
  }

  private void CreateReward()
  {
    this.rewardGemButton.CreateReward(this.levelData.bossReward, DBManager.isPurchased("MysticCuffs") ? 2 : 1);
  }

  public void OnAchievementClick()
  {
    Social.ShowAchievementsUI();
  }

  public void OnFbClick()
  {
    this.StartCoroutine(this.TakeScreenshot());
  }

  public void OnBackButtonPressed()
  {
    // Pauses first only if nothing already holds a pause, so repeated presses don't stack pauses.
    if (this.pauseStack <= 0)
      this.Pause(true);
    this.OnLevelMenu();
  }

  public void OnLevelMenu()
  {
    // Once the player has made a mistake, timed out or touched a bonus, leaving an unfinished
    // level asks for confirmation and costs a life.
    if (this.playerCommittedToLevel && !this.isGameOver)
      Singleton<UIMessageBox>.Instance.Show(Localization.Get("quit"), true, true, this.LevelMenuConfirmQuit);
    else
      this.LoadLevelMenuWithDimmer();
  }

  private void LevelMenuConfirmQuit(bool confirmed)
  {
    if (!confirmed)
      return;
    this.lives.LoseLife();
    this.levelData.showLivesOnLevelStart = true;
    this.LoadLevelMenuWithDimmer();
  }

  private void LoadLevelMenuWithDimmer()
  {
    // The scene loads only when the dimmer reports that it is active.
    Singleton<UIDimmer>.Instance.SetActive(true, true);
    Singleton<UIDimmer>.Instance.OnActivated += this.LoadLevelMenu;
  }

  private void LoadLevelMenu()
  {
    this.UnPauseAbsolute();
    SceneManager.LoadScene(this.levelsScene);
  }

  public void OnNextLevel()
  {
    int nextLevelIndex = SingletonPersistent<StageData>.Instance.NextPlayableLevel(SingletonPersistent<StageData>.Instance.CurrentLevelIndex);
    // If the next playable level is not purchased, the purchase prompt opens instead.
    if (!SingletonPersistent<StageData>.Instance.IsLevelPurchased(nextLevelIndex))
    {
      this.RequestPurchaseLevels();
    }
    else
    {
      this.levelSelection = LevelSelection.Next;
      this.LoadLevel();
    }
  }

  public void RequestPurchaseLevels()
  {
    // The price fills the NNN placeholder in the localized text, with "---" when no localized
    // price comes back.
    string price = IAPManager.GetLocalizedPriceString("com.rennoro.shazap.UnlockAllStages");
    if (price == null)
      price = "---";
    string text = Localization.Get("buy levels dialog").Replace("NNN", price);
    Singleton<UIMessageBoxSale>.Instance.Show(text, true, true, doPurchase =>
    {
      if (!doPurchase)
        return;
      IAPManager.PurchaseProduct("com.rennoro.shazap.UnlockAllStages");
    });
  }

  public void HandleSuccessfulPurchase(string id)
  {
    if (id != "com.rennoro.shazap.UnlockAllStages")
      return;
    Singleton<UIMessageBox>.Instance.Show(Localization.Get("buy levels purchased"), true, false, null);
  }

  public void OnReplayLevel()
  {
    // Normal time is restored before the confirmation is shown.
    Time.timeScale = 1f;
    this.levelSelection = LevelSelection.Replay;
    if (this.playerCommittedToLevel && !this.isGameOver)
      Singleton<UIMessageBox>.Instance.Show(Localization.Get("quit"), true, true, this.ReplayConfirmQuit);
    else
      this.LoadLevel();
  }

  private void ReplayConfirmQuit(bool confirmed)
  {
    if (!confirmed)
      return;
    this.lives.LoseLife();
    this.levelData.showLivesOnLevelStart = true;
    this.LoadLevel();
  }

  private void RefillLivesClosed(bool didRefill)
  {
    if (!didRefill)
      return;
    this.LoadLevel();
  }

  public void LoadLevel()
  {
    // A life is required; without one, the refill dialog opens and a successful refill calls this
    // again. Next loads only if the stage advanced. Replay reports a 0-star analytic when leaving
    // unfinished, counts an attempt and reloads the scene.
    if (SingletonPersistent<SaveManager>.Instance.GetLifeCount() > 0)
    {
      if (this.levelSelection == LevelSelection.Next)
      {
        if (!SingletonPersistent<StageData>.Instance.LoadNextLevel())
          return;
        this.LoadLevelOrUpgrade();
      }
      else if (this.levelSelection == LevelSelection.Boss)
      {
        this.LoadLevelOrUpgrade();
      }
      else
      {
        if (!this.isGameOver)
          this.AddLevelAnalytics(0);
        this.levelData.IncrementLevelAttempt();
        this.UnPauseAbsolute();
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
      }
    }
    else
      this.getMoreLivesDialog.Show(this.RefillLivesClosed);
  }

  private void LoadLevelOrUpgrade()
  {
    this.UnPauseAbsolute();
    // The upgrade scene comes first when the level data asks for it; otherwise the current scene
    // is reloaded.
    if (this.levelData.upgradeMenuShow)
      SceneManager.LoadScene(this.upgradeScene);
    else
      SceneManager.LoadScene(SceneManager.GetActiveScene().name);
  }

  public void OnBossButtonClick()
  {
    // Opens the next boss if it is unlocked, otherwise shows how to unlock it.
    int bossLevelIndex = SingletonPersistent<StageData>.Instance.GetNextBossLevelIndex(SingletonPersistent<StageData>.Instance.CurrentLevelIndex);
    if (!SingletonPersistent<StageData>.Instance.IsLevelLocked(bossLevelIndex))
    {
      SingletonPersistent<StageData>.Instance.CurrentLevelIndex = bossLevelIndex;
      this.levelSelection = LevelSelection.Boss;
      this.LoadLevel();
    }
    else
      Singleton<UIMessageBox>.Instance.Show(Localization.Get("how to unlock boss"), true, false, null);
  }

  private void DropBonusStart()
  {
    // Picks up to dropBonusMax gem indices for drops, retrying each pick up to 20 times to avoid
    // one already chosen; if all 20 collide, the repeat is kept.
    this.bonuses = new List<GameObject>();
    int length = Mathf.Min(this.spellGems.Length, this.dropBonusMax);
    this.dropBonusGemIndex = new int[length];
    for (int index1 = 0; index1 < length; ++index1)
    {
      for (int index2 = 0; index2 < 20; ++index2)
      {
        this.dropBonusGemIndex[index1] = Random.Range(0, this.spellGems.Length);
        bool alreadyChosen = false;
        for (int index3 = 0; index3 < index1; ++index3)
        {
          if (this.dropBonusGemIndex[index3] == this.dropBonusGemIndex[index1])
          {
            alreadyChosen = true;
            break;
          }
        }
        if (!alreadyChosen)
          break;
      }
    }
  }

  private void CreateBonus(MagicColor magicColor, Vector3 sourcePosition)
  {
    // Spawns at a random point inside dropBonusBounds at depth dropBonusZ. It is a heart with
    // dropBonusHeartFraction chance, or always a heart after a heart potion.
    GameObject gameObject = Singleton<GameManager>.Instance.InstantiateDynamic(this.dropBonusPrefab, new Vector3(Random.Range(this.dropBonusBounds.xMin, this.dropBonusBounds.xMax), Random.Range(this.dropBonusBounds.yMin, this.dropBonusBounds.yMax), this.dropBonusZ), Quaternion.identity);
    this.bonuses.Add(gameObject);
    DropBonus component = gameObject.GetComponent<DropBonus>();
    component.MagicColor = magicColor;
    DropBonus.BonusType bonusType = Random.value < this.dropBonusHeartFraction ? DropBonus.BonusType.Heart : DropBonus.BonusType.Coin;
    if (this.dropBonusHeartForce)
      bonusType = DropBonus.BonusType.Heart;
    component.Activate(sourcePosition, bonusType, this.OnTouchBonus);
  }

  private void OnTouchBonus(DropBonus bonus)
  {
    // Touching commits the player. Outside a stroke it only plays a sound and the bonus stays.
    // During a stroke the bonus is collected: an expanding circle appears at its screen spot in UI
    // units, and it pays coins or one life point.
    this.playerCommittedToLevel = true;
    if (!this.spellCircle.IsDrawing)
    {
      AudioController.Play("Swoosh");
    }
    else
    {
      bonus.GetComponent<DropBonus>().Finish();
      this.bonuses.Remove(bonus.gameObject);
      Camera main = Camera.main;
      Vector3 screenPosition = main.WorldToScreenPoint(bonus.transform.position);
      // Example: a UI height of 720 on a 1440-pixel screen gives 0.5 units per pixel; the next
      // lines shift the screen point so the centre is the origin.
      float unitsPerPixel = (float) NGUITools.FindInParents<UIRoot>(this.dynamicGuiParent).activeHeight / (float) main.pixelHeight;
      screenPosition.x -= 0.5f * main.pixelWidth;
      screenPosition.y -= 0.5f * main.pixelHeight;
      Vector3 localPosition = new Vector3(screenPosition.x * unitsPerPixel, screenPosition.y * unitsPerPixel, this.dropBonusZ);
      GameObject gameObject = NGUITools.AddChild(this.dynamicGuiParent);
      gameObject.transform.localPosition = localPosition;
      NGUITools.AddChild(gameObject, this.expandingCirclePrefab);
      if (bonus.BonusTypeProperty == DropBonus.BonusType.Coin)
      {
        int coinReward = this.GetGoalCoinReward();
        Singleton<ScoreManager>.Instance.AddToCoinsWithLabel(coinReward, gameObject.transform);
        DBManager.IncreaseFunds("coins", coinReward);
        AudioController.Play("CollectCoin");
      }
      else
      {
        this.StartCoroutine(Singleton<MagicFightManager>.Instance.ShootMagic(true, 0.0f, 0.0f, 1f, false, false));
        AudioController.Play("WhizQueen");
      }
    }
  }

  private void DropBonusStartGem()
  {
    // A drop still pending when the next gem starts spawns at once. If this gem was chosen, a new
    // delay between 10% and 100% of dropBonusDelayMax is drawn, and the last gem gets a quarter of
    // that: a max of 8 and a roll of 0.5 give 4 s, or 1 s on the last gem.
    if (this.dropBonusTimer > 0f)
    {
      this.CreateBonus(MagicColor.Yellow, Vector3.zero);
      this.dropBonusTimer = 0.0f;
    }
    if (System.Array.Exists(this.dropBonusGemIndex, element => element == this.spellGemIndex))
    {
      this.dropBonusTimer = this.dropBonusDelayMax * Random.Range(0.1f, 1f);
      if (this.spellGemIndex >= this.spellGems.Length - 1)
        this.dropBonusTimer *= 0.25f;
    }
    this.lastDropBonusGemIndex = this.spellGemIndex;
  }

  private void DropBonusUpdate()
  {
    if (this.dropBonusTimer <= 0f)
      return;
    this.dropBonusTimer -= Time.deltaTime;
    if (this.dropBonusTimer > 0f)
      return;
    this.CreateBonus(MagicColor.Yellow, Vector3.zero);
  }

  private void Update()
  {
    // Runs the drop countdown until the game ends, starts the swipe hint when its timer expires,
    // and shows the force-magic label when that timer expires. Each timer fires once, then stays
    // at or below zero until it is set again.
    if (!this.isGameOver)
      this.DropBonusUpdate();
    if (this.swipeHintTimer > 0f)
    {
      this.swipeHintTimer -= Time.deltaTime;
      if (this.swipeHintTimer <= 0f)
      {
        this.swipeHintTimer = 0.0f;
        this.SwipeHintStart();
      }
    }
    if (this.helpForceMagicTimer <= 0f)
      return;
    this.helpForceMagicTimer -= Time.deltaTime;
    if (this.helpForceMagicTimer > 0f)
      return;
    this.helpForceMagicLabel.SetActive(true);
  }

  /// <summary>
  /// Tells LoadLevel whether to reload, advance or jump to the boss.
  /// </summary>
  public enum LevelSelection
  {
    Replay,
    Next,
    Boss,
  }
}
