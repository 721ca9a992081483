/*
 * Defines two particle kinds for an electricity effect, and both read their settings from the
 * Electricity object held in the particle system's data. A shock particle spawns a sprite at
 * birth, steers and jitters it on each step, and destroys it at death. A core trail particle
 * nearly stops and starts at a random offset.
 */
using System;
using UnityEngine;

public class ShockParticle : MagicParticle {

	GameObject go;
	Vector3 scale;
	Electricity e;

	public override void Birth() {
		e = (Electricity)psystem.data;
		// rotate the velocity by 90 degrees
		velocity = new Vector3(-velocity.y, velocity.x, 0);
		// The z component is dropped, so shocks move in the XY plane; the coin flip picks one of
		// the two perpendiculars.
		if (UnityEngine.Random.value < 0.5f) velocity *= -1;

		// This is a random tilt in degrees between -maxShockAngle and +maxShockAngle; with 30 and
		// a random value of 0.25, the tilt is 15.
		Quaternion q = Quaternion.AngleAxis(e.maxShockAngle - 2 * e.maxShockAngle * (UnityEngine.Random.value), new Vector3(0, 0, 1));
		
		velocity = q * velocity;
		// Subtracting 90 degrees lines up the sprite's up axis, not its right axis, with the
		// velocity.
		float angle = (Mathf.Atan2(velocity.y, velocity.x) - Mathf.PI/2) * Mathf.Rad2Deg;
		Quaternion pq = Quaternion.AngleAxis(angle, new Vector3(0, 0, 1));
		go = Singleton<GameManager>.Instance.InstantiateDynamic(e.shockSpritePrefab, position, pq);

		float x = e.shockSize*0.5f*size * (UnityEngine.Random.value+0.2f);
		float y = e.shockSize*0.5f*size * (UnityEngine.Random.value+0.2f);
		// x and y each fall between 0.1 and 0.6 times shockSize*size, and the x scale comes out
		// twice the z scale.
		scale = 30f * new Vector3(2 * x, y, x);
				
		if (UnityEngine.Random.value < 0.5f) scale.x *= -1;
	
		go.GetComponent<tk2dAnimatedSprite>().scale = scale;

	}

	public override void Step(float dt) {
		base.Step(dt);

		float angle = (Mathf.Atan2(velocity.y, velocity.x) - Mathf.PI/2) * Mathf.Rad2Deg;

		if (UnityEngine.Random.value < e.shockJitterFrequency) {
			// With probability shockJitterFrequency per step, the particle moves up to half of
			// shockJitterAmplitude*size on each axis. The offset is kept, so the jitter builds up
			// over time.
			position += e.shockJitterAmplitude * size * new Vector3(UnityEngine.Random.value-0.5f, UnityEngine.Random.value-0.5f, UnityEngine.Random.value-0.5f);
		}

		go.transform.localPosition = position;
		go.transform.localRotation = Quaternion.AngleAxis(angle, new Vector3(0, 0, 1));
	}

	public override void Death() {
		e = null;
		GameManager.Destroy(go);
	}
}

public class ElectricityCoreTrailParticle : MagicParticle {

	public Vector3 birth_v;

	public override void Birth() {
		Electricity e = (Electricity)psystem.data;
		birth_v = velocity;
		// The original velocity is kept in birth_v and only 1% of it remains, so the particle
		// stays near where it spawned.
		velocity *= 0.01f;
		position += size * e.randCoreAmplitude * new Vector3(UnityEngine.Random.value - 0.5f, UnityEngine.Random.value - 0.5f, UnityEngine.Random.value - 0.5f);
	}
}
