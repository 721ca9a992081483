using System.Collections.Generic;
using UnityEngine;

public class SplashParticle : MagicParticle
{
  Transform transform;

  /// <summary>
  /// The sprite is created at birth and then moved every step to follow the particle.
  /// </summary>
  public override void Birth()
  {
    // Birth an anim sprite that we'll update to the correct position.
    float scaleMult = 0.7f + 0.6f * Random.value;
    EnergyBeam beam = ((EnergyBeam)psystem.data);
    // Splashes take the average of the two beam colours.
    Color col = (beam.LeftColor + beam.RightColor) * 0.5f;

    // Faces the sprite against the direction of travel.
    float zRot = 180.0f + SpriteBase.GetZRotationFromXYDir(velocity);
    tk2dAnimatedSprite sprite = SpriteBase.CreateAnimSprite
          (beam.splashSpritePrefab, "SplashA", position,
           Quaternion.Euler(0, 0, zRot),
           scaleMult, col);
    transform = sprite.transform;
  }

  public override void Step(float dt)
  {
    base.Step(dt);

    // Update transform.
    if (transform != null) transform.localPosition = position;
  }
}

/// <summary>
/// Strip along the first LeftCount beam points, two vertices per point.
/// </summary>
public class EnergyMeshLeftCore : MagicMesh
{
  // Left right cores.
  Vector2 coreUDir;

  EnergyBeam energy;

  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="b">The energy beam.</param>
  public EnergyMeshLeftCore(EnergyBeam b)
  {
    energy = b;
  }

  /// <summary>
  /// Resize the mesh as necessary such that it can receive all energy mesh 
  ///   information.
  /// </summary>
  public void Update()
  {
    int numVerts = 0, numInds = 0;
    numVerts += energy.LeftCount * 2;
    numInds += energy.LeftCount * 2;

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

    // Left core.
    Vector3[] coreVerts = energy.vertices;
    float[] lsizes = energy.sizes;
    int leftCount = energy.LeftCount;
    for (int i = 0; i < leftCount; ++i)
    {
      Vector3 v0 = coreVerts[i];
      float size = lsizes[i];

      // Pushes the core in front along z so it draws over the other layers.
      v0.z -= 1.05f;

      Vector3 v1;

      // At the ends, the missing neighbour is replaced by the point itself, so the tangent uses a
      // one-sided difference.
      if (i == leftCount - 1)
        v1 = v0; // Slope is degenerate, use something close to 0 instead.
      else
        v1 = coreVerts[i + 1];

      Vector3 v_1;

      if (i == 0)
        v_1 = v0; // Slope is degenerate, use something close to 0 instead.
      else
        v_1 = coreVerts[i - 1];

      // Slope across.
      Vector3 t = (v1 - v_1).normalized;

      // Normal.
      Vector3 n = new Vector3(-t.y, t.x, t.z);

      // Life percentage.
      float perc = (float)i / (float)(leftCount - 1);

      float gthick = energy.leftCoreThickness * size;

      Color col = new Color(1.0f, 1.0f, 1.0f, 1.0f);

      // Fill data.
      vertices[currVert] = v0 + n * gthick;
      colors[currVert] = col;
      uvs[currVert] = new Vector2(perc, 0);
      vertices[currVert + 1] = v0 - n * gthick;
      colors[currVert + 1] = col;
      uvs[currVert + 1] = new Vector2(perc, 1);

      // Fill index data.
      indices[currIdx] = currVert;
      indices[currIdx + 1] = currVert + 1;

      currVert += 2;
      currIdx += 2;
    }

    base.Update(vertices, colors, uvs, indices);
  }
}

public class EnergyMeshLeftGlow : MagicMesh
{
  // Energy.
  EnergyBeam energy;

  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="b">The energy beam.</param>
  public EnergyMeshLeftGlow(EnergyBeam b)
  {
    energy = b;
  }

