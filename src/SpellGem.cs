/*
 * Drives one spell gem on an eight-point ring: it draws shape segments as GemLine objects, places
 * dots and marker symbols, runs a countdown ring and can act as a tap button. The state field, set
 * by the Set…Stage methods, decides what touch handling and the per-frame Update do. spellShape
 * and displayShape start as one shared instance; the implicit rotate, reflect, swap and remove
 * calls split them through UncoupleSpellShape, so displayShape shows the transformed shape while
 * spellShape keeps the original, and IsTransformed joins them again once they match. CreateLines
 * and CreateSymbols rebuild the visuals from displayShape, and SpellGemTimes events, wired in
 * Awake, add or remove lines as a drawing is recorded, undone or played back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class SpellGem : MonoBehaviourBase {
    /// <summary>
    /// Created in Awake before its events are wired to the handlers below, and ticked once per
    /// frame by Update whatever the state.
    /// </summary>
    private SpellGemTimes _spellGemTimes;

    public GameObject segmentPrefab;
    /// <summary>
    /// Lines in creation order; ClearLastLine relies on that order to undo only the newest segment.
    /// </summary>
    private List<GemLine> gemLines;

    private State state;

    /// <summary>
    /// Set only by LostGem. Once set, arc flares turn black, BoostLinesAndFlare skips the caustic
    /// and a running CreateDotsAnim stops after its next pause.
    /// </summary>
    private bool isBlack;

    public GameObject progressCirclePrefab;
    private ProgressCircle progressCircle;
    /// <summary>
    /// The ring stays empty until the remaining fraction of the countdown drops below this value;
    /// at 0.5 it fills only during the second half and then drains to zero.
    /// </summary>
    public float countdownTimerShowFraction = 0.5f;
    private float countdownDuration;
    private float countdownTimer;
    private Action countdownCallback;

    public float[] countdownWarnings;
    /// <summary>
    /// Remaining time, in seconds, at which the next warning sound plays;
    /// UpdateCountdownWarningTime recomputes it after each warning.
    /// </summary>
    private float countdownWarningNextTime;

    private SpellShape spellShape;
    private SpellShape displayShape;
    /// <summary>
    /// Copy of displayShape taken just before each implicit transform; IsTransformed uses it to
    /// notice when the newest transform changed nothing.
    /// </summary>
    private SpellShape lastDisplayShape;

    public float radius = 7;
    public float segmentOffsetZ = -0.3f;

    public float arrowScale = 1;

    public Color symbolColor = Color.yellow;
    private MagicColor magicColor;
    public MagicColor defaultMagicColor;
    public float defaultTotalTime;


    private const int pointCount = 8;
    /// <summary>
    /// Net count of implicit rotations with its sign flipped; CreateSymbols draws one arrow per
    /// unit and IsTransformed zeroes it when the shape returns to the original.
    /// </summary>
    private int rotatedVerts;
    /// <summary>
    /// One flag per ReflectDirection value, toggled on each reflection, so two reflections on the
    /// same axis cancel and no flip arrow is drawn.
    /// </summary>
    private bool[] reflectedAxes = new bool[2];

    /// <summary>
    /// Every object made by CreateSymbol, including the active-vertex marker and its eye icon;
    /// ClearSymbols destroys or drops them.
    /// </summary>
    private List<GameObject> symbols;
    /// <summary>
    /// Looping tweens on symbols; SymbolTweenersStart kills them so no tween keeps moving a
    /// destroyed object.
    /// </summary>
    private List<Tweener> symbolTweeners;
    public GameObject arrowPrefab;
    public float arrowOffsetZ = -1;
    public float symbolRingRadius = 9;
    public float arrowAnimTime = 0.8f;
    public float symbolStackOffsetY = -10;

    private bool doHideWhileDrawing;

    public Mesh fireMesh;
    public Mesh lifeMesh;
    public Mesh electricMesh;
    public Mesh iceMesh;
    public Mesh ashMesh;

    public MeshFilter borderMeshFilter;
    /// <summary>
    /// Read once in Awake from the performance settings; SetGemVisible shows the border mesh only
    /// when this is true.
    /// </summary>
    private bool borderMeshVisible;
    public tk2dSprite baseSprite;
    public tk2dSprite sheenSprite;

    /// <summary>
    /// Gates CausticUpdate in Update, so the per-frame caustic flicker costs nothing while the
    /// caustic is hidden.
    /// </summary>
    private bool causticVisible;

    public Color baseDrawColor;
    public Color neutralGemLineColor;

    public float boostGlowWidthMultiplier = 4;
    public float boostDuration = 1;

    public float dimLinesDuration = 0.25f;
    public float fadeInLinesDuration = 1;

    public GameObject arcFlarePrefab;
    public int arcFlareCount = 5;
    public float arcFlareEmitRate = 3;
    public float arcFlareOffsetZ = -0.8f;
    public float arcFlareWhiteDuration = 0.5f;

    public string buttonSound = "ButtonBlip";
    public float buttonScale = 1.1f;

    private Action buttonCallback;
    private Vector3 buttonResetScale;

    public float causticBaseOffsetZ = -0.6f;
    public tk2dSprite causticBaseSprite;
    public float causticSourceRadius = 80f;
    public float causticScaleVariation = 0.1f;
    public float causticMaxIntensity = 0.5f;
    public float darkBaseIntensity = 0.2f;
    private Color gemColor;
    /// <summary>
    /// Captured in Awake before any flicker runs; each CausticUpdate scales from this value, so the
    /// random variation never builds up across frames.
    /// </summary>
    private float initialCausticScale;

    /// <summary>
    /// Dots are stored in the order of their logical vertex index, 0 to 7; ShowActiveVertex indexes
    /// this list by mapped vertex and depends on that order.
    /// </summary>
    private List<GameObject> dots;
    public GameObject dotPrefab;
    public float dotRadiusOffset = 1;
    public float dotOffsetZ = -0.3f;
    public float dotIntensity = 0.3f;
    public bool dotAnimate = true;
    public float dotPause = 0.15f;
    public delegate void DotActivateDelegate(int dotIndex);
    /// <summary>
    /// Raised once for each dot as CreateDotsAnim creates it, with its logical index.
    /// </summary>
    public event DotActivateDelegate DotActivated;

    private tk2dSprite activeVertexSprite;
    public float activeVertexLoopTime = 0.5f;
    public float activeVertexMinScale = 0.3f;
    public float activeVertexMaxScale = 1.5f;
    public float activeVertexIntensity = 2;
    public float activeVertexIconY = 10f;

    private float scale;

    public float shootMagicLineWidth = 20;
    public float shootMagicSegmentDelay = 0.12f;
    public GameObject monoMagicSpritePrefab;

    private const int vertexCount = 8;
    /// <summary>
    /// A cycle of vertex ids: in CreateSymbols each entry is drawn moving toward the entry before
    /// it, with the first entry wrapping to the last.
    /// </summary>
    private int[] swapVertices;

    public enum State {
        Wait,
        Draw,
        Button,
        Playback
    }

    public Transform spriteParent;
    private Transform flatSpriteParent;

    public SpellGemTimes spellGemTimes { get { return _spellGemTimes; } }

    public bool IsBlack { get { return isBlack; } }
    public SpellShape DisplayShape { get { return displayShape; } }

    /// <summary>
    /// Assigning a shape puts both fields on the same instance, which IsTransformed treats as
    /// untransformed.
    /// </summary>
    public SpellShape SpellShape {
        get { return spellShape; }
        set {
            spellShape = value;
            displayShape = value;
        }
    }

    /// <summary>
    /// Setting this restyles the whole gem, recoloring meshes, sprites, lines, dots and the marker
    /// through UpdateMagicType.
    /// </summary>
    public MagicColor MagicColor {
        get { return magicColor; }
        set {
            magicColor = value;
            UpdateMagicType();
        }
    }

    public bool DoHideWhileDrawing {
        set { doHideWhileDrawing = value; }
    }

    public Color GemColor {
        get { return gemColor; }
    }

    /// <summary>
    /// True only while the marker exists and is active; HideActiveVertex deactivates it without
    /// destroying it.
    /// </summary>
    public bool ActiveVertexIsOn {
        get {
            return
                activeVertexSprite != null &&
                    activeVertexSprite.gameObject.activeSelf;
      }
    }

    /// <summary>
    /// Timing events are wired before anything else, so a SpellGemTimes event can reach a handler
    /// that needs gemLines only after the list below exists.
    /// </summary>
    void Awake() {
        _spellGemTimes = new SpellGemTimes();
        RegisterSpellGemTimesEvents();

        if (gemLines == null) {
            gemLines = new List<GemLine>();
        }
        gemLines.Clear();

        initialCausticScale = causticBaseSprite.scale.x;
        causticVisible = true;

        // A low-performance setting keeps the border mesh hidden in every later SetGemVisible
        // call.
        borderMeshVisible = SingletonPersistent<Performance>.Instance.settings.spellGemBorder;

        if (symbols == null) {
            symbols = new List<GameObject>();
        }
        symbols.Clear();

        // Creates the empty tween list that CreateSymbols and StartActiveVertexSprite add to.
        SymbolTweenersStart();
    }

    /// <summary>
    /// Touch handlers are attached only while the component is enabled; OnDisable and OnDestroy
    /// detach them again.
    /// </summary>
    void OnEnable() {
        EasyTouch.On_TouchStart += On_TouchStart;
        EasyTouch.On_TouchUp += On_TouchUp;
    }


    void UnsubscribeEvent() {
        EasyTouch.On_TouchStart -= On_TouchStart;
        EasyTouch.On_TouchUp -= On_TouchUp;
    }

    void OnDisable() {
        UnsubscribeEvent();
    }

    void OnDestroy() {
        UnsubscribeEvent();
        gemLines.Clear();
        // Passing false clears the lists and kills the tweens without destroying the symbol
        // objects.
        ClearSymbols(false); // do not delete symbols
    }

    /// <summary>
    /// Acts only in the Button state and only when the touch picked this gem; it saves the current
    /// scale so touch-up can restore it after the press enlarges the gem.
    /// </summary>
    private void On_TouchStart(Gesture gesture) {
        if (state != State.Button || gesture.pickObject != gameObject) {
            return;
        }

        buttonResetScale = transform.localScale;
        transform.localScale = new Vector3(buttonScale, buttonScale, buttonScale);
    }

    private void On_TouchUp(Gesture gesture) {
        if (state != State.Button || gesture.pickObject != gameObject) {
            return;
        }

        // The scale is restored on every touch-up on the gem, even one that the raycast below
        // rejects.
        transform.localScale = buttonResetScale;

        // Raycast to confirm that we're hitting this gameObject
        Ray ray = EasyTouch.GetCamera().ScreenPointToRay(gesture.position);
        RaycastHit hit;
        bool didConfirmHit = false;
        // Casting on the pickable layers checks that the pointer is still over this gem at
        // release, so a press dragged off the gem does not count as a tap.
        if (Physics.Raycast(ray, out hit, float.MaxValue, EasyTouch.instance.pickableLayers)) {
            didConfirmHit = hit.collider.gameObject == gameObject;
        }

        if (didConfirmHit) {
            AudioController.Play(buttonSound);
            if (buttonCallback != null) {
                buttonCallback();
            }
            // This runs after the callback, so the gem ends in Wait and ignores further taps even
            // if the callback changed the stage.
            state = State.Wait;
        }
    }

    public void SetScale(float toScale) {
        this.scale = toScale;
        transform.localScale = new Vector3(scale, scale, scale);
    }

    private void BoostLines() {
        foreach (var line in gemLines) {
            line.Boost(boostGlowWidthMultiplier, boostDuration);
        }
    }

    /// <summary>
    /// The caustic is turned on only for a gem that is not black; the lines glow and arc flares
    /// spread around the ring in both cases.
    /// </summary>
    public void BoostLinesAndFlare() {
        if (!isBlack) {
            SetCausticActive(true);
        }
        BoostLines();
        CreateArcFlares();
    }

    public void GemBoost() {
        // HOTween.From starts the base color at white and tweens it back to its current color over
        // boostDuration.
        HOTween.From(baseSprite, boostDuration, "color", Color.white);
        BoostLines();
    }

    public void DimLines(float lineOpacity) {
        foreach (var line in gemLines) {
            line.Dim(lineOpacity, dimLinesDuration);
        }
    }

    /// <summary>
    /// Undoes one segment by fading it out and removing it; an empty list is left unchanged.
    /// </summary>
    public void ClearLastLine() {
        if (gemLines.Count > 0) {
            gemLines[gemLines.Count - 1].Finish(dimLinesDuration);
            gemLines.RemoveAt(gemLines.Count - 1);
        }
    }

    /// <summary>
    /// When instant is true, each line finishes with zero duration instead of fading over
    /// dimLinesDuration; the list is emptied either way.
    /// </summary>
    public void ClearLines(bool instant) {
        foreach (var line in gemLines) {
            line.Finish(instant ? 0 : dimLinesDuration);
        }
        gemLines.Clear();
    }

    /// <summary>
    /// Besides the lines, only the direction arrows and swap circles are toggled, found by sprite
    /// name; rotation, flip and hidden-shape symbols stay visible.
    /// </summary>
    public void SetLinesVisible(bool visible) {
        foreach (var line in gemLines) {
            line.SetVisible(visible);
        }

        foreach (var symbol in symbols) {
            tk2dSprite sprite = symbol.GetComponent<tk2dSprite>();
            if (sprite != null) {
                if (sprite.CurrentSprite.name == "GemLineDirection" || sprite.CurrentSprite.name == "GemSwapCircle") {
                    symbol.SetActive(visible);
                }
            }
        }
    }

    public void BrightenBase() {
        baseSprite.color = Color.white;
        causticVisible = true;
        causticBaseSprite.gameObject.SetActive(true);
    }

    /// <summary>
    /// Each flare gets a random angle inside its own equal slice; with 5 flares, flare 2 lands
    /// between 360·2/5 = 144° and 360·3/5 = 216°.
    /// </summary>
    private void CreateArcFlares() {
        for (int i = 0; i < arcFlareCount; i++) {
            float angleZ = 360 * (i + UnityEngine.Random.value) / (arcFlareCount);
            EmitArcFlare(angleZ);
        }
    }

    private void EmitArcFlare(float rotationZ) {
        Color baseColor = isBlack ? Color.black : gemColor;
        // Random size factor between 0.9 and 1.1.
        float scale = 1 + 0.1f * UnityEngine.Random.Range(-1f, 1f);
        Quaternion local = Quaternion.Euler(0.0f, 0.0f, rotationZ);
        tk2dAnimatedSprite arcFlare = SpriteBase.CreateAnimSprite(arcFlarePrefab, "GemArcFlareB", Vector3.zero, local, scale, baseColor);
        Transform arcFlareTransform = arcFlare.transform;
        arcFlareTransform.parent = spriteParent;
        arcFlareTransform.localPosition = new Vector3(0, 0, arcFlareOffsetZ);
        arcFlareTransform.localScale = Vector3.one;

        if (!isBlack) {
            // The flare color starts at five times the gem color and tweens back to the gem color,
            // giving a bright flash.
            HOTween.From(arcFlare, arcFlareWhiteDuration, "color", MultiplyColor(5, gemColor));
        }
    }

    /// <summary>
    /// The light look shows the full base, sheen and caustic; the dark look scales the base to
    /// darkBaseIntensity and hides the sheen and caustic.
    /// </summary>
    public void SetPlayState(bool isLight) {
        if (isLight) {
            baseSprite.color = Color.white;
            sheenSprite.gameObject.SetActive(true);
            causticVisible = true;
            causticBaseSprite.gameObject.SetActive(true);
        } else {
            baseSprite.color = MultiplyColor(darkBaseIntensity, Color.white);
            sheenSprite.gameObject.SetActive(false);
            causticVisible = false;
            causticBaseSprite.gameObject.SetActive(false);
        }
    }

    public void SetCausticActive(bool active) {
        this.causticVisible = active;
        causticBaseSprite.gameObject.SetActive(active);
    }

    /// <summary>
    /// Destroys dots and symbols, fades the lines and marks the gem black, which later flares,
    /// boosts and dot animation check.
    /// </summary>
    public void LostGem() {
        ClearSymbols(true);
        ClearLines(false);
        baseSprite.color = Color.black;
        sheenSprite.gameObject.SetActive(false);
        causticVisible = false;
        causticBaseSprite.gameObject.SetActive(false);
        isBlack = true;
    }

    public void SetPlayStage() {
        state = State.Playback;
        GetComponent<Collider>().enabled = false;
        // With no recorded events, playback falls back to the default color and a default star
        // recording, so there is always something to play.
        if (!_spellGemTimes.HasEvents()) {
            this.MagicColor = defaultMagicColor;
            _spellGemTimes.RecordStarEvents(defaultTotalTime, defaultMagicColor);
        }

        SetDrawStage(isBlack);
        borderMeshFilter.gameObject.SetActive(false);
        DimLines(1f);
        SetPlayState(false);
    }

    /// <summary>
    /// The collider is disabled so taps no longer reach this gem, the base takes the draw color and
    /// the caustic is hidden; startNuetral is not read.
    /// </summary>
    public void SetDrawStage(bool startNuetral) {
        state = State.Draw;
        GetComponent<Collider>().enabled = false;
        baseSprite.gameObject.SetActive(true);
        baseSprite.color = baseDrawColor;
        sheenSprite.gameObject.SetActive(true);
        borderMeshFilter.gameObject.SetActive(false);
        causticVisible = false;
        causticBaseSprite.gameObject.SetActive(false);
        if (progressCircle != null) {
            progressCircle.progress = 0;
        }
    }

    public void SetButtonStage(Action onButtonPress) {
        state = State.Button;
        buttonCallback = onButtonPress;
        // The collider must be enabled for the raycast in On_TouchUp to confirm a hit on this gem.
        GetComponent<Collider>().enabled = true;
        if (progressCircle != null) {
            progressCircle.progress = 0;
        }
    }

    public void SetGemVisible(bool visible) {
        causticVisible = visible;
        baseSprite.gameObject.SetActive(visible);
        baseSprite.color = Color.white;
        sheenSprite.gameObject.SetActive(visible);
        // The border mesh appears only when it is requested and the performance setting allows it.
        borderMeshFilter.gameObject.SetActive(visible && borderMeshVisible);
        causticBaseSprite.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Remainder that is never negative: Mod(-1, 3) gives 2, where -1 % 3 gives -1. CreateSymbols
    /// uses it to wrap backward through swapVertices.
    /// </summary>
    private int Mod(int a, int m) {
        var b = a % m;
        return b < 0 ? b + m : b;
    }

    /// <summary>
    /// Builds a cycle of swapCount vertices, either by walking connected segments of displayShape
    /// or by stepping a fixed spacing around the ring. An implicit swap splits the shapes first so
    /// only the displayed shape changes; an explicit swap acts on the shared instance and so
    /// changes spellShape as well.
    /// </summary>
    public void SwapVertices(bool swapVertexBySegment, int swapCount, int swapSpacing, bool isImplicit) {
        if (swapCount < 2) {
            Debug.LogError(String.Format("Must swap at least two vertices, only requested {0}.", swapCount));
            return;
        }

        if (swapVertexBySegment) {
            // First swap a random segment
            swapVertices = new int[swapCount];
            // The integer Random.Range excludes its upper bound, so this picks a valid segment
            // index.
            int randomSegment = UnityEngine.Random.Range(0, displayShape.SegmentCount);
            SpellShapeSegment firstSegment = displayShape.GetSegment(randomSegment);
            swapVertices[0] = firstSegment.begin;
            swapVertices[1] = firstSegment.end;

            if (swapCount > 2) {
                SpellShape nextShape = new SpellShape();
                nextShape.AddSegment(firstSegment);

                int i = 2;
                while (i < swapCount) {
                    int endId = firstSegment.end;
                    // Extends nextShape with a segment of displayShape that continues from the
                    // current end vertex; the new end vertex becomes a candidate for the cycle.
                    bool solved = nextShape.SolveShape(displayShape, endId, true);
                    if (solved) {
                        firstSegment = nextShape.GetSegment(nextShape.SegmentCount - 1);
                        bool isDuplicate = false;
                        for (int j = 0; j < i; j++) {
                            if (swapVertices[j] == firstSegment.end) {
                                isDuplicate = true;
                                break;
                            }
                        }
                        // A duplicate end is skipped without advancing i, and the walk continues
                        // from that segment's end on the next pass.
                        if (!isDuplicate) {
                            swapVertices[i] = firstSegment.end;
                            i++;
                        } else {
                            // could not find a non-duplicate vertex, it is likely we have run out of vertices to use, but that is ok
                            // because we'll just use a smaller swapCount
                        }
                    } else {
                        Debug.LogWarning("Could not find vertices to swap in shape " + displayShape.ToString());
                        break;
                    }
                }

                // What happens if i != swapCount, we'll just recreate into a smaller array
                if (i < swapCount) {
                    int[] temp = new int[i];
                    for (int j = 0; j < i; j++) {
                        temp[j] = swapVertices[j];
                    }
                    swapVertices = temp;
                }
            }
        } else {
            swapVertices = new int[swapCount];
            int pointIndex = UnityEngine.Random.Range(0, displayShape.PointIndexCount);
            int vertex = displayShape.GetVertexFromPointIndex(pointIndex);
            // Random step direction; for example start vertex 1, spacing 2 and sign -1 with
            // swapCount 3 give 1, then the ids OffsetVertexId returns for offsets of -2 and -4
            // from it.
            int sign = (UnityEngine.Random.value < 0.5f ? -1 : 1);

            for (int i = 0; i < swapCount; i++) {
                swapVertices[i] = vertex;
                vertex = displayShape.OffsetVertexId(vertex, sign * swapSpacing);
            }
        }

        if (isImplicit) {
            UncoupleSpellShape();
            displayShape.SwapVertices(swapVertices);
        } else {
            // An explicit swap is still applied after this error is logged, even when the shapes
            // are already split.
            if (displayShape != spellShape) {
                Debug.LogError("Cannot explicitely swap vertices on a shape that has already been decoupled from its displayShape");
            }
            displayShape.SwapVertices(swapVertices);
        }
    }

    /// <summary>
    /// The counter moves opposite to the rotation applied: RotateImplicit(2) leaves rotatedVerts at
    /// -2, so CreateSymbols draws two arrows with direction -1.
    /// </summary>
    public void RotateImplicit(int vertices) {
        UncoupleSpellShape();
        rotatedVerts -= vertices;
        displayShape.Rotate(vertices);
    }

    /// <summary>
    /// Rotates both shapes without recording a mapping, and shifts the stored swap ids by the same
    /// amount so swap circles stay on the same rotated vertices.
    /// </summary>
    public void RotateDisplayAndBase(int vertices) {
        spellShape.RotateWithoutMapping(vertices);
        if (displayShape != spellShape) {
            displayShape.RotateWithoutMapping(vertices);
        }

        if (swapVertices != null) {
            for (int i = 0; i < swapVertices.Length; i++) {
                swapVertices[i] = this.SpellShape.OffsetVertexId(swapVertices[i], vertices);
            }
        }
    }

    public void ReflectImplicit(ReflectDirection direction) {
        UncoupleSpellShape();
        reflectedAxes[(int)direction] = !reflectedAxes[(int)direction];
        displayShape.Reflect(direction);
    }

    public void RemoveSegmentImplicit(int segmentIndex) {
        UncoupleSpellShape();
        displayShape.RemoveSegment(segmentIndex);
    }

    /// <summary>
    /// On the first implicit transform, spellShape becomes a copy that keeps the original shape
    /// while displayShape starts tracking vertex transforms. Every call then snapshots displayShape
    /// before the caller changes it.
    /// </summary>
    private void UncoupleSpellShape() {
        if (spellShape == displayShape) {
            spellShape = new SpellShape(displayShape);
            displayShape.TrackVertexTransforms(true);
        }
        lastDisplayShape = new SpellShape(displayShape);
    }

    /// <summary>
    /// Not a pure query. If the newest transform left the shape as it was, displayShape takes the
    /// snapshot; if displayShape now equals the original, the shapes are joined again and the
    /// rotation and reflection counters reset, so CreateSymbols draws no arrows.
    /// </summary>
    public bool IsTransformed() {
        if (spellShape == displayShape) {
            return false;
        }
        if (lastDisplayShape != null && lastDisplayShape.IsEqual(displayShape)) {
            displayShape = lastDisplayShape;
        }
        if (spellShape.IsEqual(displayShape)) {
            rotatedVerts = 0;
            reflectedAxes[0] = false;
            reflectedAxes[1] = false;

            displayShape = spellShape;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Pure comparison against an outside shape, with none of the side effects of the overload
    /// above.
    /// </summary>
    public bool IsTransformed(SpellShape compareShape) {
        return !compareShape.IsEqual(displayShape);
    }

    void Update() {
        _spellGemTimes.Update();

        switch (state) {
            case State.Draw:
                // The countdown runs only while a progress circle exists and time remains; once
                // the timer drops to zero or below the branch stops, so the callback fires once
                // per countdown.
                if (progressCircle != null && countdownTimer > 0) {
                    // The warning check uses the time before this frame's decrement.
                    if (countdownTimer < countdownWarningNextTime) {
                        AudioController.Play("CountdownWarning");
                        UpdateCountdownWarningTime();
                    }

                    countdownTimer -= Time.deltaTime;
                    // With a 10 s countdown and show fraction 0.5: at 3 s left t is 0.3 and
                    // timerValue 0.6, so the ring shows 0.6; at 7 s left timerValue is 1.4 and the
                    // ring stays empty.
                    float t = countdownTimer / countdownDuration;
                    float timerValue = (1 / countdownTimerShowFraction) * t;
                    progressCircle.progress = Mathf.Clamp01(timerValue);

                    if (timerValue > 1) {
                        progressCircle.progress = 0;
                    } else if (timerValue <= 0) {
                        progressCircle.progress = 0;
                        if (countdownCallback != null) {
                            countdownCallback();
                        }
                    }
                }
                break;
            case State.Button:
                // A per-frame chance equal to the rate times the frame time gives about
                // arcFlareEmitRate flares per second; at rate 3 and 60 fps the chance is 0.05 per
                // frame.
                if (UnityEngine.Random.value < (arcFlareEmitRate * Time.deltaTime)) {
                    EmitArcFlare(360 * UnityEngine.Random.value);
                }
                break;
            case State.Playback:
                break;
        }

        if (causticVisible) {
            CausticUpdate();
        }
    }

    /// <summary>
    /// Warnings are in beats, turned into seconds by 60 / BPM, and summed outward from zero; the
    /// result is the largest sum still below the remaining time. At 120 BPM (0.5 s per beat) with
    /// warnings {2, 2, 4} and 2.5 s left, the sums are 0.999, 1.999 and 3.999, so the next warning
    /// plays at 1.999 s.
    /// </summary>
    public void UpdateCountdownWarningTime() {
        float prev = -.001f; //super corner case, if you have NO time left still want NO warning
        float baseline = 60 / Singleton<EnvironmentManager>.Instance.MusicBPM;
        for (int i = 0; i < countdownWarnings.Length; i++) {
            float warn = countdownWarnings[i];
            float near = prev + warn * baseline;
            if (countdownTimer > near) {
                prev = near;
            } else {
                break;
            }
        }
        countdownWarningNextTime = prev;
    }

    /// <summary>
    /// Each frame picks a fresh random scale within causticScaleVariation of the initial scale,
    /// giving a flicker, and sets the gem color at a fixed alpha.
    /// </summary>
    private void CausticUpdate() {
        float scale = initialCausticScale * (1 + causticScaleVariation * UnityEngine.Random.Range(-1.0f, 1.0f));
        causticBaseSprite.scale = new Vector3(scale, scale, 1);
        Color c = gemColor;
        c.a = causticMaxIntensity;
        causticBaseSprite.color = c;
    }

    // semantic transform

    public void CreateSymbols() {
        // Called for its side effects: it may join the shapes again and reset the rotation and
        // reflection counters before they are read below.
        IsTransformed();

        // Each stacked indicator below the ring moves the next one down by symbolStackOffsetY.
        float symbolStackOffset = 0;

        if (rotatedVerts != 0) {
            int verts = Mathf.Abs(rotatedVerts);
            float directionSign = (rotatedVerts > 0 ? 1 : -1);
            for (int i = 0; i < verts; i++) {
                // Arrows step one vertex apart around the ring; with 8 vertex ids and rotatedVerts
                // -2 they sit at 180° and 225°, and xDirection -1 mirrors them.
                float angle = 180 - directionSign * (i * 360 / displayShape.vertexIdCount);
                CreateSymbol(new Vector3(0, 0, arrowOffsetZ), angle, directionSign, "GemArrowRotate");
            }
            symbolStackOffset += symbolStackOffsetY;
        }

        for (int i = 0; i < 2; i++) {
            if (reflectedAxes[i]) {
                float angle;
                float directionSign;

                if (i == (int)ReflectDirection.Horizontal) {
                    angle = -90;
                    directionSign = 0;
                } else {
                    angle = -180;
                    // For the vertical flip, the value passed as y is the current stack offset, so
                    // its arrow stacks with the other indicators; the horizontal one stays at y 0.
                    directionSign = symbolStackOffset;
                    symbolStackOffset += symbolStackOffsetY;
                }

                CreateSymbol(new Vector3(0, directionSign, arrowOffsetZ), angle, 1, "GemArrowFlip");
            }
        }

        // Removed segments
        if (displayShape.SegmentCount != spellShape.SegmentCount) {
            Vector3 pos = new Vector3(0, -symbolRingRadius + symbolStackOffset, arrowOffsetZ);
            CreateSymbol(pos, 0f, 1f, "GemHiddenSegment");
            symbolStackOffset += symbolStackOffsetY;
        }        	

		if (doHideWhileDrawing) {
			Vector3 pos = new Vector3 (0, -symbolRingRadius + symbolStackOffset, arrowOffsetZ);
			CreateSymbol (pos, 0f, 1f, "GemHiddenShape");
			symbolStackOffset += symbolStackOffsetY;
		}

        // Directionality of a segment
        for (int i = 0; i < displayShape.SegmentCount; i++) {
            SpellShapeSegment segment = displayShape.GetSegment(i);
            if (segment.directional) {
                Vector3 begin = GetSegmentLocalPosition(segment.begin) + new Vector3(0, 0, arrowOffsetZ);
                Vector3 end = GetSegmentLocalPosition(segment.end);
                Vector3 lineDir = end - begin;

                // Subtracting 90° turns a sprite that points along +y so it faces along the line.
                float angle = Mathf.Rad2Deg * Mathf.Atan2(lineDir.y, lineDir.x) - 90;
                tk2dSprite sprite = CreateSymbol(begin, angle, 1, "GemLineDirection");
                end.z = sprite.transform.localPosition.z;
                // Each arrow slides from the segment start to its end and restarts, forever, until
                // SymbolTweenersStart kills the tween.
                Tweener tweener = HOTween.To(sprite.transform, arrowAnimTime, new TweenParms()
                                            .Prop("localPosition", end)
                                            .Loops(-1, LoopType.Restart)
                                            .Ease(EaseType.Linear));

                symbolTweeners.Add(tweener);
            }
        }

        // swap circles
        if (swapVertices != null) {
            for (int i = 0; i < swapVertices.Length; i++) {
                int id1 = swapVertices[i];
                // Mod wraps the indices: for swapVertices {2, 5, 7}, the circle at 2 moves toward
                // 7 while turning to face 5.
                int id2 = swapVertices[Mod(i - 1, swapVertices.Length)];
                int id3 = swapVertices[Mod(i - 2, swapVertices.Length)];

                // % 8 maps vertex ids at or above 8 onto the eight ring positions.
                Vector3 thisVertex = GetDotLocalPosition(id1 % 8) + new Vector3(0, 0, dotOffsetZ);
                Vector3 targetVertex = GetDotLocalPosition(id2 % 8);
                Vector3 behindVertex = GetDotLocalPosition(id3 % 8);

                Vector3 firstDir = targetVertex - thisVertex;
                float firstAngle = Mathf.Rad2Deg * Mathf.Atan2(firstDir.y, firstDir.x) - 90;

                Vector3 secondDir = behindVertex - targetVertex;
                float secondAngle = Mathf.Rad2Deg * Mathf.Atan2(secondDir.y, secondDir.x) - 90;

                tk2dSprite sprite = CreateSymbol(thisVertex, firstAngle, 1, "GemSwapCircle");
                targetVertex.z = sprite.transform.localPosition.z;

                Tweener tweener = HOTween.To(sprite.transform, arrowAnimTime, new TweenParms()
                                            .Prop("localPosition", targetVertex)
                                            .Prop("localRotation", Quaternion.Euler(new Vector3(0, 0, secondAngle)))
                                            .Loops(-1, LoopType.Restart)
                                            .Ease(EaseType.EaseInOutCubic));

                symbolTweeners.Add(tweener);
            }
        }
    }

    /// <summary>
    /// Every symbol goes into symbols so ClearSymbols can remove it. The prefab's scale is made
    /// positive and the x sign comes from xDirection, so -1 mirrors the sprite; a small random z
    /// offset is added as well.
    /// </summary>
    private tk2dSprite CreateSymbol(Vector3 localPosition, float angle, float xDirection, string symbolName) {
        GameObject instance = Singleton<GameManager>.Instance.InstantiateDynamic(arrowPrefab);
        symbols.Add(instance);

        Transform t = instance.transform;
        t.parent = spriteParent;
        t.localPosition = localPosition + new Vector3(0, 0, SpriteBase.RandOffsetZ);
        t.localRotation = Quaternion.Euler(new Vector3(0f, 0f, angle));
        t.localScale = Vector3.one;

        tk2dSprite sprite = t.GetComponent<tk2dSprite>();
        sprite.SetSprite(symbolName);

        tk2dSprite prefabSprite = arrowPrefab.GetComponent<tk2dSprite>();
        Vector3 scale = prefabSprite.scale;
        sprite.scale = new Vector3(xDirection * Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
        sprite.color = symbolColor;

        return sprite;
    }

    /// <summary>
    /// CreateSymbols adds to symbols without removing earlier ones; ClearSymbols is what empties
    /// them.
    /// </summary>
    public void UpdateGeometry() {
        CreateLines(true);
        CreateSymbols();
    }

    public void CreateLines(bool doGlowAndAnim) {
        if (gemLines == null) {
            gemLines = new List<GemLine>();
        }

        // Old lines vanish instantly, then one line per displayShape segment is built in the gem
        // color.
        ClearLines(true);

        for (int i = 0; i < displayShape.SegmentCount; i++) {
            SpellShapeSegment segment = displayShape.GetSegment(i);
            CreateLine(doGlowAndAnim, segment, gemColor);
        }
    }

    /// <summary>
    /// Endpoints sit on the line radius; the GemLine receives the segment so ShowActiveVertex can
    /// later match and replay it.
    /// </summary>
    private void CreateLine(bool doGlowAndAnim, SpellShapeSegment segment, Color color) {
        Vector3 begin = GetSegmentLocalPosition(segment.begin);
        Vector3 end = GetSegmentLocalPosition(segment.end);

        GameObject instance = Singleton<GameManager>.Instance.InstantiateDynamic(segmentPrefab);
        GemLine gemLine = instance.GetComponent<GemLine>();
        Transform t = gemLine.transform;
        t.parent = spriteParent;

        t.localScale = Vector3.one;

        gemLine.StartSegment(doGlowAndAnim, begin, end, segmentOffsetZ, color, segment);
        gemLines.Add(gemLine);
    }

    private void UpdateMagicType() {
        gemColor = SingletonPersistent<Constants>.Instance.GetMagicColor(magicColor);

        // Only these five colors change the border mesh and sprites; any other value keeps the
        // previous ones, though the color updates below still apply.
        switch (magicColor) {
            case MagicColor.Red:
                borderMeshFilter.sharedMesh = fireMesh;
                baseSprite.SetSprite("GemFireBase");
                sheenSprite.SetSprite("GemFireSheen");
                break;
            case MagicColor.Green:
                borderMeshFilter.sharedMesh = lifeMesh;
                baseSprite.SetSprite("GemLifeBase");
                sheenSprite.SetSprite("GemLifeSheen");
                break;
            case MagicColor.Yellow:
                borderMeshFilter.sharedMesh = electricMesh;
                baseSprite.SetSprite("GemElectricBase");
                sheenSprite.SetSprite("GemElectricSheen");
                break;
            case MagicColor.Blue:
                borderMeshFilter.sharedMesh = iceMesh;
                baseSprite.SetSprite("GemIceBase");
                sheenSprite.SetSprite("GemIceSheen");
                break;
            case MagicColor.Gray:
                borderMeshFilter.sharedMesh = ashMesh;
                baseSprite.SetSprite("GemAshBase");
                sheenSprite.SetSprite("GemAshSheen");
                break;
        }
        foreach (var line in gemLines) {
            if (line != null) {
                line.SetColor(gemColor);
            }
        }

        // Dots use the gem color scaled by dotIntensity, matching CreateDotsAnim.
        Color dotColor = MultiplyColor(dotIntensity, gemColor);
        if (dots != null) {
            foreach (var dot in dots) {
                if (dot != null) {
                    dot.GetComponent<GemDot>().SetColor(dotColor);
                }
            }
        }

        if (activeVertexSprite != null) {
            // The marker takes the gem colour at the same intensity on every call.
            activeVertexSprite.color = MultiplyColor(activeVertexIntensity, gemColor);
        }
    }

    /// <summary>
    /// Dots are appended, so ShowActiveVertex's lookup by vertex assumes the list was empty
    /// beforehand; ClearSymbols empties it.
    /// </summary>
    public void CreateDots() {
        if (dots == null) {
            dots = new List<GameObject>();
        }
        StartCoroutine(CreateDotsAnim());
    }

    IEnumerator CreateDotsAnim() {
        for (int i = 0; i < pointCount; i++) {
            Color dotColor = MultiplyColor(dotIntensity, gemColor);
            Vector3 dotP = GetDotLocalPosition(i);
            // The local ring position is offset by the gem's world position and a random z offset;
            // the dot is then reparented, which in Unity keeps its world position.
            dotP += transform.position + new Vector3(0, 0, dotOffsetZ + SpriteBase.RandOffsetZ);
            GameObject dot = Singleton<GameManager>.Instance.InstantiateDynamic(dotPrefab,
                                                      dotP,
                                                      Quaternion.identity);
            dot.transform.parent = spriteParent;
            dot.transform.localScale = Vector3.one;
            dots.Add(dot);
            GemDot gemDot = dot.GetComponent<GemDot>();
            gemDot.SetColor(dotColor);
            gemDot.Boost();

            if (DotActivated != null) {
                DotActivated(i);
            }

            if (dotAnimate) {
                yield return new WaitForSeconds(dotPause);
                // If the gem is lost during a pause, the remaining dots are not created.
                if (isBlack) {
                    break;
                }
            }
        }
    }

    // Get local position of a vertex as defined by a logical index (0 through pointCount-1).
    // Logical index of zero has point at top of gem, and logical index increases clock-wise.
    private Vector3 GetDotLocalPosition(int vertexIndex) {
        // negative rotation for clockwise increase
        Quaternion rotation = Quaternion.Euler(0, 0, -360f * (vertexIndex / (float)pointCount));

        // Vertex 2 turns (0, 8, 0) by -90°, with radius 7 and offset 1, to (8, 0, 0), the right
        // side of the ring.
        Vector3 seedPoint = new Vector3(0, radius + dotRadiusOffset, 0);

        Vector3 localPoint = rotation * seedPoint;

        return localPoint;
    }

    /// <summary>
    /// Same rotation as GetDotLocalPosition on the bare radius, so line ends sit dotRadiusOffset
    /// inside the dots; vertex 4 gives (0, -7, 0).
    /// </summary>
    private Vector3 GetSegmentLocalPosition(int vertexIndex) {
        // negative rotation for clockwise increase
        Quaternion rotation = Quaternion.Euler(0, 0, -360f * (vertexIndex / (float)pointCount));

        Vector3 seedPoint = new Vector3(0, radius, 0);

        Vector3 localPoint = rotation * seedPoint;

        return localPoint;
    }

    /// <summary>
    /// The first call builds the marker, pulsing back and forth between its minimum and maximum
    /// scale, plus an eye icon; both go into symbols. Later calls only reactivate the marker, until
    /// ClearSymbols drops the reference and the next call builds them again.
    /// </summary>
    private void StartActiveVertexSprite() {
        if (activeVertexSprite == null) {
            activeVertexSprite = CreateSymbol(Vector3.zero, 0, 1, "GemDotCircle");
            activeVertexSprite.color = MultiplyColor(activeVertexIntensity, activeVertexSprite.color);
            Vector3 prefabScale = arrowPrefab.GetComponent<tk2dSprite>().scale;
            activeVertexSprite.scale = prefabScale * activeVertexMinScale;
            Vector3 scale = prefabScale * activeVertexMaxScale;

            Tweener tweener = HOTween.To(activeVertexSprite, activeVertexLoopTime, new TweenParms()
                                        .Prop("scale", scale)
                                        .Loops(-1, LoopType.Yoyo)
                                        .Ease(EaseType.EaseInOutCubic));
            symbolTweeners.Add(tweener);

            CreateSymbol(new Vector3(0, activeVertexIconY, arrowOffsetZ), 0, 1, "GemEye");
        } else {
            activeVertexSprite.gameObject.SetActive(true);
        }
    }

    public void HideActiveVertex() {
        if (activeVertexSprite != null) {
            activeVertexSprite.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A negative vertex hides the marker. Otherwise the vertex is mapped through displayShape to
    /// boost its dot and place the marker; when lastVertex is also given, lines matching the
    /// segment between them glow, flip to the drawn direction if needed and replay.
    /// </summary>
    public void ShowActiveVertex(int vertex, int lastVertex) {
        StartActiveVertexSprite();

        if (vertex >= 0) {
            // Move the sprite
            int mappedVertex = displayShape.GetMappedVertex(vertex);

            // The count check skips the boost while dots are still being created or were never
            // created.
            if (dots != null && dots.Count > mappedVertex) {
                GemDot gemDot = dots[mappedVertex].GetComponent<GemDot>();
                gemDot.Boost();
            }

            activeVertexSprite.transform.localPosition = GetDotLocalPosition(mappedVertex) + new Vector3(0, 0, dotOffsetZ);

            // Find the segment matching vertex and lastVertex, and boost it
            if (lastVertex >= 0) {
                int unmappedVertex = spellShape.GetUnmappedVertex(lastVertex);
                SpellShapeSegment lineToBoost = new SpellShapeSegment(unmappedVertex, mappedVertex, false);
                foreach (GemLine line in gemLines) {
                    if (line.Segment.IsEqual(lineToBoost)) {
                        line.Boost(boostGlowWidthMultiplier, boostDuration);
                        if (line.Segment.IsReverse(lineToBoost)) {
                            line.Reverse();
                        }

                        line.Replay();
                    }
                }
            }
        } else {
            HideActiveVertex();
        }
    }

    /// <summary>
    /// With deleteSymbols false the objects are left in place and only the references are dropped.
    /// The marker reference is always cleared and all symbol tweens killed.
    /// </summary>
    public void ClearSymbols(bool deleteSymbols) {
        if (dots != null) {
            if (deleteSymbols) {
                foreach (var dot in dots) {
                    if (dot != null) {
                        GameManager.Destroy(dot);
                    }
                }
            }
            dots.Clear();
        }

        if (symbols != null) {
            if (deleteSymbols) {
                foreach (var symbol in symbols) {
                    if (symbol != null) {
                        GameManager.Destroy(symbol);
                    }
                }
            }
            symbols.Clear();
        }
        activeVertexSprite = null;

        SymbolTweenersStart();
    }

    /// <summary>
    /// Kills every looping tween before the list is emptied, so none keeps running on a symbol
    /// after its reference is gone.
    /// </summary>
    private void SymbolTweenersStart() {
        if (symbolTweeners == null) {
            symbolTweeners = new List<Tweener>();
        } else {
            foreach (Tweener tweener in symbolTweeners) {
                tweener.Kill();
            }
        }
        symbolTweeners.Clear();
    }

    /// <summary>
    /// Flattening bakes every active tk2dSprite under spriteParent into one static batch on a new
    /// child, then hides spriteParent; inactive sprites and objects without a sprite are left out.
    /// Unflattening destroys the batch and shows the originals again.
    /// </summary>
    public void FlattenSprites(bool flatten) {
        if (flatten) {
            GameObject flatObject = new GameObject("flatSprites");
            flatSpriteParent = flatObject.transform;
            flatSpriteParent.parent = transform;
            flatSpriteParent.localPosition = Vector3.zero;
            flatSpriteParent.localRotation = Quaternion.identity;
            flatSpriteParent.localScale = Vector3.one;
            tk2dStaticSpriteBatcher batcher = flatObject.AddComponent<tk2dStaticSpriteBatcher>();

            int count = spriteParent.childCount;
            tk2dBatchedSprite[] arr = new tk2dBatchedSprite[count];
            int realCount = 0;

            foreach (Transform child in spriteParent) {
                tk2dSprite sprite = child.GetComponent<tk2dSprite>();
                if (sprite != null && sprite.gameObject.activeInHierarchy) {
                    // Build batch sprite data using existing settings
                    tk2dBatchedSprite batchedSprite = new tk2dBatchedSprite();
                    batchedSprite.spriteCollection = sprite.Collection;
                    batchedSprite.spriteId = sprite.spriteId;
                    batchedSprite.color = sprite.color;
                    batchedSprite.baseScale = sprite.scale;

                    // Find relative matrix of sprite so it batches in with other child geom the same way
                    Transform t = sprite.transform;
                    batchedSprite.relativeMatrix.SetTRS(t.localPosition, t.localRotation, t.localScale);

                    arr[realCount] = batchedSprite;
                    realCount++;
                }
            }

            // The scratch array was sized to the child count, so only the realCount filled entries
            // are copied across.
            batcher.batchedSprites = new tk2dBatchedSprite[realCount];
            Array.Copy(arr, 0, batcher.batchedSprites, 0, realCount);
            batcher.SetFlag(tk2dStaticSpriteBatcher.Flags.GenerateCollider, false);
            batcher.Build();
            spriteParent.gameObject.SetActive(false);
        } else {
            if (flatSpriteParent != null) {
                Destroy(flatSpriteParent.gameObject);
                flatSpriteParent = null;
            }
            spriteParent.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Each call adds another subscription; Awake makes the one call.
    /// </summary>
    public void RegisterSpellGemTimesEvents() {
        _spellGemTimes.OnTouchedFirstNode += OnTouchedFirstNode;
        _spellGemTimes.OnConnectedSegment += OnConnectedSegment;
        _spellGemTimes.OnEndedIncorrectDrawing += OnEndedIncorrectDrawing;
        _spellGemTimes.OnEndedCorrectDrawing += OnEndedCorrectDrawing;

        _spellGemTimes.OnUndoTouchedFirstNode += OnUndoTouchedFirstNode;
        _spellGemTimes.OnUndoConnectedSegment += OnUndoConnectedSegment;
        _spellGemTimes.OnUndoEndedIncorrectDrawing += OnUndoEndedIncorrectDrawing;
        _spellGemTimes.OnUndoEndedCorrectDrawing += OnUndoEndedCorrectDrawing;
    }

    public void OnTouchedFirstNode(SpellGemTimesEvent ev) {
	}

    /// <summary>
    /// Drawn lines take the event's recorded color, not the current gem color, and are built
    /// without glow or animation.
    /// </summary>
    public void OnConnectedSegment(SpellGemTimesEvent ev) {
        CreateLine(false, new SpellShapeSegment(ev.lastNodeIndex, ev.nodeIndex, false),
                   SingletonPersistent<Constants>.Instance.GetMagicColor(ev.magicColor));
    }

    public void OnEndedIncorrectDrawing(SpellGemTimesEvent ev) {
        ClearLines(false);
    }

    public void OnEndedCorrectDrawing(SpellGemTimesEvent ev) {
        BoostLinesAndFlare();
    }

    public void OnUndoTouchedFirstNode(SpellGemTimesEvent ev) {
    }

    public void OnUndoConnectedSegment(SpellGemTimesEvent ev) {
        ClearLastLine();
    }

    public void OnUndoEndedIncorrectDrawing(SpellGemTimesEvent ev) {
    }

    public void OnUndoEndedCorrectDrawing(SpellGemTimesEvent ev) {
    }

    /// <summary>
    /// The circle is created once, parented to the gem, and shown empty on every call.
    /// </summary>
    private void InitProgressCircle() {
        if (progressCircle == null) {
            GameObject instance = Singleton<GameManager>.Instance.InstantiateDynamic(progressCirclePrefab);
            progressCircle = instance.GetComponent<ProgressCircle>();
            progressCircle.color = symbolColor;

            Transform t = progressCircle.transform;
            t.parent = transform;
            t.localPosition = Vector3.zero;
            t.localScale = Vector3.one;
        }
        progressCircle.gameObject.SetActive(true);
        progressCircle.progress = 0;
    }

    public void CountdownTimerStart(float duration, System.Action completeCallback) {
        countdownCallback = completeCallback;
        InitProgressCircle();
        countdownDuration = duration;
        countdownTimer = duration;
        // Sets the first warning threshold for the full duration.
        UpdateCountdownWarningTime();
    }

    public void CountdownTimerAddFraction(float fraction) {
        // The added duration is fraction times the current total. With a 10 s countdown and
        // fraction 0.5, 5 s is added to both the total and the remaining time, giving a 15 s total.
        float duration = fraction * countdownDuration;
        countdownDuration += duration;
        countdownTimer += duration;
        // Remaining time has grown, so the next warning threshold is recomputed.
        UpdateCountdownWarningTime();
    }

    /// <summary>
    /// Refills to the current total, including any time added by CountdownTimerAddFraction.
    /// </summary>
    public void CountdownTimerReset() {
        countdownTimer = countdownDuration;
        InitProgressCircle();
        UpdateCountdownWarningTime();
    }

    /// <summary>
    /// A zero timer stops the countdown branch in Update; the circle stays active but empty, and
    /// the callback is dropped so it cannot fire.
    /// </summary>
    public void CountdownTimerStop() {
        if (progressCircle != null) {
            progressCircle.progress = 0;
        }
        countdownDuration = 0;
        countdownTimer = 0;
        countdownCallback = null;
    }

    public void StartPlayback(bool manual) {
        if (manual) {
            _spellGemTimes.StartManualPlayback();
        } else {
            _spellGemTimes.Play();
        }
        // Lines are cleared instantly so the played-back events rebuild them through
        // OnConnectedSegment.
        ClearLines(true);
    }

    public IEnumerator ShootMagicAtTarget(Transform targetTransform) {
        Vector3 endPosition = targetTransform.position;
        // The target is projected onto the gem's z plane so beams run flat across it.
        Vector3 endProjPos = SpriteBase.ProjectPointToPlane(endPosition, transform.position.z);
        // The total delay is split across the lines: 0.12 s over 4 lines waits 0.03 s before each
        // beam.
        float delay = (shootMagicSegmentDelay / gemLines.Count);
        for (int i = 0; i < gemLines.Count; i++) {
            // Each line's position is read before the wait, and the beam then runs from there to
            // the target.
            Vector3 sourcePosition = gemLines[i].transform.position;
            yield return new WaitForSeconds(delay);
            tk2dAnimatedSprite sprite = SpriteBase.CreateAnimSprite(monoMagicSpritePrefab, "QuickBeamA", Vector3.zero, Quaternion.identity, 1.0f, gemColor);
            SpriteBase.SetEndPoints(sprite, sourcePosition, endProjPos, 0.0f, 0.0f, true, shootMagicLineWidth);
        }
    }
}
