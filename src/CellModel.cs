/*
 * Holds the play state of one grid cell: its color index, whether it is drawn, three per-color
 * bitmasks for marks, locks and errors, and an optional special state with attached data.
 * GetCellState, IsCellFree and IsCellDead combine these for a queried color index. GetProgress and
 * SetProgress pack the masks into one uint, which Clone also uses. Changes to color, drawing and
 * special state are reported through onColorChanged, onDrawChanged and onSpecialStateChanged,
 * which ClueArrayModel subscribes to.
 */
using UnityEngine;
using System.Collections.Generic;

public class CellModel : lwBase
{
	/// <summary>
	/// FLAGS_MASK is both the byte mask used when unpacking progress and the no-color value. Each
	/// mask byte holds one bit per color index, so indices 0 to 7 fit.
	/// </summary>
	private const int FLAGS_MASK = 0xff;
	private const int FLAGS_SHIFT_MARK = 0;
	private const int FLAGS_SHIFT_LOCKED = 8;
	private const int FLAGS_SHIFT_ERRORS = 16;

	private const int FLAGS_SHIFT_COLORS = 0;
	private const int FLAGS_SHIFT_ID = 8;
	public const byte kNullCellColor = FLAGS_MASK;

	public enum BonusType
	{
		None,
		Point,
		Power,

		Count
	};

	[System.Flags]
	public enum FreeFlags
	{
		None			= 0,
		AllowLocked		= (1 << 0),
		TestSpecials	= (1 << 1),
		AllowPattern	= (1 << 2),
		AllowFreeze		= (1 << 3),
		AllowBomb		= (1 << 4),

		NoSpecials		= (1 << 5),
	}

	public delegate void OnColorChanged(CellModel cellModel, byte oldColorIndex);
	public delegate void OnDrawChanged(CellModel cellModel);
	public delegate void OnSpecialStateChanged(CellModel cellModel, GameEnums.CellSpecialState oldState);

	public lwEvent<CellModel, byte> onColorChanged;

	private	int							m_nId;
	private	byte						m_colorIndex;
	private	bool						m_isDrawn;
	/// <summary>
	/// Per-color bitmasks: bit n set means color index n is marked, locked or in error on this
	/// cell.
	/// </summary>
	private	byte						m_xMarks;
	private	byte						m_xLocked;
	private	byte						m_xErrors;
	/// <summary>
	/// Count acts as the no-special-state value, as the NoSpecials test and InitSpecialState both
	/// compare against it.
	/// </summary>
	private	GameEnums.CellSpecialState	m_specialState = GameEnums.CellSpecialState.Count;
	private	BonusType					m_eBonusType;
	private	CellSpecialStateData		m_specialData;

	private OnDrawChanged m_onDrawChangedCbk;
	private OnSpecialStateChanged m_onSpecialStateChanged;

	private bool m_isEditingColor;

	public CellModel()
		: this(-1)
	{
	}

	public CellModel(int nId)
	{
		m_nId			= nId;
		m_colorIndex	= FLAGS_MASK;
		m_isEditingColor = false;

		Clear();

		m_specialState = GameEnums.CellSpecialState.Count;
		m_specialData = null;
	}


	public int							nId					{ get { return m_nId; }					set { m_nId = value; } }
	/// <summary>
	/// The setter fires onColorChanged with the previous color only when the value changes and no
	/// BeginEditColor/EndEditColor bracket is open. Changes made inside the bracket are never
	/// reported later.
	/// </summary>
	public byte							colorIndex			{ get { return m_colorIndex;}			set { if(m_colorIndex != value) { byte oldColor = m_colorIndex; m_colorIndex = value; if(!m_isEditingColor && onColorChanged != null) { onColorChanged.Trigger(this, oldColor); } } } }
	public bool							isDrawn				{ get { return m_isDrawn; } }
	public GameEnums.CellSpecialState	specialState		{ get { return m_specialState; } }
	public CellSpecialStateData			specialData			{ get { return m_specialData; }			set { m_specialData = value; } }

	public BonusType					eBonusType			{ get { return m_eBonusType; }			set { m_eBonusType = value; } }

	public OnDrawChanged				onDrawChanged		{ get { return m_onDrawChangedCbk; }	set { m_onDrawChangedCbk = value; } }
	public OnSpecialStateChanged		onSpecialStateChanged	{ get { return m_onSpecialStateChanged; }	set { m_onSpecialStateChanged = value; } }

	/// <summary>
	/// Searches by nId, not by array position, and returns -1 when no cell matches.
	/// </summary>
	public static int CellArrayIndexOf(CellModel[] array, int nResearchId)
	{
		for(int nIndex = 0; nIndex < array.Length; ++nIndex)
		{
			if(array[nIndex].nId == nResearchId)
			{
				return nIndex;
			}
		}
		return -1;
	}