  /// <summary>
  /// Resize the mesh as necessary such that it can receive all energy mesh 
  ///   information.
  /// </summary>
  public void Update()
  {
    // Four extra vertex pairs are reserved for the end caps: one pair before the strip and three
    // pairs after it.
    int numVertsAndInds = (energy.LeftGlowCount + 4) * 2;
    resize(numVertsAndInds, numVertsAndInds);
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
    // Starts at 2 because slots 0 and 1 hold the start cap, written when i is 0.
    int currVert = 2, currIdx = 2;

    // Left core.
    Vector3[] glowVerts = energy.glowVertices;
    Color[] glowCols = energy.glowColors;
    int leftCount = energy.LeftGlowCount;
    float leftThickness = energy.leftGlowThickness * 
                          SingletonPersistent<Performance>.Instance.settings.
                                                energyBeamGlowWidthMultiplier;
    for (int i = 0; i < leftCount; ++i)
    {
      Vector3 v0 = glowVerts[i];
      Vector3 v1;
      if (i == 0)
        v1 = v0;
      else
        v1 = glowVerts[i - 1];
      Vector3 v2;
      if (i == leftCount - 1)
        v2 = v0;
      else
        v2 = glowVerts[i + 1];

      // Slope across.
      Vector3 t = (v2 - v1 + new Vector3(energy.smoothGlow, 0, 0)).normalized;
      // Keeps the normal defined when neighbours coincide and smoothGlow is zero.
      if (t == Vector3.zero) t = new Vector3(1, 0, 0);

      // Normal.
      Vector3 n = new Vector3(-t.y, t.x, t.z);

      // Life percentage.
      float perc = 0.8f * ((float)i / (float)(leftCount - 1)) + 0.1f;

      Color col = glowCols[i];

      if (i == 0)
      {
        // Create a half spherical cap.
        Vector3 cent = v0 - t * (leftThickness * 0.8f);

        // Fill data.
        vertices[0] = cent + n * leftThickness;
        colors[0] = col;
        uvs[0] = new Vector2(0, 0);
        vertices[1] = cent - n * leftThickness;
        colors[1] = col;
        uvs[1] = new Vector2(0, 1);

        // Fill index data.
        indices[0] = 0;
        indices[1] = 1;
      }
      else if (i == leftCount - 1)
      {
        // Create a spherical cap.
        Vector3 cent = v0 + t * 5.0f;

        // Fill data.
        vertices[currVert + 2] = v0 + n * leftThickness;
        colors[currVert + 2] = col;
        uvs[currVert + 2] = new Vector2(perc, 0);
        vertices[currVert + 3] = v0 - n * leftThickness;
        colors[currVert + 3] = col;
        uvs[currVert + 3] = new Vector2(perc, 1);

        vertices[currVert + 4] = v0 + n * leftThickness;
        colors[currVert + 4] = col;
        uvs[currVert + 4] = new Vector2(0.9f, 0);
        vertices[currVert + 5] = v0 - n * leftThickness;
        colors[currVert + 5] = col;
        uvs[currVert + 5] = new Vector2(0.9f, 1);

        vertices[currVert + 6] = cent + n * leftThickness;
        colors[currVert + 6] = col;
        uvs[currVert + 6] = new Vector2(1, 0);
        vertices[currVert + 7] = cent - n * leftThickness;
        colors[currVert + 7] = col;
        uvs[currVert + 7] = new Vector2(1, 1);

        // Fill index data.
        indices[currIdx + 2] = currIdx + 2;
        indices[currIdx + 3] = currIdx + 3;
        indices[currIdx + 4] = currIdx + 4;
        indices[currIdx + 5] = currIdx + 5;
        indices[currIdx + 6] = currIdx + 6;
        indices[currIdx + 7] = currIdx + 7;
      }

      // Fill data.
      vertices[currVert] = v0 + n * leftThickness;
      colors[currVert] = col;
      uvs[currVert] = new Vector2(perc, 0);
      vertices[currVert + 1] = v0 - n * leftThickness;
      colors[currVert + 1] = col;
      uvs[currVert + 1] = new Vector2(perc, 1);

      // Fill index data.
      indices[currIdx] = currVert;
      indices[currIdx + 1] = currVert + 1;

      currVert += 2;
      currIdx += 2;
    }

    base.Update(vertices, colors, uvs, indices);
  }
}

