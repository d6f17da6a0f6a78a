/*
 * Loads occurrence counts for difficulty ranges from a semicolon CSV, plus occurrence counts for
 * chest types within each range, and draws values from them through RandomQueue objects.
 * GetNextDifficultyRange draws a range, and GetNextChestType draws a chest type for a given range.
 * Both return -1 when nothing is loaded or the range is out of bounds. The queue state can be
 * saved as a string joined by '_' and restored. LoadDefinitions must run before ResetRandomQueues
 * or Deserialize, because both build queues from the loaded tables.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class DifficultyRangeManager : ILoadLevelDesignFile
{
	private const char SERIALIZATION_ATTRIBUTE_SEPARATOR = '_';
	
	private int[] m_nOccurrences = null;
	private List<int[]> m_nChestOccurrences = null;
	private RandomQueue m_rqDifficultyRange = null;
	private RandomQueue[] m_rqChestTypes = null;
	
	public GameEnums.LevelDesignDocument eDesignDocument { get { return GameEnums.LevelDesignDocument.DifficultyRanges; } }
	
	public void LoadDefinitions(string sData)
	{	
		m_nOccurrences = null;
		m_nChestOccurrences = null;
		
		string[] csvLines = sData.Split(new char[]{'\n', '\r'});
		if(csvLines != null)
		{
			m_nChestOccurrences = new List<int[]>();
			List<int> difficultyOccurrences = new List<int>();
			
			// skip first line
			for(int i = 1; i < csvLines.Length; ++i)
			{
				if(csvLines[i].StartsWith("#") || csvLines[i].StartsWith("//"))
				{
					continue;
				}
				
				string[] csvValues = csvLines[i].Split(new char[]{';'});
				// Column 0 is not read, column 1 is this range's occurrence count and each later
				// column is a chest-type count; the row order gives the range index.
				if(csvValues != null && csvValues.Length >= 2)
				{
					difficultyOccurrences.Add(lwParseTools.ParseIntSafe(csvValues[1]));
					
					List<int> nChestOccurrencesForType = new List<int>();
					for(int j = 2; j < csvValues.Length; ++j)
					{
						nChestOccurrencesForType.Add(lwParseTools.ParseIntSafe(csvValues[j]));
					}
									
					m_nChestOccurrences.Add(nChestOccurrencesForType.ToArray());
				}
			}
			m_nOccurrences = difficultyOccurrences.ToArray();
		}
		
		// The first load creates the queues, and later loads keep their state and only pass in the
		// new counts.
		if(m_rqDifficultyRange == null)
		{
			ResetRandomQueues();
		}
		else
		{
			m_rqDifficultyRange.SetOccurrences(m_nOccurrences);
			for(int i = 0; i < m_rqChestTypes.Length; ++i)
			{
				m_rqChestTypes[i].SetOccurrences(m_nChestOccurrences[i]);
			}
		}
	}
	
	public void ResetRandomQueues()
	{
		// Needs both tables filled by LoadDefinitions.
		m_rqDifficultyRange = new RandomQueue(m_nOccurrences);
		m_rqChestTypes = new RandomQueue[m_nChestOccurrences.Count];
		for(int i = 0; i < m_rqChestTypes.Length; ++i)
		{
			m_rqChestTypes[i] = new RandomQueue(m_nChestOccurrences[i]);
		}
	}
	
	public int GetNextDifficultyRange ( )
	{
		if ( m_rqDifficultyRange == null )
			return -1;
		
		return m_rqDifficultyRange.GetValue();
	}
		
	public int GetNextChestType ( int nDifficultyRange, bool bLowest )
	{
		if ( m_rqChestTypes == null || nDifficultyRange < 0 || nDifficultyRange >= m_rqChestTypes.Length )
			return -1;
		
		// bLowest asks the range's queue for its minimum value instead of drawing one.
		if ( bLowest )
			return m_rqChestTypes [ nDifficultyRange ].GetMinValue();
		else
			return m_rqChestTypes [ nDifficultyRange ].GetValue();
	}
	
	//Serialization / Deserialization
	public string Serialize ( )
	{
		if ( m_rqDifficultyRange == null )
			return string.Empty;
		
		try
		{
			StringBuilder kBuilder = new StringBuilder();
			// Layout is the difficulty queue first, then one field per chest queue, each preceded
			// by '_'; a null chest queue leaves an empty field.
			kBuilder.Append( m_rqDifficultyRange.Serialize() );
			
			for ( int nI = 0; nI < m_rqChestTypes.Length; ++nI )
			{
				kBuilder.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
				
				RandomQueue kRandomQueueRef = m_rqChestTypes[nI];
				if ( kRandomQueueRef != null )
				{
					kBuilder.Append ( kRandomQueueRef.Serialize() );	
				}
				
			}
			return kBuilder.ToString();
		}
		catch (Exception e)
		{
			Debug.LogError("Serializing DifficultyRange " + e.Message);
			return string.Empty;
		}
	}
	
	public void Deserialize(string sData)
	{
		try
		{
			m_rqDifficultyRange = null;
			m_rqChestTypes = null;

			if (string.IsNullOrEmpty(sData) == false)
			{
				string[] kSerializedAttributes = sData.Split(SERIALIZATION_ATTRIBUTE_SEPARATOR);
				
				if ( kSerializedAttributes.Length > 0 )
				{
					// Field 0 restores the difficulty queue, and field n+1 restores chest queue n.
					m_rqDifficultyRange = new RandomQueue(m_nOccurrences);
					m_rqDifficultyRange.Deserialize( kSerializedAttributes[0] );
					
					m_rqChestTypes = new RandomQueue[m_nChestOccurrences == null ? 0 : m_nChestOccurrences.Count];
					for ( int nI = 0; nI < kSerializedAttributes.Length - 1; ++nI )
					{
						m_rqChestTypes[nI] = new RandomQueue( m_nChestOccurrences == null ? null : m_nChestOccurrences[nI] );
						m_rqChestTypes[nI].Deserialize( kSerializedAttributes [ nI + 1 ] );
					}	
					// Chest queues without a saved field start fresh from the loaded counts.
					for ( int nI = 0; nI < m_rqChestTypes.Length; ++nI )
					{
						if ( m_rqChestTypes[nI] == null )
							m_rqChestTypes[nI] = new RandomQueue( m_nChestOccurrences[nI] );
					}
				}
			}

			// Empty data leaves no queue, so fresh queues are built from the tables.
			if(m_rqDifficultyRange == null)
			{
				ResetRandomQueues();
			}
		}
		catch (Exception e)
		{
			Debug.LogError("DifficultyRange " + e.Message + "\n\nData-" + sData);
			// On any failure the queues are rebuilt from the loaded tables.
			ResetRandomQueues();
		}
	}
}
