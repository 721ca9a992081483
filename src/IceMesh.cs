/*
 * Builds the ice ribbon from core-trail particles in the same way FireMesh does, but from one
 * system. The parameterless Update counts vertex pairs and bridge indices and calls resize, and
 * the array overload fills the buffers in the same order. The texture offset comes from each
 * particle's birth time, and the last ten particles taper in width.
 */
using UnityEngine;

public class IceMesh : MagicMesh
{
	MagicParticleSystem<IceCoreTrailParticle> coreTrailPS;
	Vector2 coreUV0;
	Vector2 coreUV1;
	Vector2 coreUV2;
	Vector2 coreUDir;
	
	public IceMesh(Ice f)
	{
		coreTrailPS = f.coreTrailPS;

		var id = f.spriteCollectionData.inst.GetSpriteIdByName(f.coreSpriteName);
		Vector2[] uvs = f.spriteCollectionData.inst.spriteDefinitions[id].uvs;
		coreUV0 = uvs[0];
		coreUV1 = uvs[1];
		coreUV2 = uvs[2];
		coreUDir = coreUV1 - coreUV0;
	}
	
	public void Update()
	{	
		int newVertCount = 0;
		int newIndCount = 0;
		
		newVertCount += coreTrailPS.Count*2;
		newIndCount += coreTrailPS.Count*2;
		
		uint lastTrailParentId = 0;
		int numTrails = 0;
		foreach (MagicParticle p in coreTrailPS)
			if (lastTrailParentId != p.parentid)
			{
				numTrails++;
				lastTrailParentId = p.parentid;
			}

		if (numTrails > 1)
			newIndCount += 2*(numTrails-1);
		
		resize(newVertCount, newIndCount);
	}
	
	override public void Update(Vector3[] vertices, Color[] colors, Vector2[] uvs, int[] indices)
	{
		int vertIndex = 0;
		int indIndex = 0;
		
		{ 	
			uint lastTrailParentId = 0;
			int count = coreTrailPS.Count;
			foreach (IceCoreTrailParticle p in coreTrailPS)
			{
				if (lastTrailParentId != p.parentid && indIndex > 0)
				{
					indices[indIndex] = vertIndex-1;
					indices[indIndex+1] = vertIndex;
					indIndex += 2;
					lastTrailParentId = p.parentid;
				}
				else if (indIndex == 0)
					lastTrailParentId = p.parentid;
				
				Vector3 dir = p.velocity.normalized;
				
				Vector3 side = new Vector3(-dir.y, dir.x, dir.z);
				
				// Fractional part of twice the birth time, drifting back slightly with age. For
				// example, birth_time 3.3 at age 0 gives 6.6, which becomes 0.6.
				float dt = 2f*p.birth_time-0.1f*p.age/p.lifespan;
				dt -= (int)dt;
				
				Color color = new Color(1f,1f,1f,1f);
				
				float sizeDecay = 1f;
				// vertIndex/2 is the particle's index, since bridges add no vertices. Width tapers
				// quadratically over the last ten particles. For example, 5 from the end of a
				// 100-particle trail gives dec=(95-90)/9≈0.56, squared ≈0.31, for a width factor
				// of about 0.72.
				if ((vertIndex/2) >= (count-10))
				{
					float dec = ((vertIndex/2)-(count-10))/9f;
					dec *= dec;
					sizeDecay = 1f*(1f-dec) + 0.1f*dec;
				}
				
				vertices[vertIndex] = p.position-side*p.size*sizeDecay;
				colors[vertIndex] = color;
				uvs[vertIndex] = coreUV0 + dt*coreUDir;

				vertices[vertIndex+1] = p.position+side*p.size*sizeDecay;
				colors[vertIndex+1] = color;
				uvs[vertIndex+1] = coreUV2 + dt*coreUDir;

				indices[indIndex] = vertIndex;
				indices[indIndex+1] = vertIndex+1;

				vertIndex += 2;
				indIndex += 2;
			}
		}
		
		base.Update(vertices, colors, uvs, indices);
	}
}