	// Setters and Getters
	public GameEnums.CellState GetCellState(byte nIndex)
	{
		// The checks run in priority order: drawn, then marked, then error, then locked. A cell
		// drawn in color 2 therefore reports DrawnOtherColor for index 1 even when bit 1 is also
		// locked.
		if(m_isDrawn)
		{
			if(m_colorIndex == nIndex)
				return GameEnums.CellState.DrawnSameColor;
			else
				return GameEnums.CellState.DrawnOtherColor;
		}
		else if(IsMarked(nIndex))
		{
			return GameEnums.CellState.Cross;
		}
		else if(HasError(nIndex))
		{
			return GameEnums.CellState.Error;
		}
		else if(IsLocked(nIndex))
		{
			return GameEnums.CellState.Locked;
		}
		return GameEnums.CellState.Empty;
	}

	public static bool TestFreeFlag(FreeFlags flags, FreeFlags flag)
	{
		return (flags & flag) != 0;
	}

	/// <summary>
	/// Holes are never free. NoSpecials rejects any special state and takes precedence over
	/// TestSpecials, which rejects only the specials not allowed by flags. After that, only Empty
	/// counts as free, or Locked when AllowLocked is set. A locked bit that is also marked reports
	/// Cross, so the cell is not free.
	/// </summary>
	public bool IsCellFree(byte nIndex, FreeFlags flags = 0)
	{
		if(IsHole())
		{
			return false;
		}

		if(TestFreeFlag(flags, FreeFlags.NoSpecials))
		{
			if(m_specialState != GameEnums.CellSpecialState.Count)
				return false;
		}
		else if(TestFreeFlag(flags, FreeFlags.TestSpecials))
		{
			if(IsSpecialLock(flags))
				return false;
		}

		GameEnums.CellState eState = GetCellState(nIndex);

		if(eState == GameEnums.CellState.Locked && TestFreeFlag(flags, FreeFlags.AllowLocked))
		{
			return true;
		}
		else if(eState == GameEnums.CellState.Empty)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// For a color other than the cell's own, the cell is dead when it is drawn, locked or in error
	/// for that color. Marks are added only by IsCellDead.
	/// </summary>
	public bool IsVisiblyDead(byte nIndex)
	{
		if(IsHole())
		{
			return true;
		}

		return nIndex != m_colorIndex
			&& (m_isDrawn || IsLocked(nIndex) || HasError(nIndex));
	}

	public bool IsCellDead(byte nIndex)
	{
		return IsVisiblyDead(nIndex)
			|| (nIndex != m_colorIndex && IsMarked(nIndex));
	}

	public bool IsPlayableCell()
	{
		return specialState != GameEnums.CellSpecialState.Hole;
	}

	public bool HasPattern()
	{
		return specialState == GameEnums.CellSpecialState.Pattern;
	}

	public bool HasFreeze()
	{
		return specialState == GameEnums.CellSpecialState.Freeze;
	}

	public bool HasGameOverBomb()
	{
		return specialState == GameEnums.CellSpecialState.GameOverBomb;
	}

	/// <summary>
	/// Resets the drawn flag and all three masks without calling onDrawChanged. Id, color and
	/// special state are kept.
	/// </summary>
	public void Clear()
	{
		m_isDrawn	= false;
		m_xMarks	= 0;
		m_xLocked	= 0;
		m_xErrors	= 0;
	}

	public void Erase()
	{
		m_isDrawn	= false;
		m_xMarks	= 0;
		m_xLocked	= 0;
		m_xErrors	= 0;
	}

	public bool IsMarked(byte nIndex)
	{
		return (m_xMarks & (1 << nIndex)) != 0;
	}

	public void SetMarked(byte nIndex, bool bMark)
	{
		if(bMark)
		{
			// The shift is cast to byte, so an index of 8 or more leaves the mask unchanged.
			m_xMarks |= (byte)(1 << nIndex);
		}
		else
		{
			m_xMarks &= (byte)~(1 << nIndex);
		}
	}

	public void SetMarkFlag(byte nMask)
	{
		m_xMarks = nMask;
	}


	public bool IsLocked(byte nIndex)
	{
		return (m_xLocked & (1 << nIndex)) != 0;
	}

	public void SetLocked(byte nIndex, bool bLock)
	{
		if(bLock)
		{
			m_xLocked |= (byte)(1 << nIndex);
		}
		else
		{
			m_xLocked &= (byte)~(1 << nIndex);
		}
	}

	/// <summary>
	/// Returns true only when the union of mark, lock and error bits equals nColorMask exactly. A
	/// bit outside the mask also gives false.
	/// </summary>
	public bool IsColorsRejected(int nColorMask)
	{
		return (m_xMarks | m_xLocked | m_xErrors) == nColorMask;
	}

	public void SetLockedFlag(byte xMask)
	{
		m_xLocked = xMask;
	}


	public bool HasError(byte nIndex)
	{
		return (m_xErrors & (1 << nIndex)) != 0;
	}

	public void SetError(byte nIndex, bool bError)
	{
		if(bError)
		{
			m_xErrors |= (byte)(1 << nIndex);
		}
		else
		{
			m_xErrors &= (byte)~(1 << nIndex);
		}
	}


	/// <summary>
	/// Returns true and calls onDrawChanged only on an actual change.
	/// </summary>
	public bool DrawCell(bool bDraw)
	{
		if(m_isDrawn != bDraw)
		{
			m_isDrawn = bDraw;
			if(m_onDrawChangedCbk != null)
			{
				m_onDrawChangedCbk(this);
			}
			return true;
		}
		return false;
	}

	public bool IsColorDrawn(int colorIndex)
	{
		return m_isDrawn && m_colorIndex == colorIndex;
	}

	/// <summary>
	/// The data is always replaced, but the callback runs only when the state itself changes.
	/// </summary>
	public void SetSpecialState(GameEnums.CellSpecialState newSpecialState, CellSpecialStateData newSpecialData = null)
	{
		GameEnums.CellSpecialState oldSpecialState = m_specialState;
		m_specialState = newSpecialState;
		m_specialData = newSpecialData;

		if(oldSpecialState != m_specialState && m_onSpecialStateChanged != null)
		{
			m_onSpecialStateChanged(this, oldSpecialState);
		}
	}

	/// <summary>
	/// Notifies whenever the new state is not Count, and passes Count as the old state whatever the
	/// previous value was.
	/// </summary>
	public void InitSpecialState(GameEnums.CellSpecialState newSpecialState, CellSpecialStateData newSpecialData = null)
	{
		m_specialState = newSpecialState;
		m_specialData = newSpecialData;

		if(m_specialState != GameEnums.CellSpecialState.Count && m_onSpecialStateChanged != null)
		{
			m_onSpecialStateChanged(this, GameEnums.CellSpecialState.Count);
		}
	}

	/// <summary>
	/// Only GameOverBomb cells are affected. The countdown is raised on the existing data object,
	/// and the record passes that same state and data as both old and new values.
	/// </summary>
	public void AddBombTurns(int nBombTurns, ref List<CellArrayModel.CellModifiedSpecialState> modifList)
	{
		if(m_specialState == GameEnums.CellSpecialState.GameOverBomb)
		{
			GameOverBombData data = (GameOverBombData)m_specialData;
			data.countdown += nBombTurns;
			modifList.Add(new CellArrayModel.CellModifiedSpecialState(nId, GameEnums.CellSpecialState.GameOverBomb, data, GameEnums.CellSpecialState.GameOverBomb, data));
		}
	}

	public bool IsHole()
	{
		return m_specialState == GameEnums.CellSpecialState.Hole;
	}

	public bool IsEmpty()
	{
		return !m_isDrawn && (m_xMarks == 0);
	}

	/// <summary>
	/// Packs marks into bits 0-7, locks into 8-15 and errors into 16-23. For example, marks 0x05
	/// and locks 0x02 give 0x0205 (517).
	/// </summary>
	public uint GetProgress()
	{
		return m_xMarks | (((uint)m_xLocked) << FLAGS_SHIFT_LOCKED) | (((uint)m_xErrors) << FLAGS_SHIFT_ERRORS);
	}

	public void SetProgress(uint nProgress)
	{
		m_xMarks	= (byte)((nProgress >> FLAGS_SHIFT_MARK) & FLAGS_MASK);
		m_xLocked	= (byte)((nProgress >> FLAGS_SHIFT_LOCKED) & FLAGS_MASK);
		m_xErrors	= (byte)((nProgress >> FLAGS_SHIFT_ERRORS) & FLAGS_MASK);
	}

	/// <summary>
	/// The clone starts with no subscribers, so its SetSpecialState call notifies nobody. Its
	/// special data is a separate copy made by Clone.
	/// </summary>
	public CellModel Clone()
	{
		CellModel newClone = new CellModel();
		newClone.m_nId = m_nId;
		newClone.m_colorIndex = m_colorIndex;
		newClone.m_isDrawn = m_isDrawn;
		newClone.SetProgress(GetProgress());
		CellSpecialStateData newCloneData = specialData == null ? null : specialData.Clone();
		newClone.SetSpecialState(specialState, newCloneData);

		return newClone;
	}

	public void BeginEditColor()
	{
		m_isEditingColor = true;
	}

	public void EndEditColor()
	{
		m_isEditingColor = false;
	}

	/// <summary>
	/// bombType is always set to the current state, even when the method returns false.
	/// </summary>
	public bool HasBomb(out GameEnums.CellSpecialState bombType, out BombData bombData)
	{
		bombType = specialState;
		bombData = specialData == null || !(specialData is BombData) ? null : specialData as BombData;
		return bombData != null;
	}

	// Methods privates
	private bool IsSpecialLock(FreeFlags flags)
	{
		// A Hole always locks. Pattern, Freeze and Bomb lock unless their Allow flag is given.
		if(	(m_specialState == GameEnums.CellSpecialState.Pattern	&& !TestFreeFlag(flags, FreeFlags.AllowPattern))
		|| 	(m_specialState == GameEnums.CellSpecialState.Freeze	&& !TestFreeFlag(flags, FreeFlags.AllowFreeze))
		|| 	(m_specialState == GameEnums.CellSpecialState.Bomb		&& !TestFreeFlag(flags, FreeFlags.AllowBomb))
		||	(m_specialState == GameEnums.CellSpecialState.Hole))
		{
			return true;
		}
		return false;
	}
}
