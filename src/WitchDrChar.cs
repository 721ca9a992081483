/*
 * A WitchDr enemy with eight looks, each picked by swapping its head texture.
 */
using UnityEngine;

public class WitchDrChar : Enemy 
{
	public override void Start()
	{
		base.Start();
	}

	public override int VariationCount { get { return 8; } }

	public override void SetVariation(int variation)
	{
		// Restoring first leaves variation 0 with the default HeadA and clears any earlier swap.
		charAnim.RestoreTextures();

		switch (variation)
		{
			case 0: { break; }
			// Variations 1 to 7 replace HeadA with HeadB through HeadH in WitchDrAtlas.
			case 1:
			{
				charAnim.SwapTexture("WitchDrAtlas", "HeadA", "WitchDrAtlas", "HeadB");
				break;
			}
			case 2:
			{
				charAnim.SwapTexture("WitchDrAtlas", "HeadA", "WitchDrAtlas", "HeadC");
				break;
			}
			case 3:
			{
				charAnim.SwapTexture("WitchDrAtlas", "HeadA", "WitchDrAtlas", "HeadD");
				break;
			}
			case 4:
			{
				charAnim.SwapTexture("WitchDrAtlas", "HeadA", "WitchDrAtlas", "HeadE");
				break;
			}
			case 5:
			{
				charAnim.SwapTexture("WitchDrAtlas", "HeadA", "WitchDrAtlas", "HeadF");
				break;
			}
			case 6:
			{
				charAnim.SwapTexture("WitchDrAtlas", "HeadA", "WitchDrAtlas", "HeadG");
				break;
			}
			case 7:
			{
				charAnim.SwapTexture("WitchDrAtlas", "HeadA", "WitchDrAtlas", "HeadH");
				break;
			}
			
			default:
			{
				// An out-of-range variation is logged and keeps the default textures.
				Debug.LogError("Enemy " + gameObject.name + " has no variation " + variation);
				return;
			}
		}
	}

	protected override void Update()
	{
		base.Update();
	}
}