/// <summary>
/// Strip over the last RightCount beam points. Its colour is black, and it is drawn one unit
/// forward in z.
/// </summary>
public class EnergyMeshRightCore : MagicMesh
{
  EnergyBeam energy;

  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="b">The energy beam.</param>
  public EnergyMeshRightCore(EnergyBeam b)
  {
    energy = b;
  }

  /// <summary>
  /// Resize the mesh as necessary such that it can receive all energy mesh 
  ///   information.
  /// </summary>
  public void Update()
  {
    int numVertsAndInds = energy.RightCount * 2;
    resize(numVertsAndInds, numVertsAndInds);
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

    // Right core.
    Vector3[] coreVerts = energy.vertices;
    float[] rsizes = energy.sizes;
    int rightCount = energy.RightCount;
    int rightStart = energy.NumPoints - rightCount;
    for (int i = 0; i < rightCount; ++i)
    {
      int realI = rightStart + i;
      // Clamps the index when RightCount exceeds NumPoints.
      if (realI < 0) realI = 0;

      Vector3 v0 = coreVerts[realI];
      float size = rsizes[realI];

      Vector3 v_1;

      if (realI == 0)
        v_1 = v0; // Slope is degenerate, use something close to 0 instead.
      else
        v_1 = coreVerts[realI - 1];

      Vector3 v1;

      if (i == rightCount - 1)
        v1 = v0; // Slope is degenerate, use something close to 0 instead.
      else
        v1 = coreVerts[realI + 1];

      // Slope across.
      Vector3 t = (v1 - v_1).normalized;

      // Normal.
      Vector3 n = new Vector3(-t.y, t.x, t.z);

      // Life percentage.
      float perc;
      // The first u is 0; the rest spread over [0.1, 1]. For example, with rightCount 5 and i 3, u
      // is 0.9 * 2/3 + 0.1 = 0.7.
      if (i == 0) perc = 0;
      else if (i == 1) perc = 0.1f;
      else perc = 0.9f * ((float)(i - 1) / (float)(rightCount - 2)) + 0.1f;

      float rthick = energy.rightCoreThickness * size;

      Color col = new Color(0, 0, 0, 1.0f);

      v0.z -= 1;

      // Fill data.
      vertices[currVert] = v0 + n * rthick;
      colors[currVert] = col;
      uvs[currVert] = new Vector2(perc, 0);
      vertices[currVert + 1] = v0 - n * rthick;
      colors[currVert + 1] = col;
      uvs[currVert + 1] = new Vector2(perc, 1);

      // Fill index data.
      indices[currIdx] = currVert;
      indices[currIdx + 1] = currVert + 1;

      currVert += 2;
      currIdx += 2;
    }

    base.Update(vertices, colors, uvs, indices);
  }
}

public class EnergyMeshRightGlow : MagicMesh
{
  // Energy.
  EnergyBeam energy;

  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="b">The energy beam.</param>
  public EnergyMeshRightGlow(EnergyBeam b)
  {
    energy = b;
  }

