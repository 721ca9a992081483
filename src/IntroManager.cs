using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Manager for the Intro (gem drawing) scene.
/// </summary>
public class IntroManager : Singleton<IntroManager>
{

    #region Variables

    #region Prefabs
    public GameObject spellGemPrefab;			// prefab of spell gem to instantiate
	private SpellGem spellGem;					// current spell gem being displayed
    public float spellGemTimer = 0;

    private SpellCircle spellCircle;			// reference to spell circle on screen

    public GameObject gemRevealPrefab;          // gem reveal (explosion) prefab
    public GameObject magicSpritePrefab;        // magic sprite prefab
    public GameObject monoMagicSpritePrefab;    // monochromatic magic sprite prefab
    public GameObject DrawTimeSparklePrefab;

    private ParticleSystem drawTimeSparkles;
    private AudioObject chimesAudioObject;

    public float gemRevealBoostColor = 1.5f;    // brightening color applied to spell gem for gem reveal sprite
    public float gemRevealPrefabOffsetZ = 1;    // offset Z of reveal prefab so that it appears in front
	public float gemCompletePauseTime = 1;      // how long to pause after completing spell gem before giving indications

	// Hint
	public GameObject swipeHintPrefab;          // prefab for the swipe hints to instantiate
	private SwipeHint swipeHint;                // reference to swipe hint instance

	private bool giveHint = true;               // true when we're trying to show a hint
	public float swipeHintDelay = 2;            // how long we wait until a hint triggers after drawing begins
	public float swipeHintOffsetZ = 1;          // offset Z of swipe hint so that they appear in front

	// Hint Label
	public GameObject hintLabel;                // the "Draw from top" label

	public float hintLabelDelay = 10;           // how long we wait until the hint label triggers after drawing begins

	// Game logo
	public tk2dSprite gameLogoSprite;           // the game logo to fade in
	public float gameLogoFadeDuration = 0.5f;   // fade duration

	public UILabel subtitleLabel;               // the subtitle label to fade in

	// Play button
	public Transform playButton;                // the play button
	public FlashHint playButtonFlashHint;       // the play button flashing hint

	public TextAsset firstStageFile;            // stage file to load for first time players

    // Scenes
    public string drawScene = "Draw";           // name of the draw scene to load
    public string playScene = "StageMenu";      // name of the play scene to load

	// Ramp
	public GameObject gradBgSpritePrefab;       // gradient background sprite prefab
    private BackgroundSprite gradBgSprite;		// gradient background sprite
    private GradBackground gradBg;				// reference to the game script that updates gradient background sprite
    public Color rampFgColor;                   // ramp color (to prepare for game)                 
    public Color rampBgColor;                   // ramp color (to prepare for game)

	// Initial setup
	public GameObject [] enableObjectsOnStart;  // these objects will be enabled when we start

    // TOS (Terms Of Service)
    public GameObject TOSMenu;                  // TOS menu
    public string TOSLink;                      // link to TOS 
    public string TOSBaseVersion;               // the TOS acceptance will be erased if the base version becomes higher than this version

    #endregion

    #endregion

    #region Initialization

    #region Properties

    /// <summary>
    /// Spell gem being drawn
    /// </summary>
    public SpellGem SpellGem {
		get { return spellGem; }
	}

	/// <summary>
	/// Spell circle on screen
	/// </summary>
	public SpellCircle SpellCircle {
		get	{
			if (spellCircle == null)
				spellCircle = (SpellCircle) GameObject.FindObjectOfType(typeof(SpellCircle));
			
			return spellCircle;
		}
	}
		
	#endregion

	/// <summary>
	/// Setup spell circle, ramp and TOS menu; start the level once TOS is accepted.
	/// </summary>
    private void Start()
	{
		spellCircle = SpellCircle;

		// Deactivate play button
		playButton.gameObject.SetActive(false);
		playButtonFlashHint.SetActive(false);

		// Reseet ramp
		LoadRamp();

        // TOS
        var tosAccepted = SingletonPersistent<PlayerData>.Instance.SavedData.TOSAccepted;
        // The TOS menu shows only until terms are accepted; the level starts either here or from
        // TOSOkayPressed.
        TOSMenu.SetActive(!tosAccepted);
        if (tosAccepted) { StartLevel(); }
        else
        {
            // The spell circle stays hidden behind the TOS menu so nothing can be drawn before
            // acceptance.
            spellCircle.SetActive(false);
        }

		// Setup hint label
		hintLabel.SetActive(false);

        // Back button
        Singleton<BackButtonManager>.Instance.OnBackButtonPressed += OnBackButtonPressed;
	}

