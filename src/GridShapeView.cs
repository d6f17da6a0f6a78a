/*
 * Builds and animates a border outline around the playable cells of a grid. CreateBorders first
 * marks, for every cell, which of its four sides face a non-playable cell or the grid edge. It
 * then repeatedly picks the first cell with an undrawn side and follows the outline run by run
 * through SearchNextCorner until it returns to its start, adding one quad per straight run through
 * AddMeshBorder and clearing walked sides from the shared m_cellsBordersCount masks. The finished
 * mesh is made transparent and its renderer hidden; PlayAnimation shows it for a set time while
 * scrolling its UVs and fading its vertex alpha from two curve assets.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
#pragma warning disable 219,414,162
public class GridShapeView : MonoBehaviour {
    
    /// <summary>
    /// Thickness of the border band as a fraction of the cell size; with nCellSize 64 the band is
    /// 16 units wide.
    /// </summary>
    const float fBORDERSIZE_CELLRATIO = .25f;

    /// <summary>
    /// Each value is also the bit index of that side in the per-cell masks, so Up is 1, Right 2,
    /// Down 4 and Left 8.
    /// </summary>
    enum BorderWay {
        Up = 0,
        Right,
        Down,
        Left
    }
    
    lwLinesRendererGR m_border;
    
    /// <summary>
    /// Per-cell bitmask of sides still needing a border, indexed like the cell array.
    /// SearchNextCorner clears bits as it walks, and GetNextBorder reads it to find the next
    /// outline, so it is both input and progress record.
    /// </summary>
    int[] m_cellsBordersCount;
    
    /// <summary>
    /// Kept so a new PlayAnimation call can stop the running routine first.
    /// </summary>
    Coroutine m_animCoroutine;
    
    MeshRenderer m_meshRenderer;


    /// <summary>
    /// The whole border mesh is built here, before Start runs, so m_meshRenderer already exists
    /// when Start hides it.
    /// </summary>
    public static GridShapeView CreateShapeView(CellArrayModel cells, int nCellSize) {
        GameObject oGridShape = new GameObject("GridShape");
        GridShapeView Comp = oGridShape.AddComponent<GridShapeView>();
        Comp.CreateBorders(cells, nCellSize);
        return Comp;
    }

    /// <summary>
    /// Keeps the border hidden until PlayAnimationRoutine enables the renderer; m_meshRenderer is
    /// null only if CreateBorders was never called.
    /// </summary>
    void Start() {
        if (m_meshRenderer != null) {
            m_meshRenderer.enabled = false;
        }
    }

    /// <summary>
    /// Stopping the previous routine keeps two routines from writing UVs and alpha to the same mesh
    /// each frame.
    /// </summary>
    public void PlayAnimation(float fDuration = 0.5f) {
        if (m_animCoroutine != null) {
            StopCoroutine(m_animCoroutine);
        }
        m_animCoroutine = StartCoroutine(PlayAnimationRoutine(fDuration));
    }

    public void CreateBorders(CellArrayModel cells, int nCellSize) {
        // init border material
        Material oMat = (Material) Instantiate(lwAssetHolder.GetArrayAssetElement<Material>("Border_Material", 0));
        
        // add meshrender
        m_meshRenderer = gameObject.AddComponent<MeshRenderer>();
        m_meshRenderer.sortingLayerName = "GridFX";

        // init border linesrenderer
        m_border = gameObject.AddComponent<lwLinesRendererGR>();
        // lwLinesRendererGR is added to this same GameObject, so these two lines move and relayer
        // the whole GridShape object.
        m_border.transform.position = new Vector3(0f, 0f, -500f);
        m_border.gameObject.layer = LayerMask.NameToLayer("UI");
        
        m_border.m_material = oMat;
        m_border.UseRenderer = true;
        m_border.UseContinuousLines = false;
        m_border.BorderSize = 2;

        m_cellsBordersCount = ComputeBorderNeedsByCells(cells);
                
        // loop for draw border
        bool bBreak = true;
        // Each pass traces one closed outline; the cap of 100 only stops a runaway loop.
        for (int i = 0; bBreak && i < 100; i++) {
            
            // get first no null cell + border ref
            int nCellOrigin = -1;
            BorderWay eWayOrigin = BorderWay.Up;
            // Runs out, and ends the loop, once every cell mask is zero.
            if (GetNextBorder(m_cellsBordersCount, out nCellOrigin, out eWayOrigin) == false) {
                // no more cells with border to draw
                bBreak = false;
                continue;
            }
            
            // loop for close class border
            bool bBorderClosed = false;
            // bIncrease starts true, so the first run goes rightwards on an Up or Down side and
            // downwards on a Left or Right side.
            bool bIncrease = true;
            BorderWay eWayCurrent = eWayOrigin;
            int nCell0 = nCellOrigin;
            // A trace that starts on a Down edge opens with the inside-corner flag set; on the
            // other sides it opens with it cleared.
            bool bInsideCorner0 = (eWayCurrent == BorderWay.Down);
            // Each call follows one straight run and returns the cell, and through eWayCurrent the
            // side, where the next run starts; the outline is closed when that pair matches the
            // starting pair.
            for (int j = 0; bBorderClosed == false && j < 100; j++) {
                // nCell0 is index of next corner cell
                nCell0 = SearchNextCorner(cells, nCell0, nCellSize, m_border, ref bIncrease, ref eWayCurrent, ref bInsideCorner0);
                
                // check if border is closed
                bBorderClosed = (nCell0 == nCellOrigin && eWayCurrent == eWayOrigin);
            }
            
            // Reached only when 100 runs never returned to the starting cell and side, leaving the
            // outline open.
            if (bBorderClosed == false) {
                Debug.LogError("Call PC! Error in GridShapeViewGeneration, In BorderClose loop");
            }
        }
        
        // bBreak stays true only if all 100 passes found an outline, without GetNextBorder ever
        // running out.
        if (bBreak == true) {
            Debug.LogError("Call PC! Error in GridShapeViewGeneration");
        }
        
        // update border render
        m_border.ApplyLines();
        // The mesh starts fully transparent; only PlayAnimationRoutine raises the alpha.
        ChangeAlpha(0f, m_border);
    }
    
    /// <summary>
    /// Scans in index order and picks the lowest set bit of the first non-zero mask, checked Up,
    /// Right, Down, Left; a mask of 12 (Down and Left) gives Down. Returns false with nId -1 when
    /// every mask is zero.
    /// </summary>
    bool GetNextBorder(int[] cells, out int nId, out BorderWay way) {
        way = BorderWay.Up;
        nId = -1;
        for (int i = 0; i < cells.Length; i++) {
            if (cells[i] > 0) {
                nId = i;
                bool bFound = false;
                for (int j = 0; j < 4 && bFound == false; j++) {
                    if ((cells[i] & (1<<j)) != 0) {
                        bFound = true;
                        way = (BorderWay) j;
                    }
                }
                return true;
            }
        }
        return false;
    }

    /*! Creation of perpendicular lines needed for draw
    */
    int[] ComputeBorderNeedsByCells(CellArrayModel cells) {
        // init member
        int[] cellsMap = new int[cells.nArraySize];

        int nId = 0;
        int nWidth = (int)cells.nWidth;
        int nHeight = (int)cells.nHeight;
        
        // Cells are visited row by row, so nId equals y * nWidth + x. Each neighbour test checks x
        // or y against the grid edge first, so the short-circuit never reads past a row or the
        // array. A playable cell with no playable neighbours gets 15; non-playable cells get 0.
        for (int y = 0; y < nHeight; y++)
            for (int x = 0; x < nWidth; x++) {
                CellModel oCell = cells[nId];
                int nNeedBorder = 0;
                if (oCell.IsPlayableCell()) {
                    if (x == 0 || !cells[nId - 1].IsPlayableCell()) {
                        nNeedBorder |= 1 << (int) BorderWay.Left;
                    }
                    if (x == nWidth - 1 || !cells[nId + 1].IsPlayableCell()) {
                        nNeedBorder |= 1 << (int)BorderWay.Right;
                    }
                    if (y == 0 || !cells[nId - nWidth].IsPlayableCell()) {
                        nNeedBorder |= 1 << (int)BorderWay.Up;
                    }
                    if (y == nHeight - 1 || !cells[nId + nWidth].IsPlayableCell()) {
                        nNeedBorder |= 1 << (int)BorderWay.Down;
                    }
                }
                cellsMap[nId] = nNeedBorder;
                nId++;
            }
        
        return cellsMap;
        
    }
    
    /// <summary>
    /// Logs the masks as a text grid, one row per line.
    /// </summary>
    void DebugPrintBordersCell(int[] borders, int nWidth, int nHeight) {
        string strLog = string.Empty;
        int nIId = 0;
        for (int y = 0; y < nHeight; y++) {
            for (int x = 0; x < nWidth; x++) {
                strLog = strLog + borders[nIId++] + " ";
            }
            strLog += "\n";
        }
        Debug.Log(strLog);
    }

    /// <summary>
    /// Walks from nCellId along side way, cell by cell, until that run ends, then adds one quad for
    /// the run. It updates way and bIncrease to the next run's side and direction and returns the
    /// cell that run starts from. bIncrease means moving toward higher indices: rightwards for Up
    /// and Down, downwards for Left and Right.
    /// </summary>
    int SearchNextCorner(CellArrayModel cells, int nCellId, int nCellSize, lwLinesRendererGR border, ref bool bIncrease, ref BorderWay way, ref bool bInsideCorner) {
        int nStep = 0;
        int nOtherAxisStep = 0;
        // X is width, Y is height
        int nWidth = (int) cells.nWidth;
        int nHeight = (int) cells.nHeight;

        // when ref between current search way and tested cell not exist, this cell is next cell (bIncrease == way decreased)
        int nEraseFilter = ~(1 << (int)way);

        // nStep moves along the side (±1 within a row, ±nWidth within a column). nOtherAxisStep
        // points across the side to the neighbour, such as -nWidth to the cell above for Up.
        switch (way) {
            case BorderWay.Up:
                if (bIncrease) {
                    nStep = 1;
                } else {
                    nStep = -1;
                }
                nOtherAxisStep = -nWidth;
                break;

            case BorderWay.Right:
                if (bIncrease) {
                    nStep = 1;
                } else {
                    nStep = -1;
                }
                nStep *= nWidth;
                nOtherAxisStep = 1;
                break;

            case BorderWay.Down:
                if (bIncrease) {
                    nStep = 1;
                } else {
                    nStep = -1;
                }
                nOtherAxisStep = nWidth;
                break;

            case BorderWay.Left:
                if (bIncrease) {
                    nStep = 1;
                } else {
                    nStep = -1;
                }
                nStep *= nWidth;
                nOtherAxisStep = -1;
                break;
        }

        int nInCornerFromCell = -1;
        int nCell0 = nCellId;
        while (nInCornerFromCell == -1) {
            int nWayCell = nCell0 + nStep;

            // exit condition1, next step aren't borduration
            if (!IsCellNext(nCell0, nWayCell, nWidth, way)) {
                nInCornerFromCell = nCell0;
                AddMeshBorder(nCellId, nInCornerFromCell, way, cells, nCellSize, ref bInsideCorner, false, bIncrease, border);
                
                // non corner border continue, but inverse way direction
                switch (way) {
                    case BorderWay.Up:
                    case BorderWay.Down:
                        int nXWayCell = nWayCell % nWidth;
                        // A top side walked right to the last column continues down the Right
                        // side; a bottom side walked left to column 0 continues up the Left side.
                        if ((nXWayCell == 0 && bIncrease) || (nXWayCell == nWidth - 1 && bIncrease == false)) {
                            bool bWasUp = (way == BorderWay.Up);
                            way = bIncrease ? BorderWay.Right : BorderWay.Left;
                            bIncrease = bWasUp;
                        }
                        break;
                    case BorderWay.Left:
                    case BorderWay.Right:
                        int nYWayCell = nWayCell / nWidth;
                        // Past the bottom while walking down, the run turns onto the Down side
                        // going left; past the top while walking up, onto the Up side going right.
                        if ((nYWayCell >= nHeight && bIncrease) || (nWayCell < 0 && bIncrease == false)) {
                            bool bWasLeft = (way == BorderWay.Left);
                            way = bIncrease ? BorderWay.Down : BorderWay.Up;
                            bIncrease = bWasLeft;
                        }
                        break;
                }
            }

            // exit condition2, outside corner border found
            if (nInCornerFromCell == -1) {
                // If the cell diagonally ahead across the side is playable, the outline bends
                // around it. For width 10, an Up side walked right from cell 12 to 13 with cell 3
                // playable makes the next run the Left side of cell 3, going up.
                int nNextOutsideCorner = nWayCell + nOtherAxisStep;
                if (IsCellNext(nNextOutsideCorner, nWayCell, nWidth, way, false) && IsCellValid(cells, nNextOutsideCorner)) {
                    nInCornerFromCell = nNextOutsideCorner;
                    // The run ends at nCell0 with its end flag true, which pulls that end of the
                    // band inward.
                    AddMeshBorder(nCellId, nCell0, way, cells, nCellSize, ref bInsideCorner, true, bIncrease, border);
                    switch (way) {
                        case BorderWay.Up:
                            way = bIncrease ? BorderWay.Left : BorderWay.Right;
                            bIncrease = false;
                            break;

                        case BorderWay.Right:
                            way = bIncrease ? BorderWay.Up : BorderWay.Down;
                            bIncrease = true;
                            break;

                        case BorderWay.Down:
                            way = bIncrease ? BorderWay.Left : BorderWay.Right;
                            bIncrease = true;
                            break;

                        case BorderWay.Left:
                            way = bIncrease ? BorderWay.Up : BorderWay.Down;
                            bIncrease = false;
                            break;
                    }
                }
            }

            // exit condition3, inside corner border found
            if (nInCornerFromCell == -1) {
                int nNextInsideCorner = nWayCell;
                // When no playable cell lies ahead, or the index is off the array, the run ends at
                // nCell0 and turns onto nCell0's own next side. An Up side walked right turns onto
                // the Right side of the same cell, going down.
                if (IsCellValid(cells, nNextInsideCorner) == false) {
                    nInCornerFromCell = nCell0;
                    AddMeshBorder(nCellId, nInCornerFromCell, way, cells, nCellSize, ref bInsideCorner, false, bIncrease, border);
                    switch (way) {
                        case BorderWay.Up:
                            way = bIncrease ? BorderWay.Right : BorderWay.Left;
                            bIncrease = true;
                            break;

                        case BorderWay.Right:
                            way = bIncrease ? BorderWay.Down : BorderWay.Up;
                            bIncrease = false;
                            break;

                        case BorderWay.Down:
                            way = bIncrease ? BorderWay.Right : BorderWay.Left;
                            bIncrease = false;
                            break;

                        case BorderWay.Left:
                            way = bIncrease ? BorderWay.Down : BorderWay.Up;
                            bIncrease = true;
                            break;
                    }
                }
            }

            // unset state of filtered border
            m_cellsBordersCount[nCell0] &= nEraseFilter;
            nCell0 = nWayCell;
        }
        return nInCornerFromCell;
    }

    /// <summary>
    /// Negative or past-the-end indices count as non-playable.
    /// </summary>
    bool IsCellValid(CellArrayModel cells, int nId) {
        if (nId >= 0 && nId < cells.nArraySize) {
            if (cells[nId].IsPlayableCell()) {
                return true;
            }
        }
        return false;
    }

    /*! Check if cells n1 & n2 is valid for border generator, border form can works only with X axis or Z axis (not both in 1 cell)
    */
    bool IsCellNext(int n1, int n2, int nGridWidth, BorderWay way, bool bInTheWay = true) {
        // A negative product means exactly one index is negative, i.e. a step went above row 0.
        if (n1 * n2 < 0) {
            return false;
        }
        int nX1 = n1 % nGridWidth;
        int nX2 = n2 % nGridWidth;
        
        int nY1 = n1 / nGridWidth;
        int nY2 = n2 / nGridWidth;
        
        bool bAxisY = nY1 == nY2;
        bool bAxisX = nX1 == nX2;

        // bInTheWay tests the axis along the side (same row for Up and Down, same column for Left
        // and Right); false tests the axis across it.
        return (way == BorderWay.Up || way == BorderWay.Down) ? (bInTheWay ? bAxisY : bAxisX) : (bInTheWay ? bAxisX : bAxisY);
    }
    
    /// <summary>
    /// Adds one quad along side way of the cells n1 to n2, in either order, with x = column ×
    /// nCellSize and y = −row × nCellSize. The two inner vertices lie on the cell edge, and the
    /// outer ones lie fBorderSize further out. A true corner flag moves that end's outer vertex
    /// inward by fBorderSize and false moves it outward, giving mitred ends. The end flag is handed
    /// back through bInsideCorner0 as the next run's start flag.
    /// </summary>
    void AddMeshBorder(int n1, int n2, BorderWay way, CellArrayModel cells, int nCellSize, ref bool bInsideCorner0, bool bInsideCorner1, bool bIncrease, lwLinesRendererGR border) {
        int nWidth = (int)cells.nWidth;
        
        int nX1 = n1 % nWidth;
        int nX2 = n2 % nWidth;
        int nY1 = n1 / nWidth;
        int nY2 = n2 / nWidth;
        
        int nXMin = Mathf.Min(nX1, nX2);
        int nXMax = Mathf.Max(nX1, nX2);
        int nYMin = Mathf.Min(nY1, nY2);
        int nYMax = Mathf.Max(nY1, nY2);

        float fBorderSize = fBORDERSIZE_CELLRATIO * nCellSize;
        bool bIn0 = bInsideCorner0;
        bool bIn1 = bInsideCorner1;
        // The flags arrive in walking order, but the vertices below come from min/max coordinates;
        // this swap maps start and end flags onto the geometric ends each case uses.
        if ((bIncrease && way != BorderWay.Up) || (!bIncrease && way == BorderWay.Up)) {
            bIn0 = bInsideCorner1;
            bIn1 = bInsideCorner0;
        }
        
        Vector3[] avVerticies = new Vector3[4];

        switch (way) {
            case BorderWay.Up:
                // Example with nCellSize 64 (band 16), Up side of cells 2 to 4 in row 0: vU1 is
                // (128, 0) and vU2 (320, 0). The outer vertices sit at y 16, with x 144 or 112 and
                // 304 or 336 depending on the flags.
                Vector3 vU1 = new Vector3(nXMin * (float)nCellSize, -(float)nCellSize * nYMin, 0f);
                Vector3 vU2 = new Vector3((nXMax + 1) * (float)nCellSize, -(float)nCellSize * nYMin, 0f);
                avVerticies[0] = vU1;
                avVerticies[1] = new Vector3(vU1.x + (bIn0 ? fBorderSize : -fBorderSize), vU1.y + fBorderSize, 0f);
                avVerticies[2] = vU2;
                avVerticies[3] = new Vector3(vU2.x + (bIn1 ? -fBorderSize : fBorderSize), vU2.y + fBorderSize, 0f);
                break;
            case BorderWay.Down:
                Vector3 vD1 = new Vector3(nXMin * (float)nCellSize, -(float)nCellSize * (1 + nYMax), 0f);
                Vector3 vD2 = new Vector3((nXMax + 1) * (float)nCellSize, -(float)nCellSize * (1 + nYMax), 0f);
                avVerticies[0] = vD2;
                avVerticies[1] = new Vector3(vD2.x + (bIn0 ? -fBorderSize : fBorderSize), vD2.y - fBorderSize, 0f);
                avVerticies[2] = vD1;
                avVerticies[3] = new Vector3(vD1.x + (bIn1 ? fBorderSize : -fBorderSize), vD1.y - fBorderSize, 0f);
                break;
            case BorderWay.Left:
                Vector3 vL1 = new Vector3(nXMin * (float)nCellSize, -(float)nCellSize * nYMin, 0f);
                Vector3 vL2 = new Vector3(nXMin * (float)nCellSize, -(float)nCellSize * (1f + nYMax), 0f);
                avVerticies[0] = vL2;
                avVerticies[1] = new Vector3(vL2.x - fBorderSize, vL2.y + (bIn0 ? fBorderSize : -fBorderSize), 0f);
                avVerticies[2] = vL1;
                avVerticies[3] = new Vector3(vL1.x - fBorderSize, vL1.y + (bIn1 ? -fBorderSize : fBorderSize), 0f);
                break;
            case BorderWay.Right:
                Vector3 vR1 = new Vector3((nXMax + 1) * (float)nCellSize, -(float)nCellSize * nYMin, 0f);
                Vector3 vR2 = new Vector3((nXMax + 1) * (float)nCellSize, -(float)nCellSize * (1f + nYMax), 0f);
                avVerticies[0] = vR1;
                avVerticies[1] = new Vector3(vR1.x + fBorderSize, vR1.y + (bIn1 ? -fBorderSize : fBorderSize), 0f);
                avVerticies[2] = vR2;
                avVerticies[3] = new Vector3(vR2.x + fBorderSize, vR2.y + (bIn0 ? fBorderSize : -fBorderSize), 0f);
                break;
        }
        // Vertices alternate edge and outer points and run clockwise on screen (Up left to right,
        // Right top to bottom, Down right to left, Left bottom to top). So u follows the outline,
        // and v goes from 0 at the cell edge to 1 at the outer edge.
        border.AddQuad(avVerticies, Color.white, new []{ new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 0f), new Vector2(1f, 1f) });
        bInsideCorner0 = bInsideCorner1;
    }

    void ChangeUv(float f, lwLinesRendererGR border) {
        // Every quad gets the same UVs, with v shifted by −f to scroll the texture across the
        // band's width; f 0 restores the layout set in AddMeshBorder.
        Vector2[] avNewUv = new []{ new Vector2(0f, -f), new Vector2(0f, 1f - f), new Vector2(1f, -f), new Vector2(1f, 1f - f) };
        Mesh mesh = border.mesh;
        int nQuadCount = border.lines.Count;
        Vector2[] avElemUv = new Vector2[nQuadCount * 4];
        for (int i = 0; i < nQuadCount; i++) {
            avElemUv[i * 4] = avNewUv[0];
            avElemUv[i * 4 + 1] = avNewUv[1];
            avElemUv[i * 4 + 2] = avNewUv[2];
            avElemUv[i * 4 + 3] = avNewUv[3];
        }
        mesh.uv = avElemUv;
        mesh.RecalculateNormals();
    }

    void ChangeAlpha(float fAlpha, lwLinesRendererGR border) {
        // Every vertex becomes white with the clamped alpha; mesh.colors returns a copy, so the
        // array is assigned back.
        fAlpha = Mathf.Clamp01(fAlpha);
        Color oNewColor = new Color(1f, 1f, 1f, fAlpha);
        Mesh mesh = border.mesh;
        Color[] colTemp = mesh.colors;
        for (int i = 0; i < colTemp.Length; i++) {
            colTemp[i] = oNewColor;
        }
        mesh.colors = colTemp;
    }
    
    /// <summary>
    /// Shows the border for fDuration seconds. Each frame, the elapsed fraction (0 to just under 1)
    /// feeds two curve assets: one gives the alpha, the other a UV offset scaled by 0.75. With
    /// fDuration 0.5, 0.25 s elapsed gives ratio 0.5. With fDuration 0 or less, the renderer is
    /// enabled and hidden in the same frame.
    /// </summary>
    IEnumerator PlayAnimationRoutine(float fDuration) {
        // open animation of border
        float fAlpha = 1f;

        float fTime = Time.time;
        CurveFunctionParameter uvMoveParam = lwAssetHolder.GetArrayAssetElement<CurveFunctionParameter>("CurveFunctions", 3);
        CurveFunctionParameter fadeParam = lwAssetHolder.GetArrayAssetElement<CurveFunctionParameter>("CurveFunctions", 4);
        m_meshRenderer.enabled = true;
        while (Time.time - fTime < fDuration) {
            float fRatio = (Time.time - fTime) / fDuration;
            fAlpha = fadeParam.GetValue(fRatio);
            float fUv = uvMoveParam.GetValue(fRatio) * .75f;
            ChangeUv(fUv, m_border);
            ChangeAlpha(fAlpha, m_border);
            yield return null;
        }
        // Hidden again once time runs out, whatever alpha was last set.
        m_meshRenderer.enabled = false;
    }
}