  /// <summary>
  /// Resize the mesh as necessary such that it can receive all energy mesh 
  ///   information.
  /// </summary>
  public void Update()
  {
    int numVertsAndInds = (energy.RightGlowCount + 4) * 2;
    resize(numVertsAndInds, numVertsAndInds);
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
    // Slots 0 to 5 are reserved for the start cap written when i is 0, so the strip starts at slot
    // 6.
    int currVert = 6, currIdx = 6;

    // Right core.
    Vector3[] glowVerts = energy.glowVertices;
    Color[] glowCols = energy.glowColors;
    float rightThickness = energy.rightGlowThickness
                           * SingletonPersistent<Performance>.Instance.
                               settings.energyBeamGlowWidthMultiplier;
    int rightCount = energy.RightGlowCount;
    int rightStart = energy.NumPoints - rightCount;
    for (int i = 0; i < rightCount; ++i)
    {
      int realI = rightStart + i;

      Vector3 v0 = glowVerts[realI];

      Vector3 v1;
      if (realI == 0)
        v1 = v0;
      else
        v1 = glowVerts[realI - 1];
      Vector3 v2;
      if (i == rightCount - 1)
        v2 = v0;
      else
        v2 = glowVerts[realI + 1];

      // Slope across.
      Vector3 t = (v2 - v1 + new Vector3(energy.smoothGlow, 0, 0)).normalized;
      if (t.sqrMagnitude < 0.0001f) t = new Vector3(1, 0, 0);

      // Normal.
      Vector3 n = new Vector3(-t.y, t.x, t.z);

      // Life percentage.
      float perc = 0.8f * ((float)i / (float)(rightCount - 1)) + 0.1f;
      // The right side runs in the opposite direction, so u is mirrored.
      perc = 1.0f - perc;

      Color col = glowCols[realI];

      if (i == 0)
      {
        // The start cap extends 5 units back along the tangent.
        Vector3 cent = v0 - t * 5.0f;

        // Fill data.
        vertices[0] = cent + n * rightThickness;
        colors[0] = col;
        uvs[0] = new Vector2(1f, 0);
        vertices[1] = cent - n * rightThickness;
        colors[1] = col;
        uvs[1] = new Vector2(1f, 1);

        vertices[2] = v0 + n * rightThickness;
        colors[2] = col;
        uvs[2] = new Vector2(0.9f, 0);
        vertices[3] = v0 - n * rightThickness;
        colors[3] = col;
        uvs[3] = new Vector2(0.9f, 1);

        vertices[4] = v0 + n * rightThickness;
        colors[4] = col;
        uvs[4] = new Vector2(perc, 0);
        vertices[5] = v0 - n * rightThickness;
        colors[5] = col;
        uvs[5] = new Vector2(perc, 1);

        // Fill index data.
        indices[0] = 0;
        indices[1] = 1;
        indices[2] = 2;
        indices[3] = 3;
        indices[4] = 4;
        indices[5] = 5;
      }
      else if (i == rightCount - 1)
      {
        // Create a spherical cap.
        Vector3 cent = v0 + t * rightThickness * 0.8f;

        // Fill data.
        vertices[currVert + 2] = cent + n * rightThickness;
        colors[currVert + 2] = col;
        uvs[currVert + 2] = new Vector2(0, 0);
        vertices[currVert + 3] = cent - n * rightThickness;
        colors[currVert + 3] = col;
        uvs[currVert + 3] = new Vector2(0, 1);

        // Fill index data.
        indices[currIdx + 2] = currIdx + 2;
        indices[currIdx + 3] = currIdx + 3;
      }

      // Fill data.
      vertices[currVert] = v0 + n * rightThickness;
      colors[currVert] = col;
      uvs[currVert] = new Vector2(perc, 0);
      vertices[currVert + 1] = v0 - n * rightThickness;
      colors[currVert + 1] = col;
      uvs[currVert + 1] = new Vector2(perc, 1);

      // Fill index data.
      indices[currIdx] = currVert;
      indices[currIdx + 1] = currVert + 1;

      currVert += 2;
      currIdx += 2;
    }

    base.Update(vertices, colors, uvs, indices);
  }
}

// Describes shot event for simulation of the beam.
public class EnergyBeamShot
{
  float time, duration, speed, amplitude;
  FightSide side;

  public EnergyBeamShot(float lduration, float lspeed, float lamplitude,
                        FightSide lside)
  {
    time = 0; duration = lduration;
    speed = lspeed; amplitude = lamplitude;
    side = lside;
  }

  /// <summary>
  /// Evaluate the shot at an active position.
  /// </summary>
  /// <param name="evalSide">The side to evaluate at.</param>
  /// <param name="t">The position to evaluate at.</param>
  /// <returns>Returns the amplitude.</returns>
  public float Eval(FightSide evalSide, float t)
  {
    if (side != evalSide) return 0.0f;
    // The pulse spans speed times duration. Its leading edge is at speed times elapsed time, and
    // Eval is non-zero only behind that edge.
    float pulseLength = speed * duration;
    float pDist = t + -speed * time;
    if (pDist > -pulseLength && 
        pDist < 0.0f)
    {
      // Ranges from 0 at the tail to 1 at the leading edge. For example, with length 10 and pDist
      // -2, perc is 0.8 and the amplitude is multiplied by 0.512.
      float perc = (pDist + pulseLength) / pulseLength;
      // Cubic ease-in.
      return perc * perc * perc * amplitude;
    }

    return 0;
  }

