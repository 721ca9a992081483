/// <summary>
/// The star goals of a level, parsed from the stage file by name.
/// </summary>
public enum LevelGoal {
	Finish,
	FastTime,
	NoMistakes,
	UseAllMagic
}
