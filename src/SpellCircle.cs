/*
 * Runs a touch-drawn spell circle: nodes sit in a ring around a center and are grouped into four
 * colored panels, and a drag or tap joins them into segments that are checked against the target
 * shape held by the spell gem. EasyTouch gesture handlers turn screen points into node indices and
 * pass them to CreateSegment, which checks each step, grows the drawn SpellShape and calls
 * DrawComplete on a match. Lifting the finger or pausing leads to ClearShape, which ends the
 * attempt through DrawSegmentsFinish(false). Color-specific helpers (flash hint, blocking, shock
 * hint, frozen segments, bonus-life segments) start from CreateSegment and are reset by
 * ClearShape. Start builds every per-node and per-panel array from the child hierarchy and is
 * guarded by isStarted so it can also run lazily; lastChildIndex == -1 means no drawing is in
 * progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using SmoothMoves;

public class SpellCircle : MonoBehaviourBase {
    /// <summary>
    /// Taken from the MagicEffectsController singleton in Start; every use checks it for null
    /// first.
    /// </summary>
    private MagicEffectsController       effects;
    private SpellShape                   spellShape;
    private SpellGem                     spellGem;

    private Transform                    gemCenterReferenceTransform;
    private Transform                    gemSideReferenceTransform;

    public GameObject segmentPrefab;
    /// <summary>
    /// The index into childNodes is the vertex id used by SpellShape segments and by all the
    /// parallel per-node arrays below. The spell center is not in this array; it uses index
    /// childNodes.Length.
    /// </summary>
    private GameObject[]                 childNodes;
    private tk2dSprite[]                 childNodeSprites;
    private MagicColor[]                 childNodeColors;
    /// <summary>
    /// Node world positions with z forced to 0, so they compare directly with points from
    /// GetTouchPos, which also lie on z = 0.
    /// </summary>
    private Vector3[]                    childNodePositions;
    private bool isStarted = false;
    public float segmentOffsetZ = 0.5f;

    /// <summary>
    /// One color per panel, in the same order as outerPanelSprites; Start logs an error when the
    /// counts differ.
    /// </summary>
    public MagicColor[] panelMagicColors;
    private tk2dSprite[]                 outerPanelSprites;
    private tk2dSprite[]                 arcOuterSprites;
    private tk2dSprite[]                 arcInnerSprites;
    private tk2dSprite[]                 arcTextSprites;
    private Transform[]                  arcTextTransforms;
    /// <summary>
    /// Per-arc text spin built in Start as a z-axis Euler rotation with a random angle between
    /// arcTextRotationSpeedMin and arcTextRotationSpeedMax. Update applies it scaled by deltaTime,
    /// so the angle works roughly as degrees per second.
    /// </summary>
    private Quaternion[]                 arcTextQuats;
    public float arcTextRotationSpeedMin = 5f;
    public float arcTextRotationSpeedMax = 20f;
    public float colorTransitionDuration = 0.25f;
    public float panelFinishColorDuration = 0.5f;
    /// <summary>
    /// drawCompleteWhiteDuration and drawCompleteActiveDuration are the two waits in DimCircle.
    /// With the defaults the arcs stay white for 0.1 s, show the bright draw color for 0.3 s, and
    /// the circle is muted 0.4 s after completion.
    /// </summary>
    public float drawCompleteWhiteDuration = 0.1f;
    public float drawCompleteActiveDuration = 0.3f;

    /// <summary>
    /// When true, CreateSegment rejects a step that SpellShape.IsMiddleVertex flags for the last
    /// and new node and shows a warning instead of drawing.
    /// </summary>
    public bool drawAdjacencyAvoidance = true;
    /// <summary>
    /// When true, a step that SpellShape.IsSkippedVertex flags is split into two steps through the
    /// vertex between the two nodes.
    /// </summary>
    public bool connectSkippedSegment = true;
    public bool deactivatePanelAfterUse = true;
    /// <summary>
    /// When false, On_Tap clears the shape right after the tapped node is accepted, so taps alone
    /// can never build a segment.
    /// </summary>
    public bool enableTapDrawing = false;
    /// <summary>
    /// When true, a drawing may only start on a node whose color equals startMagicColorId.
    /// </summary>
    private bool constrainDrawColor = false;
    private MagicColor startMagicColorId;
    private Color magicColorColor;

    public GameObject                    spellCenter;
    private Vector3                      spellCenterPosition;
    /// <summary>
    /// Set to childNodes.Length, one past the last node, so it never matches a real node;
    /// CreateSegment's range check rejects it, so reaching the center adds nothing.
    /// </summary>
    private int                          spellCenterIndex;

    public delegate void DrawStartDelegate();
    public delegate void DrawEndDelegate(bool shapeMatch);
    public delegate void ReportWrongNodeDelegate(bool isWrong);
    public event DrawStartDelegate OnDrawingStarted;
    public event DrawEndDelegate OnDrawingEnded;
    public event ReportWrongNodeDelegate OnReportWrongNode;

    /// <summary>
    /// Draw-segment visuals in the order they were drawn; DrawSegmentsFinish walks them back to
    /// front and keeps the frozen ones after a failed attempt.
    /// </summary>
    private List<Transform>              segments;
    private Transform segmentsParent;
    private int                          segmentCounter = 0;
    /// <summary>
    /// The finger that owns the current drag, or -1 when no drag owns the circle; ClearShape resets
    /// it.
    /// </summary>
    private int                          fingerIndex = -1;
    /// <summary>
    /// The last accepted node; -1 means no drawing is in progress (IsDrawing reads this).
    /// </summary>
    private int                          lastChildIndex = -1;
    /// <summary>
    /// lastTouchPos is the last drag sample that moved more than dragTolerance and is used for the
    /// direction. lastTouchPosImmediate is the previous frame's point and is used for the speed.
    /// </summary>
    private Vector3                      lastTouchPos = Vector3.zero;
    private Vector3                      lastTouchPosImmediate = Vector3.zero;
    private Vector3                      lastDragDir = Vector3.zero;
    /// <summary>
    /// Minimum distance, in world units on the z = 0 plane, a drag must move from lastTouchPos
    /// before a sample counts.
    /// </summary>
    public float dragTolerance = 0.5f;
    /// <summary>
    /// Corner snapping during fast drags: a node within dragTurnAttachMaxProximity is attached when
    /// the drag direction turns by more than the tolerance angle. Nodes nearer than
    /// dragTurnAttachCloseProximity use the tighter dragTurnToleranceDegreesClose. With the
    /// defaults, a node 4 units away needs a 20 degree turn and one 10 units away needs 45 degrees.
    /// </summary>
    public float dragTurnAttachMaxProximity = 15.0f;
    public float dragTurnToleranceSpeed = 70.0f;
    public float dragTurnToleranceDegrees = 45.0f;
    public float dragTurnAttachCloseProximity = 5.0f;
    public float dragTurnToleranceDegreesClose = 20.0f;
    /// <summary>
    /// Number of accepted drag samples since the drag started; snapping waits until it exceeds 3,
    /// so lastDragDir holds a real direction by then.
    /// </summary>
    private int                          dragDirSteps = 0;

    private MagicColor                   drawColorId;
    private Color                        drawColor;
    private Color                        drawColorBright;
    /// <summary>
    /// Side output of GetClosestChildNodeIndex, read right after that call in On_Drag; it equals
    /// the tolerance when no node was in range.
    /// </summary>
    private float closestChildDistance = 0f;

    private Transform                    drawLight;
    public float drawLightOffsetZ = 20f;

    public GameObject activeNodePrefab;
    private SpellCircleActiveNode[]      activeNodes;

    public GameObject magicSpritePrefab;
    public Color                         inactivePanelColor;
    public bool                          doTrailBox;
    public GameObject                    trailBoxPrefab;

    public float spellLightBoostIntensity = 4f;

    private bool disableInteraction = false;

    private bool dimCircleEnabled;

    public const int panelCount = 4;
    /// <summary>
    /// An inactive panel's nodes take the gray color in UpdateChildNodeColors and are not lit by
    /// SetArcColor.
    /// </summary>
    private bool[]                       panelsActive;
    private int                          panelsActiveCount;
    /// <summary>
    /// Maps each node index to its panel index; filled in Start by integer division.
    /// </summary>
    private int[]                        childPanel;
    /// <summary>
    /// Panel of the first node of the current drawing. It is deactivated after a matching shape
    /// when deactivatePanelAfterUse is set, and passed to OnBlocking.
    /// </summary>
    private int                          panelStart;
    private float                        activeNodeZOffset = -0.1f;

    /// <summary>
    /// Set only by a mistake, not by a warning. While set, CreateSegment refuses every node until
    /// ClearWrongNode runs, which ClearShape does.
    /// </summary>
    private bool wrongNodeReported = false;
    public GameObject                    nodeMistakePrefab;
    private SpellCircleNodeMistake       nodeMistake = null;
    public GameObject                    nodeWarningPrefab;
    private SpellCircleNodeMistake       nodeWarning = null;
    /// <summary>
    /// A second warning on the same node escalates to a mistake if it comes while
    /// nodeWarningChildIndexTimer is still positive (1.5 s after the first) and the warning marker
    /// does not report IsActivated.
    /// </summary>
    private int                          nodeWarningChildIndex = -1;
    private float                        nodeWarningChildIndexDuration = 1.5f;
    private float                        nodeWarningChildIndexTimer;

    /// <summary>
    /// When true, the gem slides to the side reference transform as soon as a drawing starts.
    /// </summary>
    private bool spellGemMoveAside = true;
    public float spellGemMoveAsideTime = 0.2f;
    public float activateNodesTime = 0.25f;

    /// <summary>
    /// Scale factors passed to MultiplyColor for panels, bright node glows and drawn segments.
    /// </summary>
    public float inactivePanelColorIntensity = 0.4f;
    public float panelColorIntensity = 0.7f;
    public float brightColorIntensity = 1.25f;
    public float drawSegmentIntensity = .8f;

    /// <summary>
    /// Assigning a new gem clears its active-vertex display when that display is enabled.
    /// </summary>
    public SpellGem SpellGem { set { spellGem = value; if (showActiveNodeOnSpellGemEnabled) { spellGem.ShowActiveVertex(-1, -1); } } }
    /// <summary>
    /// These accessors run Start on demand, so other objects can read the gem reference transforms
    /// before this component's own Start has run.
    /// </summary>
    public Transform GemCenterReferenceTransform { get { if(!isStarted) { Start(); } return gemCenterReferenceTransform; } }
    public Transform GemSideReferenceTransform { get { if(!isStarted) { Start(); } return gemSideReferenceTransform; } }
    public Vector3[] ChildNodePositions { get { return childNodePositions; } }
    public bool ConstrainDrawColor { set { constrainDrawColor = value; } }
    public MagicColor DrawColorId { get { return drawColorId; } }
    public bool IsDrawing { get { return lastChildIndex != -1; } }
    public bool SpellGemMoveAside { set { spellGemMoveAside = value; } }
    public bool ShowActiveNodeOnSpellGemEnabled { get { return showActiveNodeOnSpellGemEnabled; } }

    /// <summary>
    /// OnDisable and OnDestroy both unsubscribe. Removing a handler that is no longer attached
    /// leaves a C# event unchanged, so running both is harmless.
    /// </summary>
    private void OnEnable() {
        EasyTouch.On_TouchStart += On_TouchStart;
        EasyTouch.On_DragStart += On_DragStart;
        EasyTouch.On_Drag += On_Drag;
        EasyTouch.On_DragEnd += On_DragEnd;
        EasyTouch.On_SimpleTap += On_Tap;
    }

    private void UnsubscribeEvent() {
        EasyTouch.On_TouchStart -= On_TouchStart;
        EasyTouch.On_DragStart -= On_DragStart;
        EasyTouch.On_Drag -= On_Drag;
        EasyTouch.On_DragEnd -= On_DragEnd;
        EasyTouch.On_SimpleTap -= On_Tap;
    }

    private void OnDisable() {
        UnsubscribeEvent();
    }

    private void OnDestroy() {
        UnsubscribeEvent();
    }

    /// <summary>
    /// Maps a picked object to its node index, or to spellCenterIndex for the center. It returns -1
    /// for null or any other object, which callers read as "not on the circle".
    /// </summary>
    private int GetChildNodeIndex(GameObject go) {
        if(go == null) {
            return -1;
        }
        if (go == spellCenter) {
            return spellCenterIndex;
        }
        for (int i = 0; i < childNodes.Length; i++) {
            if (go == childNodes[i]) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Intersects the camera ray through the screen point with the z = 0 plane. Example: origin z =
    /// -10 and direction z = 0.5 give a distance of 20, and the point is origin + 20 × direction
    /// with z = 0. A ray parallel to the plane returns its origin.
    /// </summary>
    private Vector3 GetTouchPos(Vector2 screenPos) {
        Ray ray = EasyTouch.GetCamera().ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, 0));
        Vector3 ray_direction = ray.direction;
        Vector3 ray_origin = ray.origin;
        if(ray_direction.z == 0) {
            return ray_origin;
        }
        float origin_distance = -ray_origin.z / ray_direction.z;
        return new Vector3(ray_origin.x + origin_distance * ray_direction.x, ray_origin.y + origin_distance * ray_direction.y, 0);
    }

    /// <summary>
    /// Linear scan over squared distances, starting from tolerance squared, so nodes farther than
    /// the tolerance are never chosen. Example: tolerance 15 gives a limit of 225; a node at
    /// distance 12 (144) qualifies and one at 16 (256) does not. The center is checked last and
    /// wins only if strictly closer. Returns -1 when nothing is in range.
    /// </summary>
    private int GetClosestChildNodeIndex(Vector3 position, float tolerance = 100000f) {
        int closest_index = -1;
        float closest_sqr_distance = tolerance * tolerance;
        Vector3 v;
        float d;
        for (int i = 0; i < childNodes.Length; i++) {
            v = position - childNodePositions[i];
            d = v.sqrMagnitude;
            if (d < closest_sqr_distance) {
                closest_index = i;
                closest_sqr_distance = d;
            }
        }
        v = position - spellCenterPosition;
        d = v.sqrMagnitude;
        if (d < closest_sqr_distance) {
            closest_index = spellCenterIndex;
            closest_sqr_distance = d;
        }
        closestChildDistance = Mathf.Sqrt(closest_sqr_distance);
        return closest_index;
    }

    /// <summary>
    /// Applies one drawing step to node childIndex. The first node starts a drawing and fixes the
    /// draw color. A later node is either rejected with a warning, split through a skipped vertex,
    /// or joined to lastChildIndex as a new segment. Returns true when the node is accepted;
    /// lastChildIndex only advances on that path, except on shape completion, which returns earlier
    /// after DrawComplete has disabled interaction.
    /// </summary>
    private bool CreateSegment(int childIndex) {
        // Rejects a repeat of the current node and any out-of-range index, which includes -1 and
        // spellCenterIndex.
        if (childIndex == lastChildIndex || childIndex < 0 || childIndex >= childNodes.Length) {
            return false;
        }
        // After a mistake, every further step is refused until the shape is cleared.
        if (wrongNodeReported) {
            return false;
        }

        bool isFirstChildNode = (lastChildIndex == -1);
        bool isSegmentBonusLife = false;
        bool isSegmentFrozen = false;
        SpellShapeSegment segment = new SpellShapeSegment();
        if (isFirstChildNode) {
            // Frozen segments left from a failed attempt keep the earlier draw color and
            // panelStart, so the next attempt continues in that color.
            if(!HasFrozenSegments) {
                if(constrainDrawColor && childNodeColors[childIndex] != startMagicColorId) {
                    return false;
                }
                // init the draw color
                drawColorId = childNodeColors[childIndex];
                panelStart = childPanel[childIndex];
                drawColor = Constants.Instance.GetMagicColor(drawColorId);
                drawColorBright = MultiplyColor(brightColorIntensity, drawColor);
                spellGem.MagicColor = drawColorId;
                spellGem.BoostLinesAndFlare();
            }
            if(drawLight != null) {
                drawLight.GetComponent<Light>().color = drawColor;
                drawLight.GetComponent<LightIntensityNoise>().dim = false;
            }
            if(effects != null) {
                effects.activateEffect(drawColorId);
                effects.StartEmitting();
            }

            // The starting node gets the hot color; FirstNodeActivated skips this index when it
            // recolors the other nodes.
            childNodeSprites[childIndex].color = Constants.Instance.GetHotMagicColor(drawColorId);

            FirstNodeActivated(childIndex);

            spellGem.spellGemTimes.RecordTouchFirstNode(childIndex, drawColorId);

            drawingStarted = true;
            if(OnDrawingStarted != null) {
                OnDrawingStarted();
            }

            // Starting on a node the target shape lacks is reported as a mistake, but the node is
            // still accepted below; the mistake flag then blocks every further step.
            if(!spellGem.SpellShape.HasVertex(childIndex)) {
                ReportWrongNode(childIndex, false);
            }
        }
        else if(drawAdjacencyAvoidance && spellGem.SpellShape.IsMiddleVertex(lastChildIndex, childIndex)) {
            // A warning only; lastChildIndex is unchanged, so the player can carry on from the
            // previous node. Repeating the same bad step soon after escalates it to a mistake in
            // ReportWrongNode.
            ReportWrongNode(childIndex, true);
            return false;
        }
        else if(connectSkippedSegment && spellGem.SpellShape.IsSkippedVertex(lastChildIndex, childIndex)) {
            // Splits a skipping step into lastChildIndex → middle and middle → childIndex. The &&
            // short-circuit skips the second half when the first is rejected.
            int middleVertex = spellGem.SpellShape.GetMiddleVertex(lastChildIndex, childIndex);
            return CreateSegment(middleVertex) && CreateSegment(childIndex);
        }
        else {
            // Drawing over a bonus-life or frozen segment consumes that segment. Such a step goes
            // ahead even when AddShapeSegment reports nothing added, but a plain step that adds
            // nothing is rejected.
            segment.Set(lastChildIndex, childIndex);
            isSegmentBonusLife = bonusLifeSpellShape.HasSegment(segment);
            if(isSegmentBonusLife) {
                BonusLifeSegmentRemove(segment);
            }
            isSegmentFrozen = IsSegmentFrozen(segment);
            if(isSegmentFrozen) {
                FrozenSegmentRemove(segment);
            }
            bool segment_added = AddShapeSegment(segment);
            if(!segment_added && !isSegmentBonusLife && !isSegmentFrozen) {
                return false;
            }
            // Moves the trail box and the draw light onto the node just reached.
            UpdateActiveSegment(childNodes[childIndex].transform.position);
        }

        if(showActiveNodeOnSpellGemEnabled) {
            spellGem.ShowActiveVertex(childIndex, lastChildIndex);
        }
        activeNodes[childIndex].Activate();
    
        if(blockingEnabled) {
            BlockStart(childIndex);
        }

        // The gem countdown resets only when the drawn segment count exceeds the count saved at
        // the last reset, and the saved count is capped at spellGemCountdownTimerResetSegmentMax.
        // Example: after a failed attempt with 3 segments the saved count stays 3, so redrawing
        // the first 3 segments does not reset the timer, but the 4th does. A match or
        // ResetGemCountdownTimer sets it back to -1.
        bool move_countdown_line = spellGemCountdownTimerResetSegmentCount < segments.Count;
        if(!isFirstChildNode) {
            // add segment to spell shape
            if(!spellGem.SpellShape.HasSegment(segment)) {
                ReportWrongNode(childIndex, false);
                return false;
            }
            // Consuming a bonus-life or frozen segment never resets the gem countdown.
            if(isSegmentBonusLife || isSegmentFrozen) {
                move_countdown_line = false;
            }
            if(bonusLifeEnabled) {
                BonusLifeSegmentStart();
            }
            if(frozenSegmentEnabled) {
                FrozenSegmentStart(segment);
            }
            // Checked after the color effects have started, so the final segment still triggers
            // them before DrawComplete.
            if(IsShapeComplete()) {
                return true;
            }
        }
        if(move_countdown_line) {
            spellGem.CountdownTimerReset();
            spellGemCountdownTimerResetSegmentCount = Mathf.Min(segments.Count, spellGemCountdownTimerResetSegmentMax);
        }
        // The hint timers restart on every accepted node, so hints only appear after the player
        // pauses.
        if(flashHintEnabled) {
            FlashHintStart();
        }
        if(shockHintEnabled) {
            ShockHintStart();
        }
        lastChildIndex = childIndex;
        return true;
    }

    /// <summary>
    /// Compares the drawn shape with the gem's target and runs DrawComplete on a match; a missing
    /// gem counts as no match.
    /// </summary>
    private bool IsShapeComplete() {
        if(spellGem != null && spellShape.IsEqual(spellGem.SpellShape)) {
            DrawComplete();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only a segment that SpellShape.AddSegment accepts gets a visual, drawn at
    /// drawSegmentIntensity, and gets recorded in the gem timing log.
    /// </summary>
    private bool AddShapeSegment(SpellShapeSegment segment) {
        bool segment_added = spellShape.AddSegment(segment);
        if(segment_added) {
            Transform segment_instance = Singleton<GameManager>.Instance.InstantiateDynamic(segmentPrefab).transform;
 
            SpellCircleDrawSegment draw_segment = segment_instance.GetComponent<SpellCircleDrawSegment>();
            draw_segment.color = MultiplyColor(drawSegmentIntensity, drawColor);
            draw_segment.StartSegment(segment, childNodes[segment.begin].transform.position, childNodes[segment.end].transform.position, segmentOffsetZ);

            segments.Add(segment_instance);
            spellGem.spellGemTimes.RecordConnectSegment(segment.begin, segment.end, drawColorId);
        }
        return segment_added;
    }

    /// <summary>
    /// Shows the warning or mistake marker on a node, creating each marker once and reusing it. A
    /// warning only arms the escalation timer. A mistake sets wrongNodeReported, which blocks
    /// drawing, and raises OnReportWrongNode(true).
    /// </summary>
    private void ReportWrongNode(int childIndex, bool isWarning) {
        SpellCircleNodeMistake node_mistake;
        if(isWarning) {
            if(nodeWarning == null) {
                nodeWarning = Singleton<GameManager>.Instance.InstantiateDynamic(nodeWarningPrefab).GetComponent<SpellCircleNodeMistake>();
            }
            node_mistake = nodeWarning;
            // Same node again within the warning window while the marker is not activated: this is
            // treated as a real mistake instead.
            if(childIndex == nodeWarningChildIndex && !node_mistake.IsActivated && nodeWarningChildIndexTimer > 0f) {
                ReportWrongNode(childIndex, false);
                return;
            }
            nodeWarningChildIndex = childIndex;
            nodeWarningChildIndexTimer = nodeWarningChildIndexDuration;
        }
        else {
            if(nodeMistake == null) {
                nodeMistake = Singleton<GameManager>.Instance.InstantiateDynamic(nodeMistakePrefab).GetComponent<SpellCircleNodeMistake>();
            }

            wrongNodeReported = true;
            node_mistake = nodeMistake;
            if(showActiveNodeOnSpellGemEnabled) {
                spellGem.ShowActiveVertex(childIndex, -1);
            }
            // Raised only when the mistake marker is not already activated, so a repeated mistake
            // while it shows does not raise the event again.
            if(OnReportWrongNode != null && !node_mistake.IsActivated) {
                OnReportWrongNode(true);
            }
        }
        // A marker that is already activated stays where it is; only a newly shown marker moves to
        // the node.
        if(node_mistake.IsActivated) {
            return;
        }
        node_mistake.transform.position = childNodePositions[childIndex];
        node_mistake.SetActive(true);
    }

    /// <summary>
    /// Undoes a mistake: hides the marker and raises OnReportWrongNode(false). It does nothing when
    /// no mistake is pending.
    /// </summary>
    private void ClearWrongNode() {
        if(wrongNodeReported) {
            wrongNodeReported = false;
            if(nodeMistake != null) {
                nodeMistake.SetActive(false);
            }
            if(OnReportWrongNode != null) {
                OnReportWrongNode(false);
            }
        }
    }

    /// <summary>
    /// Recolors every node, arc and active-node glow to the draw color and shows all four panels in
    /// it. It also slides the gem aside when enabled.
    /// </summary>
    private void FirstNodeActivated(int childIndex) {
        // children nodes become active
        Color outer_panel_color = MultiplyColor(panelColorIntensity, drawColor);
        for (int i = 0; i < childNodes.Length; i++) {
            if(i != childIndex) {
                childNodeSprites[i].color = drawColor;
            }
            SetChildNodeSprite(childNodeSprites[i], drawColorId);
            arcInnerSprites[i].color = drawColor;
            arcOuterSprites[i].color = drawColor;
            arcTextSprites[i].color = drawColor;
            activeNodes[i].Color = drawColorBright;
        }
        // panels become active
        for (int i = 0; i < outerPanelSprites.Length; i++) {
            // The panels are enabled before colouring; SetPanelSprite then disables gray panels.
            outerPanelSprites[i].gameObject.SetActive(true);
            outerPanelSprites[i].color = outer_panel_color;
            // HOTween.From starts the sprite at white and tweens back to the color just set.
            HOTween.From(outerPanelSprites[i], colorTransitionDuration, new TweenParms().Prop("color", Color.white));
            SetPanelSprite(outerPanelSprites[i], drawColorId);
        }

        if (spellGemMoveAside) {
            HOTween.To(spellGem.transform, spellGemMoveAsideTime, new TweenParms().Prop("position", gemSideReferenceTransform.position).Ease(EaseType.EaseInOutCubic));
        }
    }

    /// <summary>
    /// Setting the saved count to -1 makes the next accepted node reset the countdown again.
    /// </summary>
    public void ResetGemCountdownTimer() {
        spellGem.CountdownTimerReset();
        spellGemCountdownTimerResetSegmentCount = -1;
    }

    public void BoostNode(int childIndex, bool activateNode) {
        activeNodes[childIndex].GlowBoost();
        if(activateNode) {
            activeNodes[childIndex].Activate();
        }
    }

    /// <summary>
    /// Reads one letter per panel, in panel order. Example: "rgba" gives Red, Green, Blue and a
    /// gray panel 3, which is also deactivated. Letters past panelCount are ignored, a short string
    /// logs an error and sets only the panels it covers, and letters other than 'a' leave the
    /// panel's active flag as it is.
    /// </summary>
    public void SetPanelColors(string colorStr) {
        if(colorStr.Length < panelCount) {
            Debug.LogError("Not enough colors specified: " + colorStr);
        }
        int color_count = Mathf.Min(colorStr.Length, panelCount);
        for (int i = 0; i < color_count; i++) {
            char c = colorStr[i];
            if(c == 'r' || c == 'R') {
                panelMagicColors[i] = MagicColor.Red;
            }
            else if(c == 'b' || c == 'B') {
                panelMagicColors[i] = MagicColor.Blue;
            }
            else if(c == 'g' || c == 'G') {
                panelMagicColors[i] = MagicColor.Green;
            }
            else if(c == 'y' || c == 'Y') {
                panelMagicColors[i] = MagicColor.Yellow;
            }
            else if(c == 'a' || c == 'A') {
                panelMagicColors[i] = MagicColor.Gray;
                SetPanelActive(i, false);
            }
            else {
                Debug.LogError(string.Format("Invalid color in {0}. (valid are 'r'ed, 'g'reen, 'b'blue, gr'a'y)", colorStr));
            }
        }
        UpdateChildNodeColors();
        // Repaints the node sprites from the recomputed node colors.
        for (int i = 0; i < childNodes.Length; i++) {
            childNodeSprites[i].color = Constants.Instance.GetMagicColor(childNodeColors[i]);
        }
    }

    /// <summary>
    /// Derives each node's color from its panel: the panel color when the panel is active, gray
    /// otherwise. It runs after every change to panelsActive or panelMagicColors.
    /// </summary>
    private void UpdateChildNodeColors() {
        for (int i = 0; i < childNodes.Length; i++) {
            int panel = childPanel[i];
            if(panelsActive[panel]) {
                childNodeColors[i] = panelMagicColors[panel];
            }
            else {
                childNodeColors[i] = MagicColor.Gray;
            }
        }
    }

    /// <summary>
    /// Returns the panel's configured color even when that panel is inactive, unlike
    /// childNodeColors. An out-of-range vertex logs an error and returns Red.
    /// </summary>
    public MagicColor GetMagicColorByVertex(int vertex) {
        if(vertex < 0 || vertex >= childPanel.Length) {
            Debug.LogError("vertex index " + vertex + " out of range.");
            return MagicColor.Red;
        }
        return panelMagicColors[childPanel[vertex]];
    }

    /// <summary>
    /// Ends a drawing. On a match every drawn segment finishes and the starting panel can be
    /// deactivated. On failure, segments that match a fully grown frozen segment keep their
    /// visuals, and the frozen segments are recorded again as the start of the next attempt.
    /// OnDrawingEnded fires only if a drawing had started, so clearing an idle circle raises
    /// nothing.
    /// </summary>
    public void DrawSegmentsFinish(bool shapeMatch) {
        if(flashHintEnabled) {
            FlashHintEnd();
        }
        if(shockHintEnabled) {
            ShockHintEnd();
        }
        if(segments.Count > 0) {
            bool segments_match_frozen = shapeMatch;

            // Iterates back to front so RemoveAt does not shift items that have not been visited
            // yet.
            for (int i = segments.Count - 1; i >= 0; i--) {
                Transform segment = segments[i];
                if(segment.gameObject != null) {
                    SpellCircleDrawSegment draw_seg = segment.GetComponent<SpellCircleDrawSegment>();
                    if(segments_match_frozen || !IsSegmentFrozen(draw_seg.Segment)) {
                        draw_seg.Finish(segments_match_frozen);
                        segments.RemoveAt(i);
                    }
                }
            }
            if(shapeMatch) {
                AudioController.Play("PopEcho1Athena");
                // Grown frozen segments are folded into spellShape and growing ones are destroyed;
                // see ClearFrozenSegments.
                ClearFrozenSegments(false);
            }
            else {
                AudioController.Play("Suck");
            }

            if(shapeMatch) {
                spellGem.spellGemTimes.RecordEndCorrectDrawing();
            }
            else {
                spellGem.spellGemTimes.RecordEndIncorrectDrawing();
                // The first frozen segment's begin is logged as the first node, followed by every
                // frozen segment as a connection.
                for (int i = 0; i < frozenSegments.Count; i++) {
                    SpellShapeSegment frozen_segment = frozenSegments[i].GetComponent<GrowingSegment>().Segment;
                    if(i == 0) {
                        spellGem.spellGemTimes.RecordTouchFirstNode(frozen_segment.begin, drawColorId);
                    }
                    spellGem.spellGemTimes.RecordConnectSegment(frozen_segment.begin, frozen_segment.end, drawColorId);
                }
            }

            // panelStart was set when the first node was accepted, so the panel where the spell
            // was started is the one used up.
            if(shapeMatch && deactivatePanelAfterUse) {
                panelsActive[panelStart] = false;
                panelsActiveCount--;
                UpdateChildNodeColors();
            }
        }
        if(shapeMatch) {
            spellGemCountdownTimerResetSegmentCount = -1;
        }
        if(drawingStarted && OnDrawingEnded != null) {
            OnDrawingEnded(shapeMatch);
        }
        drawingStarted = false;
    }

    /// <summary>
    /// Only frozen segments that have finished growing count; one still growing does not protect
    /// its segment.
    /// </summary>
    private bool IsSegmentFrozen(SpellShapeSegment segment) {
        bool segment_found = false;
        for (int i = 0; i < frozenSegments.Count; i++) {
            GrowingSegment gs_component = frozenSegments[i].GetComponent<GrowingSegment>();
            if(gs_component.IsGrown) {
                if(gs_component.Segment.IsEqual(segment)) {
                    return true;
                }
            }
        }
        return segment_found;
    }

    /// <summary>
    /// Finishes the segments as a match, flashes panels, arcs and nodes, and starts DimCircle,
    /// which mutes the circle after its two waits. Interaction stays disabled until SetStartColor
    /// or OnPause(false) turns it back on.
    /// </summary>
    private void DrawComplete() {
        DrawSegmentsFinish(true);
        if(drawLight != null) {
            drawLight.GetComponent<LightIntensityNoise>().Boost(spellLightBoostIntensity);
        }
        // Panels start at five times the draw color and fade to transparent over
        // panelFinishColorDuration.
        Color panel_boost_color = MultiplyColor(5f, drawColor);
        for (int i = 0; i < outerPanelSprites.Length; i++) {
            outerPanelSprites[i].color = panel_boost_color;
            HOTween.To(outerPanelSprites[i], panelFinishColorDuration, "color", Color.clear);
        }
        SetArcColor(true, Color.white, Color.white, false);
        for (int i = 0; i < childNodes.Length; i++) {
            childNodeSprites[i].color = drawColorBright;
            HOTween.From(childNodeSprites[i], colorTransitionDuration, new TweenParms().Prop("color", Color.white));
            activeNodes[i].GlowBoost();
        }

        if (effects != null){
            effects.StopEmitting();
        }

        disableInteraction = true;

        if (showActiveNodeOnSpellGemEnabled && spellGem != null) {
            spellGem.HideActiveVertex();
        }

        StartCoroutine(DimCircle());
    }

    /// <summary>
    /// ClearShape sets dimCircleEnabled to false, so a reset during either wait stops the remaining
    /// steps and MuteCircle never overrides the fresh state.
    /// </summary>
    private IEnumerator DimCircle() {
        dimCircleEnabled = true;
        yield return new WaitForSeconds(drawCompleteWhiteDuration);

        if(!dimCircleEnabled) {
            yield break;
        }
        SetArcColor(true, drawColorBright, drawColorBright, false);
        yield return new WaitForSeconds(drawCompleteActiveDuration);

        if(!dimCircleEnabled) {
            yield break;
        }
        MuteCircle();
    }

    /// <summary>
    /// Clears everything, frozen segments included, and grays all nodes, but keeps each node's
    /// sprite matching its panel's color.
    /// </summary>
    public void MuteCircle() {
        ClearShape(true);
        SetArcColor(false, inactivePanelColor, inactivePanelColor, false);
        for (int i = 0; i < childNodes.Length; i++) {
            activeNodes[i].Deactivate();
            childNodeSprites[i].color = Constants.Instance.GetMagicColor(MagicColor.Gray);
            SetChildNodeSprite(childNodeSprites[i], panelMagicColors[childPanel[i]]);
        }
    }

    /// <summary>
    /// Shows the idle circle with full node colors and disables interaction; inactive panels get
    /// inactivePanelColor.
    /// </summary>
    public void ShowUpgradeCircle() {
        disableInteraction = true;
        for (int i = 0; i < childNodes.Length; i++) {
            Color node_color = Constants.Instance.GetMagicColor(childNodeColors[i]);
            SetChildNodeSprite(childNodeSprites[i], panelMagicColors[childPanel[i]]);
            childNodeSprites[i].color = node_color;
            arcInnerSprites[i].color = node_color;
            arcOuterSprites[i].color = node_color;
            arcTextSprites[i].color = node_color;
            activeNodes[i].Color = node_color;
        }
        for (int i = 0; i < outerPanelSprites.Length; i++) {
            Color panel_color = inactivePanelColor;
            if(panelsActive[i]) {
                panel_color = MultiplyColor(panelColorIntensity, Constants.Instance.GetMagicColor(panelMagicColors[i]));
            }
            outerPanelSprites[i].color = panel_color;
            SetPanelSprite(outerPanelSprites[i], panelMagicColors[i]);
        }
    }

    /// <summary>
    /// Flashes and lights every node of one color, for example the allowed start nodes when the
    /// draw color is constrained.
    /// </summary>
    public void ActivateNodesByColor(MagicColor colorId) {
        for (int i = 0; i < childNodes.Length; i++) {
            if(childNodeColors[i] == colorId) {
                HOTween.From(childNodeSprites[i], colorTransitionDuration, new TweenParms().Prop("color", Color.white));
                activeNodes[i].Activate();
                activeNodes[i].GlowBoost();
            }
        }
    }

    /// <summary>
    /// Runs Start first so MuteCircle has its arrays, and mutes the circle before the object is
    /// deactivated.
    /// </summary>
    public void SetActive(bool active) {
        if(!isStarted) {
            Start();
        }
        if(!active) {
            MuteCircle();
        }
        this.gameObject.SetActive(active);
    }

    /// <summary>
    /// Picks the node sprite for a color; any color not listed leaves the sprite unchanged.
    /// </summary>
    private void SetChildNodeSprite(tk2dSprite sprite, MagicColor c) {
        switch(c) {
        case MagicColor.Red:
            sprite.SetSprite("SCNodeFire");
            break;
        case MagicColor.Green:
            sprite.SetSprite("SCNodeLife");
            break;
        case MagicColor.Blue:
            sprite.SetSprite("SCNodeIce");
            break;
        case MagicColor.Yellow:
            sprite.SetSprite("SCNodeElectric");
            break;
        case MagicColor.Gray:
            sprite.SetSprite("SCNodeAsh");
            break;
        default:
            break;
        }
    }

    /// <summary>
    /// A gray panel is hidden rather than given a sprite, which is why FirstNodeActivated
    /// re-enables every panel object before this call.
    /// </summary>
    private void SetPanelSprite(tk2dSprite sprite, MagicColor c) {
        switch (c) {
        case MagicColor.Red:
            sprite.SetSprite("SCFireOuter");
            break;
        case MagicColor.Green:
            sprite.SetSprite("SCLifeOuter");
            break;
        case MagicColor.Blue:
            sprite.SetSprite("SCIceOuter");
            break;
        case MagicColor.Yellow:
            sprite.SetSprite("SCElectricOuter");
            break;
        case MagicColor.Gray:
            sprite.gameObject.SetActive(false);
            break;
        default:
            break;
        }
    }

    /// <summary>
    /// Resets the drawing state. Then, when clearFrozen is false, grown frozen segments are added
    /// back to spellShape so the next attempt starts from them, and the remaining segments are
    /// finished as a failure. The visual reset to the idle look only runs when no frozen segment
    /// remains; otherwise the circle keeps its draw colors.
    /// </summary>
    private void ClearShape(bool clearFrozen) {
        if (effects != null){
            effects.StopEmitting();
        }
        spellShape.Clear();
        lastChildIndex = -1;
        fingerIndex = -1;
        lastTouchPos = Vector3.zero;
        // The first drag sample is measured from the spell center.
        lastTouchPos = spellCenter.transform.position;
        ClearFrozenSegments(clearFrozen);
        DrawSegmentsFinish(false);
        ClearWrongNode();
        BonusLifeSegmentsClear();
        if(!HasFrozenSegments) {
            Color border_color = Constants.Instance.GetMagicColor(startMagicColorId);
            if(drawLight != null) {
                drawLight.GetComponent<Light>().color = border_color;
                drawLight.GetComponent<LightIntensityNoise>().dim = true;
            }
            dimCircleEnabled = false;
            for (int i = 0; i < outerPanelSprites.Length; i++) {
                // Pending color tweens are killed first; otherwise a running tween would keep
                // changing the sprite after it is reset.
                List<Tweener> tweeners = HOTween.GetTweenersByTarget(outerPanelSprites[i], false);
                foreach(Tweener t in tweeners) {
                    t.Kill();
                }
                SetPanelSprite(outerPanelSprites[i], panelMagicColors[i]);
                outerPanelSprites[i].gameObject.SetActive(false);
            }

            SetArcColor(false, inactivePanelColor, border_color, false);
            for (int i = 0; i < childNodes.Length; i++) {
                activeNodes[i].Deactivate();
            }
            for (int i = 0; i < childNodes.Length; i++) {
                Color node_color = Constants.Instance.GetMagicColor(childNodeColors[i]);
                activeNodes[i].Color = MultiplyColor(brightColorIntensity, node_color);
                List<Tweener> tweeners = HOTween.GetTweenersByTarget(childNodeSprites[i], false);
                foreach(Tweener t in tweeners) {
                    t.Kill();
                }
                childNodeSprites[i].color = node_color;
                SetChildNodeSprite(childNodeSprites[i], childNodeColors[i]);
            }

            // With a constrained start color, the allowed starting nodes are lit right away.
            if(constrainDrawColor) {
                ActivateNodesByColor(startMagicColorId);
            }

            if (showActiveNodeOnSpellGemEnabled && spellGem != null && spellGem.ActiveVertexIsOn) {
                spellGem.ShowActiveVertex(-1, -1);
            }
        }
    }

    /// <summary>
    /// useArcColor forces every outer arc to arcColor; otherwise each arc follows its panel color,
    /// or inactivePanelColor when the panel is inactive. Arcs are indexed by node through
    /// childPanel, which matches Start's check that the arc count equals the node count.
    /// </summary>
    private void SetArcColor(bool useArcColor, Color arcColor, Color textColor, bool innerVisible) {
        for (int i = 0; i < arcOuterSprites.Length; i++) {
            int panel = childPanel[i];
            if(useArcColor) {
                arcOuterSprites[i].color = arcColor;
            }
            else if(panelsActive[panel]) {
                arcOuterSprites[i].color = Constants.Instance.GetMagicColor(panelMagicColors[panel]);
            }
            else {
                arcOuterSprites[i].color = inactivePanelColor;
            }
            arcInnerSprites[i].color = textColor;
            arcInnerSprites[i].gameObject.SetActive(innerVisible);

            arcTextSprites[i].color = textColor;
        }
    }

    /// <summary>
    /// Enables interaction again and performs a full clear, frozen segments included.
    /// </summary>
    public void SetStartColor(MagicColor startColor) {
        startMagicColorId = startColor;
        disableInteraction = false;
        ClearShape(true);
    }

    /// <summary>
    /// Maps panels 0 to 3 to the letters T, R, B, L and keeps the panels whose color is the start
    /// color. Example: panels Red, Blue, Red, Green with start color Red give "TB".
    /// </summary>
    public string ActiveQuadrant() {
        string [] quadrant_name = new string[]{"T", "R","B","L"};
        System.Text.StringBuilder active_quadrant_sb = new System.Text.StringBuilder();
        for (int i = 0; i < panelCount; i++) {
            if(panelMagicColors[i] == startMagicColorId) {
                active_quadrant_sb.Append(quadrant_name[i]);
            }
        }
        return active_quadrant_sb.ToString();
    }

    /// <summary>
    /// Moves the trail box and the draw light to the given point; the light sits drawLightOffsetZ
    /// behind it on z.
    /// </summary>
    private void UpdateActiveSegment(Vector3 endPosition) {
        if(doTrailBox) {
            Transform t_box = Singleton<GameManager>.Instance.InstantiateDynamic(trailBoxPrefab).transform;
            t_box.position = endPosition;
        }
        if(drawLight != null) {
            drawLight.transform.position = endPosition + new Vector3(0f, 0f, drawLightOffsetZ);
        }
    }

    /// <summary>
    /// A tap counts only if it picked a node or the center, but the node it uses is the one closest
    /// to the touch point. A center tap, or any tap when tap drawing is off, clears the shape
    /// afterwards.
    /// </summary>
    private void On_Tap(Gesture gesture) {
        if (GetChildNodeIndex(gesture.pickObject) < 0 || disableInteraction) {
            return;
        }
        Vector3 screenPos = GetTouchPos(gesture.position);
        int child_index = GetClosestChildNodeIndex(screenPos);
        if(CreateSegment(child_index) && effects != null) {
            effects.Tap(activeNodes[child_index].transform.position);
        }
        if (child_index == spellCenterIndex || !enableTapDrawing) {
            ClearShape(false);
        }
    }

    private void On_TouchStart(Gesture gesture) {
    }

    /// <summary>
    /// Only one finger may draw at a time, and the drag must start on a node or the center.
    /// </summary>
    private void On_DragStart(Gesture gesture) {
        if (fingerIndex >= 0 || disableInteraction) {
            return;
        }
        if (GetChildNodeIndex(gesture.pickObject) < 0) {
            return;
        }
        fingerIndex = gesture.fingerIndex;
        dragDirSteps = 0;
        Vector3 pos = GetTouchPos(gesture.startPosition);
        int child_index = GetClosestChildNodeIndex(pos);
        CreateSegment(child_index);
    }

    /// <summary>
    /// Only samples that moved more than dragTolerance from lastTouchPos are processed. A node can
    /// attach in two ways: by corner snapping on fast turns, or by the raycast against the circle
    /// layer.
    /// </summary>
    private void On_Drag(Gesture gesture) {
        if (fingerIndex != gesture.fingerIndex || disableInteraction) {
            return;
        }
        Vector3 pos = GetTouchPos(gesture.position);
        pos.z = 0;
        Vector3 new_drag_dir = pos - lastTouchPos;
        new_drag_dir.z = 0;
        float new_magnitude = new_drag_dir.magnitude;
        if(new_magnitude > dragTolerance) {
            
            UpdateActiveSegment(pos);

            // Speed is the distance since the previous frame divided by deltaTime; for example, 2
            // units in 0.02 s gives 100, above the default 70.
            float drag_speed = (pos - lastTouchPosImmediate).magnitude / Time.deltaTime;
            new_drag_dir = new_drag_dir / new_magnitude;
            // Corner snapping only starts after four steps above the tolerance and at speeds above
            // dragTurnToleranceSpeed. Slow or short drags rely only on the raycast below.
            if(dragDirSteps > 3 && drag_speed > dragTurnToleranceSpeed) {
                int closest_node = GetClosestChildNodeIndex(pos, dragTurnAttachMaxProximity);
                float tolerance_degrees;
                if(closestChildDistance < dragTurnAttachCloseProximity) {
                    tolerance_degrees = dragTurnToleranceDegreesClose;
                }
                else {
                    tolerance_degrees = dragTurnToleranceDegrees;
                }
                // The dot product of two unit vectors is the cosine of the turn. With a 45 degree
                // tolerance the threshold is about 0.707, so a 60 degree turn (0.5) snaps.
                // closest_node is -1 when nothing is in range, and CreateSegment rejects it.
                float new_delta_angle = Vector3.Dot(new_drag_dir, lastDragDir);
                if(new_delta_angle < Mathf.Cos(Mathf.Deg2Rad * tolerance_degrees)) {
                    CreateSegment(closest_node);
                }
            }
            // Casts from the raw screen position; any node collider hit attaches at any speed,
            // while the center or other hits give an index that CreateSegment rejects.
            Ray r1 = EasyTouch.GetCamera().ScreenPointToRay(new Vector3(gesture.position.x,gesture.position.y,0));
            RaycastHit hit;
            if (Physics.Raycast(r1, out hit, 10000, (int)Constants.Instance.SpellCircleLayerMask)) {
                GameObject child_node_go = hit.collider.gameObject;
                int child_index = GetChildNodeIndex(child_node_go);
                CreateSegment(child_index);
            }

            lastDragDir = new_drag_dir;
            lastTouchPos = pos;
            dragDirSteps++;
        }
        lastTouchPosImmediate = pos;
    }

    /// <summary>
    /// The end point attaches to the nearest node with the default, very large tolerance, and the
    /// drawing then ends. Frozen segments survive because ClearShape gets false.
    /// </summary>
    private void On_DragEnd(Gesture gesture) {
        if (fingerIndex != gesture.fingerIndex || disableInteraction) {
            return;
        }
        Vector3 pos = GetTouchPos(gesture.position);
        int child_index = GetClosestChildNodeIndex(pos);
        CreateSegment(child_index);
        ClearShape(false);
    }

    /// <summary>
    /// Ignored while the object is inactive in the hierarchy. Pausing disables input and ends any
    /// drawing in progress.
    /// </summary>
    public void OnPause(bool pause) {
        if (this.gameObject.activeInHierarchy) {
            disableInteraction = pause;
            if(pause) {
                ClearShape(false);
            }
        }
    }

    // Flash Hint
    public GameObject flashHintPrefab;
    /// <summary>
    /// flashHintTimer counts down in Update; the hint fires once when it drops below zero.
    /// </summary>
    private FlashHint flashHint;
    public bool flashHintEnabled;
    public float flashHintDelay = 5f;
    private float flashHintTimer;
    public Vector3 flashHintCircleOffset = new Vector3(0f, 2f, -1.5f);
    /// <summary>
    /// Scratch shape shared by HintNextChildIndex and BonusLifeSegmentCreate, which each copy
    /// spellShape into it before solving.
    /// </summary>
    private SpellShape solveSpellShape = new SpellShape();

    // Blocking
    public bool blockingEnabled;
    /// <summary>
    /// Receives the current segment count, the starting panel and the node position each time a red
    /// drawing accepts a node.
    /// </summary>
    public delegate void BlockCallbackDelegate(int vertexId, int panelId, Vector3 startPosition);
    public event BlockCallbackDelegate OnBlocking;

    // Shock hint
    public GameObject shockHintPrefab;
    public bool shockHintEnabled;
    public float shockHintDelay = 1f;
    private float shockHintTimer;
    /// <summary>
    /// Width of the beam sprite that ShockHintActivate draws between the ends of the hinted
    /// segment.
    /// </summary>
    public float shockHintWidth = 2f;

    // Frozen Segment
    public GameObject frozenSegmentPrefab;
    /// <summary>
    /// GrowingSegment objects for blue drawings. Once grown, they survive a failed attempt and
    /// protect their segments.
    /// </summary>
    private List<GameObject> frozenSegments;
    public bool frozenSegmentEnabled = true;
    public float frozenSegmentDuration = 2f;
    public float frozenSegmentOffsetZ = -1f;
    private bool HasFrozenSegments { get { return frozenSegments.Count > 0; } }

    // Bonus Life
    public GameObject bonusLifeSegmentPrefab;
    private List<GameObject> bonusLifeSegments;
    private SpellShape bonusLifeSpellShape;
    /// <summary>
    /// Counts green segments in the current drawing; the bonus-life chain keeps growing segments
    /// while fewer exist than this count.
    /// </summary>
    private float bonusLifeTargetSegmentCount;
    public bool bonusLifeEnabled = true;
    public float bonusLifeDuration = 3f;

    // Show Active Node on Gem
    private bool showActiveNodeOnSpellGemEnabled;

    // Spell gem remaining time
    private int spellGemCountdownTimerResetSegmentCount = -1;
    /// <summary>
    /// Caps the segment count saved at a countdown reset (spellGemCountdownTimerResetSegmentCount,
    /// -1 meaning the next node resets), so long drawings keep resetting the timer.
    /// </summary>
    public int spellGemCountdownTimerResetSegmentMax = 4;
    /// <summary>
    /// Set on the first node and cleared by DrawSegmentsFinish; it gates OnDrawingEnded.
    /// </summary>
    private bool drawingStarted = false;

    /// <summary>
    /// Only red drawings restart the flash hint delay; each new node also hides a hint already on
    /// screen.
    /// </summary>
    private void FlashHintStart() {
        if(drawColorId == MagicColor.Red) {
            flashHintTimer = flashHintDelay;
            if (flashHint != null) {
                flashHint.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Does nothing while a mistake is pending. The hint circle is placed at flashHintCircleOffset
    /// in the target node's local space and aims at the node.
    /// </summary>
    public void FlashHintActivate() {
        if (wrongNodeReported) {
            return;
        }
        if(flashHint == null) {
            flashHint = Singleton<GameManager>.Instance.InstantiateDynamic(flashHintPrefab).GetComponent<FlashHint>();
        }
        int child_index = HintNextChildIndex();
        if(child_index >= 0) {
            Matrix4x4 m = childNodes[child_index].transform.localToWorldMatrix;
            Vector3 circle_position = m.MultiplyPoint3x4(flashHintCircleOffset);
            Vector3 target = childNodePositions[child_index];

            Vector3 delta = target - circle_position; 
            flashHint.Activate(circle_position, delta, lastTouchPos);
        }
    }

    /// <summary>
    /// Uses SpellShape.SolveShape on a copy of the drawn shape to find the next node. With no
    /// drawing, it tries start-colored nodes from index 1 upward, then node 0, and returns the
    /// begin of the first solved segment. While drawing, it returns the end of the first solved
    /// segment past those drawn; for example, with 2 drawn it reads segment index 2. Returns -1
    /// when nothing is found or the target is empty.
    /// </summary>
    private int HintNextChildIndex() {
        int child_index = -1;
        SpellShape solve_shape = spellGem.SpellShape;
        if(solve_shape.SegmentCount == 0) {
            return child_index;
        }
        solveSpellShape.CopyFrom(spellShape);

        bool segment_found = false;
        bool first_child_node = (lastChildIndex == -1);

        if(first_child_node) {
            for (int i = 1; i < spellShape.vertexIdCount; i++) {
                if(startMagicColorId == childNodeColors[i]) {
                    segment_found = solveSpellShape.SolveShape(solve_shape, i, false);
                    if(segment_found) {
                        break;
                    }
                }
            }
            if(!segment_found && startMagicColorId == childNodeColors[0]) {
                segment_found = solveSpellShape.SolveShape(solve_shape, 0, false);
            }
            if(segment_found && solveSpellShape.SegmentCount > 0) {
                child_index = solveSpellShape.GetSegment(0).begin;
            }
        }
        else {
            segment_found = solveSpellShape.SolveShape(solve_shape, lastChildIndex, false);
            if(segment_found && solveSpellShape.SegmentCount > spellShape.SegmentCount) {
                int last_index = spellShape.SegmentCount;
                child_index = solveSpellShape.GetSegment(last_index).end;
            }
        }

        return child_index;
    }

    /// <summary>
    /// Hides any visible flash hint and stops its countdown.
    /// </summary>
    private void FlashHintEnd() {
        if(flashHint != null) {
            flashHint.SetActive(false);
        }
        flashHintTimer = 0f;
    }

    /// <summary>
    /// Red only. The vertex id passed on is the drawn segment count at that moment: 0 on the first
    /// node, 1 after the first segment.
    /// </summary>
    private void BlockStart(int childIndex) {
        if(drawColorId == MagicColor.Red) {
            int panel_start = panelStart;
            int vertex_id  = spellShape.SegmentCount;
            Vector3 start_position = childNodePositions[childIndex];
            if(OnBlocking != null) {
                OnBlocking(vertex_id, panel_start, start_position);
            }
        }
    }

    /// <summary>
    /// Yellow only, and only when the timer is idle, so later nodes do not postpone a pending hint.
    /// </summary>
    private void ShockHintStart() {
        if(drawColorId == MagicColor.Yellow && shockHintTimer == 0f) {
            shockHintTimer = shockHintDelay;
        }

    }

    /// <summary>
    /// Tries up to 20 random target segments to find one not yet drawn; if every try hits a drawn
    /// segment, the last one picked is used. The timer is rearmed at the end, so the beam repeats
    /// every shockHintDelay until ShockHintEnd.
    /// </summary>
    private void ShockHintActivate() {
        SpellShapeSegment shape_start = new SpellShapeSegment();
        int max_try = 20;
        for (int j = 0; j < max_try; j++) {
            int range = UnityEngine.Random.Range(0, spellGem.SpellShape.SegmentCount);
            shape_start = spellGem.SpellShape.GetSegment(range);
            if(!spellShape.HasSegment(shape_start)) {
                break;
            }
        }
        Vector3 startPos = childNodePositions[shape_start.begin];
        Vector3 endPos = childNodePositions[shape_start.end];
        Color col = Constants.Instance.GetMagicColor(MagicColor.Yellow);
        tk2dAnimatedSprite sprite = SpriteBase.CreateAnimSprite(shockHintPrefab, "QuickBeamA", Vector3.zero, Quaternion.identity, 1.0f, col);
        SpriteBase.SetEndPoints(sprite, startPos, endPos, flashHintCircleOffset.z, 0.0f, true, shockHintWidth);
        shockHintTimer = shockHintDelay;
    }

    private void ShockHintEnd() {
        shockHintTimer = 0;
    }

    /// <summary>
    /// Blue only. Starts freezing the segment just drawn, as long as the frozen count stays below
    /// the drawn segment count.
    /// </summary>
    private void FrozenSegmentStart(SpellShapeSegment segment) {
        if(drawColorId == MagicColor.Blue) {
            if(frozenSegments.Count < spellShape.SegmentCount) {
                GameObject fs_instance = Singleton<GameManager>.Instance.InstantiateDynamic(frozenSegmentPrefab);
                GrowingSegment gs_comp = fs_instance.GetComponent<GrowingSegment>();
                Vector3 offset = new Vector3(0f, 0f, frozenSegmentOffsetZ);
                gs_comp.StartGrowth(segment, childNodePositions[segment.begin] + offset, childNodePositions[segment.end] + offset, frozenSegmentDuration, OnFrozen); 
                frozenSegments.Add(gs_comp.gameObject);
            }
        }
    }

    private void OnFrozen(GrowingSegment growingSegment) {
    }

    /// <summary>
    /// Drawing over a frozen segment destroys the first matching frozen object.
    /// </summary>
    private void FrozenSegmentRemove(SpellShapeSegment segment) {
        for (int i = 0; i < frozenSegments.Count; i++) {
            GrowingSegment gseg = frozenSegments[i].GetComponent<GrowingSegment>();
            if(gseg.Segment.IsEqual(segment)) {
                Debug.Log("Removing Frozen Segment : " + segment);
                GameManager.Destroy(frozenSegments[i]);
                frozenSegments.RemoveAt(i);
                break;
            }
        }
    }

    // Remove any frozen segments but keep the shape
    private void ClearFrozenSegments(bool clearAll) {
        // With clearAll, every frozen object is destroyed.
        if(clearAll) {
            for (int i = 0; i < frozenSegments.Count; i++) {
                GameManager.Destroy(frozenSegments[i]);
            }
            frozenSegments.Clear();
        }
        else {
            for (int i = 0; i < frozenSegments.Count; i++) {
                GrowingSegment gseg = frozenSegments[i].GetComponent<GrowingSegment>();
                if(gseg.IsGrown) {
                    spellShape.AddSegment(gseg.Segment.begin, gseg.Segment.end);
                }
                else {
                    // remove growing
                    GameManager.Destroy(frozenSegments[i]);
                    frozenSegments.RemoveAt(i);
                    // Steps back after RemoveAt so the item that shifted into slot i is not
                    // skipped.
                    i--;
                }
            }
        }
    }

    /// <summary>
    /// Green only. Each green segment raises the target by one, and a new bonus segment starts only
    /// when none is growing, so they grow one at a time.
    /// </summary>
    private void BonusLifeSegmentStart() {
        if(drawColorId == MagicColor.Green) {
            bonusLifeTargetSegmentCount += 1f;
            if(!BonusLifeIsGrowing()) {
                BonusLifeSegmentCreate();
            }
        }
    }

    /// <summary>
    /// True while any bonus-life segment has not finished growing.
    /// </summary>
    private bool BonusLifeIsGrowing() {
        bool growing = false;
        for (int i = 0; i < bonusLifeSegments.Count; i++) {
            GrowingSegment gs_comp = bonusLifeSegments[i].GetComponent<GrowingSegment>();
            if(!gs_comp.IsGrown) {
                growing = true;
                break;
            }
        }
        return growing;
    }

    /// <summary>
    /// Drawing over a bonus-life segment removes it from bonusLifeSpellShape and destroys its
    /// visual.
    /// </summary>
    private void BonusLifeSegmentRemove(SpellShapeSegment segment) {
        bonusLifeSpellShape.RemoveSegment(bonusLifeSpellShape.FindSegment(segment));
        for (int i = 0; i < bonusLifeSegments.Count; i++) {
            GrowingSegment gseg = bonusLifeSegments[i].GetComponent<GrowingSegment>();
            if(gseg.Segment.IsEqual(segment)) {
                GameManager.Destroy(bonusLifeSegments[i]);
                bonusLifeSegments.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Solves the target from the drawn segments plus the bonus ones to pick the next missing
    /// segment. It first attaches at the end of the newest bonus segments, then at the begin of
    /// drawn segments that are not bonus ones. Example: 2 drawn plus 1 bonus gives new_index 3; if
    /// the target has 3 segments, nothing is created.
    /// </summary>
    private void BonusLifeSegmentCreate() {
        solveSpellShape.CopyFrom(spellShape);
        solveSpellShape.AddShape(bonusLifeSpellShape);
        int new_index = solveSpellShape.SegmentCount;
        bool create_segment = false;
        SpellShape solve_shape = spellGem.SpellShape;
        if(new_index >= solve_shape.SegmentCount) {
            return;
        }
        SpellShapeSegment new_segment = new SpellShapeSegment(0, 0, false);
        if(bonusLifeSegments.Count > 0) {
            for (int i = bonusLifeSpellShape.SegmentCount - 1; i >= 0; i--) {
                SpellShapeSegment bonus_life_segment = bonusLifeSpellShape.GetSegment(i);
                int attach_index = bonus_life_segment.end;
                create_segment = solveSpellShape.SolveShape(solve_shape, attach_index, true);
                if(create_segment) {
                    new_segment = solveSpellShape.GetSegment(new_index);
                    break;
                }
            }
        }
        if(!create_segment) {
            for (int i = 0; i < spellShape.SegmentCount; i++) {
                SpellShapeSegment shape_segment = spellShape.GetSegment(i);
                if(!bonusLifeSpellShape.HasSegment(shape_segment)) {
                    int attach_index = shape_segment.begin;
                    create_segment = solveSpellShape.SolveShape(solve_shape, attach_index, true);
                    if(create_segment) {
                        new_segment = solveSpellShape.GetSegment(new_index);
                        break;
                    }
                }
            }
        }

        if(create_segment) {
            GameObject fs_instance = Singleton<GameManager>.Instance.InstantiateDynamic(bonusLifeSegmentPrefab);
            GrowingSegment gs_comp = fs_instance.GetComponent<GrowingSegment>();
            Vector3 offset = new Vector3(0f, 0f, frozenSegmentOffsetZ);
            gs_comp.StartGrowth(new_segment, childNodePositions[new_segment.begin] + offset, childNodePositions[new_segment.end] + offset, bonusLifeDuration, OnBonusLifeGrown); 
            bonusLifeSegments.Add(gs_comp.gameObject);
            bonusLifeSpellShape.AddSegment(new_segment);
        }
    }

    /// <summary>
    /// A grown bonus segment becomes a real drawn segment and can complete the shape. Example:
    /// after 2 green segments the target is 2, so when the first has grown (count 1) a second is
    /// started.
    /// </summary>
    private void OnBonusLifeGrown(GrowingSegment growingSegment) {
        AddShapeSegment(growingSegment.Segment);
        if(IsShapeComplete()) {
            return;
        }
        if(bonusLifeSegments.Count < bonusLifeTargetSegmentCount) {
            BonusLifeSegmentCreate();
        }
    }

    /// <summary>
    /// Destroys all bonus visuals and resets the bonus shape and target count.
    /// </summary>
    private void BonusLifeSegmentsClear() {
        for (int i = 0; i < bonusLifeSegments.Count; i++) {
            GameManager.Destroy(bonusLifeSegments[i]);
        }
        bonusLifeSegments.Clear();
        bonusLifeSpellShape.Clear();
        bonusLifeTargetSegmentCount = 0f;
    }

    /// <summary>
    /// The parameter spellShape hides the field; the given shape is checked for any vertex in an
    /// active panel, and a vertex count that differs from the node count logs an error and returns
    /// false.
    /// </summary>
    public bool ShapeHasActivePanelVertex(SpellShape spellShape) {
        bool [] vertexMask = spellShape.GetVertexMask();
        if(vertexMask.Length != childPanel.Length) {
            Debug.LogError("Mismatch vertex counts");
            return false;
        }
        bool found_active_node = false;
        for (int i = 0; i < vertexMask.Length; i++) {
            if(vertexMask[i] && panelsActive[childPanel[i]]) {
                found_active_node = true;
                break;
            }
        }
        return found_active_node;
    }

    public bool HasActivePanel() {
        for (int i = 0; i < panelsActive.Length; i++) {
            if(panelsActive[i]) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Counts directly from panelsActive on every call.
    /// </summary>
    public int ActivePanelCount() {
        int active_panels = 0;
        for (int i = 0; i < panelsActive.Length; i++) {
            if(panelsActive[i]) {
                active_panels++;
            }
        }
        return active_panels;
    }

    public bool IsPanelActive(int index) {
        if(index < 0 || index >= panelsActive.Length) {
            return false;
        }
        return panelsActive[index];
    }

    /// <summary>
    /// Out-of-range indices are ignored; node colors are recomputed after the change.
    /// </summary>
    public void SetPanelActive(int index, bool active) {
        if(index < 0 || index >= panelsActive.Length) {
            return;
        }
        panelsActive[index] = active;
        UpdateChildNodeColors();
    }

    /// <summary>
    /// Every panel with that color is changed, and node colors are recomputed.
    /// </summary>
    public void SetPanelActive(MagicColor magicColor, bool active) {
        for (int i = 0; i < panelsActive.Length; i++) {
            if(panelMagicColors[i] == magicColor) {
                panelsActive[i] = active;
            }
        }
        UpdateChildNodeColors();
    }

    /// <summary>
    /// Turning the display on shows the current node on the gem (-1 when not drawing) and boosts
    /// the gem's lines and flare.
    /// </summary>
    public void ShowActiveNodeOnSpellGem(bool show) {
        showActiveNodeOnSpellGemEnabled = show;
        if(spellGem != null) {
            if(show) {
                spellGem.BoostLinesAndFlare();
                spellGem.ShowActiveVertex(lastChildIndex, -1);
            }
            else {
                spellGem.HideActiveVertex();
            }
        }
    }

    /// <summary>
    /// Public and guarded by isStarted so accessors and SetActive can run it early. Every array
    /// here must exist before any gesture, Update or public method touches the circle.
    /// </summary>
    public void Start() {
        if(isStarted) {
            return;
        }
        effects = Singleton<MagicEffectsController>.Instance;

        disableInteraction = false;
        spellShape = new SpellShape();
        segments = new List<Transform>();
        frozenSegments = new List<GameObject>();
        bonusLifeSegments = new List<GameObject>();
        bonusLifeSpellShape = new SpellShape();

        // The child order under "Nodes" defines the vertex ids.
        Transform t_nodes = transform.Find("Nodes");
        childNodes = new GameObject[t_nodes.childCount];
        int child_node_index = 0;
        foreach (Transform t_child in t_nodes) {
            childNodes[child_node_index] = t_child.Find("CircleTouch").gameObject;
            child_node_index++;
        }

        Transform t_panels_root = transform.Find("OuterPanels");
        int panel_count = t_panels_root.childCount;
        outerPanelSprites = new tk2dSprite[panel_count];
        int panel_index = 0;
        foreach (Transform t in t_panels_root) {
            outerPanelSprites[panel_index] = t.Find("MagicOuter").GetComponent<tk2dSprite>();
            panel_index++;
        }
        if(panelMagicColors.Length != outerPanelSprites.Length) {
            Debug.LogError("Mismatched panel Magic Colors count with panel count. Only " + panelMagicColors.Length + " colors specified.");
        }

        // Arcs are expected in node order, one per node.
        Transform t_arcs_root = transform.Find("ArcsSpriteBatch/Arcs");
        int arc_count = t_arcs_root.childCount;
        if(arc_count != childNodes.Length) {
            Debug.LogError("Mismatched arc count with child Node count. Only " + arc_count + " arcs found");
        }
        arcOuterSprites = new tk2dSprite[arc_count];
        arcInnerSprites = new tk2dSprite[arc_count];
        int arc_index = 0;
        foreach (Transform t in t_arcs_root) {
            arcOuterSprites[arc_index] = t.Find("ArcOuter").GetComponent<tk2dSprite>();
            arcInnerSprites[arc_index] = t.Find("ArcInner").GetComponent<tk2dSprite>();
            arc_index++;
        }

        Transform t_arcs_text_root = transform.Find("ArcsSpriteBatch/ArcsText");
        int arc_text_count = t_arcs_text_root.childCount;
        arcTextSprites = new tk2dSprite[arc_text_count];
        arcTextTransforms = new Transform[arc_text_count];
        arcTextQuats = new Quaternion[arc_text_count];
        int arc_text_index = 0;
        foreach (Transform t in t_arcs_text_root) {
            arcTextSprites[arc_text_index] = t.Find("SpellText").GetComponent<tk2dSprite>();
            arcTextTransforms[arc_text_index] = t;
            arcTextQuats[arc_text_index] = Quaternion.Euler(new Vector3(0f, 0f, UnityEngine.Random.Range(arcTextRotationSpeedMin, arcTextRotationSpeedMax)));
            arc_text_index++;
        }

        // Panel init
        if(panelMagicColors.Length < panel_count) {
            Debug.LogError("panelMagicColors.Length ("+panelMagicColors.Length+") < panelCount ("+panel_count+")");
        }
        panelsActive = new bool[panel_count];
        panelsActiveCount = panel_count;
        for (int i = 0; i < panel_count; i++) {
            panelsActive[i] = true;
        }
        childPanel = new int[childNodes.Length];
        for (int i = 0; i < childNodes.Length; i++) {
            // Splits nodes evenly into panels by index; for example, 12 nodes and 4 panels give 3
            // per panel, and node 7 falls in panel 7 / 3 = 2. This relies on the node count being
            // a multiple of the panel count.
            childPanel[i] = (i / (childNodes.Length / panel_count));

        }

        childNodeColors = new MagicColor[childNodes.Length];
        UpdateChildNodeColors();

        childNodeSprites = new tk2dSprite[childNodes.Length];
        childNodePositions = new Vector3[childNodes.Length];
        activeNodes = new SpellCircleActiveNode[childNodes.Length];
        for (int i = 0; i < childNodes.Length; i++) {
            Transform t_node = childNodes[i].transform.parent;
            childNodeSprites[i] = t_node.GetComponentInChildren<tk2dSprite>();
            childNodeSprites[i].color = Constants.Instance.GetMagicColor(childNodeColors[i]);
            childNodePositions[i] = childNodes[i].transform.position;
            childNodePositions[i].z = 0f;

            // Each glow overlay is spawned at its node, offset by activeNodeZOffset on z.
            GameObject active_node = Singleton<GameManager>.Instance.InstantiateDynamic(activeNodePrefab, childNodePositions[i] + new Vector3(0, 0 ,activeNodeZOffset), Quaternion.identity);
            activeNodes[i] = active_node.GetComponent<SpellCircleActiveNode>();
        }
        spellCenterPosition = spellCenter.transform.position;
        spellCenterPosition.z = 0f;
        // One past the last node index; see GetChildNodeIndex and GetClosestChildNodeIndex.
        spellCenterIndex = childNodes.Length;
        drawLight = Singleton<LightManager>.Instance.SpellLight.transform;

        gemCenterReferenceTransform = transform.Find("GemReference/Center");
        gemSideReferenceTransform = transform.Find("GemReference/Side");
        isStarted = true;
    }

    /// <summary>
    /// Spins the arc text each frame and runs the hint countdowns. The flash hint fires once per
    /// countdown, while the shock hint rearms itself in ShockHintActivate. Also counts down the
    /// warning escalation window.
    /// </summary>
    private void Update() {
        for(int i = 0; i < arcTextSprites.Length; i++) {
            Quaternion new_rot = arcTextTransforms[i].localRotation;
           
            new_rot *= Quaternion.Lerp(Quaternion.identity, arcTextQuats[i], Time.deltaTime);
            arcTextTransforms[i].localRotation = new_rot;
        }

        // Flash hint

        if(flashHintEnabled && flashHintTimer > 0f) {
            flashHintTimer -= Time.deltaTime;
            if(flashHintTimer < 0f) {
                FlashHintActivate();
            }
        }

        // Shock hint

        if(shockHintEnabled && shockHintTimer > 0f) {
            shockHintTimer -= Time.deltaTime;
            if(shockHintTimer < 0f) {
                ShockHintActivate();
            }
        }
        if(nodeWarningChildIndexTimer > 0f) {
            nodeWarningChildIndexTimer -= Time.deltaTime;
        }
    }
}
