/*
 * Builds one triangle-strip mesh of ribbons from the core-trail and shoot-trail particle systems.
 * The constructor captures both systems and the UV corners of two sprites. Update() counts the
 * vertices and indices, including joins between strips, and hands them to the base resize, which
 * calls back the overriding Update(arrays) to fill the buffers. Each particle becomes two vertices
 * on either side of its velocity. Wherever the parent id changes, two repeated indices produce
 * zero-area triangles that link separate ribbons into one strip.
 */
using UnityEngine;
using System.Collections.Generic;

public class LifeMesh : MagicMesh
{
    MagicParticleSystem<LifeCoreTrailParticle> coreTrailPS;
    MagicParticleSystem<MagicParticle> shootsTrailPS;

    /// <summary>
    /// Corners 0, 1 and 2 of each sprite. The UDir vectors run from corner 0 to corner 1, so U
    /// slides with a particle's age: at progress 0.5, uo is UV0 + 0.5*(UV1-UV0).
    /// </summary>
    Vector2 coreUV0, coreUV1, coreUV2;    
    Vector2 coreUDir;
    Vector2 shootUV0, shootUV1, shootUV2;    
    Vector2 shootUDir;

    public LifeMesh(Life f)
    {
        coreTrailPS      = f.coreTrailPS;
        shootsTrailPS    = f.shootsTrailPS;
        

        int id = f.spriteCollectionData.inst.GetSpriteIdByName(f.coreSpriteName);
        int sid = f.spriteCollectionData.inst.GetSpriteIdByName(f.shootSpriteName);

        Vector2 [] uvs = f.spriteCollectionData.inst.spriteDefinitions[id].uvs;
        coreUV0 = uvs[0];
        coreUV1 = uvs[1];
        coreUV2 = uvs[2];
        coreUDir = coreUV1 - coreUV0;    

        Vector2 [] uvss = f.spriteCollectionData.inst.spriteDefinitions[sid].uvs;
        shootUV0 = uvss[0];
        shootUV1 = uvss[1];
        shootUV2 = uvss[2];
        shootUDir = shootUV1 - shootUV0;    

        
    }    


    public void Update()
    {        
        int numVertices = 0;
        int numIndices = 0;

        numVertices += coreTrailPS.Count * 2;
        numIndices += coreTrailPS.Count * 2;   
        numVertices += shootsTrailPS.Count * 2;
        numIndices += shootsTrailPS.Count * 2;
        
        // Calculate breaks 
        uint lastId = (uint)0;
        int breaks = 0;
        // Counts parent-id groups. Because parent ids are never 0, the first particle always
        // counts. For example, core parents [3,3,2,2] add 2.
        foreach (LifeCoreTrailParticle p in coreTrailPS)
        {
            if (lastId != p.parentid)
            {
                breaks++;
                lastId = p.parentid;
            }
        }
        // Reset so the first shoot-trail group also counts: it needs a join from the last core
        // vertex.
        lastId = (uint)0;
        foreach (MagicParticle p in shootsTrailPS)
        {
            if (lastId != p.parentid)
            {
                breaks++;
                lastId = p.parentid;
            }
        }
        // With n groups, only n-1 joins are needed, at two indices each; parents [3,2] and [5,4]
        // give breaks 4 and 6 extra indices.
        if (breaks > 1)
            numIndices += 2 * (breaks - 1);

        
        
        // The counts must match exactly what Update(arrays) writes, since resize sizes the buffers
        // and pads from numIndices.
        resize(numVertices, numIndices);
    }

    /// <summary>
    /// Counts consecutive nodes that share the first node's parent id. This is a whole group only
    /// because the shoot-trail list is kept sorted by parent id.
    /// </summary>
    int GetNumberOfTrailParticles(LinkedListNode<MagicParticle> node)
    {
        {
            int count = 0;
            uint parent = node.Value.parentid;
            while (node != null && node.Value.parentid == parent)
            {
                count++;
                node = node.Next;
            }                
            return count;
        }
    }

