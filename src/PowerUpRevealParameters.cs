/*
 * Holds a reveal power's shape and cell count, serialized as "Direction;count". It also derives
 * how many strokes the shape takes and how many unique cells it covers, for the controller, the
 * view and the tooltip.
 */
using UnityEngine;

public class PowerUpRevealParameters
	: PowerUpParameters
{
	public enum Direction
	{
		Row = 0,
		Col,
		Square,
		CrossA,
		CrossB,
		DiagA,
		DiagB,
		H,
		I,
		Random
	}

	private Direction m_eDirection = Direction.Row;
	private int m_nCount = 2;

	public PowerUpRevealParameters()
	{
		m_eDirection = Direction.Row;
		m_nCount = 2;
		m_ePower = GameEnums.Power.Reveal;
	}

	public Direction eDirection { get => m_eDirection; }

	/// <summary>
	/// With clamping, a negative stored count or one above 8 yields 8: -1 and 12 both give 8, while
	/// 3 gives 3. Unclamped, a negative value marks the Full tooltip variant.
	/// </summary>
	public int GetCount(bool bClamp = true)
	{
		if (!bClamp)
		{
			return m_nCount;
		}
		if (m_nCount < 0)
		{
			return 8;
		}
		else if (m_nCount > 8)
		{
			return 8;
		}
		else
		{
			return m_nCount;
		}
	}

	// Number of unique cells over all loops
	public int GetCellCount()
	{
		var nCount = GetCount();
		var nLoopCount = GetCellLoopCount();
		switch (m_eDirection)
		{
			case Direction.Square:
				return nCount * nLoopCount;

			default:
				// Strokes share one cell through the origin, hence (count-1)*loops+1; H with a
				// count of 5 gives 4*3+1 = 13 cells. A Square of count 3 gives 3*3 = 9 cells.
				return (nCount - 1) * nLoopCount + 1;
		}
	}

	// Number of loops needed for Power parameters
	public int GetCellLoopCount()
	{
		switch (m_eDirection)
		{
			case Direction.Square:
				return GetCount();
			case Direction.CrossA:
			case Direction.CrossB:
				return 2;
			case Direction.H:
			case Direction.I:
				return 3;
			default:
				return 1;
		}
	}

	public override string Serialize()
	{
		return m_eDirection.ToString() + ";" + m_nCount.ToString();
	}

	public override void Deserialize(string serializationString)
	{
		// The first field is either a direction name or a legacy integer, and the second field
		// must be present for the count to be read.
		string[] subString = serializationString.Split(';');

		bool bSuccess = lwParseTools.TryParseEnum(subString[0], out m_eDirection);

		// Fix for Legacy card assets
		if (!bSuccess && int.TryParse(subString[0], out int OldDirection))
		{
			m_eDirection = (Direction)(OldDirection);
			bSuccess = true;
		}

		bSuccess &= int.TryParse(subString[1], out m_nCount);
	}
}
