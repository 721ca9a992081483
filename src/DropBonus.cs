/*
 * A tappable pickup (coin or heart) that spins, pulses its glow and sometimes emits magic sprites
 * until its lifetime runs out. Activate sets its kind, stores a touch callback and draws a beam
 * from the source to it. EasyTouch tap and drag events call that callback when they hit this
 * object. Update counts aliveTimer down from aliveDuration, and Finish, which is guarded so it
 * runs only once, plays the unreveal effect and destroys the object.
 */
using UnityEngine;
using System;

public class DropBonus : SpriteBase
{
	public enum BonusType {
		Coin,
		Heart
	}

    public BonusType bonusType;
    private float aliveTimer;
    public float aliveDuration = 4;
    public GameObject magicSpritePrefab;
    public GameObject monoMagicSpritePrefab;

    public float magicEmitChance = 0.1f;
    public float magicOffsetZ = 1;
    public float rotationSpeed = 180f;

    private tk2dSpriteAnimationClip animClip;
	private float typeScale;
    public float fireScale = 1;
    public float lifeScale = 1.25f;
    public float electricScale = 0.75f;
    public float iceScale = 0.6f;

    public float emitRadius = 3;
    private float emitDirection = 1;
    public tk2dSprite glowSprite;
    public float glowMinScale;
    public float glowMaxScale = 100;
    public float glowSizzleVariation = 0.3f;

    public float bonusActivateLineWidth = 20;

    public float revealScale = 2;
    public float unRevealDuration = 0.3f;

    private bool isFinished = false;

	public BonusType BonusTypeProperty {
		get { return bonusType; }
	}

    private MagicColor magicColorId;
    private Color color;
    public MagicColor MagicColor {
        get {
            return magicColorId;
        }
        // Setting the color also tints the glow and the sprites created later by Activate and
        // EmitReveal. It should therefore be assigned before Activate, since color otherwise keeps
        // its default value.
        set {
            magicColorId = value;
            color = Constants.Instance.GetMagicColor(magicColorId);
            glowSprite.color = color;
            UpdateAnimClip();
        }
    }

	private OnTouchDelegate onTouchCallback;
	public delegate void OnTouchDelegate(DropBonus dropBonus);

    void Start()
    {
        aliveTimer = aliveDuration;
        isFinished = false;

        UpdateAnimClip();
    }
    private void OnEnable()
    {
        // Subscribing in OnEnable and unsubscribing in OnDisable and OnDestroy keeps disabled or
        // destroyed pickups from receiving gestures. Removing a handler twice is harmless for C#
        // events.
        EasyTouch.On_Drag += On_Drag;
        EasyTouch.On_SimpleTap += On_Tap;
    }
    private void UnsubscribeEvent()
    {
        EasyTouch.On_Drag -= On_Drag;
        EasyTouch.On_SimpleTap -= On_Tap;
    }
    private void OnDisable()
    {
        UnsubscribeEvent();
    }
    private void OnDestroy()
    {
        UnsubscribeEvent();
        onTouchCallback = null;
    }
    private void On_Tap(Gesture gesture)
    {
        // Tap gestures are global, so only taps whose picked object is this pickup count.
        if (gesture.pickObject != this.gameObject)
            return;
        if (onTouchCallback != null)
        {
            onTouchCallback(this);
        }
    }

    private void On_Drag(Gesture gesture)
    {
        var camera = EasyTouch.GetCamera();
        Ray ray = camera.ScreenPointToRay(new Vector3(gesture.position.x, gesture.position.y, 0));

        RaycastHit hit;

        // Drags are checked with a raycast against the spell-button layer up to 10000 units away.
        // The callback can therefore fire on every drag event that passes over this pickup.
        if (Physics.Raycast(ray, out hit, 10000f, (int)Constants.Instance.SpellButtonLayerMask))
        {
            GameObject goDrag = hit.collider.gameObject;
            if (goDrag == this.gameObject && onTouchCallback != null)
            {
                onTouchCallback(this);
            }
        }
    }
    private void UpdateAnimClip()
    {
        // EmitMagic relies on the clip and scale cached here. This needs magicSpritePrefab to
        // carry a tk2dAnimatedSprite.
        var magicTac = magicSpritePrefab.GetComponent<tk2dAnimatedSprite>();
		animClip = magicTac.GetClipByName("ElectricB");
        typeScale = fireScale;
    }

    public void Activate(Vector3 sourcePosition, BonusType bType, OnTouchDelegate onTouch) {
		onTouchCallback = onTouch;
        // The reveal effect is created before bonusType changes, using the current color.
        EmitReveal(true);
		bonusType = bType;

        switch (bonusType) {
            case BonusType.Coin:
                Sprite.SetSprite(Sprite.GetSpriteIdByName("Coin"));
                break;
            case BonusType.Heart:
                Sprite.SetSprite(Sprite.GetSpriteIdByName("Heart"));
                break;
        }
		
        Vector3 targetPos = transform.position;
        Vector3 beamSource = SpriteBase.ProjectPointToPlane(sourcePosition, targetPos.z);
        var sprite = SpriteBase.CreateAnimSprite(monoMagicSpritePrefab, "QuickBeamA", Vector3.zero, Quaternion.identity, 1, color);
        SpriteBase.SetEndPoints(sprite, beamSource, targetPos, 0, 0, true, bonusActivateLineWidth);
    }

    private void EmitMagic()
    {
        Quaternion q = GetRandomZRotation();

        // The emission point lies on a circle of emitRadius around the center, at the same random
        // angle the sprite is rotated by.
        Vector3 p = q * new Vector3(0, emitDirection * emitRadius, 0);
        Vector3 magicPos = transform.position + new Vector3(0, 0, magicOffsetZ) + p;
        // The sprite is created without a clip and then plays the cached clip from frame 0.
        var s = CreateAnimSprite(magicSpritePrefab, null, magicPos, q, typeScale, Color.white);
        s.Stop();
        s.Play(animClip, 0);
    }
    private void EmitReveal(bool show)
    {
        string animName = show ? "RevealA" : "UnrevealA";
        Vector3 magicPos = transform.position + new Vector3(0, 0, magicOffsetZ);
        CreateAnimSprite(monoMagicSpritePrefab, animName, magicPos, GetRandomZRotation(), revealScale, color);
    }

    public void Finish() {
        if (!isFinished) {
            EmitReveal(false);
            isFinished = true;
            GameManager.Destroy(this.gameObject);
        }
    }

    void Update()
    {
        // The per-frame chance scales with the frame time, which gives about magicEmitChance
        // emissions per second (0.1 at the default) whatever the frame rate.
        if (UnityEngine.Random.value < magicEmitChance * Time.deltaTime) {
            EmitMagic();
        }

        // aliveTimer/aliveDuration falls from 1 to 0, so the glow shrinks from glowMaxScale to
        // glowMinScale. Halfway through at the defaults it is 50, varied by ±15%.
        float glowScale = Mathf.Lerp(glowMinScale, glowMaxScale, aliveTimer / aliveDuration ) * (1 + glowSizzleVariation * UnityEngine.Random.Range(-0.5f, 0.5f));
        glowSprite.scale = new Vector3(glowScale, glowScale, glowScale);

        transform.Rotate(0, 0, rotationSpeed * Time.deltaTime);

        aliveTimer -= Time.deltaTime;
        // Finish destroys the object, so this triggers once after aliveDuration seconds (4 at the
        // default). The isFinished guard covers an earlier call to Finish.
        if (aliveTimer <= 0) {
            Finish();
        }
    }
}
