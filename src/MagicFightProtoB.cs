/*
 * Runs a rhythm-based tug-of-war duel. The player taps on-screen buttons in the order and timing
 * set by magicRhythmItems, and each tap raises or lowers a pending charge. BoltUpdate drains that
 * charge into boltCenter while the enemy pulls it back at a fixed rate. Start maps button sprites
 * to colors and launches StartFight, which plays the button demo, shows Ready and FIGHT, then sets
 * doBolt. Taps are ignored and BoltUpdate does not run until doBolt is true, and both stop once
 * boltCenter reaches 0 or 1. heroRhythmTimer is shared: On_Tap adds each beat's duration to it and
 * Update counts it down.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween.Core;
using Holoville.HOTween;

public class MagicFightProtoB : MonoBehaviourBase
{
	public GameObject[] buttons;
	private MagicColor[] buttonMagicColor;
	private MagicColor[] enemyButtonMagicColor;

	public GameObject heroBolt;
	public GameObject enemyBolt;
	public GameObject sparks;
	public GameObject boltsParent;
	// left to right
	// 0.0 : hero victory
	// 1.0 : enemy victory
	public float boltWidthMax = 100.0f;
	/// <summary>
	/// Meeting point of the two bolts; hero charge raises it, and BoltUpdate reports Victory at 1
	/// or above and Defeat at 0 or below.
	/// </summary>
	private float boltCenter = 0.5f;
	/// <summary>
	/// Push not yet applied to boltCenter; successful taps raise it, misses lower it, and
	/// BoltUpdate drains a fraction of it each frame.
	/// </summary>
	private float heroBoltCharge = 0.0f;
	public float heroBoltSuccessRate = 0.2f;
	public float heroBoltFailRate = -0.2f;
	public float heroBoltTransferRate = 1.0f;
	public float heroBoltMinCharge = 0.005f;
	public float enemyBoltBaseRate = 0.2f;
	private Vector3 heroBoltStartP;
	private Vector3 enemyBoltStartP;

	// rhythm
	[System.Serializable]
	public class MagicRhythmItem
	{
		public int buttonId;
		public float duration;
	}
	public MagicRhythmItem[] magicRhythmItems;
	public float rhythmDurationMult = 1.0f;
	public float perfectBeatTolerance = 0.1f;
	public float beatTolerance = 0.2f;

	/// <summary>
	/// Seconds until the next expected beat; positive when a tap comes early, negative when it
	/// comes late.
	/// </summary>
	private float heroRhythmTimer = 0.0f;
	private int heroRhythmIndex = 0;
	public TextMesh comboText;
	public float comboMultiplier;
	public float comboDuration = 1.0f;
	public TextMesh rhythmText;
	public float rhythmMessageDuration = 1.0f;
	private float rhythmMessageY;
	private Tweener rhythmMessageTween;

	public TextMesh fightText;
	public float fightTextStartDelay = 0.25f;
	public float fightTextReadyDuration = 0.5f;
	public float fightTextFightDuration = 0.5f;
	public float fightTextAnimDuration = 0.2f;

	public float startDelay = 0.25f;
	public float startDemoAnimDuration = 0.5f;

	/// <summary>
	/// Gate for both tap handling and BoltUpdate; StartBolts sets it and Victory or Defeat clears
	/// it.
	/// </summary>
	private bool doBolt = false;

	protected void Start()
	{
		buttonMagicColor = new MagicColor[buttons.Length];
		enemyButtonMagicColor = new MagicColor[buttons.Length];
		for(int i = 0;i < buttons.Length;++i) {
			// A sprite name outside these four cases leaves the entry at the enum's default value.
			string spriteName = buttons[i].GetComponent<tk2dSprite>().GetCurrentSpriteDef().name;
			switch (spriteName) {
			case "ButtonFire":
				buttonMagicColor[i] = MagicColor.Red;
				break;
			case "ButtonElectric":
				buttonMagicColor[i] = MagicColor.Yellow;
				break;
			case "ButtonLife":
				buttonMagicColor[i] = MagicColor.Green;
				break;
			case "ButtonIce":
				buttonMagicColor[i] = MagicColor.Blue;
				break;
			}
		}
		for (int i = 0; i < enemyButtonMagicColor.Length; ++i) {
			// Random.Range with int arguments excludes the upper bound, so this picks one of the
			// first four enum values.
			enemyButtonMagicColor[i] = (MagicColor)Random.Range(0, 4);
		}

		StartCoroutine(StartFight());	
		heroBoltStartP = heroBolt.transform.localPosition;
		enemyBoltStartP = enemyBolt.transform.localPosition;

		ParticleSystem.EmissionModule em = sparks.GetComponent<ParticleSystem>().emission;
		em.rateOverTime = new ParticleSystem.MinMaxCurve(0.0f);

		SetCombo(0);
		rhythmText.gameObject.SetActive(false);
		rhythmMessageY = rhythmText.transform.position.y;
	}

	void OnEnable()
	{
		EasyTouch.On_TouchStart += On_Tap;
	}

	void UnsubscribeEvent()
	{
		// Called from both OnDisable and OnDestroy; removing a handler that is not subscribed has
		// no effect, so the second call changes nothing.
		EasyTouch.On_TouchStart -= On_Tap;
	}

	void OnDisable()
	{ 
		UnsubscribeEvent();
	}
	
	void OnDestroy()
	{ 
		UnsubscribeEvent();
	}

	void On_Tap(Gesture gesture)
	{
		if(!doBolt) return;

		// return the index of the pressed button
		int buttonPressedIndex = -1;
		for(int i = 0;i < buttons.Length;++i) {
			if (gesture.pickObject == buttons[i]) {
				buttonPressedIndex = i;
				break;
			}
		}
		if (buttonPressedIndex == -1) return;
		
		bool success = false;
		// A tap counts toward the chain only when it is the button the current rhythm item
		// expects; once the chain is done, heroRhythmIndex equals the length and any tap falls
		// through to the miss branch.
		if (heroRhythmIndex < magicRhythmItems.Length && 
			buttonPressedIndex == magicRhythmItems[heroRhythmIndex].buttonId) {
			// The first beat starts the clock at zero and replays the button demo, so it passes
			// the tolerance check whenever beatTolerance is not negative; later beats are judged
			// against the countdown.
			if (heroRhythmIndex == 0) {
				heroRhythmTimer = 0.0f;
				StartCoroutine(AnimButtonSequence());
			}
			else {
				SetRhythmMessage(heroRhythmTimer, buttonPressedIndex);
			}
			if (Mathf.Abs(heroRhythmTimer) <= beatTolerance) {
				success = true;
				// Each hit weighs more than the last: with the default 0.2, the third beat (index
				// 2) adds 0.6.
				heroBoltCharge += heroBoltSuccessRate * (heroRhythmIndex + 1);
				AudioController.Play("Thunder Clap", 0.5f);
				float duration = magicRhythmItems[heroRhythmIndex].duration * rhythmDurationMult;
				// Opens the window for the next beat. With duration 0.5 and multiplier 1 the timer
				// becomes 0.5, so a tap 0.45 s later sees 0.05, which passes both tolerances.
				heroRhythmTimer += duration;
				heroRhythmIndex++;
				if (heroRhythmIndex >= magicRhythmItems.Length) {
					// Completing the chain guarantees a charge of at least 1.25 times the
					// remaining gap to 1; for example, boltCenter 0.6 gives a charge of at least
					// 0.5.
					heroBoltCharge = Mathf.Max(heroBoltCharge, (1.0f - boltCenter) * 1.25f);
				}
			}
		}
		if (!success) {
			// With the default -0.2, a miss pulls boltCenter toward 0 and the chain restarts from
			// its first button.
			heroBoltCharge += heroBoltFailRate;
			AudioController.Play("Swipe");
			heroRhythmIndex = 0;
		}
		heroBolt.GetComponent<Renderer>().material.color = SingletonPersistent<Constants>.Instance.GetMagicColor(buttonMagicColor[buttonPressedIndex]);
		// The pressed button is hidden. A miss restarts the chain, so every button shows again;
		// a hit shows the next beat's button, which may be the one just hidden.
		buttons[buttonPressedIndex].SetActive(false);
		if (!success) {
			foreach (GameObject button in buttons) button.SetActive(true);
		}
		else if (heroRhythmIndex < magicRhythmItems.Length) {
			buttons[magicRhythmItems[heroRhythmIndex].buttonId].SetActive(true);
		}
	}

	private void SetCombo(int multiplier)
	{
		comboText.gameObject.SetActive(true);
		if (multiplier > 0) {
			// The text shows heroRhythmIndex, not the multiplier argument; the From tween grows
			// the text from half size to its current scale and hides it when done.
			comboText.text = "Chain "+heroRhythmIndex;
			HOTween.From(comboText.transform, comboDuration, new TweenParms().Prop("localScale",new Vector3(0.5f, 0.5f, 0.5f)).Ease(EaseType.EaseOutCubic)
	             .OnStepComplete(ComboComplete));	
		}
		else {
			comboText.gameObject.SetActive(false);
		}
	}

	private void ComboComplete()
	{
		comboText.gameObject.SetActive(false);
	}

	private void SetRhythmMessage(float timer, int buttonIndex)
	{
		// Checks run in order: beyond beatTolerance either way gives Early or Late, between the
		// two tolerances blanks the text, and inside perfectBeatTolerance gives Perfect. A timer
		// exactly at ±perfectBeatTolerance matches no branch and keeps the previous text.
		if (timer > beatTolerance)
			rhythmText.text = "Early";
		else if (timer > perfectBeatTolerance)
			rhythmText.text = string.Empty;
		else if (timer < -beatTolerance)
			rhythmText.text = "Late";
		else if (timer < -perfectBeatTolerance)
			rhythmText.text = string.Empty;
		else if (Mathf.Abs(timer) < perfectBeatTolerance)
			rhythmText.text = "Perfect";
	
		// The message starts over the tapped button, at the height captured in Start, and rises 5
		// units.
		Vector3 pos = buttons[buttonIndex].transform.position;
		pos.y = rhythmMessageY;
		rhythmText.transform.position = pos;
		Vector3 ePos = pos + new Vector3(0.0f, 5.0f, 0.0f);
		// Killing the old tween first stops two tweens from moving the same transform;
		// AutoKill(false) keeps the finished tweener alive so this reference can still be killed
		// later.
		if (rhythmMessageTween != null) rhythmMessageTween.Kill();
		rhythmMessageTween = HOTween.To(rhythmText.transform, rhythmMessageDuration, new TweenParms().Prop("position",ePos).Ease(EaseType.EaseOutCubic)
             .OnStepComplete(RhythmComplete).AutoKill(false));	
		rhythmText.gameObject.SetActive(true);
	}

	private void RhythmComplete()
	{
		rhythmText.gameObject.SetActive(false);
	}

	protected void Update()
	{
		if (doBolt) BoltUpdate();
		// Runs every frame, even before the fight; the first beat of a chain resets it, so earlier
		// values do not matter.
		heroRhythmTimer -= Time.deltaTime;
	}

	private void BoltUpdate()
	{
		// charge diminishment
		float transfer = heroBoltTransferRate * Time.deltaTime * heroBoltCharge;
		// Without this the charge would shrink geometrically and never reach zero; below
		// heroBoltMinCharge the whole remainder moves at once.
		if (Mathf.Abs(heroBoltCharge) < heroBoltMinCharge) transfer = heroBoltCharge;
		heroBoltCharge -= transfer;
		boltCenter += transfer;
		// increment the enemy
		boltCenter -= enemyBoltBaseRate * Time.deltaTime;
		// check victory
		if (boltCenter >= 1.0f) {
			SetFightText("Victory");
			boltsParent.SetActive(false);
			doBolt = false;
		}
		else if (boltCenter <= 0.0f) {
			SetFightText("Defeat");
			boltsParent.SetActive(false);
			doBolt = false;
		}
		// update visuals
		Vector3 boltFocus = Vector3.Lerp(heroBoltStartP, enemyBoltStartP, boltCenter);
		
		Transform heroBoltT = heroBolt.transform;
		Transform enemyBoltT = enemyBolt.transform;
		heroBoltT.localPosition = Vector3.Lerp(heroBoltStartP, boltFocus, 0.5f);
		heroBoltT.localScale = new Vector3(Mathf.Abs(heroBoltStartP.x - boltFocus.x) - 1.0f, 2.0f, 2.0f);
		enemyBoltT.localPosition = Vector3.Lerp(enemyBoltStartP, boltFocus, 0.5f);
		enemyBoltT.localScale = new Vector3(Mathf.Abs(enemyBoltStartP.x - boltFocus.x) - 1.0f, 2.0f, 2.0f);
		Transform sparksT = sparks.transform;
		Vector3 p = sparksT.position;
		sparksT.position = new Vector3(boltFocus.x, p.y, p.z);
	}

	private IEnumerator StartFight()
	{
		yield return new WaitForSeconds(startDelay);
		// Waiting on the nested coroutine holds Ready back until the demo sequence has finished.
		yield return StartCoroutine(AnimButtonSequence());
		// fight text
		yield return new WaitForSeconds(fightTextStartDelay);
		SetFightText("Ready");
		yield return new WaitForSeconds(fightTextReadyDuration);
		SetFightText("FIGHT");
		StartBolts();
		yield return new WaitForSeconds(fightTextFightDuration);
		fightText.gameObject.SetActive(false);
	}

	private IEnumerator AnimButtonSequence()
	{
		// Each item pops its button's sprite to scale 180 in 0.05 s and eases it back to 115. It
		// then waits that item's duration, matching the spacing On_Tap judges against; the last
		// item has no wait after it.
		for (int rhythmI = 0; rhythmI < magicRhythmItems.Length; ++rhythmI) {
			Sequence seq = new Sequence(new SequenceParms().Loops(1, LoopType.Incremental));
			GameObject button = buttons[magicRhythmItems[rhythmI].buttonId];
			tk2dSprite sprite = button.GetComponent<tk2dSprite>();
			seq.Append(HOTween.To(sprite, 0.05f, new TweenParms().Prop("scale", new Vector3(180.0f, 180.0f, 180.0f)).Ease(EaseType.Linear)));
			seq.Append(HOTween.To(sprite, startDemoAnimDuration, new TweenParms().Prop("scale", new Vector3(115.0f, 115.0f, 115.0f)).Ease(EaseType.EaseInOutCubic)));
			seq.Play();
			AudioController.Play("Swipe", 1.0f, 0.1f, 0.0f);
			if (rhythmI < (magicRhythmItems.Length - 1))
				yield return new WaitForSeconds(magicRhythmItems[rhythmI].duration * rhythmDurationMult);
			else break;
		}
	}

	private void SetFightText(string text)
	{
		fightText.gameObject.SetActive(true);
		fightText.text = text;
		HOTween.From(fightText.transform, fightTextAnimDuration, new TweenParms().Prop("localScale", new Vector3(0.0f, 0.0f, 0.0f)).Ease(EaseType.EaseOutCubic));

	}
	
	private void StartBolts()
	{
		doBolt = true;
		boltsParent.SetActive(true);
	}

	// **** DEBUG
	void OnGUI() {
		if (GUILayout.Button("Restart")) {
			// Debug button that restarts the duel by reloading the active scene.
			UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		}
	}
}
