/// <summary>
/// Something that moves, with its current speed.
/// </summary>
public interface ISpeed {
	float speed { get; }
}
