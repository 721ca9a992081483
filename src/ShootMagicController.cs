/*
 * Pools projectile effects for five magic kinds. Start creates numEffects of each from the prefabs
 * and subscribes every one to OnHitTarget, which triggers sparks, an impact and a flare on the
 * fight's energy beam. Each Shoot method aims and fires the first idle effect of its kind.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShootMagicController : Singleton<ShootMagicController>
{
	public int numEffects;
	public GameObject fireShootEffect;
	public GameObject iceShootEffect;
	public GameObject electricityShootEffect;
	public GameObject lifeShootEffect;
	public GameObject ashShootEffect;

	private List<ShootEffect> fireEffects;
	private List<ShootEffect> iceEffects;
	private List<ShootEffect> electricityEffects;
	private List<ShootEffect> lifeEffects;
	private List<ShootEffect> ashEffects;

	public void OnHitTarget(Vector3 v)
	{
		// Only ImpactMiddle receives the hit point v.
		Singleton<MagicFightManager>.Instance.EnergyBeam.BurstSparks();
		Singleton<MagicFightManager>.Instance.EnergyBeam.ImpactMiddle(v);
		Singleton<MagicFightManager>.Instance.EnergyBeam.BurstMiddleFlare();
	}

	void Start()
	{
		fireEffects = new List<ShootEffect>();
		iceEffects = new List<ShootEffect>();
		electricityEffects = new List<ShootEffect>();
		lifeEffects = new List<ShootEffect>();
		ashEffects = new List<ShootEffect>();

		// With numEffects 3 this makes 15 effects, three per kind; with 0 every list stays empty
		// and no shot ever fires.
		for (int i = 0; i < numEffects; i++)
		{
			ShootEffect effect;

			// Each new effect is subscribed before it joins its list, so every pooled effect
			// reports its hits here.
			effect = Singleton<GameManager>.Instance.InstantiateDynamic(fireShootEffect).GetComponent<ShootEffect>();
			effect.OnHitTarget += OnHitTarget;
			fireEffects.Add(effect);

			effect = Singleton<GameManager>.Instance.InstantiateDynamic(lifeShootEffect).GetComponent<ShootEffect>();
			effect.OnHitTarget += OnHitTarget;
			lifeEffects.Add(effect);

			effect = Singleton<GameManager>.Instance.InstantiateDynamic(iceShootEffect).GetComponent<ShootEffect>();
			effect.OnHitTarget += OnHitTarget;
			iceEffects.Add(effect);

			effect = Singleton<GameManager>.Instance.InstantiateDynamic(electricityShootEffect).GetComponent<ShootEffect>();
			effect.OnHitTarget += OnHitTarget;
			electricityEffects.Add(effect);

			effect = Singleton<GameManager>.Instance.InstantiateDynamic(ashShootEffect).GetComponent<ShootEffect>();
			effect.OnHitTarget += OnHitTarget;
			ashEffects.Add(effect);
		}
	}

	public void ShootElectricity(Transform begin, Transform end, float time)
	{
		// The first effect not already shooting takes the shot. If all are busy the call does
		// nothing, so numEffects caps how many shots of one kind can be in flight.
		foreach (ShootEffect effect in electricityEffects)
		{
			if (!effect.Shooting)
			{
				effect.begin = begin;
				effect.end = end;
				effect.shootTime = time;
				effect.Shoot();
				break;
			}
		}
	}

	/// <summary>
	/// Fire, ice, life and ash shots follow the same first-idle rule, each on its own list.
	/// </summary>
	public void ShootFire(Transform begin, Transform end, float time)
	{
		foreach (ShootEffect effect in fireEffects)
		{
			if (!effect.Shooting)
			{
				effect.begin = begin;
				effect.end = end;
				effect.shootTime = time;
				effect.Shoot();
				break;
			}
		}
	}

	public void ShootIce(Transform begin, Transform end, float time)
	{
		foreach (ShootEffect effect in iceEffects)
		{
			if (!effect.Shooting)
			{
				effect.begin = begin;
				effect.end = end;
				effect.shootTime = time;
				effect.Shoot();
				break;
			}
		}
	}

	public void ShootLife(Transform begin, Transform end, float time)
	{
		foreach (ShootEffect effect in lifeEffects)
		{
			if (!effect.Shooting)
			{
				effect.begin = begin;
				effect.end = end;
				effect.shootTime = time;
				effect.Shoot();
				break;
			}
		}
	}

	public void ShootAsh(Transform begin, Transform end, float time)
	{
		foreach (ShootEffect effect in ashEffects)
		{
			if (!effect.Shooting)
			{
				effect.begin = begin;
				effect.end = end;
				effect.shootTime = time;
				effect.Shoot();
				break;
			}
		}
	}
}
