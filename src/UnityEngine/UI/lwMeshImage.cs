/*
 * Draws an arbitrary Mesh inside a UI Image's rectangle in place of the usual sprite quad.
 * OnPopulateMesh keeps the normal Image geometry when no mesh is set; otherwise
 * GenerateMeshedSprite copies every mesh vertex into the VertexHelper, placing its scaled x/y
 * inside the padded rectangle from GetDrawingDimensions and mapping its UV into the sprite's outer
 * UV rectangle. Triangle indices are then copied unchanged, which works because vertices are added
 * in mesh order. Setting mesh requests a geometry rebuild, while changing scale or UV offset waits
 * for the next rebuild.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Sprites;

namespace UnityEngine.UI {
/// <summary>
/// Renders a specified mesh directly on screen space
/// </summary>
public class lwMeshImage : Image
{
	[SerializeField]
	private Mesh m_mesh;
	[SerializeField]
	private Vector2 m_v2Scale = new Vector2(0.01f, 0.01f);
	[SerializeField]
	private Vector2 m_v2OffsetUV = Vector2.zero;

	public lwMeshImage()
	{

	}

	public Mesh mesh
	{
		get {
			return m_mesh;
		}
		set {
			m_mesh = value;
			// Rebuilding here makes a new mesh appear without waiting for another dirty flag.
			UpdateGeometry();
		}
	}
	public Vector2 v2Scale {
		get {
			return m_v2Scale;
		}
		set {
			// Unlike the mesh setter, this does not call UpdateGeometry, so the new value shows on
			// the next rebuild.
			m_v2Scale = value;
		}
	}
	public Vector2 v2OffsetUV {
		get {
			return m_v2OffsetUV;
		}
		set {
			m_v2OffsetUV = value;
		}
	}

	protected override void OnPopulateMesh (VertexHelper toFill)
	{
		if (m_mesh != null) {
			GenerateMeshedSprite (toFill, m_mesh);
		}
		else {
			base.OnPopulateMesh (toFill);
		}
	}

	void GenerateMeshedSprite (VertexHelper vh, Mesh mesh)
	{
		Vector4 v = GetDrawingDimensions ();
		// Outer UV as (xMin, yMin, xMax, yMax); with no sprite, the whole texture 0..1 is used.
		var uv = (overrideSprite != null) ? DataUtility.GetOuterUV (overrideSprite) : new Vector4 (0, 0, 1, 1);

		vh.Clear ();

		int nVertices = mesh.vertices.Length;
		Vector3[] vertices = mesh.vertices;
		Color[] colors = mesh.colors;
		Vector2[] uv1s = mesh.uv;
		Vector2[] uv2s = mesh.uv2;
		Vector3[] normals = mesh.normals;
		Vector4[] tangents = mesh.tangents;
		// A per-vertex array is used only when its length equals the vertex count; uv2 also
		// requires valid uv1, and only then are normals and tangents passed on.
		bool bDef_uv1s = uv1s != null && nVertices == uv1s.Length;
		bool bDef_uv2s = bDef_uv1s && uv2s != null && nVertices == uv2s.Length;
		bool bDef_normals = normals != null && nVertices == normals.Length;
		bool bDef_tangents = tangents != null && nVertices == tangents.Length;
		bool bDef_colors = colors != null && nVertices == colors.Length;
		Color graphicColor = color;

		for( int i = 0; i < nVertices; ++i ) {
			Vector3 vertex = vertices[i];
			Vector2 vertex_scaled = Vector2.Scale( (Vector2)vertex, m_v2Scale );
			Color vertColor = (bDef_colors) ? colors[i] : Color.white;
			// Without mesh UVs, the scaled position doubles as the UV, so the texture spans the
			// same frame as the geometry.
			Vector2 vertex_uv = (bDef_uv1s) ? uv1s[i] : vertex_scaled;
			Vector2 vertex_uv2 = (bDef_uv2s) ? uv2s[i] : Vector2.zero;
			Vector3 vertex_normal = (bDef_normals) ? normals[i] : Vector3.back;
			Vector4 vertex_tangent = (bDef_tangents) ? tangents[i] : Vector4.zero;

			// Tints each vertex colour component-wise by the Graphic's colour; missing mesh
			// colours count as white.
			vertColor.r *= graphicColor.r;
			vertColor.g *= graphicColor.g;
			vertColor.b *= graphicColor.b;
			vertColor.a *= graphicColor.a;

			// Example: uv.x=0.25, uv.z=0.75 and vertex_uv.x=0.5 give 0.5 before the offset is
			// added.
			vertex_uv.x = Mathf.Lerp( uv.x, uv.z, vertex_uv.x ) + v2OffsetUV.x;
			vertex_uv.y = Mathf.Lerp( uv.y, uv.w, vertex_uv.y ) + v2OffsetUV.y;

			// Mathf.Lerp clamps its factor to 0..1, so vertices outside that scaled range are
			// pinned to the rectangle's edges; e.g. v.x=-50, v.z=50 and factor 0.5 give x=0.
			vertex.x = Mathf.Lerp( v.x, v.z, vertex_scaled.x );
			vertex.y = Mathf.Lerp( v.y, v.w, vertex_scaled.y );
			vertex.z = 0f;

			if( bDef_uv2s ) {
				vh.AddVert( vertex, vertColor, vertex_uv, vertex_uv2, vertex_normal, vertex_tangent );
			} else {
				vh.AddVert( vertex, vertColor, vertex_uv );
			}
		}

		int[] triangles = mesh.triangles;
		// Integer division drops any trailing indices that do not make a full triangle.
		int nFaces = triangles.Length / 3;
		for( int i = 0; i < nFaces ; ++i ) {
			vh.AddTriangle( triangles[i*3+0], triangles[i*3+1], triangles[i*3+2] );
		}
	}

	/// <summary>
	/// Adjusts the dimension of the mesh to be rendered to the sprite padding.
	/// </summary>
	/// <returns> The corrected size and position of the mesh in pixels</returns>
	Vector4 GetDrawingDimensions ()
	{
		var padding = overrideSprite == null ? Vector4.zero : DataUtility.GetPadding( overrideSprite );
		var nativeSize = overrideSprite == null ? Vector2.zero : new Vector2( overrideSprite.rect.width, overrideSprite.rect.height );

		Rect r = GetPixelAdjustedRect ();

		// Clamping to at least 1 avoids division by zero when there is no sprite.
		int w = Mathf.Max( Mathf.RoundToInt( nativeSize.x), 1 );
		int h = Mathf.Max( Mathf.RoundToInt( nativeSize.y), 1 );

		// Padding becomes fractions of the sprite size; e.g. w=100, padding.x=10, padding.z=20
		// give 0.1 and 0.8. With no sprite this is (0,0,1,1), the whole rectangle.
		var paddedBorders = new Vector4( padding.x / w, padding.y / h, (w - padding.z) / w, (h - padding.w) / h);

		Vector4 v = new Vector4(
			r.x + r.width * paddedBorders.x,
			r.y + r.height * paddedBorders.y,
			r.x + r.width * paddedBorders.z,
			r.y + r.height * paddedBorders.w
		);

		return v;
	}
}
}
