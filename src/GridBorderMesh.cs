/*
 * Builds a Unity mesh of border quads around the filled cells of a row-major grid, where a cell
 * value of 1 marks a filled cell. Init stores the grid. CreateBorders computes a per-cell bitmask
 * of sides that face an empty cell or the grid edge. It then repeatedly picks a remaining side and
 * walks its outline with SearchNextCorner until the walk returns to the start. Each straight run
 * between corners becomes one quad through AddMeshBorder, and each walked side is cleared from the
 * bitmask so the next pick moves on. ChangeUv and ChangeAlpha later rewrite the finished mesh's
 * UVs and vertex colors.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridBorderMesh {
    /// <summary>
    /// Side of a cell; the numeric values 0 to 3 are bit positions in the per-cell masks, so Up is
    /// 1, Right 2, Down 4 and Left 8.
    /// </summary>
    enum BorderWay{
        Up,
        Right,
        Down,
        Left
    }

    /// <summary>
    /// Row-major grid with index y*m_nWidth+x and row 0 at the top; 1 means filled. Init keeps the
    /// caller's array itself, not a copy.
    /// </summary>
    int[] m_datas;
    int m_nWidth;
    int m_nHeight;
    /// <summary>
    /// Border thickness as a fraction of a cell; AddMeshBorder multiplies it by the cell size.
    /// </summary>
    float m_fBorderSize;
    
    /// <summary>
    /// Per-cell mask of sides still to be traced; built by ComputeBorderNeedsByCells and cleared
    /// side by side by SearchNextCorner, which is what lets the outer loop in CreateBorders end.
    /// </summary>
    int[] m_cellsBordersCount;

    lwLinesMesh m_border;


    public GridBorderMesh () {
        m_border = new lwLinesMesh();
    }

    public System.Action<Mesh> onUpdateMesh { set { m_border.onUpdateMesh = value; } }

    public Mesh borderMesh { get { return m_border.mesh; } }


    /// <summary>
    /// Must run before CreateBorders, which indexes datas by y*nWidth+x, so datas needs at least
    /// nWidth*nHeight entries.
    /// </summary>
    public void Init (int[] datas, int nWidth, int nHeight, float fBorderSize) {
        m_datas = datas;
        m_nWidth = nWidth;
        m_nHeight = nHeight;
        m_fBorderSize = fBorderSize;
    }

    /// <summary>
    /// fCellSize scales grid coordinates into mesh units. Each outer pass traces one closed
    /// outline, and the inner pass stops once the walk is back on the start cell and start side.
    /// Both loops are capped at 100, so more than 100 outlines, or more than 100 corners in one
    /// outline, logs an error and leaves sides untraced.
    /// </summary>
    public void CreateBorders (float fCellSize) {
        m_border.ClearLines();
        m_border.UseContinuousLines = false;
        m_border.BorderSize = 2;

        // compute border needs case;
        m_cellsBordersCount = ComputeBorderNeedsByCells();

        // find each border to create
        bool bFindOne = true;
        for (int i=0; i<100 && bFindOne; ++i) {
            int nBorderStart = -1;
            BorderWay bwStart = BorderWay.Up;
            if (GetNextBorder(m_cellsBordersCount, out nBorderStart, out bwStart)) {
                // close a border
                bool bBorderClose = false;
                bool bIncrease = true;
                BorderWay bwOld = bwStart;
                int start2 = nBorderStart;
                // A trace that starts on a Down side begins with the start-corner flag set to
                // inside; any other start side begins with it set to outside.
                bool bInside = (bwOld == BorderWay.Down);
                for (int j=0; !bBorderClose && j<100; ++j) {
                    // search next corner
                    start2 = SearchNextCorner(start2, fCellSize, ref bIncrease, ref bwOld, ref bInside);
                    // SearchNextCorner returns the cell the next run starts from and updates the
                    // side, direction and corner flag in place.
                    bBorderClose = (start2 == nBorderStart && bwOld == bwStart);
                }
                if (!bBorderClose) {
                    Debug.LogError("Call TK! Error in GridShapeViewGeneration, In BorderClose loop");
                }
            }
            else {
                bFindOne = false;
            }
        }

        // Still true here only when the 100-outline cap ended the loop.
        if (bFindOne) {
            Debug.LogError("Call TK! Error in GridShapeViewGeneration");
        }

        m_border.ApplyLines();
    }

    /// <summary>
    /// For each filled cell, sets the bit of every side whose neighbour is off the grid or empty;
    /// the x and y edge tests short-circuit before the neighbour lookup, so indices stay in range.
    /// Example: a lone filled cell in a 1x1 grid gets 15, all four sides, and empty cells get 0.
    /// </summary>
    int[] ComputeBorderNeedsByCells () {
        int[] cells = new int[m_datas.Length];
        
        int i = 0;
        for (int y=0; y<m_nHeight; ++y) {
            for (int x=0; x<m_nWidth; ++x) {
                int need = 0;
                if (m_datas[i] == 1) {
                    if (x == 0 || m_datas[i-1] == 0) need |= 1 << ((int)BorderWay.Left);
                    if (x == m_nWidth-1 || m_datas[i+1] == 0) need |= 1 << ((int)BorderWay.Right);
                    if (y == 0 || m_datas[i-m_nWidth] == 0) need |= 1 << ((int)BorderWay.Up);
                    if (y == m_nHeight-1 || m_datas[i+m_nWidth] == 0) need |= 1 << ((int)BorderWay.Down);
                }
                cells[i] = need;
                ++i;
            }
        }
        return cells;
    }

    /// <summary>
    /// Picks the first cell in index order with any side left, and its lowest set bit, so Up wins
    /// over Right, Down and Left. Returns false once every mask is zero.
    /// </summary>
    bool GetNextBorder (int[] borderCells, out int nId, out BorderWay way) {
        way = BorderWay.Up;
        nId = -1;
        for (int i=0; i<borderCells.Length; ++i) {
            if (borderCells[i] > 0) {
                nId = i;
                bool bFound = false;
                for (int j=0; j<4 && !bFound; ++j) {
                    if ((borderCells[i] & (1 << j)) != 0) {
                        bFound = true;
                        way = (BorderWay)j;
                    }
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Walks along side way of consecutive cells until the outline turns. ndelta1 steps along the
    /// side: ±1 within a row for Up/Down, ±width within a column for Right/Left, with the sign from
    /// bIncrease. ndelta2 steps across the side to the neighbour it faces. The walk ends when the
    /// next cell leaves the row or column, when the diagonal cell across the side is filled, or
    /// when the next cell is empty; each case adds one quad and sets the new side and direction.
    /// </summary>
    int SearchNextCorner (int nCellId, float fCellSize, ref bool bIncrease, ref BorderWay way, ref bool bInsideCorner) {
        int ndelta1 = 0;
        int ndelta2 = 0;
        // Mask that removes the traced side from each visited cell.
        int clearMask = ~(1 << ((int)way));

        switch (way) {
            case BorderWay.Up: {
                ndelta1 = bIncrease ? 1 : -1;
                ndelta2 = -m_nWidth;
                break;
            }
            case BorderWay.Right: {
                ndelta1 = (bIncrease ? 1 : -1) * m_nWidth;
                ndelta2 =  1;
                break;
            }
            case BorderWay.Down: {
                ndelta1 = bIncrease ? 1 : -1;
                ndelta2 = + m_nWidth;
                break;
            }
            case BorderWay.Left: {
                ndelta1 = (bIncrease ? 1 : -1) * m_nWidth;
                ndelta2 =  -1;
                break;
            }
        }
        int nCornerFound = -1;
        int start = nCellId;
        while (nCornerFound == -1) {
            int next1 = start + ndelta1;    // +1
            // Example: width 4, stepping Up while increasing from cell 3 to cell 4 changes row, so
            // cell 3 ends the run at the grid's right edge.
            if (!IsCellNext (start, next1, way)) {
                // next cell should be on the right side, so the shape turn right, so it's an outside corner
                nCornerFound = start;
                AddMeshBorder (nCellId, nCornerFound, way, fCellSize, ref bInsideCorner, false, bIncrease);
                switch (way) {
                    case BorderWay.Up: {
                            int nWidthPos = next1 % m_nWidth;
                            // Reaching a row end while moving right turns onto the Right side
                            // going down; reaching the row start while moving left turns onto the
                            // Left side going down.
                            if ((nWidthPos == 0 && bIncrease) || (nWidthPos == m_nWidth-1 && !bIncrease)) {
                                way = bIncrease ? BorderWay.Right : BorderWay.Left;
                                bIncrease = true;
                            }
                            break;
                        }
                    case BorderWay.Right: {
                            int nHeight = next1 / m_nWidth;
                            if ((nHeight == 0 && !bIncrease) || (nHeight >= m_nHeight && bIncrease)) {
                                way = bIncrease ? BorderWay.Down : BorderWay.Up;
                                bIncrease = false;
                            }
                            break;
                        }
                    case BorderWay.Down: {
                            int nWidthPos = next1 % m_nWidth;
                            if ((nWidthPos == 0 && bIncrease) || (nWidthPos == m_nWidth-1 && !bIncrease)) {
                                way = bIncrease ? BorderWay.Right : BorderWay.Left;
                                bIncrease = false;
                            }
                            break;
                        }
                    case BorderWay.Left: {
                            int nHeight = next1 / m_nWidth;
                            if ((nHeight >= m_nHeight && bIncrease) || (next1 < 0 && !bIncrease)) {
                                way = bIncrease ? BorderWay.Down : BorderWay.Up;
                                bIncrease = true;
                            }
                            break;
                        }
                }
            }

            if (nCornerFound == -1) {
                // The diagonal cell: one step along the side, then one step across it.
                int next2 = next1 + ndelta2;    // +1 +on & stright corner
                // If that diagonal cell is filled and the step across stayed in line, the outline
                // turns outward around it; the run ends at start with an inside corner and the
                // next run begins at next2. Example: tracing Up while moving right, a filled cell
                // up-right makes the walk follow that cell's Left side upward.
                if (IsCellNext (next1, next2, way, false) && IsCellValid (next2)) {
                    nCornerFound = next2;
                    AddMeshBorder (nCellId, start, way, fCellSize, ref bInsideCorner, true, bIncrease);
                    switch (way) {
                        case BorderWay.Up: {
                                way = bIncrease ? BorderWay.Left : BorderWay.Right;
                                bIncrease = false;
                                break;
                            }
                        case BorderWay.Right: {
                                way = bIncrease ? BorderWay.Up : BorderWay.Down;
                                bIncrease = true;
                                break;
                            }
                        case BorderWay.Down: {
                                way = bIncrease ? BorderWay.Left : BorderWay.Right;
                                bIncrease = true;
                                break;
                            }
                        case BorderWay.Left: {
                                way = bIncrease ? BorderWay.Up : BorderWay.Down;
                                bIncrease = false;
                                break;
                            }
                    }
                }
            }

            if (nCornerFound == -1) {
                int next3 = next1;
                // Here the next cell is in line but empty, so the run ends at start and the
                // outline carries on around another side of the same cell, e.g. Up moving right
                // turns to Right moving down.
                if (!IsCellValid (next3)) {
                    // contine along the same way, new inside corner
                    nCornerFound = start;
                    AddMeshBorder (nCellId, nCornerFound, way, fCellSize, ref bInsideCorner, false, bIncrease);
                    switch (way) {
                        case BorderWay.Up: {
                                way = bIncrease ? BorderWay.Right : BorderWay.Left;
                                bIncrease = true;
                                break;
                            }
                        case BorderWay.Right: {
                                way = bIncrease ? BorderWay.Down : BorderWay.Up;
                                bIncrease = false;
                                break;
                            }
                        case BorderWay.Down: {
                                way = bIncrease ? BorderWay.Right : BorderWay.Left;
                                bIncrease = false;
                                break;
                            }
                        case BorderWay.Left: {
                                way = bIncrease ? BorderWay.Down : BorderWay.Up;
                                bIncrease = true;
                                break;
                            }
                    }
                }
            }

            // Clears the walked side even on the corner cell, so GetNextBorder never offers it
            // again.
            m_cellsBordersCount[start] &= clearMask;
            start = next1; // cellNext
        }

        return nCornerFound;
    }

    bool IsCellValid (int nId) {
        if (nId >= 0 && nId < m_datas.Length) {
            if (m_datas[nId] == 1) {
                return true;
            }
        }
        return false;
    }

    bool IsCellNext (int n1, int n2, BorderWay way, bool bInTheWay = true) {
        // A negative product means exactly one index is negative and so off the grid.
        if (n1 * n2 < 0) {
            return false;
        }
        // With bInTheWay true the step must stay in the same row for Up/Down or the same column
        // for Right/Left; with false the test swaps, checking a step across the side. Example:
        // width 4, cells 3 and 4 lie in rows 0 and 1, so an in-the-way Up/Down step between them
        // fails.
        int x1 = n1 % m_nWidth;
        int x2 = n2 % m_nWidth;
        int y1 = n1 / m_nWidth;
        int y2 = n2 / m_nWidth;

        bool bEquelsWidth = (y1 == y2);
        bool bEquelsHeight = (x1 == x2);
        if (way == BorderWay.Up || way == BorderWay.Down) {
            return bInTheWay ? bEquelsWidth : bEquelsHeight;
        }
        else {
            return bInTheWay ? bEquelsHeight : bEquelsWidth;
        }
    }

    /// <summary>
    /// n1 and n2 are the first and last cells of a straight run, and the quad spans their bounding
    /// cells along the given side. Grid x maps to x*fCellSize and row y to -y*fCellSize, so rows go
    /// downward in the mesh. Vertices 0 and 2 lie on the cell edge, and 1 and 3 are pushed outward
    /// by the border thickness.
    /// </summary>
    void AddMeshBorder (int n1, int n2, BorderWay way, float fCellSize, ref bool bInsideCorner0, bool bInsideCorner1, bool bIncrease) {

        int x1 = n1 % m_nWidth;
        int x2 = n2 % m_nWidth;
        int y1 = n1 / m_nWidth;
        int y2 = n2 / m_nWidth;

        int nMinX = Mathf.Min(x1, x2);
        int nMaxX = Mathf.Max(x1, x2);
        int nMinY = Mathf.Min(y1, y2);
        int nMaxY = Mathf.Max(y1, y2);

        float fNewBorderSize = m_fBorderSize * fCellSize;

        // inverse corner is it's direction is increasing
        bool bInCornerCorrected0 = bInsideCorner0;
        bool bInCornerCorrected1 = bInsideCorner1;
        // The flags describe the walk's start and end, but the quad is built from its min and max
        // ends, so when the walk runs against that order the two flags are swapped.
        if ((bIncrease && way != BorderWay.Up) ||
            (!bIncrease && way == BorderWay.Up)) {

            bInCornerCorrected0 = bInsideCorner1;
            bInCornerCorrected1 = bInsideCorner0;
        }

        Vector3[] arrQuadVertexs = new Vector3[4];
        switch (way) {
            case BorderWay.Up: {
                    Vector3 a = new Vector3 (nMinX * fCellSize, -fCellSize * (nMinY + 0f), 0);
                    Vector3 b = new Vector3 ((nMaxX + 1f) * fCellSize, -fCellSize * (nMinY + 0f), 0);
                    arrQuadVertexs[0] = a;
                    // An outside corner extends the outer edge past the run's end by the thickness
                    // so neighbouring quads meet; an inside corner pulls it back by the same
                    // amount. Example: cell size 1, thickness 0.1, an Up run over cells 0 to 2 has
                    // edge (0,0) to (3,0), and its outer vertices sit at y 0.1 and x -0.1 and 3.1
                    // for outside corners.
                    arrQuadVertexs[1] = new Vector3 (a.x + (bInCornerCorrected0?fNewBorderSize:-fNewBorderSize), a.y + fNewBorderSize, 0);
                    arrQuadVertexs[2] = b;
                    arrQuadVertexs[3] = new Vector3 (b.x + (bInCornerCorrected1?-fNewBorderSize:fNewBorderSize), b.y + fNewBorderSize, 0);
                    break;
                }
            case BorderWay.Down: {
                    Vector3 a = new Vector3 (nMinX * fCellSize, -fCellSize * (1f + nMaxY + 0f), 0);
                    Vector3 b = new Vector3 ((nMaxX + 1f) * fCellSize, -fCellSize * (1f + nMaxY + 0f), 0);
                    arrQuadVertexs[0] = b;
                    arrQuadVertexs[1] = new Vector3 (b.x + (bInCornerCorrected0?-fNewBorderSize:fNewBorderSize), b.y - fNewBorderSize, 0);
                    arrQuadVertexs[2] = a;
                    arrQuadVertexs[3] = new Vector3 (a.x + (bInCornerCorrected1?fNewBorderSize:-fNewBorderSize), a.y - fNewBorderSize, 0);
                    break;
                }
            case BorderWay.Left: {
                    Vector3 a = new Vector3 (nMinX * fCellSize, -fCellSize * (nMinY + 0f), 0);
                    Vector3 b = new Vector3 (nMinX * fCellSize, -fCellSize * (1f + nMaxY + 0f), 0);
                    arrQuadVertexs[0] = b;
                    arrQuadVertexs[1] = new Vector3 (b.x - fNewBorderSize, b.y + (bInCornerCorrected0?fNewBorderSize:-fNewBorderSize), 0);
                    arrQuadVertexs[2] = a;
                    arrQuadVertexs[3] = new Vector3 (a.x - fNewBorderSize, a.y + (bInCornerCorrected1?-fNewBorderSize:fNewBorderSize), 0);
                    break;
                }
            case BorderWay.Right: {
                    Vector3 a = new Vector3 ((nMaxX + 1f) * fCellSize, -fCellSize * (nMinY + 0f), 0);
                    Vector3 b = new Vector3 ((nMaxX + 1f) * fCellSize, -fCellSize * (1f + nMaxY + 0f), 0);
                    arrQuadVertexs[0] = a;
                    arrQuadVertexs[1] = new Vector3 (a.x + fNewBorderSize, a.y + (bInCornerCorrected1?-fNewBorderSize:fNewBorderSize), 0);
                    arrQuadVertexs[2] = b;
                    arrQuadVertexs[3] = new Vector3 (b.x + fNewBorderSize, b.y + (bInCornerCorrected0?fNewBorderSize:-fNewBorderSize), 0);
                    break;
                }
        }
        // u runs 0 to 1 along the run, and v is 0 on the cell edge and 1 on the outer side.
        m_border.AddQuad (
            arrQuadVertexs,
            Color.white,
            new Vector2[]{ new Vector2 (0, 0), new Vector2 (0, 1), new Vector2 (1, 0), new Vector2 (1, 1) }
        );
            
        // This run's end corner becomes the next run's start corner, which is why the flag is
        // passed by ref.
        bInsideCorner0 = bInsideCorner1;
    }


    /// <summary>
    /// Moves v by -f on every quad while keeping u, so changing f over time slides the texture
    /// across the border's width. Four UVs are written per entry of lines, and Unity accepts a uv
    /// array only when its length matches the mesh's vertex count.
    /// </summary>
    public void ChangeUv (float f) {
        if (m_border == null || m_border.lines == null) {
            return;
        }

        Vector2[] arrAllUvs = new Vector2[]{
            new Vector2 (0, -f),
            new Vector2 (0, 1f-f),
            new Vector2 (1, -f),
            new Vector2 (1, 1f-f)
        };
        int nbPair = m_border.lines.Count;
        var arrUvs = new Vector2[nbPair * 4];
        for (int i = 0; i < nbPair; ++i) {
            arrUvs[i * 4] = arrAllUvs[0];
            arrUvs[i * 4 + 1] = arrAllUvs[1];
            arrUvs[i * 4 + 2] = arrAllUvs[2];
            arrUvs[i * 4 + 3] = arrAllUvs[3];
        }

        m_border.mesh.uv = arrUvs;
        m_border.mesh.RecalculateNormals();

    }

    /// <summary>
    /// Clamps alpha to 0..1 and sets every vertex color to white with that alpha. A mesh with no
    /// vertex colors returns an empty array and stays unchanged.
    /// </summary>
    public void ChangeAlpha (float fAlpha) {
        if (m_border == null || m_border.mesh == null) {
            return;
        }
        fAlpha = Mathf.Clamp01(fAlpha);
        Color c = new Color (1, 1, 1, fAlpha);
        Mesh m = m_border.mesh;
        var arrColors = m.colors;
        for (int i=0; i<arrColors.Length; ++i) {
            arrColors[i] = c;
        }
        m.colors = arrColors;
    }
}
