/// <summary>
/// The kind of a recorded drawing step.
/// </summary>
public enum SpellGemTimesEventType {
	TouchFirstNode,
	ConnectSegment,
	EndDrawingIncorrect,
	EndDrawingCorrect
}
