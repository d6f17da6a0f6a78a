using System;
using System.Collections.Generic;

//----------------------------------------------------------------------------
// lwMultiSet
// Sorted collection ordered by an IComparer<T>; equal items are all kept, in
// insertion order (a new item goes after every item that compares equal).
// The order is fixed at insertion: changing what the comparer reads later does
// not reorder items already in the set.
//----------------------------------------------------------------------------
public class lwMultiSet<T>
{
	private List<T> m_items;
	private IComparer<T> m_comparer;

	//------------------------------------------------
	// Enumerator
	//------------------------------------------------
	public struct Enumerator
	{
		private List<T> m_list;
		private int m_nIndex;

		internal Enumerator( List<T> list )
		{
			m_list = list;
			m_nIndex = -1;
		}

		public T Current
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
	public lwMultiSet( IComparer<T> comparer )
	{
		m_comparer = comparer;
		m_items = new List<T>();
	}

	/// <summary>
	/// Starts with the given items, added in array order.
	/// </summary>
	public lwMultiSet( int nCapacity, T[] items, IComparer<T> comparer )
	{
		m_comparer = comparer;
		m_items = new List<T>( nCapacity );
		AddRange( items );
	}

	//------------------------------------------------
	public void Add( T item )
	{
		int nLow = 0;
		int nHigh = m_items.Count;
		while( nLow < nHigh )
		{
			int nMid = nLow + ( ( nHigh - nLow ) >> 1 );
			if( m_comparer.Compare( m_items[nMid], item ) <= 0 )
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

	public void AddRange( T[] items )
	{
		if( items == null )
		{
			return;
		}
		for( int i = 0; i < items.Length; ++i )
		{
			Add( items[i] );
		}
	}

	public void Clear()
	{
		m_items.Clear();
	}

	/// <summary>
	/// First item in set order that matches, or default(T).
	/// </summary>
	public T Find( Predicate<T> match )
	{
		return m_items.Find( match );
	}

	public T[] ToArray()
	{
		return m_items.ToArray();
	}

	public Enumerator GetEnumerator()
	{
		return new Enumerator( m_items );
	}
}
