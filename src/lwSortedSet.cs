using System.Collections.Generic;

//----------------------------------------------------------------------------
// lwSortedSet
// Set of distinct items kept in ascending order (Comparer<T>.Default), with
// access by position: this[0] is the lowest item.
//----------------------------------------------------------------------------
public class lwSortedSet<T>
{
	private List<T> m_items;
	private static readonly Comparer<T> s_comparer = Comparer<T>.Default;

	//------------------------------------------------
	public lwSortedSet( int nCapacity )
	{
		m_items = new List<T>( nCapacity );
	}

	public int Count
	{
		get { return m_items.Count; }
	}

	public T this[int nIndex]
	{
		get { return m_items[nIndex]; }
	}

	//------------------------------------------------
	/// <summary>
	/// An item already in the set is not added twice.
	/// </summary>
	public void Add( T item )
	{
		int nIndex = m_items.BinarySearch( item, s_comparer );
		if( nIndex < 0 )
		{
			m_items.Insert( ~nIndex, item );
		}
	}

	public bool Remove( T item )
	{
		int nIndex = m_items.BinarySearch( item, s_comparer );
		if( nIndex < 0 )
		{
			return false;
		}
		m_items.RemoveAt( nIndex );
		return true;
	}
}
