using System.Collections.Generic;

/// <summary>
/// The wand upgrade table: for each wand, the levels of its four magics, each with a price in coins
/// and the magic's time value. Level 0 is the wand's base level.
/// </summary>
[System.Serializable]
public class UpgradeFileData : SavedData {

	[System.Serializable]
	public class WandMagicLevel {
		public int coins;
		public float time;
	}

	[System.Serializable]
	public class WandMagic {
		public List<WandMagicLevel> levels = new List<WandMagicLevel>();
	}

	[System.Serializable]
	public class Wand {
		public string name;
		public WandMagic fire = new WandMagic();
		public WandMagic ice = new WandMagic();
		public WandMagic electric = new WandMagic();
		public WandMagic life = new WandMagic();

		/// <summary>
		/// Every upgrade step of the wand's four magics together.
		/// </summary>
		public int GetUpgradeMaxTotal() {
			return fire.levels.Count - 1 + ice.levels.Count - 1 + electric.levels.Count - 1 + life.levels.Count - 1;
		}
	}

	public List<Wand> wands = new List<Wand>();
}
