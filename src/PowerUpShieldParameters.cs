/*
 * Shield settings: an error count, 2 by default, serialized as a plain integer and read back with
 * lwParseTools.ParseIntSafe, which is given 1 as its second argument.
 */
using UnityEngine;

public class PowerUpShieldParameters
	: PowerUpParameters
{
	private int m_errorCount = 2;

	public PowerUpShieldParameters()
	{
		m_errorCount = 2;
		m_ePower = GameEnums.Power.Shield;
	}

	public int errorCount => m_errorCount;

	public override string Serialize()
	{
		return m_errorCount.ToString();
	}

	public override void Deserialize(string serializationString)
	{
		m_errorCount = lwParseTools.ParseIntSafe(serializationString, 1);
	}
}
