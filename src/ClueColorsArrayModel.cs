/*
 * Keeps one ClueColorModel per color of a CellArrayModel, indexed by color id. It stays in step
 * with the cell array by listening to its color added and removed events. It reads across each
 * color's row and column clue tables for layout depth, clue counts and debug text. It picks random
 * clues to hide by numbering every clue of every color in one flat range. Destroy unsubscribes
 * from the cell array.
 */
using UnityEngine;

public class ClueColorsArrayModel : lwBase
{
    private ClueColorModel[]	m_colorsArray = null;
    private CellArrayModel		m_cellArrayModel = null;

    public int colorCount { get { return m_colorsArray.Length; } }

    public ClueColorsArrayModel(CellArrayModel data, byte nColorsCount)
    {
        m_colorsArray = new ClueColorModel[nColorsCount];

        for(byte i = 0; i < nColorsCount; ++i)
            m_colorsArray[i] = new ClueColorModel(data, i);
        m_cellArrayModel = data;

        // The cell array must be stored before this call, because subscribing goes through
        // m_cellArrayModel.
        ConnectToCellArray();
    }

    public override void Destroy()
    {
        base.Destroy();
        
        // Unsubscribing dereferences m_cellArrayModel, so it must run before the reference is
        // cleared.
        DisconnectFromCells();
        
        m_cellArrayModel = null;
        
        if (m_colorsArray != null)
        {
            for (int i = 0; i < m_colorsArray.Length; ++i)
            {
                m_colorsArray[i].Destroy();
                m_colorsArray[i] = null;
            }
            m_colorsArray = null;
        }
    }

    /// <summary>
    /// The left and top maxima are taken independently, so they may come from different colors;
    /// with no colors both stay 0.
    /// </summary>
    public void GetMaxColorsDepth(out int nLeft, out int nTop)
    {
        nLeft = nTop = 0;
        for(int i = 0; i < m_colorsArray.Length; ++i)
        {
            int l, t;
            m_colorsArray[i].GetTableDepth(out l, out t);
            if (l > nLeft) nLeft = l;
            if (t > nTop) nTop = t;
        }
    }

    public ClueColorModel GetClueColorModel(int nColorId)
    {
        if (m_colorsArray != null && nColorId >= 0 && nColorId < m_colorsArray.Length)
            return m_colorsArray[nColorId];
        return null;
    }

    /// <summary>
    /// Walks from the color to its row or column table, then to sequence nSeqId, and returns that
    /// sequence's clue count.
    /// </summary>
    public int GetClueCount(byte nColor, bool bRow, int nSeqId)
    {
        ClueColorModel ccm = GetClueColorModel(nColor);
        ClueTableModel ctm = bRow ? ccm.rowClue : ccm.colClue;
        ClueArrayModel ca = ctm.GetClueArray(nSeqId);
        return ca.clueArray.Length;
    }

    public void SetRandomHiddenClues(int nCount)
    {
        int[]	tabCounts = new int[colorCount];
        int		nTotalCount = 0;
        for(int i = 0; i < colorCount; ++i)
        {
            ClueColorModel ccm = GetClueColorModel(i);
            tabCounts[i] = ccm.ComputeCluesCount();
            nTotalCount += tabCounts[i];
        }

        // Asking for more hidden clues than exist is capped at the total.
        nCount = Mathf.Min(nTotalCount, nCount);

        lwRndArray rndArray = new lwRndArray((uint)nTotalCount, true);

        for (int i = 0; i < nCount; ++i)
        {
            int nClueId = (int)rndArray.ChooseValue();

            // The flat id becomes a color and a local id by subtracting each color's count in
            // turn: with counts {3, 5}, id 4 passes color 0 (4 >= 3), becomes 1 and lands on clue
            // 1 of color 1.
            int nColor = 0;
            while (nColor < tabCounts.Length && nClueId >= tabCounts[nColor])
            {
                nClueId -= tabCounts[nColor];
                ++nColor;
            }

            GetClueColorModel(nColor).HideClue(nClueId);
        }
    }

    public string DebugPrint()
    {
        string s = string.Empty;
        for (int i = 0; i < m_colorsArray.Length; ++i)
            s += "color " + i + " : " + m_colorsArray[i].DebugPrint();
        return s;
    }

    private void ConnectToCellArray()
    {
        m_cellArrayModel.onColorAdded += OnColorAdded;
        m_cellArrayModel.onColorRemoved += OnColorRemoved;
    }

    private void DisconnectFromCells()
    {
        m_cellArrayModel.onColorAdded -= OnColorAdded;
        m_cellArrayModel.onColorRemoved -= OnColorRemoved;
    }

    private void OnColorAdded()
    {
        // The new color model takes the new last index as its color id, matching its position.
        System.Array.Resize<ClueColorModel>(ref m_colorsArray, m_colorsArray.Length + 1);
        m_colorsArray[m_colorsArray.Length-1] = new ClueColorModel(m_cellArrayModel, (byte)(m_colorsArray.Length-1));
    }

    private void OnColorRemoved(int removedColorIndex)
    {
        m_colorsArray[removedColorIndex].Destroy();
        
        // Later colors shift down a slot and are renumbered so each id equals its index. Removing
        // color 1 of 4 leaves ids 0, 1, 2, and the resize drops the duplicated last slot.
        for(int i = removedColorIndex; i < m_colorsArray.Length - 1; ++i)
        {
            m_colorsArray[i] = m_colorsArray[i+1];
            m_colorsArray[i].SetColor((byte)i);
        }
        
        System.Array.Resize<ClueColorModel>(ref m_colorsArray, m_colorsArray.Length-1);
    }
}