    /// <summary>
    /// Start the level, depending on whether intro is played.
    /// </summary>
    private void StartLevel()
    {
        if (SingletonPersistent<StageData>.Instance.IntroPlayed)
        {
            StartWithPlayButton();
        }
        else
        {
            StartWithDrawing();
            // Set as soon as drawing starts, so the drawing is skipped for the rest of this
            // session whether or not the gem is completed.
            SingletonPersistent<StageData>.Instance.IntroPlayed = true;
        }
    }

    /// <summary>
    /// Accept TOS. Saves the data and starts the level.
    /// </summary>
    public void TOSOkayPressed()
    {
        SingletonPersistent<PlayerData>.Instance.SavedData.TOSAccepted = true;
        // Records which base version was accepted, so a later, higher base version can require
        // acceptance again.
        SingletonPersistent<PlayerData>.Instance.SavedData.TOSAcceptedVersion = TOSBaseVersion;
        // Saved immediately so acceptance survives an app quit before the level is played.
        SingletonPersistent<PlayerData>.Instance.Save();
        TOSMenu.SetActive(false);
        StartLevel();
    }

    /// <summary>
    /// Open TOS link.
    /// </summary>
    public void TOSLinkPressed()
    {
        Application.OpenURL(TOSLink);
    }

	/// <summary>
	/// Start the sequence with the Play button: simply show all objects necessary. 
	/// </summary>
	private void StartWithPlayButton()
	{
		// Since it's disabled by default
		spellCircle.SetActive(false);

		// Start playing, enable object, and play button
		StartMusicLogoAndPlayButton();
	}

	/// <summary>
	/// Start the sequence with drawing: show the drawing, prepare a gem and start drawing.
	/// </summary>
	private void StartWithDrawing()
	{

		// Enable draw circle
		spellCircle.SetActive(true);

		// Subscribed only on the drawing path; returning players never get these callbacks.
		spellCircle.OnDrawingStarted += OnDrawingStarted;
		spellCircle.OnDrawingEnded += OnDrawingEnded;
		spellCircle.OnReportWrongNode += OnSpellCircleWrongNode;

		// Stop music and play slowdown sound
		SingletonPersistent<MusicManager>.Instance.StopMusic();
		AudioController.Play("Slowdown");

		// Set up the spell gem for demonstration
		InitGem();
		spellCircle.SetStartColor (MagicColor.Red);

        // Keeps the demo gem in place while it is drawn.
        spellCircle.SpellGemMoveAside = false;

        DrawTimeSparklesSetActive(true);

		// Invoke hints
		Invoke(GiveHint, swipeHintDelay);
		Invoke(GiveHintLabel, hintLabelDelay);
	}

	/// <summary>
	/// While the gem is not completed, show a swipe hint along the gem's shape.
	/// </summary>
	private void GiveHint()
	{
		// A hint is only shown while giveHint is still true, which RemoveHint clears.
		if (giveHint)
		{
			// Instantiate swipe hint
			swipeHint = Singleton<GameManager>.Instance.InstantiateDynamic(swipeHintPrefab).GetComponent<SwipeHint>();

			int segmentCount = spellGem.SpellShape.SegmentCount;
			// One more waypoint than segments: the first segment contributes its begin and end
			// nodes, later ones only their end, so 4 segments give 5 waypoints. This assumes each
			// segment begins where the previous one ended.
			int lastIndex = segmentCount + 1;
			Vector3 [] waypoints = new Vector3[lastIndex];

			for (int i = 0; i < segmentCount; i++)
			{
				SpellShapeSegment s = spellGem.SpellShape.GetSegment(i);

				// Set a waypoint to the first node
				if (i == 0)
				{
					// The first segment also supplies the start node; every segment writes its end
					// at index i+1.
					waypoints[i] = spellCircle.ChildNodePositions[s.begin] + new Vector3(0, 0, swipeHintOffsetZ);
				}

				// Set the second waypoint to the second node
				waypoints[i+1] = spellCircle.ChildNodePositions[s.end] + new Vector3(0, 0, swipeHintOffsetZ);
			}

			swipeHint.waypoints = waypoints;
			swipeHint.Play();
		}
	}

	/// <summary>
	/// Show hint label.
	/// </summary>
	void GiveHintLabel()
	{
		if (giveHint)
			hintLabel.SetActive(true);
	}

