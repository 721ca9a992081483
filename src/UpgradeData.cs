/*
 * Holds the parsed upgrade definitions and answers lookups on them. The JSON text asset is parsed
 * once, either in Awake or on first access through Data. Lookups chain from wand name to magic
 * color to the level saved for the current wand.
 */
using UnityEngine;

public class UpgradeData : SingletonPersistent<UpgradeData>
{
	public TextAsset upgradeFile;

	public UpgradeFileData data;
	
	private bool isLoaded = false;

	public UpgradeFileData Data
	{
		get
		{
			if(!isLoaded)
			{
				Load();
			}
			
			return data;
		}
	}

	public void Awake ()
	{
		Load();
	}

	public void Load()
	{
		// This flag lets Awake and the Data getter share a single parse.
		if(isLoaded)
		{
			return;
		}
			
		data = new UpgradeFileData();
		data.SetFromJSONString(upgradeFile.text);
		
		isLoaded = true;
	}

	public UpgradeFileData.Wand GetWandByName(string name)
	{
		// Linear search by exact name. If nothing matches, it logs an error and returns null.
		foreach(UpgradeFileData.Wand wand in Data.wands)
		{
			if(wand.name == name)
			{
				return wand;
			}
		}
		
		Debug.LogError(string.Format("Could not find wand {0} in Upgrade Data", name));
		return null;
	}

	public UpgradeFileData.WandMagic GetWandMagic(UpgradeFileData.Wand w, MagicColor magicColor)
	{
		// Maps each of the four colors to its field on the wand. Any other color logs an error and
		// returns null.
		switch(magicColor)
		{
		case MagicColor.Red:
			return w.fire;
		case MagicColor.Blue:
			return w.ice;
		case MagicColor.Yellow:
			return w.electric;
		case MagicColor.Green:
			return w.life;
		default:
			Debug.LogError("Not supporting wand magic type for color " + magicColor);
			break;
		}
		
		return null;
	}

	public UpgradeFileData.WandMagicLevel GetWandMagicLevel(MagicColor magicColor)
	{
		string currentWand = SingletonPersistent<StageData>.Instance.CurrentWand;
		UpgradeFileData.Wand w = GetWandByName(currentWand);
		int levelIndex = SingletonPersistent<SaveManager>.Instance.GetWandUpgradeLevel(currentWand, magicColor);
		UpgradeFileData.WandMagic wandMagic = GetWandMagic(w, magicColor);
		
		// A saved level beyond the defined ones is logged and clamped to the last one. With three
		// levels, a saved index of 5 becomes 2.
		if(levelIndex >= wandMagic.levels.Count)
		{
			Debug.LogError(string.Format("Wand {0}, magicType {1} does not have upgrade level {2}", currentWand, magicColor, levelIndex));
			levelIndex = wandMagic.levels.Count - 1;
		}

		return wandMagic.levels[levelIndex];
	}
}
