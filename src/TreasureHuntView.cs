/*
 * Draws a treasure-hunt grid in two forms: an overview texture with one pixel per model cell, and
 * a zoomed, scrollable view built from a fixed 10 by 10 pool of card-block views that are recycled
 * as the user scrolls. The constructor needs both the model and the menu, then builds the texture
 * and the block pool; Refresh repaints both from the model. Block views read each cell's state
 * back through GetCellStatus and GetCellSelectionOffset, so the selection list and the locked
 * reveal list held here decide what they show. Selection changes rebuild two border meshes, and
 * coroutines started on the menu drive the zoom, de-zoom, selection and reveal animations.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;

public class TreasureHuntView
{
    private TreasureHuntModel       m_model;

    /// <summary>
    /// Overview texture, sized nWidth by nHeight of the model with one pixel per cell, recreated by
    /// InitBigMap and released in Destroy.
    /// </summary>
    private Texture2D               m_bigMapTexture;
    /// <summary>
    /// Pool of 10 x 10 block views; the array index of a view never changes, only its slot in
    /// m_blockIdMatrix and its position do.
    /// </summary>
    private TreasureHuntCardsBlocksView[] m_blocksViews;
    /// <summary>
    /// Number of block columns and rows in the pool; the matrix indexing, the edge tests and the
    /// shifts in OnScrollChanged all use these two counts as row strides.
    /// </summary>
    private static int              s_nBlocksCellsWidthCount = 10;
    private static int              s_nBlocksCellsHeightCount = 10;
    /// <summary>
    /// Threshold of 64 visible blocks under which a manual scroll keeps re-running OnScrollChanged
    /// to recycle more rows or columns.
    /// </summary>
    private static int              s_nVisibleBlocksRequired = 8 * 8;
    /// <summary>
    /// Row-major 10 x 10 grid of slots; each entry holds the index in m_blocksViews of the view
    /// sitting in that slot, so scrolling reorders this table instead of the view array.
    /// </summary>
    private int[]                   m_blockIdMatrix;

    /// <summary>
    /// Overview pixel colours indexed directly by the integer value of a cell status, so only
    /// statuses 0, 1 and 2 have a colour; the third entry is fully transparent.
    /// </summary>
    private readonly Color[]        cardColors = new Color[] { new Color(0f, 0f, 0f, 1f),
                                                        new Color(1f, 0f, 0f, 1f),
                                                        new Color(0f, 0f, 0f, 0f) };

    /// <summary>
    /// Currently selected cells in model coordinates; block views see membership through
    /// GetCellStatus, and its first entry is the origin used by GetCellSelectionOffset.
    /// </summary>
    private List<Vec2i>             m_selectedsCells = new List<Vec2i>();
    /// <summary>
    /// Cells being revealed; non-null only while RevealAnimationRoutine steps through them, and
    /// while set it overrides both the model state and the selection.
    /// </summary>
    private List<int>               m_lockedCelList = null;

    /// <summary>
    /// Width and height of one block prefab in pixels, read from its RectTransform; they set the
    /// spacing of blocks and the size of the zoomed content.
    /// </summary>
    private float                   m_fOffsetX = 0f;
    private float                   m_fOffsetY = 0f;

    /// <summary>
    /// Static selection border; its mesh is pushed to m_selectionShapeGameObject through
    /// OnUpdateSelectionMesh.
    /// </summary>
    private GridBorderMesh          m_selectionShape = new GridBorderMesh();
    private MaskMeshUI              m_selectionShapeGameObject = null;

    /// <summary>
    /// Second border built from the same cell layout, animated in UV and alpha by
    /// PlaySelectionShapeAnimation.
    /// </summary>
    private GridBorderMesh          m_selectionAnimatedShape = new GridBorderMesh();
    private MaskMeshUI              m_selectionShapeAnimatedGameObject = null;
    /// <summary>
    /// Pixel size of one cell used to place and size the selection borders.
    /// </summary>
    private static int              s_CellSelectedSize = 120;
    /// <summary>
    /// Bounding box of the current selection, kept so the bump animation can reposition the border
    /// every frame without recomputing it.
    /// </summary>
    private SelectionShapeInfo      m_selectionShapeInfo = new SelectionShapeInfo();

    /// <summary>
    /// Handles of the running coroutines, kept so that a new selection can stop the previous
    /// animation before starting another.
    /// </summary>
    Coroutine                       m_selectionAnimationCoroutine = null;
    Coroutine                       m_onSelectionAnimationCoroutine = null;

    private TreasureHuntMenu        m_menu = null;
    /// <summary>
    /// Local position of the overview root captured in the constructor before any pivot change;
    /// every pivot move and the clamping during zoom use it as reference.
    /// </summary>
    private Vector3                 m_bigMapRootOriginPosition;

    /// <summary>
    /// Bounding box of the selected cells in model cell units: top-left corner plus width and
    /// height, each at least 1 once computed.
    /// </summary>
    internal struct SelectionShapeInfo
    {
        public int                  nXMin;
        public int                  nYMin;
        public int                  nWidth;
        public int                  nHeight;
    }

    /// <summary>
    /// Indices into the "TreasureHunt" asset array; only CardsBlock is looked up in this class.
    /// </summary>
    internal enum TreasureHuntPrefabs
    {
        CardsBlock,
        BkgFxParticles
    }

    /// <summary>
    /// Order matters: the menu and model must be set before InitBigMap, which hands the texture to
    /// the menu and reads the model size, and the origin position is read before any call can move
    /// the pivot.
    /// </summary>
    public TreasureHuntView(TreasureHuntModel model, TreasureHuntMenu menu, Action<Vec2i> onBlockClickCbk)
    {
        m_menu = menu;

        m_model = model;

        m_bigMapRootOriginPosition = m_menu.bigMapRootRT.localPosition;

        InitBigMap();

        InitZoomedCards(onBlockClickCbk);
    }

    public void ChangeModel(TreasureHuntModel model)
    {
        // Only swaps the reference: the texture size and the block grid keep the dimensions taken
        // from the previous model, and later reads use the new one.
        m_model = model;
    }

    public void SetMenu(TreasureHuntMenu menu)
    {
        // Gives the existing texture to the new menu; the blocks and selection shapes created in
        // InitZoomedCards stay under the content they were parented to.
        m_menu = menu;
        m_menu.SetBigMapTexture(m_bigMapTexture);
    }

    /// <summary>
    /// Rafraichit la vue d'ensemble et la vue zoomée.
    /// </summary>
    public void Refresh()
    {
        // Overview first, then the zoomed blocks, both read from the current model.
        RefreshBigMap();
        RefreshZoomedView();
    }

    public void StartRevealAnimation(int[] cells, List<TreasureHuntController.TreasureDef> treasureLst, Action cbk)
    {
        // The routine is run by the menu because this class is not a MonoBehaviour and cannot host
        // coroutines itself.
        m_menu.StartCoroutine(RevealAnimationRoutine(cells, treasureLst, cbk));
    }

    public void UnselectCellInSelection(List<int> unselectableCells)
    {
        // Indices in unselectableCells refer to positions in m_selectedsCells; indices past its
        // end are skipped.
        List<Vec2i> closedCells = new List<Vec2i>();

        // Walking backwards keeps the not yet processed indices valid while RemoveAt shrinks the
        // list, provided the indices are in ascending order; for example removing 1 then 4 would
        // shift the second target.
        for (int nCell = unselectableCells.Count - 1; nCell >= 0; nCell--)
        {
            if (unselectableCells[nCell] < m_selectedsCells.Count)
            {
                closedCells.Add(m_selectedsCells[unselectableCells[nCell]]);
                m_selectedsCells.RemoveAt(unselectableCells[nCell]);
            }
        }

        // Only the removed cells are visually deselected; the border shape is not rebuilt here.
        SelectList(closedCells, false);
    }

    IEnumerator RevealAnimationRoutine(int[] cells, List<TreasureHuntController.TreasureDef> treasureLst, Action cbk)
    {
        // Copies the cells so the list can be emptied without touching the caller's array; while
        // it is set GetCellStatus reports these cells as Free and selected.
        m_lockedCelList = new List<int>(cells);
        for (int nCell = 0; nCell < m_lockedCelList.Count; nCell++)
        {
            // Puts every cell to reveal into the Free and selected state up front, so blocks
            // refreshed during the sequence show them consistently.
            SetCellStatus(m_lockedCelList[nCell], TreasureCellStatus.Free, true);
        }

        // For each locked cell the matching treasure is found by a linear search on m_nCellIndex;
        // a cell with no entry is revealed with TreasureType.None, and only the first match is
        // used.
        for (int i = 0; i < m_lockedCelList.Count; i++ )
        {
            var eTreasureType = TreasureType.None;
            for (int j = 0; j < treasureLst.Count; j++ )
            {
                if (treasureLst[j].m_nCellIndex == m_lockedCelList[i])
                {
                    eTreasureType = treasureLst[j].m_eTreasureType;
                    break;
                }
            }
            // Each reveal runs as its own coroutine, so reveals overlap; the wait below only
            // staggers their start by the menu's per-cell time.
            m_menu.StartCoroutine(RevealCell(m_lockedCelList[i], eTreasureType));
            yield return new WaitForSeconds(m_menu.m_fMapRevealCellTime);
        }

        // Cleared before the last reveal has finished, so from here GetCellStatus and
        // GetCellSelectionOffset fall back to the model and the selection.
        m_lockedCelList = null;

        // Waits out the fade and wait durations of the last started reveal plus 0.1 s, so the
        // callback comes after the final cell has finished animating.
        yield return new WaitForSeconds(TreasureHuntCardsBlocksView.s_revealFadeTime + TreasureHuntCardsBlocksView.s_revealWaitTime + 0.1f);

        cbk();
    }

    private TreasureHuntCardsBlocksView GetCellFromIndex(int nCellIndex)
    {
        // Turns a flat row-major cell index into grid coordinates; with nWidth 50, index 123 gives
        // x 23 and y 2.
        int nX = nCellIndex % m_model.nWidth;
        int nY = nCellIndex / m_model.nWidth;
        int nBlockIndex = 0;
        TreasureHuntCardsBlocksView cell = null;
        // Asks each block view in array order until one reports owning the cell; returns null when
        // no block currently covers it, which callers treat as nothing to draw.
        while (nBlockIndex < m_blocksViews.Length && cell == null)
        {
            cell = m_blocksViews[nBlockIndex].SearchCellById(nX, nY);
            ++nBlockIndex;
        }
        return cell;
    }

    IEnumerator RevealCell(int nCellindex, TreasureType eTreasureType)
    {
        var cell = GetCellFromIndex(nCellindex);
        // A cell outside every block is skipped without waiting.
        if (cell != null)
        {
            yield return m_menu.StartCoroutine(cell.PlayRevealCellRoutine(eTreasureType));
        }
    }


    private void SetCellStatus(int nCellindex, TreasureCellStatus cellStatus, bool bSelected)
    {
        var cell = GetCellFromIndex(nCellindex);
        if(cell != null)
        {
            // The treasure type passed is always None here, so the cell shows its Free state
            // without reward.
            cell.SetState(cellStatus, TreasureType.None);
            cell.SetSelected(bSelected);
        }
    }

    // Appelé par les views pour récuprérer l'état des cases
    private void GetCellStatus(int nX, int nY, out TreasureCell treasureCell, out bool bSelected)
    {
        // A cell inside the running reveal sequence is forced to Free and selected regardless of
        // the model, matching what SetCellStatus applied at the start of the sequence.
        if (m_lockedCelList != null && m_lockedCelList.Contains(nY * m_model.nWidth + nX))
        {
            treasureCell = new TreasureCell(TreasureCellStatus.Free);
            bSelected = true;
            return;
        }

        // Otherwise the state comes from the model, and selection is a linear scan of
        // m_selectedsCells that stops at the first matching x and y.
        treasureCell = m_model.GetCellState(nX, nY);
        bSelected = false;
        if (m_selectedsCells != null)
        {
            int i = 0;
            while (!bSelected && i < m_selectedsCells.Count)
            {
                if (m_selectedsCells[i].x == nX && m_selectedsCells[i].y == nY)
                {
                    bSelected = true;
                }
                else
                {
                    i++;
                }
            }
        }
    }

    /// <summary>
    /// Créé et remplie/rafraichie la texture de la vue globale de la carte.
    /// </summary>
    private void InitBigMap()
    {
        // Frees a previous texture before creating a new one, so calling this again does not leave
        // the old texture alive.
        if(m_bigMapTexture != null)
        {
            UnityEngine.Object.DestroyObject(m_bigMapTexture);
        }

        m_bigMapTexture = new Texture2D(m_model.nWidth, m_model.nHeight, TextureFormat.RGBA32, false);
        // Point filtering keeps each cell a sharp block of colour when the small texture is
        // stretched, and clamping stops edge pixels from bleeding across.
        m_bigMapTexture.filterMode = FilterMode.Point;
        m_bigMapTexture.wrapMode = TextureWrapMode.Clamp;

        // The texture is handed to the menu before being filled; RefreshBigMap then writes its
        // pixels.
        m_menu.SetBigMapTexture(m_bigMapTexture);

        RefreshBigMap();
    }

    /// <summary>
    /// Rempli la texture de la vue d'ensemble avant zoom
    /// </summary>
    private void RefreshBigMap()
    {
        for (int y = 0; y < m_model.nHeight; y++)
        {
            for (int x = 0; x < m_model.nWidth; x++)
            {
                // Texture row 0 is the bottom in Unity while model row 0 is painted at the top, so
                // the model row is mirrored; with nHeight 40, texture row 0 reads model row 39.
                var cardStatus = m_model.GetCellState(x, m_model.nHeight - 1 - y).m_eCellStatus;
                // The status value is used straight as an index into cardColors, so a status above
                // 2 would fall outside the array.
                Color col = cardColors[(int)cardStatus];
                m_bigMapTexture.SetPixel(x, y, col);
            }
        }

        // Uploads all pixels at once after the loop; mipmaps are not regenerated since the texture
        // has none.
        m_bigMapTexture.Apply(false);
    }

    private void InitZoomedCards(Action<Vec2i> onBlockClickCbk)
    {
        // The prefab's RectTransform size becomes the spacing between blocks, so blocks tile edge
        // to edge.
        var cardBlockAsset = lwAssetHolder.GetArrayAssetElement<TreasureHuntCardsBlocksView>("TreasureHunt", (int)TreasureHuntPrefabs.CardsBlock);
        var rectTransformProperties = cardBlockAsset.GetComponent<RectTransform>();
        m_fOffsetX = rectTransformProperties.sizeDelta.x;
        m_fOffsetY = rectTransformProperties.sizeDelta.y;

        // Block size divided by the menu's per-block card count gives the pixel size of one card,
        // and the content is sized to hold the whole model; for example a 1200-pixel block of 10
        // cards on a 100-wide model gives content 12000 wide.
        float fContentWidth = m_fOffsetX / m_menu.nZoomedCardWidth;
        float fContentHeight = m_fOffsetY / m_menu.nZoomedCardHeight;
        m_menu.zoomedContenRT.sizeDelta = new Vector2(fContentWidth * m_model.nWidth, fContentHeight * m_model.nHeight);

        int nWidthBlocks = s_nBlocksCellsWidthCount;
        int nHeightBlocks = s_nBlocksCellsHeightCount;

        // Stores the end value of the bump curve minus 1 as the resting extra scale of selected
        // cells, used by PlayOnSelectionAnimation when it finishes; a last key of 1.2 gives 0.2.
        if (m_menu.onSelectionAnimationBumpCurve != null)
        {
            TreasureHuntCardsBlocksView.s_finalScaleSelectedCell = m_menu.onSelectionAnimationBumpCurve.keys[m_menu.onSelectionAnimationBumpCurve.length - 1].value - 1f;
        }

        m_blocksViews = new TreasureHuntCardsBlocksView[nWidthBlocks * nHeightBlocks];
        m_blockIdMatrix = new int[nWidthBlocks * nHeightBlocks];
        // Builds the 10 x 10 pool in row-major order; block nId starts in matrix slot nId, so the
        // matrix begins as the identity mapping.
        for (int ty = 0; ty < nHeightBlocks; ty++)
        {
            for (int tx = 0; tx < nWidthBlocks; tx++)
            {
                int nId = ty * nWidthBlocks + tx;
                // create new block
                m_blocksViews[nId] = UnityEngine.Object.Instantiate<TreasureHuntCardsBlocksView>(cardBlockAsset);
                // set block infos
                m_blocksViews[nId].onGetCellStateDlg = GetCellStatus;
                // Wires the block views back to this view and to the menu, so they query cell
                // state, selection offset and reward sprites from here and report clicks to the
                // caller.
                m_blocksViews[nId].getCellSelectionOffset = GetCellSelectionOffset;
                m_blocksViews[nId].getRewardSprite = m_menu.GetRewardSprite;
                m_blocksViews[nId].onBlockClickAction = onBlockClickCbk;
                // Places the grid centred on the content: x is (tx - 5) block widths and y is (4.5
                // - ty) block heights, so tx 0 sits 5 widths left and ty 0 sits 4.5 heights up.
                lwTools.SetParent(m_blocksViews[nId].transform, m_menu.zoomedContenRT, new Vector3((tx - TreasureHuntView.s_nBlocksCellsWidthCount / 2f) * m_fOffsetX, ((TreasureHuntView.s_nBlocksCellsHeightCount - 1) / 2f - ty) * m_fOffsetY, 0f), Vector3.one);
                m_blocksViews[nId].Init(m_model.nWidth, m_model.nHeight);
                m_blockIdMatrix[nId] = nId;

                bool bDisplay = false;
                // Runs an initial clipping test against the scroll viewport; its out value is not
                // used here.
                m_blocksViews[nId].CheckClipping(m_menu.zoomedScrollRT, out bDisplay);
            }
        }

        // Two UI objects display the border meshes; the animated one is parented under the static
        // one so moving the static shape in UpdateSelectionShape carries both.
        var selectionShape = new GameObject("Selection Shape");
        m_selectionShapeGameObject = selectionShape.AddComponent<MaskMeshUI>();
        var selectionShapeAnimated = new GameObject("Selection Animation Shape");
        m_selectionShapeAnimatedGameObject = selectionShapeAnimated.AddComponent<MaskMeshUI>();

        lwTools.SetParent(selectionShape.transform, m_menu.zoomedContenRT, Vector3.zero, Vector3.one);
        lwTools.SetParent(selectionShapeAnimated.transform, selectionShape.transform, Vector3.zero, Vector3.one);
        // Mesh updates from each border go through these callbacks, which assign the mesh and
        // texture to the matching display object.
        m_selectionShape.onUpdateMesh = OnUpdateSelectionMesh;
        m_selectionAnimatedShape.onUpdateMesh = OnUpdateAnimationSelectionMesh;
    }

    // delegate function from selection grid
    private void OnUpdateSelectionMesh(Mesh mesh)
    {
        m_selectionShapeGameObject.mesh = mesh;
        m_selectionShapeGameObject.texture = m_menu.selectionShapeTexture;
    }

    // delegate function from animation selection grid
    private void OnUpdateAnimationSelectionMesh(Mesh mesh)
    {
        // Assigning a new animated mesh also restarts the looping UV and alpha animation, stopping
        // any previous one so only one loop runs.
        m_selectionShapeAnimatedGameObject.mesh = mesh;
        m_selectionShapeAnimatedGameObject.texture = m_menu.selectionShapeAnimatedTexture;

        if (m_selectionAnimationCoroutine != null)
        {
            m_menu.StopCoroutine(m_selectionAnimationCoroutine);
        }
        m_selectionAnimationCoroutine = m_menu.StartCoroutine(PlaySelectionShapeAnimation());
    }

    /// <summary>
    /// Edge tests on a matrix slot: left and right check the column, up and down the row, of a
    /// 10-wide row-major grid; slot 39 is a right-edge block in row 3.
    /// </summary>
    bool IsMatrixLeftBlock(int nMatrixId)
    {
        return (nMatrixId % TreasureHuntView.s_nBlocksCellsWidthCount) == 0;
    }

    bool IsMatrixRightBlock(int nMatrixId)
    {
        return (nMatrixId % TreasureHuntView.s_nBlocksCellsWidthCount) == (TreasureHuntView.s_nBlocksCellsWidthCount - 1);
    }

    bool IsMatrixUpBlock(int nMatrixId)
    {
        return (nMatrixId / TreasureHuntView.s_nBlocksCellsWidthCount) == 0;
    }

    bool IsMatrixDownBlock(int nMatrixId)
    {
        return (nMatrixId / TreasureHuntView.s_nBlocksCellsWidthCount) == (TreasureHuntView.s_nBlocksCellsWidthCount - 1);
    }

    private void UpdateSelectionShape(List<Vec2i> cellList)
    {
        // Nothing to draw for an empty or null selection, and the previous shape and bounding box
        // are left untouched.
        if (cellList == null || cellList.Count == 0)
        {
            return;
        }

        // Computes the bounding box of the selection starting from its first cell.
        m_selectionShapeInfo.nXMin = cellList[0].x;
        m_selectionShapeInfo.nYMin = cellList[0].y;
        var nWMax = cellList[0].x;
        var nYMax = cellList[0].y;

        for (int i = 1; i < cellList.Count; i++)
        {
            if (cellList[i].x < m_selectionShapeInfo.nXMin)
            {
                m_selectionShapeInfo.nXMin = cellList[i].x;
            }
            if (cellList[i].x > nWMax)
            {
                nWMax = cellList[i].x;
            }
            if (cellList[i].y < m_selectionShapeInfo.nYMin)
            {
                m_selectionShapeInfo.nYMin = cellList[i].y;
            }
            if (cellList[i].y > nYMax)
            {
                nYMax = cellList[i].y;
            }
        }

        // Inclusive bounds, hence the +1; cells at x 3 and 4 give a width of 2.
        m_selectionShapeInfo.nWidth = nWMax - m_selectionShapeInfo.nXMin + 1;
        m_selectionShapeInfo.nHeight = nYMax - m_selectionShapeInfo.nYMin + 1;

        // Layout is a width x height grid local to the bounding box, with 1 for each selected
        // cell; cells (3,4), (4,4) and (4,5) give xMin 3, yMin 4, a 2 x 2 box and layout 1,1,0,1.
        int[] m_cardLayout = new int[m_selectionShapeInfo.nWidth * m_selectionShapeInfo.nHeight];
        for (int i = 0; i < m_selectionShapeInfo.nWidth * m_selectionShapeInfo.nHeight; i++)
        {
            m_cardLayout[i] = 0;
        }
        for (int i = 0; i < cellList.Count; i++)
        {
            int nCell = (cellList[i].x - m_selectionShapeInfo.nXMin) + (cellList[i].y - m_selectionShapeInfo.nYMin) * m_selectionShapeInfo.nWidth;
            m_cardLayout[nCell] = 1;
        }

        // Stops the looping border animation before the borders are rebuilt; it is started again
        // through OnUpdateAnimationSelectionMesh.
        if (m_selectionAnimationCoroutine != null)
        {
            m_menu.StopCoroutine(m_selectionAnimationCoroutine);
        }
        // Both borders share the same layout but use different last parameters, 0.4 and 0.6, and
        // are sized from the cell size grown by the current selected-cell scale.
        m_selectionShape.Init(m_cardLayout, m_selectionShapeInfo.nWidth, m_selectionShapeInfo.nHeight, 0.4f);
        m_selectionShape.CreateBorders(s_CellSelectedSize * (1f + TreasureHuntCardsBlocksView.s_scaleSelectedCell));


        m_selectionAnimatedShape.Init(m_cardLayout, m_selectionShapeInfo.nWidth, m_selectionShapeInfo.nHeight, 0.6f);
        m_selectionAnimatedShape.CreateBorders(s_CellSelectedSize * (1f + TreasureHuntCardsBlocksView.s_scaleSelectedCell));

        // Positions the border relative to the content's top-left corner, which sits at minus half
        // the width and plus half the height; the extra term shifts it by half the growth of a
        // scaled shape so it stays centred on its cells.
        var selectionOffset = m_menu.zoomedContenRT.sizeDelta;
        var selectionShapeOffsetScaledX = (m_selectionShapeInfo.nWidth / 2f) * TreasureHuntCardsBlocksView.s_scaleSelectedCell;
        var selectionShapeOffsetScaledY = (m_selectionShapeInfo.nHeight / 2f) * TreasureHuntCardsBlocksView.s_scaleSelectedCell;
        // With a scale of 0, the border sits at x = -w/2 + nXMin * 120 and y = h/2 - nYMin * 120.
        Vector3 position = new Vector3(-selectionOffset.x / 2f + m_selectionShapeInfo.nXMin * s_CellSelectedSize - s_CellSelectedSize * selectionShapeOffsetScaledX,
                                       selectionOffset.y / 2f - m_selectionShapeInfo.nYMin * s_CellSelectedSize + s_CellSelectedSize * selectionShapeOffsetScaledY,
                                       0f);
        m_selectionShapeGameObject.transform.localPosition = position;
    }

    private int GetBlockIdInMatrix(int nBlockId)
    {
        // Reverse lookup of the matrix: returns the slot holding block view nBlockId, or -1 when
        // no slot holds it.
        int i = 0;
        bool bFound = false;
        while (!bFound && i < m_blockIdMatrix.Length)
        {
            if (m_blockIdMatrix[i] == nBlockId)
            {
                bFound = true;
            }
            else
            {
                i++;
            }
        }

        return ((bFound ? i : -1));
    }

    private void RefreshZoomedView()
    {
        if (m_blocksViews!=null)
        {
            for(int nView = 0; nView < m_blocksViews.Length; nView++)
            {
                // Calls MoveBlockCoord with a zero shift on every block, leaving their block
                // coordinates unchanged.
                m_blocksViews[nView].MoveBlockCoord(Vec2i.zero);
            }
        }
    }

    /// <summary>
    /// appelé quand on clique sur la vue du dessus : on recentre la vue sur le point de clic et on passe la partie zoomé en visible
    /// </summary>
    public void SetZoomedPosition(Vector2 vPosRatio)
    {
        // The ratio of the click on the overview becomes a cell by truncation; 0.5 on a 100-wide
        // model gives column 50.
        int nCellX = (int)(vPosRatio.x * m_model.nWidth);
        int nCellY = (int)(vPosRatio.y * m_model.nHeight);

        var cell = new Vec2i(nCellX, nCellY);
        CenterToCell(cell);

        // The pivot y is flipped because the click ratio counts from the top while RectTransform
        // pivots count from the bottom.
        ChangeMapPivot(new Vector2(vPosRatio.x, 1f - vPosRatio.y));

        // The flag is set before the zoom routine starts; the menu's OnEndZoomAnim is called when
        // it ends.
        m_menu.isAnimationRunning = true;
        m_menu.StartCoroutine(PlayZoomAnimationRoutine());
    }

    /// <summary>
    /// Centre la zone zoomé au target clické sur la vue du dessus
    /// </summary>
    public void CenterToCell(Vec2i cellPos)
    {
        // Centre block limits keep the 10 x 10 pool inside the model: the centre block cannot go
        // below 4 or above the block count minus 4.
        int nLimitYMin = (s_nBlocksCellsHeightCount - 1) / 2;
        int nLimitYMax = m_model.nHeight / m_menu.nZoomedCardHeight - nLimitYMin;
        int nLimitXMin = (s_nBlocksCellsWidthCount - 1) / 2;
        int nLimitXMax = m_model.nWidth / m_menu.nZoomedCardWidth - nLimitXMin;

        // Converts the cell to a block index and clamps it; with 10 cards per block, cell 37 gives
        // block 3, clamped up to 4.
        int nYCenter = Mathf.Clamp(cellPos.y / m_menu.nZoomedCardHeight, nLimitYMin, nLimitYMax);
        int nXCenter = Mathf.Clamp(cellPos.x / m_menu.nZoomedCardWidth, nLimitXMin, nLimitXMax);

        var cell = new Vector2((float)cellPos.x / (float)m_model.nWidth, (float)cellPos.y / (float)m_model.nHeight);
        // Moves the content so the clicked point is at the viewport centre, then clamps so the
        // viewport never shows past the content edge; with content 6000, viewport 1000 and ratio
        // 0.1, x is 2400 inside limits of plus or minus 2500.
        float fXPos = -(cell.x * m_menu.zoomedContenRT.rect.width - m_menu.zoomedContenRT.rect.width / 2f);
        var fWidth = m_menu.zoomedScrollRT.rect.width / 2f;
        float xMaxLimit = m_menu.zoomedContenRT.rect.width / 2f - fWidth;
        float xMinLimit = -m_menu.zoomedContenRT.rect.width / 2f + fWidth;
        fXPos = Mathf.Clamp(fXPos, xMinLimit, xMaxLimit);
        // Same centring for y, with the sign reversed because cell rows grow downward while local
        // y grows upward.
        float fYPos = -(m_menu.zoomedContenRT.rect.height / 2f - cell.y * m_menu.zoomedContenRT.rect.height);
        var fHeight = m_menu.zoomedScrollRT.rect.height / 2f;
        float yMaxLimit = m_menu.zoomedContenRT.rect.height / 2f - fHeight;
        float yMinLimit = -m_menu.zoomedContenRT.rect.height / 2f + fHeight;
        fYPos = Mathf.Clamp(fYPos, yMinLimit, yMaxLimit);
        m_menu.zoomedContenRT.transform.localPosition = new Vector3(fXPos, fYPos, m_menu.zoomedContenRT.transform.localPosition.z);

        // Lays out the pool around the centre block: the block in slot column tx gets block column
        // nXCenter - 4 + tx, and its position is derived from that column measured from the
        // content's top-left corner.
        for (int i = 0; i < m_blocksViews.Length; i++)
        {
            var blockIdInMatrix = GetBlockIdInMatrix(i);

            var ty = blockIdInMatrix / TreasureHuntView.s_nBlocksCellsWidthCount;
            var tx = blockIdInMatrix % TreasureHuntView.s_nBlocksCellsWidthCount;
            fXPos = -m_menu.zoomedContenRT.rect.width / 2f + (nXCenter - (TreasureHuntView.s_nBlocksCellsWidthCount - 1) / 2 + tx) * m_fOffsetX;
            // The extra minus one block height places the block by its top edge under the
            // content's top.
            fYPos = m_menu.zoomedContenRT.rect.height / 2f - m_fOffsetY - (nYCenter - (TreasureHuntView.s_nBlocksCellsHeightCount - 1) / 2 + ty) * m_fOffsetY;
            m_blocksViews[i].SetBlockCoord(new Vec2i(nXCenter - (TreasureHuntView.s_nBlocksCellsWidthCount - 1) / 2 + tx, nYCenter - (TreasureHuntView.s_nBlocksCellsHeightCount - 1) / 2 + ty));
            m_blocksViews[i].transform.localPosition = new Vector3(fXPos, fYPos, m_blocksViews[i].transform.localPosition.z);
        }
    }

    /// <summary>
    /// Zoom arrière sur la partie zoomée
    /// </summary>
    public void GoBackToOverview()
    {
        m_menu.StartCoroutine(PlayDeZoomAnimationRoutine());
    }

    //Appelée quand scroll de la vue zoomé a changé
    public void OnScrollChanged(bool bManual, int nPreviousBlockDrawn)
    {
        // Each pass can shift at most one column and one row of the pool; the recursion at the end
        // repeats passes for larger scrolls.
        int nMoveX = 0;
        int nMoveY = 0;
        bool bOutLeft = false;
        bool bOutRight = false;
        // Bit mask of visible edge blocks: 1 left column, 2 right column, 4 top row, 8 bottom row.
        int nDirectionMask = 0;
        int nDisplayedBlocks = 0;
        if (m_blocksViews != null)
        {
            for (int i = 0; i < m_blocksViews.Length; i++)
            {
                bool bDisplayedBlock = false;
                // The returned value is the block's visibility now; when it differs from the out
                // value the block has changed visibility during this check.
                bool bDisplay = m_blocksViews[i].CheckClipping(m_menu.zoomedScrollRT, out bDisplayedBlock);

                // Edge tests use the block's matrix slot, not its index in the view array, since
                // the slots move as rows and columns are recycled.
                var blockId = GetBlockIdInMatrix(i);

                if (bDisplay)
                {
                    if (IsMatrixLeftBlock(blockId))
                    {
                        nDirectionMask |= 1;
                    }
                    if (IsMatrixRightBlock(blockId))
                    {
                        nDirectionMask |= 2;
                    }
                    if (IsMatrixUpBlock(blockId))
                    {
                        nDirectionMask |= 4;
                    }
                    if (IsMatrixDownBlock(blockId))
                    {
                        nDirectionMask |= 8;
                    }
                    nDisplayedBlocks++;
                }

                if (bDisplay != bDisplayedBlock)
                {
                    // bloc apparait
                    if (bDisplay)
                    {
                        if (nMoveX == 0)
                        {
                            if (IsMatrixLeftBlock(blockId))
                            {
                                nMoveX = -1;
                            }
                            else if (IsMatrixRightBlock(blockId))
                            {
                                nMoveX = 1;
                            }
                        }
                        if (nMoveY == 0)
                        {
                            if (IsMatrixDownBlock(blockId))
                            {
                                nMoveY = -1;
                            }
                            else if (IsMatrixUpBlock(blockId))
                            {
                                nMoveY = 1;
                            }
                        }
                    }
                    // bloc disparait
                    else
                    {
                        // A block leaving view from the interior columns sets bOutLeft, and from
                        // the interior rows sets bOutRight; these trigger the fallback below when
                        // no edge block appeared.
                        if (!IsMatrixLeftBlock(blockId) && !IsMatrixRightBlock(blockId))
                        {
                            bOutLeft = true;
                        }
                        if (!IsMatrixDownBlock(blockId) && !IsMatrixUpBlock(blockId))
                        {
                            bOutRight = true;
                        }
                    }
                }
            }

            // Fallback uses the visible edges; when both left and right edges are visible, the
            // right test runs second and wins, and the same holds for bottom over top.
            if (bOutLeft && nMoveX == 0)
            {
                if ((nDirectionMask & 1) != 0)
                {
                    nMoveX = -1;
                }
                if ((nDirectionMask & 2) != 0)
                {
                    nMoveX = 1;
                }
            }


            if (bOutRight && nMoveY == 0)
            {
                if ((nDirectionMask & 4) != 0)
                {
                    nMoveY = 1;
                }
                if ((nDirectionMask & 8) != 0)
                {
                    nMoveY = -1;
                }
            }

            // shift cols
            if (nMoveX != 0)
            {
                // For each row, takes the column on the side opposite to the move and jumps it 10
                // block widths to the other side; with nMoveX 1, slot y*10 moves right and its
                // block coordinates move by 10 columns.
                for (int y = 0; y < TreasureHuntView.s_nBlocksCellsHeightCount; y++)
                {
                    int nColMatrixId = y * TreasureHuntView.s_nBlocksCellsWidthCount + (nMoveX > 0 ? 0 : TreasureHuntView.s_nBlocksCellsWidthCount - 1);
                    int nColId = m_blockIdMatrix[nColMatrixId];
                    Vector3 pos = m_blocksViews[nColId].transform.localPosition;
                    pos.x += TreasureHuntView.s_nBlocksCellsWidthCount * nMoveX * m_fOffsetX;
                    m_blocksViews[nColId].MoveBlockCoord(new Vec2i(TreasureHuntView.s_nBlocksCellsWidthCount * nMoveX, 0));
                    m_blocksViews[nColId].transform.localPosition = pos;

                    // Rotates the row in the matrix so slot order still matches screen order:
                    // moving left shifts entries right and puts the recycled view in column 0,
                    // moving right shifts them left and puts it in the last column.
                    if (nMoveX == -1)
                    {
                        for (int j = TreasureHuntView.s_nBlocksCellsWidthCount - 1; j > 0; j--)
                        {
                            m_blockIdMatrix[y * TreasureHuntView.s_nBlocksCellsWidthCount + j] = m_blockIdMatrix[y * TreasureHuntView.s_nBlocksCellsWidthCount + j - 1];
                        }
                        m_blockIdMatrix[y * TreasureHuntView.s_nBlocksCellsWidthCount] = nColId;
                    }
                    else
                    {
                        for (int j = 0; j < TreasureHuntView.s_nBlocksCellsWidthCount - 1; j++)
                        {
                            m_blockIdMatrix[y * TreasureHuntView.s_nBlocksCellsWidthCount + j] = m_blockIdMatrix[y * TreasureHuntView.s_nBlocksCellsWidthCount + j + 1];
                        }
                        m_blockIdMatrix[y * TreasureHuntView.s_nBlocksCellsWidthCount + TreasureHuntView.s_nBlocksCellsHeightCount - 1] = nColId;
                    }
                }
            }

            // shift lines
            if (nMoveY != 0)
            {
                for (int x = 0; x < TreasureHuntView.s_nBlocksCellsWidthCount; x++)
                {
                    // For each column, nMoveY -1 takes the top row and drops it 10 block heights,
                    // with block coordinates moved by 10 rows down; nMoveY 1 takes the bottom row
                    // and lifts it.
                    int nLineMatrixId = x + (nMoveY < 0 ? 0 : TreasureHuntView.s_nBlocksCellsWidthCount * (TreasureHuntView.s_nBlocksCellsHeightCount - 1));
                    int nLineId = m_blockIdMatrix[nLineMatrixId];
                    Vector3 pos = m_blocksViews[nLineId].transform.localPosition;
                    pos.y += TreasureHuntView.s_nBlocksCellsHeightCount * nMoveY * m_fOffsetY;
                    m_blocksViews[nLineId].transform.localPosition = pos;
                    m_blocksViews[nLineId].MoveBlockCoord(new Vec2i(0, -TreasureHuntView.s_nBlocksCellsHeightCount * nMoveY));

                    // Rotates the column in the matrix: moving down shifts rows up and stores the
                    // recycled view in the last row, moving up shifts rows down and stores it in
                    // row 0.
                    if (nMoveY == -1)
                    {
                        for (int j = 0; j < TreasureHuntView.s_nBlocksCellsHeightCount - 1; j++)
                        {
                            m_blockIdMatrix[j * TreasureHuntView.s_nBlocksCellsHeightCount + x] = m_blockIdMatrix[(j + 1) * TreasureHuntView.s_nBlocksCellsHeightCount + x];
                        }
                        m_blockIdMatrix[(TreasureHuntView.s_nBlocksCellsWidthCount - 1) * TreasureHuntView.s_nBlocksCellsHeightCount + x] = nLineId;
                    }
                    else
                    {
                        for (int j = TreasureHuntView.s_nBlocksCellsHeightCount - 1; j > 0; j--)
                        {
                            m_blockIdMatrix[j * TreasureHuntView.s_nBlocksCellsHeightCount + x] = m_blockIdMatrix[(j - 1) * TreasureHuntView.s_nBlocksCellsHeightCount + x];
                        }
                        m_blockIdMatrix[x] = nLineId;
                    }
                }
            }

            // Only manual scrolls repeat, and only while fewer than 64 blocks are visible and the
            // visible count changed since the previous pass, which ends the recursion once a pass
            // makes no difference.
            if (bManual && nDisplayedBlocks < s_nVisibleBlocksRequired && nDisplayedBlocks != nPreviousBlockDrawn)
            {
                OnScrollChanged(bManual, nDisplayedBlocks);
            }
        }
    }

    public void DisplayRevealZone(List<Vec2i> cellList, bool bNewShape = false)
    {
        // Deselects the previous list before replacing it, so block views stop showing the old
        // cells.
        SelectList(m_selectedsCells, false);
        m_selectedsCells = cellList;
        // Resets the shared selected-cell scale to 0 so the new border is built at unscaled size
        // before the bump animation grows it.
        TreasureHuntCardsBlocksView.s_scaleSelectedCell = 0f;

        SelectList(m_selectedsCells, true);

        // A null or empty list leaves the previous border shape in place, but the cells are still
        // deselected.
        UpdateSelectionShape(cellList);

        // The running bump animation is always stopped; a new one starts only for a non-null list.
        if (m_onSelectionAnimationCoroutine != null)
        {
            m_menu.StopCoroutine(m_onSelectionAnimationCoroutine);
        }

        if (cellList != null)
        {
            m_onSelectionAnimationCoroutine = m_menu.StartCoroutine(PlayOnSelectionAnimation(bNewShape));
        }
    }

    void SelectList(List<Vec2i> cellList, bool bSelect)
    {
        // Forwards to every block view; each block decides which of the listed cells it owns.
        if (cellList != null && cellList.Count > 0)
        {
            for (int i = 0; i < m_blocksViews.Length; i++)
            {
                m_blocksViews[i].SelectList(cellList, bSelect);
            }
        }
    }

    #region Animations
    /// <summary>
    /// Lance l'animation de zoom qui étend la vue du dessus là où on a clické
    /// </summary>
    IEnumerator PlayZoomAnimationRoutine()
    {
        float fAnimTime = 1.0f;
        float fStartTime = Time.time;
        float fElapsedTime = 0f;

        // Target scale stored minus 1, so scale = 1 + vScaleEnd * curve value; with content 6000
        // and overview 600 it is 9, and a curve value of 0.5 gives a scale of 5.5.
        Vector3 vScaleEnd = new Vector3(m_menu.zoomedContenRT.sizeDelta.x / m_menu.bigMapRootRT.sizeDelta.x - 1f, m_menu.zoomedContenRT.sizeDelta.y / m_menu.bigMapRootRT.sizeDelta.y - 1f, 1f);

        // Moves from the position set by ChangeMapPivot back to the original position as the curve
        // goes from 0 to 1.
        Vector3 vStartPos = m_menu.bigMapRootRT.localPosition;
        Vector3 vEndPos = m_bigMapRootOriginPosition;
        Vector3 vMove = vEndPos - vStartPos;

        // Bounds of the unscaled overview rect around its original position; the scaled map is
        // kept covering this rect.
        Vector2 vHalfSize = m_menu.bigMapRootRT.sizeDelta * 0.5f;
        float fMinX = m_bigMapRootOriginPosition.x - vHalfSize.x;
        float fMaxX = m_bigMapRootOriginPosition.x + vHalfSize.x;
        float fMinY = m_bigMapRootOriginPosition.y - vHalfSize.y;
        float fMaxY = m_bigMapRootOriginPosition.y + vHalfSize.y;

        m_menu.SetZoomedMapAlpha(0f);

        GameSingleton.instance.sound.PlayBricks(SoundManager.Bricks.GridTurn);
        while (fElapsedTime < fAnimTime)
        {
            fElapsedTime = Time.time - fStartTime;
            float fCoeff = fElapsedTime / fAnimTime;
            // The first frame, with no elapsed time, leaves everything as set before the loop.
            if (fElapsedTime > 0f)
            {
                float fSpeedCoeff = m_menu.zoom_zoomSpeed.Evaluate(fCoeff);
                RectTransform rtBigMapRoot = m_menu.bigMapRootRT;
                rtBigMapRoot.localScale = Vector3.one + vScaleEnd * fSpeedCoeff;

                Vector3 vPos = vStartPos + vMove * fSpeedCoeff;
                Vector2 vSizeDelta = rtBigMapRoot.sizeDelta;
                Vector2 vPivot = rtBigMapRoot.pivot;
                Vector2 vScale = (Vector2)rtBigMapRoot.localScale;
                
                // If the scaled left edge, found from the pivot and scaled width, would move
                // inside the left bound, the position is pushed back so that edge touches it;
                // otherwise the right edge is checked the same way, and y is handled alike.
                if ((vPos.x - vPivot.x * vSizeDelta.x * vScale.x) > fMinX)
                {
                    vPos.x = fMinX + vPivot.x * vSizeDelta.x * vScale.x;
                } 
                else if ((vPos.x + (1 - vPivot.x) * vSizeDelta.x * vScale.x) < fMaxX)
                {
                    vPos.x = fMaxX - (1 - vPivot.x) * vSizeDelta.x * vScale.x;
                }
                    
                if ((vPos.y - vPivot.y * vSizeDelta.y * vScale.y) > fMinY)
                {
                    vPos.y = fMinY + vPivot.y * vSizeDelta.y * vScale.y;
                }
                else if ((vPos.y + (1 - vPivot.y) * vSizeDelta.y * vScale.y) < fMaxY)
                {
                    vPos.y = fMaxY - (1 - vPivot.y) * vSizeDelta.y * vScale.y;
                }

                m_menu.bigMapRootRT.localPosition = vPos;

                // The zoomed view fades in while the overview fades out, both driven by the menu's
                // curves at the same ratio.
                float fFadeIn = m_menu.zoom_zoomedMapFadeIn.Evaluate(fCoeff);
                m_menu.SetZoomedMapAlpha(fFadeIn);

                float fFadeOut = m_menu.zoom_bigMapFadeOut.Evaluate(fCoeff);
                m_menu.SetBigMapAlpha(fFadeOut);
            }
            yield return null;
        }

        // Pivot goes back to the centre once the overview is fully scaled, and the menu is told
        // the zoom has ended.
        ChangeMapPivot(new Vector2(0.5f, 0.5f));
        m_menu.OnEndZoomAnim();

        yield break;
    }

    /// <summary>
    /// Lance l'animation de dezoom qui rabatit le zoom sur la vue globale
    /// </summary>
    IEnumerator PlayDeZoomAnimationRoutine()
    {
        float fAnimTime = 1.0f;
        float fStartTime = Time.time;
        float fElapsedTime = 0f;

        // Same scale factor as the zoom, used here as the starting extra scale.
        Vector3 vScaleStart = new Vector3(m_menu.zoomedContenRT.sizeDelta.x / m_menu.bigMapRootRT.sizeDelta.x - 1f, m_menu.zoomedContenRT.sizeDelta.y / m_menu.bigMapRootRT.sizeDelta.y - 1f, 1f);

        // calcul subtil du pivot du au fait que le pivot n'est pas calculé sur une surface carré et que le reste des calculs se fait comme si c'était le cas
        // donc fonctionne juste avec des surfaces identiques en longueur et largeur
        Vector2 vPivotPos = m_menu.zoomedContenRT.localPosition;
        // Converts the zoomed content's local position into a ratio of its size; the pivot is
        // mirrored because the content moves opposite to the area it shows, so the overview
        // shrinks toward the area on screen.
        float fPivotX = (vPivotPos.x + m_menu.zoomedContenRT.sizeDelta.x / 2f) / m_menu.zoomedContenRT.sizeDelta.x;
        float fPivotY = (vPivotPos.y + m_menu.zoomedContenRT.sizeDelta.y / 2f) / m_menu.zoomedContenRT.sizeDelta.y;
        Vector2 vNewPivot = new Vector2(1f - fPivotX, 1f - fPivotY);
        ChangeMapPivot(vNewPivot);

        Vector2 vOld = new Vector2(0.5f, 0.5f);
        Vector2 vDiff = vNewPivot - vOld;
        Vector3 vOffset = new Vector3(vDiff.x * m_menu.bigMapRootRT.sizeDelta.x, vDiff.y * m_menu.bigMapRootRT.sizeDelta.y, 0f);
        Vector3 vStartPos = m_bigMapRootOriginPosition + vOffset;
        Vector3 vEndPos = m_menu.bigMapRootRT.localPosition;

        Vector3 vMove = vEndPos - vStartPos;
        Vector2 vHalfSize = m_menu.bigMapRootRT.sizeDelta * 0.5f;
        float fMinX = m_bigMapRootOriginPosition.x - vHalfSize.x;
        float fMaxX = m_bigMapRootOriginPosition.x + vHalfSize.x;
        float fMinY = m_bigMapRootOriginPosition.y - vHalfSize.y;
        float fMaxY = m_bigMapRootOriginPosition.y + vHalfSize.y;

        // Starts from the fully zoomed state: zoomed view opaque, overview hidden, arrow hidden.
        m_menu.SetZoomedMapAlpha(1f);
        m_menu.SetBigMapAlpha(0f);
        m_menu.ShowArrow(false);

        GameSingleton.instance.sound.PlayBricks(SoundManager.Bricks.GridTurnReversed);
        while (fElapsedTime < fAnimTime)
        {
            fElapsedTime = Time.time - fStartTime;
            float fCoeff = fElapsedTime / fAnimTime;
            if (fElapsedTime > 0f)
            {
                // Curves are read at 1 - ratio so the zoom animation plays backward with the same
                // shape.
                float fSpeedCoeff = m_menu.zoom_zoomSpeed.Evaluate(1f - fCoeff);
                RectTransform rtBigMapRoot = m_menu.bigMapRootRT;
                rtBigMapRoot.localScale = Vector3.one + vScaleStart * fSpeedCoeff;

                Vector3 vPos = vStartPos + vMove * fSpeedCoeff;
                Vector2 vSizeDelta = rtBigMapRoot.sizeDelta;
                Vector2 vPivot = rtBigMapRoot.pivot;
                Vector2 vScale = (Vector2)rtBigMapRoot.localScale;

                // Same edge clamping as the zoom, keeping the scaled overview covering its
                // original rect.
                if ((vPos.x - vPivot.x * vSizeDelta.x * vScale.x) > fMinX)
                {
                    vPos.x = fMinX + vPivot.x * vSizeDelta.x * vScale.x;
                }
                else if ((vPos.x + (1 - vPivot.x) * vSizeDelta.x * vScale.x) < fMaxX)
                {
                    vPos.x = fMaxX - (1 - vPivot.x) * vSizeDelta.x * vScale.x;
                }

                if ((vPos.y - vPivot.y * vSizeDelta.y * vScale.y) > fMinY)
                {
                    vPos.y = fMinY + vPivot.y * vSizeDelta.y * vScale.y;
                }
                else if ((vPos.y + (1 - vPivot.y) * vSizeDelta.y * vScale.y) < fMaxY)
                {
                    vPos.y = fMaxY - (1 - vPivot.y) * vSizeDelta.y * vScale.y;
                }

                m_menu.bigMapRootRT.localPosition = vPos;

                float fFadeOut = m_menu.zoom_zoomedMapFadeIn.Evaluate(1f - fCoeff);
                m_menu.SetZoomedMapAlpha(fFadeOut);

                float fFadeIn = m_menu.zoom_bigMapFadeOut.Evaluate(1f - fCoeff);
                m_menu.SetBigMapAlpha(fFadeIn);
            }
            yield return null;
        }

        // Pivot is restored to the centre and the menu is told the de-zoom ended.
        ChangeMapPivot(new Vector2(0.5f, 0.5f));
        m_menu.OnEndDeZoomAnim();

        yield break;
    }

    /// <summary>
    /// Déplace le pivot de la grille de la vue d'ensemble qui est resclalée pour faire l'effet de zoom
    /// </summary>
    private void ChangeMapPivot(Vector2 vNewPivot)
    {
        // Changing the pivot alone would move the rect, so the position is offset by the pivot
        // change times the size; pivot (0.75, 0.5) on a 400-wide rect moves it 100 to the right of
        // its original position.
        Vector2 vOld = new Vector2(0.5f, 0.5f);
        Vector2 vDiff = vNewPivot - vOld;
        Vector3 vOffset = new Vector3(vDiff.x * m_menu.bigMapRootRT.sizeDelta.x, vDiff.y * m_menu.bigMapRootRT.sizeDelta.y, 0f);

        m_menu.bigMapRootRT.pivot = vNewPivot;
        m_menu.bigMapRootRT.localPosition = m_bigMapRootOriginPosition + vOffset;
    }

    private Vector2 GetCellSelectionOffset(int nX, int nY)
    {
        // Offset of a cell from an origin cell, with y inverted for screen space: the first locked
        // cell during a reveal, else the first selected cell; first cell (5,7) and cell (7,6) give
        // (2,1).
        if(m_lockedCelList != null && m_lockedCelList.Count > 0)
        {
            int nFirstLockedCellCol = m_lockedCelList[0] % m_model.nWidth;
            int nFirstLokedCellRow = m_lockedCelList[0] / m_model.nWidth;
            return new Vector2(nX - nFirstLockedCellCol, nFirstLokedCellRow - nY);
        }
        else if (m_selectedsCells != null && m_selectedsCells.Count > 0)
        {
            int nFirstLokedCellCol = m_selectedsCells[0].x;
            int nFirstLokedCellRow = m_selectedsCells[0].y;
            return new Vector2(nX - nFirstLokedCellCol, nFirstLokedCellRow - nY);
        }
        // Zero when there is no reveal and no selection.
        return Vector2.zero;
    }

    private IEnumerator PlaySelectionShapeAnimation()
    {
        // Runs until stopped from outside; each 1.5 s cycle reads alpha and UV shift from the
        // menu's curves, with the UV value halved.
        var alpha = 1f;
        AnimationCurve uvMoveParam = m_menu.selectionAnimationUvCurve;
        AnimationCurve fadeParam = m_menu.selectionAnimationAlphaCurve;
        float fDuration = 1.5f;
        while (true)
        {
            var time = Time.time;
            while (Time.time - time < fDuration)
            {
                var ratio = (Time.time - time) / fDuration;
                 alpha = fadeParam.Evaluate(ratio);
                var uv = uvMoveParam.Evaluate(ratio) * 0.5f;
                m_selectionAnimatedShape.ChangeUv(uv);
                m_selectionAnimatedShape.ChangeAlpha(alpha);
                // Reassigns the mesh each frame so the display object picks up the UV and alpha
                // changes made on the border mesh.
                m_selectionShapeAnimatedGameObject.mesh = m_selectionAnimatedShape.borderMesh;

                yield return null;
            }

            // One extra frame passes between cycles before the timer restarts.
            yield return null;
        }
    }

    private IEnumerator PlayOnSelectionAnimation(bool bNewShape)
    {
        // No selection list means nothing to animate.
        if(m_selectedsCells == null)
        {
            yield break;
        }

        float fDuration = 0.3f;

        List<TreasureHuntCardsBlocksView> blockList = new List<TreasureHuntCardsBlocksView>();
        // Collects the block views holding each selected cell; a block that owns several selected
        // cells is added once per cell.
        for (int nCellIdx = 0; nCellIdx < m_selectedsCells.Count; nCellIdx++)
        {
            var nId = m_selectedsCells[nCellIdx].y * m_model.nWidth + m_selectedsCells[nCellIdx].x;
            TreasureHuntCardsBlocksView bloc = GetCellFromIndex(nId);
            if (bloc != null)
            {
                blockList.Add(bloc);
            }
        }

        // A newly shaped selection uses its own bump curve; the resting scale still comes from the
        // regular curve, set in InitZoomedCards.
        AnimationCurve bumbCurve = bNewShape ? m_menu.onSelectionAnimationBumpNewShapeCurve : m_menu.onSelectionAnimationBumpCurve;

        float fTime = Time.time;
        while (Time.time - fTime < fDuration)
        {
            float fRatio = (Time.time - fTime) / fDuration;

            // Over 0.3 s the shared selected-cell scale follows the curve minus 1, so a curve
            // value of 1.15 gives an extra 0.15; the blocks, both borders and the border position
            // are updated each frame to match.
            TreasureHuntCardsBlocksView.s_scaleSelectedCell = bumbCurve.Evaluate(fRatio) - 1f;

            for (int i = 0; i < blockList.Count; i++)
            {
                blockList[i].UpdateSelectedScaleAndPos(true);
            }

            m_selectionShape.CreateBorders(s_CellSelectedSize * (1f + TreasureHuntCardsBlocksView.s_scaleSelectedCell));
            m_selectionAnimatedShape.CreateBorders(s_CellSelectedSize * (1f + TreasureHuntCardsBlocksView.s_scaleSelectedCell));
            var selectionOffset = m_menu.zoomedContenRT.sizeDelta;
            var selectionShapeOffsetScaledX = (m_selectionShapeInfo.nWidth / 2f) * TreasureHuntCardsBlocksView.s_scaleSelectedCell;
            var selectionShapeOffsetScaledY = (m_selectionShapeInfo.nHeight / 2f) * TreasureHuntCardsBlocksView.s_scaleSelectedCell;
            Vector3 position = new Vector3(-selectionOffset.x / 2f + m_selectionShapeInfo.nXMin * s_CellSelectedSize - s_CellSelectedSize * selectionShapeOffsetScaledX,
                                           selectionOffset.y / 2f - m_selectionShapeInfo.nYMin * s_CellSelectedSize + s_CellSelectedSize * selectionShapeOffsetScaledY,
                                           0f);
            m_selectionShapeGameObject.transform.localPosition = position;

            yield return null;
        }

        // After the loop the scale snaps to the resting value, so the last state does not depend
        // on the frame timing, and blocks, borders and position are updated once more.
        TreasureHuntCardsBlocksView.s_scaleSelectedCell = TreasureHuntCardsBlocksView.s_finalScaleSelectedCell;
        for (int i = 0; i < blockList.Count; i++)
        {
            blockList[i].UpdateSelectedScaleAndPos(true);
        }
        m_selectionShape.CreateBorders(s_CellSelectedSize * (1f + TreasureHuntCardsBlocksView.s_scaleSelectedCell));
        m_selectionAnimatedShape.CreateBorders(s_CellSelectedSize * (1f + TreasureHuntCardsBlocksView.s_scaleSelectedCell));
        var selectionOffsetEnd = m_menu.zoomedContenRT.sizeDelta;
        var selectionShapeOffsetScaledXEnd = (m_selectionShapeInfo.nWidth / 2f) * TreasureHuntCardsBlocksView.s_scaleSelectedCell;
        var selectionShapeOffsetScaledYEnd = (m_selectionShapeInfo.nHeight / 2f) * TreasureHuntCardsBlocksView.s_scaleSelectedCell;
        Vector3 positionEnd = new Vector3(-selectionOffsetEnd.x / 2f + m_selectionShapeInfo.nXMin * s_CellSelectedSize - s_CellSelectedSize * selectionShapeOffsetScaledXEnd,
                                       selectionOffsetEnd.y / 2f - m_selectionShapeInfo.nYMin * s_CellSelectedSize + s_CellSelectedSize * selectionShapeOffsetScaledYEnd,
                                       0f);
        m_selectionShapeGameObject.transform.localPosition = positionEnd;
    }
    #endregion

    public void Destroy()
    {
        // Releases the texture and every block view created by this class; the references are
        // cleared so a second call does nothing.
        if (m_bigMapTexture != null)
        {
            UnityEngine.Object.DestroyObject(m_bigMapTexture);
            m_bigMapTexture = null;
        }

        if(m_blocksViews != null)
        {
            for (int idx = 0; idx < m_blocksViews.Length; idx++)
            {
                if(m_blocksViews[idx] != null)
                {
                    UnityEngine.Object.DestroyObject(m_blocksViews[idx]);
                    m_blocksViews[idx] = null;
                }
            }
        }
    }
}
