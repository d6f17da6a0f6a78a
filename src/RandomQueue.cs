using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The RandomQueue randomly picks values in an array where the probabilites are calculated at the start
/// PeekValue: Returns a value in the array without removing it.
/// GetValue: Returns a value. And also removes it from the array.
/// </summary>
public class RandomQueue
{
	/// <summary>
	/// Index i is a value that appears m_nOccurrences[i] times in each generated queue, e.g. {2,1}
	/// produces two 0s and one 1.
	/// </summary>
	int[] m_nOccurrences;					// The size of the array (how many times a certain integer should occur in the array)
	List<int> m_queue = new List<int>();	// The array with the order of the integers.

	/// randomized array
	/// Constructor methode.
	/// Sets m_nOccurences to what is supplied by the user.
	public RandomQueue( int[] nOccurences = null )
	{
		SetOccurrences( nOccurences );
	}
	
	/// Sets m_nOccurences to what is supplied by the User
	public void SetOccurrences( int[] nOccurrences )
	{
		// The array is kept by reference, so a later change by the caller affects future Generate
		// calls.
		m_nOccurrences = nOccurrences;
	}
	
	// Takes the next value from the queue. Doesn't remove it from the queue.
	public int PeekValue()
	{
		Validate();
		// Validate refills the queue when empty, so reads never run dry. If every count is zero
		// the queue stays empty and this throws.
		return m_queue[0];
	}
	
	/// Takes the next value from the queue, and removes it from the queue.
	public int GetValue()
	{
		int nValue = PeekValue();
		m_queue.RemoveAt(0);
		
		return nValue;
	}

	/// Takes the smallest value from the queue, and removes it
	/// This basically takes the smallest value in the queue and returns it.
	/// It basically functions as an array with all possible values, and each value has an amount (probably called chance),
	/// where the possiblity of each value is calculated from the total amount of all possible values.
	/// This methode then takes the lowest available value, and removes it from the array. (and also marks it as used / no longer an available option)
	public int GetMinValue()
	{
		Validate();

		int nSmallestValue = 0;
		int nSmallestIndex = 0;
		for( int i = 0; i < m_queue.Count; i++ )
		{
			int val = m_queue[i];
			
			// first value or lowest value
			if( i == 0 || val < nSmallestValue )
			{
				nSmallestValue = val;
				nSmallestIndex = i;
			}
		}
		
		m_queue.RemoveAt( nSmallestIndex );
		
		return nSmallestValue;
	}

	/// Gets the queue length
	/// This simply returns how many values are left in the queue.
	public int GetSize()
	{
		return m_queue.Count;
	}
	
	/// Generates the random queue
	/// Done by calculating the sum of the m_nOccurences array.
	/// Using that value, the possible values are added to a new array. This new array is then shuffled into an array of all. (which is the queue)
	public void Generate()
	{
		// Calculates the sum of the m_nOccurences array.
		int nTotal = 0;
		// Throws if SetOccurrences was never given an array.
		for( int i = 0; i < m_nOccurrences.Length; i++ )
		{
			nTotal += m_nOccurrences[i];
		}
		
		// creates a new array, which has as many possible values as specified per value in the m_nOccurences array
		List<int> unshuffled = new List<int>( nTotal );
		for( int i = 0; i < m_nOccurrences.Length; i++ )
		{
			for( int j = 0; j < m_nOccurrences[i]; j++ )
			{
				// Values are indices, not the counts themselves.
				unshuffled.Add( i );
			}
		}
		// Shuffles the new array into a new array (queue)
		unshuffled.Shuffle();
		
		m_queue = unshuffled;
	}
	
	// Converts the queue into a JSON file.
	public string Serialize()
	{
		return lwJSON.Serialize( m_queue.ToArray(), false );
	}

	// Converts the data specified in the parameter (efficently a JSON File), and converts them into a new queue.
	public void Deserialize( string sData )
	{
		// Clearing first means any unreadable data leads to a freshly generated queue in Validate.
		m_queue = null;

		List<object> dic = lwJSON.Deserialize( sData ) as List<object>;
		
		if( dic != null ) 
		{
			int[] nValues = lwDicTools.GetValueListAsIntArray( dic );
			if( nValues != null )
			{
				m_queue = new List<int>( nValues );
			}
		}
		
		// An empty saved queue is also replaced by a new one.
		Validate();
	}
	
	// Validation methode, to make sure that the queue contains data, and isn't empty.
	// If there is no data in the queue, it generates a new queue.
	private void Validate()
	{
		if( m_queue == null || m_queue.Count == 0 )
		{
			Generate ();
		}
	}
}
