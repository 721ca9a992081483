using UnityEngine;

/// <summary>
/// Fire particle thrown off the head that is pulled back toward the flame head (where Fire places it), so
/// its trail licks around the core like a flame tongue.
/// </summary>
public class FireFollowParticle : MagicParticle
{
	public float followRate = 20f;
	public float turbulence = 40f;

	public override void Step(float dt)
	{
		MagicParticleSystem<FireCoreTrailParticle> core = (MagicParticleSystem<FireCoreTrailParticle>)psystem.data;
		FireCoreTrailParticle head = core.SecondToLastValue();

		if (head != null)
			velocity += (head.position-position)*followRate*dt;

		velocity += turbulence*dt*new Vector3(Random.value-0.5f, Random.value-0.5f, 0f);
		// Drag keeps the pull from building up into an orbit.
		velocity *= 1f-Mathf.Clamp(4f*dt, 0f, 1f);

		base.Step(dt);
	}
}
