/*
 * Tracks one spell button's charge and draws it as a box that fills upward below the button.
 * StartCharge turns on per-frame charging. The first frame at full charge plays a scale pulse and
 * a sound. ActivateSpell spends a full charge or penalizes an early press. Awake must run before
 * MagicColor is set, because the setter tints the box that Awake creates.
 */
using UnityEngine;

using Holoville.HOTween;

public class MagicFightButtonProto : MonoBehaviourBase
{
	private float chargeTime;
	public float chargeDuration = 1.0f;
	
	public float chargeMax = 1.0f;
	public float chargeTimeDeduction = 0.2f;
	
	public GameObject boxPrefab;
	private Transform box;
	
	public float boxWidth = 5.0f;

	public float buttonAnimDuration = 0.2f;
	public float buttonMaxScale = 180.0f;

	private Sequence scaleSequence;
	private float buttonRestScale;
	
	private float chargeRateMult = 1.0f;
	
	private MagicColor magicColor;
	
	private bool showCharged = false;
	public bool IsCharged
	{
		get { return showCharged; }
	}
	
	private bool isActivated = false;
	
	public float ChargeRateMult 
	{ 
		get { return chargeRateMult; } 
		set { chargeRateMult = value; }
	}
	
	public MagicColor MagicColor
	{
		get
		{
			return magicColor;
		}
		set
		{
			magicColor = value;
			// Needs box, which exists only after Awake.
			box.GetComponent<Renderer>().material.color = SingletonPersistent<Constants>.Instance.GetMagicColor(value);
		}
	}
	
	void Awake()
	{
		box = Singleton<GameManager>.Instance.InstantiateDynamic(boxPrefab).transform;
		ResetCharge();
		
		isActivated = false;
		box.gameObject.SetActive(false);

		buttonRestScale = GetComponent<tk2dSprite>().scale.x;
	}
	
	/// <summary>
	/// Seconds spent past full charge, negative while still charging. For example, chargeTime 0.4
	/// with chargeDuration 1 gives -0.6.
	/// </summary>
	public float FullChargeTime()
	{
		return chargeTime - chargeDuration;
	}

	public float ActivateSpell() // return magic power
	{
		if(chargeTime >= chargeDuration)
		{
			ResetCharge();
			return chargeMax;
		}
		else
		{
			// An early press costs time. From 0.5, the default 0.2 deduction leaves 0.3, and
			// repeated presses can push the charge below zero.
			chargeTime -= chargeTimeDeduction;
			return 0.0f;
		}
	}
	
	private void ResetCharge()
	{
		chargeTime = 0.0f;
		showCharged = false;
	}
	
	public void ChargeSpell()
	{
		// Sets a full charge directly. The next Update then plays the pulse, unless it has already
		// played since the last reset.
		chargeTime = chargeDuration;
	}
		
   	public void StartCharge()
	{
		isActivated = true;
		box.gameObject.SetActive(true);
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(!isActivated)
		{
			return;
		}
		
		Vector3 p = transform.position;
		
		// Box height grows from 0 to boxWidth as charge goes from 0 to chargeDuration, and stays
		// capped after that; a charge below 0 after an early shot shows an empty box.
		float magicLevel = Mathf.Clamp01(chargeTime / chargeDuration) * boxWidth;
		
		// boxPos is the box's fixed bottom edge, boxWidth/2 below the button. Shifting the center
		// by half the height keeps that edge in place. With boxWidth 5 and magicLevel 2.5, the
		// center sits 1.25 above the bottom.
		Vector3 boxPos = p + new Vector3(0, -(boxWidth / 2.0f), boxWidth / 2.0f + 1.0f);
		box.position = boxPos + new Vector3(0, magicLevel / 2.0f, 0);
		box.localScale = new Vector3(boxWidth / 1, magicLevel / 1, boxWidth / 1);
		
		// Charge is added after drawing, so the box shows the level from the start of this frame.
		chargeTime += Time.deltaTime * chargeRateMult;
		
		if(chargeTime >= chargeDuration && !showCharged)
		{
			ShowCharged();
		}
	}
	
	void ShowCharged()
	{
		// The flag stays true until ResetCharge, so the pulse plays once per charge.
		showCharged = true;
		
		if(scaleSequence == null)
		{
			tk2dSprite sprite = GetComponent<tk2dSprite>();

			// Built once and kept alive with AutoKill(false), so later charges can Restart it
			// without new tweens.
			scaleSequence = new Sequence(new SequenceParms().Loops(1, LoopType.Restart).AutoKill(false));
			scaleSequence.Append(HOTween.To(sprite, 0.05f, new TweenParms().Prop("scale", new Vector3(buttonMaxScale, buttonMaxScale, buttonMaxScale)).Ease(EaseType.Linear)));
			scaleSequence.Append(HOTween.To(sprite, buttonAnimDuration, new TweenParms().Prop("scale", new Vector3(buttonRestScale, buttonRestScale, buttonRestScale)).Ease(EaseType.EaseInOutCubic)));
		}
		
		scaleSequence.Restart();
		
		AudioController.Play("Swipe");
	}
}
