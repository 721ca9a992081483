/// <summary>
/// The potions; Vision and Heart must stay first, as DrawLevelManager indexes them.
/// </summary>
public enum PotionType {
	Vision,
	Heart,
	ReviveStrong,
	NoTimer
}
