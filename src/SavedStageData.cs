/// <summary>
/// The level menu's state for one stage: the last level completed (-1 for none) and the last page
/// shown.
/// </summary>
[System.Serializable]
public class SavedStageData : SavedData {

	public int lastLevelIndex;
	public int lastPageIndex;

	public override void Clear() {
		lastLevelIndex = -1;
		lastPageIndex = 0;
	}
}
