/*
 * Shows a picture preview as a partly uncovered copy of a full texture, with a grey shadow layer
 * on top. Init stores the full texture and a drawable rectangle inside it, then calls Reset. Reset
 * builds a working copy through SelreniaTools.DegradeTexture and a shadow texture, clears the
 * rectangle in both, and registers the rectangle's pixels with a random-pick table. Each DrawPixel
 * paints one rectangle pixel and also copies a batch of randomly picked pixels from the full
 * texture, so the surrounding picture fills in as drawing goes on. Pixel y counts from the top, so
 * every write flips the row for Texture2D.
 */
using UnityEngine;
using System.Collections.Generic;

public class Preview : MonoBehaviour 
{

	#region members

	public UnityEngine.UI.RawImage m_image;
	public UnityEngine.UI.RawImage m_shadowImage;

	UnityEngine.RectTransform m_rectTr;

	private Texture2D m_previewTexture;
	private Texture2D m_completeTexture;

	private Texture2D m_shadowTexture;

  /// <summary>
  /// Start position and preview size give the drawable rectangle inside the texture, in pixels,
  /// with y counted from the top.
  /// </summary>
  private Vec2i m_vStartPos;
  private Vec2i m_vTexSize;
  private Vec2i m_vPreviewSize;

  private lwRndArray m_rndArray;
  private int m_nRevealPixelCount;

	private readonly Color SHADOW_COLOR = new Color(0.5f, 0.5f, 0.5f, 0.75f);

	#endregion

	public void SetPosition(Vector2 vPos)
	{
		m_rectTr.anchoredPosition = vPos;
	}

	public void SetAnchors(Vector2 v2AnchorMin, Vector2 v2AnchorMax)
	{
		m_rectTr.anchorMin = v2AnchorMin;
		m_rectTr.anchorMax = v2AnchorMax;
	}

	public void SetPivot(Vector2 v2Pivot)
	{
		m_rectTr.pivot = v2Pivot;
	}

	public void Init(Texture2D tex, Vec2i vStartPos, Vec2i vSize)
	{
		if (tex == null)
			return;

    m_vStartPos = vStartPos;
    m_vPreviewSize = vSize;
    m_vTexSize = new Vec2i(tex.width, tex.height);

    m_completeTexture = tex;

    // For example, a 10x10 texture with a 5x4 rectangle has 100 pixels in all, 20 drawable and 80
    // outside.
    int nWholeSize = m_vTexSize.x * m_vTexSize.y;
    int nCount = (m_vPreviewSize.x * m_vPreviewSize.y);
    int nRevealPixelCount = nWholeSize - nCount;

    // Holds one entry per texture pixel, indexed as x + y * width with y counted from the top.
    m_rndArray = new lwRndArray((uint)nWholeSize);

    // This is the number of outside pixels revealed for each drawn pixel, rounded up so the
    // outside can be covered by the time the rectangle is full. In the example above, ceil(80 /
    // 20) = 4.
    m_nRevealPixelCount = Mathf.CeilToInt((float)nRevealPixelCount / nCount);

		Reset();
	}

  public void Reset()
  {
    if (m_completeTexture != null)
    {
			// Both textures are rebuilt from the full texture on every call, so anything drawn
			// since the last Reset is thrown away.
			m_previewTexture = SelreniaTools.DegradeTexture(m_completeTexture, 1, 1, TextureFormat.RGBA32, 0, true);
			m_shadowTexture = new Texture2D(m_previewTexture.width, m_previewTexture.height, TextureFormat.RGBA32, false);
			m_shadowTexture.wrapMode = TextureWrapMode.Clamp;
			m_shadowTexture.filterMode = FilterMode.Point;

			int nSize = m_shadowTexture.width * m_shadowTexture.height;

			// Initialisation du tableau de couleurs
			Color[] tColArray = new Color[nSize];

			// The whole shadow starts out semi-transparent grey. The rectangle is cleared further
			// down.
			for (int i = 0; i < nSize; ++i)
			{
				tColArray[i] = SHADOW_COLOR;
			}

			// Application des couleurs à la nouvelle texture
    	m_shadowTexture.SetPixels(tColArray);

      if (m_previewTexture != null)
      {
        m_rndArray.Reset();
        for (int x = 0; x < m_vPreviewSize.x; ++x)
        {
          for (int y = 0 ; y < m_vPreviewSize.y ; ++y)
          {
            int nPosX = m_vStartPos.x + x;
            int nPosY = m_vStartPos.y + y;

            // Rows are flipped because Texture2D row 0 is the bottom row. With a height of 10, y 0
            // lands on row 9.
            m_previewTexture.SetPixel(nPosX, m_vTexSize.y - 1 - nPosY, Color.clear);
						m_shadowTexture.SetPixel(nPosX, m_vTexSize.y - 1 - nPosY, Color.clear);

            // Choix de la case dans la table des trous.
            int nChoice = nPosX+nPosY * m_vTexSize.x;
            // This index matches the one DrawPixelInPreview decodes. For x 3, y 2 and width 10 it
            // is 23, which decodes as 23 % 10 = 3 and 23 / 10 = 2.
            m_rndArray.SetValueAsChoosen((uint)nChoice);
          }
        }
        // SetPixel changes only reach the displayed texture after Apply.
        m_previewTexture.Apply();
				m_shadowTexture.Apply();

        m_image.texture = m_previewTexture;
        m_image.uvRect = new Rect(0, 0, 1, 1);

				// SHADOW
				if (m_shadowImage != null)
				{
					m_shadowImage.texture = m_shadowTexture;
					m_shadowImage.uvRect = new Rect(0, 0, 1, 1);
				}
      }
    }
  }

