/*
 * Shootlet or leaf sprite placed along a life trail. Birth reads settings from the Life component
 * in psystem.data, picks a leaf or a shootlet by leafRatio, and offsets and mirrors the sprite to
 * one side according to id parity. Death destroys the sprite.
 */
using UnityEngine;

public class ShootletParticle : MagicParticle
{
	GameObject go;
	
	override public void Birth()
	{
		Life life = (Life)psystem.data;
		
		bool isLeaf = (Random.value < life.leafRatio);

		float angle = Mathf.Atan2(velocity.y, velocity.x)*Mathf.Rad2Deg;

		// Odd ids sit left of the velocity and are turned back 20°. Even ids sit right, flipped
		// and turned 20° the other way. Both are offset by 0.3*size.
		if (id%2 == 1)
		{
			angle -= 20f;
			position += 0.3f*size*(new Vector3(-velocity.y,velocity.x,0f).normalized);
		}
		else
		{
			angle += 180f;
			angle += 20f;
			position -= 0.3f*size*(new Vector3(-velocity.y,velocity.x,0f).normalized);
		}
		
		Quaternion rot = Quaternion.AngleAxis(angle, new Vector3(0f,0f,1f));

		GameObject prefab;

		if (isLeaf)
		{
			prefab = life.leafSpritePrefab;
			// Leaves sit a further 1.5*size out on the same side.
			if (id%2 == 1)
				position += 1.5f*size*(new Vector3(-velocity.y,velocity.x,0f).normalized);
			else
				position -= 1.5f*size*(new Vector3(-velocity.y,velocity.x,0f).normalized);
		}
		else
			prefab = life.shootletSpritePrefab;

		go = Singleton<GameManager>.Instance.InstantiateDynamic(prefab, position, rot);

		float s = life.shootletSize*0.5f*size*(0.7f*Random.value+0.5f);
		
		Vector3 v = 30f*new Vector3(s, s, s);

		// A negative x scale mirrors the sprites of odd-id particles.
		if (id%2 == 1)
			v.x *= -1;

		go.GetComponent<tk2dAnimatedSprite>().scale = v;
	}
	
	public override void Death()
	{
		GameManager.Destroy(go);
		go = null;
	}
}
