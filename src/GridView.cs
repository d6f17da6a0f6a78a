/*
 * Lays out and animates the puzzle grid view. Init sizes cells from the grid canvas and the
 * deepest clue stacks, builds the cell array, clue arrays, separator lines, border, shape view and
 * two selection views, and one frame later the pattern and shape overlays. Rotation turns a fixed
 * set of transforms around the grid centre; RecreateClues then reads the cell array's angle into
 * flags that CorrectRowSeqAndClueMask uses to map model rows, sequences and clue masks onto the
 * display. Tutorial step views live in a dictionary keyed by step id, delayed ones as coroutines
 * until built. End-of-level effects run as coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class GridView : BaseView<GridModel>
{
    /// <summary>
    /// Bit flags combined by RecreateClues, one set per quarter turn of the cell array, and handed
    /// to the clue array and to CorrectRowSeqAndClueMask. None means the grid is shown as modelled;
    /// a 90 degree turn, for example, gives InverseRowsAndCols | InverseRowOrder |
    /// InverseColCluesOrder.
    /// </summary>
    [System.Flags]
    public enum ClueViewInitFlags
    {
        None = 0x0,
        InverseRowsAndCols = 0x1,	//Si Rows ou Col Inverse-> InverseRowsAndCols
        InverseRowOrder = 0x2,		//Row Sequence order
        InverseColOrder = 0x4,		//Col Sequence order
        InverseRowCluesOrder = 0x8,	//Row Clues order
        InverseColCluesOrder = 0x10	//Col Clues order
    }
    /// <summary>
    /// Quarter turn of the grid as derived from the cell array angle in RecreateClues;
    /// ExplodeGridRoutine passes it on to choose the order in which cells are visited. Count is
    /// only the number of values, not an angle.
    /// </summary>
    public enum TurningAngle
    {
        NoRotation,
        Rotation90,
        Rotation180,
        Rotation270,
        Count
    }
    /// <summary>
    /// Chooses the per-cell coroutine and the distance used to stagger cells in ExplodeGridRoutine:
    /// Disperse and Fall measure from the given centre, Wipe from the first visited cell.
    /// </summary>
    public enum ExplodeType
    {
        Disperse,
        Fall,
        Wipe,
        Count
    }
    /// <summary>
    /// Events forwarded unchanged, with their data, to every built tutorial step view through
    /// ManageTuto.
    /// </summary>
    public enum TutoViewEvent
    {
        TouchOn,
        TouchOff,
        ChangeColor,
        ClueEnd
    }
    /// <summary>
    /// Raised by RotateGrid with the angle step it just applied, not with the accumulated angle.
    /// </summary>
    public delegate void RotationAction(float fAngle);

    /// <summary>
    /// Parent for pooled cells; Init creates it under the scene root rather than under this view,
    /// so OnDestroy destroys it explicitly.
    /// </summary>
    public Transform m_tCellsPool;

    CellArrayView m_cellArray;
    ClueColorArrayView m_clueColorsArray;
    RectTransform m_borderTransform;
    FxManagerView m_fxManagerView;
    CellSelectionView m_cellSelectionView;
    CellSelectionView m_cellSelectionViewFx;
    /// <summary>
    /// Separator images, filled by CreateColRowGridMesh and recoloured by UpdateGridMeshColor;
    /// stays null when the context disables separators.
    /// </summary>
    List<Image> m_gridMeshImageList = null;
    /// <summary>
    /// Built tutorial step views and pending delayed builds, both keyed by the step id; an id is
    /// moved from the routine map to the view map when its delay ends.
    /// </summary>
    Dictionary<string, TutoStepView> m_tutoViewsDico;
    Dictionary<string, Coroutine> m_tutoViewsRoutine;
    /// <summary>
    /// Clue currently bounced by HighlightClue(ClueCoordonate); null when none, and left null when
    /// a tutorial view claims that colour.
    /// </summary>
    ClueCoordonate m_highlightedClue;
    GameObject m_goGridBorder;
    GridShapeView m_gridShapeView;
    Material m_matPattern;
    Palette m_palette;
    CanvasGroup m_canvasGroup;
    /// <summary>
    /// Pattern and shape roots are created one frame after Init; m_patternRoot is destroyed and set
    /// to null at the end of BreakPattern.
    /// </summary>
    RectTransform m_patternRoot;
    RectTransform m_shapeRoot;
    /// <summary>
    /// Every cell that carries a pattern, set by CreatePatternElements one frame after Init.
    /// m_cellViewsWithIntactPattern starts as a copy and loses one entry per DamagePattern call, so
    /// a cell is never damaged twice.
    /// </summary>
    CellView[] m_cellViewsWithPattern;
    List<CellView> m_cellViewsWithIntactPattern;
    /// <summary>
    /// Loaded only when at least one cell has a pattern; otherwise null.
    /// </summary>
    Sprite[] m_damagedPatternSprites;
    /// <summary>
    /// Six slots allocated in Awake and filled by PrepareRotateGrid; RotateGrid skips null slots,
    /// and slot 0 is the cell array, whose angle GetRotateGridAngle reports.
    /// </summary>
    Transform[] m_trRotateGridArray;

    public event RotationAction OnRotation;

    /// <summary>
    /// Orders pattern elements by descending world y so BreakPattern visits them top to bottom;
    /// negating the float comparison reverses the default ascending order.
    /// </summary>
    private class PatternTransformComparer : IComparer<RectTransform>
    {
        int IComparer<RectTransform>.Compare(RectTransform operand1, RectTransform operand2)
        {
            return -Comparer<float>.Default.Compare(operand1.position.y, operand2.position.y);
        }
    }

    private enum PatternMaterialId
    {
        LightFX,
        Count
    }
    /// <summary>
    /// Asset array from which CreatePatternElements copies the material at index
    /// PatternMaterialId.LightFX.
    /// </summary>
    private const string ms_patternMaterialAssetArrayName = "Pattern_Material";

    /// <summary>
    /// Rotation flags and quarter turn last computed by RecreateClues; Init resets both to none,
    /// matching an unrotated grid.
    /// </summary>
    private ClueViewInitFlags m_initFlags;
    private TurningAngle m_eTurningAngle;

    /// <summary>
    /// After Init this is the outer top-left corner of the cell grid: the top-left cell centre
    /// moved half a cell left and up, then raised by GRID_CANVAS_POS_Y, the height this view itself
    /// is moved to.
    /// </summary>
    private Vector2 m_GridTopLeftPosition;
    private Vec2i m_vGridModelSize;
    /// <summary>
    /// Deepest clue stack on the left and on top, read from the model in Init; the default of 1
    /// only holds until then.
    /// </summary>
    private int m_nMaxLeftClueCount     = 1;
    private int m_nMaxTopClueCount      = 1;
    private int m_nCellSize;
    /// <summary>
    /// Countdown shared between ExplodeGridRoutine, which sets it to the number of non-hole cells,
    /// and each WipeCellRoutine, which decrements it.
    /// </summary>
    private int m_nLastColorCellCounter;
    /// <summary>
    /// When set through bTutoLockView, IsTutoShowingSomething answers true for every colour, which
    /// stops HighlightClue from bouncing any clue.
    /// </summary>
    private bool m_tutoLocked = false;
    private bool m_bIsVisible = true;
    /// <summary>
    /// Stored in Init before ComputeCellSize runs, because that method reads it to make the
    /// horizontal and vertical sizing equal.
    /// </summary>
    private bool m_bHasOptionTurningGrid;
    /// <summary>
    /// Animator parameter ids hashed once and reused by SetPowerUpReadyToUse and the isRotating
    /// setter.
    /// </summary>
    private static readonly int ms_powerUpReadyToUseCountAnimationInteger = Animator.StringToHash("Count");
    private static readonly int ms_powerUpReadyToUseIsGridRotatingAnimationBoolean = Animator.StringToHash("IsGridRotating");
    private Animator m_powerUpReadyToUseGridAnimator;

// Interfaces
	public CellArrayView cellArray {
		get { return m_cellArray; }
	}
    
    public int cellSize {
		get { return m_nCellSize; }
	}
	public int maxLeftClues {
		get { return m_nMaxLeftClueCount; }
	}
	public int maxTopClues {
		get { return m_nMaxTopClueCount; }
	}

    public CellSelectionView cellSelectionView {
        get { return m_cellSelectionView; }
    }

    public CellSelectionView cellSelectionViewFx {
        get { return m_cellSelectionViewFx; }
    }

	public Vector2 gridTopLeftPos {
		get { return m_GridTopLeftPosition; }
	}

	/// <summary>
	/// Same value as gridTopLeftPos, widened to a Vector3 with z = 0.
	/// </summary>
	public Vector3 gridWorldTopLeftPos {
		get { return m_GridTopLeftPosition; }
	}
    
    public GridShapeView gridShapeView {
        get { return m_gridShapeView; }
    }

    public GameObject gridBorder {
        get { return m_goGridBorder; }
    }

    public GameObject gridShapeBkg
    {
        get { return m_shapeRoot.gameObject; }
    }

    /// <summary>
    /// Corner plus half the grid size, with y going down. With 80-unit cells on a 10 x 8 grid and a
    /// corner at (-400, 300), the centre is (-400 + 400, 300 - 320) = (0, -20).
    /// </summary>
    public Vector2 gridCenter {
        get { return gridTopLeftPos + new Vector2 (cellSize * m_vGridModelSize.x / 2f, -cellSize * m_vGridModelSize.y / 2f); }
    }

    /// <summary>
    /// Cell area without clues: 80-unit cells on a 10 x 8 grid give 800 x 640.
    /// </summary>
    public Vector2 gridSize {
        get { return new Vector2(cellSize * m_vGridModelSize.x, cellSize * m_vGridModelSize.y); }
    }

    public bool bTutoLockView {
		set { m_tutoLocked = value; }
	}

    public bool bIsVisible {
        get { return m_bIsVisible; }
    }

    public FxManagerView fxManagerView {
        get { return m_fxManagerView; }
    }

    public ClueViewInitFlags turningFlags {
        get { return m_initFlags; }
    }

    public TurningAngle turningAngle {
        get { return m_eTurningAngle; }
    }

    /// <summary>
    /// Reads the clue array, so it is valid only after Init has created it.
    /// </summary>
    public byte currentColor {
        get { return m_clueColorsArray.m_nCurrentColor; }
    }

    public Material matPattern {
        get { return m_matPattern; }
    }

    /// <summary>
    /// Valid only once CreatePatternElements has run, one frame after Init; before that the array
    /// is null.
    /// </summary>
    public int nPatternCellCount {
        get { return m_cellViewsWithPattern.Length; }
    }

    /// <summary>
    /// Write-only: forwards the flag to the power-up animator created at the end of Init.
    /// </summary>
    public bool isRotating
    {
        set { m_powerUpReadyToUseGridAnimator.SetBool(ms_powerUpReadyToUseIsGridRotatingAnimationBoolean, value); }
    }

    // Public Methods
	public void Init(GridModel model, Palette palette, ConstantColorPalette constantColors, bool bOptionTurningGrid) {
        // Children are built in a fixed order: clue depths are read before ComputeCellSize, the
        // cell size is known before any child is laid out, and the border exists before
        // CreateShapeElements, which inserts the shape root just after the border's sibling index.
        m_tCellsPool = new GameObject("Cells Pool").transform;
        m_tCellsPool.SetParent(transform.root);
        m_tCellsPool.localScale = Vector3.one;

		// Which clue kinds are shown comes from the tutorial manager; the same value goes to the
		// clue array and to both selection views.
		GameEnums.UsedClues usedClues = lwSingletonMonoBehaviour<GameSingleton>.instance.tutoManager.GetUsedClues();

        int nWidth = GameConstants.GRID_CANVAS_SIZE_X;
        int nHeight = GameConstants.GRID_CANVAS_SIZE_Y;

		// Init FX manager --------------------------------
        GameObject goFxRoot = new GameObject("FX Root");
        goFxRoot.layer = this.gameObject.layer;
        RectTransform rtFxRoot = goFxRoot.AddComponent<RectTransform>();
        rtFxRoot.SetParent(this.transform);
        // Placed GRID_CANVAS_POS_Y below this view's origin, which cancels the upward offset this
        // view receives later in Init, and given this view's size; its sorting is set to the
        // CluesFX layer.
        rtFxRoot.localPosition = Vector3.down * GameConstants.GRID_CANVAS_POS_Y;
        rtFxRoot.localRotation = Quaternion.identity;
        rtFxRoot.localScale = Vector3.one;
        rtFxRoot.sizeDelta = GetComponent<RectTransform>().sizeDelta;
        SelreniaTools.SetSorting(goFxRoot, "CluesFX");

        m_fxManagerView = lwSingletonMonoBehaviour<GameSingleton>.instance.fxManagerView;
        m_fxManagerView.SetFxRoot(goFxRoot);
        // ----------------------------------

        m_vGridModelSize = new Vec2i((int)model.nGridWidth, (int)model.nGridHeight);
        m_tutoViewsDico = new Dictionary<string, TutoStepView>();
        m_tutoViewsRoutine = new Dictionary<string, Coroutine>();
        m_tutoLocked = false;
        m_palette = palette;
        m_bHasOptionTurningGrid = bOptionTurningGrid;    // On Garde la valeur en mémoire

		m_initFlags = ClueViewInitFlags.None;
		m_eTurningAngle = TurningAngle.NoRotation;


        // SetModel comes before any layout; the model is then read for the clue depths that
        // ComputeCellSize and ComputeTopLeftPos both use.
        SetModel(model);

		model.clues.GetMaxColorsDepth(out m_nMaxLeftClueCount, out m_nMaxTopClueCount);

        // Calcul taille cellule
        m_nCellSize		= ComputeCellSize(model, nWidth, nHeight, maxLeftClues, maxTopClues);
        Vector2 topLeftScreenPos = Vector2.zero;
        ComputeTopLeftPos(model, nWidth, nHeight, m_nCellSize, out topLeftScreenPos);
        // With 80-unit cells and a top-left cell centre at (-288, 200), the field becomes the
        // corner (-328, 240); the unshifted centre stays in topLeftScreenPos for the clue array.
        m_GridTopLeftPosition = topLeftScreenPos;

        // Les coordonnées passées à ClueColorArray correspondent au centre du rectangle des indices
        m_GridTopLeftPosition.x -= m_nCellSize * 0.5f;
        m_GridTopLeftPosition.y += m_nCellSize * 0.5f;

        //--------------------------------------------------------------------------------
        // Création des children
        //--------------------------------------------------------------------------------

        m_cellArray			= InitChildren<CellArrayView>("CellArray", gridCenter, new Vector2(m_nCellSize * model.nGridWidth, m_nCellSize * model.nGridHeight));
        // The cell array was centred on gridCenter, which at this point is still computed from the
        // corner before the canvas offset is added, so it lies in this view's local space.
        m_cellArray.Init (this, model.cellArray, palette, constantColors, m_nCellSize);

        // The clue array spans this view's whole rect at its origin and receives the cell-centre
        // position, not the corner.
        m_clueColorsArray	= InitChildren<ClueColorArrayView>("CluesColorsArray", Vector2.zero, GetComponent<RectTransform>().rect.size);
        m_clueColorsArray.Init (model.clues, palette, m_nCellSize, topLeftScreenPos, usedClues, m_initFlags);

        // Separator lines also use the corner before the canvas offset, so they are in local space
        // too; they are skipped entirely when the context disables separators.
        CreateGridMesh(model.nGridWidth, model.nGridHeight, Color.white);

        // Two selection views are built from the same prefab and share the corner; only the last
        // Init argument differs, and both start disabled.
        m_cellSelectionView = Instantiate(lwAssetHolder.GetArrayAssetElement<CellSelectionView>("View", 5)) as CellSelectionView;
        lwTools.SetParent(m_cellSelectionView.transform, transform, new Vector2(0f, 0f), Vector3.one);
        m_cellSelectionView.Init (this, model, m_nCellSize, m_GridTopLeftPosition, usedClues, true);
        m_cellSelectionView.Disable();

        m_cellSelectionViewFx = Instantiate(lwAssetHolder.GetArrayAssetElement<CellSelectionView>("View", 5)) as CellSelectionView;
        lwTools.SetParent(m_cellSelectionViewFx.transform, transform, new Vector2(0f, 0f), Vector3.one);
        m_cellSelectionViewFx.Init (this, model, m_nCellSize, m_GridTopLeftPosition, usedClues, false);
        m_cellSelectionViewFx.Disable();

        // Positionne la grille en haut de l'écran
        RectTransform rt = GetComponent<RectTransform>();
        // Only now is this view resized to the grid canvas and raised to GRID_CANVAS_POS_Y; the
        // corner is raised by the same amount, so from here on gridTopLeftPos and gridCenter
        // include that offset.
        rt.sizeDelta = new Vector2(nWidth, nHeight);
        rt.anchoredPosition = new Vector2(0f, GameConstants.GRID_CANVAS_POS_Y);

        m_GridTopLeftPosition.y += GameConstants.GRID_CANVAS_POS_Y;
        topLeftScreenPos = m_GridTopLeftPosition;
        int nGridWidth = m_nCellSize * m_vGridModelSize.x;
        int nGridHeight = m_nCellSize * m_vGridModelSize.y;

        // Calcul position et taille du Border par rapport à la grille
        Vector3 borderScreenPos = new Vector3(topLeftScreenPos.x + nGridWidth / 2f,
                                              topLeftScreenPos.y - GameConstants.GRID_CANVAS_POS_Y - nGridHeight / 2f,
                                              0f);
        // The border centre is the grid centre brought back to local space by subtracting
        // GRID_CANVAS_POS_Y, drawn 8 units lower; it is 60 units larger than the grid in each
        // dimension, so an 800 x 640 grid gets an 860 x 700 border.
        float fBoderSize = 60f;

        m_goGridBorder = Instantiate(lwAssetHolder.GetArrayAssetElement<GameObject>("View", 7)) as GameObject;
        Vector3 vGridBorderPos = borderScreenPos + Vector3.down * 8f;
        lwTools.SetParent(m_goGridBorder.transform, transform, vGridBorderPos, Vector3.one);
        // First sibling, so every other child of this view draws over the border.
        m_goGridBorder.transform.SetAsFirstSibling();

        m_goGridBorder.GetComponent<RectTransform>().sizeDelta = new Vector2(nGridWidth + fBoderSize, nGridHeight + fBoderSize);

        m_borderTransform = m_goGridBorder.GetComponent<RectTransform>();

        m_gridShapeView = GridShapeView.CreateShapeView(model.cellArray, m_nCellSize);
        m_gridShapeView.transform.SetParent(transform, false);
        m_gridShapeView.transform.localScale = Vector3.one;
        // The shape view is placed at the corner converted back to local space by subtracting this
        // view's local position.
        m_gridShapeView.transform.localPosition = m_GridTopLeftPosition - (Vector2)transform.localPosition;

        // Pattern and shape overlays are built by a coroutine one frame later; until it runs,
        // m_patternRoot, m_shapeRoot and the pattern cell collections are null.
        StartCoroutine(CreateGridElementsRoutine(model, m_cellArray));

        GameObject powerUpReadyToUseGridPrefab = lwAssetHolder.GetArrayAssetElement<GameObject>("View", 22);
        GameObject powerUpReadyToUseGridObject = GameObject.Instantiate(powerUpReadyToUseGridPrefab);
        RectTransform powerUpReadyToUseGridRect = powerUpReadyToUseGridObject.GetComponent<RectTransform>();
        // The power-up overlay lives under the border, so it moves and turns with the border.
        powerUpReadyToUseGridRect.SetParent(m_goGridBorder.transform, false);
        m_powerUpReadyToUseGridAnimator = powerUpReadyToUseGridObject.GetComponent<Animator>();

        // The view starts fully transparent; ShowGridAnimation fades it in.
        m_canvasGroup.alpha = 0f;
    }

    public void RecreateClues(GridModel gridModel)
    {
        // Rebuilds the clues for the cell array's current angle while keeping the selected colour:
        // it is read before the rebuild and reselected afterwards without the end flag.
        GameEnums.UsedClues usedClues = lwSingletonMonoBehaviour<GameSingleton>.instance.tutoManager.GetUsedClues();
        byte currentColor = m_clueColorsArray.m_nCurrentColor;

        RectTransform rectTransform = GetComponent<RectTransform>();
        // Uses the canvas size that Init gave this rect.
        Vector2 gridSize = rectTransform.sizeDelta;
        Vector2 topLeftScreenPos = Vector2.zero;
        Vector3 gridRotation = m_cellArray.transform.localRotation.eulerAngles;

        m_initFlags = ClueViewInitFlags.None;
        m_eTurningAngle = TurningAngle.NoRotation;

        // Angles are matched approximately and then snapped to the exact value; an angle near none
        // of 90, 180 or 270 leaves the flags at None and the rotation as read. At 180 nothing
        // swaps, but both sequence orders and both clue orders are reversed.
        if (Mathf.Approximately(90f, gridRotation.z))
        {
            m_initFlags |= ClueViewInitFlags.InverseRowsAndCols | ClueViewInitFlags.InverseRowOrder | ClueViewInitFlags.InverseColCluesOrder;
            m_eTurningAngle = TurningAngle.Rotation90;
            gridRotation.z = 90f;
        }
        else if (Mathf.Approximately(180f, gridRotation.z))
        {
            m_initFlags |= ClueViewInitFlags.InverseRowOrder | ClueViewInitFlags.InverseColOrder | ClueViewInitFlags.InverseRowCluesOrder | ClueViewInitFlags.InverseColCluesOrder;
            m_eTurningAngle = TurningAngle.Rotation180;
            gridRotation.z = 180f;
        }
        else if (Mathf.Approximately(270f, gridRotation.z))
        {
            m_initFlags |= ClueViewInitFlags.InverseRowsAndCols | ClueViewInitFlags.InverseColOrder | ClueViewInitFlags.InverseRowCluesOrder;
            m_eTurningAngle = TurningAngle.Rotation270;
            gridRotation.z = 270f;
        }

        m_cellArray.transform.localRotation = Quaternion.Euler(gridRotation);

        // For quarter turns the axes are swapped, so the top-left position is computed as if width
        // and height, and the two clue depths, traded places.
        ComputeTopLeftPos(gridModel, (int)gridSize.x, (int)gridSize.y, m_nCellSize, out topLeftScreenPos, ((m_initFlags & ClueViewInitFlags.InverseRowsAndCols) != 0));

        m_clueColorsArray.RecreateClues(gridModel.clues, m_palette, m_nCellSize, topLeftScreenPos, usedClues, m_initFlags);

        // Les coordonnées passées à ClueColorArray correspondent au centre du rectangle des indices
        topLeftScreenPos.x -= m_nCellSize * 0.5f;
        topLeftScreenPos.y += m_nCellSize * 0.5f;

        // The selection views receive the corner rather than the cell centre, as in Init.
        m_cellSelectionView.RecreateClues(topLeftScreenPos);
        m_cellSelectionViewFx.RecreateClues(topLeftScreenPos);

        m_clueColorsArray.SelectColor(currentColor, false);
    }

    public void SetVisible(bool bVisible)
    {
        // The fade runs only on a hidden-to-visible change as tracked by m_bIsVisible; hiding
        // switches objects off at once without fading. The FX root is toggled too, since effects
        // are spawned under it.
        if (bVisible && !m_bIsVisible)
        {
            StartCoroutine(SelreniaTools.FadeCanvasGroupRoutine(m_canvasGroup, 1f, 0f, 0f, 1f));
        }

        m_bIsVisible = bVisible;
        cellArray.gameObject.SetActive(bVisible);
        ShowHideClues(bVisible);
        gridBorder.SetActive(bVisible);
        gridShapeView.gameObject.SetActive(bVisible);
        gridShapeBkg.SetActive(bVisible);
        m_fxManagerView.trFxRoot.gameObject.SetActive(bVisible);
    }

    public void PlaySplashAnim(float fDuration)
    {
        // Does nothing if the shape view was never created.
        if (m_gridShapeView != null)
        {
            m_gridShapeView.PlayAnimation(fDuration);
        }
    }

    private IEnumerator CreateGridElementsRoutine(GridModel model, CellArrayView cellArray)
    {
        // Waits one frame before building the pattern and shape overlays.
        yield return null;

        CreatePatternElements(model, cellArray);
        CreateShapeElements(model, cellArray);
    }

    private T InitChildren<T> (string sName, Vector2 vPos, Vector2 size) where T : MonoBehaviour {
        // Creates a named child on this view's layer with a RectTransform at the given local
        // position and size, then adds and returns component T; SetParent with false keeps the
        // local values rather than world ones.
        GameObject go = new GameObject(sName);
        go.layer = this.gameObject.layer;
        RectTransform rt = go.AddComponent<RectTransform>();
        rt.SetParent(transform, false);
        rt.localPosition = vPos;
        rt.sizeDelta = size;

        return go.AddComponent<T>();
    }

    public void Restart()
    {
        // Re-shows the view at full alpha while blocking input and raycasts, re-enables the clue
        // canvas, and resets cells and every colour's hints.
        gameObject.SetActive(true);

        CanvasGroup cg = GetComponent<CanvasGroup>();
        if (cg != null)
        {
            cg.alpha = 1f;
        }

        cg.interactable = false;
        cg.blocksRaycasts = false;

        if (m_clueColorsArray != null)
        {
            m_clueColorsArray.Restart();
        }

        ShowHideClues(true);
        
        m_cellArray.Restart();
        ResetHints();
    }

    public Vector2 GetCellGridFromPos(Vector2 vViewportPos)
    {
        // Converts a point into grid units, x rightward and y downward from the corner. With
        // 80-unit cells and the corner at (0, 0), the point (120, -40) gives (1.5, 0.5).
        Vector2 v = (new Vector2(vViewportPos.x - m_GridTopLeftPosition.x, m_GridTopLeftPosition.y - vViewportPos.y) / m_nCellSize);

        Vector2 vHalf = new Vector2(m_vGridModelSize.x, m_vGridModelSize.y) * 0.5f;
        Vector2 vInitialVec = v - vHalf;

        // The offset from the grid centre is rotated by the cell array's rotation and shifted
        // back, so a point maps to the model cell under it whatever the quarter turn. On a 10 x 10
        // grid turned 180 degrees, (1.5, 0.5) becomes (-3.5, -4.5), then (3.5, 4.5), then (8.5,
        // 9.5).
        Quaternion rot = m_cellArray.transform.localRotation;
        Vector2 vRotatedVec = rot * vInitialVec;
        Vector2 vFinalVec = vRotatedVec + vHalf;

        return vFinalVec;
    }

    public void SelectColor(byte nColorId, Palette palette, bool bEndColor)
    {
        // The clue array is updated only when it exists, and the separator colour only when a
        // palette is given.
        if (m_clueColorsArray != null)
            m_clueColorsArray.SelectColor(nColorId, bEndColor);

        if (palette != null)
        {
            Color c = palette.GetColor(nColorId);
            UpdateGridMeshColor(SelreniaTools.GetGridMeshColor(c));
        }
    }

    public void FadeOut(float fDuration, bool bDisableAtEnd = true, bool bFadeOnlyShape = false)
    {
        // Starts a coroutine; the faded object is disabled at the end unless bDisableAtEnd is
        // false, and bFadeOnlyShape fades just the shape root.
        StartCoroutine(FadeOutRoutine(fDuration, bDisableAtEnd, bFadeOnlyShape));
    }

    public void PlayGridExplosion(float fDuration, float fDelay, float fExplosionSpeed, Vector3 v3Offet, ExplodeType eType, float fZoomDuration = 0f, float fFadeOutDuration = 0f, bool bShowGlow = false, bool bFadeOnlyShape = false)
    {
        // When a fade is requested the glow lasts as long as the fade; otherwise -1 leaves the
        // glow view's own duration. The fade keeps the object active so the explosion coroutine
        // can finish.
        if (bShowGlow)
        {
            AddGlowOnCells(true, fFadeOutDuration > 0f ? fFadeOutDuration : -1f);
            RandomGlowCellAnimFrame(10);
        }

        if (fFadeOutDuration > 0f)
        {
            FadeOut(fFadeOutDuration, false, bFadeOnlyShape);
        }

        // The explosion coroutine and the end-game sound start in the same frame; any delay is
        // applied inside the coroutine.
        StartCoroutine(ExplodeGridRoutine(fDuration, fDelay, fExplosionSpeed, v3Offet, eType));

        lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayEndGame(SoundManager.EndGame.PlayfieldExplode);
    }

	public void SetHintFinish(byte nColorId, bool bRow, int nSeq, byte nClueMask, int nClueCount, Color c, bool bFinish = true, bool bClueAnimation = true)
    {
        // Arguments arrive in model orientation and are mapped to the displayed row or column,
        // sequence and clue bits before the clue view is told.
        CorrectRowSeqAndClueMask(ref bRow, ref nSeq, ref nClueMask, nClueCount);

        GetClueColorView(nColorId).SetHintFinish(bRow, nSeq, nClueMask, bFinish);
    }

	public void AddMoreBombTurns (List<CellArrayModel.CellModifiedSpecialState> modifList, int nBombTurns) {
		// For each modified cell, spawns a counter prefab at the cell centre showing nBombTurns,
		// on the UI layer with MenuFX sorting order 3, then applies the new special state; an
		// empty list does nothing.
		for (int i = 0, nCount = modifList.Count; i < nCount; i++) {
			CellArrayModel.CellModifiedSpecialState modif = modifList[i];

			CellView cell = m_cellArray.GetCell(modif.nCellId);
			GameObject go = Instantiate(lwAssetHolder.GetArrayAssetElement<GameObject>("Continue", 0)) as GameObject;
			go.transform.SetParent(cell.transform);
			go.transform.localPosition = Vector3.zero;
			go.GetComponentInChildren<TextMeshProUGUI>().text = nBombTurns.ToString();
            go.layer = LayerMask.NameToLayer("UI");
            SelreniaTools.SetSorting(go, "MenuFX", 3);
			cell.SetSpecialState(modif.specialState, modif.data, GameEnums.CellSpecialState.Count);
		}
	}

    public void PlayDrawAnim(int nCellId, Color c, bool bIsInLastColor)
    {
        // The effect position is made relative to the FX root by subtracting the root's position,
        // since the FX manager places effects under that root; the effect size follows the cell
        // size.
        Vector3 v3Pos = (Vector3)m_cellArray.GetCellPosition(nCellId) - m_fxManagerView.trFxRoot.position;
        m_fxManagerView.PlayDrawAnim(v3Pos, m_nCellSize, c, bIsInLastColor);
    }

    public void PlayMissAnim(int nCellId, Color c, bool bInPowerUpSelection)
    {
        Vector3 v3Pos = (Vector3)m_cellArray.GetCellPosition(nCellId) - m_fxManagerView.trFxRoot.position;
        m_fxManagerView.PlayMissAnim(v3Pos, m_nCellSize, c, bInPowerUpSelection);
    }

    public void PlayFeedBackAnim(int nCellId, string sMsg)
    {
        // Uses the cell's world position as is, unlike the draw and miss effects.
        Vector3 vPos = (Vector3)m_cellArray.GetCellWorldPosition(nCellId);
        PlayFeedBackAnim(vPos, sMsg);
    }

    public void PlayFeedBackAnim(Vector3 vPos, string sMsg)
    {
        m_fxManagerView.PlayFeedBackAnim(vPos, sMsg);
    }

    public static float GetReducedCoefForRows(int nClueLen)
    {
        // Scale of one clue relative to a cell, shrinking as stacks get deeper; lengths below 1
        // count as 1. A length of 1 gives 0.7, 3 gives 0.7 / 1.4 = 0.5 and 6 gives 0.35, so a
        // 3-deep band is 1.5 cells wide.
        if (nClueLen < 1)
            nClueLen = 1;

        return (0.7f / (1f + (nClueLen - 1) * 0.2f));
    }

    /// <summary>
    /// Same formula as for rows, used for column clues.
    /// </summary>
    public static float GetReducedCoefForCols(int nClueLen)
    {
        if (nClueLen < 1)
            nClueLen = 1;

        return (0.7f / (1f + (nClueLen - 1) * 0.2f));
    }

    public void AddTutoStepView(ClassicHUD hud, GridModel gridModel, TutoGridStep.TutoGridStepVisualData tutoData, int nColorCount, uint nLenght, Palette palette, float fDelay, LevelController.EventDelegate dlg) {
        // A zero delay builds the step at once; otherwise a coroutine builds it later and is
        // stored under the step id so RemoveTutoStepView can cancel it. Dictionary.Add throws if
        // the same id is already waiting.
        if (fDelay == 0f)
        {
            AddTutoStepView(hud, gridModel, tutoData, nColorCount, nLenght, palette, dlg);
        }
        else
        {
            Coroutine coroutine = StartCoroutine(AddTutoStepViewRoutine(hud, gridModel, tutoData, nColorCount, nLenght, palette, fDelay, dlg));
            m_tutoViewsRoutine.Add(tutoData.m_sId, coroutine);
        }
    }

    private IEnumerator AddTutoStepViewRoutine(ClassicHUD hud, GridModel gridModel, TutoGridStep.TutoGridStepVisualData tutoData, int nColorCount, uint nLenght, Palette palette, float fDelay, LevelController.EventDelegate dlg)
    {
        yield return new WaitForSeconds(fDelay);

        // When the delay ends, the routine removes its own entry before building the view, so the
        // id moves from the pending map to the built map.
        if (m_tutoViewsRoutine.ContainsKey(tutoData.m_sId))
        {
            m_tutoViewsRoutine.Remove(tutoData.m_sId);
        }

        AddTutoStepView(hud, gridModel, tutoData, nColorCount, nLenght, palette, dlg);

        yield return null;
    }

    private void AddTutoStepView(ClassicHUD hud, GridModel gridModel, TutoGridStep.TutoGridStepVisualData tutoData, int nColorCount, uint nLength, Palette palette, LevelController.EventDelegate dlg) {
        // Builds one TutoStepView from the step data section by section: highlights, arrows, block
        // animations, a pending-cell reaction, a finger and forced clues; then stores it by step
        // id, where a duplicate id throws.
        TutoStepView newTutoView = new TutoStepView(nColorCount);

        // Clue Highlight
        if (tutoData.m_highlightList != null) {
            byte nHighlightColorId = 0;
            List<int> cluesId;
            bool bRows      = false;
            int nSeqId      = 0;
            // Count is read on every pass, so BouncingClues entries appended by the ErrorType case
            // below are handled later in this same loop. The appended entries also stay in the
            // step's list, which ResetCluesBounce(list) trims later.
            for (int i = 0; i < tutoData.m_highlightList.Count; i++) {
                switch (tutoData.m_highlightList[i].element) {
                    case TutoGridStep.TutoGridElement.Clue:
                        nHighlightColorId = tutoData.m_highlightList[i].nColorId;
                        cluesId = TutoGridStep.GetCluesIdList (tutoData.m_highlightList[i].sParam, out bRows, out nSeqId);
                        // An entry whose parameter yields a sequence id of -1 is skipped.
                        if (nSeqId != -1)
                            newTutoView.SetClueHighlight(m_fxManagerView, nHighlightColorId, m_nCellSize, m_clueColorsArray.GetSequenceCluesPosition(nHighlightColorId, bRows, nSeqId), bRows, nSeqId, cluesId);
                        break;

                    case TutoGridStep.TutoGridElement.Cells:
                        nHighlightColorId = tutoData.m_highlightList[i].nColorId;
                        newTutoView.SetCellsHighlight(m_fxManagerView, (int)nLength, nHighlightColorId, m_nCellSize, m_cellArray, tutoData.m_highlightList[i].sParam);
                        break;

                    case TutoGridStep.TutoGridElement.BouncingClues:
                        nHighlightColorId = tutoData.m_highlightList[i].nColorId;
                        cluesId = TutoGridStep.GetCluesIdList(tutoData.m_highlightList[i].sParam, out bRows, out nSeqId);
                        if (nSeqId != -1)
                            GetClueColorView(nHighlightColorId).BounceClues(true, bRows, nSeqId, cluesId);
                        break;

                    //récupère l'erreur dans l'error manager puis l'ajoute au système d'affichage
                    case TutoGridStep.TutoGridElement.ErrorType:
                        // An unparseable name falls back to Count and the entry is ignored;
                        // otherwise the error manager's last recorded data for that error kind is
                        // turned into highlights.
                        GameEnums.ErrorType eError = lwParseTools.ParseEnumSafe<GameEnums.ErrorType>(tutoData.m_highlightList[i].sParam, GameEnums.ErrorType.Count);

                        if (eError != GameEnums.ErrorType.Count)
                        {
                            ErrorManager errorManager = lwSingletonMonoBehaviour<GameSingleton>.instance.errorManager;

                            switch (eError)
                            {
                                case GameEnums.ErrorType.RandomWithSolution:
                                    {
                                        ErrorDataTools.RandomWithSolutionErrorData data = errorManager.lastRandomWithSolutionErrorData;

                                        // A row error and a column error each append a
                                        // bouncing-clue entry for the whole sequence, in the form
                                        // "Row:4" or "Col:2".
                                        if (data.bInRow)
                                        {
                                            string param = "Row:" + data.nY;
                                            TutoGridStep.HighlightedObjectData errorInfo = new TutoGridStep.HighlightedObjectData(TutoGridStep.TutoGridElement.BouncingClues, param, data.nColorId);
                                            tutoData.m_highlightList.Add(errorInfo);
                                        }

                                        if (data.bInCol)
                                        {
                                            string param = "Col:" + data.nX;
                                            TutoGridStep.HighlightedObjectData errorInfo = new TutoGridStep.HighlightedObjectData(TutoGridStep.TutoGridElement.BouncingClues, param, data.nColorId);
                                            tutoData.m_highlightList.Add(errorInfo);
                                        }
                                    }
                                    break;
                                case GameEnums.ErrorType.ExtremGrayedClue:
                                    {
                                        ErrorDataTools.ExtremGrayedClueErrorData data = errorManager.lastExtremGrayedClueErrorData;

                                        // The cell range covers the clue's run: clue id 2 of
                                        // length 4 in row 3 gives "Row:3,2-5"; then the clue at
                                        // nClueIdx is set to bounce.
                                        string errorParam = (data.bInRow ? "Row:" : "Col:") + data.nSeqId + "," + data.nClueId + "-" + (data.nClueId + data.nClue - 1);
                                        newTutoView.SetCellsHighlight(m_fxManagerView, (int)nLength, data.nColorId,
                                                                       m_nCellSize, m_cellArray, errorParam);

                                        errorParam = (data.bInRow ? "Row:" : "Col:") + data.nSeqId + "," + data.nClueIdx;
                                        TutoGridStep.HighlightedObjectData newError = new TutoGridStep.HighlightedObjectData(TutoGridStep.TutoGridElement.BouncingClues, errorParam, data.nColorId);
                                        tutoData.m_highlightList.Add(newError);
                                    }
                                    break;

                                case GameEnums.ErrorType.TooFar:
                                    {
                                        ErrorDataTools.TooFarErrorData data = errorManager.lastTooFarErrorData;

                                        // Same cell range as above, but the bounced clue is the
                                        // first one of the sequence, index 0.
                                        string errorParam = (data.bInRow ? "Row:" : "Col:") + data.nSeqId + "," + data.nClueId + "-" + (data.nClueId + data.nClue - 1);
                                        newTutoView.SetCellsHighlight(m_fxManagerView, (int)nLength, data.nColorId,
                                                                       m_nCellSize, m_cellArray, errorParam);

                                        errorParam = (data.bInRow ? "Row:" : "Col:") + data.nSeqId + "," + 0;
                                        TutoGridStep.HighlightedObjectData error = new TutoGridStep.HighlightedObjectData(TutoGridStep.TutoGridElement.BouncingClues, errorParam, data.nColorId);
                                        tutoData.m_highlightList.Add(error);
                                    }
                                    break;

                                case GameEnums.ErrorType.Delta02c:
                                    {
                                        ErrorDataTools.DeltaZeroErrorData data = errorManager.lastDeltaZeroErrorData;

                                        // Two cell ranges on either side of the error cell: start
                                        // 0, error 4 and end 8 in row s give "Row:s,0-3,5-8";
                                        // clues 0 and 1 then bounce.
                                        string errorParam = (data.bInRow ? "Row:" : "Col:") + data.nSeqId + "," + data.nSeqStart + "-" + (data.nErrorId - 1) + "," + (data.nErrorId + 1) + "-" + data.nSeqEnd;
                                        newTutoView.SetCellsHighlight(m_fxManagerView, (int)nLength, data.nColorId,
                                                                       m_nCellSize, m_cellArray, errorParam);

                                        errorParam = (data.bInRow ? "Row:" : "Col:") + data.nSeqId + "," + 0 + "," + 1;
                                        TutoGridStep.HighlightedObjectData error = new TutoGridStep.HighlightedObjectData(TutoGridStep.TutoGridElement.BouncingClues, errorParam, data.nColorId);
                                        tutoData.m_highlightList.Add(error);
                                    }
                                break;

                                case GameEnums.ErrorType.WrongPos1Clue:
                                    {
                                        ErrorDataTools.WrongPos1ClueErrorData data = errorManager.lastWrongPos1ClueErrorData;

                                        // Only the first clue of the sequence bounces; no cells
                                        // are highlighted.
                                        string errorParam = (data.bInRow ? "Row:" : "Col:") + data.nSeqId + "," + 0;
                                        TutoGridStep.HighlightedObjectData error = new TutoGridStep.HighlightedObjectData(TutoGridStep.TutoGridElement.BouncingClues, errorParam, data.nColorId);
                                        tutoData.m_highlightList.Add(error);
                                    }
                                break;
                            }
                        }
                    break;
                }
            }
        }

        // Arrow
        if (tutoData.m_arrowList != null) {
            // A positive length draws a straight arrow from cell fCellId to fCellId + fLength
            // along the sequence; otherwise the arrow joins the cell to the given clue, both ends
            // moved by v2Offset.
            for (int i = 0; i < tutoData.m_arrowList.Count; i++) {
                TutoGridStep.TutoArrowData info = tutoData.m_arrowList[i];

                if (info.fLength > 0f) {
                    newTutoView.SetArrowStraight(m_fxManagerView, info.nColorId, info.bInRow, m_nCellSize,
                                                 m_cellArray.GetCellPosition(info.bInRow, info.nSeqId, (int)nLength, info.fCellId),
                                                 m_cellArray.GetCellPosition(info.bInRow, info.nSeqId, (int)nLength, info.fCellId + info.fLength), info.bInversed);
                }
                else {
                    newTutoView.SetArrow(m_fxManagerView, info.nColorId, info.bInRow, info.nSeqId, m_nCellSize,
                                         m_cellArray.GetCellPosition(info.bInRow, info.nSeqId, (int)nLength, info.fCellId) + info.v2Offset,
                                         (Vector2)m_clueColorsArray.GetSequenceCluePosition((byte)info.nColorId, info.bInRow, info.nSeqId, info.nClueId) + info.v2Offset,
                                         info.nClueId, info.bInversed, info.nSpriteId);
                }
            }
        }

        //block animation
        if (tutoData.m_blockAnimationList != null)
        {
            // When the first entry names an error type, only that entry counts: one animation is
            // built from the error manager's last data for it. Otherwise each entry is animated as
            // given, in its own palette colour.
            int nCount = tutoData.m_blockAnimationList.Count;
            
            if (nCount > 0)
            {
                ErrorManager errorManager = lwSingletonMonoBehaviour<GameSingleton>.instance.errorManager;
                GameEnums.ErrorType eError = tutoData.m_blockAnimationList[0].m_eErrorType;

                if (eError != GameEnums.ErrorType.Count)
                {
                    switch (eError)
                    {
                        case GameEnums.ErrorType.SevPos1Clue:
                        {
                            ErrorDataTools.SevPos1ClueErrorData data = errorManager.lastSevPos1ClueErrorData;
                            // The valid steps are joined with commas, so {1, 3, 4} gives "1,3,4";
                            // the array is read from index 0, so it must hold at least one
                            // element.
                            string sSteps = data.nValidSteps[0].ToString();
                            for (int i = 1; i < data.nValidSteps.Length; i++)
                            {
                                sSteps += "," + data.nValidSteps[i];
                            }
                            TutoGridStep.TutoBlockAnimation block = new TutoGridStep.TutoBlockAnimation(data.bInRow, data.nSeqId, data.nClue, sSteps, (int)data.nColorId);
                            newTutoView.SetBlockAnimation(m_fxManagerView, (int)nLength, m_nCellSize, m_cellArray, block, palette.GetColor(data.nColorId));
                        }
                        break;
                    }
                }
                else
                {
                    for (int i = 0; i < nCount; i++)
                    {
                        newTutoView.SetBlockAnimation(m_fxManagerView, (int)nLength, m_nCellSize, m_cellArray, tutoData.m_blockAnimationList[i], palette.GetColor(tutoData.m_blockAnimationList[i].m_nColorId));
                    }
                }
            }
        }

        // Reaction moyen à l'approche
        if (tutoData.m_pendingCellData != null)
            newTutoView.SetCellPending(m_fxManagerView, gridModel, m_cellArray, (int)nLength, tutoData.m_pendingCellData, m_nCellSize, palette.GetColor(tutoData.m_pendingCellData.m_nColorId), dlg);

        // Finger
        if (tutoData.m_fingerData != null)
            newTutoView.SetFinger(hud, m_fxManagerView, (int)nLength, m_nCellSize, m_cellArray, tutoData.m_fingerData);

        // Force OpnClue
        if (tutoData.m_TutoForceShownClues != null)
        {
            // A finished clue array is shown again and flagged so RevertTutoForceShownClues
            // re-finishes it when the step ends; an unfinished one is left as is and flagged not
            // to be touched. The flag is written on the list item, which that method later reads.
            for (int i = 0; i < tutoData.m_TutoForceShownClues.Count; i++ )
            {
                TutoGridStep.TutoForceShownClue forceShownClue = tutoData.m_TutoForceShownClues[i];
                ClueColorView clueColorView = m_clueColorsArray.m_clueColors[forceShownClue.m_nColor];
                ClueArrayView clueArray = clueColorView.GetClueArrayView(forceShownClue.m_bRow, forceShownClue.m_nSeqId);
                if (clueArray.isFinish)
                {
                    forceShownClue.m_bHideAtLeaving = true;
                    clueArray.SetHintFinish(0, false);
                }
                else
                {
                    forceShownClue.m_bHideAtLeaving = false;
                }
            }
        }

        m_tutoViewsDico.Add(tutoData.m_sId, newTutoView);
    }

    public void RevertTutoForceShownClues(List<TutoGridStep.TutoForceShownClue> shownCluesList)
    {
        // Only items flagged by AddTutoStepView are re-finished; a null list, null items, a
        // missing clue array or a missing clue array view are skipped.
        if (shownCluesList != null && m_clueColorsArray != null)
        {
            for (int i = 0; i < shownCluesList.Count; i++ )
            {
                TutoGridStep.TutoForceShownClue forceShownClue = shownCluesList[i];

                if (forceShownClue != null && forceShownClue.m_bHideAtLeaving)
                {
                    ClueColorView clueColorView = m_clueColorsArray.m_clueColors[forceShownClue.m_nColor];
                    ClueArrayView clueArray = clueColorView.GetClueArrayView(forceShownClue.m_bRow, forceShownClue.m_nSeqId);
                    if (clueArray != null)
                    {
                        clueArray.SetHintFinish(0, true, true);
                    }
                }
            }
        }
    }

    public bool RemoveTutoStepView(string sId) {
        // Cancels a pending delayed build and destroys a built view for the id. It returns true
        // only if a built view was removed, so cancelling a step still waiting for its delay
        // returns false; after OnDestroy both maps are null and the result is false.
        if (m_tutoViewsRoutine != null && m_tutoViewsDico != null)
        {
            Coroutine coroutine;
            if (m_tutoViewsRoutine.TryGetValue(sId, out coroutine))
            {
                StopCoroutine(coroutine);
                m_tutoViewsRoutine.Remove(sId);
            }

            TutoStepView tutoView;
            if (m_tutoViewsDico.TryGetValue(sId, out tutoView)) {
                tutoView.Destroy ();
                m_tutoViewsDico.Remove (sId);

                return true;
            }
        }

        return false;
	}

    public void RemoveAllTutoStepView()
    {
        // Destroys every built step view and stops every pending delayed build, leaving both maps
        // empty.
        if (m_tutoViewsDico != null)
        {
            foreach (KeyValuePair<string, TutoStepView> kv in m_tutoViewsDico)
            {
                kv.Value.Destroy();
            }

            m_tutoViewsDico.Clear();
        }

        if (m_tutoViewsRoutine != null)
        {
            foreach (KeyValuePair<string, Coroutine> kv in m_tutoViewsRoutine)
            {
                StopCoroutine(kv.Value);
            }

            m_tutoViewsRoutine.Clear();
        }
    }

    public ClueColorView GetClueColorView(byte nColorId)
    {
         // Null before Init creates the clue array.
         return m_clueColorsArray != null ? m_clueColorsArray.GetClueColorView(nColorId) : null;
    }

    public void CorrectRowSeqAndClueMask(ref bool bRow, ref int nSeq, ref byte nClueMask, int nClueCount)
    {
        // The displayed kind equals bRow when axes are not swapped and is its opposite when
        // InverseRowsAndCols is set, which RecreateClues does at 90 and 270 degrees.
        bool bCorrectRow = (bRow && ((m_initFlags & ClueViewInitFlags.InverseRowsAndCols) == 0)
            || (!bRow && (m_initFlags & ClueViewInitFlags.InverseRowsAndCols & ClueViewInitFlags.InverseRowsAndCols) > 0));

        int nCorrectSeq = nSeq;
        // The sequence order is reversed according to the displayed kind, while the count comes
        // from the model kind: rows count the grid height, columns the width. At 90 degrees on a
        // 10-wide grid, model column 2 becomes a displayed row, InverseRowOrder is set, and the
        // index becomes 10 - 1 - 2 = 7.
        if ((bCorrectRow && ((m_initFlags & ClueViewInitFlags.InverseRowOrder) > 0))
            || (!bCorrectRow && ((m_initFlags & ClueViewInitFlags.InverseColOrder) > 0)))
        {
            nCorrectSeq = (bRow ? m_vGridModelSize.y : m_vGridModelSize.x) - 1 - nSeq;
        }

        int nCorrectClueMask = nClueMask;
        if ((bCorrectRow && ((m_initFlags & ClueViewInitFlags.InverseRowCluesOrder) > 0))
            || (!bCorrectRow && ((m_initFlags & ClueViewInitFlags.InverseColCluesOrder) > 0)))
        {
            // Reversing the clue order mirrors the lowest nClueCount bits: with 3 clues, 0b001
            // becomes 0b100 and 0b011 becomes 0b110, while bits at or above nClueCount are
            // dropped. The & 0x1F keeps the shift amount between 0 and 31.
            nCorrectClueMask = 0x00;
            for (int i = 0; i < nClueCount; i++)
            {
                if ((nClueMask & 1 << i) > 0)
                {
                    nCorrectClueMask |= 1 << ((nClueCount - 1 - i) & 0x0000001F);
                }
            }
        }

        bRow = bCorrectRow;
        nSeq = nCorrectSeq;
        nClueMask = (byte)nCorrectClueMask;
    }

	public void ResetCluesBounce (byte nColorId, bool bRow, int nSeqId, byte nClueMask, int nClueCount) {
        // After mapping to the displayed orientation, the mask is expanded into clue indices; only
        // bits 0 to 4 are examined, so 0b10010 gives {1, 4}. A zero mask passes null instead of a
        // list.
        CorrectRowSeqAndClueMask(ref bRow, ref nSeqId, ref nClueMask, nClueCount);

        List<int> cluesId = null;
        if (nClueMask != 0)
        {
            cluesId = new List<int>();
            for (int i = 0; i < 5; i++)
            {
                if ((nClueMask & (1 << i)) != 0)
                {
                    cluesId.Add(i);
                }
            }
        }

		GetClueColorView (nColorId).BounceClues (false, bRow, nSeqId, cluesId);
	}

	public void ResetCluesBounce (List<TutoGridStep.HighlightedObjectData> list) {
		// Stops bouncing for every BouncingClues entry, then, when the first entry is an
		// ErrorType, removes every later entry, undoing the entries that AddTutoStepView appended
		// for that error.
		if (list != null) {
			byte nColorId = 0;
			List<int> cluesId;
			bool bRow = false;
			int nSeqId = 0;
			for (int i = 0; i < list.Count; i++) {
				if (list [i].element != TutoGridStep.TutoGridElement.BouncingClues)
					continue;
				nColorId = list [i].nColorId;
				cluesId = TutoGridStep.GetCluesIdList (list [i].sParam, out bRow, out nSeqId);
				if (nSeqId != -1)
					GetClueColorView (nColorId).BounceClues (false, bRow, nSeqId, cluesId);
			}
			while (list.Count > 1 && list [0].element == TutoGridStep.TutoGridElement.ErrorType) {
				list.RemoveAt (1);
			}
		}
	}

    public void ManageTuto(TutoViewEvent viewEvent, object data)
    {
        // Forwards the event and its data to each built step view in dictionary order.
        foreach (KeyValuePair<string, TutoStepView> kv in m_tutoViewsDico)
        {
            TutoStepView tutoStepView = kv.Value;
            tutoStepView.ManageViewEvent(viewEvent, data);
        }
    }

	public bool IsTutoShowingSomething (byte nColorId) {
        // True when the view is locked for the tutorial, whatever the colour; otherwise true only
        // if some step view is highlighting that colour.
        if (m_tutoLocked)
            return true;

        foreach (KeyValuePair<string, TutoStepView> kv in m_tutoViewsDico)
        {
            TutoStepView tutoStepView = kv.Value;

            if (tutoStepView.IsShowingHighlight(nColorId))
            {
                return true;
            }
        }

        return false;
    }

    public ExtrudeStruct GetGridRect()
    {
        // Uses this view's anchored position and size, which after Init are the GRID_CANVAS_POS_Y
        // offset and the full grid canvas; null when no RectTransform is found.
        RectTransform rt = this.gameObject.GetComponent<RectTransform>();

        if (rt != null)
        {
            Vector2 pos = rt.anchoredPosition;
            float w = rt.sizeDelta.x;
            float h = rt.sizeDelta.y;

            return (new ExtrudeStruct(pos, w, h));
        }

        return null;
    }

    public ExtrudeStruct GetCloseGridRect(bool bClues)
    {
        // With bClues the cell area is widened by bands one clue deeper than the deepest stack: a
        // 3-deep stack with 80-unit cells gives (3 + 1) * 0.5 * 80 = 160.
        Vector2 firstCellPos = m_cellArray.GetFirstCellPosition();
        float gridWidth = m_vGridModelSize.x * m_nCellSize;
        float gridHeight = m_vGridModelSize.y * m_nCellSize;
        float rowCluePosOffset = 0;
        float colCluePosOffset = 0;

        if (bClues)
        {
            int nRowMax = maxLeftClues;
            int nColMax = maxTopClues;

            rowCluePosOffset = (nRowMax + 1) * GetReducedCoefForRows(nRowMax) * m_nCellSize;
            colCluePosOffset = (nColMax + 1) * GetReducedCoefForCols(nColMax) * m_nCellSize;

            gridWidth  += rowCluePosOffset;
            gridHeight += colCluePosOffset;
        }
        else
        {
            rowCluePosOffset = m_nCellSize / 2f;
            colCluePosOffset = m_nCellSize / 2f;
        }

        // The position moves from the first cell's position by minus the band plus half the total
        // size. Without clues the band is half a cell: for 10 cells of 80 that is -40 + 400 = 360,
        // which, counted from the first cell's centre, reaches the grid's centre line.
        firstCellPos.x += (-rowCluePosOffset + gridWidth / 2);
        firstCellPos.y += (colCluePosOffset - gridHeight / 2);

        return (new ExtrudeStruct(firstCellPos, gridWidth, gridHeight));
    }

	public ExtrudeStruct GetColRowRect (GridModel model, bool bRow, int nSeqId, float fOffset) {
        // Rect over one row or column together with its clue band, fOffset cells thick. For row 2
        // with 80-unit cells the position moves down 160 from the first cell and the width is the
        // grid plus the band.
        int nRowMax = maxLeftClues;
        int nColMax = maxTopClues;

        float rowCluePosOffset = (nRowMax + 1) * GetReducedCoefForRows(nRowMax) * m_nCellSize;
        float colCluePosOffset = (nColMax + 1) * GetReducedCoefForCols(nColMax) * m_nCellSize;

        Vector2 pos = m_cellArray.GetFirstCellPosition();

		float fWidth	= 0;
		float fHeight	= 0;

		if (bRow) {
			fWidth	= model.nGridWidth * m_nCellSize + rowCluePosOffset;
            fHeight = m_nCellSize * fOffset;

            pos.y -= nSeqId * m_nCellSize;
            pos.x += (-rowCluePosOffset + fWidth / 2);
		} 
		else {
			fWidth	= m_nCellSize * fOffset;
			fHeight	= model.nGridHeight * m_nCellSize + colCluePosOffset;

            pos.x += nSeqId * m_nCellSize;
            pos.y += (colCluePosOffset - fHeight / 2);
        }

        return (new ExtrudeStruct(pos, fWidth, fHeight));
    }

    public ExtrudeStruct GetCluesRect(GridModel model, bool bRow, int nSeqId, float fOffset)
    {
        // Covers only the clue band of one sequence: the band uses the stack depth without the
        // extra clue, plus half a cell, and is centred just left of the first cell for rows or
        // just above it for columns.
        float rowCluePosOffset = m_nMaxLeftClueCount * GetReducedCoefForRows(m_nMaxLeftClueCount) * m_nCellSize;
        float colCluePosOffset = m_nMaxTopClueCount * GetReducedCoefForCols(m_nMaxTopClueCount) * m_nCellSize;

        Vector2 pos = m_cellArray.GetFirstCellPosition();

		float fWidth	= 0;
		float fHeight	= 0;

		if (bRow)
		{
            fWidth = rowCluePosOffset + 0.5f * m_nCellSize;
            fHeight = m_nCellSize * fOffset;

            pos.y -= nSeqId * m_nCellSize;
            pos.x += (-fWidth * 0.5f - m_nCellSize / 2f);
		} 
		else
		{
            fWidth = m_nCellSize * fOffset;
            fHeight = colCluePosOffset + 0.5f * m_nCellSize;
            pos.x += nSeqId * m_nCellSize;
            pos.y += (m_nCellSize / 2f + fHeight * 0.5f);
        }

        return (new ExtrudeStruct(pos, fWidth, fHeight));
    }

    public void ShowAllCluesFrontOfMask(bool bRevert = false)
	{
        // Moves the whole clue array onto the Tutorial sorting layer so it draws above the
        // tutorial mask; reverting puts it back on Clues order 0.
        if (m_clueColorsArray != null)
        {
            if (bRevert)
            {
                SelreniaTools.SetSorting(m_clueColorsArray.gameObject, "Clues", 0);
            }
            else
            {
                SelreniaTools.SetSorting(m_clueColorsArray.gameObject, "Tutorial", 1);
            }
        }
    }

    public void ShowPatternFrontOfMask(bool bRevert = false)
    {
        // Reverting restores Grid order 10, the values CreatePatternElements gives the pattern
        // root; nothing happens before the root exists or after BreakPattern destroyed it.
        if (m_patternRoot != null)
        {
            if (bRevert)
            {
                SelreniaTools.SetSorting(m_patternRoot.gameObject, "Grid", 10);
            }
            else
            {
                SelreniaTools.SetSorting(m_patternRoot.gameObject, "Tutorial", 2);
            }
        }
    }

    public void ShowCluesFrontOfMask (byte nColor, bool bRow, int nSeqId, bool bRevert = false)
	{
        // A negative nSeqId selects every sequence of that colour and kind; reverting removes the
        // sorting override instead of restoring a value.
        if (m_clueColorsArray != null && m_clueColorsArray.m_clueColors != null)
        {
            ClueTableView clueTable = bRow ? m_clueColorsArray.m_clueColors[nColor].rowClue : m_clueColorsArray.m_clueColors[nColor].colClue;
            int nCountRefSeq = clueTable.GetClueCount();

            for (int nIdxSeq = 0; nIdxSeq < nCountRefSeq; nIdxSeq++)
            {
                if (nSeqId == nIdxSeq || nSeqId < 0)
                {
                    if (clueTable.GetClueArray(nIdxSeq) != null)
                    {
                        if (bRevert)
                        {
                            SelreniaTools.RemoveSorting(clueTable.GetClueArray(nIdxSeq).gameObject);
                        }
                        else
                        {
                            SelreniaTools.SetSorting(clueTable.GetClueArray(nIdxSeq).gameObject, "Tutorial", 1);
                        }
                    }
                }
            }
        }
    }

    public void ShowCellsFrontOfMask(List<int> nCellList, bool bRevert = false)
    {
        if (nCellList != null)
        {
            // A null list does nothing.
            for (int nIdx = nCellList.Count, nCell = 0; nCell < nIdx; nCell++)
            {
                ShowCellFrontOfMask(nCellList[nCell], bRevert);
            }
        }
    }

    public void ShowAllCellsFrontOfMask(bool bRevert = false)
    {
        // While all cells are in front of the mask the shape background is hidden; reverting shows
        // it again.
        if (m_cellArray != null)
        {
            for (int nCount = m_cellArray.cellCount, nIdxCell = 0; nIdxCell < nCount; nIdxCell++)
            {
                ShowCellFrontOfMask(nIdxCell, bRevert);
            }
        }

        if (m_shapeRoot != null)
        {
            m_shapeRoot.gameObject.SetActive(bRevert);
        }
    }

	/// <summary>
	/// Regroups the cell's elements before sorting it into the Tutorial layer and splits them again
	/// when reverting; an unknown id only logs a warning.
	/// </summary>
	private void ShowCellFrontOfMask (int nCellId, bool bRevert = false) {
		if (m_cellArray != null) {
			CellView cell = m_cellArray.GetCell(nCellId);
			if (cell != null) {
				if (bRevert) {
                    cell.SplitElements();
					SelreniaTools.RemoveSorting (cell.gameObject);
				} 
				else {
                    cell.RegroupElements(true);
					SelreniaTools.SetSorting (cell.gameObject, "Tutorial", 1);
				}
			} else {
				Debug.LogWarning("ShowCellsFrontOfMask - Invalid cell " + nCellId);
			}
		}
	}

    public void ShowCellSelectionFrontOfMask (bool bRevert = false)
    {
        // Both selection views move together, at Tutorial order 2, one above cells placed at order
        // 1.
        if (m_cellSelectionView != null && m_cellSelectionViewFx != null)
        {
            if (bRevert)
            {
                SelreniaTools.RemoveSorting(m_cellSelectionView.gameObject);
                SelreniaTools.RemoveSorting(m_cellSelectionViewFx.gameObject);
            }
            else
            {
                SelreniaTools.SetSorting(m_cellSelectionView.gameObject, "Tutorial", 2);
                SelreniaTools.SetSorting(m_cellSelectionViewFx.gameObject, "Tutorial", 2);
            }
        }
    }

    public void ShowAllGridFrontOfMask (bool bRevert = false)
    {
        if (bRevert)
        {
            SelreniaTools.RemoveSorting(gameObject);
        }
        else
        {
            SelreniaTools.SetSorting(gameObject, "Tutorial", 1);
        }
    }

    public List<ExtrudeStruct> GetCellsRect(List<int> cellList, float fOffset)
    {
        // One square per cell, fOffset cells wide and centred on the cell position; an empty list
        // gives an empty result.
        List<ExtrudeStruct> list = new List<ExtrudeStruct>();

        for (int i = 0; i < cellList.Count; i++)
        {
            list.Add(new ExtrudeStruct((Vector3)m_cellArray.GetCellPosition(cellList[i]), m_nCellSize * fOffset, m_nCellSize * fOffset));
        }

        return list;
    }

    public void ShowHideClues(bool bShow)
    {
        if (m_clueColorsArray != null)
        {
            // Only the clue canvas is toggled, so clue objects stay active and keep their state.
            Canvas cnv = m_clueColorsArray.GetComponent<Canvas>();
            cnv.enabled = bShow;
        }
    }

	public void PoolClueObjects(){
        if (m_clueColorsArray != null)
        {
            m_clueColorsArray.PoolClueObjects();
        }
	}

    public ClueColorView GetActiveClueColor()
    {
        return m_clueColorsArray.GetActiveClueColor();
    }

    /// <summary>
    /// Identifies one clue by kind, sequence, position in the sequence and colour; isSame compares
    /// all four fields rather than references.
    /// </summary>
    public class ClueCoordonate {
        public bool m_bRow;
        public int m_nSeqId;
        public int m_nClueId;
        public byte m_nColorId;

        public ClueCoordonate(bool bRow, int nSeqId, int nClueId, byte nColorId) {
            m_bRow = bRow;
            m_nSeqId = nSeqId;
            m_nClueId = nClueId;
            m_nColorId = nColorId;
        }

        public bool isSame(ClueCoordonate clue) {
            return (m_bRow == clue.m_bRow &&
                    m_nSeqId == clue.m_nSeqId &&
                    m_nClueId == clue.m_nClueId &&
                    m_nColorId == clue.m_nColorId);
        }
    }

	public void HighlightClue (ClueCoordonate clue) {
		// Eteindre l'ancien et le supprimer
		if (m_highlightedClue != null) {
			// Asking again for the clue already highlighted changes nothing; any other clue, or
			// null, first switches the old one off.
			if (clue != null && m_highlightedClue.isSame (clue))
				return;	//Juste pour etre ok
			HighlightClue (m_highlightedClue, false);
			m_highlightedClue = null;
		}

		// Allumer le nouveau si la case n'est pas libre
		if (clue != null && !IsTutoShowingSomething(clue.m_nColorId)) {
			// The new clue is lit only if the view is unlocked and no tutorial step claims its
			// colour; otherwise nothing stays highlighted.
			m_highlightedClue = clue;
			HighlightClue (m_highlightedClue, true);
		}
	}

	public void HighlightClue (ClueCoordonate clue, bool bHighlight) {
		// Bounces or stops the single clue at m_nClueId; a null clue is ignored.
		if (clue != null) {
            List<int> cluesId = new List<int>();
            cluesId.Add(clue.m_nClueId);
			GetClueColorView(clue.m_nColorId).BounceClues (bHighlight, clue.m_bRow, clue.m_nSeqId, cluesId);
		}
	}

    public void GetCellLineSegment(byte color, bool isRow, int sequenceIndex, out Vector2 firstPosition, out Vector2 lastPosition)
    {
        // The last cell of the sequence: for rows the last column, for columns the last row. On a
        // 10 x 8 grid, row 3 gives cell 9 + 3 * 10 = 39 and column 3 gives 3 + 7 * 10 = 73.
        int lastCellX = isRow ? m_vGridModelSize.x - 1 : sequenceIndex;
        int lastCellY = isRow ? sequenceIndex : m_vGridModelSize.y - 1;
        int lastCellId = lastCellX + lastCellY * m_vGridModelSize.x;
        Vector2 lastCellPosition = m_cellArray.GetCellPosition(lastCellId);
        Vector2 lastCellSize = m_cellArray.GetCellSize(lastCellId);

        ClueColorView clueColorView = GetClueColorView(color);
        ClueTableView clueTable = isRow ? clueColorView.rowClue : clueColorView.colClue;
        ClueArrayView clueArray = clueTable.GetClueArray(sequenceIndex);

        Vector2 firstCluePosition;
        Vector2 firstClueSize;
        // An empty sequence has no clue to measure, so the clue array's own rect is used.
        if (clueArray.nLength == 0)
        {
            RectTransform clueArrayTransform = clueArray.transform as RectTransform;
            firstCluePosition = clueArrayTransform.position;
            firstClueSize = clueArrayTransform.rect.size;
        }
        else
        {
            firstCluePosition = (Vector2)clueArray.GetCluePosition(0);
            firstClueSize = clueArray.GetClueSize(0);
        }

        firstPosition = firstCluePosition;
        // The endpoints are outer edges along the line: the left edge of the first row clue or top
        // edge of the first column clue, and the right or bottom edge of the last cell.
        if (isRow)
        {
            firstPosition.x -= firstClueSize.x * 0.5f;
        }
        else
        {
            firstPosition.y += firstClueSize.y * 0.5f;
        }

        lastPosition = lastCellPosition;
        if (isRow)
        {
            lastPosition.x += lastCellSize.x * 0.5f;
        }
        else
        {
            lastPosition.y -= lastCellSize.y * 0.5f;
        }
    }

    public void SetCompletionRatio(float fRatio)
    {
        m_cellArray.SetCompletionRatio(fRatio);
    }

    public void PrepareRotateGrid(bool bIsCluesIncluded)
    {
        // Must run before RotateGrid, and after the overlays are built one frame after Init, since
        // otherwise the pattern and shape slots hold null and are skipped. The clue array turns
        // with the grid only when bIsCluesIncluded is set.
        m_trRotateGridArray[0] = m_cellArray.transform;
        m_trRotateGridArray[1] = m_borderTransform;
        m_trRotateGridArray[2] = m_gridShapeView.transform;
        m_trRotateGridArray[3] = m_patternRoot;
        m_trRotateGridArray[4] = m_shapeRoot;
        m_trRotateGridArray[5] = bIsCluesIncluded ? m_clueColorsArray.transform : null;
    }

    public void RotateGrid(float fAngle)
    {
        // Each call turns every collected transform by fAngle around gridCenter about the z axis,
        // so successive calls add up; listeners receive the step, not the total.
        for (int nCount = m_trRotateGridArray.Length, i = 0; i < nCount; i++)
        {
            Transform tr = m_trRotateGridArray[i];
            if (tr != null)
            {
                tr.RotateAround(gridCenter, Vector3.forward, fAngle);
            }
        }

        if (OnRotation != null)
        {
            OnRotation(fAngle);
        }
    }

    public float GetRotateGridAngle()
    {
        // Reads slot 0, the cell array, whose angle RecreateClues also reads; Unity reports local
        // Euler angles between 0 and 360.
        return m_trRotateGridArray[0].localEulerAngles.z;
    }

    public float Glow()
    {
        // Glow lasts 0.5 s on each cell, frames are staggered in 10 random 3 x 3 blocks, and all
        // glow is cleared after 0.65 s; that total is returned so callers can wait for it.
        float fGlowDuration = 0.5f;
        float fClearDelay = 0.15f;
        float fTotalDuration = fGlowDuration + fClearDelay;

        AddGlowOnCells(false, fGlowDuration);
        RandomGlowCellAnimFrame(10);
        ClearGlowOnCells(fTotalDuration);

        return fTotalDuration;
    }

    /// <summary>
    /// A one-dimensional span stored as centre and size; each Trunc method clips one end while
    /// keeping the other end fixed.
    /// </summary>
    private struct BorderInfo
    {
        public float position;
        public float size;

        public void TruncMin(float min)
        {
            // Clips the low end to min: centre 10 and size 20 span 0 to 20, and with min 5 the
            // size becomes 15 and the centre 12.5, spanning 5 to 20.
            float diff = min - (position - size * 0.5f);

            if (diff > 0)
            {
                size -= diff;
                position += diff * 0.5f;
            }
        }

        public void TruncMax(float max)
        {
            // Clips the high end to max: centre 10 and size 20 with max 15 give size 15 and centre
            // 7.5, spanning 0 to 15.
            float diff = max - (position + size * 0.5f);

            if (diff < 0)
            {
                size += diff;
                position += diff * 0.5f;
            }
        }
    }

    private CellView [] GetCellAroundMe(int nCellId, bool bIncludeMe = false)
    {
        // Decodes the id as x = id % width and y = id / width, then collects the in-bounds cells
        // of the 3 x 3 block around it. Corner cell 0 on a 10-wide grid gives cells 10, 1 and 11,
        // plus 0 itself when bIncludeMe is set.
        int nPosX = (nCellId % m_vGridModelSize.x);
        int nPosY = (nCellId / m_vGridModelSize.x);

        List<CellView> list = new List<CellView>();
        for (int iX = -1; iX < 2; iX++)
        {
            for (int iY = -1; iY < 2; iY++)
            {
                int n = nPosX + iX + ((nPosY + iY) * m_vGridModelSize.x);

                // The centre is the given cell itself, so it is added without a bounds check.
                if (iX == 0 && iY == 0)
                {
                    if (bIncludeMe)
                    {
                        list.Add(cellArray.GetCell(n));
                    }
                }
                else
                {
                    if ((nPosX + iX >= 0 && nPosX + iX < m_vGridModelSize.x)
                    && (nPosY + iY >= 0 && nPosY + iY < m_vGridModelSize.y))
                    {
                        list.Add(cellArray.GetCell(n));
                    }
                }
            }
        }

        return list.ToArray();
    }

    private IEnumerator FadeOutRoutine(float fDuration, bool bDisableAtEnd = true, bool bFadeOnlyShape = false)
    {
        // Alpha falls linearly from 1 to 0 over fDuration using Time.time, starting at 1 whatever
        // the current alpha; a zero duration skips the loop and sets 0 at once. A CanvasGroup is
        // added if the target has none.
        GameObject go = bFadeOnlyShape ? m_shapeRoot.gameObject : gameObject;
        CanvasGroup cg = go.GetComponent<CanvasGroup>();

        if (cg == null)
        {
            cg = go.AddComponent<CanvasGroup>();
        }

        float fTime = Time.time;
        while (Time.time - fTime < fDuration)
        {
            float fRatio = (Time.time - fTime) / fDuration;
            cg.alpha = 1f - fRatio;
            yield return null;
        }

        cg.alpha = 0f;

        if (bDisableAtEnd)
        {
            go.SetActive(false);
        }
    }

    private IEnumerator ExplodeGridRoutine(float fDuration, float fDelay, float fSpeed, Vector3 v3Offet, ExplodeType eType)
    {
        GameObject goTilesFX = null;
        GameObject goTilesFinalFX = null;
        Animator tilesFxAnim = null;

        // The Disperse effect is spawned before the start delay and switched to its off animation
        // after it, with a second effect spawned then; both are destroyed 2 s after every cell has
        // been started.
        bool bDisperse = (eType == ExplodeType.Disperse);
        if (bDisperse)
        {
            // Ouput fx
            goTilesFX = Instantiate(lwAssetHolder.GetArrayAssetElement<GameObject>("MenuWinLose", 1)) as GameObject;
            tilesFxAnim = goTilesFX.GetComponent<Animator>();
        }

        if (fDelay > 0)
            yield return new WaitForSeconds(fDelay);

        if (bDisperse)
        {
            tilesFxAnim.Play("GridFX_off");
            goTilesFinalFX = Instantiate(lwAssetHolder.GetArrayAssetElement<GameObject>("MenuWinLose", 2)) as GameObject;
        }

        int nCellCount = m_cellArray.cellCount;
        Vector3 v3CenterPos = v3Offet;

        // Init last color counter
        m_nLastColorCellCounter = 0;
        // Counts cells that are not holes before any cell starts, because every WipeCellRoutine
        // decrements this counter once its own delay ends.
        for (int i = 0; i < nCellCount; i++)
        {
            CellView cell = m_cellArray.GetCell(i);
            if (cell.currentViewState != CellView.CellViewState.HOLE)
                ++m_nLastColorCellCounter;
        }

        // Cells are visited in the order GetCellIdWithAngle gives for the current quarter turn;
        // the cell that index 0 maps to is the origin for Wipe distances.
        int nFirstCellId = SelreniaTools.GetCellIdWithAngle(0, m_vGridModelSize.x, m_vGridModelSize.y, turningAngle);
        CellView firstCell = m_cellArray.GetCell(nFirstCellId);

        for (int i = 0; i < nCellCount; i++)
        {
            int nCellId = SelreniaTools.GetCellIdWithAngle(i, m_vGridModelSize.x, m_vGridModelSize.y, turningAngle);
            CellView cell = m_cellArray.GetCell(nCellId);

            if (cell.currentViewState != CellView.CellViewState.HOLE)
            {
                Vector3 v3Pos = cell.transform.localPosition;

                switch (eType)
                {
                    case ExplodeType.Disperse:
                        // Each cell waits distance / (100 * speed), reusing the fDelay parameter
                        // whose first value was already waited. Disperse uses the larger of the x
                        // and y offsets: a cell at (240, -80) from centre (0, 0) with speed 2
                        // waits 1.2 s. Fall uses only the vertical offset, Wipe the straight
                        // distance from the first cell.
                        float fDist = Mathf.Max(Mathf.Abs(v3Pos.x - v3CenterPos.x), Mathf.Abs(v3Pos.y - v3CenterPos.y));
                        fDelay = fDist / (100 * fSpeed);
                        StartCoroutine(DisperseCellRoutine(cell, v3CenterPos, fDuration, fDelay, fSpeed));
                        break;
                    case ExplodeType.Fall:
                        float fVDist = Mathf.Abs(v3Pos.y - v3CenterPos.y);
                        fDelay = fVDist / (100 * fSpeed);
                        StartCoroutine(FallCellRoutine(cell, v3CenterPos, fDuration, fDelay, fSpeed));
                        break;
                    case ExplodeType.Wipe:
                        {
                            float fFirstDist = (v3Pos - firstCell.transform.localPosition).magnitude;
                            fDelay = fFirstDist / (100 * fSpeed);
                            StartCoroutine(WipeCellRoutine(cell, v3CenterPos, fDuration, fDelay, fSpeed));
                        }
                    break;
                }
            }
        }

        if (bDisperse)
        {
            yield return new WaitForSeconds(2);

            Destroy(goTilesFX);
            Destroy(goTilesFinalFX);
        }
    }

    private IEnumerator DisperseCellRoutine(CellView cell, Vector3 v3CenterPos, float fDuration, float fDelay, float fSpeed)
    {
        if (fDelay > 0)
            yield return new WaitForSeconds(fDelay);

        float fTime = Time.time;
        // Moves the parent of the cell's full view, not the cell itself. Each frame it pushes
        // outward along the offset from the centre plus 20 to 50 units of random jitter, scaled by
        // deltaTime * speed; below a squared length of 1000, about 31.6 units, an extra 100 upward
        // is added so cells near the centre still move away.
        Transform trCellFull = cell.m_fullView.transform.parent;
        while (Time.time - fTime < fDuration)
        {
            float fDeltaTime = Time.deltaTime * fSpeed;

            Vector3 v3Pos = trCellFull.localPosition;

            Vector3 v3Diff = v3Pos - v3CenterPos + (Vector3)Random.insideUnitCircle * Random.Range(20f, 50f);
            if (v3Diff.sqrMagnitude < 1000)
                v3Diff += Vector3.up * 100;

            trCellFull.localPosition += v3Diff * fDeltaTime;

            trCellFull.Rotate(Vector3.forward, Random.Range(10f, 20f) * fDeltaTime);

            yield return null;
        }
    }

    private IEnumerator FallCellRoutine(CellView cell, Vector3 v3CenterPos, float fDuration, float fDelay, float fSpeed)
    {
        if (fDelay > 0)
            yield return new WaitForSeconds(fDelay);

        float fTime = Time.time;
        Transform trCellFull = cell.m_fullView.transform.parent;
        // The starting velocity is random with length under 50 and a non-negative y, so cells
        // first rise or drift sideways; gravity then lowers the y velocity by 10 per scaled
        // second.
        Vector2 v2Initial = Random.insideUnitCircle * Random.Range(40f, 50f);
        v2Initial.y = Mathf.Abs(v2Initial.y);
        Vector3 v3Velocity = v2Initial;
        while (Time.time - fTime < fDuration)
        {
            float fDeltaTime = Time.deltaTime * fSpeed;

            trCellFull.localPosition += v3Velocity * fDeltaTime;

            trCellFull.Rotate(Vector3.forward, Random.Range(10f, 20f) * fDeltaTime);

            v3Velocity.y -= 10f * fDeltaTime;

            yield return null;
        }
    }

    private IEnumerator WipeCellRoutine(CellView cell, Vector3 v3CenterPos, float fDuration, float fDelay, float fSpeed)
    {
        if (fDelay > 0) yield return new WaitForSeconds(fDelay);

        // The counter drops in the order cells finish their delays, so the wide effect plays for
        // the last three cells to start, at counter values 2, 1 and 0.
        --m_nLastColorCellCounter;
        if (m_nLastColorCellCounter < 3)
        {
			m_fxManagerView.PlayLastColorTileWide((Vector2)cell.GetCellPosition(), 2f);
        }

        // The colour is saved before the tile flashes white for 0.15 to 0.2 s; it is restored,
        // then after 0.3 to 0.5 s the cell empties, and after up to another 0.5 s its background
        // is hidden.
        ConstantColorPalette.ColorTile colorTile = cell.m_fullView.GetColorTile();
        cell.m_fullView.SetWhiteColor();
        yield return new WaitForSeconds(Random.Range(0.15f, 0.2f));

        cell.m_fullView.SetColorTile(colorTile);
		yield return new WaitForSeconds(Random.Range(0.3f, 0.5f));

        cell.SetState(CellView.CellViewState.EMPTY, Color.white);
        yield return new WaitForSeconds(Random.Range(0.01f, 0.5f));

        cell.EnableBackground(false);
    }

    void ResetHints()
    {
        // Walks colour indices 0 to nSize - 1, each cast to byte for the lookup.
        if (m_clueColorsArray != null)
        {
            for (int i = 0; i < m_clueColorsArray.nSize; i++)
            {
                GetClueColorView((byte)i).ResetHints();
            }
        }
    }

    void Awake()
    {
        // Runs before Init: Init sets alpha on this canvas group and PrepareRotateGrid fills the
        // six slots allocated here. The group starts non-interactive and not blocking raycasts, as
        // Restart sets it again.
        gameObject.layer = LayerMask.NameToLayer("UI");
        m_canvasGroup = gameObject.AddComponent<CanvasGroup>();
        m_canvasGroup.interactable = false;
        m_canvasGroup.blocksRaycasts = false;
        gameObject.AddComponent<Canvas>();
        m_trRotateGridArray = new Transform[6];
    }

    protected override void OnDestroy()
    {
        // Drops references after the base cleanup; the cells pool sits under the scene root, so it
        // is destroyed here explicitly.
        base.OnDestroy();

        m_cellArray = null;
        m_clueColorsArray = null;
        m_borderTransform = null;
        m_fxManagerView = null;
        m_cellSelectionView = null;
        m_cellSelectionViewFx = null;
        m_gridMeshImageList = null;
        m_tutoViewsDico = null;
        m_tutoViewsRoutine = null;
        m_highlightedClue = null;
        m_goGridBorder = null;
        m_gridShapeView = null;
        m_matPattern = null;
        m_palette = null;
        m_canvasGroup = null;
        m_patternRoot = null;
        m_shapeRoot = null;
        m_cellViewsWithPattern = null;
        m_cellViewsWithIntactPattern = null;
        m_damagedPatternSprites = null;
        m_trRotateGridArray = null;

        if (m_tCellsPool != null)
        {
            Destroy(m_tCellsPool.gameObject);
            m_tCellsPool = null;
        }
    }

    private int ComputeCellSize (GridModel model, int nWidth, int nHeight, int nCluesLeft, int nCluesTop) {
        // Finds the largest whole cell size that fits the grid and its clue bands into the canvas
        // minus a 25-unit margin, taking the smaller of the horizontal and vertical results.
        int nCellCountX = (int)model.nGridWidth;
        int nCellCountY = (int)model.nGridHeight;

        float fMinGridSizeXForCellSize = GameParams.GRID_MIN_SIZE_FOR_CELLSIZE;
        float fMinGridSizeYForCellSize = GameParams.GRID_MIN_SIZE_FOR_CELLSIZE;

        // When the grid has fewer cells than the minimum constant along an axis, the minimum drops
        // by a tenth per cell: a 5-cell row lowers it by 0.5.
        if ((int)fMinGridSizeXForCellSize > nCellCountX) {
            fMinGridSizeXForCellSize = fMinGridSizeXForCellSize - nCellCountX * 0.1f;
        }

        if ((int)fMinGridSizeYForCellSize > nCellCountY) {
            fMinGridSizeYForCellSize = fMinGridSizeYForCellSize - nCellCountY * 0.1f;
        }

        // + 0.29 so the clues at the end of the board are fully visible
        float fTotalCluesSizeX = (nCluesLeft * GetReducedCoefForRows(nCluesLeft)) + 0.29f;
        float fTotalCluesSizeY = (nCluesTop * GetReducedCoefForCols(nCluesTop)) + 0.29f;

        // With the turning option both axes use the larger minimum and the larger clue band, so
        // the sizing no longer depends on which axis carries which clues.
        if (m_bHasOptionTurningGrid)
        {
            float fMinGridSizeForCellSize = Mathf.Max(fMinGridSizeXForCellSize, fMinGridSizeYForCellSize);
            fMinGridSizeXForCellSize = fMinGridSizeForCellSize;
            fMinGridSizeYForCellSize = fMinGridSizeForCellSize;

            float fTotalCluesSizeMax = Mathf.Max(fTotalCluesSizeX, fTotalCluesSizeY);
            fTotalCluesSizeX = fTotalCluesSizeMax;
            fTotalCluesSizeY = fTotalCluesSizeMax;
        }

        // For example, a 1000-wide canvas, a minimum of 10 and a 3-deep band of 1.5 + 0.29 = 1.79
        // cells give (1000 - 25) / 11.79 = 82.7, truncated to 82.
        int nCellSizeMaxForCluesX = (int)((nWidth - 25f) / (fMinGridSizeXForCellSize + fTotalCluesSizeX));
        int nCellSizeMaxForCluesY = (int)((nHeight - 25f) / (fMinGridSizeYForCellSize + fTotalCluesSizeY));

        return Mathf.Min(nCellSizeMaxForCluesY, nCellSizeMaxForCluesX);
    }

    // The grid and its clue bands (sized as in ComputeCellSize) are centred in the nWidth x nHeight
    // canvas, clues on the left and top. The result is the centre of the top-left cell. With
    // bSwapAxes (a grid turned a quarter) width and height, and the left and top clue depths, trade
    // places.
    private void ComputeTopLeftPos (GridModel model, int nWidth, int nHeight, int nCellSize, out Vector2 topLeftScreenPos, bool bSwapAxes = false) {
        int nCellCountX = (int)(bSwapAxes ? model.nGridHeight : model.nGridWidth);
        int nCellCountY = (int)(bSwapAxes ? model.nGridWidth : model.nGridHeight);
        int nCluesLeft = bSwapAxes ? m_nMaxTopClueCount : m_nMaxLeftClueCount;
        int nCluesTop = bSwapAxes ? m_nMaxLeftClueCount : m_nMaxTopClueCount;

        // Band sizes in units: a 3-deep band with 80-unit cells is (1.5 + 0.29) * 80 = 143.2.
        float fCluesSizeX = ((nCluesLeft * GetReducedCoefForRows(nCluesLeft)) + 0.29f) * nCellSize;
        float fCluesSizeY = ((nCluesTop * GetReducedCoefForCols(nCluesTop)) + 0.29f) * nCellSize;

        // For 10 cells of 80 on a 1000-wide canvas the block is 943.2 wide, its left edge at
        // -471.6, the grid's left edge 143.2 further right at -328.4 and the first cell centre at
        // -288.4. A block wider than the canvas is centred using the canvas width instead.
        float fLeft = Mathf.Min(fCluesSizeX + nCellCountX * nCellSize, nWidth) * -0.5f + fCluesSizeX;
        float fTop = Mathf.Min(fCluesSizeY + nCellCountY * nCellSize, nHeight) * 0.5f - fCluesSizeY;

        topLeftScreenPos = new Vector2(fLeft + nCellSize * 0.5f, fTop - nCellSize * 0.5f);
    }

    private void CreateGridMesh (uint nWidth, uint nHeight, Color color) {
        // Skipped entirely when the context disables separators, leaving m_gridMeshImageList null;
        // UpdateGridMeshColor checks the same flag first.
        if (lwSingletonMonoBehaviour<GameSingleton>.instance.context.bDisableGridSeparators)
            return;

		GameObject go = new GameObject("GridMesh");
		lwTools.SetParent (go.transform, transform, Vector3.zero, Vector3.one);

		m_gridMeshImageList = new List<Image> ();

		// Column lines start at the corner moved down half the grid height and step right one cell
		// per line; row lines start at the corner moved right half the grid width and step down.
		// The container is made first sibling, and the border, moved there later in Init, ends up
		// before it.
		CreateColRowGridMesh (go.transform, "cols_", nWidth, nHeight, m_GridTopLeftPosition +  m_nCellSize * 0.5f * nHeight * Vector2.down, Vector2.right, true, color);
		CreateColRowGridMesh (go.transform, "rows_", nHeight, nWidth, m_GridTopLeftPosition +  m_nCellSize * 0.5f * nWidth * Vector2.right, Vector2.down, false, color);
		go.transform.SetAsFirstSibling ();
    }

	private void CreateColRowGridMesh (Transform parent, string sNamePre, uint nCount, uint nDepth, Vector3 vStart, Vector3 vDirection, bool bCols, Color color) {
		// Makes nCount + 1 lines, one per boundary including both outer edges, so 10 columns give
		// 11 lines.
		for (int i = 0; i <= nCount; i++) {
			Image img = null;

			const int n = 6;
			GameObject prefab = lwAssetHolder.GetArrayAssetElement<GameObject>("View", n);
			GameObject go = Instantiate (prefab) as GameObject;
			lwTools.SetParent (go.transform, parent, Vector3.zero, Vector3.one);
			// Column lines are the same horizontal sprite turned 90 degrees, which is why
			// sizeDelta takes length first and thickness second for both kinds.
			go.transform.localRotation = Quaternion.Euler(0f, 0f, bCols ? 90 : 0);
			img = go.GetComponent<Image> ();

			Vector2 pos = vStart + m_nCellSize * i * vDirection;

            float fPosSizeX = 1f;
            float fPosSizeY = 1f;

            // Thickness is cell size / 20 but at least 1; length spans nDepth cells plus that
            // thickness plus a random 30 to 80. With 80-unit cells and 8 rows a column line is 4
            // thick and 644 plus 30 to 80 long.
            fPosSizeX = Mathf.Max(1f, m_nCellSize / 20f);
                
            fPosSizeY = (m_nCellSize * nDepth) + fPosSizeX;

            if (nCount % 2 == 0 && i == nCount / 2)
            {
                //Center row/col is more visible
                fPosSizeX *= 1.5f;
            }

            fPosSizeY += Random.Range(30f, 80f);

            img.rectTransform.anchoredPosition = pos;
            img.rectTransform.sizeDelta = new Vector2(fPosSizeY, fPosSizeX);
			img.color = color;
			m_gridMeshImageList.Add (img);
		}
	}

    public void UpdateGridMeshColor(Color color)
    {
        if (lwSingletonMonoBehaviour<GameSingleton>.instance.context.bDisableGridSeparators)
            return;

        for (int i = m_gridMeshImageList.Count, j = 0; j < i; j++) {
			m_gridMeshImageList [j].color = color;
		}
    }

    private void CreatePatternElements(GridModel gridModel, CellArrayView cellArrayView)
    {
        // PREPARE DATA
        bool[,] pattern = new bool[gridModel.nGridHeight, gridModel.nGridWidth];
        // The array is indexed [row, column]: here x holds the row (i / width) and y the column (i
        // % width), so on a 10-wide grid cell 23 is row 2, column 3.
        for (uint i = 0; i < gridModel.cellArray.nArraySize; ++i)
        {
            CellModel cell = gridModel.cellArray.GetCellModel((int)i);
            uint x = i / gridModel.nGridWidth;
            uint y = i % gridModel.nGridWidth;
            pattern[x, y] = cell.specialState == GameEnums.CellSpecialState.Pattern;
        }

        // A new material copied from the asset, so changes made through matPattern affect only
        // this grid.
        m_matPattern = new Material(lwAssetHolder.GetArrayAssetElement<Material>(ms_patternMaterialAssetArrayName, (int)PatternMaterialId.LightFX));

        GameObject patternRootGameObject = new GameObject("Pattern root");
        patternRootGameObject.layer = LayerMask.NameToLayer("UI");
        m_patternRoot = patternRootGameObject.AddComponent<RectTransform>();
        m_patternRoot.SetParent(transform);

        // Sorting Grid order 10, the same values ShowPatternFrontOfMask restores.
        SelreniaTools.SetSorting(patternRootGameObject, "Grid", 10);

        // CREATE PATTERN
        m_cellViewsWithPattern = PatternAndShapeUtils.CreatePatternOrShapeElements(cellArrayView, m_patternRoot, (CellView cellView) =>
        {
            return cellView.patternRootTransform;
        }, pattern, m_nCellSize, 46, GameEnums.GridSprites.Pattern, m_matPattern);

        // PREPARE INTACT CELL LIST
        m_cellViewsWithIntactPattern = new List<CellView>(m_cellViewsWithPattern);

        // Get Damaged Pattern Sprites
        if (m_cellViewsWithPattern.Length == 0)
        {
            m_damagedPatternSprites = null;
        }
        else
        {
            // Damaged sprites are loaded only when some cell has a pattern; DamagePattern picks
            // from them.
            SpriteArray spriteArray = lwAssetHolder.GetArrayAssetElement<SpriteArray>("Grid_Sprites", (int)GameEnums.GridSprites.DamagedPattern);
            m_damagedPatternSprites = spriteArray.assets;
        }
    }

    private void CreateShapeElements(GridModel gridModel, CellArrayView cellArrayView)
    {
        // PREPARE DATA
        bool[,] pattern = new bool[gridModel.nGridHeight, gridModel.nGridWidth];
        // Here every cell that is not a hole is marked, so the shape covers the playable area.
        for (uint i = 0; i < gridModel.cellArray.nArraySize; ++i)
        {
            CellModel cell = gridModel.cellArray.GetCellModel((int)i);
            uint x = i / gridModel.nGridWidth;
            uint y = i % gridModel.nGridWidth;
            pattern[x, y] = (cell.specialState != GameEnums.CellSpecialState.Hole);
        }

        // CREATE PARENT
        GameObject shapeRootGameObject = new GameObject("Shape root");
        shapeRootGameObject.layer = LayerMask.NameToLayer("UI");
        m_shapeRoot = shapeRootGameObject.AddComponent<RectTransform>();
        m_shapeRoot.SetParent(transform);
        // Placed just after the border in sibling order, which needs the border to exist; Init
        // creates it before starting the coroutine that calls this.
        m_shapeRoot.SetSiblingIndex(m_goGridBorder.transform.GetSiblingIndex() + 1);

        Material matShape = lwAssetHolder.GetArrayAssetElement<Material>("UIMaterials", 1);

        // CREATE SHAPE
        PatternAndShapeUtils.CreatePatternOrShapeElements(cellArrayView, m_shapeRoot, (CellView cellView) =>
        {
            return cellView.shapeRootTransform;
        }, pattern, m_nCellSize, 60, GameEnums.GridSprites.Shape, matShape);
    }

    private void ClearGlowOnCells()
    {
        // Parameterless so that Invoke can call it by name from ClearGlowOnCells(float).
        for (int i = cellArray.cellCount, j = 0; j < i; j++ )
        {
            CellView cell = cellArray.GetCell(j);
            cell.ClearGlowView();
        }
    }

    public void ShowGridAnimation(bool bShow)
    {
        // Fades this view's canvas group over 0.5 s, with the two alpha arguments swapped between
        // showing and hiding.
        StartCoroutine(SelreniaTools.FadeCanvasGroupRoutine(m_canvasGroup, .5f, 0f, bShow ? 0f : 1f, bShow ? 1f : 0f));
    }

    public void DamagePattern(bool bPlaySound = true)
    {
        // Each call damages one random intact pattern cell and removes it from the intact list so
        // it is never picked twice; once the list is empty, or after BreakPattern cleared it,
        // nothing happens.
        Material matUI = lwAssetHolder.GetArrayAssetElement<Material>("UIMaterials", 1);

        if (m_cellViewsWithIntactPattern.Count > 0)
        {
            if (bPlaySound)
            {
                lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayBricks(SoundManager.Bricks.PatternHalfBroken);
            }

            int cellViewsWithIntactPatternIndex = Random.Range(0, m_cellViewsWithIntactPattern.Count);
            CellView cellView = m_cellViewsWithIntactPattern[cellViewsWithIntactPatternIndex];
            m_cellViewsWithIntactPattern.RemoveAt(cellViewsWithIntactPatternIndex);

            int spriteIndex = Random.Range(0, m_damagedPatternSprites.Length);
            // The overlay gets a random damaged sprite and a random quarter turn; integer
            // Random.Range(0, 4) yields 0 to 3.
            int orientationIndex = Random.Range(0, 4);

            float rotation;
            switch (orientationIndex)
            {
                case 0:
                    rotation = 0f;
                    break;
                case 1:
                    rotation = 90f;
                    break;
                case 2:
                    rotation = 180f;
                    break;
                case 3:
                    rotation = 270f;
                    break;
                default:
                    rotation = 0f;
                    break;
            }

            // This local named gameObject hides the component's own gameObject property for the
            // rest of the block.
            GameObject gameObject = new GameObject();
            gameObject.layer = m_patternRoot.gameObject.layer;
            Image image = gameObject.AddComponent<Image>();
            image.sprite = m_damagedPatternSprites[spriteIndex];
            // Parented to the cell's pattern root first to take its position and size, then moved
            // under m_patternRoot keeping its world placement, so it sorts with the pattern layer
            // and BreakPattern finds it among the root's children.
            image.rectTransform.SetParent(cellView.patternRootTransform, false);
            image.material = matUI;
            image.rectTransform.localPosition = Vector3.zero;
            image.rectTransform.rotation = Quaternion.AngleAxis(rotation, Vector3.forward);
            image.rectTransform.localScale = Vector3.one;
            image.rectTransform.sizeDelta = cellView.patternRootTransform.rect.size;
            image.rectTransform.SetParent(m_patternRoot, true);
        }
    }

    public IEnumerator BreakPattern(System.Action action = null)
    {
        // Returns at once when no pattern root exists, which includes a second run after the root
        // was destroyed.
        if (m_patternRoot == null)
        {
            yield break;
        }

        // CLEAR INTACT CELL LIST
        m_cellViewsWithIntactPattern.Clear();

        // Clearing the intact list first stops DamagePattern from adding overlays during the
        // sweep. The root's children, damaged overlays included, and the pattern cells are then
        // sorted from highest to lowest world y.
        lwMultiSet<RectTransform> sortedPatternElementList = new lwMultiSet<RectTransform>(new PatternTransformComparer());

        int patternTransformIndex = 0;
        while (patternTransformIndex < m_patternRoot.childCount)
        {
            RectTransform childTransform = m_patternRoot.GetChild(patternTransformIndex) as RectTransform;
            sortedPatternElementList.Add(childTransform);
            ++patternTransformIndex;
        }

        int cellViewIndex = 0;
        while (cellViewIndex < m_cellViewsWithPattern.Length)
        {
            RectTransform childTransform = m_cellViewsWithPattern[cellViewIndex].GetComponent<RectTransform>();
            sortedPatternElementList.Add(childTransform);
            ++cellViewIndex;
        }

        RectTransform[] sortedPatternElements = sortedPatternElementList.ToArray();
        float maxYPosition = sortedPatternElements[0].position.y;
        float minYPosition = sortedPatternElements[sortedPatternElements.Length - 1].position.y;
        List<GameObject> destructionFxs = new List<GameObject>();

        patternTransformIndex = 0;
        float elapsedTime = 0f;
        // A break line sweeps from the top y to the bottom y over 2 s, and each frame every
        // element at or above it is handled. With top 500 and bottom 100, after 1 s t = 0.5 and
        // the line is at 300.
        while (patternTransformIndex < sortedPatternElements.Length)
        {
            yield return null;

            elapsedTime += Time.deltaTime;
            float t = Mathf.Clamp01(elapsedTime / 2f);
            float limitYPosition = (minYPosition * t + maxYPosition * (1f - t));
            bool bPlaySound = false;
            while (patternTransformIndex < sortedPatternElements.Length
                && (sortedPatternElements[patternTransformIndex] == null || (sortedPatternElements[patternTransformIndex].position.y >= limitYPosition)))
            {
                if (sortedPatternElements[patternTransformIndex] != null)
                {
                    CellView cellView = sortedPatternElements[patternTransformIndex].GetComponent<CellView>();

                    // Plain overlays are only hidden; pattern cells spawn their destruction
                    // effect, sized to the pattern root and moved under m_patternRoot keeping its
                    // world position.
                    if (cellView == null)
                    {
                        sortedPatternElements[patternTransformIndex].gameObject.SetActive(false);
                    }
                    else if (cellView.patternRootTransform != null)
                    {
                        SpecialCellLocked specialCellLocked = cellView.goSpecial.GetComponent<SpecialCellLocked>();
                        GameObject destructionFx = GameObject.Instantiate(specialCellLocked.destructionFxPrefab);
                        destructionFx.transform.SetParent(cellView.patternRootTransform, false);
                        destructionFx.transform.localPosition = Vector3.zero;
                        destructionFx.transform.rotation = Quaternion.identity;
                        destructionFx.transform.localScale = Vector3.one;
                        destructionFx.GetComponent<RectTransform>().sizeDelta = cellView.patternRootTransform.rect.size;
                        destructionFx.transform.SetParent(m_patternRoot, true);
                        destructionFxs.Add(destructionFx);
                        bPlaySound = true;
                    }
                }

                ++patternTransformIndex;
            }

            // The sound plays at most once per frame, however many cells broke in that frame.
            if (bPlaySound)
            {
                lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayBricks(SoundManager.Bricks.PatternBroken);
            }
        }

        // Waits until each effect object is destroyed, since a destroyed Unity object compares
        // equal to null, then destroys the pattern root and calls the action.
        int fxIndex = 0;
        while (fxIndex < destructionFxs.Count)
        {
            while (destructionFxs[fxIndex] != null)
            {
                yield return null;
            }

            ++fxIndex;
        }
        destructionFxs.Clear();

        if (m_patternRoot != null)
        {
            Destroy(m_patternRoot.gameObject);
            m_patternRoot = null;
        }

        if (action != null)
        {
            action();
        }
    }

    public void SetPowerUpReadyToUse(bool isReadyToUse)
    {
        // Keeps a count in the animator rather than a flag, so each true call must be matched by a
        // false one: two ready sources give 2, and withdrawing one leaves 1.
        int currentValue = m_powerUpReadyToUseGridAnimator.GetInteger(ms_powerUpReadyToUseCountAnimationInteger);

        if (isReadyToUse)
        {
            ++currentValue;
        }
        else
        {
            --currentValue;
        }

        m_powerUpReadyToUseGridAnimator.SetInteger(ms_powerUpReadyToUseCountAnimationInteger, currentValue);
    }

    public void AddGlowOnCells(bool bFullCells, float fDuration = -1)
    {
        // Adds a glow only to cells that have none, so repeated calls do not stack; bFullCells
        // parents it to the full view instead of the cell. Zero sizeDelta with anchors 0 to 1
        // stretches it over its parent, and a duration is set only when positive, otherwise the
        // prefab's value stays.
        GameObject prefab = lwAssetHolder.GetArrayAssetElement<GameObject>("View", 3);

        int nCount = cellArray.cellCount;
        for (int i = 0; i < nCount; ++i)
        {
            CellView cell = cellArray.GetCell(i);
            if (cell.cellGlowView == null)
            {
                GameObject go = Instantiate(prefab) as GameObject;
                go.transform.SetParent(bFullCells ? cell.m_fullView.transform : cell.transform);
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;

                RectTransform rt = go.GetComponent<RectTransform>();
                rt.sizeDelta = Vector2.zero;
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;

                CellGlowView glowView = go.GetComponent<CellGlowView>();
                if (fDuration > 0) glowView.fAnimDuration = fDuration;

                cell.SetGlowView(glowView);
            }
        }
    }

    public void RandomGlowCellAnimFrame(int nRandomTime)
    {
        // Picks nRandomTime random cells and gives each cell in its 3 x 3 block a random frame
        // from 0 to 100 percent; blocks may overlap. Every cell needs a glow view, so
        // AddGlowOnCells must run first.
        for (int i = 0; i < nRandomTime; ++i)
        {
            int nPosX = Random.Range(0, m_vGridModelSize.x);
            int nPosY = Random.Range(0, m_vGridModelSize.y);
            int nId = nPosX + nPosY * m_vGridModelSize.x;
            CellView[] neighborCells = GetCellAroundMe(nId, true);

            int nCount = neighborCells.Length;
            for (int cellIndex = 0; cellIndex < nCount; ++cellIndex)
            {
                neighborCells[cellIndex].cellGlowView.SetAnimFramePercent(Random.Range(0f, 100f));
            }
        }
    }

    public void ClearGlowOnCells(float fDelay)
    {
        // Invoke calls the parameterless overload by name after fDelay seconds.
        Invoke("ClearGlowOnCells", fDelay);
    }
}
