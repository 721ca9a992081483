/*
 * Emits animated magic particles at random from a tinted bonus sprite. Setting MagicColor colors
 * the sprite and picks that color's animation clip and scale. Each Update may spawn one particle
 * with those picks.
 */
using UnityEngine;

public class MagicFightBonusProto : SpriteBase
{
    private int animClipId;
    private float typeScale;
    
    public GameObject magicSpritePrefab;
	
	public float aliveDuration = 4.0F;
    private MagicColor magicColorId;
	
	public float magicEmitChance = 0.1F;
	public float magicOffsetZ = 1.0F;
	
	public float fireScale = 1.0F;
	public float lifeScale = 1.25F;
	public float electricScale = 0.75F;
	public float iceScale = 0.6F;
	
	public MagicColor MagicColor
	{
		get
		{
			return magicColorId;
		}
		set
		{
			magicColorId = value;
			GetComponent<tk2dSprite>().color = SingletonPersistent<Constants>.Instance.GetMagicColor(magicColorId);
			UpdateAnimClip();
		}
	}
	
	void Start()
	{
	}
	
	/// <summary>
	/// Clip ids are read from the prefab's animated sprite, which is the sprite each particle is
	/// created from. A color outside the four cases keeps the previous clip and scale, and both
	/// start at 0.
	/// </summary>
	void UpdateAnimClip()
	{
		tk2dAnimatedSprite magicType = magicSpritePrefab.GetComponent<tk2dAnimatedSprite>();
		
		switch(magicColorId)
		{
		case MagicColor.Red:
			animClipId = magicType.GetClipIdByName("FlameletC");
            typeScale = fireScale;
			break;
		case MagicColor.Green:
			animClipId = magicType.GetClipIdByName("LifeLeafA");
            typeScale = lifeScale;
			break;
		case MagicColor.Yellow:
			animClipId = magicType.GetClipIdByName("ElectricB");
            typeScale = electricScale;
			break;
		case MagicColor.Blue:
			animClipId = magicType.GetClipIdByName("IceA");
            typeScale = iceScale;
			break;
		}
	}
	
	void EmitMagic()
	{
		// Each particle sits magicOffsetZ along z from the bonus, with a random z rotation and the
		// current color's scale.
		tk2dAnimatedSprite animatedSprite = CreateAnimSprite(magicSpritePrefab, null, transform.position + new Vector3(0, 0, magicOffsetZ), GetRandomZRotation(), typeScale);
		animatedSprite.Play(animClipId);
	}
	
	void Update()
	{
		// The chance applies per frame, so the emit rate follows the frame rate. At 60 frames per
		// second, 0.1 averages about six particles a second.
		if(Random.value < magicEmitChance)
		{
			EmitMagic();
		}
	}
}
