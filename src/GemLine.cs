/*
 * Draws one segment of a shape as an animated line sprite, with an optional separate glow object.
 * StartSegment must run first: it places the sprite and records the end points, the color and the
 * shape segment. With doGlowAndAnim it also plays the draw clip and creates a glow that fades in.
 * Boost and Dim then change the line's color through UpdateColor, which Update keeps calling while
 * a boost timer runs. Finish fades or destroys the glow, then either plays a finish clip along the
 * reversed end points or destroys the line at once.
 */
using System;
using UnityEngine;

public class GemLine : SpriteBase {
	public GameObject glowPrefab;
	SegmentGlow segmentGlow;

	public GameObject outlineSegmentPrefab;
	tk2dAnimatedSprite outline;

	tk2dAnimatedSprite animSprite;
	public tk2dAnimatedSprite AnimSprite {
		get {
			if( animSprite == null ) { animSprite = GetComponent<tk2dAnimatedSprite>(); }
			return animSprite;
		}
	}

	private Vector3 startPos;
	private Vector3 endPos;
	private Color startColor;

	private float boostTimer;
	private float boostDuration;
	private float dimOpacity;

	private SpellShapeSegment spellShapeSegment;
	public SpellShapeSegment Segment { get { return spellShapeSegment; } }

	public float overshootLength = 0.5f;
	public float glowOvershootLength = 1.0f;
	public float glowFadeInTime = 0.3f;
	public float glowOffsetZ = 0.1f;

	public float boostIntensity = 8;

	public float outlineOffsetZ = 0.1f;

	/// <summary>
	/// Both sprite references are cached here so that UpdateColor can use animSprite directly.
	/// dimOpacity starts at 1, so the line stays fully opaque until Dim is called.
	/// </summary>
	void Awake() {
        sprite = Sprite;
		animSprite = AnimSprite;
		 dimOpacity = 1;
	}

	void OnDestroy() {
		GetComponent<tk2dAnimatedSprite>().animationCompleteDelegate = null;
		segmentGlow = null;
		outline = null;
	}

	/// <summary>
	/// Resetting boostTimer to duration makes Update fade the color from the boosted tint back to
	/// startColor over that time. The glow's width is boosted separately.
	/// </summary>
	public void Boost( float glowWidthMultiplier, float duration ) {
		boostDuration = duration;
		boostTimer = duration;

		if( segmentGlow != null ) {
			segmentGlow.BoostWidth( glowWidthMultiplier, duration );
		}
	}

	/// <summary>
	/// Dim changes only the alpha that UpdateColor writes; the RGB keeps following the boost blend.
	/// </summary>
	public void Dim( float opacityMultiplier, float duration ) {
		dimOpacity = opacityMultiplier;
		UpdateColor();

		if( segmentGlow != null ) {
			segmentGlow.DoFadeOut( duration );
		}

		if( outline != null ) {
			GameManager.Destroy( outline.gameObject );
		}
	}

	void Update () {
		if( boostTimer > 0.0f ) {
			UpdateColor();
			boostTimer -= Time.deltaTime;
		}		
	}

	/// <summary>
	/// boostWeight is the fraction of boost time left: 1 right after Boost, and 0 if no boost has
	/// run. For example, with half the time left the color sits halfway between startColor and the
	/// MultiplyColor result for boostIntensity 8. Alpha always comes from dimOpacity, whatever the
	/// color's own alpha is.
	/// </summary>
	void UpdateColor() {
		float boostWeight = 0;
		if( boostDuration > 0.0f ) { 
			boostWeight = boostTimer/boostDuration;
		}

		Color boostColor = MultiplyColor( boostIntensity, startColor );
		Color newColor = Color.Lerp( startColor, boostColor, boostWeight );
		newColor.a = dimOpacity;
		animSprite.color = newColor;
	}

	/// <summary>
	/// An active glow is left to fade out and destroy itself. A glow that was never activated is
	/// switched on first and then destroyed. duration is otherwise only tested for being positive.
	/// </summary>
	public void Finish( float duration ) {
		if( segmentGlow != null ) {
			if( segmentGlow.gameObject.activeSelf ) {
				segmentGlow.destroyOnFade = true;
				segmentGlow.DoFadeOut( duration );
			} else {
				// in case for some reason we created the glow but never made it active
				segmentGlow.gameObject.SetActive( true );
				GameManager.Destroy( segmentGlow.gameObject );
			}
		}
		if( duration > 0 ) {
			// With a positive duration the line is not destroyed here;
			// GameManager.SpriteAnimComplete receives the completion of the finish clip, which
			// plays with the stored end points swapped.
			animSprite.animationCompleteDelegate = GameManager.SpriteAnimComplete;
			animSprite.Play("GemLineAFinish");		
			SetEndPoints( endPos, startPos, 0, overshootLength, true );
		} else {
			GameManager.Destroy( gameObject );
		}
	}

	public void SetVisible( bool visible ) {
		gameObject.SetActive( visible );
		if( segmentGlow != null ) {
			segmentGlow.gameObject.SetActive( visible );
		}
	}
	
	public void SetColor( Color color ) {
		startColor = color;
		if( segmentGlow != null ) {
			segmentGlow.Sprite.color = color;
		}

		UpdateColor();
	}

	/// <summary>
	/// Swapping the shape segment and the stored points together keeps later Finish and Reverse
	/// calls drawing in the new direction.
	/// </summary>
	public void Reverse() {
		spellShapeSegment.Reverse();
		Vector3 t = startPos;
		startPos = endPos;
		endPos = t;		
		SetEndPoints( startPos, endPos, 0.0f, overshootLength, true );
	}

    public void Replay()
    {
        animSprite.Stop();
        animSprite.Play("GemLineA");
    }

	public void StartSegment( bool doGlowAndAnim, Vector3 startPosition, Vector3 endPosition, float segmentOffsetZ, Color color, SpellShapeSegment segment ) {
        SetEndPoints(animSprite, startPosition, endPosition, segmentOffsetZ, overshootLength, true);
		// startPos is read back from the transform as SetEndPoints left it. endPos takes its z, so
		// both stored points lie at the same depth for later redraws.
		startPos = transform.localPosition;
		endPos = endPosition;
		endPos.z = startPos.z;
		spellShapeSegment = segment;
		startColor = color;
		if( doGlowAndAnim ) {
			animSprite.Play("GemLineA");
		}
		animSprite.color = color;
		if( doGlowAndAnim ) {
			CreateGlow( startPosition, endPosition, transform.parent, segmentOffsetZ, color );
			segmentGlow.DoFadeIn( glowFadeInTime );
		}
	}	

	public void CreateGlow( Vector3 startPosition, Vector3 endPosition, Transform parent, float segmentOffsetZ,  Color color ) {
		// The clone copies destroyOnFade from the prefab's component. It is placed under this
		// line's parent at unit scale, and sits glowOffsetZ deeper than the segment.
		segmentGlow = Singleton<GameManager>.Instance.InstantiateDynamic( glowPrefab ).GetComponent<SegmentGlow>();
		segmentGlow.destroyOnFade = glowPrefab.GetComponent<SegmentGlow>().destroyOnFade;
		segmentGlow.transform.parent = parent;
		segmentGlow.transform.localScale = Vector3.one;
		segmentGlow.SetEndPoints( startPosition, endPosition, segmentOffsetZ + glowOffsetZ, glowOvershootLength, true, 1.0f );
		segmentGlow.Sprite.color = color;
	}
}
