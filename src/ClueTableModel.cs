/*
 * Holds one ClueArrayModel per sequence, each set by index through ComputeAndAddSequence. It
 * answers over all of them: the deepest sequence, the total clue count, hiding a clue by flat
 * index, and reversing sequence or clue order. Slots stay null until filled; GetMaxDepth skips
 * null slots.
 */
using UnityEngine;

public class ClueTableModel : lwBase
{
	private ClueArrayModel[] m_clueTable = null;

	// the number of sequences
	public int nSize { get { return m_clueTable.Length; } }

	public ClueTableModel(uint nCount)
	{
		m_clueTable = new ClueArrayModel[nCount];
	}

	public override void Destroy()
	{
		base.Destroy();
		if (m_clueTable != null)
		{
			for (int i = 0; i < m_clueTable.Length; ++i)
				m_clueTable[i].Destroy();
		}
	}

	public void SetColor(byte newColor)
	{
		for (int i = 0; i < m_clueTable.Length; ++i)
			m_clueTable[i].SetColor(newColor);
	}

    // used to set clue at postion & colorId to sequence
    public void ComputeAndAddSequence(int nId, CellModel[] sequence, byte nColor)
    {
		m_clueTable[nId] = new ClueArrayModel(sequence, nColor);
    }

    // return the number of clues in the clue array with the maximum clues.
    public int GetMaxDepth()
    {
        int nMaxDepth = 0;
        if (m_clueTable != null)
        {
	        for(int i = 0; i < m_clueTable.Length; ++i)
	        {
		        if (m_clueTable[i] != null && m_clueTable[i].nSize > nMaxDepth)
			        nMaxDepth = m_clueTable[i].nSize;
	        }
	    }
        return nMaxDepth;
    }

	public int ComputeCluesCount()
	{
		int nTotalClues = 0;
		for (int i = 0; i < m_clueTable.Length; ++i)
			nTotalClues += m_clueTable[i].nSize;
		return nTotalClues;
	}

	public void HideClue(int nClueId)
	{
		int i = 0;
		// Walks the sequences, subtracting each size: with sizes {2, 3}, id 3 ends at clue 1 of
		// sequence 1. An id at or past the total leaves i at Length, so no clue is hidden.
		while (i < m_clueTable.Length && nClueId >= m_clueTable[i].nSize)
		{
			nClueId -= m_clueTable[i].nSize;
			++i;
		}

		// prevent from overflow
		if (i < m_clueTable.Length)
			m_clueTable[i].HideClue(nClueId);
	}

	public ClueArrayModel GetClueArray(int nId)
	{
		return m_clueTable[nId];
	}

	public string DebugPrint()
	{
		string s = string.Empty;
		for (int i = 0; i < m_clueTable.Length; ++i)
			s += m_clueTable[i].DebugPrint() + "\n";
		return s;
	}

	public void Flip(bool flipSequences, bool flipClues)
	{
		if (flipSequences)
		{
			// Swaps mirrored pairs up to the middle: with 5 sequences the pairs are (0,4) and
			// (1,3), and sequence 2 stays put.
			for (int i = 0; i < m_clueTable.Length / 2; ++i)
			{
				int j = m_clueTable.Length - 1 - i;

				ClueArrayModel temp = m_clueTable[i];
				m_clueTable[i] = m_clueTable[j];
				m_clueTable[j] = temp;
			}
		}

		if(flipClues)
		{
			for (int i = 0; i < m_clueTable.Length; ++i)
				m_clueTable[i].FlipClues();
		}
	}
}
