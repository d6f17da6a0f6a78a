/*
 * Draws an arbitrary Mesh as a maskable UI graphic: assigning a mesh rebuilds the geometry, and
 * OnPopulateMesh copies its vertices, colors, UVs and triangles into the VertexHelper, tinting
 * each vertex by the graphic's color. Without a mesh, the base graphic's geometry is drawn. The
 * texture is this component's own, else the material's main texture, else white.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Serialization;

namespace UnityEngine.UI
{
    public class MaskMeshUI : MaskableGraphic
    {
        [SerializeField][FormerlySerializedAs("m_Tex")] private Texture m_Texture;

        [SerializeField]
        private Mesh m_mesh;

        public Mesh mesh
        {
            get
            {
                return m_mesh;
            }
            set
            {
                m_mesh = value;
                // Rebuilds even when the same Mesh instance is assigned again after its vertices
                // changed, as KiviatDiagram does each update.
                UpdateGeometry();
            }
        }
        /// <summary>
        /// Returns the texture used to draw this Graphic.
        /// </summary>
        public override Texture mainTexture
        {
            get
            {
                if (m_Texture == null)
                {
                    if (material != null && material.mainTexture != null)
                    {
                        return material.mainTexture;
                    }
                    // A white texture lets vertex colors show unchanged.
                    return s_WhiteTexture;
                }

                return m_Texture;
            }
        }
        /// <summary>
        /// Image's texture.
        /// </summary>
        public Texture texture
        {
            get
            {
                return m_Texture;
            }
            set
            {
                // Skips dirtying when the texture is unchanged.
                if (m_Texture == value)
                    return;

                m_Texture = value;
                SetVerticesDirty();
                SetMaterialDirty();
            }
        }

        /// <summary>
        /// Update the UI MaskableGraphic.
        /// </summary>
        /// <param name="toFill">VertexHelper used to fill the vertex data.</param>
        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            if (m_mesh != null)
            {
                GenerateMeshedSprite(toFill, m_mesh);
            }
            else
            {
                base.OnPopulateMesh(toFill);
            }
        }

        private void GenerateMeshedSprite(VertexHelper vh, Mesh mesh)
        {
            vh.Clear();

            int vertexCount = mesh.vertices.Length;
            // Mesh array getters return copies, so each is read once before the loop.
            Vector3[] vertices = mesh.vertices;
            Color[] colors = mesh.colors;
            Vector2[] uv = mesh.uv;
            Vector2[] uv2 = mesh.uv2;
            Vector3[] normals = mesh.normals;
            Vector4[] tangents = mesh.tangents;

            // An attribute is used only if its length matches the vertex count; uv2 also requires
            // valid uv.
            bool hasUV = uv != null && vertexCount == uv.Length;
            bool hasUV2 = hasUV && uv2 != null && vertexCount == uv2.Length;
            bool hasNormal = normals != null && vertexCount == normals.Length;
            bool hasTangent = tangents != null && vertexCount == tangents.Length;

            Color color32 = color;
            for (int i = 0; i < vertexCount; ++i)
            {
                Vector3 v = vertices[i];
                // Fallback UV is the vertex position divided by 100.
                Vector2 v2 = v / 100;
                // Missing colors default to white, then each channel is multiplied by the graphic
                // color: mesh alpha 0.7 times graphic alpha 0.5 gives 0.35.
                Color _color = (colors.Length > i) ? colors[i] : Color.white;
                Vector2 _uv1 = hasUV ? uv[i] : v2;
                Vector2 _uv2 = hasUV2 ? uv2[i] : Vector2.zero;
                Vector3 _normal = hasNormal ? normals[i] : Vector3.back;
                Vector4 _tangent = hasTangent ? tangents[i] : Vector4.zero;

                _color.r *= color32.r;
                _color.g *= color32.g;
                _color.b *= color32.b;
                _color.a *= color32.a;

                // The short overload is used when uv2 is absent, so normals and tangents are
                // dropped then.
                if (hasUV2)
                    vh.AddVert(v, _color, _uv1, _uv2, _normal, _tangent);
                else
                    vh.AddVert(v, _color, _uv1);
            }

            int[] triangles = mesh.triangles;
            int triangleCount = triangles.Length / 3;

            for (int i = 0; i < triangleCount; ++i)
            {
                // Indices carry over unchanged because vertices were added in mesh order into a
                // cleared helper.
                vh.AddTriangle(triangles[i * 3], triangles[(i * 3) + 1], triangles[(i * 3) + 2]);
            }
        }
    }
}
