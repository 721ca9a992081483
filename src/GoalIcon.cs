/*
 * Draws one level-goal icon: Initialize picks the sprite for the goal and shows a tinted circle
 * only for unearned goals, and EnableBackground later sets the background and circle and gives the
 * circle the base color.
 */
using UnityEngine;

public class GoalIcon : MonoBehaviourBase 
{
	public UISprite iconSprite;
	public LevelGoal Goal{ get { return goal; } }
	private LevelGoal goal;
	public UISprite bgSprite;
	public UISprite circleSprite;
	public Color baseColor;
	public Color unearnedColor;

	public void Initialize( LevelGoal initGoal, bool wasEarned )
	{
		goal = initGoal;

		string spriteName;
		switch( goal )
		{
		case LevelGoal.Finish:
			spriteName = "Win";
			break;
		case LevelGoal.FastTime:
			spriteName = "Time";
			break;
		case LevelGoal.NoMistakes:
			spriteName = "Shield";
			break;
		case LevelGoal.UseAllMagic:
			spriteName = "UseAllMagic";
			// Only this goal resets the icon tint to white; the other goals keep whatever color
			// the sprite already has.
			iconSprite.color = Color.white;
			break;
		default:
			spriteName = string.Empty;
			Debug.Log( "Undefined Sprite for goal " + goal );
			// An unknown goal returns before any sprite, background or circle changes, leaving the
			// icon as it was.
			return;
		}

		iconSprite.spriteName = spriteName;
		iconSprite.MakePixelPerfect();

		bgSprite.gameObject.SetActive( false );
		circleSprite.gameObject.SetActive( ! wasEarned );
		circleSprite.color = unearnedColor;
	}

	public void EnableBackground( bool enableBg, bool enableCircle )
	{
		bgSprite.gameObject.SetActive( enableBg );
		circleSprite.gameObject.SetActive( enableCircle );
		circleSprite.color = baseColor;
	}
}
