using System;

//----------------------------------------------------------------------------
// IntArray
// Serializable wrapper of an int array, so arrays of arrays can be saved in
// assets (Unity does not serialize int[][]).
//----------------------------------------------------------------------------
[Serializable]
public class IntArray
{
	public int[] m_values = new int[0];
}
