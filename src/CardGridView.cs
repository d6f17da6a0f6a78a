/*
 * Renders a card's grid inside a square background. Init computes the grid's unscaled size, scales
 * the cell container so the longer side fills the background, rotates the view by the grid angle
 * and then builds the cells. Cell images come from one shared pool, and DestroyCells returns them
 * whenever the view is re-initialised, disabled or destroyed. Cells marked dead by the card's
 * shape mask are skipped. When colouring is allowed and the card has a last won grid, the grid
 * model is requested, and ColorCells swaps in coloured sprites when it arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CardGridView : MonoBehaviour
{
	/// <summary>
	/// Cell edge and gap in unscaled grid units, so each cell plus its gap steps 36 units.
	/// </summary>
	private const float CELL_SIZE			= 32.0f;
	private const float CELL_PADDING		= 4.0f;

	[SerializeField] private CardView.SpritePerQualityArray m_spriteGridBkgs = null;
	[SerializeField] private CardView.SpritePerQualityArray m_spriteCells = null;
	[SerializeField] private List<Sprite> m_spriteColoredCells = null;

	[SerializeField] private Image m_imgGridBkg = null;
	[SerializeField] private RectTransform m_rtCells = null;

	/// <summary>
	/// Indexed row-major (y * width + x) over the full grid; dead shape cells stay null.
	/// </summary>
	private Image[] m_imgCells = null;
	private float m_fBaseScale = 1.0f;
	/// <summary>
	/// Static, so every grid view shares one pool, which is fetched lazily on the first InitCells.
	/// </summary>
	private static lwObjectPool m_cellObjPool = null;

	// ===============================================================================
	public static CardGridView Create(RectTransform rtParent, float fScale = 1.0f)
	{
		CardGridView gridView = GameObject.Instantiate(lwAssetHolder.GetArrayAssetElement<CardGridView>("CardCollection", 5));
		// SetParent records fScale as the base scale, which Init later multiplies into the cell
		// container's scale.
		gridView.SetParent(rtParent, Vector2.zero, fScale);
		return gridView;
	}

	// ===============================================================================
	public void Disable()
    {
        DestroyCells();
        if (m_imgGridBkg != null)
        {
            m_imgGridBkg.gameObject.SetActive(false);
        }
    }

	// ===============================================================================
	public void Init(CardModel cardModel, bool bCanColorCells, float fSize = 296f)
	{
		// Cells from a previous card go back to the pool first, so calling Init again never stacks
		// two sets of cells.
		DestroyCells();
		if (cardModel == null)
			return;

        m_imgGridBkg.gameObject.SetActive(true);

		// Grid Size
		Vec2i v2GridSize = cardModel.v2GridSize;

		// Base Grid size (no scale involved)
		Vector2 v2TotalSize = new Vector2(
			(CELL_SIZE + CELL_PADDING) * v2GridSize.x + (CELL_PADDING * 2),
			(CELL_SIZE + CELL_PADDING) * v2GridSize.y + (CELL_PADDING * 2)
		);

		// Grid Bkg
		m_imgGridBkg.sprite = m_spriteGridBkgs[(int)cardModel.eQuality];
		m_imgGridBkg.rectTransform.sizeDelta = Vector2.one * fSize;
		// The longer side decides the fit. A 4x3 grid totals 152x116 units, so with fSize 296 the
		// scale is 296/152, about 1.95, and the shorter side fits with room to spare.
		float fScale = fSize / Mathf.Max(v2TotalSize.x, v2TotalSize.y);	// Find smallest necessary scale so grid fits entire cell space (size pixels)

		// Rotation
		int nRotation = (int)cardModel.eGridAngle * 90;

		// Base scale (for inventory scale)
		// Scale / fit to bkg
		m_rtCells.localScale = Vector3.one * m_fBaseScale * fScale;
		// The rotation is set before InitCells, which reads it back to counter-rotate each cell.
		transform.localRotation = Quaternion.AngleAxis(nRotation, Vector3.forward);

		// Cells
		InitCells(cardModel, bCanColorCells, v2GridSize);
	}

	// ===============================================================================
	void OnDestroy()
	{
		DestroyCells();
	}

	// ===============================================================================
	private void InitCells(CardModel cardModel, bool bCanColorCells, Vec2i vSize)
	{
		int nQualityIndex = (int)cardModel.eQuality;
		if (m_cellObjPool == null)
			m_cellObjPool = lwSingletonMonoBehaviour<GameSingleton>.instance.poolManager.GetPool(PoolManager.PoolType.CardGridCell);

		// Cells
		List<int> gridShape = null;
		// A shape mask lists dead cell indices that get no image; without a mask, or when its
		// asset is not found, every cell is drawn.
		if (cardModel.HasGridBrick(GameEnums.GridBrick.Shape))
		{
			GridMaskAsset gridMaskAsset = lwAssetHolder.GetArrayAssetElement<GridMaskAsset>("GridShapes", "AssetBundles/Grids/Shape/" + cardModel.sGridSize + "/" + cardModel.sGridSize + "_" + cardModel.cardAssetName + "_Shape");
			if (gridMaskAsset != null)
			{
				gridShape = gridMaskAsset.cells;
			}
		}
		Material uiMaterial = lwAssetHolder.GetArrayAssetElement<Material>("UIMaterials", 1);
		Image cellImage;
		RectTransform rtImage;
		Vector2 v2LocalPos;
		Vector3 v3LocalScale = Vector3.one;
		// Compute inverse rotation
		Quaternion vInverseRotation = Quaternion.Euler(-transform.localRotation.eulerAngles);

		// The array is sized for the full grid even when cells are skipped, so its indices match
		// the grid model's cell array used in ColorCells.
		m_imgCells = new Image[vSize.x * vSize.y];
		for (int y = 0; y < vSize.y; ++y)
		{
			for (int x = 0; x < vSize.x; ++x)
			{
				int nCellArrayIndex = y * vSize.x + x;

				// Check if not on dead cell
				if (gridShape != null && gridShape.Contains(nCellArrayIndex))
					continue;

				// Instantiate cell
				cellImage = m_cellObjPool.GetInstance().GetComponent<Image>();
				cellImage.enabled = true;
				cellImage.sprite = m_spriteCells[nQualityIndex];
				cellImage.material = uiMaterial;

				// Position cell
				rtImage = cellImage.rectTransform;
				// Centres the grid on the cell container. For a width of 4 the x positions are 36x
				// - 54, which gives -54, -18, 18 and 54; y works the same way.
				v2LocalPos = new Vector2((CELL_SIZE + CELL_PADDING) * x - 0.5f * (vSize.x - 1) * CELL_PADDING - 0.5f * vSize.x * CELL_SIZE + CELL_SIZE / 2,
										 (CELL_SIZE + CELL_PADDING) * y - 0.5f * (vSize.y - 1) * CELL_PADDING - 0.5f * vSize.y * CELL_SIZE + CELL_SIZE / 2);
				lwTools.SetParent(rtImage, m_rtCells, v2LocalPos, v3LocalScale);
				// Cancels the parent's rotation so each cell sprite keeps its unrotated
				// orientation.
				rtImage.localRotation = vInverseRotation;
				m_imgCells[nCellArrayIndex] = cellImage;
			}
		}

		// Reapply
		if (bCanColorCells && cardModel.nLastWonGridIndex >= 0)
		{
			// Fetch if it's won or not
			lwSingletonMonoBehaviour<GameSingleton>.instance.gridCollectionManager.GetGridModel(cardModel.nGridCollectionIdx, cardModel.nLastWonGridIndex, ColorCells);
		}
	}

	// ===============================================================================
	private void DestroyCells()
	{
		if (m_imgCells != null)
		{
			for (int i = 0; i < m_imgCells.Length; ++i)
			{
				// Null entries are skipped dead cells; each live cell goes back to the shared pool
				// rather than being destroyed.
				if (m_imgCells[i] != null)
					m_cellObjPool.PoolObject(m_imgCells[i].gameObject);
			}
		}
		m_imgCells = null;
	}

	// ===============================================================================
	private void SetParent(RectTransform rtParent, Vector2 vPos, float fScale)
	{
		m_fBaseScale = fScale;
		lwTools.SetParent(GetComponent<RectTransform>(), rtParent, vPos, Vector3.one * m_fBaseScale);
	}

	// ===============================================================================
	private void ColorCells(int nGridCollectionIndex, int nGridIndex, GridModel gridModel)
	{
		// The grid model arrives through a callback from the grid collection manager. By then
		// Disable, Init or OnDestroy may have cleared the cells, and in that case nothing is
		// recoloured.
		if (m_imgCells == null)
			return;

		// Won darker states are the 3rd material (see UIMaterials array)
		Material uiMaterial = lwAssetHolder.GetArrayAssetElement<Material>("UIMaterials", 2);

		CellModel[] cellArray = gridModel.cellArray.GetCellArray();
		// Bounded by both arrays, so a model with a different cell count only recolours the
		// overlap. Each cell's colorIndex picks its sprite from m_spriteColoredCells.
		for (int i = 0; i < cellArray.Length && i < m_imgCells.Length; ++i)
		{
			if (m_imgCells[i] != null)
			{
				m_imgCells[i].sprite = m_spriteColoredCells[(int)cellArray[i].colorIndex];
				m_imgCells[i].material = uiMaterial;
			}
		}
	}
}
