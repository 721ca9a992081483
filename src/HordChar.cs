/*
 * The Hord enemy caches its Core bone in Start, and Update keeps the core particle system on that
 * bone each frame. SetVariation picks one of nine looks by swapping head and shoulder textures,
 * and hides the jaw bone for variation 8.
 */
using UnityEngine;

public class HordChar : Enemy 
{
	public ParticleSystem coreParticleSystem;
	public float coreMagicOffsetZ = 4f; //depth of where magic particles are in space

	private Transform coreParent;

	public override void Start()
	{
		base.Start();
		coreParent = charAnim.GetBoneTransform("Core");
	}

	public override int VariationCount { get { return 9; } }

	public override void SetVariation(int variation)
	{
		// Restoring first makes each variation start from the default textures, so swaps from an
		// earlier call do not stack.
		charAnim.RestoreTextures();

		// Only variation 8 sets this flag; the HideBone call after the switch shows the jaw again
		// for every other valid variation.
		bool unique = false;

		switch (variation)
		{
			case 0: { break; }
			case 1:
				{
					charAnim.SwapTexture("Hord", "HeadATop", "Hord", "HeadBTop");
					charAnim.SwapTexture("Hord", "HeadAJaw", "Hord", "HeadBJaw");
					charAnim.SwapTexture("Hord", "RShoulderA", "Hord", "RShoulderB");
					break;
				}
			case 2:
				{
					charAnim.SwapTexture("Hord", "HeadATop", "Hord", "HeadCTop");
					charAnim.SwapTexture("Hord", "HeadAJaw", "Hord", "HeadCJaw");
					charAnim.SwapTexture("Hord", "RShoulderA", "Hord", "RShoulderA");
					break;
				}
			case 3:
				{
					charAnim.SwapTexture("Hord", "HeadATop", "Hord", "HeadDTop");
					charAnim.SwapTexture("Hord", "HeadAJaw", "Hord", "HeadDJaw");
					charAnim.SwapTexture("Hord", "RShoulderA", "Hord", "RShoulderD");
					break;
				}
			case 4:
				{
					charAnim.SwapTexture("Hord", "HeadATop", "Hord", "HeadETop");
					charAnim.SwapTexture("Hord", "HeadAJaw", "Hord", "HeadEJaw");
					charAnim.SwapTexture("Hord", "RShoulderA", "Hord", "RShoulderC");
					break;
				}
			case 5:
				{
					charAnim.SwapTexture("Hord", "HeadATop", "Hord", "HeadFTop");
					charAnim.SwapTexture("Hord", "HeadAJaw", "Hord", "HeadFJaw");
					charAnim.SwapTexture("Hord", "RShoulderA", "Hord", "RShoulderD");
					break;
				}
			case 6:
				{
					charAnim.SwapTexture("Hord", "HeadATop", "Hord", "HeadGTop");
					charAnim.SwapTexture("Hord", "HeadAJaw", "Hord", "HeadGJaw");
					charAnim.SwapTexture("Hord", "RShoulderA", "Hord", "RShoulderB");
					break;
				}
			case 7:
				{
					charAnim.SwapTexture("Hord", "HeadATop", "Hord", "HeadHTop");
					charAnim.SwapTexture("Hord", "HeadAJaw", "Hord", "HeadHJaw");
					charAnim.SwapTexture("Hord", "RShoulderA", "Hord", "RShoulderC");
					break;
				}
			case 8:
				{
					// Variation 8 uses a single head texture and no jaw swap; its jaw bone is
					// hidden below.
					charAnim.SwapTexture("Hord", "HeadATop", "Hord", "HeadI");
					unique = true;
					//no jaw
					//torso is okay
					charAnim.SwapTexture("Hord", "RShoulderA", "Hord", "RShoulderA");
					break;
				}

			default:
				{
					// An invalid variation keeps the restored textures and returns before jaw
					// visibility is changed.
					Debug.LogError("Enemy " + gameObject.name + " has no variation " + variation);
					return;
				}
		}

		charAnim.HideBone("HeadJaw", unique);
	}

	protected override void Update()
	{
		base.Update();

		// The particles follow the core bone but sit coreMagicOffsetZ further along z, 4 by
		// default.
		coreParticleSystem.transform.position = (Vector3)coreParent.transform.position + new Vector3(0, 0, coreMagicOffsetZ);
	}
}
