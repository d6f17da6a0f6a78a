using UnityEngine;

/// <summary>
/// The lower-level visual clue holder, created for each (sequence setup, color) pair. This container
/// is aiming to hold both ClueTableViews (row-held & col-held clues), available as <see cref="rowClue"/>
/// and <see cref="colClue"/>.
/// </summary>
public class ClueColorView : BaseView<ClueColorModel>
{
    private ClueTableView[] m_clueTables = null;

    /// <summary>
    /// For handling alpha altering.
    /// </summary>
    private CanvasGroup m_canvasGroup = null;

    /// <summary>
    /// Index 0 always holds the row table and index 1 the column table, even with InvertedClues,
    /// which only swaps the models.
    /// </summary>
    public ClueTableView rowClue { get { return m_clueTables[0]; } }
    public ClueTableView colClue { get { return m_clueTables[1]; } }

    public void Init(ClueColorModel model, Color color, int nCellSize, Vector2 vTopLeft,
        GameEnums.UsedClues usedClues, GridView.ClueViewInitFlags initFlags)
    {
        SetModel(model);

        m_canvasGroup = gameObject.AddComponent<CanvasGroup>();

        m_clueTables = new ClueTableView[2];

        ClueTableModel rowClue = model.rowClue;
        ClueTableModel colClue = model.colClue;
        // InverseRowsAndCols feeds the column model into the row table and the row model into the
        // column table.
        if ((initFlags & GridView.ClueViewInitFlags.InverseRowsAndCols) > 0)
        {
            rowClue = model.colClue;
            colClue = model.rowClue;
        }

        m_clueTables[0] = CreateClueTable(rowClue, color, nCellSize, true, vTopLeft,
            usedClues == GameEnums.UsedClues.All || usedClues == GameEnums.UsedClues.Row, initFlags);
        m_clueTables[1] = CreateClueTable(colClue, color, nCellSize, false, vTopLeft,
            usedClues == GameEnums.UsedClues.All || usedClues == GameEnums.UsedClues.Col, initFlags);
    }   // End Init

    public void RecreateClues(ClueColorModel model, Color color, int nCellSize, Vector2 vTopLeft,
        GameEnums.UsedClues usedClues, GridView.ClueViewInitFlags initFlags)
    {
        ClueTableModel rowClue = model.rowClue;
        ClueTableModel colClue = model.colClue;
        if ((initFlags & GridView.ClueViewInitFlags.InverseRowsAndCols) > 0)
        {
            rowClue = model.colClue;
            colClue = model.rowClue;
        }
        m_clueTables[0].RecreateClues(rowClue, color, nCellSize, true, vTopLeft, initFlags);
        m_clueTables[1].RecreateClues(colClue, color, nCellSize, false, vTopLeft, initFlags);
    }   // End RecreateClues

    public void ChangeColor(Color color)
    {
        for (int i = 0, nMax = m_clueTables.Length; i < nMax; ++i)
        {
            m_clueTables[i].ChangeColor(color);
        }
    }   // End ChangeColor

    public void Restart()
    {
        for (int i = 0, nMax = m_clueTables.Length; i < nMax; ++i)
        {
            m_clueTables[i].Restart();
        }
    }   // End Restart

    #region public methods

    /// <summary>
    /// NOTE: The preferred set active option as the clueColorArray will call this instead of SetActive.
    /// Functions as usual with <see cref="SetActive(bool)"/> if a <see cref="m_canvasGroup"/> can't be added
    /// at <see cref="Init"/> time
    /// </summary>
    public void SetActive(bool bActive)
    {
        if (m_canvasGroup != null)
        {
            m_canvasGroup.alpha = bActive ? 1 : 0;
        }
        else
        {
            gameObject.SetActive(bActive);
        }
    }
    #endregion

    #region Clue Table Creation

