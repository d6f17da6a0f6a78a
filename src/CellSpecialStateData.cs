/*
 * Defines the data objects attached to special cell states: freeze health, freeze generators, and
 * bombs with a countdown. Each class implements Clone so that CellModel.Clone copies data instead
 * of sharing it. Bombs also report their malus type, a text form, and the cell ids they concern,
 * computed from the cell's index and the grid width.
 */
using System;
using System.Collections.Generic;

public abstract class CellSpecialStateData
{
	/// <summary>
	/// Must return an independent object, so that cloned cells never share a mutable countdown or
	/// health value.
	/// </summary>
	public abstract CellSpecialStateData Clone();
}

public class PoisonBombData : BombData
{
	public PoisonBombData(int a_countdown) : base(a_countdown) { }

	public override GameEnums.SpecialMalusType malusType { get { return GameEnums.SpecialMalusType.Poison; } }

	public override CellSpecialStateData Clone()
	{
		return new PoisonBombData(countdown);
	}

	/// <summary>
	/// Poison, Remove and GameOverBomb data concern only the bomb's own cell.
	/// </summary>
	public override int[] GetRelevantCellsIds(int cellIndex, int gridWidth, int gridHeight)
	{
		return new int[] { cellIndex };
	}
}

public class RemoveBombData : BombData
{
	public RemoveBombData(int a_countdown) : base(a_countdown) { }

	public override GameEnums.SpecialMalusType malusType { get { return GameEnums.SpecialMalusType.Remove; } }

	public override CellSpecialStateData Clone()
	{
		return new RemoveBombData(countdown);
	}

	public override int[] GetRelevantCellsIds(int cellIndex, int gridWidth, int gridHeight)
	{
		return new int[] { cellIndex };
	}
}

public class GameOverBombData : BombData
{
	public GameOverBombData(int a_countdown) : base(a_countdown) { }

	public override CellSpecialStateData Clone()
	{
		return new GameOverBombData(countdown);
	}

	public override GameEnums.SpecialMalusType malusType { get { return GameEnums.SpecialMalusType.Fatal; } }

	public override int[] GetRelevantCellsIds(int cellIndex, int gridWidth, int gridHeight)
	{
		return new int[] { cellIndex };
	}
}

public abstract class BombData : CellSpecialStateData
{
	public abstract GameEnums.SpecialMalusType malusType { get; }

	private int m_countdown;
	public int countdown { get { return m_countdown; } set { m_countdown = value; } }

	public BombData(int a_countdown)
	{
		countdown = a_countdown;
	}

	/// <summary>
	/// The text form is just the countdown. ChainedBombData appends its links to it.
	/// </summary>
	public virtual string Serialize()
	{
		return m_countdown.ToString();
	}

	public abstract int[] GetRelevantCellsIds(int cellIndex, int gridWidth, int gridHeight);
}

public class ChainedBombData : BombData
{
	[Flags]
	public enum BombLink
	{
		None = 0,
		Left = (1 << 0),
		Right = (1 << 1),
		Up = (1 << 2),
		Down = (1 << 3),
	}

	private BombLink m_links;

	public ChainedBombData(int a_countdown, BombLink a_links)
		: base(a_countdown)
	{
		links = a_links;
	}

	public BombLink links { get { return m_links; } set { m_links = value; } }

	public override GameEnums.SpecialMalusType malusType { get { return GameEnums.SpecialMalusType.Fatal; } }

	public override CellSpecialStateData Clone()
	{
		return new ChainedBombData(countdown, m_links);
	}

	/// <summary>
	/// Produces "countdown-links". For example, countdown 3 with Left and Down (1 | 8) gives "3-9".
	/// </summary>
	public override string Serialize()
	{
		return base.Serialize() + "-" + (int)m_links;
	}

	/// <summary>
	/// Returns only the linked neighbours, not cellIndex itself, treating ids as row-major
	/// positions. With gridWidth 5 and cellIndex 7, Left and Up give [6, 2]. The ids come from
	/// gridWidth alone; gridHeight is not read.
	/// </summary>
	public override int[] GetRelevantCellsIds(int cellIndex, int gridWidth, int gridHeight)
	{
		List<int> ids = new List<int>();
		if((m_links & BombLink.Left) != 0)
		{
			ids.Add(cellIndex - 1);
		}
		if((m_links & BombLink.Right) != 0)
		{
			ids.Add(cellIndex + 1);
		}
		if((m_links & BombLink.Up) != 0)
		{
			ids.Add(cellIndex - gridWidth);
		}
		if((m_links & BombLink.Down) != 0)
		{
			ids.Add(cellIndex + gridWidth);
		}
		return ids.ToArray();
	}
}

public class FreezeData : CellSpecialStateData
{
	private int m_health;
	public int health { get { return m_health; } set { m_health = value; } }

	public FreezeData(int a_health)
	{
		health = a_health;
	}

	public override CellSpecialStateData Clone()
	{
		return new FreezeData(m_health);
	}
}
/// <summary>
/// Freeze data that also carries the health given to the ice it generates. Clone keeps both values.
/// </summary>
public class FreezeGeneratorData : FreezeData
{
	private int m_generatedIceHealth;
	public int generatedIceHealth {  get { return m_generatedIceHealth; } set { m_generatedIceHealth = value; } }

	public FreezeGeneratorData(int health, int iceHealth) : base(health)
	{
		generatedIceHealth = iceHealth;
	}

	public override CellSpecialStateData Clone()
	{
		return new FreezeGeneratorData(health, m_generatedIceHealth);
	}
}