	/// <summary>
	/// Whether user makes progress on tutorial, remove hint; we don't need it anymore.
	/// </summary>
	private void RemoveHint()
	{
		// Don't give hint anymore
		CancelInvoke();
		giveHint = false;

		// Destroy hit
		if (swipeHint != null)
			GameManager.Destroy(swipeHint.gameObject);

		// Disable hint label
		hintLabel.SetActive(false);
	}

	/// <summary>
	/// Initializes the gem.
	/// </summary>
	public void InitGem()
	{
		Vector3 posAtNeutral = SpellCircle.GemCenterReferenceTransform.position;

		// Store current spell shape in spell gem		
        SpellShape s = new SpellShape("7257");

		// Instantiate gem, and set it up, set user guidance
		spellGem = Singleton<GameManager>.Instance.InstantiateDynamic(spellGemPrefab, posAtNeutral, Quaternion.identity).GetComponent<SpellGem>();

		// Set up spell gem
		spellGem.SpellShape = s;
		spellGem.MagicColor = MagicColor.Red;
		// The gem is set up fully (shape, color, geometry, dot handler) before CreateDots, so dot
		// activation reports reach SpellGemDotActivated.
		spellGem.SetDrawStage(false);
		spellGem.UpdateGeometry();
		spellGem.DotActivated += SpellGemDotActivated;
		spellGem.CreateDots();
        spellGem.BrightenBase();		

		// Set reference to gem in spell circle
		spellCircle.SpellGem = spellGem;
	}

    /// <summary>
    /// Called when a dot is activated in the spell gem.
    /// </summary>
    /// <param name="dotIndex">Dot index that just got activated.</param>
    private void SpellGemDotActivated(int dotIndex)
    {
        // Play ping
        AudioController.Play("Ping");

        // Trigger brightening on node hint
        spellCircle.BoostNode(dotIndex, false);
    }
    		
	#region Spell Circle

		public void OnDrawingStarted() {}

		public void OnDrawingEnded(bool shapeMatch)
		{
			// Only a matching shape finishes the intro; a mismatch leaves the hints and drawing
			// running.
			if (shapeMatch) { StartCoroutine(CompleteGem()); }
		}

        private IEnumerator CompleteGem()
		{
            // Cancels the pending GiveHint and GiveHintLabel invokes and clears giveHint before
            // the pause, so no hint can appear while the gem is revealed.
            RemoveHint();
            yield return new WaitForSeconds(gemCompletePauseTime);

            // Gem reveal
            Color gemColor = MultiplyColor(gemRevealBoostColor, SingletonPersistent<Constants>.Instance.GetMagicColor(spellGem.MagicColor));
            
            Vector3 revealPos = spellGem.transform.position + new Vector3(0, 0, gemRevealPrefabOffsetZ);
            // Offset toward the front in Z so the reveal shows over the gem.
            GemReveal gemReveal = Singleton<GameManager>.Instance.InstantiateDynamic(gemRevealPrefab, revealPos, Quaternion.identity).GetComponent<GemReveal>();
            gemReveal.DoReveal(gemColor);

            spellGem.ClearSymbols(true);
            spellGem.BoostLinesAndFlare();

            // Hide spell circle
			spellCircle.SetActive(false);

            // Must run after spellGem exists; stops both the particles and the chime loop started
            // with them.
            DrawTimeSparklesSetActive(false);

            // Hide the gem
            spellGem.gameObject.SetActive(false);

			// Outro music, then continue as if play was pressed
			SingletonPersistent<MusicManager>.Instance.PlayMusic("Intro", false, false);
			// Goes through the same cloud check and dimmer path a returning player's play button
			// uses.
			PlayPressed();

		}

	#endregion

	/// <summary>
	/// Starts the music, logo, and then once it's done, enable play button.
	/// </summary>
	private void StartMusicLogoAndPlayButton()
	{
        // Objects listed here stay hidden on the drawing path until the intro is completed.
        foreach(GameObject go in enableObjectsOnStart) { go.SetActive(true); }

		// Intro music
		SingletonPersistent<MusicManager>.Instance.PlayMusic("Intro", false, false);

		// Show play button
		playButton.gameObject.SetActive(true);
		playButtonFlashHint.SetActive(true);
	}

	/// <summary>
	/// Play pressed: wait for the cloud to be initialized, then load the level.
	/// </summary>
	public void PlayPressed()
	{
        // Until the cloud is ready, a message box stays up and AfterCloudInitialized runs from the
        // event; otherwise it runs at once.
        if (!SingletonPersistent<SaveManager>.Instance.IsCloudInitialized) { Singleton<UIMessageBox>.Instance.Show(Localization.Get("wait for cloud"), false, false, null); SingletonPersistent<SaveManager>.Instance.InvokeNowOrOnInitialize(AfterCloudInitialized); }
        else { AfterCloudInitialized(); }
	}

