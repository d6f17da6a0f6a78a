/*
 * Owns the row-major grid of pooled CellView objects and forwards model updates (drawing,
 * selection, locking, errors, power-ups, bonuses, special states) to the cell at each id, where id
 * = y * width + x. Init must run first: it sizes and positions every cell, then starts two
 * coroutines, one that a frame later builds a sorted root container per SplitElem and hands them
 * to each cell, and one that plays a diagonal wave every 20 to 30 seconds. Most methods index
 * m_cells directly, so ids must be in range; RegroupCells(true), also run on destroy, pools the
 * cells and nulls the array.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;

public class CellArrayView : BaseView<CellArrayModel>
{

	/// <summary>
	/// Array of cells
	/// </summary>
	private CellView[] m_cells = null;
	/// <summary>
	/// Grid size cached at Init, used to turn ids back into x and y.
	/// </summary>
	private int m_nWidth;
	private int m_nHeight;

	/// <summary>
	/// Get the number of cells in the array
	/// </summary>
	public int cellCount
	{
		get { return m_cells != null ? m_cells.Length : 0; }
	}

	// FUNCTIONS

	/// <summary>
	/// Init function.
	/// </summary>
	public void Init(GridView grid, CellArrayModel model, Palette palette, ConstantColorPalette constantPalette, int nCellSize)
	{
		GameSingleton gameInstance = GameSingleton.instance;
		SetModel(model);
		CellModel[] cellModels = model.GetCellArray();
		// Each cell is sized just under nCellSize in both axes; a size of 100 gives 99.99.
		Vector2 anchor = new Vector2(nCellSize, nCellSize) * .9999f;
		
		// Spacing between cells; at zero, neighbouring cells touch.
		float rowMargin = 0;
		
		m_nWidth = (int)model.nWidth;
		m_nHeight = (int)model.nHeight;
		
		m_cells = new CellView[model.nArraySize];
		for (byte y = 0; y < model.nHeight; y++)
		{
			for (byte x = 0; x < model.nWidth; x++)
			{
				// Row-major id: on a 5-wide grid, x 2 and y 3 give id 17.
				int nRowOffset = y * (int)model.nWidth;
				int nId = nRowOffset + x;

				m_cells[nId] = gameInstance.poolManager.GetInstance<CellView>(PoolManager.PoolType.Cell);
				m_cells[nId].gameObject.GetComponent<RectTransform>().sizeDelta = anchor;

				// Cell centre from the top-left corner, x growing right and y growing down as
				// negative values; with size 100, cell (1,2) lands at (150, -250).
				Vector2 gridPos = new Vector2(
							(nCellSize + rowMargin) * x + nCellSize * 0.5f,
							-(nCellSize + rowMargin) * y - nCellSize * 0.5f);

				m_cells[nId].Init(this, cellModels[nId], palette, constantPalette, gridPos, grid.gridCenter, grid);
			}
		}
		// Both coroutines read m_cells, so they start only once every cell is created.
		StartCoroutine(SplitElementsRoutine());
		StartCoroutine(CellsWaveRoutine());
	}

	public void Restart()
	{
		// Requires Init to have run and the cells not to have been pooled.
		for(int i = 0; i < m_cells.Length; i++)
		{
			m_cells[i].Restart();
			m_cells[i].SetState(CellView.CellViewState.EMPTY);
		}
	}

	/// <summary>
	/// Draws cell in array
	/// </summary>
	/// <param name="model"></param>
	/// <param name="palette"></param>
	public void DrawCells(GridModel model, Palette palette)
	{
		// The model array is read by the same index as m_cells, so both must have the same length
		// and order.
		CellModel[] cellModels =model.cellArray.GetCellArray();
		for (int i = 0; i < m_cells.Length; i++)
		{
			m_cells[i].DrawCell( cellModels[i], palette );
			// Count stands for no special state; only cells with a real one are refreshed, with
			// Count passed as the previous state.
			if(cellModels[i].specialState != GameEnums.CellSpecialState.Count)
			{
				m_cells[i].SetSpecialState(cellModels[i].specialState,cellModels[i].specialData,GameEnums.CellSpecialState.Count );
			}
		}
	}

	/// <summary>
	/// Update selected cells
	/// </summary>
	public void SelectCells(bool bSelect, List<int> list, Color color)
	{
		// Null or empty lists do nothing; ids outside the grid throw.
		if(list != null)
		{
			int nCount = list.Count;
			if (nCount > 0)
			{
				for (int i = 0; i < nCount; i++)
				{
					if (bSelect)
					{
						m_cells[list[i]].SetState(CellView.CellViewState.SELECTED, color);
					}
					else
					{
						m_cells[list[i]].SetState(CellView.CellViewState.EMPTY);
					}
				}
			}
		}
	}

	/// <summary>
	/// Explode selected cells
	/// </summary>
	public List<CellFullView> ExplodeCells(List<int> list, List<int> lockedCells)
	{
		List<CellFullView> fullViews = new List<CellFullView>();

		if (list != null)
		{
			int nCount = list.Count;
			if (nCount > 0)
			{
				for (int i = 0; i < nCount; i++)
				{
					int nCellId = list[i];
					// A cell may yield no full view; those it does yield are moved under this
					// view's parent, outside the grid's own hierarchy, and returned to the caller.
					CellFullView fullView = m_cells[nCellId].CreateCellFullView();
					if(fullView != null)
					{
						fullView.transform.SetParent(this.transform.parent);
						fullViews.Add(fullView);
					}

					// Each exploded cell ends LOCKED if it is in lockedCells, otherwise CROSS;
					// lockedCells must be non-null whenever list has items.
					m_cells[nCellId].SetState(lockedCells.Contains(nCellId) ? CellView.CellViewState.LOCKED : CellView.CellViewState.CROSS);
				}
			}
		}

		return fullViews;
	}

	public void SetFirstCell(int nId)
	{
		
		int nCount = m_cells.Length;
		if(nCount > 0)
		{
			for (int i = 0; i < nCount; i++)
			{
				// Only the cell whose id equals nId is marked; an id of -1 or any out-of-range id
				// clears the mark on every cell.
				m_cells[i].SetFirstCell(i == nId);
			}
		}
	}

	public void DrawnCells(List<int> list, Color color)
	{
		if (list != null && m_cells != null)
		{
			for (int i = 0; i < list.Count; i++)
			{
				int id = list[i];
				m_cells[id].SetState(CellView.CellViewState.DRAWN, color);
				// Neighbours are told after each cell is drawn, so a cell drawn later in the list
				// re-notifies cells already updated.
				AdviceCellNeighbourg(id);
			}
		}
	}

	public void EraseCells(List<CellModel> list)
	{
		if (list != null)
		{
			for (int i = 0; i < list.Count; i++)
			{
				m_cells[list[i].nId].SetState(CellView.CellViewState.EMPTY);
			}
		}
	}

	public void PlayHideGreyCellAnim(float fDuration)
	{
		StartCoroutine(HideGreyCellAnimRoutine(fDuration));
	}
	
	public void ShowBricksFrontOfMask (CellModel[] cellModelArray,bool bRevert = false)
	{
		int nCount = m_cells.Length;
		if(nCount > 0)
		{
			for (int i = 0; i < nCount; i++)
			{
				CellModel cell = cellModelArray[i];
				if(cell.specialState != GameEnums.CellSpecialState.Count )
				{
					GameObject goSpecial = m_cells[i].goSpecial;
					if(bRevert)
					{
						SelreniaTools.SetAllOverrideSortingInChildren(goSpecial,true);
						SelreniaTools.RemoveSorting(goSpecial);
					}
					else
					{
						SelreniaTools.SetAllOverrideSortingInChildren(goSpecial);
						SelreniaTools.SetSorting(goSpecial,"Tutorial",1);
					}
				}
			}
		}
		
	}
	
	public void ShowPowerCellFrontOfMask(int nCellId,bool bRevert = false)
	{
		GameObject powerViewGo = m_cells[nCellId].powerView.gameObject;
		if(bRevert)
		{
			SelreniaTools.SetAllOverrideSortingInChildren(powerViewGo,true);
			SelreniaTools.RemoveSorting(powerViewGo);
		}
		else
		{
			SelreniaTools.SetAllOverrideSortingInChildren(powerViewGo);
			SelreniaTools.SetSorting(powerViewGo,"Tutorial",1);
		}
	}

	public void UpdatePowerUpText(GridView.TurningAngle eAngle)
	{
		int nCount = m_cells.Length;
		if (nCount > 0)
		{
			for (int i = 0; i < nCount; i++)
			{
				CellView cell = m_cells[i];
				if (cell.currentViewState == CellView.CellViewState.POWER_UP_TARGET)
					m_cells[i].UpdatePowerText(eAngle);
			}
		}
	}

	public void DebugShowColors(CellModel[] cellModelArray, Palette palette)
	{
		int nCount = m_cells.Length;
		if (nCount > 0)
		{
			for (int i = 0; i < nCount; i++)
			{
				CellModel cell = cellModelArray[i];
				if (cell.isDrawn == false)
				{
					if (cell.IsPlayableCell())
						m_cells[i].SetFirstCell(true, true, palette.GetColor(cell.colorIndex));
				}
			}
		}
	}

	/// <summary>
	/// Eases LOCKED cells' alpha along the TypeCircleIn2 curve by elapsed fraction, so 0.1 s into
	/// 0.25 s samples the curve at 0.4.
	/// </summary>
	private IEnumerator HideGreyCellAnimRoutine(float fDuration = 0.25f)
	{
		float fAlpha = 1f;
		float fTime = Time.time;
		
		CurveFunctionParameter curve = lwAssetHolder.GetArrayAssetElement<CurveFunctionParameter>("CurveFunctions", (int) CurveFunctionParameter.Type.TypeCircleIn2);

		while (Time.time - fTime < fDuration)
		{
			float fRatio = (Time.time - fTime) / fDuration;
			fAlpha = curve.GetValue(fRatio);
			ChangeCellStateAlpha(CellView.CellViewState.LOCKED, fAlpha);
			yield return null;
		}

		// The last frame usually stops short of ratio 1, so alpha is forced to 0 at the end.
		ChangeCellStateAlpha(CellView.CellViewState.LOCKED, 0f);
	}

	private void ChangeCellStateAlpha(CellView.CellViewState state, float fAlpha)
	{
		if (m_cells != null)
		{
			for (int i = 0; i < m_cells.Length; i++)
			{
				m_cells[i].SetStateAlpha(state, fAlpha);
			}
		}
	}
	
	/// <summary>
	/// Takes a specific cell in array and advises its surrounding neighbours
	/// </summary>
	/// <param name="nCellId">Cell id</param>
	private void AdviceCellNeighbourg(int nCellId)
	{
		// nRow holds the x coordinate and nColumn the y; on a 5-wide grid id 17 gives nRow 2 and
		// nColumn 3.
		int nRow = nCellId % m_nWidth;
		int nColumn = nCellId / m_nWidth ;
		
		// The drawn cell gets None, and each neighbour inside the grid gets the side facing it:
		// the left one gets Right, the right one Left, the one above Down and the one below Up.
		m_cells[nCellId].OnNeighbourgComing(ChainedBombData.BombLink.None);
		if (nRow > 0)
		{
			m_cells[GetCellIndex(nRow-1,nColumn)].OnNeighbourgComing(ChainedBombData.BombLink.Right);
		}

		if(nRow < m_nWidth-1)
		{
			m_cells[GetCellIndex(nRow+1,nColumn)].OnNeighbourgComing(ChainedBombData.BombLink.Left);
		}

		if(nColumn > 0)
		{
			m_cells[GetCellIndex(nRow,nColumn-1)].OnNeighbourgComing(ChainedBombData.BombLink.Down);
		}

		if(nColumn < m_nHeight-1)
		{
			m_cells[GetCellIndex(nRow,nColumn+1)].OnNeighbourgComing(ChainedBombData.BombLink.Up);
		}
	}

	/// <summary>
	/// Same row-major formula as Init, with nX the x coordinate.
	/// </summary>
	private int GetCellIndex(int nX, int nY)
	{
		return nY * m_nWidth + nX;
	}

	public void LockCells(List<int> list)
	{
		if (list != null)
		{
			for (int i = 0; i < list.Count; i++)
			{
				m_cells[list[i]].SetState(CellView.CellViewState.LOCKED);
			}
		}
	}

	public void UpdateLockedCells(List<int> list, bool bCanShowLocked = true)
	{
		// list must be non-null; listed cells become LOCKED unless already CROSS or bCanShowLocked
		// is false, and any other LOCKED cell reverts to EMPTY, so passing false clears every
		// lock.
		for (int i = 0; i < m_cells.Length; i++)
		{
			CellView cell = m_cells[i];

			if (list.Contains(i) && cell.currentViewState != CellView.CellViewState.CROSS && bCanShowLocked)
				cell.SetState(CellView.CellViewState.LOCKED);
			else if (cell.currentViewState == CellView.CellViewState.LOCKED)
				cell.SetState(CellView.CellViewState.EMPTY);
		}
	}

	public void UpdatePowerUpTargetCells(CellArrayModel cellsModel, byte nCurrentColor, bool bIsInPowerUpSelection = false)
	{
		for (int i = 0; i < m_cells.Length; i++)
		{
			CellView cellView = m_cells[i];
			CellModel cellModel = cellsModel[i];
			
			// Only cells that are not holes, not drawn, and have no pattern, freeze, error or lock
			// for the current colour change state; every cell still refreshes its bonus alpha.
			if (cellModel.IsHole() == false && cellModel.isDrawn == false && !cellModel.HasPattern() && !cellModel.HasFreeze() && !cellModel.HasError(nCurrentColor) && !cellModel.IsLocked(nCurrentColor))
			{
				if(bIsInPowerUpSelection)
					cellView.SetState(CellView.CellViewState.POWER_UP_TARGET);
				else
					cellView.SetState(CellView.CellViewState.EMPTY);
			}

			cellView.UpdateBonusAlpha();
		}
	}
	
	public void UpdateMarkedCells(CellArrayModel cellsModel, byte nColorId, Palette palette)
	{
		// With bDontRevealAfterError the cell gets the current colour, otherwise white.
		Color previousColorCell = lwSingletonMonoBehaviour<GameSingleton>.instance.context.bDontRevealAfterError ? palette.GetColor(nColorId) : Color.white;
		
		for (int i = 0; i < m_cells.Length; i++)
		{
			CellModel cellModel = cellsModel.GetCellModel(i);
			// A mark shows only while the cell is undrawn; the error update below uses the same
			// rule.
			m_cells[i].UpdateMarkedCell(cellModel.IsMarked(nColorId) && !cellModel.isDrawn, previousColorCell);
		}
	}
	
	public void UpdateErrorOnCells(CellArrayModel cellsModel, byte nColorId, Palette palette)
	{
		Color previousColorCell = lwSingletonMonoBehaviour<GameSingleton>.instance.context.bDontRevealAfterError ? palette.GetColor(nColorId) : Color.white;
		
		for (int i = 0; i < m_cells.Length; i++)
		{
			CellModel cellModel = cellsModel.GetCellModel(i);
			m_cells[i].UpdateErrorOnCell(cellModel.HasError(nColorId) && !cellModel.isDrawn, previousColorCell);
		}
	}

	public void UpdatePointsCell(BonusCellManager<GameEnums.BonusType>.CellData cellData, BonusCellManager<GameEnums.BonusType>.CellAction eAction)
	{
		if (cellData != null)
		{
			m_cells[cellData.nId].UpdateBonusPoints(cellData, eAction);
		}
	}

	public void UpdatePowerCell(BonusCellManager<int>.CellData cellData, BonusCellManager<int>.CellAction eAction, Func<int, RectTransform, PowerView> cbkNewPowerUp = null)
	{
		if (cellData != null)
		{
			m_cells[cellData.nId].UpdatePower(cellData, eAction, cbkNewPowerUp);
		}
	}

	public void DrawCell(CellModel cellModel, Palette palette)
	{
		m_cells[cellModel.nId].DrawCell(cellModel, palette);
	}

	public Vector2 GetFirstCellPosition()
	{
		return m_cells[0].GetCellPosition();
	}

	public Vector2 GetCellPosition(int nCellId)
	{
		// Out-of-range or missing cells return Vector2.zero instead of throwing; the world
		// position's z is dropped.
		if (nCellId >= 0 && nCellId < m_cells.Length && m_cells[nCellId] != null)
			return m_cells[nCellId].transform.position;
		else
			return Vector2.zero;
	}

	public Vector2 GetCellSize(int nCellId)
	{
		if (nCellId >= 0 && nCellId < m_cells.Length && m_cells[nCellId] != null)
		{
			RectTransform rt = m_cells[nCellId].transform as RectTransform;
			return rt.rect.size;
		}
		else
			return Vector2.zero;
	}

	public CellView GetCell(int nCellId)
	{
		if (nCellId >= 0 && nCellId < m_cells.Length)
			return m_cells[nCellId];
		else
			return null;
	}

	/// <summary>
	/// Interpolates along a row or column at a fractional index, using nSeqSize as the row length
	/// both ways: a row starts at its first cell and steps by the x gap to the next cell, a column
	/// starts at top-row cell nSeqId and steps by the y gap to the cell below; row 2 of a 5-wide
	/// grid at 1.5 starts at cell 10 and moves 1.5 cells right.
	/// </summary>
	public Vector2 GetCellPosition(bool bRow, int nSeqId, int nSeqSize, float fCellId)
	{
		int nCurCellIdx = 0;
		int nNextCellIdx;
		float fCellShiftX;

		Vector2 gridPos;

		if (bRow)
		{
			nCurCellIdx = nSeqId * nSeqSize;
			nNextCellIdx = nCurCellIdx+1;

			gridPos = GetCellPosition(nCurCellIdx);

			fCellShiftX = (GetCellPosition(nNextCellIdx) - gridPos).x;
			gridPos.x += fCellId * fCellShiftX;
		}
		else
		{
			nCurCellIdx = nSeqId;
			nNextCellIdx = nCurCellIdx + nSeqSize;
			gridPos = GetCellPosition(nCurCellIdx);
			
			float fCellShiftY = (GetCellPosition(nNextCellIdx) - gridPos).y;
			gridPos.y += fCellId * fCellShiftY;
		}

		return gridPos;
	}

	/// <summary>
	/// Unlike GetCellPosition(int), the id is not checked.
	/// </summary>
	public Vector2 GetCellWorldPosition(int nCellid)
	{
		return m_cells[nCellid].transform.position;
	}

	public void SetCompletionRatio(float fRatio)
	{
		for (int i = 0, iLen = m_cells.Length; i < iLen; ++i)
			m_cells[i].SetCompletionRatio(fRatio);
	}

	public void UpdateSpecialState(List<CellArrayModel.CellModifiedSpecialState> modifList,GridView gridView)
	{
		if(modifList != null && modifList.Count > 0)
		{
			for(int i = 0; i < modifList.Count; i++)
			{
				// Each change passes its recorded previous state along with the new state and
				// data.
				m_cells[modifList[i].nCellId].SetSpecialState(modifList[i].specialState,modifList[i].data,modifList[i].previousSpecialState);
			}
		}
	}
	
	public void PlayFreezeGeneratorSpawn(List<int> GeneratorsList)
	{
		if(GeneratorsList != null && GeneratorsList.Count > 0)
		{
			for(int i = 0; i < GeneratorsList.Count; i++)
			{
				m_cells[GeneratorsList[i]].PlayFreezeGeneraorSpawn();
			}
		}
	}

	public void ResetSpecialState()
	{
		for (int i = 0, iLen = m_cells.Length; i < iLen; ++i)
			m_cells[i].SetSpecialState(GameEnums.CellSpecialState.Count,null,GameEnums.CellSpecialState.Count);
	}

	public void BumpCell(int nCellId, float fDelay, int nSortingOrder, Action action = null)
	{
		// Out-of-range ids are ignored.
		if (nCellId >= 0 && nCellId < m_cells.Length)
			m_cells[nCellId].Bump(fDelay, nSortingOrder, action);
	}

	public void ExplodeBomb(int nCellId, Action<int> dlg, int nParam)
	{
		m_cells[nCellId].ExplodeBomb(dlg, nParam);
	}

	public void ExplodeCountdown(CellArrayModel.SpecialStateMalus malusData, Action<CellArrayModel.SpecialStateMalus> onMalusDlg, object explosionData)
	{
		m_cells[malusData.nCellId].ExplodeCountdown(onMalusDlg, malusData, explosionData);
	}
	
	// MONOBEHAVIOUR

	private IEnumerator SplitElementsRoutine()
	{
		yield return null;

		// One root per SplitElem value, named All_ plus the value, whose index sets both its
		// sibling index and its Grid sorting order.
		int nSplitCount = (int)CellView.SplitElem.Count;
		Transform[] rtParents = new Transform[nSplitCount];
		for (int i = 0; i < nSplitCount; ++i)
			rtParents[i] = CreateSplitElementsRoot("All_" + (CellView.SplitElem)i, i);

		int nCellCount = m_cells.Length;
		for (int i = 0; i < nCellCount; ++i)
		{
			CellView cell = m_cells[i];
			cell.InitSplitElements(rtParents);
		}
	}

	/// <summary>
	/// The root stretches to fill this view (anchors 0 to 1, zero sizeDelta) with an identity local
	/// transform on the UI layer.
	/// </summary>
	private RectTransform CreateSplitElementsRoot(string sName, int nOrder)
	{
		GameObject go = new GameObject(sName);
		go.layer = LayerMask.NameToLayer("UI");

		RectTransform rt = go.AddComponent<RectTransform>();
		rt.SetParent(transform);
		rt.SetSiblingIndex(nOrder);
		rt.localPosition = Vector3.zero;
		rt.localScale = Vector3.one;
		rt.localRotation = Quaternion.identity;

		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.sizeDelta = Vector2.zero;

		SelreniaTools.SetSorting(go, "Grid", nOrder);

		return rt;
	}

	private IEnumerator CellsWaveRoutine()
	{
		while (true)
		{
			// Loops until the object is disabled or destroyed.
			yield return new WaitForSeconds(UnityEngine.Random.Range(20.0f, 30.0f));

			// cellCount is 0 once the cells are pooled, so a pooled grid plays no wave.
			int nCellCount = this.cellCount;
			for(int i = 0; i < nCellCount; ++i)
			{
				int nX = i % m_nWidth;
				int nY = i / m_nWidth;
				// Delay grows 0.05 s per diagonal step from the top-left, so cell (3,2) starts
				// 0.25 s after cell 0.
				float fDelay = (nX + nY) * 0.05f;
				m_cells[i].PlayWave(fDelay);
			}
		}
	}

	public void RegroupCells(bool bPoolCell = false)
	{
		// With false, each cell only regroups its elements; with true, each is also returned to
		// the pool and the array is dropped, after which methods that index m_cells must not be
		// called.
		if (GameSingleton.IsInstanceValid() && m_cells != null)
		{
			PoolManager poolManager = (bPoolCell) ? GameSingleton.instance.poolManager : null;
			for (int i = 0; i < m_cells.Length; i++)
			{
				CellView c = m_cells[i];
				c.RegroupElements(false);
				if (poolManager != null)
					c.PoolObject(poolManager);
			}

			if (bPoolCell)
				m_cells = null;
		}
	}

	private void Awake()
	{
		gameObject.layer = LayerMask.NameToLayer("UI");
	}

	protected override void OnDestroy()
	{
		// Cells are pooled before the base OnDestroy runs.
		RegroupCells(true);
		m_cells = null;
		base.OnDestroy();
	}
}
