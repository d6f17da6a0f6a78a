/*
 * Defines the parameter objects attached to game bricks. Each one turns its values into a payload
 * string, rebuilds itself from that payload, and compares itself by value with another instance.
 * Freeze parameters parse their own raw text. The countdown, game-over, hidden clue, no-grey and
 * file list types take '#'-separated pieces, the same form their Serialize writes. Bomb dispersion
 * is a value struct embedded in the countdown parameters, with its own 'a-b;c-d' text form.
 */
using System;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;

// =======================================================================================
// Abstract class
public abstract class GameBrickParameters
{
	// _________________________________________________________________
	// Methods
	public abstract string Serialize();
	/// <summary>
	/// Compares parameter values rather than references; each override first checks, with an 'as'
	/// cast, that other is of its class.
	/// </summary>
	public abstract bool IsEqualTo(GameBrickParameters other);
}

// =======================================================================================
public struct BombDispersionData
{
	/// <summary>
	/// Parsing this text gives a minimum move range of 0 to 1 and an offset range of 0 to 0.
	/// </summary>
	public static readonly string intializationSerialization = "0-1;0-0";

	public int m_minMoveCountMin;
	public int m_minMoveCountMax;

	public int m_offsetMin;
	public int m_offsetMax;

	/// <summary>
	/// Expects 'a-b;c-d', where the part before ';' is the minimum move range and the part after it
	/// is the offset range. Each number is parsed by lwParseTools.ParseIntSafe with the matching
	/// GameParams dispersion value as its second argument. Serialize writes the same layout, so 2,
	/// 4, 0, 1 gives '2-4;0-1'.
	/// </summary>
	public BombDispersionData(string s)
	{
		string[] parts = s.Split(';');
		string[] minMove = parts[0].Split('-');
		m_minMoveCountMin = lwParseTools.ParseIntSafe(minMove[0], GameParams.BRICKS_DIFFICULTY_DISPERSION.minMove);
		m_minMoveCountMax = lwParseTools.ParseIntSafe(minMove[1], GameParams.BRICKS_DIFFICULTY_DISPERSION.minMove);
		string[] offset = parts[1].Split('-');
		m_offsetMin = lwParseTools.ParseIntSafe(offset[0], GameParams.BRICKS_DIFFICULTY_DISPERSION.nDefaultOffset);
		m_offsetMax = lwParseTools.ParseIntSafe(offset[1], GameParams.BRICKS_DIFFICULTY_DISPERSION.nDefaultOffset);
	}

	public string Serialize()
	{
		return string.Format("{0}-{1};{2}-{3}", m_minMoveCountMin, m_minMoveCountMax, m_offsetMin, m_offsetMax);
	}
}

// =======================================================================================
/// <summary>
/// A class that encapsulates all the freeze bricks parameters.
/// </summary>
public class FreezeParameterData : GameBrickParameters
{
	#region Structures
	// _________________________________________________________________
	// Enums
	public enum Level
	{
		L1,
		L2,
		L3,
		L4
	}

	// _________________________________________________________________
	// Structures
	public class FreezeDetails
	{
		public int m_nCountMin = 0;
		public int m_nCountMax = 0;

		// _________________________________________________________________
		public FreezeDetails(int minCount, int maxCount)
		{
			m_nCountMin = minCount;
			m_nCountMax = maxCount;
		}
	}
	#endregion

	#region Inspector Variables
	/// <summary>
	/// Holds the details of L1, L2, L3 and L4 freeze brick parameters.
	/// </summary>
	public readonly lwEnumArray<Level, FreezeDetails> m_freezeDetails;

	/// <summary>
	/// This value is to be set from the ratio from a config text file.
	/// </summary>
	public float m_reliefMapFillingRate;
	#endregion  // Inspector Variables

	#region CC3 Base Methods
	/// <summary>
	/// Constructor
	/// </summary>
	public FreezeParameterData()
	{
		// One FreezeDetails per Level value, each starting at 0-0, so every level exists before
		// any parsing.
		m_freezeDetails = new lwEnumArray<Level, FreezeDetails>();
		for (int i = 0; i < m_freezeDetails.nLength; ++i)
		{
			m_freezeDetails[i] = new FreezeDetails(0, 0);
		}
		m_reliefMapFillingRate = 0.0f;
	}

