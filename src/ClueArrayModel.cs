/*
 * Maintains the run-length clues for one color along one line of cells. The constructor groups
 * consecutive non-hole cells of that color into ClueModel objects, then subscribes to every cell's
 * color and special-state events. When a cell enters or leaves the color, or becomes or stops
 * being a hole, OnNewCell and OnOldCell patch the clue array in place instead of recomputing it.
 * BeginEditCells and EndEditCells suspend and restore this tracking, and Destroy removes the
 * subscriptions.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ClueArrayModel : lwBase
{
	private byte m_color;
	private ClueModel[] m_clueArray;
	private CellModel[] m_cells;

	/// <summary>
	/// The bound delegates are stored so that DisconnectFromCells can remove the same instances
	/// that were added.
	/// </summary>
	private Action<CellModel, byte>[] m_onCellsColorChanged;
	private CellModel.OnSpecialStateChanged[] m_onCellsSpecialStateChanged;

	public ClueArrayModel(CellModel[] cells, byte nColor)
	{
		m_color = nColor;
		List<ClueModel.ClueModelData> cluesDataList = ComputeSequence(cells, m_color);
		m_clueArray = new ClueModel[cluesDataList.Count];
		for(int i = 0; i < cluesDataList.Count; ++i)
		{
			m_clueArray[i] = new ClueModel(cluesDataList[i]);
		}

		m_cells = cells;
		ConnectToCells();
	}

	public int			nSize					{ get { return m_clueArray != null ? m_clueArray.Length : 0; } }
	public ClueModel[]	clueArray				{ get { return m_clueArray; } }

	/// <summary>
	/// Unsubscribes before dropping the cells, so later cell events no longer reach this object.
	/// </summary>
	public override void Destroy()
	{
		base.Destroy();
		DisconnectFromCells();
		m_cells = null;

		if(m_clueArray != null)
		{
			m_clueArray = null;
		}
	}

	public string DebugPrint()
	{
		string str = "";
		for(int i = 0; i < m_clueArray.Length; ++i)
		{
			str += m_clueArray[i].nValue + " ";
		}
		return str;
	}

	/// <summary>
	/// Hidden clues are written as GameConstants.HID_CLUE instead of their value.
	/// </summary>
	public byte[] GetClueByteArray()
	{
		int clueArraySize = clueArray.Length;
		byte[] byteArray = new byte[clueArraySize];
		for(int i = 0; i < clueArraySize; ++i)
		{
			byteArray[i] = m_clueArray[i].isHidden ? GameConstants.HID_CLUE : m_clueArray[i].nValue;
		}
		return byteArray;
	}

	public ClueModel[] GetClueArray()
	{
		return m_clueArray;
	}

	/// <summary>
	/// Changes only the color that later events are compared against. Existing clues are not
	/// recomputed.
	/// </summary>
	public void SetColor(byte newColor)
	{
		m_color = newColor;
	}

	public void HideClue(int nClueId)
	{
		m_clueArray[nClueId].isHidden = true;
	}

	/// <summary>
	/// Pair each call with EndEditCells. Cell changes in between are not tracked, and EndEditCells
	/// subscribes again with fresh delegates.
	/// </summary>
	public void BeginEditCells()
	{
		DisconnectFromCells();
	}

	public void EndEditCells()
	{
		ConnectToCells();
	}

	/// <summary>
	/// Reverses the order of the clues in place. The cells inside each clue are untouched.
	/// </summary>
	public void FlipClues()
	{
		for(int i = 0; i < m_clueArray.Length / 2; ++i)
		{
			int i2 = m_clueArray.Length - 1 - i;
			var tmp = m_clueArray[i];
			m_clueArray[i] = m_clueArray[i2];
			m_clueArray[i2] = tmp;
		}
	}

	/// <summary>
	/// Collects maximal runs of non-hole cells of color nColor. With colors [1,1,0,1,1], where the
	/// fourth cell is a hole and nColor is 1, the runs are cells 0-1 and cell 4. The last run is
	/// flushed after the loop.
	/// </summary>
	private static List<ClueModel.ClueModelData> ComputeSequence(CellModel[] sequence, byte nColor)
	{
		List<ClueModel.ClueModelData> colors = new List<ClueModel.ClueModelData>();

		List<CellModel> currentColorCollection = new List<CellModel>();
		for(int i = 0; i < sequence.Length; ++i)
		{
			bool isHole = sequence[i].IsHole();
			if(sequence[i].colorIndex == nColor && !isHole)
			{
				currentColorCollection.Add(sequence[i]);
			}
			else if(currentColorCollection.Count > 0)
			{
				colors.Add(new ClueModel.ClueModelData(currentColorCollection.ToArray()));
				currentColorCollection.Clear();
			}
		}
		if(currentColorCollection.Count > 0)
		{
			colors.Add(new ClueModel.ClueModelData(currentColorCollection.ToArray()));
		}

		return colors;
	}

	/// <summary>
	/// Binds each cell's position i as the first handler argument, so a handler knows which slot of
	/// m_cells changed.
	/// </summary>
	private void ConnectToCells()
	{
		m_onCellsColorChanged = new Action<CellModel, byte>[m_cells.Length];
		m_onCellsSpecialStateChanged = new CellModel.OnSpecialStateChanged[m_cells.Length];

		for(int i = 0; i < m_cells.Length; ++i)
		{
			m_onCellsColorChanged[i] = lwCurry.BindFirst<int, CellModel, byte>(OnCellColorChanged, i);
			m_cells[i].onColorChanged += m_onCellsColorChanged[i];

			m_onCellsSpecialStateChanged[i] = lwCurry.BindFirst<int, CellModel, GameEnums.CellSpecialState>(OnCellSpecialStateChanged, i).Invoke;
			m_cells[i].onSpecialStateChanged += m_onCellsSpecialStateChanged[i];
		}
	}

	private void DisconnectFromCells()
	{
		for(int i = 0; i < m_cells.Length; ++i)
		{
			m_cells[i].onColorChanged -= m_onCellsColorChanged[i];
			m_cells[i].onSpecialStateChanged -= m_onCellsSpecialStateChanged[i];
		}
		m_onCellsSpecialStateChanged = null;
		m_onCellsColorChanged = null;
	}

	/// <summary>
	/// Ignored after Destroy, or when the color did not really change. Leaving this color removes
	/// the cell from its clue; entering it adds the cell unless it is a hole.
	/// </summary>
	private void OnCellColorChanged(int cellIndex, CellModel cellModel, byte oldColor)
	{
		if(m_cells != null && oldColor != m_cells[cellIndex].colorIndex)
		{
			if(oldColor == m_color)
			{
				OnOldCell(cellIndex);
			}
			else if(m_cells[cellIndex].colorIndex == m_color && !m_cells[cellIndex].IsHole())
			{
				OnNewCell(cellIndex);
			}
		}
	}

	/// <summary>
	/// Acts only for cells of this color: turning into a hole removes the cell, and ceasing to be
	/// one adds it back.
	/// </summary>
	private void OnCellSpecialStateChanged(int cellIndex, CellModel cellModel, GameEnums.CellSpecialState oldState)
	{
		if(m_cells[cellIndex].colorIndex == m_color && m_cells[cellIndex].specialState != oldState)
		{
			if(oldState == GameEnums.CellSpecialState.Hole)
			{
				OnNewCell(cellIndex);
			}
			else if(m_cells[cellIndex].specialState == GameEnums.CellSpecialState.Hole)
			{
				OnOldCell(cellIndex);
			}
		}
	}

	/// <summary>
	/// Walks the clues in order, locating each by the positions of its first and last cells in
	/// m_cells. A cell that lies a gap before a clue becomes a new single-cell clue inserted before
	/// it. A cell just before a clue extends the clue's start. A cell just after a clue extends its
	/// end, or merges it with the next clue when that clue starts right after the cell. With no
	/// match, a single-cell clue is appended.
	/// </summary>
	private void OnNewCell(int cellIndex)
	{
		bool bCell = false;
		int newClueIndex = 0;
		while(!bCell && newClueIndex < m_clueArray.Length)
		{
			var firstClueCell = m_clueArray[newClueIndex].firstCell;
			int indexFirstClueCell = Array.IndexOf(m_cells, firstClueCell);

			var lastClueCell = m_clueArray[newClueIndex].lastCell;
			int indexLastClueCell = Array.IndexOf(m_cells, lastClueCell);

			if(cellIndex < indexFirstClueCell - 1)
			{
				//Createing new clue
				Array.Resize(ref m_clueArray, m_clueArray.Length + 1);
				for(int i = m_clueArray.Length - 2; i >= newClueIndex; --i)
				{
					m_clueArray[i + 1] = m_clueArray[i];
				}
				ClueModel newClue = new ClueModel(new ClueModel.ClueModelData(new CellModel[] { m_cells[cellIndex] }));
				m_clueArray[newClueIndex] = newClue;
				bCell = true;
			}
			else if(cellIndex == indexFirstClueCell - 1)
			{
				//Update clues before the actual target
				bool bTempHiddenClue = m_clueArray[newClueIndex].isHidden;
				m_clueArray[newClueIndex].Destroy();
				// The rebuilt clue spans from the added cell to the old last cell, copied straight
				// out of m_cells. It keeps the old hidden flag.
				CellModel[] newClueArray = new CellModel[1 + indexLastClueCell - cellIndex];
				System.Array.Copy(m_cells, cellIndex, newClueArray, 0, newClueArray.Length);
				ClueModel newClue = new ClueModel(new ClueModel.ClueModelData(newClueArray));
				m_clueArray[newClueIndex] = newClue;
				m_clueArray[newClueIndex].isHidden = bTempHiddenClue;
				bCell = true;
			}
			else if(cellIndex == indexLastClueCell + 1)
			{
				//Check there is another clue after the current clue
				bool bNextClue = false;

				if(newClueIndex + 1 < m_clueArray.Length)
				{
					var tempNextFirstClueCell = m_clueArray[newClueIndex + 1].firstCell;
					int indexTempNextFirstClueCell = Array.IndexOf(m_cells, tempNextFirstClueCell);
					if(indexTempNextFirstClueCell == cellIndex + 1)
					{
						bNextClue = true;
					}
				}

				//Update clues after the actual target
				if(bNextClue)
				{
					// Merge example: with clues on cells 0-1 and 3-4, adding cell 2 gives one clue
					// on cells 0-4. The array shrinks by one, and the merged clue is hidden only
					// if both old clues were hidden.
					var lastNextClueCell = m_clueArray[newClueIndex + 1].lastCell;
					int indexLastNextClueCell = Array.IndexOf(m_cells, lastNextClueCell);
					bool bTempHiddenClue = m_clueArray[newClueIndex].isHidden && m_clueArray[newClueIndex + 1].isHidden;
					m_clueArray[newClueIndex].Destroy();
					m_clueArray[newClueIndex] = null;
					m_clueArray[newClueIndex + 1].Destroy();
					m_clueArray[newClueIndex + 1] = null;
					for(int i = newClueIndex; i < m_clueArray.Length - 1; ++i)
					{
						m_clueArray[i] = m_clueArray[i + 1];
					}
					Array.Resize(ref m_clueArray, m_clueArray.Length - 1);
					CellModel[] newClueArray = new CellModel[1 + indexLastNextClueCell - indexFirstClueCell];
					Array.Copy(m_cells, indexFirstClueCell, newClueArray, 0, newClueArray.Length);
					ClueModel newClue = new ClueModel(new ClueModel.ClueModelData(newClueArray));
					m_clueArray[newClueIndex] = newClue;
					m_clueArray[newClueIndex].isHidden = bTempHiddenClue;
				}
				else
				{
					bool bTempHiddenClue = m_clueArray[newClueIndex].isHidden;
					m_clueArray[newClueIndex].Destroy();
					CellModel[] newClueArray = new CellModel[1 + cellIndex - indexFirstClueCell];
					Array.Copy(m_cells, indexFirstClueCell, newClueArray, 0, newClueArray.Length);
					ClueModel newClue = new ClueModel(new ClueModel.ClueModelData(newClueArray));
					m_clueArray[newClueIndex] = newClue;
					m_clueArray[newClueIndex].isHidden = bTempHiddenClue;
				}
				bCell = true;
			}
			++newClueIndex;
		}

		// Reached when there are no clues, or when the cell lies more than one position after
		// every clue.
		if(!bCell)
		{
			Array.Resize(ref m_clueArray, m_clueArray.Length + 1);
			ClueModel newClue = new ClueModel(new ClueModel.ClueModelData(new CellModel[] { m_cells[cellIndex] }));
			m_clueArray[m_clueArray.Length - 1] = newClue;
		}
	}

	/// <summary>
	/// Finds the clue whose span contains the cell and stops there. A clue of value 1 is removed,
	/// and an end cell shrinks the clue by one. An inner cell splits the clue in two.
	/// </summary>
	private void OnOldCell(int cellIndex)
	{
		bool bCell = false;
		int clueIndex = 0;
		while(!bCell && clueIndex < m_clueArray.Length)
		{
			var firstClueCell = m_clueArray[clueIndex].firstCell;
			int indexFirstClueCell = Array.IndexOf(m_cells, firstClueCell);

			var lastClueCell = m_clueArray[clueIndex].lastCell;
			int indexLastClueCell = Array.IndexOf(m_cells, lastClueCell);

			if(cellIndex >= indexFirstClueCell && cellIndex <= indexLastClueCell)
			{
				if(m_clueArray[clueIndex].nValue == 1)
				{
					m_clueArray[clueIndex].Destroy();
					for(int i = clueIndex; i < m_clueArray.Length - 1; ++i)
					{
						m_clueArray[i] = m_clueArray[i + 1];
					}
					Array.Resize(ref m_clueArray, m_clueArray.Length - 1);
				}
				else if(cellIndex == indexFirstClueCell)
				{
					bool bTempHiddenClue = m_clueArray[clueIndex].isHidden;
					m_clueArray[clueIndex].Destroy();
					CellModel[] newClueArray = new CellModel[indexLastClueCell - cellIndex];
					Array.Copy(m_cells, cellIndex + 1, newClueArray, 0, newClueArray.Length);
					ClueModel newClue = new ClueModel(new ClueModel.ClueModelData(newClueArray));
					m_clueArray[clueIndex] = newClue;
					m_clueArray[clueIndex].isHidden = bTempHiddenClue;
				}
				else if(cellIndex == indexLastClueCell)
				{
					bool bTempHiddenClue = m_clueArray[clueIndex].isHidden;
					m_clueArray[clueIndex].Destroy();
					CellModel[] newClueArray = new CellModel[cellIndex - indexFirstClueCell];
					Array.Copy(m_cells, indexFirstClueCell, newClueArray, 0, newClueArray.Length);
					ClueModel newClue = new ClueModel(new ClueModel.ClueModelData(newClueArray));
					m_clueArray[clueIndex] = newClue;
					m_clueArray[clueIndex].isHidden = bTempHiddenClue;
				}
				else
				{
					//Updating the actual clue
					bool bTempHiddenClue = m_clueArray[clueIndex].isHidden;
					m_clueArray[clueIndex].Destroy();
					m_clueArray[clueIndex] = null;

					//Creating a new clue
					Array.Resize(ref m_clueArray, m_clueArray.Length + 1);
					for(int i = m_clueArray.Length - 2; i >= clueIndex; --i)
					{
						m_clueArray[i + 1] = m_clueArray[i];
					}
					CellModel[] newClueArray = new CellModel[cellIndex - indexFirstClueCell];
					Array.Copy(m_cells, indexFirstClueCell, newClueArray, 0, newClueArray.Length);
					ClueModel newClue = new ClueModel(new ClueModel.ClueModelData(newClueArray));
					m_clueArray[clueIndex] = newClue;
					m_clueArray[clueIndex].isHidden = bTempHiddenClue;

					//Creating another new clue
					CellModel[] newClueArray2 = new CellModel[indexLastClueCell - cellIndex];
					Array.Copy(m_cells, cellIndex + 1, newClueArray2, 0, newClueArray2.Length);
					ClueModel newClue2 = new ClueModel(new ClueModel.ClueModelData(newClueArray2));
					m_clueArray[clueIndex + 1] = newClue2;
					m_clueArray[clueIndex + 1].isHidden = bTempHiddenClue;
				}
				bCell = true;
			}
			else
				++clueIndex;
		}
	}
	//FOR DEBUG PURPOSE ONLY
	private bool CheckClues()
	{
		// Returns false if any slot of the clue array is null.
		for(int i = 0; i < m_clueArray.Length; ++i)
		{
			if(m_clueArray[i] == null)
				return false;
		}
		return true;
	}
}
