using UnityEngine;
using System.Collections;
using Holoville.HOTween;

/// <summary>
/// Runs one duel between the hero and the enemy. A timed level drives the beam from a countdown;
/// otherwise the hero's life points drive it, shown as hearts.
/// </summary>
public class MagicFightManager : Singleton<MagicFightManager> {
	Transform characterGroup;
	public GameObject heroPrefab;
	DuelCharacter hero;
	public AdaChar adaChar;
	public GameObject enemyPrefab;
	DuelCharacter enemy;
	public GameObject enemyAIPrefab;
	DuelCharacterAI enemyAI;
	bool enemyVariationSet;
	public string heroTypeName;
	
	public GameObject energyBeamPrefab;
	EnergyBeam energyBeam;
	
	AudioObject energyBeamAudioObject;
	
	public float energyBeamVolumeDuringDraw = 0.2f;
	public float energyBeamSpeedDuringDraw = 0.4f;
	public float energyBeamShootAmplitude = 2f;

	/// <summary>
	/// 1 while fighting; energyBeamSpeedDuringDraw while the fight is paused for drawing. Applied
	/// to both characters and the beam in SetActive.
	/// </summary>
	float playSpeed = 1f;
	
	public float magicBalanceStart = 0.85f;
	public float magicBalanceMaxBeforeWin = 0.925f;

	float magicBalance;
	/// <summary>
	/// Smoothed copy of magicBalance that the beam visual follows. It snaps to the target once
	/// within magicBalanceFilterThreshold, so it does not creep toward it forever.
	/// </summary>
	float magicBalanceFilter = 0.5f;
	float magicBalanceTransferRate = 4f;
	public float magicBalanceFilterThreshold = 0.02f;

	bool doTimedLevel = true; // whether this level is a countdown timer

	public float magicChargeMultiplier = 0.1f;
	public float blockPermanentBalance = 0.8f;
	
	public float charPositionX = 60f;
	public float charPositionY;
	public float charPositionZ = 90f;

	public float charViewportSidePad = 0.2f;
	public float cliffCharOffsetX = 15f;
	public Transform cliffLeftTransform;
	public Transform cliffRightTransform;
	
	bool isFighting;
	
	public float startDelay = 0.25f;
	public float startDemoAnimDuration = 0.5f;
	
	public bool hideFightWhenInactive;
	
	public GameObject fightTextPrefab; // UI label
	UILabel fightText;
	public float fightTextStartDelay = 0.25f;
	public float fightTextReadyDuration = 0.5f;
	public float fightTextFightDuration = 0.5f;
	public float fightTextAnimDuration = 0.2f;
	
	// Timer and related data
	bool countdownActive;
	float countdownDuration;
	float countdownTimer;
	float timerWithoutBlocking;
	float totalTimer; // used always, to track how long total level took
	System.Action enemyWonCallback;

	// Life points and related data
	float heroLifePoints;
	float heroLifePointsStart;
	float enemyLifePoints;

	public UIGrid heartsGrid;
	public GameObject heartPrefab;
	public GameObject heartStarGoalPrefab;
	const int maxHearts = 20;
	float heartCapacityBase; // full capacity based on goal lifepoints, which is the same as the starting lifepoints
	/// <summary>
	/// Never below heroLifePoints. UpdateHearts raises it whenever life points pass it, so the
	/// hearts always have room for the current points.
	/// </summary>
	float heartCapacity; // now a variable called heart "capacity", which starts at heartsBase, but can increase if player gets too many lifepoints (yikes!). It is always just big enough to hold existing lifepoints.
	UIHeart[] hearts = new UIHeart[maxHearts];
	float heartLastLifePoints;

	// Critical strike
	bool criticalStrikeEnabled;
	bool criticalStrikeHasBeenActive;
	float criticalStrikeTimeFromEnd;
	public GameObject criticalStrikeTimePrefab;
	SpriteAppear criticalStrikeTimeSprite;
	public Vector3 criticalStrikeTimeSpriteOffset;

	// Countdown warnings
	public float[] countdownWarnings; // each one represents a beat offset from the time when the power decreases
	float countdownWarningNextTime;
	int countdownWarningIndex;
	
	// Elapsed time (optional)
	bool showElapsedTime;
	public UILabel elapsedTimeLabel;

	public GameObject energyBeamWarningPrefab;

	public float shootMagicTime = 1.2f;
	public float shootHeroRecoverTime = 0.4f;
	public float shootHeroRecoverVolume = 0.4f;



