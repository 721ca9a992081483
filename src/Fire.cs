/*
 * Drives a fire trail. Each Update steps four particle systems and derives the emitter's velocity
 * from how far it moved since the last frame. It then spawns new particles, rebuilds the trail
 * mesh through FireMesh, and turns and scales a separate head sprite. The systems are linked
 * through their data fields: flameletsPS.data points back at this component and followPS.data at
 * the core trail. New flamelet and follow-trail particles are fed from the core trail and follow
 * systems. Start must run before Update, because it creates every system and the mesh.
 */
using UnityEngine;

public class Fire : EmittingEffect
{
	public float coreTrailWidth = 2.5f;
	public float followTrailWidth = 1.25f;
	public float fireHeadScale = 1f;
	public float coreTrailParticleRate = 0.5f;
	public float followParticleRate = 4f;
	public float followTrailParticleRate = 1f;
	public float flameletCoreParticleRate = 0.25f;
	public float flameletFollowParticleRate = 0.125f;
	public float flameletSize = 1f;
	public float coreTrailLifeSpan = 0.3f;
	public float followLifeSpanMin = 0.4f;
	public float followLifeSpanMax = 0.8f;
	public float followTrailLifeSpan = 0.2f;
	public float flameletLifeSpanMin = 0.2f;
	public float flameletLifeSpanMax = 0.4f;
	public tk2dSpriteCollectionData spriteCollectionData;
	public GameObject flameletSpritePrefab;
	public GameObject fireHeadSpritePrefab;
	public string coreSpriteName = "FlameCoreASingleTailCrop";
	
	/// <summary>
	/// Parent id stamped on core-trail particles. It goes up once per burst, so particles from
	/// separate bursts carry distinct ids and FireMesh draws them as separate trails.
	/// </summary>
	uint coreId = 1;
	
	public override float speed { get { return vel.magnitude; } }
	
	public override void StartEmitting()
	{
		if (!emitting)
		{
			base.StartEmitting();
			
			coreId++;
			// Makes the next Update report zero velocity, so a burst never starts with a speed
			// that comes from movement made before it.
			zeroVel = true;
		}
	}

	void Start()
	{
		atlasMaterial = spriteCollectionData.inst.materialInsts[0];
		
		coreTrailPS = new MagicParticleSystemSortedByParentId<FireCoreTrailParticle>(100);
		followPS = new MagicParticleSystem<FireFollowParticle>(100);
		followTrailPS = new MagicParticleSystemSortedByParentId<MagicParticle>(100);
		flameletsPS = new MagicParticleSystem<FlameletParticle>(100);
		
		// Flamelet particles reach this component through data, while the follow system is handed
		// the core trail system.
		flameletsPS.data = this;
		followPS.data = coreTrailPS;
		
		// Seeding lastPos here means the first velocity estimate measures real movement rather
		// than distance from the origin.
		lastPos = transform.position;
		
		meshGO = new GameObject("FireMesh");
		GameManager.ParentDynamic(meshGO);
		
		meshGO.AddComponent<MeshFilter>();
		fireMesh = new FireMesh(this);
		meshGO.GetComponent<MeshFilter>().mesh = fireMesh.mesh;
		
		meshGO.AddComponent<MeshRenderer>();
		meshGO.GetComponent<MeshRenderer>().material = atlasMaterial;
		
		fireHeadGO = Singleton<GameManager>.Instance.InstantiateDynamic(fireHeadSpritePrefab);
		// The head starts at zero scale, and Update only grows it while emitting.
		fireHeadGO.GetComponent<tk2dSprite>().scale = new Vector3(0f,0f,0f);
	}

	FireMesh fireMesh;
	GameObject fireHeadGO;
	public MagicParticleSystem<FireCoreTrailParticle> coreTrailPS;
	public MagicParticleSystem<FireFollowParticle> followPS;
	public MagicParticleSystem<MagicParticle> followTrailPS;
	public MagicParticleSystem<FlameletParticle> flameletsPS;
	Material atlasMaterial;
	GameObject meshGO;
	Vector3 lastPos;
	Vector3 vel;
	bool zeroVel;

