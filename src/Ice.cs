/*
 * Ice version of the trail effect. A core-trail system, grouped by coreId, is drawn by IceMesh. An
 * icicle system is fed from that trail, and iciclesPS.data points back here so IcicleParticle can
 * read its orientation, size, prefab and gravity. Each Update derives velocity from frame-to-frame
 * movement, spawns icicles only at a solid frame rate, emits core particles while emitting, and
 * then rebuilds the mesh.
 */
using UnityEngine;

public class Ice : EmittingEffect
{
	public bool iciclesPointDown;
	public float coreTrailWidth = 2.5f;
	public float coreTrailParticleRate = 0.5f;
	public float icicleCoreParticleRate = 0.25f;
	public float icicleSize = 1f;
	public float coreTrailLifeSpan = 0.3f;
	public float icicleLifeSpanMin = 0.2f;
	public float icicleLifeSpanMax = 0.4f;
	public float gravity = -9.8f;
	public tk2dSpriteCollectionData spriteCollectionData;
	public GameObject icicleSpritePrefab;
	public string coreSpriteName = "FlameCoreASingleTailCrop";
	
	uint coreId = 1;
	
	public override float speed { get { return vel.magnitude; } }
	
	public override void StartEmitting()
	{
		if (!emitting)
		{
			base.StartEmitting();
			
			coreId++;
			// Zeroes the next velocity estimate so a burst never starts with movement made before
			// it.
			zeroVel = true;
		}
	}

	void Start()
	{
		atlasMaterial = spriteCollectionData.inst.materialInsts[0];
		
		coreTrailPS = new MagicParticleSystemSortedByParentId<IceCoreTrailParticle>(100);
		iciclesPS = new MagicParticleSystem<IcicleParticle>(100);
		
		iciclesPS.data = this;
		
		lastPos = transform.position;
		
		meshGO = new GameObject("IceMesh");
		GameManager.ParentDynamic(meshGO);
		
		meshGO.AddComponent<MeshFilter>();
		iceMesh = new IceMesh(this);
		meshGO.GetComponent<MeshFilter>().mesh = iceMesh.mesh;
		
		meshGO.AddComponent<MeshRenderer>();
		meshGO.GetComponent<MeshRenderer>().material = atlasMaterial;
	}

	IceMesh iceMesh;
	Material atlasMaterial;
	GameObject meshGO;
	Vector3 lastPos;
	Vector3 vel;
	bool zeroVel;
	
	public MagicParticleSystem<IceCoreTrailParticle> coreTrailPS;
	public MagicParticleSystem<IcicleParticle> iciclesPS;
	
	void Update ()
	{	
		coreTrailPS.Step(Time.fixedDeltaTime);
		iciclesPS.Step(Time.fixedDeltaTime);
		
		if (zeroVel)
		{
			vel = new Vector3(0f,0f,0f);
			zeroVel = false;
		}
		else if (Time.deltaTime > 0f)
		{
			vel = (transform.position-lastPos)/Time.deltaTime;
		}
		
		lastPos = transform.position;
		
		if (SingletonPersistent<Performance>.Instance.IsSolidFrameRate)
			iciclesPS.EmitBetweenAges(icicleCoreParticleRate*Time.timeScale, coreTrailPS, 1f, icicleLifeSpanMin, icicleLifeSpanMax, 0.18f, 0.22f);
			
		if (emitting && DoEmitThisUpdate())
		{
			// For example, at speed 100 velScale clamps to 1 and gives the full 2.5 width, while
			// speed 0 gives 0.025.
			float velScale = Mathf.Clamp(speed/50f, 0f, 1f);
			float idleCoreWidth = 0.01f*coreTrailWidth;
			
			float coreW = coreTrailWidth*velScale + idleCoreWidth*(1f-velScale);
			
			coreTrailPS.Emit(coreTrailParticleRate*Time.timeScale, transform.position, vel, coreW, coreTrailLifeSpan, coreTrailLifeSpan, coreId);
		}
		
		iceMesh.Update();
	}
}