	// PROPERTIES

	public DuelCharacter Hero {
		get { return hero; }
	}

	public EnergyBeam EnergyBeam {
		get { return energyBeam; }
	}
	
	public float MagicBalance {
		get { return magicBalance; }
	}
	
	public bool IsFighting {
		get { return isFighting; }
	}

	public float HeroLifePoints {
		get { return heroLifePoints; }
	}
	public float HeroLifePointsLost {
		// Measured from heartCapacity rather than the starting points, so a half-filled heart
		// counts its empty half as lost.
		get { return heartCapacity - heroLifePoints; } // this counts the heart allocation beyond current life points, for hearts that are half filled
	}

	public float HeartCapacityBase {
		get { return heartCapacityBase; }
	}

	// METHODS

	void Start () {
		SetupScene();
		
		StartCoroutine(StartFight());
		
	}

    /// <summary>
    /// Paired with OnDisable so a disabled manager stops restyling the hero on shop events.
    /// </summary>
    void OnEnable()
    {
        SIS.IAPManager.purchaseSucceededEvent += ShopHandlePurchaseOrSelection;
        SIS.ShopManager.itemSelectedEvent += ShopHandlePurchaseOrSelection;
    }

    void OnDisable()
    {
        SIS.IAPManager.purchaseSucceededEvent -= ShopHandlePurchaseOrSelection;
        SIS.ShopManager.itemSelectedEvent -= ShopHandlePurchaseOrSelection;
    }

    /// <summary>
    /// Reads the level mode first, because magicBalance must be set before magicBalanceFilter
    /// copies it.
    /// </summary>
    void SetupScene() {

		doTimedLevel = SingletonPersistent<LevelData>.Instance.doTimedLevel;
		
		// Set timer countdown or life points
		if (doTimedLevel) {
			magicBalance = magicBalanceStart;
		}
		else {
			StartLifePoints();
		}
		magicBalanceFilter = magicBalance;

		GameObject energyBeamObj = Singleton<GameManager>.Instance.GetObjectByPrefab(energyBeamPrefab);
		// Unparented so the beam keeps its world placement whatever root the pooled object came
		// from.
		energyBeamObj.transform.parent = null;
		energyBeam = energyBeamObj.GetComponent<EnergyBeam>();
		
		// Create characters
		characterGroup = GameManager.GetRootTransform("Characters");
		
		hero = Singleton<GameManager>.Instance.InstantiateDynamic(heroPrefab).GetComponent<DuelCharacter>();

		enemy = Singleton<GameManager>.Instance.InstantiateDynamic(enemyPrefab).GetComponent<DuelCharacter>();

		enemyAI = Singleton<GameManager>.Instance.InstantiateDynamic(enemyAIPrefab).GetComponent<DuelCharacterAI>();
		
		// Parent them to a CharacterGroup object in the scene
		hero.SetParentWithoutScale(characterGroup);
		enemy.SetParentWithoutScale(characterGroup);
		enemyAI.SetParentWithoutScale(characterGroup);
		

		// Both characters go through the same placement; the enemy call mirrors the hero's
		// position and cliff across x = 0.
		LoadCharacter(true, heroTypeName, characterGroup, hero, cliffLeftTransform); 
		LoadCharacter(false, SingletonPersistent<StageData>.Instance.clanInternalName, characterGroup, enemy, cliffRightTransform);
		enemy.character.SetCostumeColor(SingletonPersistent<Constants>.Instance.GetColor(SingletonPersistent<LevelData>.Instance.enemyColor));

		// Set up Ada
		adaChar = hero.character as AdaChar;
		// Purchases may not be loaded yet when the scene starts, so the costume update waits for
		// the save system if needed.
		SingletonPersistent<SaveManager>.Instance.InvokeNowOrOnInitialize(UpdateAdaFromPurchases);

		// Give Ada the current wand
		string wandName = "Wand" + SingletonPersistent<StageData>.Instance.CurrentWand;
		// Relies on hero.character being an AdaChar; with any other type adaChar is null and this
		// throws.
		adaChar.SetWand(wandName);

		energyBeam.leftChar = hero.character;
		energyBeam.rightChar = enemy.character;

		showElapsedTime = SingletonPersistent<LevelData>.Instance.showElapsedTime;
		elapsedTimeLabel.gameObject.SetActive(showElapsedTime);
	}

