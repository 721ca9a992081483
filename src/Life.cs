/*
 * Drives a trail effect that follows this object: four particle systems feed one another, and a
 * LifeMesh turns two of them into geometry. Start creates the systems before building the
 * LifeMesh, which keeps references to coreTrailPS and shootsTrailPS. Each Update steps the
 * systems, derives velocity from the change in position, spawns shootlets from young trail
 * particles, emits core-trail and shoot particles while emitting, spawns shoot-trail particles
 * from every live shoot, and then rebuilds the mesh. Each StartEmitting bumps coreId, so every
 * stroke's core particles share a distinct parent id.
 */
using UnityEngine;

public class Life : EmittingEffect
{
    public tk2dSpriteCollectionData spriteCollectionData;
    public GameObject shootletSpritePrefab; 
    public GameObject leafSpritePrefab; 

    // Particle Systems
    Vector3 lastPos, vel; 
    
    /// <summary>
    /// Created as a parent-id-sorted system, so each stroke's particles stay contiguous and
    /// LifeMesh can draw each stroke as one strip.
    /// </summary>
    public MagicParticleSystem<LifeCoreTrailParticle> coreTrailPS;
    public MagicParticleSystem<LifeShootParticle> shootsPS;
    public MagicParticleSystem<MagicParticle> shootsTrailPS;
    /// <summary>
    /// Its data field points back at this component (set in Start).
    /// </summary>
    public MagicParticleSystem<ShootletParticle> shootletsPS;

    // Quad mesh
    Material atlasMaterial;    
    GameObject meshGO;
    
    public float              coreTrailWidth = 2.5f;
    public float              shootsTrailWidth = 1.25f;

    /// <summary>
    /// Trail rates are particles per Update, scaled by timeScale. The Emit accumulator keeps
    /// fractions, so 0.5 yields one particle every second Update at timeScale 1.
    /// </summary>
    public float              coreTrailParticleRate = 0.5f;
    /// <summary>
    /// Unlike the others, this is multiplied by Time.deltaTime, so it is per second: 4 at 60 fps
    /// adds about 0.067 per frame.
    /// </summary>
    public float              shootsParticleRate    = 4.0f;
    public float              shootsTrailParticleRate = 1.0f;
    /// <summary>
    /// Shootlet rates are per-parent chances that EmitBetweenAgesScale also multiplies by the
    /// parent's speed.
    /// </summary>
    public float              shootletCoreParticleRate  = 0.25f;
    public float              shootletShootsParticleRate  = 0.125f;

    public float              shootletSize = 1.0f;

    public float                coreTrailLifeSpan     = 0.3f;
    public float                shootsLifeSpanMin     = 0.4f;
    public float                shootsLifeSpanMax     = 0.8f;
    public float                shootsTrailLifeSpan   = 0.2f;

    public float                shootletLifeSpanMin     = 0.2f;
    public float                shootletLifeSpanMax     = 0.4f;

    public string coreSpriteName = "LifeCoreA";
    public string shootSpriteName = "LifeCoreA";
    LifeMesh lifeMesh;

    public float leafRatio = 0.2f;

    /// <summary>
    /// Starts at 1 and is incremented before each stroke, so the first stroke uses 2 and no core
    /// particle ever has parent id 0.
    /// </summary>
    uint coreId = 1;
    
    /// <summary>
    /// Magnitude of the finite-difference velocity from Update; it is zero on the first Update
    /// after a restart.
    /// </summary>
    public override float speed {
        get { return vel.magnitude; }
    }

    /// <summary>
    /// Makes the first Update after StartEmitting report zero velocity instead of the jump from the
    /// position seen on the previous frame.
    /// </summary>
    bool zeroVel = false;

    public override void StartEmitting()
    {
        // Repeated calls while already emitting keep the current stroke id.
        if (!emitting)
        {
            base.StartEmitting();
            coreId += 1;
            zeroVel = true;
        }
    }



