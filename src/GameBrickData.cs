/*
 * Holds one brick's numeric type plus its parameter object, and converts them to and from the text
 * form "type=payload". The string constructor picks the parameter class from the type. Serialize
 * writes the type, '=', and then the parameter object's own text.
 */
using System;
using UnityEngine;

public class GameBrickData
{
	public const int DIFFBRICK_HIDDENCLUE_ID = 9;
	public const int DIFFBRICK_NOGREY_ID = 10;

	// ===============================================================================
	public int m_nType;
	public GameBrickParameters m_data;

	public GameBrickData()
	{
		m_nType = 8; // None
		m_data = null;
	}

	// ===============================================================================
	public GameBrickData(string s)
	{
		string[] deserializationStringType = s.Split('=');
		m_nType = System.Int32.Parse(deserializationStringType[0]);
		// Most parameter classes take the payload split on '#' with empty pieces dropped. The
		// freeze parameters instead get the raw payload, which they parse themselves on ';', '|',
		// ':' and '-'.
		string[] deserializationString = deserializationStringType[1].Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries);

		// An unlisted type logs a warning and keeps m_data null, which Serialize turns into just
		// the type followed by '='.
		switch (m_nType)
		{
		case (int)GameEnums.CellSpecialState.Freeze: m_data = new FreezeParameterData(deserializationStringType[1]); break;
		case (int)GameEnums.CellSpecialState.PoisonBomb: case (int)GameEnums.CellSpecialState.RemoveBomb:
		case (int)GameEnums.CellSpecialState.Bomb: m_data = new CountdownParameterData(deserializationString); break;
		case (int)GameEnums.CellSpecialState.GameOverBomb: m_data = new GameOverBombParameterData(deserializationString); break;
		case (int)GameEnums.CellSpecialState.Pattern:
		m_data = new FileListData(deserializationString); break;
		case DIFFBRICK_HIDDENCLUE_ID: m_data = new HiddenCluesData(deserializationString); break;
		case DIFFBRICK_NOGREY_ID: m_data = new NoGreyData(deserializationString); break;
		// GameEnums.CellSpecialState.NONE: no initialization.
		default: Debug.LogWarning("GameBrickData deserialization missing for : " + (GameEnums.CellSpecialState)m_nType); break;
		}
	}

	// ===============================================================================
	public string Serialize()
	{
		string s = m_nType + "=";

		if (m_data != null)
			s += m_data.Serialize();

		return s;
	}
}