    void ShopHandlePurchaseOrSelection(string id)
    {
        Debug.Log("Updating Ava after purchase or selection");
        UpdateAdaFromPurchases();
    }

    /// <summary>
    /// Also runs on every purchase or shop selection while enabled, so every costume piece is set
    /// from scratch each time.
    /// </summary>
    void UpdateAdaFromPurchases()
    {
        adaChar.SetCostumeColor(GetAdaColor());

        adaChar.SetCuffs(SIS.DBManager.isPurchased("MysticCuffs"));
        adaChar.SetBrooch(SIS.DBManager.isPurchased("FlowerBrooch"));
        adaChar.SetUncloaked(SIS.DBManager.isPurchased("Uncloaked"));
        adaChar.SetSashActive(SIS.DBManager.isPurchased("CharmedSash"));
        adaChar.SetBelt(SIS.DBManager.isPurchased("JewelBelt"));
        adaChar.SetArmor(SIS.DBManager.isPurchased("HeavyTunic"));
    }

	Color GetAdaColor()
    {
		// Green is the fallback when no colour is selected. The error below is logged, but the
		// hero still gets green.
		string adaColorName = "green";

		if (SIS.DBManager.isSelected("AdaGreen"))
		{
			adaColorName = "green";
		}
		else if (SIS.DBManager.isSelected("AdaMagenta"))
		{
			adaColorName = "magenta";
		}
		else if (SIS.DBManager.isSelected("AdaRed"))
		{
			adaColorName = "red";
		}
		else if (SIS.DBManager.isSelected("AdaBlue"))
		{
			adaColorName = "blue";
		}
		else if (SIS.DBManager.isSelected("AdaBrightYellow"))
		{
			adaColorName = "brightYellow";
		}
		else if (SIS.DBManager.isSelected("AdaOrange"))
		{
			adaColorName = "orange";
		}
		else
		{
			Debug.LogError("Did not find selected color for Ada from the Shop");
		}

		return SingletonPersistent<Constants>.Instance.GetColor(adaColorName);
	}
    
    void LoadCharacter(bool isHero, string charTypeName, Transform characterGroup, DuelCharacter duelChar, Transform cliffTransform) {
		
		GameObject prefabChar = Resources.Load("Characters/" + charTypeName) as GameObject;
		if (prefabChar == null) {
			Debug.LogError("Could not load character " + charTypeName);
			return;
		}

		// monitor viewport position, pull in edge if this character is going to be beyond it. In case we support other widths
		Vector3 worldPos = new Vector3(-charPositionX,charPositionY, charPositionZ);
		Vector3 viewportPos = Camera.main.WorldToViewportPoint(worldPos);
		Vector3 actualWorldPos;
		if (viewportPos.x < charViewportSidePad) {
			viewportPos.x = charViewportSidePad;
			actualWorldPos = Camera.main.ViewportToWorldPoint(viewportPos);
		}
		else {
			actualWorldPos = worldPos;
		}

		// position the cliffs
		Vector3 cliffPos = cliffTransform.position;
		// Keeps the cliff a fixed distance outside the character. For the enemy it is negated
		// along with the character, so the two cliffs stay symmetric.
		cliffPos.x = actualWorldPos.x - cliffCharOffsetX;
		if (isHero == false) {
			cliffPos.x *= -1f;
			actualWorldPos.x *= -1f;
		}

		GameObject result = Singleton<GameManager>.Instance.InstantiateDynamic(prefabChar, actualWorldPos, Quaternion.identity);
		// For right character, flip the x scale
		if (isHero == false) {
			// Mirrors the enemy so it faces the hero.
			result.transform.localScale = new Vector3(-1,1,1);
		}
		CharBase charBase = result.GetComponent<CharBase>();
		charBase.transform.parent = characterGroup;
		duelChar.character = charBase;
		cliffTransform.position = cliffPos;

		duelChar.EnergyBeam = energyBeam;
	}

	/// <summary>
	/// Routes a character's charge through the target, which may reduce it. A hit from the hero
	/// raises magicBalance and a hit from the enemy lowers it. Any other caller throws.
	/// </summary>
	public void ProcessAttack(DuelCharacter fromChar, float magicCharge) {
		if (fromChar == hero) {

			// call ProcessAttack on the enemy
			magicCharge = enemy.ProcessAttack(magicCharge);

			// boost the magic balance variable, which gives pluses to blue and minuses to red, from -1 to 1
			magicBalance += magicChargeMultiplier * magicCharge;

			// Get hit
			enemy.GetHit();
		}
		else if (fromChar == enemy) {
			magicCharge = hero.ProcessAttack(magicCharge);
			
			// boost the magic balance variable, which gives pluses to blue and minuses to red, from -1 to 1
			magicBalance -= magicChargeMultiplier * magicCharge;

			hero.GetHit();
		}
		else {
			throw new System.NotSupportedException("Received invalid attack from DuelCharacter " + fromChar.gameObject.name);
		}
	}
	
