/*
 * Core ice-trail particle. It keeps 1% of its emitted velocity, grows from 20% to 100% of its
 * birth size over the first 70% of its life, then shrinks linearly to zero.
 */
using UnityEngine;

public class IceCoreTrailParticle : MagicParticle
{
	public Vector3 birth_v;
	public float birth_time;
	public float birth_size;

	override public void Birth()
	{
		birth_v = velocity;
		velocity *= 0.01f;
		birth_time = Time.timeSinceLevelLoad;
		birth_size = size;
		size = birth_size*0.2f;
	}
	
	public override void Step(float dt)
	{
		base.Step(dt);
		
		float t = age/lifespan;
		
		// For example, at t=0.35 phase 1 is 0.5, giving 0.6 of birth size. At t=0.85 phase 2 is
		// 0.5, giving 0.5.
		float phase1_t = Mathf.Clamp(t/0.7f, 0f, 1f);
		float phase1_shrink = phase1_t*1f+(1f-phase1_t)*0.2f;
		
		float phase2_t = Mathf.Clamp((t-0.7f)/(0.3f), 0f, 1f);
		float phase2_shrink = (1f-phase2_t)*1f+phase2_t*0f;
		
		size = birth_size*phase1_shrink*phase2_shrink;
	}
}
