/*
 * Draws the shape the player is placing on the grid. InitShape enables it, picks a sprite, sizes
 * the root and builds one half-transparent image per shape cell. UpdateShape moves the shape to
 * its grid position and shows the direction arrows selected by a bitmask. Disabling the shape
 * destroys its generated cell images.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class SelectionShape : MonoBehaviour
{
	public RectTransform				m_rtRoot;
	public Image						m_image;

	public Image[]						m_arrowImages;
	
	public Sprite[]						m_shapeSpriteArray;
	public TutorialMaskManager m_gridMaskManager;

	public Sprite[] m_cellSprite;

	Image[] m_cellImages;

	public void Init(ExtrudeStruct maskExtrudeStruct)
	{
		if (m_gridMaskManager != null)
		{
			m_gridMaskManager.CreateMask(new[] { maskExtrudeStruct }, GameEnums.MaskMaterial.White);
		}
	}

	public void Enable(bool bEnable)
	{
		gameObject.SetActive(bEnable);

		if (bEnable)
		{
			for (int i = 0; i < m_arrowImages.Length; i++)
			{
				// Each arrow pulses between full scale and 0.75 scale over 0.2 s in a ping-pong
				// loop.
				InitArrowScaleEffect(m_arrowImages[i]);
			}
		}
		else
		{
			DestroyImage();
		}
	}

	public void InitShape(int nCellSize, int nShapeId, Vector2 vShapeSize, List<Vector2> shape)
	{
		Enable(true);
		m_image.sprite = m_shapeSpriteArray[nShapeId];
		m_rtRoot.sizeDelta = vShapeSize * nCellSize;
		InitImages(shape, vShapeSize, nCellSize);
	}

	public void UpdateShape(int nCellSize, Vector2 vGridStart, Vector2 vShapeCenter, int nArrowMask)
	{
		// Grid rows go down while UI y goes up, hence the subtraction; for example, a start of
		// (10, 200), a centre of (2, 3) and a 40 px cell give (90, 80).
		m_rtRoot.anchoredPosition = new Vector2(vGridStart.x + vShapeCenter.x * nCellSize, vGridStart.y - vShapeCenter.y * nCellSize);
		
		for (int i = 0; i < m_arrowImages.Length; ++i)
		{
			if (m_arrowImages[i] != null)
			{
				// Bit i of the mask controls arrow i; for example, mask 5 shows arrows 0 and 2.
				m_arrowImages[i].gameObject.SetActive((nArrowMask & (1 << i)) != 0);
			}
		}
	}

	void InitArrowScaleEffect(Image img)
	{
		if (img != null)
		{
			lwEffectMgr mgr = lwEffectMgr.GetGameObjectEffectMng(img.gameObject);

			float			scaleCoef = 0.75f;
			lwEffectScale	effect = new lwEffectScale(Vector3.one, Vector3.one * scaleCoef, 0.2f, lwEffectMgr.LoopType.PINGPONG);
			mgr.AddEffect(effect);
		}
	}

	void DestroyImage()
	{
		if (m_cellImages != null)
		{
			for (int i = 0; i < m_cellImages.Length; i++)
			{
				Destroy(m_cellImages[i].gameObject);
			}
			m_cellImages = null;
		}
	}

	void InitImages(List<Vector2> shape, Vector2 vShapeSize, int nSize)
	{
		DestroyImage();

		int nCount = shape.Count;
		m_cellImages = new Image[nCount];

		Vector2 offset = Vector2.zero;
		// For an even dimension, cells are shifted by half a cell so they stay centred on the
		// root, which has no middle cell on that axis.
		if ((int)vShapeSize.x % 2 == 0)
		{
			offset.x = -0.5f;
		}
		if ((int)vShapeSize.y % 2 == 0)
		{
			offset.y = -0.5f;
		}

		Material uiMaterial = lwAssetHolder.GetArrayAssetElement<Material>("UIMaterials", 1);

		for (int i = 0; i < nCount; ++i)
		{
			GameObject go = new GameObject();
			go.transform.SetParent(m_rtRoot.transform);

			// Inserted before existing children so each cell draws beneath what is already under
			// the root.
			go.transform.SetAsFirstSibling();

			Image newImage = go.AddComponent<Image>();
			RectTransform rectTransform = newImage.GetComponent<RectTransform>();
			rectTransform.sizeDelta = new Vector2(nSize, nSize);
			rectTransform.anchoredPosition = (shape[i] + offset) * nSize;

			// Each cell gets a random sprite from the set.
			newImage.sprite = m_cellSprite[UnityEngine.Random.Range(0, m_cellSprite.Length)];
			newImage.color = new Color(1, 1, 1, 0.5f);
			newImage.material = uiMaterial;
			
			m_cellImages[i] = newImage;
		}
	}
}