	public void SetSideMagicColor(FightSide side, MagicColor magicColor) {
		if (side == FightSide.Left) {
			hero.MagicColorId = magicColor;
			energyBeam.AddShot(side, 0.5f); // Add on the left
		}
		else {
			enemy.MagicColorId = magicColor;
			energyBeam.AddShot(side, 0.5f); // Add on the right
		}		
	}

	public DuelCharacter GetOtherDuelCharacter(DuelCharacter fromChar) {
		if (fromChar == hero) {
			return enemy;
		}
		else if (fromChar == enemy) {
			return hero;
		}
		else {
			throw new System.NotSupportedException("Invalid Character (not registered in MagicFight) " + fromChar.gameObject.name);
		}
	}

	void LateUpdate() {

		// Done on the first LateUpdate rather than in SetupScene, presumably so the enemy
		// character has finished its own setup.
		if (enemyVariationSet == false) {
			((Enemy)enemy.character).SetVariation(SingletonPersistent<LevelData>.Instance.enemyVariation);
			enemyVariationSet = true;
		}

		if (isFighting) {

			// Update timer if active
			if (countdownActive) {
				float deltaTime = Time.deltaTime;
				totalTimer += deltaTime; // track total time only

				// Update the elapsed time label
				if (showElapsedTime) {
					System.TimeSpan time = System.TimeSpan.FromSeconds(totalTimer);
					string timerText;
					// Hours are shown only past the first hour. For example 75.5 s gives "1:15.50"
					// and 3725 s gives "1:2:5.00". Minutes and seconds are not zero-padded.
					if ((int) time.TotalHours == 0) {	
						timerText = string.Format("{0}:{1}.{2:00}", time.Minutes, time.Seconds, time.Milliseconds / 10);
					}
					else {
						timerText = string.Format("{0}:{1}:{2}.{3:00}", time.Hours, time.Minutes, time.Seconds, time.Milliseconds / 10);
					}
					elapsedTimeLabel.text = timerText;
				}

				// The countdown pauses while a block is active, and timerWithoutBlocking counts
				// only unblocked time. In a life-point level only totalTimer advances.
				if (doTimedLevel && energyBeam.BlockEnabled == false) { // This timer only referenced in the case where this is a timed level.
					countdownTimer -= deltaTime;
					timerWithoutBlocking += deltaTime;

					// Give warnings when meeting those timer thresholds
					if (countdownTimer < countdownWarningNextTime) {
						GiveCountdownWarning();
						UpdateCountdownWarningTime();
					}

					// You lost. Call method
					if (countdownTimer < 0f) {
						EnemyWon();
					}
					// The beam falls linearly with the time left. Right after CountdownTimerStart
					// this equals magicBalanceStart.
					magicBalance = countdownTimer / countdownDuration;
				}		
			}

			// Update billboard visual based on magic strength
			magicBalanceFilter = StepTowardValue(magicBalanceFilter, magicBalance, magicBalanceTransferRate, Time.deltaTime);
			if (Mathf.Abs(magicBalanceFilter - magicBalance) < magicBalanceFilterThreshold) {
				magicBalanceFilter = magicBalance;
			}
			
			// Update the visual
			energyBeam.param = Mathf.Clamp01(magicBalanceFilter);
		}

		if (criticalStrikeEnabled) {
			UpdateCriticalStrike(true);
		}
	}

	void EnemyWon() {
		// Clamped to 0 and the countdown stopped, so the callback fires once and not again on
		// later frames.
		countdownTimer = 0f;
		countdownActive = false;
		if (enemyWonCallback != null) {
			enemyWonCallback();
		}
	}