    /// <summary>
    /// Logic after cloud is initialized.
    /// </summary>
    private void AfterCloudInitialized()
    {
        // Close message
        Singleton<UIMessageBox>.Instance.Close();

        // Load custom stage file if first playthrough
        if (CloudOnce.CloudVariables.totalTimesPlayed == 0) {
			// Only when the CloudOnce play count is zero does the bundled first stage load and the
			// game go straight to the draw scene at level 0; any other count goes to the play
			// scene.
			SingletonPersistent<StageData>.Instance.LoadStageFile(firstStageFile);
			SingletonPersistent<StageData>.Instance.CurrentLevelIndex = 0;

            // Load draw scene once dimmed
            Singleton<UIDimmer>.Instance.OnActivated += LoadDrawScene;
        }
        else { Singleton<UIDimmer>.Instance.OnActivated += LoadPlayScene; }		
		// The scene load is deferred to the dimmer's OnActivated, so the handler must be
		// subscribed before the dimmer is activated here.
		Singleton<UIDimmer>.Instance.SetActive(true, true);
    }

    /// <summary>
    /// Quit the app.
    /// </summary>
    private void OnBackButtonPressed()
    {
        // Quits only when the player confirms; cancelling leaves the scene as it was.
        Singleton<UIMessageBox>.Instance.Show(Localization.Get("confirm quit"), true, true, confirm => {
            if (confirm) { Application.Quit(); }            
        });
    }

    /// <summary>
    /// Loads the play scene.
    /// </summary>
	private void LoadPlayScene()
	{
		UnityEngine.SceneManagement.SceneManager.LoadScene(playScene);
	}

    /// <summary>
    /// Loads the Draw scene.
    /// </summary>
    private void LoadDrawScene()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(drawScene);
    }

    private void DrawTimeSparklesSetActive(bool active)
    {
        // Created lazily on first use and reused afterwards; later calls only play or stop the
        // same particle system.
        if (drawTimeSparkles == null) { drawTimeSparkles = (Singleton<GameManager>.Instance.InstantiateDynamic(DrawTimeSparklePrefab)).GetComponent<ParticleSystem>(); }

        if (active)
        {
            var drawTimeSparklesMain = drawTimeSparkles.main;
            // Reads spellGem, so InitGem must run before sparkles are activated.
            drawTimeSparklesMain.startColor = spellGem.GemColor;

            // The prefab must contain a child named "DrawTimeIgnite" with a ParticleSystem; its
            // color is kept in step with the parent's.
            var drawTimeSparklesIgniteMain = drawTimeSparkles.transform.Find("DrawTimeIgnite").GetComponent<ParticleSystem>().main;
            drawTimeSparklesIgniteMain.startColor = spellGem.GemColor;

            drawTimeSparkles.Play();
            chimesAudioObject = AudioController.Play("ChimesFlangeLoop");
        }
        else
        {
            drawTimeSparkles.Stop();
            // chimesAudioObject is only assigned when sparkles are activated, so deactivating
            // assumes an earlier call with true.
            chimesAudioObject.Stop();
        }
    }

	/// <summary>
	/// Ressets ramp color and sprite; do this so each time we start playing it instantaneously transitions from the state here to purple.
	/// </summary>
	private void LoadRamp()
	{
		// Built once per manager, so a repeated call does not stack gradient sprites.
		if (gradBgSprite == null)
		{
			// Load prefab sprite
			GameObject spriteObj = Singleton<GameManager>.Instance.InstantiateDynamic(gradBgSpritePrefab);
			
			// Update gradient background sprite
			gradBgSprite = spriteObj.GetComponent<BackgroundSprite>();
			gradBgSprite.CreateSprite();
			
			// Fade to purple
			gradBg = spriteObj.GetComponent<GradBackground>();
			gradBg.FadeFromBlack(rampFgColor, rampBgColor);
		}
	}	

	/// <summary>
	/// Report to background status red or not
	/// </summary>
	/// <param name="isWrong">If set to <c>true</c> is wrong.</param>
	private void OnSpellCircleWrongNode(bool isWrong)
	{
		// Wrong-node reports before the gradient exists are ignored.
		if (gradBg != null)
		{
			if (isWrong) { gradBg.ReportError(); }
			else { gradBg.ClearError(); }
		}
	}

    #endregion
}
