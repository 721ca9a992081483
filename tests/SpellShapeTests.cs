/*
 * Checks the spell shape model, where digit strings list vertices joined by segments and 7 and 0
 * are neighbours. The tests cover matching in either direction, directed segments, rotation,
 * reflection, vertex swaps with the tracked map, skipped and middle vertices across the wrap, and
 * the solver.
 */
using Xunit;

public class SpellShapeTests
{
	[Fact]
	public void SegmentsMatchInEitherOrderUnlessDirectional()
	{
		SpellShape a = new SpellShape("7257");
		// "7257" and "5725" hold the same segments 7-2, 2-5 and 5-7, while "725" lacks 5-7.
		Assert.True(a.IsEqual(new SpellShape("5725")));
		Assert.False(a.IsEqual(new SpellShape("725")));
		// Adding 2-7 fails because 7-2 is already present.
		Assert.False(a.AddSegment(2, 7));

		SpellShapeSegment directed = new SpellShapeSegment(7, 2, true);
		// A directed 7->2 matches an undirected 7-2 but not 2->7.
		Assert.True(directed.IsEqual(new SpellShapeSegment(7, 2)));
		Assert.False(directed.IsEqual(new SpellShapeSegment(2, 7)));
		Assert.Equal("7->2", directed.ToString());
	}

	[Fact]
	public void RotationsReflectionsAndSwapsMoveTheSegmentsAndTheVertexMap()
	{
		SpellShape s = new SpellShape("01");
		s.TrackVertexTransforms(true);
		// Rotating by -1 moves each vertex down one and wraps 0 to 7, so "01" becomes 7-0 and the
		// map records 0 as 7.
		s.Rotate(-1);
		Assert.True(s.HasSegment(7, 0));
		Assert.Equal(7, s.GetMappedVertex(0));
		Assert.Equal(0, s.GetUnmappedVertex(7));

		SpellShape h = new SpellShape("13");
		// A horizontal reflection sends 1 to 7 and 3 to 5; a vertical one sends 0 to 4 and 1 to 3.
		h.Reflect(ReflectDirection.Horizontal);
		Assert.True(h.HasSegment(7, 5));
		SpellShape v = new SpellShape("01");
		v.Reflect(ReflectDirection.Vertical);
		Assert.True(v.HasSegment(4, 3));

		SpellShape w = new SpellShape("012");
		w.SwapVertices(new[] { 0, 2 });
		Assert.True(w.IsEqual(new SpellShape("210")));
		// After the first swap the shape reads 2-1-0. Swapping 1, 5 and 6 turns vertex 1 into 5,
		// giving 2-5 and 5-0.
		w.SwapVertices(new[] { 1, 5, 6 });
		Assert.True(w.HasSegment(2, 5) && w.HasSegment(5, 0));

		SpellShape r = new SpellShape("72");
		r.ReverseDirection();
		Assert.Equal(2, r.GetSegment(0).begin);
	}

	[Fact]
	public void SkippedAndMiddleVerticesAcrossTheRingWrap()
	{
		SpellShape s = new SpellShape("701");
		Assert.True(s.IsSkippedVertex(7, 1));
		// In 7-0-1, vertex 0 is skipped between 7 and 1 across the wrap.
		Assert.Equal(0, s.GetMiddleVertex(7, 1));
		Assert.False(s.IsSkippedVertex(7, 0));

		SpellShape longSegment = new SpellShape("71");
		Assert.True(longSegment.IsMiddleVertex(7, 0));
		Assert.False(longSegment.IsMiddleVertex(7, 1));
		Assert.False(longSegment.IsMiddleVertex(6, 0));
	}

	[Fact]
	public void TheSolverFindsAPathThroughTheRestOfTheShape()
	{
		SpellShape target = new SpellShape("01230");
		SpellShape drawn = new SpellShape("01");
		Assert.True(drawn.SolveShape(target, 1, false));
		Assert.True(drawn.IsEqual(target));

		SpellShape stuck = new SpellShape("01");
		// A failed solve leaves the drawn shape at its single segment.
		Assert.False(stuck.SolveShape(new SpellShape("0134"), 0, false));
		Assert.Equal(1, stuck.SegmentCount);

		SpellShape step = new SpellShape();
		// Solving from an empty shape with the last argument true adds exactly one segment.
		Assert.True(step.SolveShape(new SpellShape("345"), 4, true));
		Assert.Equal(1, step.SegmentCount);
	}
}