	void UpdateCriticalStrike(bool showChange) {
		if (!criticalStrikeEnabled) {
			return;
		}

		bool newValue = IsCriticalStrikeActive();
		if (newValue) {
			criticalStrikeHasBeenActive = true;
		}

		if (newValue != energyBeam.CriticalStrikeActive) {
			energyBeam.CriticalStrikeSetActive(newValue);

			// Play sound
			if (showChange) {
				// The burst and icon-hide play only when strike mode ends after having been on at
				// least once. Any other change, including turning on, plays the reverse burst and
				// shows the icon.
				if (!newValue && criticalStrikeHasBeenActive) {
					AudioController.Play("ElectricalBurst01");
					ShowCriticalStrikeTimeIcon(false);
				}
				else {
					AudioController.Play("ReverseBurst");
					ShowCriticalStrikeTimeIcon(true);
				}
			}
		}
	}

	void ShowCriticalStrikeTimeIcon(bool appear) {
		if (criticalStrikeTimeSprite == null) {
			GameObject sprite = Singleton<GameManager>.Instance.InstantiateDynamic(criticalStrikeTimePrefab);
			criticalStrikeTimeSprite = sprite.GetComponent<SpriteAppear>();
		}
		criticalStrikeTimeSprite.transform.position = energyBeam.GetCriticalStrikePosition() + criticalStrikeTimeSpriteOffset;
		if (appear) {
			criticalStrikeTimeSprite.PlayForward();
		}
		else {
			criticalStrikeTimeSprite.PlayReverse();
		}
	}

	public bool IsCriticalStrikeActive() {
		// Counts as active while at least criticalStrikeTimeFromEnd seconds remain, so it ends as
		// the timer runs down past that mark.
		return countdownTimer >= criticalStrikeTimeFromEnd;
	}

	void StartLifePoints() {
		float basePoints = SingletonPersistent<LevelData>.Instance.heroLifePoints;
		int numSplats = SingletonPersistent<LevelData>.Instance.shapes.Count;
		string circleColors = SingletonPersistent<LevelData>.Instance.circleColors;
		// Each symbol in circleColors other than "a" counts. Rewards are capped by the number of
		// shapes. For example base 5, reward 1, 3 shapes and "abca" gives min(3,2)=2, so capacity
		// 7.
		int numSymbols = circleColors.Replace("a",string.Empty).Length;
		int numRewards = Mathf.Min(numSplats, numSymbols);
		float currentHeartPoints = basePoints + SingletonPersistent<LevelData>.Instance.heroLifePointsReward * numRewards; // This is the maximum fill of hearts
		// Capacity is drawn as whole hearts, so float drift such as 6.9999 must snap to 7.
		currentHeartPoints = BiasToInteger(currentHeartPoints, 0.01f); // need a bit of float bias to confirm this is integer, because it will be displaed as individual hearts. 
		heroLifePoints = basePoints;
		heroLifePointsStart = basePoints;
		enemyLifePoints = basePoints;
		heartCapacityBase = currentHeartPoints;
		heartCapacity = currentHeartPoints;
		UpdateLifePointBalance();

		// Create target hearts for perfect, good
		StartLifePointGoals(currentHeartPoints - SingletonPersistent<LevelData>.Instance.goalLifePointMistakes1, currentHeartPoints - SingletonPersistent<LevelData>.Instance.goalLifePointMistakes2);
	}

	void LifePointRestore() {
		heroLifePoints = heartCapacityBase;
		UpdateHearts();
	}

	public void AddHeroLifePoints(float points) {
		// Ignored during a permanent block and in timed levels, so the shield freezes life points.
		if (!energyBeam.IsBlockPermanent() && !SingletonPersistent<LevelData>.Instance.doTimedLevel) {
			heroLifePoints += points;
			if (heroLifePoints < 0f) {
				heroLifePoints = 0f;
			}
			heroLifePoints = BiasToInteger(heroLifePoints, 0.01f); // add a bit of bias to make sure 5.000001 snaps to 5
			UpdateLifePointBalance();
		}
	}

	void UpdateLifePointBalance() {
		// compute balance of points, where 0 is enemy holding a perfect game, 1 is player holding a perfect game
		magicBalance = Mathf.Clamp01(heroLifePoints / (Mathf.Max(heroLifePoints,heroLifePointsStart) + enemyLifePoints)); // max keeps it legally clamped to 0.5
		if (heroLifePoints <= 0f) {
			EnemyWon();
		}
		
		UpdateHearts();
	}

