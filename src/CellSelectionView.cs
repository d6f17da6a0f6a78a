/*
 * Draws a highlight frame around a selected grid cell and stretches it over that cell's row and
 * column clue areas. Init sizes the four border strips and the two corner roots from the cell
 * size. SelectCell turns a cell index into grid coordinates and undoes the grid view's rotation.
 * It then counts the row and column clues for the chosen color and resizes the frame to cover
 * them. SetColorState tints the border and corner images, while Fade or Disable hide the frame and
 * reset the selected id to -1. Init must run before SelectCell, which uses the model, view and
 * sizes it stores.
 */
using UnityEngine;
using UnityEngine.UI;

public class CellSelectionView : MonoBehaviour
{
	public enum CornerRoot
	{
		Row,
		Col,
		Count
	}

	public enum BorderImage
	{
		rowBottom,
		rowUp,
		ColRight,
		ColLeft,
		Count
	}

	public enum ColorState
	{
		Normal,
		NotSelectable,
		AboveHole
	}

	public Image[] m_borderImages;

	public Image[] m_cornerImages;

	public RectTransform[] m_rtCornerRootArray;

	public Transform m_cluesParentTr;

	public GameObject[] m_goFxArray;

	public Color m_normalColor;

	public Color m_notSelectableColor;

	public Color m_aboveHoleColor;

	private RectTransform m_rectTransform;

	private Vector2 m_v2GridPos;

	private int m_nCellSize;

	private int m_nSelectedCellId;

	private float m_fThickness;

	private Color m_currentColor;

	private GameEnums.UsedClues m_usedClues;

	private GridView m_gridView;

	private GridModel m_gridModel;

	private Coroutine m_fadeRoutine;

	private ColorState m_eColorState;

	public int nSelectedCellId => m_nSelectedCellId;

	public ColorState eColorState => m_eColorState;

	public void Init(GridView gridView, GridModel gridModel, int nCellSize, Vector2 vGridStartPos, GameEnums.UsedClues usedClues, bool bShowFX)
	{
		m_gridView = gridView;
		m_gridModel = gridModel;
		m_nCellSize = nCellSize;
		m_v2GridPos = vGridStartPos;
		// Thickness is a fifth of the cell size but never under 10: a cell of 80 gives 16, a cell
		// of 40 gives 10.
		m_fThickness = Mathf.Max(10f, (float)nCellSize / 5f);
		m_usedClues = usedClues;
		// Each strip gets 120 extra length and is shifted back by half of it (60), so it
		// overshoots both ends of the frame equally.
		float num = 120f;
		RectTransform rectTransform = m_borderImages[0].rectTransform;
		Vector2 sizeDelta = m_borderImages[0].rectTransform.sizeDelta;
		sizeDelta.y = m_fThickness;
		rectTransform.sizeDelta = sizeDelta + Vector2.right * num;
		m_borderImages[0].rectTransform.anchoredPosition = Vector2.left * (num * 0.5f);
		m_borderImages[1].rectTransform.sizeDelta = sizeDelta + Vector2.right * num;
		// The second row strip sits one cell height above the first.
		m_borderImages[1].rectTransform.anchoredPosition = new Vector2((0f - num) * 0.5f, nCellSize);
		RectTransform rectTransform2 = m_borderImages[2].rectTransform;
		Vector2 sizeDelta2 = m_borderImages[2].rectTransform.sizeDelta;
		sizeDelta2.x = m_fThickness;
		rectTransform2.sizeDelta = sizeDelta2 + Vector2.up * num;
		m_borderImages[2].rectTransform.anchoredPosition = new Vector2(0f, num * 0.5f);
		m_borderImages[3].rectTransform.sizeDelta = sizeDelta2 + Vector2.up * num;
		// The second column strip sits one cell width left of the first.
		m_borderImages[3].rectTransform.anchoredPosition = new Vector2(-nCellSize, num * 0.5f);
		Vector2 sizeDelta3 = m_rtCornerRootArray[0].sizeDelta;
		m_rtCornerRootArray[0].sizeDelta = new Vector2(sizeDelta3.x, nCellSize);
		Vector2 sizeDelta4 = m_rtCornerRootArray[1].sizeDelta;
		m_rtCornerRootArray[1].sizeDelta = new Vector2(nCellSize, sizeDelta4.y);
		// With effects off, the effect objects are destroyed and the array is nulled, so a later
		// Init skips this loop.
		if (!bShowFX && m_goFxArray != null)
		{
			for (int i = 0; i < m_goFxArray.Length; i++)
			{
				Object.Destroy(m_goFxArray[i]);
			}
			m_goFxArray = null;
		}
	}

