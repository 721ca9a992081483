/*
 * A pooled particle system with a non-generic abstract base, so one system can emit from another
 * whatever their particle types. The generic class moves linked-list nodes between an active list
 * and a pool instead of allocating. Emit accumulates fractional counts across calls. The
 * emit-from-system variants spawn children at each source particle, whose id becomes the child's
 * parentid. The sorted subclass keeps the active list in descending parent-id order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class MagicParticleSystem : IEnumerable
{
    /// <summary>
    /// Opaque slot filled by the owner; the system itself never reads it.
    /// </summary>
    public object data;
    public abstract int Count {get;}

    public abstract void Step(float dt);    
    public abstract void Emit(float numParticles);
    public abstract void Emit(float numParticles, Vector3 position, Vector3 velocity, float size, float lifespanMin, float lifespanMax, uint parentid);        
    public abstract void Emit(float emitChance, MagicParticleSystem ps, float inheritVelocity=1.0f, float lifespanMin=0.0f, float lifespanMax=1.0f);    
    public abstract void EmitBetweenAges(float emitChance, MagicParticleSystem ps, float inheritVelocity, float lifespanMin, float lifespanMax, float minAge, float maxAge);    
    public abstract void EmitBetweenAgesScale(float emitChance, MagicParticleSystem ps, float inheritVelocity, float scale, float lifespanMin, float lifespanMax, float minAge, float maxAge);    

    IEnumerator IEnumerable.GetEnumerator()
    {
        return null;
    }
}

public class MagicParticleSystem<T> : MagicParticleSystem, IEnumerable<T>, IEnumerable where T: MagicParticle, new()
{
    protected LinkedList<T> activeParticles;
    protected LinkedList<T> pooledParticles;

    /// <summary>
    /// Per-system counter; the first particle emitted gets id 1.
    /// </summary>
    protected uint lastId;

    /// <summary>
    /// Holds the fractional part of requested emissions between calls.
    /// </summary>
    protected float emitParticles = 0.0f;
    
    public override int Count
    {
        get
        {
            return activeParticles.Count;
        }
    }

    /// <summary>
    /// Pre-fills the pool so early emissions reuse existing nodes.
    /// </summary>
    public MagicParticleSystem(int numPooledParticles = 10)
    {
        activeParticles = new LinkedList<T>();
        pooledParticles = new LinkedList<T>();
        data = null;

        for (int i = 0; i < numPooledParticles; i++)
        {
            T t = new T();
            t.psystem = this;
            pooledParticles.AddFirst(t);
        }                
    }

    public LinkedListNode<T> First()
    {
        return activeParticles.First;
    }

    public LinkedListNode<T> Last()
    {
        return activeParticles.Last;
    }

    public T FirstValue()
    {
        if (activeParticles.First != null)
            return activeParticles.First.Value;
        else
            return null;
    }

    public T LastValue()
    {
        if (activeParticles.Last != null)
            return activeParticles.Last.Value;
        else
            return null;
    }

    public T SecondToLastValue()
    {
        if (activeParticles.Last != null && activeParticles.Last.Previous != null)
            return activeParticles.Last.Previous.Value;
        else
            return null;
    }


    public override void Step(float dt)
    {        
        LinkedListNode<T> node = activeParticles.First;

        while (node != null)
        {            
            // Next is read before Remove, because a removed node no longer links to the list.
            LinkedListNode<T> next = node.Next;
            T p = node.Value;

            p.Step(dt);
            if (p.IsDead())
            {                
                p.Death();         
                activeParticles.Remove(node);                                
                // The whole node goes back to the pool, so a later Emit reuses it without
                // allocating.
                pooledParticles.AddFirst(node);
            }
            node = next;
        }        
    }

    public override void Emit(float numParticles)
    {
        Emit(numParticles, Vector3.zero, Vector3.zero, 1.0f, 0.0f, 1.0f, 0);
    }

    protected virtual void InsertParticle(LinkedListNode<T> node)
    {
        activeParticles.AddLast(node);        
    }

    public override void Emit(float numParticles, Vector3 position, Vector3 velocity, float size, float lifespanMin, float lifespanMax, uint parentid)
    {
        // Whole particles are emitted and the fraction carried. With rate 0.5, the first call
        // emits none and keeps 0.5; the second reaches 1.0 and emits one.
        emitParticles += numParticles;
        for (int i = 0; i < (int)emitParticles; i++)
        {
            LinkedListNode<T> node;
            T p;
            // An empty pool allocates a new particle and node, which join the pool when they die,
            // so the pool grows.
            if (pooledParticles.First == null)
            {
                p = new T();
                p.psystem = this;
                node = new LinkedListNode<T>(p);
                node.Value = p;

                Debug.Log("Ran out of pooled particles, consider increasing initial pool size. Active Particles: " + activeParticles.Count);
            }
            else
            {
                node = pooledParticles.First;
                pooledParticles.RemoveFirst();
                p = node.Value;
            }            

            lastId += 1;
            p.id = lastId;
            p.parentid = parentid;
            p.position = position;
            p.velocity = velocity;
            p.size     = size;
            p.age      = 0.0f;
            // The lifespan is a uniform random blend of min and max.
            float lerpT   = Random.value;
            p.lifespan = lifespanMin * (1-lerpT) + lifespanMax * (lerpT);
            p.Birth();

            InsertParticle(node);
        }
        emitParticles -= (int)emitParticles;
    }


    /// <summary>
    /// Iterates ps, which must be a different system: emitting into this list while enumerating it
    /// would invalidate the enumerator. Below 1, emitChance is a per-parent probability; from 1 up,
    /// its integer part is the count per parent.
    /// </summary>
    public override void Emit(float emitChance, MagicParticleSystem ps, float inheritVelocity=1.0f, float lifespanMin=0.0f, float lifespanMax=1.0f)
    {
        foreach (MagicParticle p in ps)
        {
            if (emitChance < 1.0f && Random.value < emitChance)
            {
                Emit(1.0f, p.position, p.velocity*inheritVelocity, p.size, lifespanMin, lifespanMax, p.id);
            }
            else if (emitChance >= 1.0f)
            {
                Emit((int)emitChance, p.position, p.velocity*inheritVelocity, p.size, lifespanMin, lifespanMax, p.id);
            }            
        }
    }


    /// <summary>
    /// Same as Emit from a system, but only for parents aged strictly between minAge and maxAge,
    /// and the probability is emitChance times the parent's speed.
    /// </summary>
    public override void EmitBetweenAges(float emitChance, MagicParticleSystem ps, float inheritVelocity, float lifespanMin, float lifespanMax, float minAge, float maxAge)
    {
        foreach (MagicParticle p in ps)
        {
            if (p.age > minAge && p.age < maxAge)
            {
                    if (emitChance * p.velocity.magnitude < 1.0f && Random.value < emitChance * p.velocity.magnitude)
                    {
                        Emit(1.0f, p.position, p.velocity*inheritVelocity, p.size, lifespanMin, lifespanMax, p.id);
                    }
                    else if (emitChance >= 1.0f)
                    {
                        Emit((int)emitChance, p.position, p.velocity*inheritVelocity, p.size, lifespanMin, lifespanMax, p.id);
                    }      
            }         
        }
    }

    /// <summary>
    /// Like EmitBetweenAges, but the child size is the parent size times scale. For example, chance
    /// 0.25 at speed 2 spawns with probability 0.5.
    /// </summary>
    public override void EmitBetweenAgesScale(float emitChance, MagicParticleSystem ps, float inheritVelocity, float scale, float lifespanMin, float lifespanMax, float minAge, float maxAge)
    {
        foreach (MagicParticle p in ps)
        {
            if (p.age > minAge && p.age < maxAge)
            {
                if (emitChance * p.velocity.magnitude < 1.0f && Random.value < emitChance * p.velocity.magnitude)
                {
                    Emit(1.0f, p.position, p.velocity*inheritVelocity, p.size*scale, lifespanMin, lifespanMax, p.id);
                }
                else if (emitChance >= 1.0f)
                {
                    Emit((int)emitChance, p.position, p.velocity*inheritVelocity, p.size*scale, lifespanMin, lifespanMax, p.id);
                }                           
            }
        }
    }

    public IEnumerator<T> GetEnumerator()
    {
        return activeParticles.GetEnumerator();
    }

    /// <summary>
    /// The generic class re-lists IEnumerable, so iterating through the base type uses this
    /// enumerator.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
    
}

public class MagicParticleSystemSortedByParentId<T> : MagicParticleSystem<T> where T: MagicParticle, new()
{
    public MagicParticleSystemSortedByParentId(int numPooledParticles = 10) : base(numPooledParticles)
    {

    }
    
    /// <summary>
    /// Inserts before the first node with a smaller parent id, keeping ids descending and emission
    /// order within a group. For example, [5,5,3] plus 5 gives [5,5,5,3]; a 7 goes first and a 2
    /// goes last.
    /// </summary>
    protected override void InsertParticle(LinkedListNode<T> newnode)
    {
        LinkedListNode<T> node = activeParticles.First;
        
        uint id = newnode.Value.parentid;
        while (node != null)
        {             
            uint other = node.Value.parentid;
            if (id > other)
            {   
                activeParticles.AddBefore(node, newnode);
                return;
            }
            node = node.Next;
        }        
        activeParticles.AddLast(newnode);
    }    
}
