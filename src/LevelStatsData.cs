/*
 * Keeps cumulative play statistics for one level and stores them as ten semicolon-separated fields
 * in a fixed order. Serialize and Deserialize must keep that field order in step. Deserialize
 * resets first, so missing or short data gives all zeros, and a field that fails to parse becomes
 * 0. UpdateData adds the results of one finished game.
 */
using System.Text;

public class LevelStatsData
{
	private const char SERIALIZATION_ATTRIBUTE_SEPARATOR = ';';

	public uint		m_nScoreBest;
	public long		m_nScoreCumul;
	public uint		m_nPlayed;
	public uint		m_nWins;
	public double	m_fTotalGameTime;
	public uint		m_nRevealedCells;	
	public uint		m_nErrors;
	public uint		m_nMoves;
	public uint		m_nColorChanges;
	public uint		m_nThresholdCount;

	public LevelStatsData() { Reset(); }
	public LevelStatsData(string sData) { Deserialize(sData); }

	public void Reset()
	{
		m_nScoreBest		= 0;
		m_nScoreCumul		= 0;
		m_nPlayed			= 0;
		m_nWins				= 0;
		m_fTotalGameTime	= 0d;
		m_nRevealedCells	= 0;
		m_nErrors			= 0;
		m_nMoves			= 0;
		m_nColorChanges		= 0;
		m_nThresholdCount = 0;
	}

	public string Serialize()
	{
		StringBuilder sbData = new StringBuilder();
		Serialize (sbData);
		return sbData.ToString ();
	}

	public void Serialize(StringBuilder sbData)
	{
		sbData.Append(m_nScoreBest.ToString());
		sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
		sbData.Append(m_nScoreCumul.ToString());
		sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
		sbData.Append(m_nPlayed.ToString());
		sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
		sbData.Append(m_nWins.ToString());
		sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
		// The double is written with its default ToString formatting.
		sbData.Append(m_fTotalGameTime.ToString());
		sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
		sbData.Append(m_nRevealedCells.ToString());
		sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
		sbData.Append(m_nErrors.ToString());
		sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
		sbData.Append(m_nMoves.ToString());
		sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);		
		sbData.Append(m_nColorChanges.ToString());
		sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);		
		sbData.Append(m_nThresholdCount.ToString());
	}

	public void Deserialize(string sData)
	{
		Reset();

		if (string.IsNullOrEmpty(sData))
		{
			return;
		}

		string[] sAttributes = sData.Split(SERIALIZATION_ATTRIBUTE_SEPARATOR);
		const int nAttoibuteNameCount = 10;
		// Data with fewer than ten fields leaves every value at zero; fields after the tenth are
		// ignored.
		if (sAttributes.Length < nAttoibuteNameCount)
		{
			return;
		}

		m_nScoreBest		= lwParseTools.ParseUIntSafe(sAttributes[0], 0);
		m_nScoreCumul		= lwParseTools.ParseLongSafe(sAttributes[1], 0);
		m_nPlayed			= lwParseTools.ParseUIntSafe(sAttributes[2], 0);
		m_nWins				= lwParseTools.ParseUIntSafe(sAttributes[3], 0);
		m_fTotalGameTime	= lwParseTools.ParseDoubleSafe(sAttributes[4], 0d);
		m_nRevealedCells	= lwParseTools.ParseUIntSafe(sAttributes[5], 0);
		m_nErrors			= lwParseTools.ParseUIntSafe(sAttributes[6], 0);
		m_nMoves			= lwParseTools.ParseUIntSafe(sAttributes[7], 0);
		m_nColorChanges		= lwParseTools.ParseUIntSafe(sAttributes[8], 0);
		m_nThresholdCount = lwParseTools.ParseUIntSafe(sAttributes[9], 0);
	}

	public void UpdateData(bool bWin, uint nErrors, uint nRevealedCells, double fDuration, uint nScore, uint nMoves, uint nColorChanges, uint nThreshold)
	{
		++m_nPlayed;
		if (bWin)
		{
			++m_nWins;
		}
		m_nErrors += nErrors;
		m_nRevealedCells += nRevealedCells;
		m_fTotalGameTime += fDuration;
		m_nThresholdCount += nThreshold;

		// The uint score widens into the long total without a sign change.
		m_nScoreCumul += nScore;
		// The best score only ever rises; a lower score leaves it unchanged.
		if(nScore > m_nScoreBest)
		{
			m_nScoreBest = nScore;
		}
		m_nMoves += nMoves;
		m_nColorChanges += nColorChanges;
	}
}