    public override void Update(Vector3[] vertices, Color[] colors, Vector2[] uvs, int[] indices)
    {
        int curVerticesI = 0;
        int curIndicesI = 0;
        uint lastId = (uint)0;

        // Trail
        int totalParticles = coreTrailPS.Count;


        foreach (LifeCoreTrailParticle p in coreTrailPS)
        {
            // A join repeats the previous strip's last vertex and the next strip's first vertex.
            // The very first particle only records its id, matching the breaks-1 count.
            if (lastId != p.parentid && curIndicesI > 0)
            {
                indices[curIndicesI] = curVerticesI-1;
                indices[curIndicesI+1] = curVerticesI;
                curIndicesI += 2;
                lastId = p.parentid;
            }            
            else if (curIndicesI == 0)
            {
                lastId = p.parentid;
            }

            // Rotates the direction 90° in the XY plane to get the ribbon's side. A zero velocity
            // normalizes to zero, so both vertices collapse onto the particle.
            Vector3 dir = p.velocity.normalized;
            Vector3 ndir = new Vector3(-dir.y, dir.x, dir.z);            
            float progress = p.age/p.lifespan;

            Vector2 uo = coreUV0 + coreUDir * progress;
            
            Color color = new Color(1, 1, 1, 1);
            float sizeMultiplier = 1.0f;

            // curVerticesI>>1 is this particle's index across the whole core pass, so only the
            // last ten core particles taper, toward 0.1. With 30 particles, particle 25 gives
            // (5/9)² ≈ 0.309 and size 0.722.
            if (curVerticesI >> 1 >= totalParticles-10)
            {
                float progress2 = (float)((curVerticesI >> 1) - (totalParticles-10)) / 9.0f;
                progress2 *= progress2;
                sizeMultiplier = 1.0f * (1.0f - progress2) + 0.1f * (progress2);
            }
            
            vertices[curVerticesI + 0] = p.position - ndir * p.size * sizeMultiplier;
            colors[curVerticesI + 0] = color;
            uvs[curVerticesI + 0] = uo;          
            
            vertices[curVerticesI + 1] = p.position + ndir * p.size * sizeMultiplier;
            colors[curVerticesI + 1] = color;
            uvs[curVerticesI + 1] = coreUV2 + coreUDir * progress;          

            indices[curIndicesI] = curVerticesI;
            indices[curIndicesI+1] = curVerticesI+1;
            curVerticesI += 2;  
            curIndicesI += 2;
        }

        // Shootying trail
        {
            LinkedListNode<MagicParticle> node = shootsTrailPS.First();
            lastId = (uint)0;

            // div is the particle's position within its shoot group, reset to -1 at each group
            // start. numParticles is that group's length.
            int div = -1;
            int numParticles = -1;
            while (node != null)
            {

                MagicParticle p = node.Value;

                if (lastId != p.parentid && curIndicesI > 0)
                {
                    indices[curIndicesI] = curVerticesI-1;
                    indices[curIndicesI+1] = curVerticesI;
                    curIndicesI += 2;
                    lastId = p.parentid;

                    div = -1;
                    numParticles = GetNumberOfTrailParticles(node);
                }            
                else if (curIndicesI == 0)
                {
                    lastId = p.parentid;

                    div = -1;
                    numParticles = GetNumberOfTrailParticles(node);
                }
                div++;

                Vector3 dir = p.velocity.normalized;
                Vector3 ndir = new Vector3(-dir.y, dir.x, dir.z);
                float progress = p.age/p.lifespan;

                Vector2 uo = shootUV0 + shootUDir * progress;
                
                Color color = new Color(1, 1, 1, 1);
                float sizeMultiplier = 1.0f;


                // The last ten particles of every group taper to zero. In a group of 4, div 0
                // gives ((0+6)/9)² ≈ 0.444, so size 0.556, and div 3 gives size 0.
                if (div >= numParticles-10)
                {
                    float progress2 = (float)(div - (numParticles-10)) / 9.0f;
                    progress2 *= progress2;
                    sizeMultiplier = 1.0f-progress2;                        
                }
                
                vertices[curVerticesI + 0] = p.position - ndir * p.size * sizeMultiplier;
                colors[curVerticesI + 0] = color;
                uvs[curVerticesI + 0] = uo;          
                
                vertices[curVerticesI + 1] = p.position + ndir * p.size * sizeMultiplier;
                colors[curVerticesI + 1] = color;
                uvs[curVerticesI + 1] = shootUV2 + shootUDir * progress;          

                indices[curIndicesI] = curVerticesI;
                indices[curIndicesI+1] = curVerticesI+1;
                curVerticesI += 2;                    
                curIndicesI += 2;                    

                node = node.Next;
            }
        }
        

        
        // The base pads the rest of the index buffer after the last written index.
        base.Update(vertices, colors, uvs, indices);
    }
}
