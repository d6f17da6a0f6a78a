// Stand-in for the Unity engine (UnityEngine.UI.VertexHelper): vertex and index lists for UI meshes.
using System.Collections.Generic;

namespace UnityEngine.UI
{
	/// <summary>
	/// Unlike Unity's VertexHelper, this one keeps no uv2 or uv3 channels and has no FillMesh, so
	/// the vertices it collects never reach a Mesh.
	/// </summary>
	public class VertexHelper
	{
		private readonly List<Vector3> m_Positions = new List<Vector3>();
		private readonly List<Color32> m_Colors = new List<Color32>();
		private readonly List<Vector2> m_Uv0S = new List<Vector2>();
		private readonly List<Vector2> m_Uv1S = new List<Vector2>();
		private readonly List<Vector3> m_Normals = new List<Vector3>();
		private readonly List<Vector4> m_Tangents = new List<Vector4>();
		private readonly List<int> m_Indices = new List<int>();

		private static readonly Vector4 s_DefaultTangent = new Vector4(1.0f, 0.0f, 0.0f, -1.0f);
		private static readonly Vector3 s_DefaultNormal = Vector3.back;

		public void Clear()
		{
			m_Positions.Clear();
			m_Colors.Clear();
			m_Uv0S.Clear();
			m_Uv1S.Clear();
			m_Normals.Clear();
			m_Tangents.Clear();
			m_Indices.Clear();
		}

		public int currentVertCount
		{
			get { return m_Positions.Count; }
		}

		public int currentIndexCount
		{
			get { return m_Indices.Count; }
		}

		public void AddVert(Vector3 position, Color32 color, Vector2 uv0, Vector2 uv1, Vector3 normal, Vector4 tangent)
		{
			m_Positions.Add(position);
			m_Colors.Add(color);
			m_Uv0S.Add(uv0);
			m_Uv1S.Add(uv1);
			m_Normals.Add(normal);
			m_Tangents.Add(tangent);
		}

		public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
		{
			AddVert(position, color, uv0, Vector2.zero, s_DefaultNormal, s_DefaultTangent);
		}

		public void AddTriangle(int idx0, int idx1, int idx2)
		{
			m_Indices.Add(idx0);
			m_Indices.Add(idx1);
			m_Indices.Add(idx2);
		}
	}
}
