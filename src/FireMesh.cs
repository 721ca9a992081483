/*
 * Builds one ribbon mesh from the fire's core-trail and follow-trail particles. Each particle adds
 * a vertex pair straddling its heading. A change of parentid between consecutive particles starts
 * a new trail, and the trails are joined by two bridging indices. The parameterless Update counts
 * vertices and indices and calls resize. The array overload then fills the buffers. Both walk the
 * systems in the same order, so any change to one must be mirrored in the other or the counts
 * won't match.
 */
using UnityEngine;

public class FireMesh : MagicMesh
{
	MagicParticleSystem<FireCoreTrailParticle> coreTrailPS;
	MagicParticleSystem<MagicParticle> followTrailPS;
	Vector2 coreUV0;
	Vector2 coreUV1;
	Vector2 coreUV2;
	Vector2 coreUDir;
	
	public FireMesh(Fire f)
	{
		coreTrailPS = f.coreTrailPS;
		followTrailPS = f.followTrailPS;

		var id = f.spriteCollectionData.inst.GetSpriteIdByName(f.coreSpriteName);
		Vector2[] uvs = f.spriteCollectionData.inst.spriteDefinitions[id].uvs;
		coreUV0 = uvs[0];
		coreUV1 = uvs[1];
		coreUV2 = uvs[2];
		// U axis of the core sprite, from its first to its second UV corner. Corner 2 supplies the
		// ribbon's other edge.
		coreUDir = coreUV1 - coreUV0;
	}
	
	public void Update()
	{	
		int newVertCount = 0;
		int newIndCount = 0;
		
		newVertCount += coreTrailPS.Count*2;
		newIndCount += coreTrailPS.Count*2;
		
		newVertCount += followTrailPS.Count*2;
		newIndCount += followTrailPS.Count*2;
		
		// A trail is counted whenever parentid differs from the previous particle's. Because the
		// counter starts at 0, a leading particle with parentid 0 adds no trail.
		uint lastTrailParentId = 0;
		int numTrails = 0;
		foreach (MagicParticle p in coreTrailPS)
			if (lastTrailParentId != p.parentid)
			{
				numTrails++;
				lastTrailParentId = p.parentid;
			}
		
		lastTrailParentId = 0;
		foreach (MagicParticle p in followTrailPS)
			if (lastTrailParentId != p.parentid)
			{
				numTrails++;
				lastTrailParentId = p.parentid;
			}
		
		// n trails need n-1 bridges of two indices each. For example, 3 trails add 4 indices.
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
			foreach (FireCoreTrailParticle p in coreTrailPS)
			{
				// Bridge from the previous trail's last vertex to this particle's first vertex.
				// The indIndex check stops the very first particle from writing a bridge.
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
				
				// Perpendicular to the heading in the XY plane. The two vertices sit at plus and
				// minus size along it.
				Vector3 side = new Vector3(-dir.y, dir.x, dir.z);
				
				// Normalised age from 0 to 1 slides the UVs along coreUDir. For example, at half
				// life both edges are offset by half of coreUDir.
				float dt = p.age/p.lifespan;
				float alpha = 1f;
				
				Color color = new Color(1f,1f,1f,alpha);
				
				vertices[vertIndex] = p.position-side*p.size;
				colors[vertIndex] = color;
				uvs[vertIndex] = coreUV0 + dt*coreUDir;

				vertices[vertIndex+1] = p.position+side*p.size;
				colors[vertIndex+1] = color;
				uvs[vertIndex+1] = coreUV2 + dt*coreUDir;

				indices[indIndex] = vertIndex;
				indices[indIndex+1] = vertIndex+1;

				vertIndex += 2;
				indIndex += 2;
			}
		}
		
		{ 	
			uint lastTrailParentId = 0;
			foreach (MagicParticle p in followTrailPS)
			{
				// The first follow particle adds a bridge pair when core particles came first.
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
				
				float dt = p.age/p.lifespan;
				// The follow trail fades linearly, from alpha 1 at birth to 0 at the end of life.
				float alpha = 1f-dt;
				
				Color color = new Color(1f,1f,1f,alpha);
				
				vertices[vertIndex] = p.position-side*p.size;
				colors[vertIndex] = color;
				uvs[vertIndex] = coreUV0 + dt*coreUDir;

				vertices[vertIndex+1] = p.position+side*p.size;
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