    public ClueTableView CreateClueTable(ClueTableModel model, Color color, int nCellSize,
        bool bRowTable, Vector2 vTopLeft, bool bVisible, GridView.ClueViewInitFlags initFlags)
    {
        GameObject clueTable = new GameObject();
        clueTable.layer = gameObject.layer;
        lwTools.SetParent(clueTable.transform, transform, Vector2.zero, Vector3.one);

        Vector3 vCluePos = Vector3.zero;
        if (bRowTable)
        {
            // Row clues are placed half a cell left of the grid's top-left corner, column clues
            // half a cell above it.
            vCluePos.x = vTopLeft.x - nCellSize * 0.5f;
        }
        else
        {
            vCluePos.y = vTopLeft.y + nCellSize * 0.5f;
        }
        clueTable.transform.localPosition = vCluePos;

        clueTable.AddComponent<RectTransform>();
        ClueTableView tableView = clueTable.AddComponent<ClueTableView>();

        tableView.Init(model, color, nCellSize, bRowTable, vTopLeft, initFlags);
        if (!bVisible)
        {
            clueTable.SetActive(bVisible);
        }

        return tableView;
    }   // End CreateClueTable

    #endregion //Clue Table Creation

    #region State Methods

    public System.Collections.Generic.List<Vector3> SetHintFinish(bool bRow, int nSeqId, byte nClueMask, bool bFinish)
    {
        return m_clueTables[bRow ? 0 : 1].SetHintFinish(nSeqId, nClueMask, bFinish);
    }   // End SetHintFinish

    public void ResetHints()
    {
        for (int i = 0; i < m_clueTables.Length; i++)
        {
            m_clueTables[i].ResetHints();
        }
    }   // End ResetHints

    #endregion //State Methods

    public Vector3[] GetSequenceCluesPosition(bool bRow, int nSeqId)
    {
        return m_clueTables[bRow ? 0 : 1].GetSequenceCluesPosition(nSeqId);
    }   // End GetSequenceCluesPosition

    public Vector3 GetCluePosition(bool bRow, int nSeqId, int nClueId)
    {
        return m_clueTables[bRow ? 0 : 1].GetSequenceCluePosition(nSeqId, nClueId);
    }   // End GetSequenceCluePosition

    public void SetScale(float fScale)
    {
        for (int i = 0, nMax = m_clueTables.Length; i < nMax; ++i)
        {
            m_clueTables[i].SetScale(fScale);
        }
    }   // End SetScale

    public void BounceClues(bool bBounce, bool bRow, int nSeqId, System.Collections.Generic.List<int> cluesIdList)
    {
        m_clueTables[bRow ? 0 : 1].BounceClues(bBounce, nSeqId, cluesIdList);
    }   // end BounceClues

    public void LaunchRandomPokeAnimRoutine()
    {
        // Tries the tables in random order and stops at the first that starts a poke animation.
        lwRndArray rndArray = new lwRndArray((uint)m_clueTables.Length);
        for (int i = 0; i < m_clueTables.Length; ++i)
        {
            int nRandTable = (int)rndArray.ChooseValue();
            if (m_clueTables[nRandTable].LaunchRandomPokeAnimRoutine())
            {
                break;
            }
        }
    }   // End LaunchRandomPokeAnimRoutine

    public void SetCluesVisible(bool bEnable, System.Collections.Generic.List<ClueColorModel.ClueSequenceData> ShowedClues)
    {
        for (int i = 0; i < m_clueTables.Length; i++)
        {
            // Table index 0 is passed as the row flag.
            m_clueTables[i].SetCluesVisible(bEnable, i == 0, ShowedClues);
        }
    }

    /**
        * return the row/col ClueArray (containing all the ClueView of the row/col)
        */
    public ClueArrayView GetClueArrayView(bool bRow, int nSeqId)
    {
        return m_clueTables[bRow ? 0 : 1].GetClueArray(nSeqId);
    }

    public void PoolClueObjects()
    {
        for (int i = 0; i < m_clueTables.Length; i++)
        {
            m_clueTables[i].PoolClueObjects();
        }
    }   // End PoolClueObjects
}
