/*
 * Tests the touch effects by booting the Effects or SwooshTest scene and driving the finger: the
 * Ice and Fire particle trails, the spell-point light and flare, the swoosh audio and tap
 * emission. The geometry helpers convert screen points to world points at depth 10 and measure how
 * far a particle lies from the dragged path. MeshAround finds the trail mesh built from given
 * particles, so each test can check mesh vertices and triangle counts against the live particles.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class EffectsTests
{
	/// <summary>
	/// Three screen points forming a V: up-right from A to B, then down-right to C.
	/// </summary>
	static readonly Vector2 A = new Vector2(300, 400), B = new Vector2(400, 500), C = new Vector2(500, 400);

	/// <summary>
	/// The z of 10 is the distance in front of the camera at which the screen point is placed.
	/// </summary>
	static Vector3 World(Vector2 screen) { return Camera.main.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 10f)); }

	/// <summary>
	/// For each segment, this projects p onto it and clamps t to 0..1, so the nearest point stays
	/// between the segment's ends; the smallest distance wins. For example, a p at the midpoint of
	/// A and B gives t 0.5 and distance 0. A path of one point returns float.MaxValue.
	/// </summary>
	static float DistanceToPath(Vector3 p, params Vector2[] path)
	{
		float best = float.MaxValue;
		for (int i = 1; i < path.Length; i++)
		{
			Vector3 a = World(path[i - 1]), b = World(path[i]);
			float t = Mathf.Clamp01(Vector3.Dot(p - a, b - a) / (b - a).sqrMagnitude);
			best = Mathf.Min(best, (a + (b - a) * t - p).magnitude);
		}
		return best;
	}

	/// <summary>The scene's mesh whose first vertex pair straddles the particle.</summary>
	static Mesh MeshAround(MagicParticle first)
	{
		foreach (GameObject go in Engine.ActiveObjects())
		{
			MeshFilter f = go.GetComponent<MeshFilter>();
			if (f == null) continue;
			Vector3[] v = f.sharedMesh.vertices;
			// Trail meshes centre each particle between a vertex pair, so a first pair whose
			// midpoint lies within 1e-3 of the particle marks the trail's mesh.
			if (v.Length > 1 && ((v[0] + v[1]) / 2f - first.position).magnitude < 1e-3f) return f.sharedMesh;
		}
		return null;
	}

	[Fact]
	public void ADragDrawsATrailAlongTheFingerUntilItLifts()
	{
		TestGame.Boot(TestGame.NewSaveFolder(), "Effects");
		Engine.Run(0.1f);
		Ice ice = Shell.Find("IceTouch").GetComponent<Ice>();
		Assert.False(ice.emitting);

		Finger.Drag(A, B, C);

		List<IceCoreTrailParticle> live = ice.coreTrailPS.ToList();
		Assert.True(live.Count >= 4);
		Assert.All(live, p => Assert.True(DistanceToPath(p.position, A, B, C) < 2f));
		Mesh mesh = MeshAround(live[0]);
		Vector3[] v = mesh.vertices;
		// Particle i sits between vertices 2i and 2i+1. A strip of n particles then has 2n-2
		// triangles; for example, 4 particles give 6.
		for (int i = 0; i < live.Count; i++)
			Assert.True(((v[2 * i] + v[2 * i + 1]) / 2f - live[i].position).magnitude < 1e-3f);
		Assert.Equal(2 * live.Count - 2, mesh.VisibleTriangleCount);
		Assert.False(ice.emitting);

		// One second after the lift, every particle is gone and the mesh draws nothing.
		Engine.Run(1f);
		Assert.Equal(0, ice.coreTrailPS.Count);
		Assert.Equal(0, mesh.VisibleTriangleCount);
		Assert.Equal(0, Engine.ExceptionCount);

		// The fire's follow trails outlive its core and are drawn alone, a strip each.
		Fire fire = Shell.Find("FireTouch").GetComponent<Fire>();
		// The drag ends back at B. Stepping until the core trail empties leaves the follow trails,
		// grouped by parentid, each a strip of 2n-2 triangles, summed into one mesh.
		Finger.Drag(A, B, C, B);
		while (fire.coreTrailPS.Count > 0) Engine.Step();
		Assert.True(fire.followTrailPS.Count >= 2);
		int triangles = fire.followTrailPS.GroupBy(p => p.parentid).Sum(trail => 2 * trail.Count() - 2);
		Assert.Equal(triangles, MeshAround(fire.followTrailPS.FirstValue()).VisibleTriangleCount);
	}

	[Fact]
	public void APausedFrameLeavesTheSpellPointsSpeedAndLightWhole()
	{
		TestGame.Boot(TestGame.NewSaveFolder(), "SwooshTest");
		Engine.Run(1f);
		// One frame runs with a zero time scale, and the light intensity and flare brightness must
		// stay numbers afterwards.
		Time.timeScale = 0f;
		Engine.Step();
		Time.timeScale = 1f;
		Engine.Run(0.5f);
		Assert.False(float.IsNaN(Singleton<LightManager>.Instance.SpellLight.intensity));
		Assert.False(float.IsNaN(Shell.Find("MagicEffects/Flare").GetComponent<LensFlare>().brightness));
	}

	[Fact]
	public void ASteadyDragKeepsItsSwooshAudible()
	{
		TestGame.Boot(TestGame.NewSaveFolder(), "Effects");
		Engine.Run(0.1f);
		Finger.Down(new Vector2(100, 300));
		// Fifty moves of 10 px up and right each keep the finger moving steadily.
		for (int i = 1; i <= 50; i++) Finger.MoveTo(new Vector2(100 + 10 * i, 300 + 10 * i));
		Assert.True(Shell.Find("FireTouch").GetComponentInChildren<AudioObject>().volume > 0f);
		Finger.Up();
	}

	[Fact]
	public void ATapEmitsForHalfASecond()
	{
		TestGame.Boot(TestGame.NewSaveFolder(), "Effects");
		Engine.Run(0.1f);
		Fire fire = Shell.Find("FireTouch").GetComponent<Fire>();

		// A tap still emits at 0.4 s and has stopped by 0.5 s.
		Finger.Tap(A);
		Assert.True(fire.emitting);
		Engine.Run(0.4f);
		Assert.True(fire.emitting);
		Engine.Run(0.1f);
		Assert.False(fire.emitting);
	}

	[Fact]
	public void TheSpellPointSwitchesElementsAndItsLightFollowsTheSpeed()
	{
		TestGame.Boot(TestGame.NewSaveFolder(), "SwooshTest");
		Engine.Run(1f);
		GameObject controller = Shell.Find("MagicEffects");
		EmittingEffect ice = controller.GetComponentInChildren<Ice>();
		Light light = Singleton<LightManager>.Instance.SpellLight;
		LensFlare flare = Shell.Find("MagicEffects/Flare").GetComponent<LensFlare>();
		Assert.True(ice.emitting);
		Assert.True(ice.speed > 10f);
		Assert.True(light.intensity > 0.5f);
		Assert.True(flare.brightness > 0.5f);
		Assert.True(ice.GetComponentInChildren<AudioSource>().pitch > 0.85f);

		// Switching to red stops the ice, starts the fire and turns the flare the red magic
		// colour. After the SwooshTest object is destroyed, the flare is hidden and the light dims
		// below 0.4.
		Singleton<MagicEffectsController>.Instance.activateEffect(MagicColor.Red);
		Singleton<MagicEffectsController>.Instance.StartEmitting();
		Engine.Run(0.2f);
		Assert.False(ice.emitting);
		Assert.True(controller.GetComponentInChildren<Fire>().emitting);
		Assert.Equal(SingletonPersistent<Constants>.Instance.GetMagicColor(MagicColor.Red), flare.color);

		Singleton<MagicEffectsController>.Instance.StopEmitting();
		Object.Destroy(Shell.Find("SwooshTest"));
		Engine.Run(1f);
		Assert.False(flare.gameObject.activeSelf);
		Assert.True(light.intensity < 0.4f);
	}
}
