/*
 * Icicle backed by its own sprite GameObject. Birth reads settings from the Ice component in
 * psystem.data, spawns a randomly sized sprite at a chosen angle, and stops the particle. Step
 * holds it until 35% of its life, then applies gravity and turns the sprite toward zero rotation.
 * Death destroys the sprite.
 */
using UnityEngine;

public class IcicleParticle : MagicParticle
{
	GameObject go;
	Quaternion rot;
	Quaternion endRot;
	float turnTime;
	float beginTurnTime;

	override public void Birth()
	{
		Ice ice = (Ice)psystem.data;
		
		float angle;
		if (ice.iciclesPointDown)
		{
			angle = 0f;
		}
		else
		{
			// Otherwise the icicle aligns with the velocity within ±22.5°, and half the time it is
			// flipped by 180°.
			angle = Mathf.Atan2(velocity.y,velocity.x)*Mathf.Rad2Deg;
			angle += (Random.value-0.5f)*45f;
			
			if (!ice.iciclesPointDown && Random.value > 0.5f)
				angle += 180f;
		}
		
		endRot = Quaternion.AngleAxis(0, new Vector3(0f,0f,1f));

		rot = Quaternion.AngleAxis(angle, new Vector3(0f,0f,1f));
		
		go = Singleton<GameManager>.Instance.InstantiateDynamic(ice.icicleSpritePrefab, position, rot);
		
		float s = ice.icicleSize*0.5f*size*(0.9f*Random.value+0.1f);

		// Turn time grows with the square of the size. For example, s=0.2 gives 0.04*(100 to 110),
		// which is 4 to 4.4.
		turnTime = s*s*(10f*Random.value+100f);
		beginTurnTime = 0.35f*lifespan;
		
		Vector3 v = 30f*new Vector3(s, (Random.value*0.5f+0.5f)*s, s);
		
		go.GetComponent<tk2dAnimatedSprite>().scale = v;
		
		velocity = new Vector3(0f,0f,0f);
	}
	
	public override void Step(float dt)
	{
		base.Step(dt);
		
		if (age > beginTurnTime)
			velocity.y += ((Ice)psystem.data).gravity*dt;
		
		// The blend factor is 0 before beginTurnTime and reaches 1 turnTime later. Because rot is
		// fed back in, the turn compounds each step.
		rot = Quaternion.Slerp(rot, endRot, Mathf.Clamp((age-beginTurnTime)/(turnTime), 0f, 1f));
		
		go.transform.localPosition = position;
		go.transform.localRotation = rot;
	}
	
	public override void Death()
	{
		GameManager.Destroy(go);
	}
}
