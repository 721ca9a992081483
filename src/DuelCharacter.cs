/*
 * Connects one duelist's character to the fight: it owns the current magic color and pushes it to
 * its side of the shared energy beam, and it plays shooting by color through ShootMagicController.
 * It also scales outgoing attack charge and reduces incoming charge while the shield timer is
 * positive. EnergyBeam must be assigned before the color changes; otherwise the update is skipped
 * with a warning. Start creates the shield object, and StartFight and EndFight switch the
 * per-frame shield update on and off.
 */
using UnityEngine;
using System.Collections;

public class DuelCharacter : MonoBehaviourBase {
    public CharBase character;
    public FightSide side;

    private MagicColor magicColorId;
    private Color energyBeamColor;

    public MagicColor startMagicColor;

    public bool isPlayerControlled;
    private bool isFighting = false;
    public SpellGemButton[] buttons;
    private EnergyBeam energyBeam;

    public GameObject spellGemButtonPrefab;

    public GameObject shieldPrefab;
    private GameObject shieldGo;
	private float shieldTimer;
    
    public float castAgainAnimShootDelay = 0.2f;
    public float castReviveAnimShootDelay = 0.5f;
    public float shootTime = 0.3f;
    public float magicChargeMultiplier = 1;

    public float bonusPerfectTime = 0.5f;
    public int bonusFireShotCount= 4;
    public float bonusFireAttackCharge = 0.5f;
    public float shieldDuration = 5;
    public float shieldBlockRatio = 0.5f;
    public float electricGemChargeSeconds = 2f;

    public Vector3 copyButtonSpacing= new Vector3(0, -5, 0);
    
    public MagicColor MagicColorId {
        get { return magicColorId; }
        // Setting the id looks up its color and sends it straight to the beam side given by side.
        set {
            magicColorId = value;
            energyBeamColor = Constants.Instance.GetMagicColor(magicColorId);
            EnergyBeamUpdate();
        }
    }

    public Color EnergyBeamColor {
        set {
            energyBeamColor = value;
            EnergyBeamUpdate();
        }
    }

    public EnergyBeam EnergyBeam {
        set { energyBeam = value; }
    }

    private void Start() {
        // The shield is created once and kept hidden. Its base rotation is mirrored between the
        // left (-90) and right (90) fighters.
        shieldGo = Singleton<GameManager>.Instance.InstantiateDynamic(shieldPrefab);
        var iceShield = shieldGo.GetComponent<IceShield>();
        iceShield.rotationBase = side == FightSide.Left ? -90 : 90;
        shieldGo.SetActive(false);
        isFighting = false;
    }

    public void CopyButtons(DuelCharacter sourceChar) {
        // New button instances are built from the source's buttons, copying their color and charge
        // settings rather than sharing the objects.
        buttons = new SpellGemButton[sourceChar.buttons.Length];
        for (int i = 0; i < buttons.Length; i++) {
			var buttonPrefab = sourceChar.buttons [i];
			var button = Singleton<GameManager>.Instance.InstantiateDynamic(spellGemButtonPrefab).GetComponent<SpellGemButton>();
			buttons [i] = button;
  			button.MagicColor = buttonPrefab.MagicColor;
			button.chargeDuration = buttonPrefab.chargeDuration;
			button.chargeMax = buttonPrefab.chargeMax;
			var t = buttons[i].transform;
			// Buttons are stacked from the character's position; at the default spacing, button 2
			// sits 10 units below it.
			t.position = character.transform.position + i * copyButtonSpacing;
        }
    }

    public void GetHit() {
        character.HitWhileCasting();
    }

