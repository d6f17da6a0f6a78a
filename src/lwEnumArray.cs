using System;
using System.Collections.Generic;
using UnityEngine;

//----------------------------------------------------------------------------
// lwEnumArray
// Fixed-size array with one slot per value of the enum TEnum, indexed by the
// enum or by the slot position. Slots follow the enum's value order
// (Enum.GetValues); a trailing "Count" member is not a slot. The storage is a
// serialized array, so a [Serializable] subclass is filled by Unity's
// serialization (field "m_array").
//----------------------------------------------------------------------------
[Serializable]
public class lwEnumArray<TEnum, TValue> where TEnum : struct
{
	[SerializeField] private TValue[] m_array;

	private static Dictionary<TEnum, int> s_slotByValue;
	private static int s_nSlotCount;

	//------------------------------------------------
	static lwEnumArray()
	{
		s_slotByValue = new Dictionary<TEnum, int>();
		Array values = Enum.GetValues( typeof( TEnum ) );
		for( int i = 0; i < values.Length; ++i )
		{
			TEnum value = (TEnum)values.GetValue( i );
			if( Enum.GetName( typeof( TEnum ), value ) == "Count" || s_slotByValue.ContainsKey( value ) )
			{
				continue;
			}
			s_slotByValue.Add( value, s_slotByValue.Count );
		}
		s_nSlotCount = s_slotByValue.Count;
	}

	public lwEnumArray()
	{
		m_array = new TValue[s_nSlotCount];
	}

	//------------------------------------------------
	public int nLength
	{
		get { return m_array.Length; }
	}

	public TValue this[int nIndex]
	{
		get { return m_array[nIndex]; }
		set { m_array[nIndex] = value; }
	}

	public TValue this[TEnum eValue]
	{
		get { return m_array[s_slotByValue[eValue]]; }
		set { m_array[s_slotByValue[eValue]] = value; }
	}

	/// <summary>
	/// A copy of the slots, in slot order.
	/// </summary>
	public TValue[] ToArray()
	{
		return (TValue[])m_array.Clone();
	}
}
