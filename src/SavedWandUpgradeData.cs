/// <summary>
/// The old local save of a wand's upgrades; the upgrade levels now live in SaveManager's cloud
/// values.
/// </summary>
[System.Serializable]
public class SavedWandUpgradeData : SavedData {
}
