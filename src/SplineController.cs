using System.Collections.Generic;
using UnityEngine;

//----------------------------------------------------------------------------
// SplineController
// Catmull-Rom path through 2D control points (SplineComponent's marker path). Time runs from 0 to
// fDuration over the whole path; LOOP wraps it, ONCE clamps it. A closed path runs back from the
// last point to the first; an open one duplicates its end points (EndPointsMode.AUTO). With
// bConstantSpeed each segment gets a share of the time matching its straight length, else every
// segment gets the same share.
//----------------------------------------------------------------------------
public class SplineController
{
	private List<Vector2>	m_points			= new List<Vector2>();
	private float[]			m_fSegmentEnds		= new float[0];	// cumulated time share, last is 1
	private WrapMode		m_eWrapMode			= WrapMode.ONCE;
	private float			m_fDuration			= 1f;
	private bool			m_bClosed			= false;

	//------------------------------------------------
	public void Init( List<Vector2> controlPoints, WrapMode eWrapMode, int nDuration, bool bClosed, bool bConstantSpeed )
	{
		m_points = new List<Vector2>( controlPoints );
		m_eWrapMode = eWrapMode;
		m_fDuration = nDuration > 0 ? nDuration : 1f;
		m_bClosed = bClosed;

		int nSegments = GetSegmentCount();
		m_fSegmentEnds = new float[ nSegments ];

		float fTotal = 0f;
		for( int i = 0; i < nSegments; ++i )
		{
			fTotal += bConstantSpeed ? ( GetPoint( i + 1 ) - GetPoint( i ) ).magnitude : 1f;
			m_fSegmentEnds[i] = fTotal;
		}
		for( int i = 0; i < nSegments; ++i )
			m_fSegmentEnds[i] = fTotal > 0f ? m_fSegmentEnds[i] / fTotal : ( i + 1f ) / nSegments;
	}

	//------------------------------------------------
	public Vector2 GetPositionAtTime( float fTime )
	{
		if( m_points.Count == 0 )
			return Vector2.zero;
		if( m_points.Count == 1 || m_fSegmentEnds.Length == 0 )
			return m_points[0];

		float fRatio = fTime / m_fDuration;
		if( m_eWrapMode == WrapMode.LOOP )
			fRatio -= Mathf.Floor( fRatio );
		else
			fRatio = Mathf.Clamp01( fRatio );

		// Segment holding the ratio, and the place inside it
		int nSegment = 0;
		while( nSegment < m_fSegmentEnds.Length - 1 && fRatio > m_fSegmentEnds[nSegment] )
			++nSegment;

		float fStart = nSegment > 0 ? m_fSegmentEnds[nSegment - 1] : 0f;
		float fLength = m_fSegmentEnds[nSegment] - fStart;
		float t = fLength > 0f ? ( fRatio - fStart ) / fLength : 0f;

		return CatmullRom( GetPoint( nSegment - 1 ), GetPoint( nSegment ), GetPoint( nSegment + 1 ), GetPoint( nSegment + 2 ), t );
	}

	//------------------------------------------------
	private int GetSegmentCount()
	{
		if( m_points.Count < 2 )
			return 0;
		return m_bClosed ? m_points.Count : m_points.Count - 1;
	}

	// Control point i; a closed path wraps, an open one repeats its ends.
	private Vector2 GetPoint( int i )
	{
		int nCount = m_points.Count;
		if( m_bClosed )
			return m_points[ ( ( i % nCount ) + nCount ) % nCount ];
		return m_points[ Mathf.Clamp( i, 0, nCount - 1 ) ];
	}

	private static Vector2 CatmullRom( Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t )
	{
		float t2 = t * t;
		float t3 = t2 * t;
		return 0.5f * ( ( 2f * p1 )
			+ ( p2 - p0 ) * t
			+ ( 2f * p0 - 5f * p1 + 4f * p2 - p3 ) * t2
			+ ( 3f * p1 - p0 - 3f * p2 + p3 ) * t3 );
	}
}
