/*
 * A Sorceress enemy with eight looks picked by head texture; the Collar bone shows only for the
 * last one.
 */
using UnityEngine;

public class SorceressChar : Enemy 
{
	public override void Start()
	{
		base.Start();
	}

	public override int VariationCount { get { return 8; } }

	public override void SetVariation(int variation)
	{
		// Restoring first stops swaps from an earlier call from stacking; variation 0 keeps the
		// default HeadF.
		charAnim.RestoreTextures();

		// The flag is passed to HideBone as the hide value. The Collar is therefore hidden for
		// variations 0 to 6 and shown only for 7, which clears the flag.
		bool collar = true;

		switch (variation)
		{
			case 0: { break; }
			case 1:
			{
				charAnim.SwapTexture("SorceressAtlas", "HeadF", "SorceressAtlas", "HeadE");
				break;
			}
			case 2:
			{
				charAnim.SwapTexture("SorceressAtlas", "HeadF", "SorceressAtlas", "HeadB");
				break;
			}
			case 3:
			{
				charAnim.SwapTexture("SorceressAtlas", "HeadF", "SorceressAtlas", "HeadC");
				break;
			}
			case 4:
			{
				charAnim.SwapTexture("SorceressAtlas", "HeadF", "SorceressAtlas", "HeadG");
				break;
			}
			case 5:
			{
				charAnim.SwapTexture("SorceressAtlas", "HeadF", "SorceressAtlas", "HeadH");
				break;
			}
			case 6:
			{
				charAnim.SwapTexture("SorceressAtlas", "HeadF", "SorceressAtlas", "HeadA");
				break;
			}
			case 7:
			{
				charAnim.SwapTexture("SorceressAtlas", "HeadF", "SorceressAtlas", "HeadI");
				collar = false;
				break;
			}
			
			default:
			{
				Debug.LogError("Enemy " + gameObject.name + " has no variation " + variation);
				return;
			}
		}

		charAnim.HideBone("Collar", collar);
	}

	protected override void Update()
	{
		base.Update();
	}
}
