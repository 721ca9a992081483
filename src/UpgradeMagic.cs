/*
 * Spawns small animated sprites ("flares") around the object. Update emits at a random rate
 * interpolated by level between minEmitRate and maxEmitRate. Boost emits boostEmitCount flares at
 * once. Each flare takes a random offset inside emitRect, a random tilt and scale, and an
 * animation chosen by color. It is then parented to this object on the same layer.
 */
using UnityEngine;

public class UpgradeMagic : MonoBehaviourBase
{
    public MagicColor magicColorId;
    public float level;
    public GameObject magicSpritePrefab;
    public float minEmitRate = 5.0f; // emits/s
    public float maxEmitRate = 20.0f;
    public float emitScaleMin = 0.5f;
    public float emitScaleMax = 1.2f;
    public float emitOffsetZ = -1.0f;
    public float emitRotation = 15.0f; // degrees
    public int boostEmitCount = 10;

    float emitChance = 0.0f;
    public Rect emitRect;

    bool isStarted = false;

    void Start()
    {
        if (isStarted)
            return;
        isStarted = true;
    }

    public void Boost()
    {
        for (int i = 0; i < boostEmitCount; ++i)
            EmitFlare();
    }

    void EmitFlare()
    {
        Transform t = transform;
        float emitRot = Random.Range(-emitRotation, emitRotation);
        float emitScale = Random.Range(emitScaleMin, emitScaleMax);
        Quaternion rot = Quaternion.Euler(0.0f, 0.0f, emitRot);
        Vector3 pos = t.position + new Vector3(Random.Range(emitRect.xMin, emitRect.xMax),
            Random.Range(emitRect.yMin, emitRect.yMax), emitOffsetZ);

        // Red, green, yellow and blue have their own animations, and green picks one of two at
        // random. Any other color uses an empty animation name.
        string anim;
        switch (magicColorId)
        {
            case MagicColor.Red:
                anim = "FlameletC";
                break;
            case MagicColor.Green:
                anim = (Random.value < 0.5f) ? "LifeLeafA" : "LifeShootB";
                break;
            case MagicColor.Yellow:
                anim = "ElectricB";
                break;
            case MagicColor.Blue:
                anim = "IceA";
                break;
            default:
                anim = string.Empty;
                break;
        }
        tk2dAnimatedSprite emitSprite = SpriteBase.CreateAnimSprite(magicSpritePrefab,
            anim, pos, rot, emitScale, Color.white);
        // Parent to UpgradeMagic object
        Transform objT = emitSprite.transform;
        // The flare keeps the world position computed above.
        objT.parent = t;
        objT.position = pos;
        // The flare takes this object's layer, so cameras culling by layer draw it together with
        // this object.
        emitSprite.gameObject.layer = gameObject.layer;
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

	void Update()
    {
        // Lerp clamps level to 0..1. For example, level 0.5 gives 12.5 emits per second, about a
        // 21% chance per frame at 60 fps. At most one flare is emitted per frame.
        float emitRate = Mathf.Lerp(minEmitRate, maxEmitRate, level);
        if (Random.value < emitRate * Time.deltaTime)
        {
            emitChance -= Mathf.Floor(emitChance);
            EmitFlare();
        }
	}
}
