/*
 * Base particle: plain data plus Birth, Step, IsDead and Death hooks that MagicParticleSystem
 * calls, with Step moving by velocity and adding age. Instances are reused from a pool, so Birth
 * acts as reinitialization.
 */
using UnityEngine;

public class MagicParticle
{
    public MagicParticleSystem psystem;

    public uint id;
    public uint parentid;

    public Vector3 position;
    public Vector3 velocity;
    public float age;
    public float lifespan;

    public float size;

    public MagicParticle()
    {
    }

    // Use this for initialization instead of Constructor
    public virtual void Birth()
    {
    }

    public virtual void Step(float dt)
    {
        position = position + velocity * dt;
        age += dt;        
    }

    /// <summary>
    /// Strict comparison: a particle survives a step that brings age exactly to lifespan.
    /// </summary>
    public virtual bool IsDead()
    {
        return age > lifespan;
    }


    public virtual void Death()
    {
    }
}
