/*
 * Draws a line sprite between two points of a spell shape. StartSegment sets its end points and
 * shape segment, and Start plays the forming clip and then loops it. SetEndPosition stretches the
 * line toward a moving end. Finish runs a coroutine that can flash a glow copy of the line, then
 * plays the finish clip; when that clip completes, the object is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpellCircleDrawSegment : SpriteBase {
	public GameObject glowPrefab;

	public float glowTime = 0.5f;
	public float glowOffsetZ = 0.1f;
	public float glowFadeDuration = 0.25f;
	public float glowBoostColor = 1.25f;

	SegmentGlow segmentGlow;

	private Vector3 startPos;
	private Vector3 endPos;

	private SpellShapeSegment segment;
	public SpellShapeSegment Segment { get { return segment; } }
	
	bool isFinished;

	public new Color color {
		set {
            Sprite.color = value;
		}
	}

	void Start() { 
		tk2dAnimatedSprite lineSprite = GetComponent<tk2dAnimatedSprite>();

		// If Finish already ran before Start, the forming clip is skipped so it does not replace
		// the finish clip and its delegate.
		if( !isFinished ) {
			lineSprite.Play("LineA");
			lineSprite.animationCompleteDelegate = LineFormCompleteDelegate;
		}
	}

	void OnDestroy() {
		isFinished = false;
	}

	void LineFormCompleteDelegate(tk2dAnimatedSprite sprite, int clipId) {
		sprite.Play("LineALoop");
	}

	void LineFinishCompleteDelegate(tk2dAnimatedSprite sprite, int clipId) {
		GameManager.Destroy( gameObject );
	}

	IEnumerator<WaitForSeconds> PlayFinish( bool doFlash ) {
		tk2dAnimatedSprite lineSprite = GetComponent<tk2dAnimatedSprite>();
		isFinished = true;

		if( doFlash ) {
			// For the flash, the line turns white and a glow spans the same points, tinted with
			// the line color scaled by glowBoostColor: a red channel of 0.8 becomes 1.0. After
			// glowTime the glow fades and the line gets its color back.
			segmentGlow = Singleton<GameManager>.Instance.InstantiateDynamic( glowPrefab ).GetComponent<SegmentGlow>();
			Transform segmentGlowTransform = segmentGlow.transform;
			segmentGlow.SetEndPoints( startPos, endPos, glowOffsetZ, 0.0f, true, 1.0f );
			segmentGlowTransform.parent = transform.parent;
			segmentGlowTransform.localScale = Vector3.one;					
			tk2dSprite glowSprite = segmentGlow.GetComponent<tk2dSprite>();
			Color baseColor = lineSprite.color;
			lineSprite.color = Color.white;
			glowSprite.color = new Color( baseColor.r*glowBoostColor, baseColor.g*glowBoostColor, baseColor.b*glowBoostColor, 1 );
			yield return new WaitForSeconds( glowTime );
			segmentGlow.DoFadeOut(glowFadeDuration);

			lineSprite.color = baseColor;
		}

		lineSprite.Play("LineAFinish");
		lineSprite.animationCompleteDelegate = LineFinishCompleteDelegate;

		// The flipped sprite is anchored at endPos, pushed glowOffsetZ deeper, while the finish
		// clip plays.
		lineSprite.FlipY = true;
		transform.localPosition = new Vector3( endPos.x, endPos.y, endPos.z + glowOffsetZ );
	}

	public void Finish( bool doFlash ) {
		StartCoroutine( PlayFinish( doFlash ) );  
	}

	public void StartSegment( SpellShapeSegment seg, Vector3 startPosition, Vector3 endPosition, float segmentOffsetZ ) {
		SetEndPoints( startPosition, endPosition, segmentOffsetZ, 0.0f, true );
		segment = seg;
		startPos = startPosition;
		endPos = endPosition;
	}

	public void SetEndPosition( Vector3 endPosition, float segmentOffsetZ) {
		endPos = endPosition;
		SetEndPoints( startPos, endPos, segmentOffsetZ, 0.0f, true );
		// The glow is only stretched while it exists and is active.
		if( segmentGlow != null && segmentGlow.gameObject.activeSelf ) {
			segmentGlow.SetEndPoints( startPos, endPos, glowOffsetZ, 0.0f, true, 1.0f );
		}
	}
}