	// At start, create star markers
	void StartLifePointGoals(float goal1, float goal2) {
		float[] goals = new float[3];
		goals[0] = 0.5f;
		goals[1] = goal1; // great, but missed a couple
		goals[2] = goal2; // doing okay, but missed more
		GameObject heartHolder = heartsGrid.transform.parent.gameObject;
		float gridCellWidth = heartsGrid.cellWidth;
		for (int index = 0; index < goals.Length; index++) {
			GameObject goalHeart = NGUITools.AddChild(heartHolder, heartStarGoalPrefab);
			// Offsets are in cell widths from the grid parent. A goal of n points puts the star at
			// the right edge of heart n, and the 0.5 entry marks the left edge of the first heart.
			float xOffset = (goals[index] - 0.5f) * gridCellWidth;
			goalHeart.transform.localPosition = new Vector3(xOffset,0f,0f);
		}
	}

	// When the life points change, we need to redisplay the number of hearts
	void UpdateHearts() {
		// only do this if value has changed
		if (heartLastLifePoints != heroLifePoints) {
			// if we are past the capacity, move this capacity up
			if (heartCapacity < heroLifePoints) {
				heartCapacity = heroLifePoints;
			}

			// Only grows. Hearts beyond a lower count are never removed, and above 20 the extra
			// points are not shown.
			int newHeartCount = Mathf.Min((int)Mathf.Ceil(heartCapacity), maxHearts); // we should never display more hearts than the capacity. But cap it at 20 hearts.
			bool heartWasAdded = false;

			for (int index = 0; index < newHeartCount; index++) {
				if (hearts[index] == null) {
					// Create new heart in the empty spot
					GameObject heart = NGUITools.AddChild(heartsGrid.gameObject,heartPrefab);
					hearts[index] = heart.GetComponent<UIHeart>();
					heartWasAdded = true; // need to reconfigure position for multiple hearts when count changes
				}

				// all hearts show up to capacity, populated as far as possible
				hearts[index].Capacity = Mathf.Clamp01(heartCapacity - index);
				hearts[index].Filled = Mathf.Clamp01(heroLifePoints - index);
			}

			// Position the grid's parent so the center point is at zero
			if (heartWasAdded) {
				Transform gridParent = heartsGrid.transform.parent;
				Vector3 pos = gridParent.localPosition;
				// Centres the row. For example 5 hearts of width 40 shifts left by 80.
				pos.x = -(0.5f * (newHeartCount - 1)) * heartsGrid.cellWidth;
				gridParent.localPosition = pos;
				heartsGrid.Reposition();
			}
		}

		heartLastLifePoints = heroLifePoints;
	}

	public void HeartEnable(bool active) {
		heartsGrid.transform.parent.gameObject.SetActive(active);
	}

	// This method called by level result manager
	public void EndDuel(bool heroWon) {
		// energyBeamAudioObject is only set once StartFight has turned the beam on. Ending earlier
		// throws on the Stop call.
		hero.EndFight(heroWon);
		enemy.EndFight(!heroWon);
		isFighting = false;
		energyBeam.SetActive(false);

		// Stop the energy beam loop
		energyBeamAudioObject.Stop();
	}
	
	// COROUTINES
	
	public IEnumerator StartFight() {
		// Waits one frame so every object created in Start is initialized before the scene
		// transition.
		yield return null;

		// Fade to the game scene
		Singleton<EnvironmentManager>.Instance.TransitionGame(EnvironmentManager.GameMode.Fight);
		
		yield return new WaitForSeconds(startDelay);
		
		// Hero and enemy characters play their cast start action, which is quick and ends in a cast on the same frame
		// This coroutine waits until those cast animations are on the MagicOn frame
		isFighting = true;
		hero.character.PlayAction(CharBase.Action.Cast);
		enemy.character.PlayAction(CharBase.Action.Cast);
		// The beam must not appear until both casts reach their MagicOn frame.
		while (hero.character.MagicOn == false || enemy.character.MagicOn == false) {
			yield return null;
		}
		
		// turn on energy beam
		energyBeam.SetActive(true);
		// start the incantation sound (loop)
		energyBeamAudioObject = AudioController.Play("IncantatemLoop");
		AudioController.Play("FightSwish");

		hero.StartFight(null);
		enemy.StartFight(null);
		enemy.EnergyBeamColor = SingletonPersistent<Constants>.Instance.GetColor(SingletonPersistent<LevelData>.Instance.enemyColor);
		
		yield return new WaitForSeconds(fightTextFightDuration);
		
		// If no gem is left to draw, the level is already complete.
		if (Singleton<DrawLevelManager>.Instance.DrawNextGem() == false) {
			StartCoroutine(Singleton<DrawLevelManager>.Instance.DrawLevelComplete()); // All splats successfully cleared (this is an edge case)
		}
	}
	
