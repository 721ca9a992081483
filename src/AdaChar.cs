/*
 * Ada's outfit setters hide bones or swap and restore bone textures on the animation that
 * CharBase.Start builds. Start also moves the magic source onto the wand. Each setter first runs
 * Start if it has not yet run, so outfit calls made before Unity starts the component still find
 * the animation.
 */
using UnityEngine;

public class AdaChar : CharBase
{
	public Vector3 wandMagicOffset = new Vector3(90f, 0, 0);

	private Transform wandTransform;

	private bool isStarted = false;

	public override void Start()
	{
		// The flag lets the setters run Start early; when Unity later calls Start, it returns at
		// once instead of building a second animation.
		if (isStarted) return;
		isStarted = true;
		
		base.Start();

		wandTransform = charAnim.GetSpriteTransform("Wand");

		// Replaces the MagicSource bone found by base.Start with a new object under the wand bone,
		// offset by wandMagicOffset in wand space, so magic follows the wand.
		magicSourceTransform = new GameObject("MagicSource").transform;
		magicSourceTransform.parent = wandTransform;
		magicSourceTransform.localPosition = wandMagicOffset;
		magicSourceTransform.localRotation = Quaternion.identity;
		magicSourceTransform.localScale = Vector3.one;
	}

	public void SetWand(string wandName)
	{
		if (!isStarted) Start();
		charAnim.SwapBoneTexture("Wand", "Ada", "WandBasicCherry", "Ada", wandName);
	}

	public void SetSashActive(bool active)
	{
		if (!isStarted) Start();
		charAnim.HideBone("Sash", !active);
	}
	
	/// <summary>
	/// Hood and HoodBack are hidden when uncloaked, while HeadBand shows only then.
	/// </summary>
	public void SetUncloaked(bool uncloaked)
	{
		if (!isStarted) Start();
		charAnim.HideBone("Hood", uncloaked);
		charAnim.HideBone("HoodBack", uncloaked);
		charAnim.HideBone("HeadBand", !uncloaked);
	}

	public void SetCuffs(bool cuffsOn)
	{
		if (!isStarted) Start();

		if (cuffsOn)
		{
			charAnim.SwapBoneTexture("LLowArm", "Ada", "LLowArm", "Ada", "LLowArmB");
			charAnim.SwapBoneTexture("RLowArm", "Ada", "RLowArm", "Ada", "RLowArmB");
		}
		else
		{
			charAnim.RestoreBoneTexture("LLowArm");
			charAnim.RestoreBoneTexture("RLowArm");
		}
	}
	
	public void SetBrooch(bool flowerBrooch)
	{
		if (!isStarted) Start();
		if (flowerBrooch)
		{
			charAnim.SwapBoneTexture("Brooch", "Ada", "BroochA", "Ada", "BroochC");
		}
		else
		{
			charAnim.RestoreBoneTexture("Brooch");
		}
	}

	public void SetBelt(bool jewelBelt)
	{
		if (!isStarted) Start();
		if (jewelBelt)
		{
			charAnim.SwapBoneTexture("Belt", "Ada", "BeltA", "Ada", "BeltC");
		}
		else
		{
			charAnim.RestoreBoneTexture("Belt");
		}
	}

	public void SetArmor(bool armor)
	{
		if (!isStarted) Start();
		if (armor)
		{
			charAnim.SwapBoneTexture("Torso", "Ada", "Torso", "Ada", "TorsoB");
		}
		else
		{
			charAnim.RestoreBoneTexture("Torso");
		}
	}

	protected override void Update()
	{
		base.Update();
		UpdateAnimTest();
	}
}
