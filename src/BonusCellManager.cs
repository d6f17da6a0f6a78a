/*
 * Tracks which grid cells hold timed bonuses, and adds bonus cells on a schedule set by how many
 * cells the player has drawn. The generic base keeps the list of CellData, looks cells up by id,
 * and removes cells when they are retrieved or errored; subclasses fill the grid at start, build
 * random cells and push changes to the model and view. PointsCellManager pulls bonus types from a
 * queue built from the level goals, with an optional forced bonus at its front. Init must run
 * before any update, because the overrides write to the model and view it stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class BonusCellManager<TEnum>
{
	protected const int NO_MOVE_DURATION = 999;

	public enum CellAction
	{
		None = 0,
		Draw,
		Error,

		Count
	}

	/// <summary>
	/// One bonus on one grid cell. nMoves counts down once per Update while the cell is enabled and
	/// is still above zero.
	/// </summary>
	public class CellData
	{
		int m_nId = -1;
		TEnum m_eType = default(TEnum);
		int m_nMoves = -1;
		int m_nRarity = 0;
		bool m_bEnabled = false;

		public CellData(int nId, TEnum eType, int nMoves, int nRarity = 0)
		{
			m_nId = nId;
			m_eType = eType;
			m_nMoves = nMoves;
			m_nRarity = nRarity;
			m_bEnabled = false;
		}

		public int nId { get { return m_nId; } }

		public TEnum eType { get { return m_eType; } }

		public int nRarity { get { return m_nRarity; } }

		public int nMoves { get { return m_nMoves; } }

		public bool bEnabled { get { return m_bEnabled; } }

		public void SetEnabled(bool bEnabled)
		{
			m_bEnabled = bEnabled;
		}

		public void Set(TEnum eType, int nRarity)
		{
			m_eType = eType;
			m_nRarity = nRarity;
		}

		/// <summary>
		/// Returns true only when a move was used up, so callers refresh the cell only when
		/// something changed. A disabled cell, or one already at zero moves, stays as it is.
		/// </summary>
		public bool Update()
		{
			if (m_bEnabled && m_nMoves > 0)
			{
				--m_nMoves;
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// Free cell ids come back through the callback rather than as a return value, so the caller
	/// decides when the list is ready.
	/// </summary>
	public delegate void GetFreeCellDelegate(int nCount, bool bAvoidPointsCells, bool bAvoidPowerCells, Action<List<int>> nResultList);

	// actors
	protected CellArrayModel m_cellsModel = null;
	protected CellArrayView m_cellsView = null;
	protected List<CellData> m_cells = null;
	protected GetFreeCellDelegate m_getFreeCellIdFunction = null;

	public BonusCellManager(GetFreeCellDelegate getFreeCellIdFunction)
	{
		m_cells = new List<CellData>();
		m_getFreeCellIdFunction = getFreeCellIdFunction;
	}

	// interface

	public void Init(CellArrayModel cellsModel, CellArrayView cellsView)
	{
		m_cellsModel = cellsModel;
		m_cellsView = cellsView;
		AddStartCells();
	}

	public CellData GetCell(int nCellId)
	{
		int nIndex = IndexOf(nCellId);
		if (nIndex < 0)
		{
			return null;
		}

		return m_cells[nIndex];
	}

	/// <summary>
	/// Removes and returns the cell only if it is enabled. A disabled cell stays in the list and
	/// the method returns null, the same as for an unknown id.
	/// </summary>
	public CellData RetrieveCell(int nCellId)
	{
		CellData cellData = GetCell(nCellId);

		if ( cellData != null )
		{
			if ( cellData.bEnabled )
			{
				m_cells.Remove(cellData);
			}
			else
			{
				cellData = null;
			}
		}

		return cellData;
	}

	public CellData[] GetCellDataArray()
	{
		return m_cells.ToArray();
	}

	// Destroy errored cell at cellId, Destroy All errored cells if cellId is < 0
	public virtual bool ErrorOnCell(int nCellId)
	{
		if (nCellId < 0)
		{
			for (int i = 0; i < m_cells.Count; ++i)
			{
				CellData data = m_cells[i];

				if (data != null)
				{
					UpdateBonusCell(data, CellAction.Error);
				}
			}

			m_cells.Clear();
		}
		else
		{
			var cell = RetrieveCell(nCellId);
			if (cell == null)
			{
				return false;
			}

			UpdateBonusCell(cell, CellAction.Error);
		}

		return true;
	}

	/// <summary>
	/// A cell counts as free only when no tracked bonus uses its id, whether that bonus is enabled
	/// or not.
	/// </summary>
	public bool IsCellFree(int nCellId)
	{
		return IndexOf(nCellId) < 0;
	}

	// override

	protected virtual void AddStartCells()
	{
	}

	protected virtual CellData AddNewRandomCell(int nCellId)
	{
		return null;
	}

	protected virtual void UpdateBonusCell(CellData cellData, CellAction eAction)
	{
	}

	// protected

	protected int IndexOf(int nCellId)
	{
		for (int i = 0; i < m_cells.Count; ++i)
		{
			if (m_cells[i].nId == nCellId)
			{
				return i;
			}
		}

		return -1;
	}
}

public class PointsCellManager : BonusCellManager<GameEnums.BonusType>
{
	public enum Type
	{
		Standard = 0,
		Tutorial,
		Disable,
	}

	// main params
	Type m_eType = Type.Standard;
	LevelGoals m_levelGoals = null;

	Queue<LevelGoals.BonusStruct> m_bonusStructQueue = null;
	int m_cellsDrawnCounter = 0;

	int m_bonusPointNextSpawn = 0;
	int m_bonusMultiplierNextSpawn = 0;
	int m_bonusExtraNextSpawn = 0;


	int[] m_nPointValues = new int[3];
	int[] m_nMultiplierValues = new int[3];
	/// <summary>
	/// Stays -1 unless a forced bonus was given. AddStartCells uses it once and then resets it to
	/// -1.
	/// </summary>
	int m_nForcedBonusCellId = -1; // force a bonus on a specific cell. Usually the bomb on the end cell.

	// ctor

	public PointsCellManager(GetFreeCellDelegate getFreeCellIdFunction, Type eType, LevelGoals scoreMgr, TutoGrid.ForcedBonusCellData forcedBonus = null)
		: base(getFreeCellIdFunction)
	{
		m_eType = eType;
		m_levelGoals = scoreMgr;

		m_nPointValues = lwSingletonMonoBehaviour < GameSingleton >.instance.GetScorePointsCellPoints( false );

		for ( int i=0; i<3; ++i )
		{
			m_nMultiplierValues[i] = GameParams.SCORE_SYSTEM.nMultiplierValue[i];
		}

		// levels array
		if ( scoreMgr.bonusStructArray != null)
		{
			m_bonusStructQueue = new Queue<LevelGoals.BonusStruct>(scoreMgr.bonusStructArray);
		}
		if (forcedBonus != null)
		{
			if (m_bonusStructQueue == null)
			{
				m_bonusStructQueue = new Queue<LevelGoals.BonusStruct>();
			}
			// The forced bonus goes before the level's bonuses, so the start-up code places it
			// on the forced cell.
			m_bonusStructQueue = new Queue<LevelGoals.BonusStruct>( new[] { forcedBonus.m_bonusData }.Concat( m_bonusStructQueue ) );
			m_nForcedBonusCellId = forcedBonus.m_nCellId;
		}

		m_cellsDrawnCounter = 0;

		// Spawn steps

		m_bonusPointNextSpawn = ( m_eType == Type.Tutorial ? GameParams.SCORE_SYSTEM.nBonusPointDropPaceTuto : GameParams.SCORE_SYSTEM.nBonusPointDropPace );
		m_bonusMultiplierNextSpawn = ( m_eType == Type.Tutorial ? GameParams.SCORE_SYSTEM.nBonusMultiplierDropPaceTuto : GameParams.SCORE_SYSTEM.nBonusMultiplierDropPace ); 

		m_bonusExtraNextSpawn = GameParams.GRID_BONUS.extraBonusPace;
	}

	// interface

	public Type eType
	{
		get
		{
			return m_eType;
		}
	}

	public int[] nPointValues { get { return m_nPointValues; } }

	public int[] nMultiplierValues { get { return m_nMultiplierValues; } }

	/// <summary>
	/// When the queue is missing or empty, it returns a Points bonus with rarity 0, so spawning can
	/// go on after the level's list runs out.
	/// </summary>
	public LevelGoals.BonusStruct GetNextBonus()
	{
		// Default result
		if (m_bonusStructQueue == null || m_bonusStructQueue.Count == 0)
		{
			LevelGoals.BonusStruct bonusStruct = new LevelGoals.BonusStruct();
			bonusStruct.m_eBonusPoints = GameEnums.BonusType.Points;
			bonusStruct.m_nRarityBonus = 0;
			return bonusStruct;
		}

		return m_bonusStructQueue.Dequeue();
	}

	/// <summary>
	/// When isLastColor is true, the move countdown is skipped, but new cells can still spawn.
	/// </summary>
	public bool Update( int nCellsDrawn, bool isLastColor, System.Action<int> nResultAction = null )
	{
		// update queue
		if (!isLastColor)
		{
			for (int i = 0; i<m_cells.Count; ++i)
			{
				if (m_cells[i].Update())
				{
					UpdateBonusCell(m_cells[i], CellAction.None);

					if (m_cells[i].nMoves <= 0)
					{
						m_cellsModel.UpdateBonusCell(m_cells[i].nId, CellModel.BonusType.None);
						// The post-decrement keeps i on the element that moved into the removed
						// slot, so no cell is skipped.
						m_cells.RemoveAt(i--);
					}
				}
			}
		}

		// check if need to add new bonus
		return CheckForNewCells( nCellsDrawn, nResultAction );
	}

	public void CreateNewBonusCell(int nCellId, GameEnums.BonusType eType, int nRarity)
	{
		// Uses NO_MOVE_DURATION rather than the grid's nMoveDuration, so these cells last far
		// longer than the randomly spawned ones.
		var cellData = new CellData(nCellId, eType, NO_MOVE_DURATION, nRarity);
		cellData.SetEnabled(true);
		m_cells.Add(cellData);
		UpdateBonusCell(cellData, CellAction.None);
	}

	/// <summary>
	/// The default BonusType.Count means no fixed type, so each cell takes the next bonus from the
	/// queue instead.
	/// </summary>
	public void GenerateBonusOnCells(int nCellCount, GameEnums.BonusType eType = GameEnums.BonusType.Count, int nRarity = 0)
	{
		m_getFreeCellIdFunction(nCellCount, true, true, delegate(List<int> nBonusPossibleList)
		{
			// Clamped because the free-cell source may return fewer ids than were asked for.
			nCellCount = Math.Min(nBonusPossibleList.Count, nCellCount);

			for (int i = 0; i < nCellCount; ++i)
			{
				int nCellId = nBonusPossibleList[i];
				CellData cellData = null;

				if (eType == GameEnums.BonusType.Count)
				{
					cellData = AddNewRandomCell(nCellId);
				}
				else
				{
					cellData = CreateCellData(nCellId, eType, nRarity);
				}

				UpdateBonusCell(cellData, CellAction.None);
			}
		});
	}

	// override

	protected override void AddStartCells()
	{
		// generate up to "Max" bonus cells
		if (m_eType != Type.Standard)
		{
			return;
		}

		if (m_nForcedBonusCellId >= 0)
		{
			LevelGoals.BonusStruct bonusStruct = GetNextBonus();
			CellData cellData = CreateCellData(m_nForcedBonusCellId, bonusStruct.m_eBonusPoints, bonusStruct.m_nRarityBonus);
			UpdateBonusCell(cellData, CellAction.None);
			m_nForcedBonusCellId = -1;
		}
		else
		{
			GenerateBonusOnCells(m_levelGoals.GetStartBonusCellCount());
		}
	}

	protected bool CheckForNewCells( int nCellsDrawn, System.Action<int> nResultAction = null )
	{
		m_cellsDrawnCounter += nCellsDrawn;

		if (m_eType == Type.Disable)
		{
			return false;
		}

		// Shared by every request in this call, so two spawns in one update never land on the same
		// cell id.
		HashSet<int> alreadyTakenCellIndexes = new HashSet<int>();
		bool noFreeCellSpot = false;

		// Callback function at base of mostly contructor calls, allows us to not allocate a new function at each loop iteration
		System.Action<List<int>> cellList = (List<int> nBonusPossibleList) =>
		{
			int i = 0;
			// Skips ids already filled earlier in this call. If every returned id is taken,
			// nothing is spawned for that request.
			while (i < nBonusPossibleList.Count && alreadyTakenCellIndexes.Contains(nBonusPossibleList[i]))
				++i;

			if (i < nBonusPossibleList.Count)
			{
				int nCellId = nBonusPossibleList[i];
				alreadyTakenCellIndexes.Add(nCellId);
				var newData = AddNewRandomCell(nCellId);

				UpdateBonusCell(newData, CellAction.None);

				if (nResultAction != null)
				{
					nResultAction(nCellId);
				}
			}
		};

		// points
		while (m_cellsDrawnCounter >= m_bonusPointNextSpawn || m_cellsDrawnCounter >= m_bonusMultiplierNextSpawn || m_cellsDrawnCounter >= m_bonusExtraNextSpawn)
		{
			if (m_cellsDrawnCounter >= m_bonusPointNextSpawn)
			{
				m_getFreeCellIdFunction(1, true, true, cellList);
				m_bonusPointNextSpawn += (m_eType == Type.Tutorial ? GameParams.SCORE_SYSTEM.nBonusPointDropPaceTuto : GameParams.SCORE_SYSTEM.nBonusPointDropPace);
			}

			// bonus
			if (m_cellsDrawnCounter >= m_bonusMultiplierNextSpawn)
			{
				m_getFreeCellIdFunction(1, true, true, cellList);
				m_bonusMultiplierNextSpawn += (m_eType == Type.Tutorial ? GameParams.SCORE_SYSTEM.nBonusMultiplierDropPaceTuto : GameParams.SCORE_SYSTEM.nBonusMultiplierDropPace);
			}

			if (m_cellsDrawnCounter >= m_bonusExtraNextSpawn)
			{
				m_getFreeCellIdFunction(1, true, true, cellList);
				m_bonusExtraNextSpawn += GameParams.GRID_BONUS.extraBonusPace;
			}
		}

		return noFreeCellSpot;
	}

	protected override CellData AddNewRandomCell(int nCellId)
	{
		LevelGoals.BonusStruct bonusStruct = GetNextBonus();
		return CreateCellData(nCellId, bonusStruct.m_eBonusPoints, bonusStruct.m_nRarityBonus);
	}

	protected CellData CreateCellData(int nCellId, GameEnums.BonusType eBonusType, int nRarity)
	{
		var cellData = new CellData(nCellId, eBonusType, GameParams.GRID_BONUS.nMoveDuration, nRarity);
		cellData.SetEnabled(true);
		m_cells.Add(cellData);
		return cellData;
	}

	/// <summary>
	/// The model marks the cell as a Point bonus for the None action. Any other action (Draw or
	/// Error) clears it to None, and the view gets the action either way.
	/// </summary>
	protected override void UpdateBonusCell(CellData cellData, CellAction eAction)
	{
		m_cellsModel.UpdateBonusCell(cellData.nId, eAction == CellAction.None ? CellModel.BonusType.Point : CellModel.BonusType.None);
		m_cellsView.UpdatePointsCell(cellData, eAction);
	}
}
