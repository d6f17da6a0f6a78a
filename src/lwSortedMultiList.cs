using System.Collections.Generic;

//----------------------------------------------------------------------------
// lwSortedMultiList
// List of key/value pairs kept sorted by key (ascending, Comparer<TKey>.Default).
// Equal keys are allowed and keep their insertion order (a new pair goes after
// every pair of equal key), which is the listener order lwEventBase relies on.
//----------------------------------------------------------------------------
public class lwSortedMultiList<TKey, TValue>
{
	private List<KeyValuePair<TKey, TValue>> m_items = new List<KeyValuePair<TKey, TValue>>();
	private static readonly Comparer<TKey> s_keyComparer = Comparer<TKey>.Default;
	private static readonly EqualityComparer<TValue> s_valueComparer = EqualityComparer<TValue>.Default;

	//------------------------------------------------
	// Enumerator
	//------------------------------------------------
	public struct Enumerator
	{
		private List<KeyValuePair<TKey, TValue>> m_list;
		private int m_nIndex;

		internal Enumerator( List<KeyValuePair<TKey, TValue>> list )
		{
			m_list = list;
			m_nIndex = -1;
		}

		public KeyValuePair<TKey, TValue> Current
		{
			get { return m_list[m_nIndex]; }
		}

		public bool MoveNext()
		{
			if( m_nIndex < m_list.Count )
			{
				++m_nIndex;
			}
			return m_nIndex < m_list.Count;
		}
	}

	//------------------------------------------------
	public int Count
	{
		get { return m_items.Count; }
	}

	//------------------------------------------------
	public void Add( TKey key, TValue value )
	{
		Add( new KeyValuePair<TKey, TValue>( key, value ) );
	}

	/// <summary>
	/// Inserted after the last pair whose key is lower or equal (upper bound), so equal keys stay in
	/// insertion order.
	/// </summary>
	public void Add( KeyValuePair<TKey, TValue> item )
	{
		int nLow = 0;
		int nHigh = m_items.Count;
		while( nLow < nHigh )
		{
			int nMid = nLow + ( ( nHigh - nLow ) >> 1 );
			if( s_keyComparer.Compare( m_items[nMid].Key, item.Key ) <= 0 )
			{
				nLow = nMid + 1;
			}
			else
			{
				nHigh = nMid;
			}
		}
		m_items.Insert( nLow, item );
	}

	/// <summary>
	/// Removes the first pair with the same key and an equal value; returns quietly when none.
	/// </summary>
	public void Remove( KeyValuePair<TKey, TValue> item )
	{
		for( int i = 0; i < m_items.Count; ++i )
		{
			if( s_keyComparer.Compare( m_items[i].Key, item.Key ) == 0 && s_valueComparer.Equals( m_items[i].Value, item.Value ) )
			{
				m_items.RemoveAt( i );
				return;
			}
		}
	}

	/// <summary>
	/// Removes the first pair holding an equal value, whatever its key.
	/// </summary>
	public void RemoveValue( TValue value )
	{
		for( int i = 0; i < m_items.Count; ++i )
		{
			if( s_valueComparer.Equals( m_items[i].Value, value ) )
			{
				m_items.RemoveAt( i );
				return;
			}
		}
	}

	//------------------------------------------------
	public Enumerator GetEnumerator()
	{
		return new Enumerator( m_items );
	}

	public KeyValuePair<TKey, TValue>[] ToArray()
	{
		return m_items.ToArray();
	}
}
