/*
 * Draws a ring, or a partial arc of one, as a procedural mesh textured by slicing one sprite from
 * a tk2d collection. PrecomputeVertices builds unit-circle points, triangles, the material and the
 * UV mapping for segmentCount segments. CreateMesh scales those points into the ring for the
 * current radius, widthScale and progress, and UpdateColors fills the vertex colors. Update
 * rebuilds the mesh when any of those three values changes, and recolors when _color no longer
 * matches the stored colors.
 */
using System;
using UnityEngine;

[RequireComponent(typeof (MeshFilter), typeof (MeshRenderer))]
public class ProgressCircle : MonoBehaviourBase {
	public tk2dSpriteCollection spriteCollection;
	
	private Vector2[] spriteUVs;
	private tk2dSpriteDefinition spriteDefinition;
	
	float currentProgress;
	float currentRadius;
	float currentWidthScale;

	Vector3[] unitCircleVerts;
	int[] triangles;
	Vector3[] verts;
	Vector3[] normals;
	Vector2[] uvs;
	Color32[] colors;
	
	public string spriteName = "GemProgressCircle";
	public Color32 _color = new Color32(255,255,255,255);
	/// <summary>
	/// Setting color through this property pushes it to the mesh at once. Writing _color directly
	/// is only noticed by Update.
	/// </summary>
	public Color32 color { set { _color = value; UpdateColors(); } }

	public float progress = 1;
	public float startAngle = 90;
	/// <summary>
	/// With -1 the arc sweeps clockwise from startAngle, in degrees, where 90 points straight up.
	/// </summary>
	public float progressDirection = -1;
	
	Mesh mesh;

	public float radius = 5;
	public float widthScale = 1;
	public int segmentCount = 8;

	float tanHalfAngle;
	float vLength;
	float spriteWidthRatio;
	Vector2 normUDir;

	void Start () {
		PrecomputeVertices();
		CreateMesh();
		UpdateColors();
	}

	void PrecomputeVertices()
	{
		if (segmentCount < 3)
			segmentCount = 3;
		// Each segment has its own start and end circle point, and each point gets an outer and an
		// inner vertex. The default 8 segments give 16 points, 32 vertices and 48 triangle
		// indices.
		int numCircleVerts = segmentCount * 2;
		int numVerts = numCircleVerts * 2;

		if( unitCircleVerts == null || verts.Length != numVerts )
		{			
			unitCircleVerts = new Vector3[numCircleVerts];
			verts = new Vector3[numVerts];
			normals = new Vector3[numVerts];
			uvs = new Vector2[numVerts];
			colors = new Color32[numVerts];
			
			triangles = new int[segmentCount * 6];

		}

		int triPos = 0;

		for( int i = 0; i < numCircleVerts; i++ )
		{
			int index = i * 2;
			int index1 = index + 1;

			// ceil(i/2) maps points 0,1,2,3,4 to 0,1,1,2,2. Adjacent segments therefore hold
			// duplicate points at their shared edge, so each quad can carry its own UVs.
			int segment = (int)Mathf.Ceil( i / 2.0f );

			float angle = Mathf.Deg2Rad * startAngle + progressDirection * (Mathf.PI *2* segment /segmentCount);
			Vector3 vert = new Vector3( Mathf.Cos(angle), Mathf.Sin(angle), 0.0f );
			unitCircleVerts[i] = vert;
			normals[index] = new Vector3( 0, 0, -1 );
			normals[index1] = new Vector3( 0, 0, -1 );
			
			// On each odd point, two triangles join the outer and inner vertices of point i-1 with
			// those of point i.
			if( i % 2 == 1 )
			{
				triangles[triPos++] = index-2;
				triangles[triPos++] = index-1;
				triangles[triPos++] = index+1;
				triangles[triPos++] = index-2;
				triangles[triPos++] = index+1;
				triangles[triPos++] = index;
			}
		}

		mesh = GetComponent<MeshFilter>().mesh;		
		if( mesh == null )
		{
			mesh = new Mesh();
		}
		mesh.Clear();
		mesh.vertices = verts;
		mesh.normals = normals;
		mesh.triangles = triangles;		
		
		
		if( spriteUVs == null ) { spriteUVs = new Vector2[4]; }
		
		tk2dSpriteCollectionData spriteCollectionData = spriteCollection.spriteCollection.inst;
		int spriteId = spriteCollectionData.GetSpriteIdByName( spriteName );
		spriteDefinition = spriteCollectionData.spriteDefinitions[spriteId];
		GetComponent<Renderer>().material = spriteDefinition.materialInst;
		// Set sprite UV's
		// 0  lowerLeft 
		// 1  lowerRight
		// 2  upperLeft 
		// 3  upperRight
		
		// our vertex order is 
		// 0       1
		//
		// 2    3
		
		// The sprite that we're cutting up has the following vertex order
		// 1 2
		// 0 3
		
		spriteUVs[0] = spriteDefinition.uvs[0];
		spriteUVs[1] = spriteDefinition.uvs[2];
		spriteUVs[2] = spriteDefinition.uvs[1];
		spriteUVs[3] = spriteDefinition.uvs[3];
		
		// uDir and vDir are the sprite's two UV edge directions. spriteWidthRatio compares their
		// lengths so that CreateMesh can size the ring width to the sprite's proportions.
		Vector2 uDir = spriteUVs[2] - spriteUVs[0];
		Vector2 vDir = spriteUVs[1] - spriteUVs[0];
		float uLength = uDir.magnitude;
		vLength = vDir.magnitude;
		spriteWidthRatio = uLength/vLength;
		normUDir = uDir/uLength;

		// Each segment spans 2π/segmentCount radians, so this is the tangent of half that angle;
		// for 8 segments, tan(22.5°) is about 0.414.
		tanHalfAngle = Mathf.Tan( Mathf.PI / segmentCount );
	}