  /// <summary>
  /// Each point is drawn without applying, then both textures are applied once. Pass false to defer
  /// the upload further.
  /// </summary>
  public void DrawPixels(List<Vec2i> list, Color color, bool bApply = true)
  {
    if (m_previewTexture != null)
    {
      for (int i = 0; i < list.Count; ++i)
      {
        DrawPixel(list[i].x, list[i].y, color, false, true);
      }

      if (bApply)
      {
        m_previewTexture.Apply();
        m_shadowTexture.Apply();
      }
    }
  }

  /// <summary>
  /// nX and nY are relative to the rectangle origin. The shadow at the drawn pixel is set back to
  /// the shadow color. With reveal enabled, each call also copies m_nRevealPixelCount picks from
  /// the random table, taken from the full texture.
  /// </summary>
  public void DrawPixel(int nX, int nY, Color color, bool bApply = true, bool bRevealPreviewPixels = true)
  {
    if (m_previewTexture != null)
    {
      m_previewTexture.SetPixel(m_vStartPos.x + nX, m_vTexSize.y - 1 - (m_vStartPos.y + nY), color);
      m_shadowTexture.SetPixel(m_vStartPos.x + nX, m_vTexSize.y - 1 - (m_vStartPos.y + nY), SHADOW_COLOR);

      // Affichage de l'image de fond à certains endroits de la zone inutilisée.
      if (bRevealPreviewPixels && m_rndArray != null)
      {
        for (int i = 0;i < m_nRevealPixelCount; ++i)
        {
          int nValue = (int)m_rndArray.ChooseValue();
          DrawPixelInPreview(nValue, GetCompletedPixel(nValue), false);
        }
      }

      if (bApply)
      {
        m_previewTexture.Apply();
        m_shadowTexture.Apply();
      }
    }
  }

  /// <summary>
  /// nCellId is decoded back to x and top-down y using the texture width, the inverse of the
  /// encoding in Reset.
  /// </summary>
  public void DrawPixelInPreview(int nCellId, Color color, bool bApply = true)
  {
    if (m_previewTexture != null)
    {
      int nPosX = nCellId % m_vTexSize.x;
      int nPosY = nCellId / m_vTexSize.x;

      m_previewTexture.SetPixel(nPosX, m_vTexSize.y - 1 - nPosY, color);
      m_shadowTexture.SetPixel(nPosX, m_vTexSize.y - 1 - nPosY, SHADOW_COLOR);

      if (bApply)
      {
        m_previewTexture.Apply();
        m_shadowTexture.Apply();
      }
    }
  }

  public Color GetCompletedPixel(int nCellId)
  {
    if (m_completeTexture != null)
    {
      int nPosX = nCellId % m_vTexSize.x;
      int nPosY = nCellId / m_vTexSize.x;

      return m_completeTexture.GetPixel(nPosX, m_vTexSize.y - 1 - nPosY);
    }

    // With no full texture, this logs an error and returns black.
    Debug.LogError("m_completeTexture is null!");

    return Color.black;
  }

  #region Unity Functions

	/// <summary>
	/// Caches the RectTransform that SetPosition, SetAnchors and SetPivot write to. Those calls
	/// need Awake to have run first.
	/// </summary>
	void Awake()
	{
		m_rectTr = gameObject.GetComponent<RectTransform>();
	}

	#endregion

}
