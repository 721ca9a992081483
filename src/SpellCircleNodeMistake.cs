/*
 * Runs an error effect for a spell node. SetActive(true) plays a sound, can tween the main
 * camera's background to bgErrorColor, and turns on emission of flare sprites, which Update spawns
 * at random intervals around the node. Each flare starts at an intensified color and tweens down
 * to color. Turning off is timer-driven: isActivated only becomes false once activeTimer runs out
 * while disableByTimer is set. oneShot sets that flag on activation, and SetActive(false) always
 * sets it.
 */
using System;
using UnityEngine;
using Holoville.HOTween;

public class SpellCircleNodeMistake : MonoBehaviourBase {
	private bool isActivated = false;

	public GameObject spritePrefab;
	public string animationClipName = "GemArcFlareBReverse";
	public float radius = 0.0f;
	public float emitRate = 3;
	private float currentAngle = 0;
	public Color color = Color.red;
	public float intensity = 4;
	public float intensityDuration = 0.4f;
	public float activeDuration = 0.0f;
	public float rayWidthScale = 20;
	public float rayWidthVariation = 0.2f;
	public float rayLengthScale = 100;
	public float rayLengthVariation = 0.2f;
	public float angleIncrement = 60;
	public float angleVariation = 90;
	public float zOffset = 0.5f;
	
	public bool oneShot = false;
	public string sound = "NodeMistake";
	private bool disableByTimer;

	private float activeTimer;

	public bool setBackgroundColor = true;
	public Color bgErrorColor;
	public float bgErrorTransitionTime = 0.1f;

	public bool IsActivated { get { return isActivated; } }

	void Start() {
	}

	public void SetActive( bool active ) {
		// also set the background to be a warning color
		if( setBackgroundColor && active != isActivated ) {
			ActivateErrorBackground( active );
		}

		if( active ) {
			if( sound != string.Empty ) {
				AudioController.Play( sound );
			}
			// With activeDuration 0 the timer is not reset. If oneShot is also false, the effect
			// stays on until SetActive(false).
			if( activeDuration > 0.0f ) {
				activeTimer = activeDuration;
			}
			disableByTimer = oneShot;
			isActivated = true;
		} else {
			disableByTimer = true;
			// if the timer has already elapsed, set a quick fade-out using tiny active timer
			if( activeTimer <= 0.0f ) { 
				// The tiny value makes Update's countdown run, clearing isActivated on the next
				// frame.
				activeTimer = 0.0001f;
			}
		}
	}

	void ActivateErrorBackground( bool active ) {
		Camera cam = Camera.main;
		Color c = active ? bgErrorColor : new Color( 0, 0, 0, 0 );
		// Turning off tweens to transparent black, not to whatever color the background had
		// before.
		HOTween.To( cam, bgErrorTransitionTime, "backgroundColor", c );
	}

	void Update() {
		if( activeTimer > 0.0f ) {
			activeTimer -= Time.deltaTime;
			if( disableByTimer && activeTimer < 0.0f ) {
				activeTimer = 0.0f;
				isActivated = false;
			}
		}
		if( isActivated ) {
			if( UnityEngine.Random.Range( 0.0f, 1.0f ) < emitRate*Time.deltaTime ) {
				// Each flare advances the angle by 60° plus 0–90° by default, so successive flares
				// land 60–150° apart. With the default radius 0, all flares start at the node's
				// position and differ only in rotation.
				currentAngle += angleIncrement + UnityEngine.Random.Range( 0.0f, angleVariation );
				Quaternion rot = Quaternion.Euler( 0.0f, 0.0f, currentAngle );
				Vector3 offset = rot * new Vector3( 0.0f, radius, 0.0f );
				Vector3 pos = transform.position + offset;
				pos.z += zOffset;
				Color c = MultiplyColor( intensity, color );
				tk2dAnimatedSprite newSprite = SpriteBase.CreateAnimSprite( spritePrefab, animationClipName, pos, rot, 1, c );

				// also tween the sprite back down to regular color
				HOTween.To( newSprite, intensityDuration, "color", color );
				// Flares are randomly mirrored left or right.
				float leftRight = UnityEngine.Random.value < 0.5f ? -1.0f : 1.0f;
				newSprite.scale = new Vector3(
					leftRight*rayWidthScale*(1.0f + rayWidthVariation*UnityEngine.Random.Range( -1.0f, 1.0f )),
					rayLengthScale*(1.0f + rayLengthVariation*UnityEngine.Random.Range( -1.0f, 1.0f )),
					1 );
			}
		}
	}
}