	public void SetActive(bool active) {
		// If false, the characters and beam stay visible during drawing and only slow down and go
		// quieter.
		bool fightElementsActive = hideFightWhenInactive;

		
		playSpeed = active ? 1f : energyBeamSpeedDuringDraw;
		
		if (hero != null) {
			if (fightElementsActive) {
				hero.SetActive(active);
			}
			hero.character.PlaySpeed = playSpeed;
		}
		if (enemy != null) {
			if (fightElementsActive) {
				enemy.SetActive(active);
			}
			enemy.character.PlaySpeed = playSpeed;
		}
		if (energyBeam != null) {
			energyBeam.PlaySpeed = playSpeed;
			if (active) {
				energyBeam.SetActive(true);
				// Assumes StartFight has already created the beam audio.
				energyBeamAudioObject.volume = 1f;
			}
			else if (fightElementsActive) {
				energyBeam.SetActive(false);
				energyBeamAudioObject.volume = 0f;
			}
			else {
				energyBeamAudioObject.volume = energyBeamVolumeDuringDraw;
			}
		}
	}
	
	void SetFightText(string text) {
		if (fightText == null) {
			Transform cameraTransform = MyNGUITools.GetUICameraTransform();
			GameObject fightTextObject = MyNGUITools.AddChildNoScale((cameraTransform != null) ? cameraTransform.gameObject : null, fightTextPrefab);
			fightText = fightTextObject.GetComponent<UILabel>();
		}
		fightText.gameObject.SetActive(true);
		fightText.text = text;
		HOTween.From(fightText.transform, fightTextAnimDuration, new TweenParms().Prop("localScale",Vector3.zero).Ease(EaseType.EaseOutCubic));
	}

	public void StartHeroCasting() {
		hero.character.PlayAction(CharBase.Action.CastStrong);
	}
	
	public IEnumerator ShootMagic(bool fromHero, float hitFraction, float addTime, float addLifePoints, bool doBlock, bool doRevive) {
		float shootDelay = hero.GetShootDelay(doRevive);

		if (doBlock && fromHero) {
			// The block outlasts the shot's travel by 0.1 s, so the enemy cannot land a hit
			// between them.
			float blockTime = shootDelay + 0.1f;
			CountdownTimerBlock(blockTime, SingletonPersistent<Constants>.Instance.GetMagicColor(MagicColor.Green));
		}

		if (fromHero) {
			StartCoroutine(hero.ShootMagic(doRevive));

			// wait for them to hit their mark
			yield return new WaitForSeconds(shootDelay);

			// momentum bump
			if (hitFraction > 0f) {
				magicBalance += hitFraction;
			}


			if (doTimedLevel) {
				// Add timer, if awarded
				if (addTime > 0f) {
					CountdownTimerAdd( addTime );
				}
			}
			else { 
				// restore life points to opposite side of bar
				if (addLifePoints > 0f) {
					AddHeroLifePoints(addLifePoints);
				}
			}
		}
		else {
			StartCoroutine(enemy.ShootMagic(false));
			// On a timed level any enemy shot drains the balance to 0. In that mode the timer then
			// sets it again from the time left on the next frame.
			EnergyBeam.AddShot(enemy.side,energyBeamShootAmplitude);

			if (doTimedLevel) {
				magicBalance = 0f;
			}
			else { 
				// unless shield is activated, subtract a life point from the hero's total
				if (energyBeam.BlockEnabled) {
					yield break;
				}
				else {
					AddHeroLifePoints(-1f);
				}	
			}
		}
		
	}

	public Transform GetCharacterMagicSource(bool fromHero) {
		if (fromHero) {
			return hero.character.MagicSourceTransform;
		}
		else {
			return enemy.character.MagicSourceTransform;
		}
	}
	
	public void CountdownTimerStart(float duration, System.Action completeCallback) {
		enemyWonCallback = completeCallback;
		countdownActive = true;
		// Scaled so a fresh timer reads magicBalanceStart. For example 30 s at 0.85 gives a
		// duration of 35.29 s.
		countdownDuration = duration / magicBalanceStart;
		countdownTimer = duration; // magic balance is always enough to let you start from 100% to magicBalanceStart of even balance
		// A life-point level keeps the balance that its life points set.
		if (doTimedLevel) {
			magicBalance = magicBalanceStart;
		}
		timerWithoutBlocking = 0f;
		totalTimer = 0f;

		// Reset countdown warnings
		UpdateCountdownWarningTime();
	}

