/// <summary>
/// The side of the duel: Left is the hero, Right the enemy.
/// </summary>
public enum FightSide {
	Left,
	Right
}