	public IEnumerator ShootMagic(bool revive) {
        character.CastAgain(revive);

        // Animation time is divided by PlaySpeed, so a speed of 2 halves the shot time from 0.3 to
        // 0.15 seconds.
        float shootTimeLocal = this.shootTime / character.PlaySpeed;

        yield return new WaitForSeconds(GetShootDelay(revive));

        // Only fighters that are not on the right play the swish sound.
        if (side != FightSide.Right) {
            AudioController.Play("FightSwish");
        }
        // The shot travels from the character's magic source to the middle of the energy beam.
        // Colors other than these five fire nothing.
        switch (magicColorId) {
            case MagicColor.Red:
                Singleton<ShootMagicController>.Instance.ShootFire(character.MagicSourceTransform, energyBeam.Middle, shootTimeLocal);
                break;
            case MagicColor.Green:
                Singleton<ShootMagicController>.Instance.ShootLife(character.MagicSourceTransform, energyBeam.Middle, shootTimeLocal);
                break;
            case MagicColor.Yellow:
                Singleton<ShootMagicController>.Instance.ShootElectricity(character.MagicSourceTransform, energyBeam.Middle, shootTimeLocal);
                break;
            case MagicColor.Blue:
                Singleton<ShootMagicController>.Instance.ShootIce(character.MagicSourceTransform, energyBeam.Middle, shootTimeLocal);
                break;
            case MagicColor.Gray:
                Singleton<ShootMagicController>.Instance.ShootAsh(character.MagicSourceTransform, energyBeam.Middle, shootTimeLocal);
                break;
        }
    }

    public void CastAgain(bool revive) {
        character.CastAgain(revive);
    }

    public float GetShootDelay(bool doRevive)
    {
        if (doRevive)
        {
            // Example: with a PlaySpeed of 2, the revive delay is 0.5 / 2 = 0.25 seconds and the
            // normal delay 0.2 / 2 = 0.1 seconds.
            return castReviveAnimShootDelay / character.PlaySpeed;
        }
        else
        {
            return castAgainAnimShootDelay / character.PlaySpeed;
        }
    }

    void EnergyBeamUpdate() {
        if (energyBeam != null) {
            if (side == FightSide.Left) {
                energyBeam.LeftColor = energyBeamColor;
            }
            else {
                energyBeam.RightColor = energyBeamColor;
            }
        }
        else {
            Debug.LogWarning("energyBeam is null, skipping update");
        }
    }

    public void StartFight(DuelCharacterAI ai) {
        character.StaminaReset();

        isFighting = true;
        // Going through the property pushes the starting color to the beam, so the beam must
        // already be assigned.
        MagicColorId = startMagicColor;
    }

    public void EndFight(bool win) {
        if (win)
        {
            character.PlayAction(CharBase.Action.Win);
        }
        else
        {
            character.PlayAction(CharBase.Action.Defeat);
        }
        // Hiding the shield here matters because ShieldUpdate stops running once isFighting is
        // false.
        shieldGo.SetActive(false);
        isFighting = false;
    }

    public void Attack(float charge) {
        // The multiplier lets each fighter hit harder or softer; the fight manager then resolves
        // the attack.
        MagicFightManager.Instance.ProcessAttack(this, charge * magicChargeMultiplier);
    }

    public void BonusFireAttack(float fraction) {
        Attack(bonusFireAttackCharge);
    }

    public float ProcessAttack(float magicAttackCharge) {
        if (shieldTimer > 0) {
            // Example: with a shieldBlockRatio of 0.5, an incoming charge of 10 becomes 5 while
            // the shield timer is positive.
            magicAttackCharge *= 1 - shieldBlockRatio;
        }

        return magicAttackCharge;
    }

    void ShieldUpdate() {
        shieldTimer -= Time.deltaTime;
        if (shieldTimer > 0) {
            // While active, the shield follows the middle of the energy beam every frame.
            shieldGo.transform.localPosition = energyBeam.Middle.position;
        }
        else {
            shieldGo.SetActive(false);
        }
    }

	void Update () {
        if (isFighting) {
            ShieldUpdate();
        }
    }

	// Activate or deactivate the character on the screen
	public void SetActive(bool active) {
		// Only act if the character is loaded
		if (character != null) {
			character.SetActive(active);
		}
	}
}
