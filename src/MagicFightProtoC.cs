/*
 * Runs a tug-of-war duel in which each side's buttons charge over time and fire when activated.
 * The player taps hero buttons, while EnemyUpdate picks enemy buttons at random. Each activation
 * adds to that side's pending charge, and BoltUpdate drains both charges into boltCenter in
 * opposite directions until it reaches 0 or 1. Hero spells whose FullChargeTime is below
 * perfectTime drop bonus objects that can be tapped for fire, stamina, shield or recharge effects.
 * StartFight sets doBolt, starts every button charging and only then launches EnemyUpdate; Update
 * runs the bolt, stamina and shield steps only while doBolt is true.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using System.Collections.Generic;

public class MagicFightProtoC : MonoBehaviourBase
{
	public GameObject[] buttons;
	private MagicColor[] buttonMagicColor;
	public GameObject[] enemyButtons;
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
	/// Hero charge raises it, while enemy charge and enemyBoltBaseRate lower it; 1 or above reports
	/// Victory, 0 or below Defeat.
	/// </summary>
	private float boltCenter = 0.5f;
	// hero charge for magic attack
	private float heroBoltCharge = 0.0f;
	public float heroBoltChargeMultiplier = 0.1f;
	public float heroBoltTransferRate = 1.0f;
	// enemy charge for magic attack
	private float enemyBoltCharge = 0.0f;
	public float enemyBoltChargeMultiplier = 0.1f;
	public float enemyBoltTransferRate = 1.0f;
	// enemy incramental advance for the center
	public float enemyBoltBaseRate = 0.0f;

	public float BoltTransferMin = 0.005f;

	private Vector3 heroBoltStartP;
	private Vector3 enemyBoltStartP;

	public TextMesh fightText;
	public float fightTextStartDelay = 0.25f;
	public float fightTextReadyDuration = 0.5f;
	public float fightTextFightDuration = 0.5f;
	public float fightTextAnimDuration = 0.2f;

	public float startDelay = 0.25f;
	public float startDemoAnimDuration = 0.5f;

	public WandBarProto heroStaminaBar;
	public WandBarProto enemyStaminaBar;
	public float heroNoStaminaChargeMult = 0.5f;
	public float enemyNoStaminaChargeMult = 0.5f;

	private float perfectTime = 0.5f; // within 1/2-sec of being charged == perfect
	/// <summary>
	/// Bonuses currently on screen; OnTapBonus removes an entry when it destroys its object.
	/// </summary>
	private List<GameObject> bonuses;
	public GameObject bonusDropPrefab;
	public GameObject heroShield;
	public Rect bonusDropBounds;
	public float bonusDropZ = -3.0f;
	// bonus dropping attributes
	public float bonusDropRatio = 1.0f;
	public float bonusFireCharge = 0.5f;
	public float bonusStaminaCharge = 0.25f;
	public float bonusShieldDuration = 2.0f;
	public float bonusShieldBlockRatio = 0.5f;
	/// <summary>
	/// Seconds of shield left; while positive, EnemyUpdate scales enemy charge gains down.
	/// </summary>
	private float bonusShieldTimer = 0.0f;

	// randomized enemy spell
	public float enemyCheckTime = 0.2f;
	public float enemyPressButtonTime = 0.2f;
	public float enemyAudioPitch = 2.0f;
	public float enemyAudioVolume = 0.2f;

	private bool doBolt = false;
	
	protected void Start()
	{
		buttonMagicColor = new MagicColor[buttons.Length];
		// Both loops below assume enemyButtons has the same length as buttons: more entries would
		// overrun this array, and fewer would overrun enemyButtons in the charge-copy loop.
		enemyButtonMagicColor = new MagicColor[buttons.Length];
		for(int i = 0;i < buttons.Length;++i) {
			buttonMagicColor[i] = GetSpriteColor(buttons[i]);
			// Each button component also gets its color, which CreateBonus later hands on to the
			// bonus.
			buttons[i].GetComponent<MagicFightButtonProto>().MagicColor = buttonMagicColor[i];
		}
		for (int i = 0; i < enemyButtons.Length; ++i) {
			enemyButtonMagicColor[i] = GetSpriteColor(enemyButtons[i]);
			enemyButtons[i].GetComponent<MagicFightButtonProto>().MagicColor = enemyButtonMagicColor[i];
		}
		
		StartCoroutine(StartFight());
		heroBoltStartP = heroBolt.transform.localPosition;
		enemyBoltStartP = enemyBolt.transform.localPosition;
		
		ParticleSystem.EmissionModule em = sparks.GetComponent<ParticleSystem>().emission;
		em.rateOverTime = new ParticleSystem.MinMaxCurve(0.0f);

		bonuses = new List<GameObject>();
		for(int i = 0;i < buttons.Length;++i) {
			MagicFightButtonProto heroButton = buttons[i].GetComponent<MagicFightButtonProto>();
			MagicFightButtonProto enemyButton = enemyButtons[i].GetComponent<MagicFightButtonProto>();
			// Each enemy button copies the charge settings of the hero button at the same index,
			// so both sides charge alike.
			enemyButton.chargeDuration = heroButton.chargeDuration;
			enemyButton.chargeMax = heroButton.chargeMax;
		}
	}

	/// <summary>
	/// Any sprite name outside the four known cases falls back to Red.
	/// </summary>
	private MagicColor GetSpriteColor(GameObject go)
	{
		string spriteName = go.GetComponent<tk2dSprite>().GetCurrentSpriteDef().name;
		MagicColor mc;
		switch (spriteName) {
		case "ButtonFire":
			mc = MagicColor.Red;
			break;
		case "ButtonElectric":
			mc = MagicColor.Yellow;
			break;
		case "ButtonLife":
			mc = MagicColor.Green;
			break;
		case "ButtonIce":
			mc = MagicColor.Blue;
			break;
		default:
			mc = MagicColor.Red;
			break;
		}
		return mc;
	}

	void OnEnable()
	{
		EasyTouch.On_TouchStart += On_Tap;
	}
	
	void UnsubscribeEvent()
	{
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
		if (buttonPressedIndex >= 0) {
			MagicFightButtonProto magicButtonProto = buttons[buttonPressedIndex].GetComponent<MagicFightButtonProto>();
			// Read before ActivateSpell; a value under perfectTime drops a bonus, but only when
			// the spell returns a positive charge.
			float fullChargeTime = magicButtonProto.FullChargeTime();
			float magicCharge = magicButtonProto.ActivateSpell();
			if (magicCharge > 0.0f) {
				// With the default multiplier 0.1, a spell charge of 1 adds 0.1, which BoltUpdate
				// moves into boltCenter over the following frames.
				heroBoltCharge += magicCharge * heroBoltChargeMultiplier;
				AudioController.Play("Thunder Clap", 0.5f);

				if (fullChargeTime < perfectTime) {
					CreateBonus(magicButtonProto.MagicColor);
				}
			}
			else {
				// A non-positive result adds nothing and only plays the swipe sound; the bolt
				// color still changes below.
				AudioController.Play("Swipe");
			}
			heroBolt.GetComponent<Renderer>().material.color = SingletonPersistent<Constants>.Instance.GetMagicColor(buttonMagicColor[buttonPressedIndex]);
		}

		// Runs on every tap and acts only when the picked object is a bonus in the list.
		OnTapBonus(gesture);
	}

	void OnTapBonus(Gesture gesture)
	{
		int bonusPressedIndex = -1;
		for(int i = 0;i < bonuses.Count;++i) {
			if (gesture.pickObject == bonuses[i]) {
				bonusPressedIndex = i;
				break;
			}
		}
		if (bonusPressedIndex >= 0) {
			MagicFightBonusProto bonusProto = bonuses[bonusPressedIndex].GetComponent<MagicFightBonusProto>();
			MagicColor magicColor = bonusProto.MagicColor;
			ActivateBonus(magicColor);
			// Destroyed and removed together, so the list does not keep a reference to this
			// destroyed object.
			GameObject.Destroy(bonuses[bonusPressedIndex]);
			bonuses.RemoveAt(bonusPressedIndex);
		}
	}

	private void CreateBonus(MagicColor magicColor)
	{
		// Float Random.Range can return either bound, so drops land anywhere inside
		// bonusDropBounds, at a fixed depth of bonusDropZ.
		Vector3 pos = new Vector3(Random.Range(bonusDropBounds.xMin, bonusDropBounds.xMax), 
		                          Random.Range(bonusDropBounds.yMin, bonusDropBounds.yMax), 
		                          bonusDropZ);
		GameObject bonusObject = Singleton<GameManager>.Instance.InstantiateDynamic(bonusDropPrefab, pos, Quaternion.identity);
		bonusObject.GetComponent<MagicFightBonusProto>().MagicColor = magicColor;
		bonuses.Add(bonusObject);
	}

	private void ActivateBonus(MagicColor bonusMagicColor)
	{
		// Red adds bonusFireCharge through the same multiplier as a spell (0.5 × 0.1 = 0.05 by
		// default); Green refills the hero stamina bar, Blue raises the shield and Yellow calls
		// ChargeSpell on every hero button.
		switch (bonusMagicColor) {
		case MagicColor.Red:
			heroBoltCharge += bonusFireCharge * heroBoltChargeMultiplier;
			AudioController.Play("Thunder Clap", 0.5f);
			break;
		case MagicColor.Green:
			heroStaminaBar.Recharge(MagicColor.Green, bonusStaminaCharge);
			AudioController.Play("Thunder Clap", 0.2f);
			break;
		case MagicColor.Blue:
			ActivateShield();
			break;
		case MagicColor.Yellow:
			for(int i = 0;i < buttons.Length;++i) {
				MagicFightButtonProto buttonProto = buttons[i].GetComponent<MagicFightButtonProto>();
				buttonProto.ChargeSpell();
			}
			break;
		}
	}

	private void ActivateShield()
	{
		// Another Blue bonus restarts the full duration rather than adding to the time left.
		bonusShieldTimer = bonusShieldDuration;
		heroShield.SetActive(true);
	}

	protected void Update()
	{
		if (doBolt) {
			BoltUpdate();
			StaminaUpdate();
			ShieldUpdate();
		}
	}

	private IEnumerator EnemyUpdate()
	{
		// doBolt is checked only at the top of each pass, so one more pass may run after the fight
		// ends.
		while (doBolt) {
			yield return new WaitForSeconds(enemyCheckTime);
			// Picks any enemy button with equal chance; an uncharged pick costs only
			// enemyCheckTime before the next try.
			int selectedButtonId = Random.Range(0, enemyButtons.Length);
			MagicFightButtonProto buttonProto = enemyButtons[selectedButtonId].GetComponent<MagicFightButtonProto>();
			if (buttonProto.IsCharged) {
				float magicCharge = buttonProto.ActivateSpell();
				if (magicCharge > 0.0f) {
					float boltChargeAdd = magicCharge * enemyBoltChargeMultiplier;
					if (bonusShieldTimer > 0.0f) {
						// With the default block ratio of 0.5, a gain of 0.1 becomes 0.05 while
						// the shield is up.
						boltChargeAdd *= (1.0f - bonusShieldBlockRatio);
					}
					enemyBoltCharge += boltChargeAdd;
					AudioObject ao = AudioController.Play("Thunder Clap", enemyAudioVolume);
					if (ao != null) {
						// The pitch is set only when Play returned an audio object.
						ao.GetComponent<AudioSource>().pitch = enemyAudioPitch;
					}
				}
				enemyBolt.GetComponent<Renderer>().material.color = SingletonPersistent<Constants>.Instance.GetMagicColor(enemyButtonMagicColor[selectedButtonId]);
				// After a charged pick the enemy also waits enemyPressButtonTime, spacing out
				// back-to-back activations.
				yield return new WaitForSeconds(enemyPressButtonTime);
			}
		}
	}
	
	private void BoltUpdate()
	{
		// charge diminishment
		float heroTransfer = heroBoltTransferRate * Time.deltaTime * heroBoltCharge;
		// Below BoltTransferMin the remainder moves at once, so the charge reaches zero instead of
		// shrinking forever; with rate 1, a 0.02 s frame and charge 0.5, 0.01 moves.
		if (Mathf.Abs(heroBoltCharge) < BoltTransferMin) heroTransfer = heroBoltCharge;
		heroBoltCharge -= heroTransfer;
		boltCenter += heroTransfer;
		// increment the enemy
		boltCenter -= enemyBoltBaseRate * Time.deltaTime;


		// Enemy charge drains the same way but pushes boltCenter the other way; with both charges
		// at 0.3 and equal rates, the two transfers cancel.
		float enemyTransfer = enemyBoltTransferRate * Time.deltaTime * enemyBoltCharge;
		if (Mathf.Abs(enemyBoltCharge) < BoltTransferMin) enemyTransfer = enemyBoltCharge;
		enemyBoltCharge -= enemyTransfer;
		boltCenter -= enemyTransfer;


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

	private void StaminaUpdate()
	{
		float heroRechargeMult = 1.0f;
		// Recomputed every frame, so buttons return to full rate once the bar is above zero again;
		// an empty bar halves charging with the default 0.5.
		if (heroStaminaBar.Charge <= 0.0f) heroRechargeMult = heroNoStaminaChargeMult;
		for(int i = 0;i < buttons.Length;++i) {
			MagicFightButtonProto heroButton = buttons[i].GetComponent<MagicFightButtonProto>();
			heroButton.ChargeRateMult = heroRechargeMult;
		}
		
		float enemyRechargeMult = 1.0f;
		if (enemyStaminaBar.Charge <= 0.0f) enemyRechargeMult = enemyNoStaminaChargeMult;
		for(int i = 0;i < enemyButtons.Length;++i) {
			MagicFightButtonProto enemyButton = enemyButtons[i].GetComponent<MagicFightButtonProto>();
			enemyButton.ChargeRateMult = enemyRechargeMult;
		}
	}

	private void ShieldUpdate()
	{
		// Keeps counting below zero after the shield is off, which EnemyUpdate reads as no shield.
		bonusShieldTimer -= Time.deltaTime;
		if (bonusShieldTimer <= 0.0f) {
			heroShield.SetActive(false);
		}
	}


	private IEnumerator StartFight()
	{	
		yield return new WaitForSeconds(startDelay);
		SetFightText("Ready");
		yield return new WaitForSeconds(fightTextReadyDuration);
		SetFightText("FIGHT");
		// StartBolts must run before EnemyUpdate starts, because that coroutine loops only while
		// doBolt is true and would otherwise exit at once.
		StartBolts();
		// start charging the spells
		for(int i = 0;i < buttons.Length;++i) {
			MagicFightButtonProto magicButtonProto = buttons[i].GetComponent<MagicFightButtonProto>();
			magicButtonProto.StartCharge();
		}
		for(int i = 0;i < enemyButtons.Length;++i) {
			MagicFightButtonProto magicButtonProto = enemyButtons[i].GetComponent<MagicFightButtonProto>();
			magicButtonProto.StartCharge();
		}
		StartCoroutine(EnemyUpdate());
		// wait and turn off SetFightText("FIGHT");
		yield return new WaitForSeconds(fightTextFightDuration);
		fightText.gameObject.SetActive(false);
	}
	
	private void SetFightText(string text)
	{
		fightText.gameObject.SetActive(true);
		fightText.text = text;
		HOTween.From(fightText.transform, fightTextAnimDuration, new TweenParms().Prop("localScale", 
		                                                                                new Vector3(0.0f, 0.0f, 0.0f)).Ease(EaseType.EaseOutCubic));
	}
	
	private void StartBolts()
	{
		doBolt = true;
		boltsParent.SetActive(true);
		// Both stamina bars get a full Green recharge as the fight begins.
		heroStaminaBar.Recharge(MagicColor.Green, 1.0f);
		enemyStaminaBar.Recharge(MagicColor.Green, 1.0f);
	}

	// **** DEBUG
	void OnGUI() {
		// Debug button that restarts the duel by reloading the active scene.
		if (GUILayout.Button("Restart")) {
			UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		}
	}
}