  /// <summary>
  /// Advance the shot by deltaTime.
  /// </summary>
  /// <param name="deltaTime">Time delta in seconds.</param>
  /// <returns>True if the shot is still active.</returns>
  public bool Update(float deltaTime)
  {
    // Update time delta.
    time += deltaTime;
    // Returns false once the elapsed time passes the duration, at which point the caller can drop
    // the shot.
    return time <= duration;
  }
}

/// <summary>
/// The duel's beam between the two characters' magic sources. param (0..1) is where the hero's
/// (left) half meets the enemy's (right) half; shots run along one half as waves; the block shield,
/// the critical-strike marker and the hit effects sit at the meeting point, Middle. Each frame it
/// lays out its points, sizes and glow colours and rebuilds the four strip meshes from them.
/// </summary>
public class EnergyBeam : MonoBehaviourBase
{
  public CharBase leftChar;
  public CharBase rightChar;

  public int numPoints = 48;
  public float leftCoreThickness = 0.6f;
  public float rightCoreThickness = 0.6f;
  public float leftGlowThickness = 2f;
  public float rightGlowThickness = 2f;
  public float smoothGlow = 0.5f;
  public float waveAmplitude = 0.4f;
  public float waveFrequency = 3f;
  public float shotDuration = 0.5f;
  public float shotSpeed = 2f;
  public float shotAmplitude = 2f;

  public GameObject splashSpritePrefab;
  public Material beamMaterial;

  /// <summary>Where the two halves meet, 0 at the hero and 1 at the enemy.</summary>
  public float param = 0.5f;

  public Vector3[] vertices;
  public float[] sizes;
  public Vector3[] glowVertices;
  public Color[] glowColors;

  Color leftColor = Color.white;
  Color rightColor = Color.white;
  readonly List<EnergyBeamShot> shots = new List<EnergyBeamShot>();
  MagicParticleSystem<SplashParticle> splashPS;
  EnergyMeshLeftCore leftCore;
  EnergyMeshLeftGlow leftGlow;
  EnergyMeshRightCore rightCore;
  EnergyMeshRightGlow rightGlow;
  Transform middle;
  float time;
  float playSpeed = 1f;
  float blockTimer;
  bool blockPermanent;
  bool criticalStrikeActive;
  float criticalStrikeParam;
  bool isStarted;

  public Color LeftColor { get { return leftColor; } set { leftColor = value; } }
  public Color RightColor { get { return rightColor; } set { rightColor = value; } }
  public int NumPoints { get { return numPoints; } }
  public int LeftCount { get { return Mathf.Clamp(Mathf.RoundToInt(param * (numPoints - 1)) + 1, 2, numPoints); } }
  public int RightCount { get { return Mathf.Clamp(numPoints - LeftCount + 1, 2, numPoints); } }
  public int LeftGlowCount { get { return LeftCount; } }
  public int RightGlowCount { get { return RightCount; } }
  public float PlaySpeed { set { playSpeed = value; } }
  public bool BlockEnabled { get { return blockPermanent || blockTimer > 0f; } }
  public bool CriticalStrikeActive { get { return criticalStrikeActive; } }
  public float CriticalStrikeParam { set { criticalStrikeParam = value; } }

  public Transform Middle
  {
    get
    {
      if (!isStarted) Start();
      return middle;
    }
  }

  void Start()
  {
    if (isStarted) return;
    isStarted = true;
    vertices = new Vector3[numPoints];
    sizes = new float[numPoints];
    glowVertices = new Vector3[numPoints];
    glowColors = new Color[numPoints];
    middle = FindTransform(transform, "Middle");
    splashPS = new MagicParticleSystem<SplashParticle>(20);
    splashPS.data = this;
    leftCore = new EnergyMeshLeftCore(this);
    leftGlow = new EnergyMeshLeftGlow(this);
    rightCore = new EnergyMeshRightCore(this);
    rightGlow = new EnergyMeshRightGlow(this);
    AddMesh("EnergyLeftGlow", leftGlow.mesh);
    AddMesh("EnergyLeftCore", leftCore.mesh);
    AddMesh("EnergyRightGlow", rightGlow.mesh);
    AddMesh("EnergyRightCore", rightCore.mesh);
  }

