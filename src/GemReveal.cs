/*
 * Plays a gem reveal. DoReveal stores the color, plays a sound, gives the object a random z
 * rotation and starts a coroutine. The coroutine spawns rayCount randomly rotated ray sprites.
 * Each ray's width and length vary by up to plus or minus the variation fraction around the base
 * scales, and when colorDelay is positive the ray tweens from white into the reveal color.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class GemReveal : SpriteBase {
	public GameObject spritePrefab;

	public float colorDelay = 0.08f;
	public int rayCount = 4;
	
	public float rayWidthScale = 20;
	public float rayWidthVariation = 0.2f;
	public float rayLengthScale = 100;
	public float rayLengthVariation = 0.2f;
	public float rayDuration = 0.0f;

	private Color color;

	public string sound = "GemReveal";

	public void DoReveal( Color revealColor ) {
		color = revealColor;
		AudioController.Play( sound );
		tk2dAnimatedSprite s = Sprite as tk2dAnimatedSprite;
		if( s != null ) {
			s.animationCompleteDelegate = GameManager.SpriteAnimComplete;
		}
		transform.localRotation = GetRandomZRotation();
		StartCoroutine( MakeRays() );
	}

	IEnumerator<WaitForSeconds> MakeRays() {
		// rayDuration spreads the spawns evenly. With 0.4 and 4 rays, each ray waits 0.1 s. The
		// default of 0 yields no wait, so all rays appear in the same frame.
		float delay = rayDuration/rayCount;
		for( var i=0; i<rayCount; i++ ) {		
			Quaternion rot = GetRandomZRotation();

			tk2dAnimatedSprite raySprite = CreateAnimSprite( spritePrefab, "ExplodeLineA", transform.position, rot, 1, color );
			raySprite.scale = new Vector3(
				rayWidthScale*(1.0f + rayWidthVariation*UnityEngine.Random.Range( -1.0f, 1.0f )),
				rayLengthScale*(1.0f + rayLengthVariation*UnityEngine.Random.Range( -1.0f, 1.0f )),
				1 );
			raySprite.animationCompleteDelegate = GameManager.SpriteAnimComplete;

            if (colorDelay > 0)
            {
                HOTween.From(raySprite, colorDelay, "color", Color.white);
            }

			if( delay > 0.0f ) { yield return new WaitForSeconds( delay ); }
		}
	}
}
