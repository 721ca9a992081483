/// <summary>
/// The magic elements: fire, ice, shock and vitality, and Gray for ash, the neutral case. The
/// order indexes Constants.magicColors and the wand upgrades.
/// </summary>
public enum MagicColor {
	Red,
	Blue,
	Yellow,
	Green,
	Gray
}