	public FreezeParameterData(string deserializationString) : this()
	{
		// First part is for ice ranges per level freeze.
		// Then follows reliefmap ratio to display.
		string[] dataSplit = deserializationString.Split(';');
		// Anything other than exactly one ';' leaves all ranges at 0-0 and the rate at 0.
		// Otherwise the rate after ';' is parsed with the invariant culture.
		if (dataSplit.Length == 2)
		{
			// iceRanges.
			string[] levelCountsRange = dataSplit[0].Split('|');
			for (int i = 0; i < levelCountsRange.Length; ++i)
			{
				// Fetch per-level ice block size range.
				string[] levelRange = levelCountsRange[i].Split(':');

				// Level ids in the text are 1-based, so '2:7-9' sets index 1 to 7..9. Ids outside
				// 1..4 are ignored.
				if ( levelRange.Length == 2 )
				{
					// String : 1:16-32
					// _ Level ID
					// _ -
					// _ Ice Blocks size range.
					int levelId = System.Int32.Parse(levelRange[0]) - 1;

					// _ Valid level ID.
					if (levelId >= 0 && levelId < m_freezeDetails.nLength)
					{
						string[] rangeRaw = levelRange[1].Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
						// TryParse writes the minimum straight into the level's details. A single
						// number such as '3:5' makes the maximum equal the minimum.
						if (rangeRaw.Length >= 1 && int.TryParse(rangeRaw[0], out m_freezeDetails[levelId].m_nCountMin))
						{
							if (rangeRaw.Length >= 2)
							{
								m_freezeDetails[levelId].m_nCountMax = int.Parse(rangeRaw[1]);
							} else
							{
								m_freezeDetails[levelId].m_nCountMax = m_freezeDetails[levelId].m_nCountMin;

							}
						}
					}
				}
			}

			// Reliefmap.
			m_reliefMapFillingRate = float.Parse(dataSplit[1], CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// Serializes the freeze brick's parameters into a string that can be saved in the puzzle's root file.
	/// </summary>
	/// <returns>Per-level ice ranges followed by the relief map filling rate.</returns>
	public override string Serialize()
	{
		StringBuilder deserializationString = new StringBuilder();
		// Format : 1:5-6|2:4-4|3:4-4|4:4-4;0.4

		for (int i = 0; i < m_freezeDetails.nLength; ++i)
		{
			// All four levels are always written, separated by '|', with ';' after the last one
			// and then the rate. The invariant culture keeps '.' as the decimal mark that the
			// constructor parses back.
			deserializationString.AppendFormat("{0}:{1}-{2}", (i + 1), m_freezeDetails[i].m_nCountMin, m_freezeDetails[i].m_nCountMax);
			deserializationString.Append(i < m_freezeDetails.nLength - 1 ? "|" : ";");
		}

		deserializationString.Append(m_reliefMapFillingRate.ToString(CultureInfo.InvariantCulture));
		return deserializationString.ToString();
	}

	public override bool IsEqualTo(GameBrickParameters other)
	{
		bool bIsEqual = (other as FreezeParameterData) != null;

		// The loop stops at the first mismatch, and the relief rate is compared exactly as a
		// float.
		for (int i = 0; bIsEqual && i < m_freezeDetails.nLength; ++i)
		{
			bIsEqual &= m_freezeDetails[i].m_nCountMin == (other as FreezeParameterData).m_freezeDetails[i].m_nCountMin;
			bIsEqual &= m_freezeDetails[i].m_nCountMax == (other as FreezeParameterData).m_freezeDetails[i].m_nCountMax;
		}
		bIsEqual = bIsEqual && m_reliefMapFillingRate == (other as FreezeParameterData).m_reliefMapFillingRate;

		return bIsEqual;
	}
	#endregion

	#region Utility Methods
	/// <summary>
	/// Rounds a floating point value to the nearest integer.
	/// </summary>
	/// <param name="a_value">Floating point value.</param>
	/// <returns>Rounded off floating point value.</returns>
	private static int RoundToInt(float a_value)
	{
		return (int)Math.Round(a_value);
	}
	#endregion
}

// =======================================================================================
public class CountdownParameterData : GameBrickParameters
{
	public int m_nCountMin;
	public int m_nCountMax;

	public BombDispersionData m_dispersion;

	public CountdownParameterData()
	{
		// The parameterless constructor defaults to a count range of 1..3; the array constructor
		// does not chain to it.
		m_nCountMin = 1;
		m_nCountMax = 3;

		m_dispersion = new BombDispersionData();
	}

	public CountdownParameterData(string[] s)
	{
		// Only a three-piece payload is read, such as '2#5#1-2;0-1', the shape Serialize produces;
		// it gives counts 2..5 with that dispersion. Any other length leaves both counts at 0 and
		// an all-zero dispersion.
		if (s.Length == 3)
		{
			m_nCountMin = int.Parse(s[0]);
			m_nCountMax = int.Parse(s[1]);
			m_dispersion = new BombDispersionData(s[2]);
		} else
		{
			m_dispersion = new BombDispersionData();
		}
	}

	// _________________________________________________________________
	public override string Serialize() { return m_nCountMin + "#" + m_nCountMax + "#" + m_dispersion.Serialize(); }
	/// <summary>
	/// The dispersion is compared with the struct's value Equals, which compares its four fields.
	/// </summary>
	public override bool IsEqualTo(GameBrickParameters other)
	{
		bool bIsEqual = (other as CountdownParameterData) != null;
		bIsEqual = bIsEqual && m_nCountMin == (other as CountdownParameterData).m_nCountMin;
		bIsEqual = bIsEqual && m_nCountMax == (other as CountdownParameterData).m_nCountMax;
		bIsEqual = bIsEqual && m_dispersion.Equals((other as CountdownParameterData).m_dispersion);
		return bIsEqual;
	}
}

// =======================================================================================
public class GameOverBombParameterData : CountdownParameterData
{
	/// <summary>
	/// Same fields, parsing and text form as its base class; GameBrickData creates it for the
	/// game-over bomb type.
	/// </summary>
	public GameOverBombParameterData() : base() { }
	public GameOverBombParameterData(string[] s) : base(s) { }
}

// =======================================================================================
public class HiddenCluesData : GameBrickParameters
{
	public int m_nMin;
	public int m_nMax;

	public HiddenCluesData()
	{
		m_nMin = 1;
		m_nMax = 3;
	}

	public HiddenCluesData(string[] s)
	{
		// Fewer than two pieces leaves min and max at 0, not the 1..3 of the parameterless
		// constructor; extra pieces are ignored.
		if (s.Length >= 2)
		{
			m_nMin = int.Parse(s[0]);
			m_nMax = int.Parse(s[1]);
		}
	}

	public override string Serialize()
	{
		return m_nMin + "#" + m_nMax;
	}

	public override bool IsEqualTo(GameBrickParameters other)
	{
		bool bIsEqual = (other as HiddenCluesData) != null;
		bIsEqual = bIsEqual && m_nMin == (other as HiddenCluesData).m_nMin;
		bIsEqual = bIsEqual && m_nMax == (other as HiddenCluesData).m_nMax;
		return bIsEqual;
	}
}

// =======================================================================================
public class NoGreyData : GameBrickParameters
{
	public NoGreyData() { }
	public NoGreyData(string[] s) : this() { }
	/// <summary>
	/// Carries no data: it serialises to an empty string, and any NoGreyData equals any other.
	/// </summary>
	public override string Serialize() { return string.Empty; }
	public override bool IsEqualTo(GameBrickParameters other)
	{
		bool bIsEqual = (other as NoGreyData) != null;
		return bIsEqual;
	}
}

// =======================================================================================
// Series of file guids
public class FileListData : GameBrickParameters
{
	/// <summary>
	/// Kept in insertion order; duplicates can occur because AddFromGuid appends without checking.
	/// </summary>
	private List<string> m_fileGuidList = null;

	// ===============================================================================
	public FileListData()
	{
		m_fileGuidList = new List<string>();
	}

	public FileListData(string[] s) : this()
	{
		for (int i = 0; i < s.Length; ++i)
		{
			AddFromGuid(s[i]);
		}
	}

	public int fileCount { get { return m_fileGuidList.Count; } }

	// ===============================================================================
	public override string Serialize()
	{
		// Joins the entries with '#' and no trailing separator, matching the split GameBrickData
		// does. An empty list gives an empty string, which reads back as an empty list because
		// empty pieces are dropped.
		string data = string.Empty;

		for (int i = 0; i < m_fileGuidList.Count; ++i)
		{
			if (i != 0)
				data += "#";
			data += m_fileGuidList[i];
		}

		return data;
	}

	public override bool IsEqualTo(GameBrickParameters other)
	{
		bool bIsEqual = (other as FileListData) != null;
		bIsEqual = bIsEqual && m_fileGuidList.Count == (other as FileListData).m_fileGuidList.Count;
		// The comparison is order-sensitive, so the same ids in a different order compare unequal.
		for (int i = 0; bIsEqual && i < m_fileGuidList.Count; bIsEqual &= m_fileGuidList[i] == (other as FileListData).m_fileGuidList[i], ++i) ;
		return bIsEqual;
	}

	// ===============================================================================
	public bool Contains(string guid)
	{
		return m_fileGuidList.Contains(guid);
	}

	public void AddFromGuid(string guid)
	{
		m_fileGuidList.Add(guid);
	}

	public void RemoveFromGuid(string guid)
	{
		// Only the first occurrence is removed; an unknown id leaves the list unchanged.
		int nIndex = m_fileGuidList.IndexOf(guid);
		if (nIndex >= 0 && nIndex < m_fileGuidList.Count)
		{
			m_fileGuidList.RemoveAt(nIndex);
		}
	}
}
