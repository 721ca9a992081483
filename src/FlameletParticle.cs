using UnityEngine;

/// <summary>
/// Flamelet sprite shed by the fire trails; it drifts upward and shrinks away.
/// </summary>
public class FlameletParticle : MagicParticle
{
	GameObject go;
	Vector3 birthScale;

	override public void Birth()
	{
		Fire fire = (Fire)psystem.data;

		go = Singleton<GameManager>.Instance.InstantiateDynamic(fire.flameletSpritePrefab, position, MonoBehaviourBase.GetRandomZRotation());

		float s = fire.flameletSize*0.5f*size*(0.5f*Random.value+0.5f);
		birthScale = 30f*new Vector3(s, s, s);
		go.GetComponent<tk2dAnimatedSprite>().scale = birthScale;

		// Flames rise: most of the trail's velocity is dropped for an upward drift.
		velocity = 0.1f*velocity+new Vector3(0f, 5f+5f*Random.value, 0f);
	}

	public override void Step(float dt)
	{
		base.Step(dt);

		go.transform.localPosition = position;
		go.GetComponent<tk2dAnimatedSprite>().scale = birthScale*(1f-Mathf.Clamp(age/lifespan, 0f, 1f));
	}

	public override void Death()
	{
		GameManager.Destroy(go);
	}
}
