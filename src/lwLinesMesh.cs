using System;
using System.Collections.Generic;
using UnityEngine;

//----------------------------------------------------------------------------
// lwLinesMesh
// Builds a mesh of thick lines and quads in the xy plane. Every entry of
// "lines" gives 4 vertices, in this order: start inner, start outer, end inner,
// end outer, with UVs (0,0) (0,1) (1,0) (1,1) for a line (u along it, v across),
// and 2 triangles. AddLine makes a line of the given width around the segment;
// AddQuad takes its 4 vertices and UVs as given.
// With UseContinuousLines, each line joins the previous one (and the last joins
// the first with loop): the shared corner is mitred, BorderSize wide.
// ApplyLines (and every vertex move) rebuilds the mesh, then calls onUpdateMesh.
//----------------------------------------------------------------------------
public class lwLinesMesh
{
	public class Line
	{
		public Vector3 m_vStart;
		public Vector3 m_vEnd;
		public float m_fWidth;
		public Color m_color;
		// Set for a quad given by its vertices; null for a line.
		public Vector3[] m_vQuadVertices;
		public Vector2[] m_vQuadUvs;
	}

	private static readonly Vector2[] s_lineUvs = new Vector2[] { new Vector2( 0f, 0f ), new Vector2( 0f, 1f ), new Vector2( 1f, 0f ), new Vector2( 1f, 1f ) };

	private List<Line> m_lines = new List<Line>();
	private Mesh m_mesh = new Mesh();
	private bool m_bContinuousLines = false;
	private bool m_bLoop = false;
	private float m_fBorderSize = 1f;

	public Action<Mesh> onUpdateMesh = null;

	//------------------------------------------------
	// Accessors
	//------------------------------------------------
	public Mesh mesh { get { return m_mesh; } }
	public List<Line> lines { get { return m_lines; } }
	public bool UseContinuousLines { get { return m_bContinuousLines; } set { m_bContinuousLines = value; } }
	public bool loop { get { return m_bLoop; } set { m_bLoop = value; } }
	public float BorderSize { get { return m_fBorderSize; } set { m_fBorderSize = value; } }

	//------------------------------------------------
	// Lines
	//------------------------------------------------
	public void ClearLines()
	{
		m_lines.Clear();
	}

	public void AddLine( Vector3 vStart, Vector3 vEnd, Color color, float fWidth )
	{
		Line line = new Line();
		line.m_vStart = vStart;
		line.m_vEnd = vEnd;
		line.m_fWidth = fWidth;
		line.m_color = color;
		m_lines.Add( line );
	}

	public void AddQuad( Vector3[] vVertices, Color color, Vector2[] vUvs )
	{
		Line line = new Line();
		line.m_vQuadVertices = (Vector3[])vVertices.Clone();
		line.m_vQuadUvs = (Vector2[])vUvs.Clone();
		line.m_vStart = vVertices[0];
		line.m_vEnd = vVertices[2];
		line.m_color = color;
		m_lines.Add( line );
	}

	/// <summary>
	/// Moves the point shared by the end of line nVertexId - 1 and the start of line nVertexId
	/// (with loop, the end of the last line for point 0), then rebuilds the mesh.
	/// </summary>
	public void SetVertexPosition( int nVertexId, Vector3 vPosition )
	{
		int nCount = m_lines.Count;
		if( nVertexId < nCount )
		{
			m_lines[nVertexId].m_vStart = vPosition;
		}
		int nPrevious = nVertexId - 1;
		if( nPrevious < 0 && m_bLoop )
		{
			nPrevious = nCount - 1;
		}
		if( nPrevious >= 0 && nPrevious < nCount )
		{
			m_lines[nPrevious].m_vEnd = vPosition;
		}
		ApplyLines();
	}

	/// <summary>
	/// Moves the start (bStart) or the end of one line, then rebuilds the mesh.
	/// </summary>
	public void SetLineVertexPosition( int nLineId, bool bStart, Vector2 vPosition )
	{
		Line line = m_lines[nLineId];
		if( bStart )
		{
			line.m_vStart = new Vector3( vPosition.x, vPosition.y, line.m_vStart.z );
		}
		else
		{
			line.m_vEnd = new Vector3( vPosition.x, vPosition.y, line.m_vEnd.z );
		}
		ApplyLines();
	}

