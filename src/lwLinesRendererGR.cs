using System.Collections.Generic;
using UnityEngine;

//----------------------------------------------------------------------------
// lwLinesRendererGR
// Component form of lwLinesMesh: same lines and quads API, the mesh being shown
// by the GameObject. With UseRenderer the mesh goes to a MeshFilter (added when
// missing) drawn by the GameObject's MeshRenderer with m_material; otherwise it
// goes to the CanvasRenderer (added when missing) as a UI mesh.
//----------------------------------------------------------------------------
public class lwLinesRendererGR : MonoBehaviour
{
	public Material m_material = null;

	private lwLinesMesh m_linesMesh = new lwLinesMesh();
	private bool m_bUseRenderer = false;

	//------------------------------------------------
	// Accessors
	//------------------------------------------------
	public Mesh mesh { get { return m_linesMesh.mesh; } }
	public List<lwLinesMesh.Line> lines { get { return m_linesMesh.lines; } }
	public bool UseRenderer { get { return m_bUseRenderer; } set { m_bUseRenderer = value; } }
	public bool UseContinuousLines { get { return m_linesMesh.UseContinuousLines; } set { m_linesMesh.UseContinuousLines = value; } }
	public float BorderSize { get { return m_linesMesh.BorderSize; } set { m_linesMesh.BorderSize = value; } }

	//------------------------------------------------
	// Lines
	//------------------------------------------------
	public void AddQuad( Vector3[] vVertices, Color color, Vector2[] vUvs )
	{
		m_linesMesh.AddQuad( vVertices, color, vUvs );
	}

	/// <summary>
	/// Rebuilds the mesh and hands it to the renderer.
	/// </summary>
	public void ApplyLines()
	{
		m_linesMesh.ApplyLines();

		if( m_bUseRenderer )
		{
			MeshFilter meshFilter = GetComponent<MeshFilter>();
			if( meshFilter == null )
			{
				meshFilter = gameObject.AddComponent<MeshFilter>();
			}
			meshFilter.sharedMesh = m_linesMesh.mesh;

			MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
			if( meshRenderer != null )
			{
				meshRenderer.sharedMaterial = m_material;
			}
		}
		else
		{
			CanvasRenderer canvasRenderer = GetComponent<CanvasRenderer>();
			if( canvasRenderer == null )
			{
				canvasRenderer = gameObject.AddComponent<CanvasRenderer>();
			}
			canvasRenderer.SetMesh( m_linesMesh.mesh );
			canvasRenderer.materialCount = 1;
			canvasRenderer.SetMaterial( m_material, 0 );
		}
	}
}
