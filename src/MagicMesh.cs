/*
 * Base for a single dynamic Unity mesh drawn as a triangle strip, with vertex and index arrays
 * cached in size buckets of 128. resize chooses or allocates the bucket arrays, clears the mesh
 * when the bucket changes, and lets the subclass's Update fill the arrays. It then assigns the
 * arrays and recomputes the bounds. The base Update pads the unused tail of the index array with
 * the last index.
 */
using UnityEngine;

public class MagicMesh
{
    // Triangle strip topology, not exposed as a named MeshTopology member
    const MeshTopology TriangleStrip = (MeshTopology)1;

    /// <summary>
    /// Bucket indices go up to 99, so vertex and index counts must stay below 12800.
    /// </summary>
    int MAX_CACHE_SIZE        = 100;
    int CACHED_ARRAY_SIZE     = 128;
    int CACHED_INDEX_ARRAY_SIZE = 128;

    Mesh _mesh;

    Vector3[][] vertexCache;
    Color[][]   colorCache;
    Vector2[][] uvCache;
    int[][] indexCache;

    protected int curIndices;
    /// <summary>
    /// Track which vertex and index buckets are currently assigned to the mesh.
    /// </summary>
    protected int curVerticesI, curIndicesI;

    public MagicMesh()
    { 
        _mesh = new Mesh();
        _mesh.MarkDynamic();

        vertexCache = new Vector3[MAX_CACHE_SIZE][];
        colorCache  = new    Color[MAX_CACHE_SIZE][];
        uvCache     = new   Vector2[MAX_CACHE_SIZE][];

        indexCache = new int[MAX_CACHE_SIZE][];

        // Bucket 0 is preallocated so the mesh holds valid arrays from the start.
        vertexCache[0] = new Vector3[CACHED_ARRAY_SIZE];
        colorCache[0]  = new    Color[CACHED_ARRAY_SIZE];
        uvCache[0]     = new   Vector2[CACHED_ARRAY_SIZE];

        indexCache[0] = new int[CACHED_INDEX_ARRAY_SIZE];

        
        _mesh.Clear();
        _mesh.vertices = vertexCache[0];
        _mesh.colors   = colorCache[0];
        _mesh.uv       = uvCache[0];

        _mesh.SetIndices(indexCache[0], TriangleStrip, 0);               
    }

    public Mesh mesh
    {
        get
        {
            return _mesh;
        }
    }

    public void resize(int vertices, int indices)
    {
        curIndices = indices;

        // For example, 300 vertices use bucket 2, whose arrays hold (2+1)*128 = 384, always more
        // than the count.
        int index        = vertices / CACHED_ARRAY_SIZE;
        int indexIndex   = indices  / CACHED_INDEX_ARRAY_SIZE;

        if ( vertexCache[index] == null )
        {
            vertexCache[index] = new Vector3[( index + 1 ) * CACHED_ARRAY_SIZE];
            colorCache[index]  = new Color[( index + 1 ) * CACHED_ARRAY_SIZE];
            uvCache[index]     = new Vector2[( index + 1 ) * CACHED_ARRAY_SIZE];
        }

        if ( indexCache[indexIndex] == null )
        {
            indexCache[indexIndex] = new int[( indexIndex + 1 ) * CACHED_INDEX_ARRAY_SIZE];
        }

        {
            int startOfVertices = ( vertices / CACHED_ARRAY_SIZE + 1 ) * CACHED_ARRAY_SIZE;    // ugly hack
            
            // Clear drops the old indices before smaller arrays are assigned below. The third test
            // looks at this bucket's stale last index from an earlier frame and clears if it
            // points past the vertex bucket.
            if (curVerticesI != index || curIndicesI != indexIndex || (curIndices > 0 && indexCache[indexIndex][curIndices-1] > startOfVertices-1))
            {   
                _mesh.Clear();                        
                curVerticesI = index;
                curIndicesI = indexIndex;
            }
        }        

        Update(
            vertexCache[index],
            colorCache[index],
            uvCache[index],
            indexCache[indexIndex]
            );

        _mesh.vertices = vertexCache[index];
        _mesh.colors   = colorCache[index];
        _mesh.uv       = uvCache[index];

        _mesh.SetIndices(indexCache[indexIndex], TriangleStrip, 0);

        _mesh.RecalculateBounds();
    }

    /// <summary>
    /// Fills the index array from curIndices to the bucket end with the last index. For 130
    /// indices, slots 130..255 repeat it, forming only zero-area triangles.
    /// </summary>
    public virtual void Update(Vector3[] vertices, Color[] colors, Vector2[] uvs, int[] indices)
    {
        // Align indices of last vertex
        int alignedend = (curIndices / CACHED_INDEX_ARRAY_SIZE + 1) * CACHED_INDEX_ARRAY_SIZE;
        if ( curIndices > 0 )
        {
            int val = indices[curIndices-1];
            for ( int i = curIndices; i < alignedend; i++ )
            {
                indices[i] = val;
            }
        }
    }    
}
