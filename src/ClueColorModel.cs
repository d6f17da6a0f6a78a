/*
 * Groups the row and column clue tables for a single color, built from a CellArrayModel with one
 * sequence per row and one per column. It forwards color changes, counting, hiding and depth
 * queries to both tables. It also copies hidden flags between models of the same shape and remaps
 * the tables when the grid is rotated or flipped.
 */
using UnityEngine;

public class ClueColorModel : lwBase
{
	public struct ClueSequenceData
	{
		public bool bRow;
		public int nSeqId;

		public ClueSequenceData(bool _bRow, int _nSeqId)
		{
			bRow = _bRow; 
			nSeqId = _nSeqId;
		}

		/// <summary>
		/// Linear search that must match both the orientation and the sequence id.
		/// </summary>
		static public bool IsListContain(System.Collections.Generic.List<ClueSequenceData> ShowedClues, bool bRow, int nSeqId)
		{
			for (int i = 0; i < ShowedClues.Count; i++)
			{
				if (ShowedClues[i].bRow == bRow)
				{
					if (ShowedClues[i].nSeqId == nSeqId)
						return true;
				}
			}
			return false;
		}
	}

	private ClueTableModel m_rowClue;

	public ClueTableModel	rowClue			{ get { return m_rowClue; } }

	private ClueTableModel	m_colClue;

	public ClueTableModel	colClue			{ get { return m_colClue; } }

	public ClueColorModel(CellArrayModel cells, byte nColor)
	{
		m_rowClue = new ClueTableModel(cells.nHeight);
		m_colClue = new ClueTableModel(cells.nWidth);
		for(uint i = 0; i < cells.nHeight; ++i)
		{
			m_rowClue.ComputeAndAddSequence((int)i, cells.GetRowCellArray((int)i), nColor);
		}
		for(uint i = 0; i < cells.nWidth; ++i)
		{
			m_colClue.ComputeAndAddSequence((int)i, cells.GetColCellArray((int)i), nColor);
		}
	}

	public void SetColor(byte nColor)
	{
		m_rowClue.SetColor(nColor);
		m_colClue.SetColor(nColor);
	}

	public override void Destroy()
	{
		base.Destroy();
		if(m_rowClue != null)
		{
			m_rowClue.Destroy();
			m_rowClue = null;
		}

		if(m_colClue != null)
		{
			m_colClue.Destroy();
			m_colClue = null;
		}
	}
	
	public int ComputeCluesCount()
	{
		return m_rowClue.ComputeCluesCount() + m_colClue.ComputeCluesCount();
	}

	/// <summary>
	/// Clue ids count all row clues first, then the column clues. With 12 row clues, id 15 hides
	/// column clue 3.
	/// </summary>
	public void HideClue(int nClueId)
	{
		int rowCount = m_rowClue.ComputeCluesCount();
		if(nClueId < rowCount)
		{
			m_rowClue.HideClue(nClueId);
		}
		else
		{
			nClueId -= rowCount;
			m_colClue.HideClue(nClueId);
		}
	}

	/// <summary>
	/// The left depth comes from the row table and the top depth from the column table.
	/// </summary>
	public void GetTableDepth(out int nLeft, out int nTop)
	{
		nLeft = m_rowClue.GetMaxDepth();
		nTop = m_colClue.GetMaxDepth();
	}

	public string DebugPrint()
	{
		return "Clues row : " + m_rowClue.DebugPrint() + "\n col : " + m_colClue.DebugPrint();
	}

	/// <summary>
	/// Copies only hidden flags, position by position, so both models must have the same table
	/// sizes and clue counts.
	/// </summary>
	public void CopyFrom(ClueColorModel sourceClueColorModel)
	{
		for(int i = 0; i < rowClue.nSize; ++i)
		{
			ClueArrayModel destClueArray = rowClue.GetClueArray(i);
			ClueArrayModel sourceClueArray = sourceClueColorModel.rowClue.GetClueArray(i);
			for(int j = 0; j < destClueArray.nSize; ++j)
			{
				ClueModel destClue = destClueArray.clueArray[j];
				ClueModel sourceClue = sourceClueArray.clueArray[j];

				destClue.isHidden = sourceClue.isHidden;
			}
		}
		for(int i = 0; i < colClue.nSize; ++i)
		{
			ClueArrayModel destClueArray = colClue.GetClueArray(i);
			ClueArrayModel sourceClueArray = sourceClueColorModel.colClue.GetClueArray(i);
			for(int j = 0; j < destClueArray.nSize; ++j)
			{
				ClueModel destClue = destClueArray.clueArray[j];
				ClueModel sourceClue = sourceClueArray.clueArray[j];

				destClue.isHidden = sourceClue.isHidden;
			}
		}
	}

	/// <summary>
	/// At 90 and 270 degrees rows and columns trade places, so the tables are swapped before
	/// flipping. The horizontal flag is inverted at 90 and the vertical flag at 270, while 180
	/// inverts both. Any other angle leaves the tables unchanged.
	/// </summary>
	public void RotateAndFlip(int rotationAngle, bool flipHorizontal, bool flipVertical)
	{
		switch(rotationAngle)
		{
			case 0:
				m_rowClue.Flip(flipVertical, flipHorizontal);
				m_colClue.Flip(flipHorizontal, flipVertical);
				break;

			case 90:
				var temp = m_rowClue;
				m_rowClue = m_colClue;
				m_colClue = temp;
				m_rowClue.Flip(flipVertical, !flipHorizontal);
				m_colClue.Flip(!flipHorizontal, flipVertical);
				break;

			case 180:
				m_rowClue.Flip(!flipVertical, !flipHorizontal);
				m_colClue.Flip(!flipHorizontal, !flipVertical);
				break;

			case 270:
				var temp2 = m_rowClue;
				m_rowClue = m_colClue;
				m_colClue = temp2;
				m_rowClue.Flip(!flipVertical, flipHorizontal);
				m_colClue.Flip(flipHorizontal, !flipVertical);
				break;
		}
	}
}
