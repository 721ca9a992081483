/*
 * Represents a drawn or target shape as segments between vertex ids on a ring of vertexIdCount
 * positions. Shapes are built from digit strings or by adding segments, and duplicates are
 * rejected whichever way they were drawn. Rotate, Reflect and SwapVertices rewrite every segment
 * with modular arithmetic. The optional vertexMap follows the same transforms, so GetMappedVertex
 * and GetUnmappedVertex can convert between drawn ids and displayed positions. SolveShape searches
 * depth-first for a path through a target shape's segments. It extends this shape and backtracks
 * with PopSegment.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public enum ReflectDirection
{
    Horizontal,
    Vertical,
}

public struct SpellShapeSegment
{
    public int begin;
    public int end;
    public bool directional;

    public SpellShapeSegment(int beginId, int endId, bool isDirectional = false)
    {
        begin = beginId;
        end = endId;
        directional = isDirectional;
    }

    public void Set(int beginId, int endId)
    {
        begin = beginId;
        end = endId;
    }

    /// <summary>
    /// When both segments are undirected, either order matches: (1,2) equals (2,1). If either is
    /// directional, begin and end must match exactly.
    /// </summary>
    public bool IsEqual(SpellShapeSegment other)
    {
        if (!directional && !other.directional)
            return (begin == other.begin && end == other.end) || (begin == other.end && end == other.begin);
        else
            return (begin == other.begin && end == other.end);
    }

    /// <summary>
    /// Ignores the directional flag and checks only for swapped ends.
    /// </summary>
    public bool IsReverse(SpellShapeSegment other)
    {
        return (begin == other.end && end == other.begin);
    }

    public void Reverse()
    {
        int temp = begin;
        begin = end;
        end = temp;
    }

    public override string ToString()
    {
        // Formats as "1->2" for directional segments and "1,2" otherwise.
        return string.Format("{0}{1}{2}", begin, (directional) ? "->" : ",", end);
    }
}

public class SpellShape
{
    /// <summary>
    /// Also the base for letter vertices in the string constructor.
    /// </summary>
    const int segmentCapacity = 10;

    List<SpellShapeSegment> segments;
    /// <summary>
    /// When tracking is on, entry i holds where original vertex i sits after all transforms applied
    /// since tracking began. The map is null while tracking is off.
    /// </summary>
    int[] vertexMap; // Avoid TrackVertexTransforms during matchmaking, as it is slow

    public SpellShape()
        : this(string.Empty)
    {
    }

    /// <summary>
    /// The ring size that Mod, GetSegmentLength, GetMiddleVertex and the transforms all work
    /// modulo.
    /// </summary>
    public int vertexIdCount = 8;

    /// <summary>
    /// Each character names a vertex, and each character after the first closes a segment from the
    /// previous one. For example, "0123" gives (0,1), (1,2), (2,3). Repeats such as "010" add only
    /// (0,1) because AddSegment rejects duplicates.
    /// </summary>
    public SpellShape(string createStr)
    {
        segments = new List<SpellShapeSegment>(segmentCapacity);

        int newVertex = 0;
        int lastVertex = 0;
        createStr = createStr.ToLower();
        for (int i = 0; i < createStr.Length; i++)
        {
            char c = createStr[i];
            if (c >= '0' && c <= '9')
            {
                newVertex = (c - '0');
            }
            // a == 10, b == 11, etc.
            // numerals are the preferred form, but this is nice for test cases.
            else if (c >= 'a' && c <= 'z')
            {
                // Letters continue after the ten digits, so 'c' is 10 + 2 = 12.
                newVertex = segmentCapacity + (c - 'a');
            }

            if (i > 0)
                AddSegment(lastVertex, newVertex);

            lastVertex = newVertex;
        }
    }

    /// <summary>
    /// The vertex map is cloned, so transforming the copy leaves the original's map unchanged.
    /// </summary>
    public SpellShape(SpellShape other)
    {
        segments = new List<SpellShapeSegment>(other.segments);
        vertexIdCount = other.vertexIdCount;
        if (other.vertexMap != null)
        {
            vertexMap = (int[])other.vertexMap.Clone();
        }
    }

    public int SegmentCount { get { return segments.Count; } }
    public int PointIndexCount { get { return segments.Count * 2; } }

    /// <summary>
    /// An index past the end is logged, and a (-1,-1) segment is returned instead.
    /// </summary>
    public SpellShapeSegment GetSegment(int index)
    {
        if (index < segments.Count)
        {
            return segments[index];
        }
        Debug.LogError("SpellShape index " + index + " out of range.");
        return new SpellShapeSegment(-1, -1);
    }

    public void SetSegment(int index, SpellShapeSegment segment)
    {
        if (index < segments.Count)
        {
            segments[index] = segment;
        }
        else
        {
            Debug.LogError("SpellShape index " + index + " out of range.");
        }
    }

    /// <summary>
    /// Copies only the segments. vertexIdCount and vertexMap stay as they were.
    /// </summary>
    public void CopyFrom(SpellShape other)
    {
        segments.Clear();
        foreach (SpellShapeSegment segment in other.segments)
        {
            segments.Add(segment);
        }
    }

    public void AddShape(SpellShape other)
    {
        foreach (SpellShapeSegment segment in other.segments)
        {
            AddSegment(segment);
        }
    }

    /// <summary>
    /// The new segment is undirected. It is rejected if an undirected segment joins the same ends
    /// in either order, or a directional one has the same begin and end.
    /// </summary>
    public bool AddSegment(int beginId, int endId)
    {
        if (!HasSegment(beginId, endId))
        {
            segments.Add(new SpellShapeSegment(beginId, endId));
            return true;
        }
        return false;
    }

    public bool AddSegment(SpellShapeSegment segment)
    {
        if (!HasSegment(segment))
        {
            segments.Add(segment);
            return true;
        }
        return false;
    }

    public void PopSegment()
    {
        segments.RemoveAt(segments.Count - 1);
    }

    public int FindSegment(SpellShapeSegment segment)
    {
        int index = -1;
        for (int i = 0; i < segments.Count; ++i)
        {
            if (segments[i].IsEqual(segment))
            {
                index = i;
                break;
            }
        }
        return index;
    }

    public bool HasSegment(int beginId, int endId)
    {
        SpellShapeSegment seg = new SpellShapeSegment(beginId, endId);
        return FindSegment(seg) >= 0;
    }

    public bool HasSegment(SpellShapeSegment segment)
    {
        return FindSegment(segment) >= 0;
    }

    /// <summary>
    /// If the ids differ by more than 2, the segment crosses the ring's wrap point. For example,
    /// with 8 vertices, 7 and 1 give (7+1)%8 = 0, while 2 and 4 give 3.
    /// </summary>
    public int GetMiddleVertex(int startVertex, int endVertex)
    {
        bool wrapsAround = Mathf.Abs(startVertex - endVertex) > 2;
        int middleVertex = (wrapsAround) ? (Mathf.Max(startVertex, endVertex) + 1) % vertexIdCount : (Mathf.Min(startVertex, endVertex) + 1) % vertexIdCount;
        return middleVertex;
    }

    /// <summary>
    /// Gives the shorter way round the ring. For example, with 8 vertices, 7 and 1 differ by 6,
    /// which is more than 4, so the length is 8 - 6 = 2.
    /// </summary>
    private int GetSegmentLength(int startVertex, int endVertex)
    {
        int segmentLength = Mathf.Abs(startVertex - endVertex);
        int halfVertexIdCount = vertexIdCount / 2;
        return (segmentLength > halfVertexIdCount) ? (vertexIdCount - segmentLength) : segmentLength;
    }

    /// <summary>
    /// True when vertex is the midpoint of an existing length-2 segment that touches lastVertex,
    /// and lastVertex-vertex is not already a segment.
    /// </summary>
    public bool IsMiddleVertex(int lastVertex, int vertex)
    {
        if (HasSegment(lastVertex, vertex))
            return false;

        for (int i = 0; i < segments.Count; ++i)
        {
            if (segments[i].begin != lastVertex && segments[i].end != lastVertex)
            {
                continue;
            }

            int segLength = GetSegmentLength(segments[i].begin, segments[i].end);
            if (segLength == 2)
            {
                int middleVertex = GetMiddleVertex(segments[i].begin, segments[i].end);
                if (vertex == middleVertex)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// For example, moving from 1 to 3 counts as a skip only if (1,3) is absent and both (1,2) and
    /// (2,3) already exist.
    /// </summary>
    public bool IsSkippedVertex(int lastVertex, int vertex)
    {
        // This function is to handle the case where the player drew a segment skipping another vertex.
        // Example: Draw vertices 1, 3, 5 , 0 ,2, 4 as a valid shape for a hexagon

        // Is this a skip-vertex gesture onto a new vertex? Yes -->
        if (GetSegmentLength(lastVertex, vertex) != 2 || HasSegment(lastVertex, vertex))
            return false;
        int middleVertex = GetMiddleVertex(lastVertex, vertex);
        // Have BOTH segments of the middle vertex been drawn? Yes -->
        return (HasSegment(lastVertex, middleVertex) && HasSegment(middleVertex, vertex));
    }

    public bool HasVertex(int vertexId)
    {
        for (int i = 0; i < segments.Count; ++i)
        {
            if (segments[i].begin == vertexId || segments[i].end == vertexId)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Every segment end must be between 0 and vertexIdCount - 1, or indexing the mask fails.
    /// </summary>
    public bool[] GetVertexMask()
    {
        bool[] mask = new bool[vertexIdCount];
        for (int i = 0; i < segments.Count; ++i)
        {
            mask[segments[i].begin] = true;
            mask[segments[i].end] = true;
        }
        return mask;
    }

    public void RemoveSegment(int segmentIndex)
    {
        segments.RemoveAt(segmentIndex);
    }

    /// <summary>
    /// The C# % operator keeps the sign of its operand, so a negative remainder is shifted up. For
    /// example, -3 with 8 vertices gives -3, then 5.
    /// </summary>
    int Mod(int a)
    {
        int m = a % vertexIdCount;
        if (m < 0)
            return m + vertexIdCount;
        return m;
    }

    public int OffsetVertexId(int vertexId, int offset)
    {
        return Mod(vertexId + offset);
    }

    public void TrackVertexTransforms(bool doTrack)
    {
        if (doTrack)
        {
            if (vertexMap == null)
            {
                vertexMap = new int[vertexIdCount];
                for (int i = 0; i < vertexIdCount; ++i)
                {
                    vertexMap[i] = i;
                }
            }
        }
        else
        {
            vertexMap = null;
        }
    }

    /// <summary>
    /// For example, with 8 vertices, rotating by 3 turns (6,7) into (1,2).
    /// </summary>
    public void Rotate(int vertices)
    {
        // Rotates the entire shape, the segments and the vertexMap alike.
        for (int i = 0; i < segments.Count; ++i)
        {
            SpellShapeSegment seg = segments[i];
            seg.begin = Mod(seg.begin + vertices);
            seg.end = Mod(seg.end + vertices);
            segments[i] = seg;
        }

        if (vertexMap != null)
        {
            for (int i = 0; i < vertexIdCount; ++i)
            {
                vertexMap[i] = Mod(vertexMap[i] + vertices);
            }
        }

    }

    /// <summary>
    /// Each map entry becomes the old entry i - vertices, shifted by vertices. For example, an
    /// identity map rotated by 1 has map[i] = (i-1)+1 = i, so it stays the identity.
    /// </summary>
    public void RotateWithoutMapping(int vertices)
    {
        // Rotates the entire shape clockwise without preserving transform,
        // so anything in worldspace transformed by this object would not appear to move.
        // Segments will still rotate around, as they are lines, and not transforms.
        Rotate(vertices);
        if (vertexMap != null)
        {
            int[] temp = (int[])vertexMap.Clone();
            for (int i = 0; i < vertexIdCount; ++i)
            {
                vertexMap[i] = temp[Mod(i - vertices)];
            }
        }
    }

    public void Reflect(ReflectDirection reflectDirection)
    {
        if (reflectDirection == ReflectDirection.Vertical && (vertexIdCount % 2) == 1)
        {
            Debug.LogWarning("Vertically reflecting shape with odd vertex count produces unusual results.");
        }

        // For example, with 8 vertices the offset is 2. Vertical reflection maps 0 to 4 and 4 to
        // 0, and leaves 2 and 6 in place.
        int offset = vertexIdCount / 4;

        // foreach cheats and gives up the ability to modify segments.
        for (int i = 0; i < segments.Count; ++i)
        {
            SpellShapeSegment seg = segments[i];
            if (reflectDirection == ReflectDirection.Horizontal) // horizontal negate, - is not allowed
            {
                // Negation modulo the count keeps 0 and the opposite vertex. For example, with 8
                // vertices, 1 maps to 7 and 4 stays 4.
                seg.begin = Mod(-(seg.begin));
                seg.end = Mod(-(seg.end));
            }
            else
            {
                // Trace for vertex 0 with 8 vertices: -(0+2)%8 = -2, then -2 - 2 = -4, and Mod
                // gives 4.
                seg.begin = Mod(-(seg.begin + offset) % vertexIdCount - offset);
                seg.end = Mod(-(seg.end + offset) % vertexIdCount - offset);
            }
            segments[i] = seg;
        }

        if (vertexMap != null)
        {
            for (int i = 0; i < vertexIdCount; ++i)
            {
                if (reflectDirection == ReflectDirection.Horizontal)
                    vertexMap[i] = Mod(-(vertexMap[i]));
                else
                    vertexMap[i] = Mod(-(vertexMap[i] + offset) % vertexIdCount - offset);
            }
        }
    }

    /// <summary>
    /// The list is treated as a cycle: each entry maps to the next, and the last maps to the first.
    /// With {1,3,5}, 1 becomes 3, 3 becomes 5 and 5 becomes 1.
    /// </summary>
    private int GetSwapVertex(int inVertex, int[] swapVertices)
    {
        int outVertex = inVertex;
        for (int i = 0; i < swapVertices.Length; ++i)
        {
            if (inVertex == swapVertices[i])
            {
                outVertex = swapVertices[(i + 1) % swapVertices.Length];
            }
        }
        return outVertex;
    }

    public void SwapVertices(int[] swapVertices)
    {
        for (int i = 0; i < segments.Count; ++i)
        {
            SpellShapeSegment seg = segments[i];
            seg.begin = GetSwapVertex(seg.begin, swapVertices);
            seg.end = GetSwapVertex(seg.end, swapVertices);
            segments[i] = seg;
        }

        if (vertexMap != null)
        {
            for (int i = 0; i < vertexIdCount; ++i)
            {
                vertexMap[i] = GetSwapVertex(vertexMap[i], swapVertices);
            }
        }

    }

    /// <summary>
    /// Without a map, ids pass through unchanged.
    /// </summary>
    public int GetMappedVertex(int vertex)
    {
        // Returns the vertex as postions on mouse
        if (vertexMap != null)
        {
            return vertexMap[vertex];
        }
        return vertex;
    }

    /// <summary>
    /// Searches the map for the entry holding this position. Returns -1 if no entry matches.
    /// </summary>
    public int GetUnmappedVertex(int vertex)
    {
        // Returns the true vertex that was drawn regardless of any position mapping
        if (vertexMap != null)
        {
            for (int i = 0; i < vertexIdCount; ++i)
            {
                if (vertexMap[i] == vertex)
                    return i;
            }
            return -1;
        }

        return vertex;
    }

    public void ReverseDirection()
    {
        // Reverses all segment directions, not related to startVertexId though.
        for (int i = 0; i < segments.Count; ++i)
        {
            SpellShapeSegment seg = segments[i];
            seg.Set(segments[i].end, segments[i].begin);
            segments[i] = seg;
        }
    }

    /// <summary>
    /// Compares by count and then looks up each segment of this shape in the other, so segment
    /// order does not matter and undirected segments match in either direction.
    /// </summary>
    public bool IsEqual(SpellShape other)
    {
        bool areEqual = true;
        // Need to directionless check? http://stackoverflow.com/questions/276980/comparing-two-collections-for-equality-irrespective-of-the-order-of-items-in-the
        // Should be fast enough for only a handful of segments
        if (segments.Count != other.segments.Count)
        {
            return false;
        }
        for (int i = 0; i < segments.Count; ++i)
        {
            //Check if not found in other
            bool foundIt = false;
            for (int j = 0; j < other.segments.Count; ++j)
            {
                if (segments[i].IsEqual(other.segments[j]))
                {
                    foundIt = true;
                    break;
                }
            }
            if (!foundIt)
            {
                areEqual = false;
                break;
            }
        }
        return areEqual;
    }

    /// <summary>
    /// Points run two per segment. For example, point 5 is the end of segment 2.
    /// </summary>
    public int GetVertexFromPointIndex(int pointIndex)
    {
        int segmentIndex = pointIndex / 2;
        // Depending if its even or odd, get the begin or the end of the segment
        if ((pointIndex) % 2 == 0)
        {
            return segments[segmentIndex].begin;
        }
        else
        {
            return segments[segmentIndex].end;
        }
    }

    public void SetDirectional(int segmentIndex, bool directional)
    {
        SpellShapeSegment seg = segments[segmentIndex];
        seg.directional = directional;
        segments[segmentIndex] = seg;
    }

    public void Clear()
    {
        segments.Clear();
    }

    /// <summary>
    /// Stops when this shape has as many segments as the target. With oneStep it adds only one
    /// matching segment at currentVertexId. Otherwise it recurses from the new vertex and removes
    /// the segment again if that path fails.
    /// </summary>
    public bool SolveShape(SpellShape matchShape, int currentVertexId, bool oneStep)
    {
        if (segments.Count == matchShape.segments.Count)
            return true;

        bool solved = false;
        foreach (SpellShapeSegment segment in matchShape.segments)
        {
            // Directional target segments can be followed only from their begin. Undirected ones
            // can be followed from either end.
            if (segment.begin == currentVertexId || (!segment.directional && segment.end == currentVertexId))
            {
                // Matching shape has unused segment at our current location,
                // add it to the drawing and set our new vertex location.
                if (FindSegment(segment) < 0)
                {
                    int nextVertexId = (currentVertexId == segment.begin) ? segment.end : segment.begin;
                    // The added segment is undirected and runs from the current vertex, whatever
                    // the target segment's orientation.
                    segments.Add(new SpellShapeSegment(currentVertexId, nextVertexId));
                    if (oneStep)
                    {
                        solved = true;
                        break;
                    }

                    solved = SolveShape(matchShape, nextVertexId, oneStep);
                    if (solved)
                    {
                        break;
                    }

                    // backtrack if we could not solve from there
                    PopSegment();
                }
            }
        }

        return solved;
    }

    public override string ToString()
    {
        StringBuilder str = new StringBuilder();

        foreach (SpellShapeSegment segment in segments)
        {
            str.Append('(').Append(segment.begin);
            if (segment.directional)
                str.Append("->");
            else
                str.Append(',');
            str.Append(segment.end).Append("), ");
        }

        return str.ToString();
    }
}