	//------------------------------------------------
	// Mesh
	//------------------------------------------------
	public void ApplyLines()
	{
		int nCount = m_lines.Count;
		Vector3[] vVertices = new Vector3[nCount * 4];
		Vector2[] vUvs = new Vector2[nCount * 4];
		Color[] colors = new Color[nCount * 4];
		int[] nTriangles = new int[nCount * 6];

		for( int i = 0; i < nCount; ++i )
		{
			Line line = m_lines[i];
			int nBase = i * 4;
			if( line.m_vQuadVertices != null )
			{
				for( int j = 0; j < 4; ++j )
				{
					vVertices[nBase + j] = line.m_vQuadVertices[j];
					vUvs[nBase + j] = line.m_vQuadUvs[j];
				}
			}
			else
			{
				Vector2 vStartOffset = ComputeOffset( i, true );
				Vector2 vEndOffset = ComputeOffset( i, false );
				vVertices[nBase] = line.m_vStart - (Vector3)vStartOffset;
				vVertices[nBase + 1] = line.m_vStart + (Vector3)vStartOffset;
				vVertices[nBase + 2] = line.m_vEnd - (Vector3)vEndOffset;
				vVertices[nBase + 3] = line.m_vEnd + (Vector3)vEndOffset;
				for( int j = 0; j < 4; ++j )
				{
					vUvs[nBase + j] = s_lineUvs[j];
				}
			}
			for( int j = 0; j < 4; ++j )
			{
				colors[nBase + j] = line.m_color;
			}

			int nTriangle = i * 6;
			nTriangles[nTriangle] = nBase;
			nTriangles[nTriangle + 1] = nBase + 1;
			nTriangles[nTriangle + 2] = nBase + 2;
			nTriangles[nTriangle + 3] = nBase + 2;
			nTriangles[nTriangle + 4] = nBase + 1;
			nTriangles[nTriangle + 5] = nBase + 3;
		}

		m_mesh.Clear();
		m_mesh.vertices = vVertices;
		m_mesh.uv = vUvs;
		m_mesh.colors = colors;
		m_mesh.triangles = nTriangles;
		m_mesh.RecalculateBounds();

		if( onUpdateMesh != null )
		{
			onUpdateMesh( m_mesh );
		}
	}

	/// <summary>
	/// Half-width offset (to the left of the line) at the start or end of line nLineId: the line's
	/// own normal at a free end, the mitre of the two lines at a continuous joint.
	/// </summary>
	private Vector2 ComputeOffset( int nLineId, bool bStart )
	{
		Line line = m_lines[nLineId];
		Vector2 vNormal = LeftNormal( line );

		int nOther = -1;
		if( m_bContinuousLines )
		{
			int nCount = m_lines.Count;
			nOther = bStart ? nLineId - 1 : nLineId + 1;
			if( m_bLoop && nCount > 1 )
			{
				nOther = ( nOther + nCount ) % nCount;
			}
			if( nOther < 0 || nOther >= nCount || m_lines[nOther].m_vQuadVertices != null )
			{
				nOther = -1;
			}
		}
		if( nOther < 0 )
		{
			return vNormal * ( line.m_fWidth * 0.5f );
		}

		Vector2 vMitre = vNormal + LeftNormal( m_lines[nOther] );
		if( vMitre.sqrMagnitude < 1e-6f )
		{
			return vNormal * ( m_fBorderSize * 0.5f );
		}
		vMitre = vMitre.normalized;
		// The mitre is lengthened so the line keeps its thickness; very sharp corners are capped.
		float fCos = Mathf.Max( vMitre.x * vNormal.x + vMitre.y * vNormal.y, 0.25f );
		return vMitre * ( m_fBorderSize * 0.5f / fCos );
	}

	private static Vector2 LeftNormal( Line line )
	{
		Vector2 vDirection = new Vector2( line.m_vEnd.x - line.m_vStart.x, line.m_vEnd.y - line.m_vStart.y );
		if( vDirection.sqrMagnitude < 1e-12f )
		{
			return Vector2.zero;
		}
		vDirection = vDirection.normalized;
		return new Vector2( -vDirection.y, vDirection.x );
	}
}
