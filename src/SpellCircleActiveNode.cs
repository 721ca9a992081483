/*
 * Runs a spell-circle node that, once activated, keeps a flickering glow and randomly emits
 * animated sprites around its rim; Awake starts it deactivated. Each Activate or GlowBoost adds 1
 * to glowAmount, and Update decays it. While active, Update maps glowAmount to a scale between
 * glowRestScale and glowMaxScale. Otherwise it maps glowAmount to between 0 and glowBoostScale,
 * and hides the glow once it reaches zero.
 */
using System;
using UnityEngine;

public class SpellCircleActiveNode : MonoBehaviourBase {
	private Color color;

	public tk2dSprite glowSprite;
	
	private float glowAmount;
	private bool isActivated;

	public GameObject animActiveNodePrefab;
	public string clipName = "ActiveNodeB";
	public float glowMaxScale = 100;
	public float glowBoostScale = 70;
	public float glowRestScale = 40;
	public float glowSizzleVariation = 0.2f;
	public float glowDecayRate = 0.2f;
	public float activeAnimEmitRate = 3;
	public Vector2 animScaleRange = new Vector2( 20, 40 );
	public float radius = 1.5f;
	public float zOffset = 0.5f;

	public Color Color { set { color = value; } }
	public bool IsActivated { get { return isActivated; } }

	void Awake() {
		Deactivate();
	}

	public void Activate() {
		AudioController.Play( "SCActiveNode" );

		GlowBoost();

		isActivated = true;
	}

	public void GlowBoost() {
		glowSprite.color = color;
		glowSprite.gameObject.SetActive(true);

		// Boosts stack. Because Mathf.Lerp clamps its fraction, a glowAmount of 2 keeps the glow
		// at full scale until decay brings it below 1.
		glowAmount += 1.0f;
	}

	public void Deactivate() {
		isActivated = false ;
		glowSprite.gameObject.SetActive(false);
		glowAmount = 0;
	}

	void Update() {
		if( isActivated ) {
			// The chance per frame is activeAnimEmitRate*deltaTime, which averages about 3 sprites
			// per second at the default rate.
			if( UnityEngine.Random.Range( 0.0f, 1.0f ) < activeAnimEmitRate * Time.deltaTime ) {
				float angle = UnityEngine.Random.Range( 0.0f, 360.0f );
				Quaternion rot = Quaternion.Euler( 0.0f, 0.0f, angle );
				Vector3 offset = rot * new Vector3( 0.0f, radius, 0.0f );
				Vector3 pos = transform.position + offset;
				pos.z += zOffset;				
				float s = UnityEngine.Random.Range( animScaleRange.x, animScaleRange.y );
				Vector3 scale = new Vector3( s, s, s );
				// Half the sprites are mirrored horizontally.
				if( UnityEngine.Random.value < 0.5f ) { scale.x *= -1; }
				tk2dAnimatedSprite newSprite = SpriteBase.CreateAnimSprite( animActiveNodePrefab, clipName, pos, rot, 1, color );
				newSprite.scale = scale;
				newSprite.gameObject.layer = gameObject.layer;
			}
		}

		if( isActivated || glowAmount > 0 ) {
			// At rate 0.2 this loses about 18% per second regardless of frame rate, for example
			// 0.33% per frame at 60 fps.
			glowAmount *= 1 - glowDecayRate*Time.deltaTime;
			// Snapping to exactly zero is what lets the inactive branch hide the glow.
			if( glowAmount < 0.001 ) { glowAmount = 0; }

			float scale;
			if( isActivated ) {
				scale = Mathf.Lerp( glowRestScale, glowMaxScale, glowAmount );
			} else {
				scale = Mathf.Lerp( 0, glowBoostScale, glowAmount );
				if( glowAmount == 0 ) {
					glowSprite.gameObject.SetActive(false);
				}
			}
			float s = scale*(1 + glowSizzleVariation*UnityEngine.Random.Range( -0.5f, 0.5f ));
			glowSprite.scale = new Vector3( s, s, s );
		}
	}
}
