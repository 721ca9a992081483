/// <summary>
/// Whether a SpellGemTimes records, plays back by itself, or is stepped by hand.
/// </summary>
public enum SpellGemTimesState {
	Recording,
	Playing,
	ManuallyPlaying
}
