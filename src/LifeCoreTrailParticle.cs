/*
 * Life core-trail particle. It keeps 1% of its emitted velocity, grows from 2% to full size over
 * age 0 to 0.1, then shrinks linearly to 2% at the end of its life.
 */
using UnityEngine;

public class LifeCoreTrailParticle : MagicParticle
{
	public Vector3 birth_v;
	public float birthSize;

	override public void Birth()
	{
		birth_v = velocity;
		velocity *= 0.01f;
		birthSize = size;
		size = 0.02f*birthSize;
	}
	
	public override void Step(float dt)
	{
		base.Step(dt);
		
		float t = Mathf.Clamp(age, 0f, 0.1f)*10f;
		
		float t2 = Mathf.Clamp(age/(lifespan), 0f, 1f);
		
		size = ((0.02f)*(1f-t) + t)*(1f-(t2-0.02f*t2))*birthSize;
	}
}