	/// <summary>
	/// Only the stored origin changes; the frame moves on the next SelectCell.
	/// </summary>
	public void RecreateClues(Vector2 vGridStartPos)
	{
		m_v2GridPos = vGridStartPos;
	}

	public void Disable()
	{
		base.gameObject.SetActive(value: false);
		m_nSelectedCellId = -1;
	}

	public void Fade(float fDuration)
	{
		base.gameObject.SetActive(value: true);
		CanvasGroup canvasGroup = base.gameObject.GetComponent<CanvasGroup>();
		if (canvasGroup == null)
		{
			canvasGroup = base.gameObject.AddComponent<CanvasGroup>();
		}
		// A running fade is stopped first so two fades never drive the same CanvasGroup; when the
		// new one ends, Disable hides the frame and clears the selection.
		if (m_fadeRoutine != null)
		{
			StopCoroutine(m_fadeRoutine);
			m_fadeRoutine = null;
		}
		m_fadeRoutine = StartCoroutine(SelreniaTools.FadeOutRoutine(canvasGroup, fDuration, delegate
		{
			Disable();
		}, 0f));
	}

	public void SelectCell(int nCellIdx, byte nColorIdx, Color color)
	{
		m_nSelectedCellId = nCellIdx;
		Vec2i vCellIdx = new Vec2i(m_gridModel.GetCellX(nCellIdx), m_gridModel.GetCellY(nCellIdx));
		// The clue indexes stay unrotated because clues belong to the model's rows and columns,
		// while vCellIdx is remapped to where the cell now appears.
		Vec2i vCluesIdx = vCellIdx;
		bool bIsAtVertical = false;
		if (nCellIdx >= 0)
		{
			// The view rotation is rounded to the nearest 10 degrees: 89.7 gives round(8.97)=9, so
			// 90; that becomes 360-90=270, which is vertical, so row and column clue counts are
			// swapped below.
			int num = Mathf.RoundToInt(m_gridView.cellArray.transform.localRotation.eulerAngles.z * 0.1f) * 10;
			if (num > 0)
			{
				num = 360 - num;
				vCellIdx = SelreniaTools.RotateIndexes(num, vCellIdx, (int)m_gridModel.nGridWidth, (int)m_gridModel.nGridHeight);
				bIsAtVertical = num == 90 || num == 270;
			}
		}
		UpdateClueColorModel(nColorIdx, vCellIdx, vCluesIdx, color, bIsAtVertical);
	}

	public void SetColorState(ColorState eState)
	{
		m_eColorState = eState;
		Color c = Color.white;
		switch (eState)
		{
		case ColorState.Normal:
			c = m_normalColor;
			break;
		case ColorState.NotSelectable:
			c = m_notSelectableColor;
			break;
		case ColorState.AboveHole:
			c = m_aboveHoleColor;
			break;
		}
		SetColor(c);
	}

	/// <summary>
	/// A hole wins over an occupied cell; a null cell counts as Normal.
	/// </summary>
	public static ColorState GetColorStateFromCell(CellModel cell, byte nColorId)
	{
		if (cell != null)
		{
			if (cell.IsHole())
			{
				return ColorState.AboveHole;
			}
			if (!cell.IsCellFree(nColorId, CellModel.FreeFlags.TestSpecials))
			{
				return ColorState.NotSelectable;
			}
		}
		return ColorState.Normal;
	}