	void UpdateColors()
	{
		if( mesh == null ) { CreateMesh(); }
		for( int i = 0; i < colors.Length; i++ )
		{
			colors[i] = _color;
		}
		mesh.colors32 = colors;
	}

	void CreateMesh()
	{
		if( mesh == null ) { PrecomputeVertices(); }

		progress = Mathf.Clamp01( progress );

		// Find the radius of the mesh
		float width = 2.0f * radius * tanHalfAngle / spriteWidthRatio;
		// With radius 5, 8 segments, a ratio of 1 and widthScale 1, width is about 4.14 and
		// offsetWidth is 0. innerRad is then 5 and outerRad about 0.86.
		float offsetWidth = 0.5f*width*(widthScale-1.0f);
		float innerRad = radius+offsetWidth;
		float outerRad = radius-width-offsetWidth;
		
		// Copy the UV's
		Vector2[] arcUvs = new Vector2[4];
		{
			// Only corners 0 and 2 move inward along uDir, so the outerRad vertices, which use
			// those corners, sample a narrower strip than the innerRad ones.
			float offset = vLength*tanHalfAngle*widthScale;
			arcUvs[0] = spriteUVs[0]+offset*normUDir;
			arcUvs[1] = spriteUVs[1];
			arcUvs[2] = spriteUVs[2]-offset*normUDir;
			arcUvs[3] = spriteUVs[3];
		}

		// For example, progress 0.3 with 8 segments gives fullSegments 2 and vertexEnd 5. Points
		// 0–4 are placed normally, point 5 is interpolated with unitSegmentProg 8*(0.3-0.25)=0.4,
		// and points 6–15 collapse. At progress 1, vertexEnd is 17, so no point collapses.
		int fullSegments = (int)Mathf.Floor( progress*segmentCount );
		int vertexEnd = fullSegments*2 + 1;
		int numCircleVerts = segmentCount*2;

		int prev1Index = 0;
		int prev2Index = 0;
		for( int i = 0; i < numCircleVerts; i++ )
		{
			int index1 = i * 2;
			int index2 = index1 + 1;
			int uvIndex = i % 2;
			int uvIndex1 = uvIndex*2;
			int uvIndex2 = uvIndex1+1;
			
			if( i < vertexEnd )
			{
				verts[index1] = outerRad*unitCircleVerts[i];
				verts[index2] = innerRad*unitCircleVerts[i];

				uvs[index1] = arcUvs[uvIndex1];
				uvs[index2] = arcUvs[uvIndex2];
			} 
			else if( i == vertexEnd )
			{
				int segment = (int)Mathf.Ceil(i/2.0f);

				float unitSegmentStartProgress = (float)(segment-1)/segmentCount;
				float unitSegmentProg = segmentCount*(progress-unitSegmentStartProgress);

				Vector3 segmentVert = Vector3.Lerp( unitCircleVerts[i-1], unitCircleVerts[i], unitSegmentProg );

				verts[index1] = outerRad*segmentVert;
				verts[index2] = innerRad*segmentVert;

				// The UVs use the same fraction, so the partial quad shows that fraction of the
				// sprite rather than the whole sprite squeezed.
				uvs[index1] = Vector2.Lerp( arcUvs[0], arcUvs[2], unitSegmentProg );
				uvs[index2] = Vector2.Lerp( arcUvs[1], arcUvs[3], unitSegmentProg );
			} 
			else 
			{
				// Each later point copies the previous point's vertices, so the remaining quads
				// have zero area and draw nothing; their UVs are left unchanged.
				verts[index1] = verts[prev1Index];
				verts[index2] = verts[prev2Index];
			}

			prev1Index = index1;
			prev2Index = index2;
		}
		
		mesh.vertices = verts;
		mesh.uv = uvs;

		currentProgress = progress;
		currentRadius = radius;
		currentWidthScale = widthScale;
	}
	
	void Update()
	{
		if( progress != currentProgress || radius != currentRadius || widthScale != currentWidthScale ) { CreateMesh(); }
		// Only the first stored vertex color is compared, which is enough because UpdateColors
		// writes the same color to all of them.
		if( !_color.Equals( colors[0] ) ) { UpdateColors(); }
	}

}
