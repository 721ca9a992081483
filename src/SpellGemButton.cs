/*
 * Charges a spell button over time and releases the charge when activated. While charging is
 * enabled, Update adds frame time, scaled by the stamina and round multipliers, and drives the
 * gem's animation time. It can also resize an optional bar behind the button. Reaching
 * chargeDuration triggers ShowCharged once. ActivateSpell then pays out chargeMax and resets, or
 * applies a time penalty if fired early.
 */
using UnityEngine;

public class SpellGemButton : MonoBehaviourBase
{
    private float chargeTime;
    private bool showCharged = false;
    private bool isCharging = false;

    public float chargeDuration = 1.0f;
    public float chargeMax = 1.0f;
    public float chargeTimeDeduction = 0.5f; // seconds

    public bool showBox = false;
    public GameObject boxPrefab;
    private Transform box;

    public bool IsCharged { get { return showCharged; } }

    private SpellGem spellGem;
    private MagicColor magicColor;

    private float staminaChargeRateMult = 1.0f;
    /// <summary>
    /// The stamina and round multipliers multiply each other in Update. For example, 1.5 and 2.0
    /// charge three times faster than real time.
    /// </summary>
    public float StaminaChargeRateMult { get { return staminaChargeRateMult; } set { staminaChargeRateMult = value; } }
    private float roundChargeRateMult = 1.0f;
    public float RoundChargeRateMult { set { roundChargeRateMult = value; } }

    public float boxWidth = 5.0f;
    public float boxOffsetZ = 1.0f;
    public float boxChargedScale = 1.2f;

    public float chargeAudioVolume = 1.0f;

    public SpellGem SpellGem
    {
        get
        {
            return spellGem;
        }
        set
        {
            // Assigning a gem sets its color and makes chargeDuration equal to the gem's total
            // timeline. Update feeds chargeTime into that same timeline.
            spellGem = value;
            spellGem.SetPlayStage();
            MagicColor = spellGem.MagicColor;
            chargeDuration = spellGem.spellGemTimes.TotalTime();
        }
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
            if (showBox && box != null)
                box.GetComponent<Renderer>().material.color = SingletonPersistent<Constants>.Instance.GetMagicColor(value);
        }
    }

	// Use this for initialization
	void Awake()
    {
        // ResetCharge resets chargeTime and Spell Gem
        ResetCharge();
        // isCharging should default to stop
        isCharging = false;
        if (showBox)
        {
            // The bar is created once and stays hidden until EnableCharging(true).
            box = Singleton<GameManager>.Instance.InstantiateDynamic(boxPrefab).transform;
            box.gameObject.SetActive(false);
        }
	}

    public void SetSelectable(bool selectable)
    {
        Collider col = GetComponent<Collider>();
        if (col != null)
            col.enabled = selectable;
    }

    /// <summary>
    /// Returns how far charging has gone past full. For example, chargeTime 1.3 with chargeDuration
    /// 1.0 gives 0.3; an incomplete charge gives a negative value.
    /// </summary>
    public float FullChargeTime()
    {
        return chargeTime - chargeDuration;
    }

    /// <summary>
    /// If fired early, the charge loses chargeTimeDeduction and can drop below zero. For example,
    /// 0.3 of 1.0 becomes -0.2, returns 0, and the player must wait longer.
    /// </summary>
    public float ActivateSpell()
    {
        float outValue;
        if (chargeTime >= chargeDuration)
        {
            ResetCharge();
            outValue = chargeMax;
        }
        else
        {
            chargeTime -= chargeTimeDeduction;
            outValue = 0.0f;
        }
        return outValue;
    }

    void ResetCharge()
    {
        chargeTime = 0.0f;
        showCharged = false;
        if (spellGem != null)
        {
            spellGem.StartPlayback(true);
            spellGem.SetPlayState(false);
        }
    }

    /// <summary>
    /// Added seconds are not scaled by the multipliers. The next Update notices if the charge is
    /// now full.
    /// </summary>
    public void ChargeSpell(float addSeconds)
    {
        chargeTime += addSeconds;
    }

    public void EnableCharging(bool enable)
    {
        isCharging = enable;
        if (showBox && box != null)
            box.gameObject.SetActive(enable);
        if (spellGem != null && enable)
        {
            spellGem.StartPlayback(true);
        }
    }

	// Update is called once per frame
    void Update()
    {
        if (!isCharging)
            return;

        // Visualizes the current charge
        if (showBox)
        {
            Vector3 pos = transform.position;
            // Fraction of charge clamped to 0..1, so the bar stops growing at boxWidth except for the
            // charged scale-up, and is empty while an early shot leaves the charge below 0.
            float size = Mathf.Clamp01(chargeTime / chargeDuration) * boxWidth;
            if (showCharged)
                size *= boxChargedScale;
            // Anchor at the back edge of the button
            Vector3 anchor = pos + new Vector3(0.0f, -boxWidth / 2.0f, boxWidth / 2.0f + boxOffsetZ);
            // The bar's center is raised by half its height, so its bottom stays at the anchor.
            // For example, boxWidth 5 at half charge gives a height of 2.5 centered 1.25 above the
            // anchor.
            box.position = anchor + new Vector3(0.0f, size / 2.0f, 0.0f);
            box.localScale = new Vector3(boxWidth / 1.0f, size / 1.0f, boxWidth / 1.0f);
        }
        // Animate the charge sequence in the Spell Gem
        if (spellGem != null)
        {
            // The gem is shown the charge from before this frame's increment.
            spellGem.spellGemTimes.SetTime(chargeTime);
        }
        chargeTime += Time.deltaTime * staminaChargeRateMult * roundChargeRateMult;
        // The showCharged flag keeps ShowCharged from repeating until ResetCharge clears it.
        if (chargeTime >= chargeDuration && !showCharged)
        {
            ShowCharged();
        }
	}

    void ShowCharged()
    {
        showCharged = true;
        if (spellGem != null)
        {
            spellGem.SetPlayState(true);
        }
        if (chargeAudioVolume > 0.0f)
            AudioController.Play("ButtonReadyLondon", chargeAudioVolume, 0.0f, 0.0f);
    }
}
