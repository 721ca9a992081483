/*
 * Builds, once per run, the spell circle and spell gem prefabs that drawing scenes instantiate,
 * together with the sprite atlas both draw from. Each prefab property builds its object on first
 * read and returns the cached one after that. The builders nest children with Child, which copies
 * the parent's layer, and fill them through AddSprite and AnimatedSprite on CircleSprites.
 * SpellCircleStage is the entry point a scene calls: it adds the camera and services, then places
 * one copy of the circle.
 */
using UnityEngine;

/// <summary>
/// The spell circle and the spell gem as their prefabs are set up, made once a run and used by
/// every scene that holds them. The circle's eight nodes sit on a ring, node 0 at the top and
/// numbered clockwise, as the gem draws them; its four panels (top, right, bottom, left) own two
/// nodes each.
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// This radius sets the ring the nodes sit on and, via 7 + 8 = 15, the height of the gem's
	/// "Side" reference point.
	/// </summary>
	public const float CircleRadius = 7f;
	/// <summary>
	/// Used for the touch collider of every node and of the centre, so all nine share one size.
	/// </summary>
	const float NodeTouchRadius = 1.5f;

	static GameObject spellCirclePrefab, spellGemPrefab;
	static tk2dSpriteCollectionData circleSprites;

	static readonly string[] circleSpriteNames =
	{
		"SCNodeFire", "SCNodeLife", "SCNodeIce", "SCNodeElectric", "SCNodeAsh", "SCFireOuter", "SCLifeOuter", "SCIceOuter", "SCElectricOuter",
		"SCArcOuter", "SCArcInner", "SCSpellText", "SCActiveGlow", "LineA", "GemBase", "GemFireBase", "GemFireSheen", "GemLifeBase", "GemLifeSheen",
		"GemElectricBase", "GemElectricSheen", "GemIceBase", "GemIceSheen", "GemAshBase", "GemAshSheen", "GemCaustic", "GemArrowRotate",
		"GemArrowFlip", "GemHiddenSegment", "GemHiddenShape", "GemLineDirection", "GemSwapCircle", "GemDotCircle", "GemEye", "GemDot",
		"GemProgressCircle", "FlashHint", "SwipeHint"
	};

	/// <summary>The blank atlas of the circle's and the gem's sprites.</summary>
	static tk2dSpriteCollectionData CircleSprites
	{
		get
		{
			// Built on the first read and cached. Every sprite name passed to the two-argument
			// AddSprite must appear in circleSpriteNames.
			if (circleSprites == null) circleSprites = SpriteCollection("SpellCircleSprites", circleSpriteNames);
			return circleSprites;
		}
	}

	static tk2dSprite AddSprite(GameObject go, string spriteName)
	{
		tk2dSprite sprite = go.AddComponent<tk2dSprite>();
		sprite.collection = CircleSprites;
		sprite.SetSprite(spriteName);
		return sprite;
	}

	static GameObject AnimatedSprite(string name, params string[] clipNames)
	{
		return AnimatedSpritePrefab(name, CircleSprites, clipNames);
	}

	public static GameObject SpellCirclePrefab
	{
		get
		{
			// The first read builds the prefab. Every later read returns the same object.
			if (spellCirclePrefab == null) spellCirclePrefab = BuildSpellCircle();
			return spellCirclePrefab;
		}
	}

	public static GameObject SpellGemPrefab
	{
		get
		{
			if (spellGemPrefab == null) spellGemPrefab = BuildSpellGem();
			return spellGemPrefab;
		}
	}

	/// <summary>The ring position of node i, around the circle's centre.</summary>
	public static Vector3 NodeOffset(int i)
	{
		// This rotates (0, 7, 0) by -45 * i degrees about z, which is clockwise. i = 0 gives (0,
		// 7) at the top, i = 2 gives (7, 0) on the right, i = 4 gives (0, -7) and i = 6 gives (-7,
		// 0). i = 1 gives about (4.95, 4.95).
		return Quaternion.Euler(0f, 0f, -45f * i) * new Vector3(0f, CircleRadius, 0f);
	}

	static GameObject BuildSpellCircle()
	{
		GameObject go = Engine.CreatePrefab("SpellCircle");
		int layer = LayerMask.NameToLayer("SpellCircle");
		// The layer is set before any child is made, so Child puts every part of the circle on the
		// same layer.
		go.layer = layer;

		GameObject nodes = Child(go, "Nodes");
		GameObject arcsBatch = Child(go, "ArcsSpriteBatch");
		GameObject arcs = Child(arcsBatch, "Arcs");
		GameObject arcsText = Child(arcsBatch, "ArcsText");
		for (int i = 0; i < 8; i++)
		{
			GameObject node = Child(nodes, "Node" + i);
			node.transform.localPosition = NodeOffset(i);
			AddSprite(node, "SCNodeAsh");
			GameObject touch = Child(node, "CircleTouch");
			touch.AddComponent<SphereCollider>().radius = NodeTouchRadius;

			GameObject arc = Child(arcs, "Arc" + i);
			// Arc i gets the same -45 * i angle as node i, so each arc's rotation lines up with
			// its node.
			arc.transform.localRotation = Quaternion.Euler(0f, 0f, -45f * i);
			AddSprite(Child(arc, "ArcOuter"), "SCArcOuter");
			AddSprite(Child(arc, "ArcInner"), "SCArcInner");
			GameObject text = Child(arcsText, "ArcText" + i);
			AddSprite(Child(text, "SpellText"), "SCSpellText");
		}

		GameObject panels = Child(go, "OuterPanels");
		for (int i = 0; i < SpellCircle.panelCount; i++)
		{
			GameObject panel = Child(panels, "Panel" + i);
			// The angle -22.5 - 90 * i lies halfway between nodes 2i and 2i + 1. For example,
			// panel 1 at -112.5 lies between node 2 (-90) and node 3 (-135).
			panel.transform.localRotation = Quaternion.Euler(0f, 0f, -22.5f - 90f * i);
			// Every panel starts with the fire outer sprite, whatever colour it is given later.
			AddSprite(Child(panel, "MagicOuter"), "SCFireOuter");
		}

		GameObject center = Child(go, "Center");
		center.AddComponent<SphereCollider>().radius = NodeTouchRadius;
		GameObject reference = Child(go, "GemReference");
		Child(reference, "Center").transform.localPosition = new Vector3(0f, 0f, -2f);
		// Both reference points sit at z = -2. "Side" is 15 above the centre, 8 beyond the ring of
		// nodes.
		Child(reference, "Side").transform.localPosition = new Vector3(0f, CircleRadius + 8f, -2f);

		SpellCircle circle = go.AddComponent<SpellCircle>();
		circle.spellCenter = center;
		circle.panelMagicColors = new[] { MagicColor.Red, MagicColor.Blue, MagicColor.Yellow, MagicColor.Green };
		circle.inactivePanelColor = new Color(0.2f, 0.2f, 0.2f, 1f);
		circle.segmentPrefab = LinePrefab<SpellCircleDrawSegment>("DrawSegment", "LineA", "LineALoop", "LineAFinish");
		circle.activeNodePrefab = ActiveNodePrefab();
		circle.magicSpritePrefab = AnimatedSprite("CircleMagic", "QuickBeamA");
		// No clip names are passed here, so this prefab's clip array is empty.
		circle.trailBoxPrefab = AnimatedSprite("TrailBox");
		// The mistake is not one-shot: it sets the background colour and has an active duration of
		// 0. The warning is one-shot: it leaves the background alone and stays active for 0.3.
		circle.nodeMistakePrefab = NodeMistakePrefab("NodeMistake", Color.red, false);
		circle.nodeWarningPrefab = NodeMistakePrefab("NodeWarning", new Color(1f, 0.6f, 0f, 1f), true);
		circle.flashHintPrefab = Engine.CreatePrefab("FlashHint");
		AddSprite(circle.flashHintPrefab, "FlashHint");
		circle.flashHintPrefab.AddComponent<FlashHint>();
		circle.shockHintPrefab = AnimatedSprite("ShockHint", "QuickBeamA");
		circle.frozenSegmentPrefab = GrowingSegmentPrefab("FrozenSegment");
		circle.bonusLifeSegmentPrefab = GrowingSegmentPrefab("BonusLifeSegment");
		return go;
	}

	/// <summary>A line sprite with the component T, playing the named clips; a glow to lay over it.</summary>
	static GameObject LinePrefab<T>(string name, params string[] clipNames) where T : Component
	{
		// The line prefab is an animated sprite with the given clips. T is added onto it.
		GameObject prefab = AnimatedSprite(name, clipNames);
		T line = prefab.AddComponent<T>();
		GameObject glow = Engine.CreatePrefab(name + "Glow");
		AddSprite(glow, "LineA");
		// Each line's glow is a separate prefab using the plain LineA sprite, set to destroy
		// itself once it fades.
		glow.AddComponent<SegmentGlow>().destroyOnFade = true;
		// Only SpellCircleDrawSegment and GemLine get the glow assigned, each through its own
		// glowPrefab field.
		SpellCircleDrawSegment drawSegment = line as SpellCircleDrawSegment;
		if (drawSegment != null) drawSegment.glowPrefab = glow;
		GemLine gemLine = line as GemLine;
		if (gemLine != null) gemLine.glowPrefab = glow;
		return prefab;
	}

	static GameObject ActiveNodePrefab()
	{
		GameObject prefab = Engine.CreatePrefab("ActiveNode");
		GameObject glow = Child(prefab, "Glow");
		SpellCircleActiveNode node = prefab.AddComponent<SpellCircleActiveNode>();
		node.glowSprite = AddSprite(glow, "SCActiveGlow");
		node.animActiveNodePrefab = AnimatedSprite("ActiveNodeSpark", "ActiveNodeB");
		return prefab;
	}

	static GameObject NodeMistakePrefab(string name, Color color, bool oneShot)
	{
		GameObject prefab = Engine.CreatePrefab(name);
		SpellCircleNodeMistake mistake = prefab.AddComponent<SpellCircleNodeMistake>();
		mistake.spritePrefab = AnimatedSprite(name + "Flare", "GemArcFlareBReverse");
		mistake.color = color;
		mistake.bgErrorColor = new Color(0.4f, 0f, 0f, 1f);
		mistake.oneShot = oneShot;
		mistake.setBackgroundColor = !oneShot;
		mistake.activeDuration = oneShot ? 0.3f : 0f;
		return prefab;
	}

	static GameObject GrowingSegmentPrefab(string name)
	{
		GameObject prefab = Engine.CreatePrefab(name);
		AddSprite(prefab, "LineA");
		prefab.AddComponent<GrowingSegment>();
		return prefab;
	}

	static GameObject BuildSpellGem()
	{
		GameObject go = Engine.CreatePrefab("SpellGem");
		// The gem's collider has radius 8, while the circle's nodes lie on a ring of radius 7.
		go.AddComponent<SphereCollider>().radius = 8f;
		GameObject sprites = Child(go, "Sprites");
		SpellGem gem = go.AddComponent<SpellGem>();
		gem.spriteParent = sprites.transform;
		// Base, sheen and caustic sprites all live under "Sprites", so moving spriteParent moves
		// the three together.
		gem.baseSprite = AddSprite(Child(sprites, "Base"), "GemFireBase");
		gem.sheenSprite = AddSprite(Child(sprites, "Sheen"), "GemFireSheen");
		gem.causticBaseSprite = AddSprite(Child(sprites, "Caustic"), "GemCaustic");
		GameObject border = Child(go, "Border");
		// The border keeps one MeshFilter. The five named meshes below are empty, one per colour.
		gem.borderMeshFilter = border.AddComponent<MeshFilter>();
		border.AddComponent<MeshRenderer>();
		gem.fireMesh = new Mesh { name = "GemBorderFire" };
		gem.lifeMesh = new Mesh { name = "GemBorderLife" };
		gem.electricMesh = new Mesh { name = "GemBorderElectric" };
		gem.iceMesh = new Mesh { name = "GemBorderIce" };
		gem.ashMesh = new Mesh { name = "GemBorderAsh" };
		gem.baseDrawColor = new Color(0.6f, 0.6f, 0.6f, 1f);
		gem.neutralGemLineColor = Color.white;
		gem.countdownWarnings = new[] { 4f, 4f, 4f };
		gem.defaultMagicColor = MagicColor.Red;
		gem.defaultTotalTime = 3f;

		gem.segmentPrefab = LinePrefab<GemLine>("GemLine", "GemLineA", "GemLineAFinish");
		gem.arrowPrefab = Engine.CreatePrefab("GemSymbol");
		AddSprite(gem.arrowPrefab, "GemArrowRotate");
		// The arc flare carries a forward clip and its reverse. The node mistake prefabs reuse the
		// reverse.
		gem.arcFlarePrefab = AnimatedSprite("GemArcFlare", "GemArcFlareB", "GemArcFlareBReverse");
		gem.monoMagicSpritePrefab = AnimatedSprite("GemMagic", "QuickBeamA");

		GameObject dot = Engine.CreatePrefab("GemDot");
		AddSprite(dot, "GemDot");
		// The dot's glow is a second sprite on a child, kept by GemDot.
		dot.AddComponent<GemDot>().glowSprite = AddSprite(Child(dot, "Glow"), "GemDotCircle");
		gem.dotPrefab = dot;

		GameObject progress = Engine.CreatePrefab("GemProgressCircle");
		progress.AddComponent<MeshFilter>().mesh = new Mesh();
		progress.AddComponent<MeshRenderer>();
		tk2dSpriteCollection collection = progress.AddComponent<tk2dSpriteCollection>();
		// A tk2dSpriteCollection pointing at the circle atlas is handed to ProgressCircle, so the
		// progress ring draws from the same atlas as the gem.
		collection.spriteCollection = CircleSprites;
		progress.AddComponent<ProgressCircle>().spriteCollection = collection;
		gem.progressCirclePrefab = progress;
		return go;
	}
}

public static partial class Scenes
{
	/// <summary>
	/// What a drawing scene holds around its manager: the camera, the game manager, the spell point
	/// and light, and the spell circle below the middle of the screen.
	/// </summary>
	public static SpellCircle SpellCircleStage()
	{
		Camera camera = MainCamera();
		// A size of 16 (a visible height of 32) makes room for the circle, whose nodes lie 7 from
		// its centre.
		camera.orthographicSize = 16f;
		camera.cullingMask = ~(1 << UILayer);
		new GameObject("GameManager").AddComponent<GameManager>();
		SpellPoint().zDepth = 10f;
		// Reading SpellCirclePrefab here builds the prefab on the first stage of the run. The copy
		// is renamed because Instantiate appends "(Clone)" to the name.
		GameObject circle = Object.Instantiate(SpellCirclePrefab);
		circle.name = "SpellCircle";
		// The circle sits 4 below the middle of the screen, so its top node is at y = 3 and its
		// bottom node at y = -11.
		circle.transform.position = new Vector3(0f, -4f, 0f);
		return circle.GetComponent<SpellCircle>();
	}
}
