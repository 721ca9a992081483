/*
 * Shows a dot sprite whose glow child, on each Boost, grows from zero to glowStartScale over
 * glowDuration seconds and then hides itself. Start hides the glow unless Boost was called first.
 */
using UnityEngine;
using Holoville.HOTween;


public class GemDot : SpriteBase {
	private float glowTimer;

	public tk2dSprite glowSprite;
	public float glowStartScale = 100;
	public float glowDuration = 0.5f;

	private bool isBoosted;

	void Start() {
		if( !isBoosted ) { glowSprite.gameObject.SetActive(false); }
	}

	public void SetColor( Color color ) {
        Sprite.color = color;

		glowSprite.color = color;
	}

	public void Boost() {
		isBoosted = true;
		glowTimer = glowDuration;
		glowSprite.gameObject.SetActive(true);
	}

	void BoostComplete() {
		isBoosted = false;
		glowSprite.gameObject.SetActive(false);
	}

	void Update () {
		if( isBoosted ) {
			glowTimer -= Time.deltaTime;

			if( glowTimer <= 0.0f ) { 
				isBoosted = false;
				glowSprite.gameObject.SetActive(false);
			}

			// The SmoothStep term falls from 1 to 0 as the timer runs down, so the glow grows from
			// 0. Halfway through, SmoothStep(0,1,0.5) is 0.5, which gives 100*(1-0.5)=50 with the
			// defaults.
			float scale = glowStartScale*(1.0f - Mathf.SmoothStep( 0.0f, 1.0f, glowTimer / glowDuration ));
			glowSprite.scale = new Vector3( scale, scale, scale );
		}
	}
}
