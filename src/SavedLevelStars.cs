/// <summary>
/// The stars earned on one level, one bit per goal slot.
/// </summary>
public class SavedLevelStars {

	public int starBits;

	public SavedLevelStars(int bits) {
		starBits = bits;
	}

	public bool GetStar(int index) {
		return (starBits & (1 << index)) != 0;
	}

	public void SetStar(int index, bool earned) {
		if (earned) {
			starBits |= 1 << index;
		}
		else {
			starBits &= ~(1 << index);
		}
	}

	public int StarsEarned {
		get {
			int count = 0;
			for (int bits = starBits; bits != 0; bits >>= 1) {
				count += bits & 1;
			}
			return count;
		}
	}
}
