// Stand-in for TextMesh Pro (TMPro.TMP_Text, TextMeshProUGUI): the text and its style kept as state; no glyph layout, so preferred sizes are 0.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] protected string m_text = string.Empty;
		[SerializeField] protected TMP_FontAsset m_fontAsset;
		[SerializeField] protected Material m_sharedMaterial;
		protected Material m_fontMaterial;
		[SerializeField] protected Color m_fontColor = Color.white;
		[SerializeField] protected bool m_enableVertexGradient;
		[SerializeField] protected VertexGradient m_fontColorGradient = new VertexGradient(Color.white);
		[SerializeField] protected Color32 m_outlineColor = new Color32(0, 0, 0, 255);
		[SerializeField] protected float m_fontSize = 36;
		[SerializeField] protected bool m_enableAutoSizing;
		[SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;

		protected bool m_havePropertiesChanged;

		public virtual string text
		{
			get { return m_text; }
			set
			{
				if (m_text == value)
					return;
				m_text = value;
				m_havePropertiesChanged = true;
				SetVerticesDirty();
				SetLayoutDirty();
			}
		}

		public TMP_FontAsset font
		{
			get { return m_fontAsset; }
			set
			{
				if (m_fontAsset == value)
					return;
				m_fontAsset = value;
				if (m_fontAsset != null && m_fontAsset.material != null)
					m_sharedMaterial = m_fontAsset.material;
				m_havePropertiesChanged = true;
				SetVerticesDirty();
				SetLayoutDirty();
			}
		}

		// The font's material unless one was set.
		public virtual Material fontSharedMaterial
		{
			get
			{
				if (m_sharedMaterial == null && m_fontAsset != null)
					m_sharedMaterial = m_fontAsset.material;
				if (m_sharedMaterial == null)
					m_sharedMaterial = material;
				return m_sharedMaterial;
			}
			set
			{
				if (m_sharedMaterial == value)
					return;
				m_sharedMaterial = value;
				m_havePropertiesChanged = true;
				SetMaterialDirty();
			}
		}

		// An instance of the shared material, made on first use, that this text alone uses.
		public virtual Material fontMaterial
		{
			get
			{
				if (m_fontMaterial == null)
				{
					Material shared = fontSharedMaterial;
					if (shared != null)
					{
						m_fontMaterial = new Material(shared);
						m_sharedMaterial = m_fontMaterial;
					}
				}
				return m_fontMaterial;
			}
			set
			{
				if (m_sharedMaterial != null && m_sharedMaterial == value)
					return;
				m_fontMaterial = value;
				m_sharedMaterial = value;
				m_havePropertiesChanged = true;
				SetMaterialDirty();
			}
		}

		public override Color color
		{
			get { return m_fontColor; }
			set
			{
				if (m_fontColor == value)
					return;
				m_havePropertiesChanged = true;
				m_fontColor = value;
				SetVerticesDirty();
			}
		}

		public bool enableVertexGradient
		{
			get { return m_enableVertexGradient; }
			set { m_havePropertiesChanged = true; m_enableVertexGradient = value; SetVerticesDirty(); }
		}

		public VertexGradient colorGradient
		{
			get { return m_fontColorGradient; }
			set { m_havePropertiesChanged = true; m_fontColorGradient = value; SetVerticesDirty(); }
		}

		public Color32 outlineColor
		{
			get { return m_outlineColor; }
			set { m_outlineColor = value; m_havePropertiesChanged = true; SetVerticesDirty(); }
		}

		public float fontSize
		{
			get { return m_fontSize; }
			set
			{
				if (m_fontSize == value)
					return;
				m_havePropertiesChanged = true;
				m_fontSize = value;
				SetVerticesDirty();
				SetLayoutDirty();
			}
		}

		public bool enableAutoSizing
		{
			get { return m_enableAutoSizing; }
			set
			{
				if (m_enableAutoSizing == value)
					return;
				m_enableAutoSizing = value;
				SetVerticesDirty();
				SetLayoutDirty();
			}
		}

		public TextAlignmentOptions alignment
		{
			get { return m_textAlignment; }
			set
			{
				if (m_textAlignment == value)
					return;
				m_havePropertiesChanged = true;
				m_textAlignment = value;
				SetVerticesDirty();
			}
		}

		public new Transform transform
		{
			get { return base.transform; }
		}

		public new RectTransform rectTransform
		{
			get { return base.rectTransform; }
		}

		public virtual float minWidth { get { return 0; } }
		public virtual float flexibleWidth { get { return -1; } }
		public virtual float minHeight { get { return 0; } }
		public virtual float flexibleHeight { get { return -1; } }
		/// <summary>
		/// TextMesh Pro measures the laid-out text for these; here they stay 0, so a layout group
		/// or size fitter that reads them gives the text no room.
		/// </summary>
		public virtual float preferredWidth { get { return 0; } }
		public virtual float preferredHeight { get { return 0; } }
		public virtual int layoutPriority { get { return 0; } }

		public void SetText(string text)
		{
			this.text = text;
		}

		// No mesh is built: a forced update only settles the pending changes.
		public virtual void ForceMeshUpdate()
		{
			m_havePropertiesChanged = false;
		}

		/// <summary>
		/// Empty in this stub; in TextMesh Pro it recomputes the mesh padding from the material's
		/// shader settings.
		/// </summary>
		public virtual void UpdateMeshPadding() { }
	}

	public class TextMeshProUGUI : TMP_Text, ILayoutElement
	{
		public void CalculateLayoutInputHorizontal() { }
		public void CalculateLayoutInputVertical() { }

		public void UpdateFontAsset()
		{
			if (m_fontAsset != null && m_sharedMaterial == null)
				m_sharedMaterial = m_fontAsset.material;
		}

		public override void UpdateMeshPadding() { }
	}
}
