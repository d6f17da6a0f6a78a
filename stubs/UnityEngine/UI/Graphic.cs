// Stand-in for the Unity engine (UnityEngine.UI.Graphic, MaskableGraphic): colour, material and dirty flags; no canvas rendering.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[DisallowMultipleComponent]
	[RequireComponent(typeof(CanvasRenderer))]
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		protected static Material s_DefaultUI = null;
		protected static Texture2D s_WhiteTexture = null;

		[SerializeField] protected Material m_Material;
		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private bool m_RaycastTarget = true;

		protected Graphic() { }

		// One shared UI material, as Unity's default UI material.
		public static Material defaultGraphicMaterial
		{
			get
			{
				if (s_DefaultUI == null)
					s_DefaultUI = new Material(Shader.Find("UI/Default"));
				return s_DefaultUI;
			}
		}

		public virtual Color color
		{
			get { return m_Color; }
			set
			{
				if (m_Color == value)
					return;
				m_Color = value;
				SetVerticesDirty();
			}
		}

		public virtual bool raycastTarget
		{
			get { return m_RaycastTarget; }
			set { m_RaycastTarget = value; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		public Canvas canvas
		{
			get { return GetComponentInParent<Canvas>(); }
		}

		public virtual Material defaultMaterial
		{
			get { return defaultGraphicMaterial; }
		}

		public virtual Material material
		{
			get { return (m_Material != null) ? m_Material : defaultMaterial; }
			set
			{
				if (m_Material == value)
					return;
				m_Material = value;
				SetMaterialDirty();
			}
		}

		public virtual Material materialForRendering
		{
			// Returned unchanged; Unity first passes material through each IMaterialModifier on
			// the object, such as a Mask.
			get { return material; }
		}

		public virtual Texture mainTexture
		{
			get { return s_WhiteTexture; }
		}

		// Nothing is drawn, so the dirty marks have no effect.
		public virtual void SetAllDirty()
		{
			SetLayoutDirty();
			SetVerticesDirty();
			SetMaterialDirty();
		}

		public virtual void SetLayoutDirty() { }
		public virtual void SetVerticesDirty() { }
		public virtual void SetMaterialDirty() { }

		/// <summary>
		/// Empty here; Unity builds the mesh through OnPopulateMesh and hands it to the
		/// CanvasRenderer.
		/// </summary>
		protected virtual void UpdateGeometry() { }

		// A quad over the pixel-adjusted rect, tinted by color.
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			Rect r = GetPixelAdjustedRect();
			Vector4 v = new Vector4(r.x, r.y, r.x + r.width, r.y + r.height);
			Color32 color32 = color;
			vh.Clear();
			vh.AddVert(new Vector3(v.x, v.y), color32, new Vector2(0f, 0f));
			vh.AddVert(new Vector3(v.x, v.w), color32, new Vector2(0f, 1f));
			vh.AddVert(new Vector3(v.z, v.w), color32, new Vector2(1f, 1f));
			vh.AddVert(new Vector3(v.z, v.y), color32, new Vector2(1f, 0f));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}

		public virtual void SetNativeSize() { }

		public Rect GetPixelAdjustedRect()
		{
			// Returned unrounded; Unity snaps it to whole pixels on pixel-perfect screen-space
			// canvases.
			return rectTransform.rect;
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
		protected MaskableGraphic() { }
	}
}
