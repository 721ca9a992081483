// Stand-in for 2D Toolkit's sprite classes. Art is blank: a sprite keeps only what the game sets
// and reads back (its name, colour and scale).
using UnityEngine;

public class tk2dSystem : ScriptableObject
{
	/// <summary>The sprite resolution the game asked for ("2x").</summary>
	public static string CurrentPlatform { get; set; } = "";
}

public class tk2dBaseSprite : MonoBehaviour
{
	public Color color = Color.white;
	public Vector3 scale = Vector3.one;
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dAnimatedSprite : tk2dSprite
{
}

public class tk2dSpriteAnimationClip
{
	public string name;
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	public tk2dBaseSprite Sprite { get { return GetComponent<tk2dBaseSprite>(); } }
}
