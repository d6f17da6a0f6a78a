
//----------------------------------------------------------------------------
// lwRndArray
// Draw without replacement over 0..n-1: each ChooseValue gives a value not
// given yet. Once every value is given, a new round starts when bAutoReset is
// set; otherwise values are drawn again at random (repeats possible).
//----------------------------------------------------------------------------
public class lwRndArray
{
	private uint[] m_nValues;		// the first m_nRemaining entries are the values not chosen yet
	private uint[] m_nPositions;	// position of each value inside m_nValues
	private uint m_nRemaining;
	private bool m_bAutoReset;

	public lwRndArray( uint nCount, bool bAutoReset = false )
	{
		m_nValues = new uint[nCount];
		m_nPositions = new uint[nCount];
		m_bAutoReset = bAutoReset;
		Reset();
	}

	//------------------------------------------------
	// Every value becomes available again
	//------------------------------------------------
	public void Reset()
	{
		for( uint i = 0; i < m_nValues.Length; ++i )
		{
			m_nValues[i] = i;
			m_nPositions[i] = i;
		}
		m_nRemaining = (uint)m_nValues.Length;
	}

	//------------------------------------------------
	// Draw one value
	//------------------------------------------------
	public uint ChooseValue()
	{
		if( m_nValues.Length == 0 )
			return 0;

		if( m_nRemaining == 0 )
		{
			if( !m_bAutoReset )
				return (uint)UnityEngine.Random.Range( 0, m_nValues.Length );
			Reset();
		}

		uint nIndex = (uint)UnityEngine.Random.Range( 0, (int)m_nRemaining );
		uint nValue = m_nValues[nIndex];
		RemoveAt( nIndex );
		return nValue;
	}

	//------------------------------------------------
	// Mark a value as already drawn
	//------------------------------------------------
	public void SetValueAsChoosen( uint nValue )
	{
		if( nValue >= m_nValues.Length )
			return;

		uint nIndex = m_nPositions[nValue];
		if( nIndex < m_nRemaining )
			RemoveAt( nIndex );
	}

	private void RemoveAt( uint nIndex )
	{
		uint nLast = m_nRemaining - 1;
		uint nValue = m_nValues[nIndex];
		uint nLastValue = m_nValues[nLast];

		m_nValues[nIndex] = nLastValue;
		m_nPositions[nLastValue] = nIndex;
		m_nValues[nLast] = nValue;
		m_nPositions[nValue] = nLast;

		--m_nRemaining;
	}
}
