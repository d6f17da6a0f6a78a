using System;
using UnityEngine;

//----------------------------------------------------------------------------
// lwMinMaxVectorAttribute
// Marks a Vector2 field holding a range (x = min, y = max) for the inspector's
// min/max slider between fMin and fMax, on whole numbers with bInteger.
//----------------------------------------------------------------------------
[AttributeUsage( AttributeTargets.Field )]
public class lwMinMaxVectorAttribute : PropertyAttribute
{
	public readonly float m_fMin;
	public readonly float m_fMax;
	public readonly bool m_bInteger;

	public lwMinMaxVectorAttribute( float fMin, float fMax, bool bInteger = false )
	{
		m_fMin = fMin;
		m_fMax = fMax;
		m_bInteger = bInteger;
	}
}