  void AddMesh(string meshName, Mesh mesh)
  {
    GameObject go = new GameObject(meshName);
    go.transform.parent = transform;
    go.AddComponent<MeshFilter>().mesh = mesh;
    go.AddComponent<MeshRenderer>().material = beamMaterial;
  }

  public void SetActive(bool active)
  {
    gameObject.SetActive(active);
  }

  public void ToggleActive()
  {
    SetActive(!gameObject.activeSelf);
  }

  /// <summary>A wave running from one side's source toward the meeting point.</summary>
  public void AddShot(FightSide side, float amplitude)
  {
    shots.Add(new EnergyBeamShot(shotDuration, shotSpeed, amplitude, side));
  }

  /// <summary>The shield holds the meeting point for the given time.</summary>
  public void BlockActivate(float time, Color color)
  {
    blockTimer = Mathf.Max(blockTimer, time);
  }

  public void BlockPermanent(Color color)
  {
    blockPermanent = true;
  }

  public bool IsBlockPermanent()
  {
    return blockPermanent;
  }

  public void CriticalStrikeSetActive(bool active)
  {
    criticalStrikeActive = active;
  }

  public Vector3 GetCriticalStrikePosition()
  {
    return PointAt(criticalStrikeParam);
  }

  /// <summary>Splashes burst from the meeting point.</summary>
  public void BurstSparks()
  {
    splashPS.Emit(6f, Middle.position, new Vector3(0f, 20f, 0f), 1f, 0.3f, 0.6f, 0);
  }

  /// <summary>A hit on the meeting point throws splashes along the hit's direction.</summary>
  public void ImpactMiddle(Vector3 hitVelocity)
  {
    splashPS.Emit(4f, Middle.position, 0.2f * hitVelocity, 1f, 0.3f, 0.6f, 0);
  }

  public void BurstMiddleFlare()
  {
    FlareBrightnessNoise flare = Middle.GetComponentInChildren<FlareBrightnessNoise>();
    if (flare != null) flare.BurstIntensity(2f);
  }

  Vector3 Source(CharBase c, Vector3 fallback)
  {
    return c != null && c.MagicSourceTransform != null ? c.MagicSourceTransform.position : fallback;
  }

  Vector3 PointAt(float t)
  {
    Vector3 a = Source(leftChar, transform.position - new Vector3(10f, 0f, 0f));
    Vector3 b = Source(rightChar, transform.position + new Vector3(10f, 0f, 0f));
    return Vector3.Lerp(a, b, t);
  }

  void Update()
  {
    if (!isStarted) Start();
    float dt = Time.deltaTime * playSpeed;
    time += dt;
    if (blockTimer > 0f) blockTimer -= Time.deltaTime;
    shots.RemoveAll(s => !s.Update(dt));
    splashPS.Step(Time.fixedDeltaTime);

    int leftCount = LeftCount;
    for (int i = 0; i < numPoints; i++)
    {
      float t = numPoints > 1 ? i / (float)(numPoints - 1) : 0f;
      bool left = i < leftCount;
      // Distance along the half from its own source, for the shots' waves.
      float along = left ? t / Mathf.Max(param, 0.001f) : (1f - t) / Mathf.Max(1f - param, 0.001f);
      float shot = 0f;
      foreach (EnergyBeamShot s in shots) shot += s.Eval(left ? FightSide.Left : FightSide.Right, along);
      float wave = waveAmplitude * Mathf.Sin(2f * Mathf.PI * (waveFrequency * time - 2f * t));
      // The waves fade out toward both sources and the meeting point.
      float envelope = Mathf.Sin(Mathf.PI * Mathf.Clamp01(along));
      Vector3 p = PointAt(t) + new Vector3(0f, (wave + shotAmplitude * shot) * envelope, 0f);
      vertices[i] = p;
      glowVertices[i] = p;
      sizes[i] = 1f + shot;
      glowColors[i] = left ? leftColor : rightColor;
    }
    Middle.position = PointAt(param);

    leftCore.Update();
    leftGlow.Update();
    rightCore.Update();
    rightGlow.Update();
  }
}
