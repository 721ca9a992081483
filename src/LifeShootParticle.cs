/*
 * Particle that follows a curve instead of moving by its velocity. A shared template curve is
 * copied per particle. At Birth that copy is transformed to the particle's position and heading
 * and to a random size. Step places the particle on the curve at an age-based parameter and sets
 * velocity to the displacement per step.
 */
using UnityEngine;

public class LifeShootParticle : MagicParticle
{
	public Curve3D spiral;
	static Curve3D staticSpiral;
	public float endT;
	
	static LifeShootParticle()
	{
		Vector3[] pts = {
			new Vector3(0f,0f,0f),
			new Vector3(0f,0f,0.3f),
			new Vector3(0f,0.03f,0.6f),
			new Vector3(0f,0.1f,0.85f),
			new Vector3(0f,0.3f,1f),
			new Vector3(0f,0.5f,1f),
			new Vector3(0f,0.6f,0.85f),
			new Vector3(0f,0.55f,0.7f),
			new Vector3(0f,0.4f,0.6f),
			new Vector3(0f,0.25f,0.6f),
			new Vector3(0f,0.2f,0.75f),
			new Vector3(0f,0.3f,0.85f),
			new Vector3(0f,0.4f,0.8f),
			new Vector3(0f,0.35f,0.75f),
		};
		staticSpiral = new Curve3D(pts, false);
	}
	
	public LifeShootParticle()
	{
		spiral = new Curve3D(staticSpiral);
	}
	
	public override void Birth()
	{
		float spd = velocity.magnitude;
		float sz = (5f+5f*Random.value)*size;
		float len = 3f*sz;
		float totalDist = spd*lifespan;
		// Fraction of the curve to cover: 60% of the distance the particle would travel over its
		// life divided by len, capped at 1. For example, speed 10, lifespan 1 and sz 5 give 6/15 =
		// 0.4.
		endT = Mathf.Clamp((0.6f*totalDist)/(len), 0f, 1f);
		
		
		float maxW, maxH;
		
		maxW = sz;
		maxH = sz;
		
		// Odd and even ids mirror the curve to opposite sides of the heading.
		if (id%2 == 1)
			maxH *= -1;
		
		float k = 1f+1.2f*Random.value;
		
		maxH *= k;
		
		Vector3 v = velocity;
		v.z = 0f;
		
		Vector3 x = v.normalized;
		Vector3 z = new Vector3(0f,0f,1f);
		Vector3 y = Vector3.Cross(x, z);
		
		x *= maxW;
		y *= maxH;
		
		// Template x maps to world z, template y to the side vector scaled by maxH, and template z
		// to the heading scaled by maxW. The last column moves the curve to the birth position.
		Matrix4x4 m = new Matrix4x4();
		m[0,0] = z.x; m[1,0] = z.y; m[2,0] = z.z; m[3,0] = 0f;
		m[0,1] = y.x; m[1,1] = y.y; m[2,1] = y.z; m[3,1] = 0f;
		m[0,2] = x.x; m[1,2] = x.y; m[2,2] = x.z; m[3,2] = 0f;
		m[0,3] = position.x; m[1,3] = position.y; m[2,3] = position.z; m[3,3] = 1.0f;
		
		spiral.CopyAndTransform(staticSpiral, m);
		velocity *= 0.8f;
		
		velocity += 50f*(new Vector3(Random.value-0.5f,Random.value-0.5f,Random.value-0.5f));
	}
	
	public override void Step(float dt)
	{
		// Position comes from the curve, not from velocity. Velocity is reset here and rebuilt
		// afterwards as displacement divided by dt.
		velocity = new Vector3(0f,0f,0f);
		base.Step(dt);
		
		float t = Mathf.Clamp(endT*age/lifespan, 0f, 1f);
		
		Vector3 p = spiral.pointAt(t);
		Vector3 v = (p-position)/dt;
		position = p;
		velocity = v;
	}
}
