/*
 * A ninja enemy with eight looks, each picked by swapping its head texture.
 */
using UnityEngine;

public class NinjaChar : Enemy 
{
	public override void Start()
	{
		base.Start();
	}

	public override int VariationCount { get { return 8; } }

	public override void SetVariation(int variation)
	{
		// Restoring first means variation 0 shows the default HeadA and earlier swaps do not carry
		// over.
		charAnim.RestoreTextures();
		
		switch (variation)
		{
			case 0: { break; }
			// Variations 1 to 7 replace HeadA with HeadB through HeadH in NinjaAtlas.
			case 1:
			{
				charAnim.SwapTexture("NinjaAtlas", "HeadA", "NinjaAtlas", "HeadB");
				break;
			}
			case 2:
			{
				charAnim.SwapTexture("NinjaAtlas", "HeadA", "NinjaAtlas", "HeadC");
				break;
			}
			case 3:
			{
				charAnim.SwapTexture("NinjaAtlas", "HeadA", "NinjaAtlas", "HeadD");
				break;
			}
			case 4:
			{
				charAnim.SwapTexture("NinjaAtlas", "HeadA", "NinjaAtlas", "HeadE");
				break;
			}
			case 5:
			{
				charAnim.SwapTexture("NinjaAtlas", "HeadA", "NinjaAtlas", "HeadF");
				break;
			}
			case 6:
			{
				charAnim.SwapTexture("NinjaAtlas", "HeadA", "NinjaAtlas", "HeadG");
				break;
			}
			case 7:
			{
				charAnim.SwapTexture("NinjaAtlas", "HeadA", "NinjaAtlas", "HeadH");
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