    // Use this for initialization
    void Start ()
    {        
        atlasMaterial = spriteCollectionData.inst.materialInsts[0];
        
        // Create particle systems
        coreTrailPS     =  new MagicParticleSystemSortedByParentId<LifeCoreTrailParticle>(100);
        shootsPS        =  new          MagicParticleSystem<LifeShootParticle>(100);
        shootsTrailPS     = new MagicParticleSystemSortedByParentId<MagicParticle>(250);
        shootletsPS   = new MagicParticleSystem<ShootletParticle>(100);
        
        shootletsPS.data = this;
        
        // Seeding lastPos keeps the first velocity from measuring a jump from the origin.
        lastPos = transform.position;

        // Create quad mesh
        meshGO = new GameObject("LifeMesh");
        GameManager.ParentDynamic(meshGO);
        
        meshGO.AddComponent<MeshFilter>();
        // Must follow the particle-system creation above, because the LifeMesh constructor copies
        // those references.
        lifeMesh = new LifeMesh(this);
        meshGO.GetComponent<MeshFilter>().mesh = lifeMesh.mesh;

        meshGO.AddComponent<MeshRenderer>();
        meshGO.GetComponent<MeshRenderer>().material = atlasMaterial;

    }
    

    void Update ()
    {        
        // Update particle systems
        coreTrailPS.Step(Time.fixedDeltaTime);
        shootsPS.Step(Time.fixedDeltaTime);
        shootsTrailPS.Step(Time.fixedDeltaTime);
        shootletsPS.Step(Time.fixedDeltaTime);

        if (zeroVel)
        {
            vel = new Vector3(0, 0, 0);
            zeroVel = false;
        }
        else if (Time.deltaTime > 0f)
            vel = (transform.position - lastPos) / Time.deltaTime;
        
        lastPos = transform.position;      
        

        
        // Only particles younger than 0.05 spawn shootlets, at 0.8 or 1.5 times the parent size.
        // For example, rate 0.25 and a parent moving at 2 units/s give a 0.5 chance per frame.
        if (Performance.Instance.IsSolidFrameRate)
            shootletsPS.EmitBetweenAgesScale(shootletShootsParticleRate * Time.timeScale, shootsTrailPS, 1.0f, 0.8f, shootletLifeSpanMin, shootletLifeSpanMax, 0.0f, 0.05f);
        shootletsPS.EmitBetweenAgesScale(shootletCoreParticleRate * Time.timeScale, coreTrailPS, 1.0f, 1.5f, shootletLifeSpanMin, shootletLifeSpanMax, 0.0f, 0.05f);


        if (emitting)
        {            
            if (DoEmitThisUpdate())
            {
                // Emit Particles
                float coef = Mathf.Clamp((speed) / 50.0f, 0, 1);
                float trailwidth = coreTrailWidth * coef + 0.01f * coreTrailWidth * (1-coef);
                float shootswidth = shootsTrailWidth * coef + 0.01f * coreTrailWidth * (1-coef);

                // Min and max are equal, so every core particle lives exactly coreTrailLifeSpan.
                coreTrailPS.Emit(coreTrailParticleRate * Time.timeScale, transform.position, vel, 
                    trailwidth, coreTrailLifeSpan, coreTrailLifeSpan, coreId);
                    
                if (Performance.Instance.IsSolidFrameRate)
                    shootsPS.Emit(shootsParticleRate * Time.deltaTime, transform.position, vel, 
                        shootswidth, shootsLifeSpanMin, shootsLifeSpanMax, 0);          
            }
        }

        // Every live shoot spawns trail particles that keep 1% of its velocity and take its id as
        // their parent id, so each shoot's trail becomes its own strip.
        if (Performance.Instance.IsSolidFrameRate)
            shootsTrailPS.Emit(shootsTrailParticleRate * Time.timeScale, shootsPS, 0.01f, shootsTrailLifeSpan, shootsTrailLifeSpan);     

        // Update mesh
        lifeMesh.Update();
    }
    
}