	void Update ()
	{	
		// Each system advances by the fixed timestep once per rendered frame, not by the frame's
		// deltaTime.
		coreTrailPS.Step(Time.fixedDeltaTime);
		followPS.Step(Time.fixedDeltaTime);
		followTrailPS.Step(Time.fixedDeltaTime);
		flameletsPS.Step(Time.fixedDeltaTime);
		
		if (zeroVel)
		{
			vel = new Vector3(0f,0f,0f);
			zeroVel = false;
		}
		else if (Time.deltaTime > 0f)
		{
			// Finite-difference velocity. On frames with zero deltaTime, such as when the game is
			// paused, the previous vel is kept rather than dividing by zero.
			vel = (transform.position-lastPos)/Time.deltaTime;
		}
		
		lastPos = transform.position;
		
		// Follow-layer flamelets spawn only when Performance reports a solid frame rate. Core
		// flamelets below spawn every frame.
		if (SingletonPersistent<Performance>.Instance.IsSolidFrameRate)
			flameletsPS.EmitBetweenAges(flameletFollowParticleRate*Time.timeScale, followTrailPS, 1f, flameletLifeSpanMin, flameletLifeSpanMax, 0.18f, 0.22f);
		
		flameletsPS.EmitBetweenAges(flameletCoreParticleRate*Time.timeScale, coreTrailPS, 1f, flameletLifeSpanMin, flameletLifeSpanMax, 0.18f, 0.22f);
			
		if (emitting && DoEmitThisUpdate())
		{
			// Width ramps linearly with speed up to 50. For example, at speed 25 velScale is 0.5,
			// so coreW = 2.5*0.5 + 0.025*0.5 = 1.2625. At rest the width falls to 1% of the full
			// width.
			float velScale = Mathf.Clamp(speed/50f, 0f, 1f);
			float idleCoreWidth = 0.01f*coreTrailWidth;
			float idleFollowWidth = 0.01f*followTrailWidth;
			
			float coreW = coreTrailWidth*velScale + idleCoreWidth*(1f-velScale);
			float followW = followTrailWidth*velScale + idleFollowWidth*(1f-velScale);
			
			coreTrailPS.Emit(coreTrailParticleRate*Time.timeScale, transform.position, vel, coreW, coreTrailLifeSpan, coreTrailLifeSpan, coreId);
			
			if (SingletonPersistent<Performance>.Instance.IsSolidFrameRate)
				followPS.Emit(followParticleRate*Time.deltaTime, transform.position, 0.8f*vel, followW, followLifeSpanMin, followLifeSpanMax, 0);
		}
		
		if (SingletonPersistent<Performance>.Instance.IsSolidFrameRate)
			followTrailPS.Emit(followTrailParticleRate*Time.timeScale, followPS, 0.1f, followTrailLifeSpan, followTrailLifeSpan);
		
		fireMesh.Update();
		
		// Heading of the velocity in degrees, offset by 180 so the head points against the motion.
		// If the result is NaN, the angle falls back to 0.
		float angle = (Mathf.Atan2(vel.y,vel.x)-Mathf.PI)*Mathf.Rad2Deg;
		if (float.IsNaN(angle))
			angle = 0f;
		
		Quaternion rot = Quaternion.AngleAxis(angle, new Vector3(0f,0f,1f));
		
		// Head scale is a random 30 to 40 plus a quarter of the speed, faded in over speeds 0 to
		// 5. For example, speed 2 with Random.value 0.5 gives (35+0.5)*0.4 = 14.2.
		float magSq = (30f+10f*Random.value+0.25f*vel.magnitude)*Mathf.Clamp(0.2f*vel.magnitude, 0f, 1f);
		
		// The head sits on the second-to-last core particle and stays where it is when that
		// particle doesn't exist.
		FireCoreTrailParticle secondToLast = coreTrailPS.SecondToLastValue();
		
		if (secondToLast != null)
		{
			fireHeadGO.transform.localPosition = secondToLast.position;
		}
		
		if (emitting)
		{
			fireHeadGO.GetComponent<tk2dSprite>().scale = new Vector3(fireHeadScale*magSq, fireHeadScale*magSq, fireHeadScale*magSq);
		}
		else
		{
			// While not emitting, the head shrinks by 10% each frame, so the fade speed depends on
			// frame rate.
			fireHeadGO.GetComponent<tk2dSprite>().scale *= (1f-0.1f);
		}
		
		fireHeadGO.transform.localRotation = rot;
	}
}
