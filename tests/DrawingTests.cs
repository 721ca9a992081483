/*
 * Tests how the spell circle matches strokes, shows mistakes, handles shape variants and applies
 * its colour assists, all by moving a simulated finger over one circle and gem. The Drawing helper
 * loads a scene holding the persistent objects and a circle stage. It then hooks a list to each of
 * the circle's ended, wrong-node and blocking events, and stages a gray gem with the given shape
 * on the circle. Each test then only moves the finger and reads those lists. Because every event
 * appends, assertions compare whole sequences, such as false then true for a failed stroke
 * followed by a matching one.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A spell circle with a gem on it, set up as the level managers set them up.</summary>
class Drawing
{
	public SpellCircle circle;
	public SpellGem gem;
	/// <summary>
	/// Holds one entry per OnDrawingEnded call, in order. These tests expect true after a stroke
	/// that traces the shape and false after any other stroke.
	/// </summary>
	public readonly List<bool> ended = new List<bool>();
	/// <summary>
	/// The mistake test sees true when the finger reaches a node outside the shape, and a further
	/// false when the finger lifts.
	/// </summary>
	public readonly List<bool> wrongNode = new List<bool>();
	/// <summary>
	/// Keeps only the vertex argument; the panel and position are dropped.
	/// </summary>
	public readonly List<int> blocking = new List<int>();

	/// <summary>
	/// Takes one character per panel. With the default string, the assist test sees a stroke from
	/// node 0 turn the gem red and a stroke from node 6 turn it green.
	/// </summary>
	public Drawing(string shape, string panelColors = "rbyg")
	{
		Host.Prepare(TestGame.NewSaveFolder());
		Engine.RegisterScene("Circle", () => { Scenes.PersistentObjects(); Scenes.SpellCircleStage(); });
		Engine.LoadSceneNow("Circle");
		Engine.Run(0.1f);
		// Hooking the events here, before any finger input, keeps the first report of the first
		// stroke from being missed.
		circle = (SpellCircle)Object.FindObjectOfType(typeof(SpellCircle));
		circle.OnDrawingEnded += ok => ended.Add(ok);
		circle.OnReportWrongNode += wrong => wrongNode.Add(wrong);
		circle.OnBlocking += (vertex, panel, position) => blocking.Add(vertex);
		circle.SetPanelColors(panelColors);
		// The gem is placed at the circle's gem centre; the circle takes it over only once
		// SpellGem is assigned below.
		gem = Singleton<GameManager>.Instance.InstantiateDynamic(Scenes.SpellGemPrefab, circle.GemCenterReferenceTransform.position, Quaternion.identity).GetComponent<SpellGem>();
		gem.SpellShape = new SpellShape(shape);
		gem.MagicColor = MagicColor.Gray;
		gem.SetDrawStage(false);
		// The shape-change tests call UpdateGeometry again after altering the shape, so the gem's
		// lines and symbols follow the change.
		gem.UpdateGeometry();
		gem.CreateDots();
		circle.SpellGem = gem;
		circle.SetStartColor(MagicColor.Gray);
		// Runs 1.5 s of game time before returning, so each test starts with the gem already
		// staged.
		Engine.Run(1.5f);
	}

	/// <summary>
	/// Returns the screen point of the object named "Node" plus the index; for example, Node(7) is
	/// the point of Node7.
	/// </summary>
	public static Vector2 Node(int i) { return Shell.Point("Node" + i); }

	/// <summary>
	/// Makes one press that passes through every given node in turn; Draw(7, 2, 5, 7) traces the
	/// closed triangle "7257".
	/// </summary>
	public static void Draw(params int[] nodes) { Finger.Drag(nodes.Select(Node).ToArray()); }

	/// <summary>
	/// Counts only the direct children of spriteParent that are active and carry a GemLine.
	/// </summary>
	public int LineCount { get { return gem.spriteParent.GetComponentsInChildrenActive<GemLine>(); } }
}

static class TransformCount
{
	/// <summary>
	/// Enumerating a Transform visits only its immediate children, so grandchildren are never
	/// counted; no children gives 0.
	/// </summary>
	public static int GetComponentsInChildrenActive<T>(this Transform t)
	{
		int n = 0;
		foreach (Transform child in t)
			if (child.gameObject.activeInHierarchy && child.GetComponent<T>() != null) n++;
		return n;
	}
}

public class DrawingTests
{
	[Fact]
	public void DrawingTheGemsShapeCompletesItAndThePlaybackRedrawsIt()
	{
		// "7257" visits nodes 7, 2, 5 and back to 7: three segments, so three lines are expected
		// once playback ends.
		Drawing d = new Drawing("7257");
		Finger.Down(Drawing.Node(7));
		Finger.MoveTo(Drawing.Node(2));
		// The first node lights the circle's four coloured panels.
		Assert.Equal(4, Engine.ActiveObjects().Count(go => go.name == "MagicOuter"));
		Finger.MoveTo(Drawing.Node(5));
		Finger.MoveTo(Drawing.Node(7));
		Finger.Up();
		Assert.Equal(new[] { true }, d.ended);
		Assert.Empty(d.wrongNode);
		Assert.Equal(0, Engine.ExceptionCount);

		// Playback first clears the drawn lines: 0.6 s in, none are shown, and after the full
		// playback time plus 0.5 s all three are back.
		d.gem.StartPlayback(false);
		Engine.Run(0.6f);
		Assert.Equal(0, d.LineCount);
		Engine.Run(d.gem.spellGemTimes.TotalTime() + 0.5f);
		Assert.Equal(3, d.LineCount);
	}
}

public class DrawingMistakeTests
{
	static int ActiveNamed(string name) { return Engine.ActiveObjects().Count(go => go.name == name); }

	[Fact]
	public void ANodeOutsideTheShapeIsReportedAndEndsTheStrokeUnmatched()
	{
		Drawing d = new Drawing("7257");
		Finger.Down(Drawing.Node(7));
		// Node 0 is not in "7257", so it is reported at once and a NodeMistake clone appears.
		Finger.MoveTo(Drawing.Node(0));
		Assert.Equal(new[] { true }, d.wrongNode);
		Assert.Equal(1, ActiveNamed("NodeMistake(Clone)"));
		Engine.Run(0.2f);
		// Within 0.2 s the camera background turns dark red.
		Assert.Equal(new Color(0.4f, 0f, 0f, 1f), Camera.main.backgroundColor);
		Finger.Up();
		Assert.Equal(new[] { false }, d.ended);
		Assert.Equal(new[] { true, false }, d.wrongNode);
	}

	[Fact]
	public void ASkippedMiddleNodeIsDrawnAsTwoSegments()
	{
		Drawing d = new Drawing("012");
		// A single drag from 0 to 2 still completes "012", whose two segments meet at node 1.
		Drawing.Draw(0, 2);
		Assert.Equal(new[] { true }, d.ended);
		Assert.Empty(d.wrongNode);
	}

	[Fact]
	public void CrossingTheMiddleOfALongSegmentWarnsOnceThenCountsAsAMistake()
	{
		Drawing d = new Drawing("02");
		Finger.Down(Drawing.Node(0));
		// Node 1 lies inside the single segment of "02". The first touch there only warns: no
		// report, a NodeWarning clone, and the background left clear.
		Finger.MoveTo(Drawing.Node(1));
		Assert.Empty(d.wrongNode);
		Assert.Equal(1, ActiveNamed("NodeWarning(Clone)"));
		Engine.Run(0.2f);
		Assert.Equal(new Color(0f, 0f, 0f, 0f), Camera.main.backgroundColor);
		Engine.Run(0.3f);
		// Leaving node 1 and coming back to it is then reported as a mistake, and the stroke ends
		// unmatched.
		Finger.MoveTo(Drawing.Node(1) + new Vector2(0, 150));
		Finger.MoveTo(Drawing.Node(1));
		Assert.Equal(new[] { true }, d.wrongNode);
		Finger.Up();
		Assert.Equal(new[] { false }, d.ended);
	}
}

public class ShapeChangeTests
{
	static string[] Symbols(SpellGem gem)
	{
		List<string> names = new List<string>();
		foreach (Transform t in gem.spriteParent)
			if (t.gameObject.activeInHierarchy && t.name.StartsWith("GemSymbol")) names.Add(t.GetComponent<tk2dSprite>().SpriteName);
		return names.ToArray();
	}

	[Fact]
	public void AnImplicitRotationIsShownWithArrowsAndTheUnrotatedShapeIsDrawn()
	{
		Drawing d = new Drawing("7257");
		d.gem.RotateImplicit(1);
		d.gem.UpdateGeometry();
		Assert.Equal(new[] { "GemArrowRotate" }, Symbols(d.gem));
		Assert.True(d.gem.DisplayShape.HasSegment(0, 3));
		Drawing.Draw(0, 3, 6, 0);
		Assert.Equal(new[] { false }, d.ended);
		Drawing.Draw(7, 2, 5, 7);
		Assert.Equal(new[] { false, true }, d.ended);
	}

	[Fact]
	public void ADirectionalSegmentMustBeDrawnItsWay()
	{
		Drawing d = new Drawing("72");
		d.gem.SpellShape.SetDirectional(0, true);
		d.gem.UpdateGeometry();
		Assert.Equal(new[] { "GemLineDirection" }, Symbols(d.gem));
		Drawing.Draw(2, 7);
		Assert.Equal(new[] { false }, d.ended);
		Drawing.Draw(7, 2);
		Assert.Equal(new[] { false, true }, d.ended);
	}

	[Fact]
	public void AHiddenSegmentIsLeftOffTheGemButStillDrawn()
	{
		Drawing d = new Drawing("7257");
		d.gem.RemoveSegmentImplicit(1);
		d.gem.UpdateGeometry();
		Assert.Equal(new[] { "GemHiddenSegment" }, Symbols(d.gem));
		Assert.Equal(2, d.LineCount);
		Drawing.Draw(7, 2, 5, 7);
		Assert.Equal(new[] { true }, d.ended);
	}
}

public class AssistTests
{
	static GameObject[] ActiveNamed(string name) { return Engine.ActiveObjects().Where(go => go.name == name).ToArray(); }

	[Fact]
	public void TheStartPanelColoursTheDrawingAndFireRaisesBlocking()
	{
		Drawing d = new Drawing("0246");
		// The first stroke, starting at node 6, colours the gem green and raises no blocking. The
		// full stroke from node 0 colours it red and reports the vertices 0, 1 and 2 while nodes
		// 0, 2 and 4 are drawn.
		d.circle.blockingEnabled = true;
		Finger.Down(Drawing.Node(6));
		Finger.MoveTo(Drawing.Node(4));
		Assert.Equal(MagicColor.Green, d.gem.MagicColor);
		Assert.Empty(d.blocking);
		Finger.Up();

		Drawing.Draw(0, 2, 4);
		Assert.Equal(MagicColor.Red, d.gem.MagicColor);
		Assert.Equal(new[] { 0, 1, 2 }, d.blocking);
	}

	[Fact]
	public void IceFreezesADrawnSegmentThatOutlastsAFailedStroke()
	{
		Drawing d = new Drawing("234");
		Finger.Down(Drawing.Node(2));
		Finger.MoveTo(Drawing.Node(3));
		// Holding the segment from 2 to 3 past frozenSegmentDuration leaves a fully grown frozen
		// segment after the failed stroke. Drawing only 3 to 4 then completes "234".
		Engine.Run(d.circle.frozenSegmentDuration + 0.2f);
		Finger.Up();
		Assert.Equal(new[] { false }, d.ended);
		GameObject frozen = ActiveNamed("FrozenSegment(Clone)").Single();
		Assert.True(frozen.GetComponent<GrowingSegment>().IsGrown);

		Drawing.Draw(3, 4);
		Assert.Equal(new[] { false, true }, d.ended);
	}

	[Fact]
	public void ShockShowsALightningHintOfAnUndrawnSegmentEveryDelay()
	{
		Drawing d = new Drawing("4560");
		d.circle.shockHintEnabled = true;
		Finger.Down(Drawing.Node(4));
		Finger.MoveTo(Drawing.Node(5));
		Assert.Empty(ActiveNamed("ShockHint(Clone)"));
		// After shockHintDelay, the hint starts at node 5, 6 or 0, the start of a segment still
		// undrawn. Another delay keeps at least one hint shown.
		Engine.Run(d.circle.shockHintDelay + 0.1f);
		tk2dAnimatedSprite hint = ActiveNamed("ShockHint(Clone)").Single().GetComponent<tk2dAnimatedSprite>();
		Vector3 start = hint.transform.position;
		Assert.Contains(new[] { 5, 6, 0 }, i => (d.circle.ChildNodePositions[i] - new Vector3(start.x, start.y, 0f)).magnitude < 0.01f);
		Engine.Run(d.circle.shockHintDelay);
		Assert.True(ActiveNamed("ShockHint(Clone)").Length >= 1);
		Finger.Up();
	}

	[Fact]
	public void LifeGrowsABonusSegmentThatCountsAsDrawn()
	{
		Drawing d = new Drawing("670");
		Finger.Down(Drawing.Node(7));
		Finger.MoveTo(Drawing.Node(6));
		Assert.Empty(d.ended);
		// Only the segment from 7 to 6 is drawn, yet after bonusLifeDuration the grown bonus
		// segment completes "670" while the finger is still down.
		Engine.Run(d.circle.bonusLifeDuration + 0.2f);
		Assert.Equal(new[] { true }, d.ended);
		Finger.Up();
	}

	[Fact]
	public void TheCountdownRingRunsDownAndReportsTheTimeout()
	{
		Drawing d = new Drawing("7257");
		int timeouts = 0;
		// With a 2 s countdown, the ring reads 0 at 0.5 s and about half at 1.5 s. By 2.1 s the
		// callback has run once and the ring is back to 0.
		d.gem.CountdownTimerStart(2f, () => timeouts++);
		ProgressCircle ring = d.gem.GetComponentInChildren<ProgressCircle>();
		Engine.Run(0.5f);
		Assert.Equal(0f, ring.progress);
		Engine.Run(1f);
		Assert.InRange(ring.progress, 0.4f, 0.6f);
		Assert.Equal(0, timeouts);
		Engine.Run(0.6f);
		Assert.Equal(1, timeouts);
		Assert.Equal(0f, ring.progress);
	}
}