	public void CountdownTimerAdd(float duration) {
		countdownTimer += duration;
		
		// Let's say the timers are presently set from 0 to magicBalanceMaxBeforeWin, or from 0 to magicBalanceStart.
		// countdownTimer variable is now at the point related to that
		// Now they are adding duration, which is related to the game-wide ratio of duration / magicBalanceStart
		// So the countdownDuration must be bumped up if countdown goes past the max
		
		float maxTime = countdownTimer / magicBalanceMaxBeforeWin;
		if (countdownDuration < maxTime) {
			countdownDuration = maxTime;
			Debug.Log ("Changing countdownDuration to " + countdownDuration);
		}
		magicBalance = countdownTimer / countdownDuration;

		UpdateCountdownWarningTime();  // Check whether warning threshold changed

		SetCriticalStrikeParam();
	}

	public void CountdownTimerContinue() {
		countdownActive = true;
	}

	void GiveCountdownWarning() {
		AudioController.Play("CountdownWarning");
		Singleton<GameManager>.Instance.InstantiateDynamic(energyBeamWarningPrefab, EnergyBeam.Middle.position + new Vector3(0f,0f,1f), GetRandomZRotation());
	}

	void UpdateCountdownWarningTime() {
		// Update countdownWarningNextTime
		float lastTime = -0.001f; // just a bit negative
		// Warnings follow the music tempo. At 78 BPM a beat is 0.769 s, so offsets {4,2} put
		// warnings at about 3.08 s and 4.61 s left.
		float secondsPerBeat = 60f / SingletonPersistent<MusicManager>.Instance.MusicBPM;
		for (int i = 0; i < countdownWarnings.Length; i++) {
			float nextTime = lastTime + countdownWarnings[i] * secondsPerBeat;
			if (countdownTimer > nextTime) {
				lastTime = nextTime;
			}
			else {
				break; // can't go any further
			}
		}
		countdownWarningNextTime = lastTime;
	}

	public float GetMagicBalance() {
		return magicBalance;
	}
	public void SetMagicBalance(float fraction) {
		countdownTimer = fraction * countdownDuration;
		magicBalance = fraction;
	}
	
	public void CriticalStrikeEnable(float timer) {
		// A zero timer is taken to mean the countdown was never started.
		if (countdownTimer == 0f) {
			Debug.LogError("Must call CountdownTimerStart before calling CriticalStrikeEnable");
			return;
		}
		if (timer > 0f) {
			criticalStrikeEnabled = true;
			criticalStrikeTimeFromEnd = timer;
			SetCriticalStrikeParam();
		}
		UpdateCriticalStrike(false);
	}

	void SetCriticalStrikeParam() {
		if (criticalStrikeTimeFromEnd > 0f) {
			// The marker position along the beam. It is recomputed when added time grows
			// countdownDuration.
			float param = criticalStrikeTimeFromEnd / countdownDuration;
			energyBeam.CriticalStrikeParam = param;
		}
	}
	
	public float GetTimeWithoutBlocking() {
		return timerWithoutBlocking;
	}

	public float GetTotalTime() {
		return totalTimer;
	}

	public void CountdownTimerSetActive(bool active) {
		countdownActive = active;
	}

	public void CountdownTimerBlock(float time, Color color){
		energyBeam.AddShot(FightSide.Left,1f); // Hero color
		energyBeam.BlockActivate(time, color);
		hero.character.CastAgain(false);
	}

	public void CountdownTimerBlockPermanent(Color color){
		energyBeam.AddShot(FightSide.Left,1f); // Hero color
		energyBeam.BlockPermanent(color);

		// Restore life points, if applicable
		if (!doTimedLevel) {
			LifePointRestore();
		}
	
		// Restore magic balance to approximately where it would have been on the non-permanent side. Bump a little more in favor of the hero
		SetMagicBalance(blockPermanentBalance);

		// Show the timer ring as greatly drained
		enemy.character.Stamina = 0f;
		
		UpdateCriticalStrike(true);
	}

	public bool IsPermanentBlock() {
		return energyBeam.IsBlockPermanent();
	}
	
	public void OnPerformanceClick() {
		EnergyBeam.ToggleActive();
	}
}
