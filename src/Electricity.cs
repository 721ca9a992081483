using UnityEngine;

/// <summary>
/// Builds a triangle strip for the electric core trail, two vertices per particle, with degenerate
/// joins between trails of different parent ids.
/// </summary>
public class ElectricityMesh : MagicMesh
{
  MagicParticleSystem<ElectricityCoreTrailParticle> coreTrailPS;

  // Sprite uvs.
  Vector2 coreUV0, coreUV1, coreUV2;
  Vector2 coreUDir;

  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="f">The electricity effect.</param>
  public ElectricityMesh(Electricity f)
  {
    coreTrailPS = f.coreTrailPS;

    // The core sprite is looked up by name once, so renaming the sprite in the collection after
    // construction has no effect on an existing mesh.
    int id = f.spriteCollectionData.inst.GetSpriteIdByName(f.coreSpriteName);
    Vector2[] uvs = f.spriteCollectionData.inst.spriteDefinitions[id].uvs;
    coreUV0 = uvs[0];
    coreUV1 = uvs[1];
    coreUV2 = uvs[2];
    // Moving along coreUDir from uv0 or uv2 slides the texture across the sprite as a particle
    // ages.
    coreUDir = coreUV1 - coreUV0;
  }

  /// <summary>
  /// Resize the mesh as necessary such that it can receive all energy mesh 
  ///   information.
  /// </summary>
  public void Update()
  {
    int numVerts = 0, numInds = 0;

    // Adjust for core trail.
    numVerts += coreTrailPS.Count * 2;
    numInds  += coreTrailPS.Count * 2;
    uint parentId = 0U;
    int numUniqueParentIds = 0;
    // This count is only right if particles with the same parentid are contiguous; Start builds
    // the system sorted by parent id for that reason.
    foreach (ElectricityCoreTrailParticle shock in coreTrailPS)
    {
      if (parentId != shock.parentid)
      {
        ++numUniqueParentIds;
        parentId = shock.parentid;
      }
    }
    // Each boundary between two trails costs two extra indices for the degenerate join. For
    // example, three trails give two boundaries and four extra indices.
    if (numUniqueParentIds > 1)
      numInds += 2 * (numUniqueParentIds - 1);

    // Must match exactly what the fill pass writes, or the fill pass will index past the arrays.
    resize(numVerts, numInds);
  }

  /// <summary>
  /// Update the mesh.
  /// </summary>
  /// <param name="vertices">Vertices.</param>
  /// <param name="colors">Colors.</param>
  /// <param name="uvs">UVs.</param>
  /// <param name="indices">Indices.</param>
  public override void Update(Vector3[] vertices, 
                              Color[] colors,
                              Vector2[] uvs, 
                              int[] indices)
  {
    int currVert = 0, currIdx = 0;

    // Fill core trail.
    uint parentId = 0U;
    foreach (ElectricityCoreTrailParticle particle in coreTrailPS)
    {
      // On a parent id change, repeating the last vertex and the next one makes zero-area
      // triangles, so separate trails are not bridged.
      if (parentId != particle.parentid && currIdx > 0)
      {
        // Start a new chord.
        indices[currIdx] = currVert - 1;
        indices[currIdx + 1] = currVert;
        currIdx += 2;
        parentId = particle.parentid;
      }
      else if (currIdx == 0)
        parentId = particle.parentid;

      // Compute local coordinate system.
      Vector3 t = particle.velocity.normalized;
      // Perpendicular in the XY plane; z is carried over from the tangent.
      Vector3 n = new Vector3(-t.y, t.x, t.z);
      
      // Particle life ratio.
      float percDone = particle.age / particle.lifespan;
      Color col = new Color(1.0f, 1.0f, 1.0f, 1.0f);
      
      // Fill vertice and uv data.
      vertices[currVert] = particle.position - n * particle.size;
      colors[currVert] = col;
      uvs[currVert] = coreUV0 + coreUDir * percDone;
      vertices[currVert + 1] = particle.position + n * particle.size;
      colors[currVert + 1] = col;
      uvs[currVert + 1] = coreUV2 + coreUDir * percDone;

      // Fill index data.
      indices[currIdx] = currVert;
      indices[currIdx + 1] = currVert + 1;

      currVert += 2;
      currIdx += 2;
    }

    base.Update(vertices, colors, uvs, indices);
  }
}

// An electrically looking energy effect, propagates from one character to the
//   other.
public class Electricity : EmittingEffect
{
  public tk2dSpriteCollectionData spriteCollectionData;

  public GameObject shockSpritePrefab;