	private void UpdateClueColorModel(byte nColorIdx, Vec2i vPos, Vec2i vCluesIdx, Color color, bool bIsAtVertical)
	{
		ClueColorModel clueColorModel = m_gridModel.clues.GetClueColorModel(nColorIdx);
		if (clueColorModel != null)
		{
			// Indexes are clamped to -1..size-1, and -1 yields a clue count of 0.
			vCluesIdx.x = Mathf.Clamp(vCluesIdx.x, -1, clueColorModel.colClue.nSize - 1);
			vCluesIdx.y = Mathf.Clamp(vCluesIdx.y, -1, clueColorModel.rowClue.nSize - 1);
			int num = ((vCluesIdx.y >= 0) ? clueColorModel.rowClue.GetClueArray(vCluesIdx.y).clueArray.Length : 0);
			int num2 = ((vCluesIdx.x >= 0) ? clueColorModel.colClue.GetClueArray(vCluesIdx.x).clueArray.Length : 0);
			Vec2i c = (bIsAtVertical ? new Vec2i(num2, num) : new Vec2i(num, num2));
			SelectCell(vPos, color, c);
		}
	}

	private void Awake()
	{
		m_rectTransform = base.gameObject.GetComponent<RectTransform>();
	}

	private void SelectCell(Vec2i v, Color c, Vec2i clues)
	{
		// A -1 coordinate from the rotation or model hides the frame instead.
		if (v.x != -1 && v.y != -1)
		{
			if (!base.gameObject.activeSelf)
			{
				base.gameObject.SetActive(value: true);
			}
			Vector2 v2GridPos = m_v2GridPos;
			// The frame spans v+1 cells per axis: cell (2,0) with size 80 gives 240 by 80.
			Vector2 vector = new Vector2((v.x + 1) * m_nCellSize, (v.y + 1) * m_nCellSize);
			float num = m_fThickness * 1.5f;
			if (clues.x > 0 && (m_usedClues == GameEnums.UsedClues.None || m_usedClues == GameEnums.UsedClues.Row))
			{
				float reducedCoefForRows = GridView.GetReducedCoefForRows(clues.x);
				// Row clues widen the frame leftward by count times the reduce coefficient times
				// cell size, plus 1.5 thickness padding; column clues below raise it upward the
				// same way.
				float num2 = (float)clues.x * reducedCoefForRows * (float)m_nCellSize + num;
				v2GridPos.x -= num2;
				vector.x += num2;
			}
			if (clues.y > 0 && (m_usedClues == GameEnums.UsedClues.None || m_usedClues == GameEnums.UsedClues.Col))
			{
				float reducedCoefForCols = GridView.GetReducedCoefForCols(clues.y);
				float num3 = (float)clues.y * reducedCoefForCols * (float)m_nCellSize + num;
				v2GridPos.y += num3;
				vector.y += num3;
			}
			m_rectTransform.anchoredPosition = v2GridPos;
			m_rectTransform.sizeDelta = vector;
		}
		else
		{
			Disable();
		}
	}

	private void SetColor(Color c, bool bUsePendingColor = false)
	{
		// SetColorState never sets the flag, so it always applies the plain color.
		m_currentColor = (bUsePendingColor ? SelreniaTools.GetPendingColor(c) : c);
		if (m_borderImages != null)
		{
			for (int i = 0; i < m_borderImages.Length; i++)
			{
				m_borderImages[i].color = m_currentColor;
			}
		}
		if (m_cornerImages != null)
		{
			for (int j = 0; j < m_cornerImages.Length; j++)
			{
				m_cornerImages[j].color = m_currentColor;
			}
		}
	}
}
