using UnityEngine;

/// <summary>
/// Fire trail particle that nearly stops at birth and narrows to nothing over its life, so the
/// ribbon tapers behind the flame head.
/// </summary>
public class FireCoreTrailParticle : MagicParticle
{
	public Vector3 birth_v;
	public float birth_size;

	override public void Birth()
	{
		birth_v = velocity;
		velocity *= 0.01f;
		birth_size = size;
	}

	public override void Step(float dt)
	{
		base.Step(dt);

		size = birth_size*(1f-Mathf.Clamp(age/lifespan, 0f, 1f));
	}
}