  public float coreTrailWidth = 2.5f;      // Width of the moving trail.
  public float coreTrailParticleRate = 0.5f;  // # of particles per second.
  public float coreTrailLifeSpan = 0.3f;      // Lifespan of the core trail.
  public float randCoreAmplitude = 0.2f;      // Random amplitude of core.

  public float shockCoreParticleRate = 0.25f; // # of shocks per second.
  public float shockSize = 1.0f;           // Width of the shocks.
  public float shockLifeSpanMin = 0.2f;    // Min lifespan of shock.
  public float shockLifeSpanMax = 0.4f;    // Max lifespan of shock.
  public float maxShockAngle = 60.0f;      // Angle of shocks relative to core.
  public float shockJitterAmplitude = 0.2f;// Amplitude of jittering of shock.
  public float shockJitterFrequency = 0.1f;// Frequency of jittering of shock.

  // Sprite to utilize in the core trail.
  public string coreSpriteName = "ElectricCoreA";

  Vector3 lastPos = new Vector3(), vel = new Vector3();
  public MagicParticleSystem<ElectricityCoreTrailParticle> coreTrailPS;
  public MagicParticleSystem<ShockParticle> shocksPS;

  Material atlasMaterial;
  GameObject meshGO; 
  ElectricityMesh electricMesh;

  /// <summary>
  /// Starts at 1 so each new emission, after the increment in StartEmitting, gets an id distinct
  /// from the first trail's.
  /// </summary>
  uint coreId = 1U;
  bool zeroVel = false;

  public override float speed { get { return vel.magnitude; } }

  public override void StartEmitting()
  {
    // Guarded so repeated calls while already emitting neither start a new trail nor replay the
    // swoosh.
    if (!emitting)
    {
      base.StartEmitting();

      // A fresh id starts a separate trail, so it is not stitched onto the previous one.
      coreId++;
      // The first frame after restarting would otherwise measure a jump from the stale lastPos as
      // velocity.
      zeroVel = true;
    }
  }

  // Use this for initialization
  void Start()
  {
    atlasMaterial = spriteCollectionData.inst.materialInsts[0];

    coreTrailPS = new MagicParticleSystemSortedByParentId<
                        ElectricityCoreTrailParticle>(100);
    coreTrailPS.data = this;

    shocksPS = new MagicParticleSystem<ShockParticle>(100);
    shocksPS.data = this;

    // First simulation step should be at rest.
    lastPos = transform.position;

    // Setup mesh.
    meshGO = new GameObject("ElectricityMesh");
    GameManager.ParentDynamic(meshGO);
    meshGO.AddComponent<MeshFilter>();
    electricMesh = new ElectricityMesh(this);
    meshGO.GetComponent<MeshFilter>().mesh = electricMesh.mesh;
    meshGO.AddComponent<MeshRenderer>();
    meshGO.GetComponent<MeshRenderer>().material = atlasMaterial;
  }

  // Update is called once per frame
  void Update()
  {
    // Particles advance by the fixed step each rendered frame, while velocity below uses the real
    // frame time.
    coreTrailPS.Step(Time.fixedDeltaTime);
    shocksPS.Step(Time.fixedDeltaTime);

    if (zeroVel)
    {
      // Particles should be born with zero velocity.
      vel = new Vector3(0, 0, 0);
      zeroVel = false;
    }
    else if (Time.deltaTime > 0f)
    {
      // Velocity in world units per second, derived from the displacement over the last frame.
      vel = (transform.position - lastPos) / Time.deltaTime;
    }
    lastPos = transform.position;

    // Spawn particles over time.
    if (SingletonPersistent<Performance>.Instance.IsSolidFrameRate)
    {
      shocksPS.EmitBetweenAges(shockCoreParticleRate * Time.timeScale, 
          coreTrailPS, 1.0f, shockLifeSpanMin, shockLifeSpanMax, 
          0.0f, 1.0f);
    }
    if (emitting && DoEmitThisUpdate())
    {
      const float percTopSpeed = 50.0f;
      // Speed is normalised against 50 units per second and clamped to [0, 1].
      float percSpeed = Mathf.Clamp(speed / percTopSpeed, 0.0f, 1.0f);
      const float percMinSize = 0.01f;
      // Interpolates width between 1% and 100% of coreTrailWidth. With width 2.5 at speed 25,
      // percSpeed is 0.5 and size is 1.25 + 0.0125 = 1.2625.
      float size = coreTrailWidth * percSpeed
                 + percMinSize * coreTrailWidth * (1.0f - percSpeed);
      coreTrailPS.Emit(coreTrailParticleRate * Time.timeScale, transform.position, vel, size, 
          coreTrailLifeSpan, coreTrailLifeSpan, coreId);
    }

    // Resizes buffers after this frame's emission so the fill pass sees the current particle
    // count.
    electricMesh.Update();
  }
}
