using System;
using System.Collections.Generic;
using UnityEngine;

//----------------------------------------------------------------------------
// lwEnumFlag
// Set of values of the enum TEnum, one flag per enum value whatever the value
// itself is (Solver.Tactic goes up to 300). Flags follow the enum's value order
// (Enum.GetValues); a "Count" member is not a flag. The int indexer and
// ToArray() use that position, so ToArray() can be saved and read back.
// & | ~ build new sets; == and != compare the flags (null equals only null).
//----------------------------------------------------------------------------
[Serializable]
public class lwEnumFlag<TEnum> where TEnum : struct
{
	[SerializeField] private bool[] m_flags;

	private static Dictionary<TEnum, int> s_flagByValue;
	private static TEnum[] s_values;

	//------------------------------------------------
	static lwEnumFlag()
	{
		s_flagByValue = new Dictionary<TEnum, int>();
		List<TEnum> valueList = new List<TEnum>();
		Array values = Enum.GetValues( typeof( TEnum ) );
		for( int i = 0; i < values.Length; ++i )
		{
			TEnum value = (TEnum)values.GetValue( i );
			if( Enum.GetName( typeof( TEnum ), value ) == "Count" || s_flagByValue.ContainsKey( value ) )
			{
				continue;
			}
			s_flagByValue.Add( value, valueList.Count );
			valueList.Add( value );
		}
		s_values = valueList.ToArray();
	}

	//------------------------------------------------
	// Constructors
	//------------------------------------------------
	public lwEnumFlag()
	{
		m_flags = new bool[s_values.Length];
	}

	public lwEnumFlag( bool bAll )
		: this()
	{
		for( int i = 0; i < m_flags.Length; ++i )
		{
			m_flags[i] = bAll;
		}
	}

	public lwEnumFlag( params TEnum[] eValues )
		: this()
	{
		for( int i = 0; i < eValues.Length; ++i )
		{
			m_flags[s_flagByValue[eValues[i]]] = true;
		}
	}

	public lwEnumFlag( lwEnumFlag<TEnum> source )
	{
		m_flags = (bool[])source.m_flags.Clone();
	}

	//------------------------------------------------
	// Accessors
	//------------------------------------------------
	public bool this[TEnum eValue]
	{
		get { return m_flags[s_flagByValue[eValue]]; }
		set { m_flags[s_flagByValue[eValue]] = value; }
	}

	public bool this[int nIndex]
	{
		get { return m_flags[nIndex]; }
		set { m_flags[nIndex] = value; }
	}

	/// <summary>
	/// The values whose flag is set, in enum order.
	/// </summary>
	public TEnum[] ToFlags()
	{
		List<TEnum> result = new List<TEnum>();
		for( int i = 0; i < m_flags.Length; ++i )
		{
			if( m_flags[i] )
			{
				result.Add( s_values[i] );
			}
		}
		return result.ToArray();
	}

	/// <summary>
	/// A copy of the flags, one per enum value in enum order.
	/// </summary>
	public bool[] ToArray()
	{
		return (bool[])m_flags.Clone();
	}

	//------------------------------------------------
	// Operators
	//------------------------------------------------
	public static lwEnumFlag<TEnum> operator &( lwEnumFlag<TEnum> operand1, lwEnumFlag<TEnum> operand2 )
	{
		lwEnumFlag<TEnum> result = new lwEnumFlag<TEnum>();
		for( int i = 0; i < result.m_flags.Length; ++i )
		{
			result.m_flags[i] = operand1.m_flags[i] && operand2.m_flags[i];
		}
		return result;
	}

	public static lwEnumFlag<TEnum> operator |( lwEnumFlag<TEnum> operand1, lwEnumFlag<TEnum> operand2 )
	{
		lwEnumFlag<TEnum> result = new lwEnumFlag<TEnum>();
		for( int i = 0; i < result.m_flags.Length; ++i )
		{
			result.m_flags[i] = operand1.m_flags[i] || operand2.m_flags[i];
		}
		return result;
	}

	public static lwEnumFlag<TEnum> operator ~( lwEnumFlag<TEnum> operand )
	{
		lwEnumFlag<TEnum> result = new lwEnumFlag<TEnum>();
		for( int i = 0; i < result.m_flags.Length; ++i )
		{
			result.m_flags[i] = !operand.m_flags[i];
		}
		return result;
	}

	public static bool operator ==( lwEnumFlag<TEnum> operand1, lwEnumFlag<TEnum> operand2 )
	{
		if( ReferenceEquals( operand1, operand2 ) )
		{
			return true;
		}
		if( ReferenceEquals( operand1, null ) || ReferenceEquals( operand2, null ) )
		{
			return false;
		}
		for( int i = 0; i < operand1.m_flags.Length; ++i )
		{
			if( operand1.m_flags[i] != operand2.m_flags[i] )
			{
				return false;
			}
		}
		return true;
	}

	public static bool operator !=( lwEnumFlag<TEnum> operand1, lwEnumFlag<TEnum> operand2 )
	{
		return !( operand1 == operand2 );
	}

	public override bool Equals( object obj )
	{
		return this == ( obj as lwEnumFlag<TEnum> );
	}

	public override int GetHashCode()
	{
		int nHash = 0;
		for( int i = 0; i < m_flags.Length; ++i )
		{
			nHash = nHash * 31 + ( m_flags[i] ? 1 : 0 );
		}
		return nHash;
	}
}
