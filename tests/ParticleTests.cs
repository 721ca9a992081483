/*
 * Tests the pooled particle system and the electricity effect's mesh. They cover emitting whole
 * and fractional counts, ageing particles out so their objects are reused, the parent-id sorted
 * variant's order, and two drag trails drawn as one triangle strip.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ParticleTests
{
	[Fact]
	public void DeadParticlesGoBackToThePoolAndAreReused()
	{
		MagicParticleSystem<MagicParticle> ps = new MagicParticleSystem<MagicParticle>(2);
		// The last argument is the parent id, as the sorted test below shows.
		ps.Emit(2f, Vector3.zero, Vector3.right, 1f, 0.1f, 0.1f, 7);
		List<MagicParticle> first = ps.ToList();
		Assert.Equal(2, first.Count);

		ps.Step(0.05f);
		Assert.Equal(2, ps.Count);
		// Both survive 0.05 s but are gone after 0.15 s in all, so their lifetime lies between
		// those two times.
		ps.Step(0.1f);
		Assert.Equal(0, ps.Count);

		// Fractions add up across calls: half a particle twice is one.
		ps.Emit(0.5f, Vector3.zero, Vector3.right, 1f, 1f, 1f, 8);
		Assert.Equal(0, ps.Count);
		ps.Emit(0.5f, Vector3.zero, Vector3.right, 1f, 1f, 1f, 8);
		// The two halves add up to one particle, and this call adds one more, for two.
		ps.Emit(1f, Vector3.zero, Vector3.right, 1f, 1f, 1f, 8);
		Assert.Equal(2, ps.Count);
		// The pool holds only two particles, so the new ones must be the same objects emitted
		// first.
		Assert.All(ps, p => Assert.Contains(p, first));
		// A reused particle starts again with its age reset to zero.
		Assert.Equal(0f, ps.FirstValue().age);
	}

	[Fact]
	public void TrailsAreKeptNewestFirstEachInEmissionOrder()
	{
		MagicParticleSystem<MagicParticle> ps = new MagicParticleSystemSortedByParentId<MagicParticle>(10);
		ps.Emit(1f, new Vector3(1, 0, 0), Vector3.right, 1f, 1f, 1f, 2);
		ps.Emit(1f, new Vector3(2, 0, 0), Vector3.right, 1f, 1f, 1f, 3);
		ps.Emit(1f, new Vector3(3, 0, 0), Vector3.right, 1f, 1f, 1f, 2);
		ps.Emit(1f, new Vector3(4, 0, 0), Vector3.right, 1f, 1f, 1f, 3);

		// Parent 3's trail comes first because its particle was emitted last. Within each trail
		// the order is emission order, so x reads 2, 4 for parent 3 and then 1, 3 for parent 2.
		Assert.Equal(new uint[] { 3, 3, 2, 2 }, ps.Select(p => p.parentid));
		Assert.Equal(new float[] { 2, 4, 1, 3 }, ps.Select(p => p.position.x));
	}

	[Fact]
	public void SeparateTrailsShareOneStripJoinedByDegenerateTriangles()
	{
		TestGame.Boot(TestGame.NewSaveFolder(), "Effects");
		Engine.Run(0.1f);
		Electricity electricity = Shell.Find("ElectricityTouch").GetComponent<Electricity>();

		Finger.Drag(new Vector2(200, 300), new Vector2(300, 300));
		Finger.Drag(new Vector2(200, 700), new Vector2(300, 700));

		List<ElectricityCoreTrailParticle> live = electricity.coreTrailPS.ToList();
		int[] counts = live.GroupBy(p => p.parentid).Select(g => g.Count()).ToArray();
		Assert.Equal(2, counts.Length);

		Mesh mesh = null;
		foreach (GameObject go in Engine.ActiveObjects())
			if (go.name == "ElectricityMesh" && go.GetComponent<MeshFilter>().sharedMesh.VisibleTriangleCount > 0) mesh = go.GetComponent<MeshFilter>().sharedMesh;
		int[] indices = mesh.GetIndices(0);
		// Each particle adds two vertices, so a first trail of n particles fills indices 0 to
		// 2n-1. The join repeats 2n-1 and then 2n; with n = 5, indices 10 and 11 hold 9 and 10.
		int join = 2 * counts[0];
		Assert.Equal(new[] { join - 1, join }, new[] { indices[join], indices[join + 1] });
		// A trail of n particles gives 2n-2 visible triangles; the degenerate join triangles are
		// not counted.
		Assert.Equal(counts.Sum(n => 2 * n - 2), mesh.VisibleTriangleCount);
		// The unused end of the index buffer repeats the last vertex.
		int used = 2 * live.Count + 2;
		Assert.All(indices.Skip(used), i => Assert.Equal(indices[used - 1], i));
	}
}
