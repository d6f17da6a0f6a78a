/*
 * Builds a tutorial arrow between two points, either straight or curved, along a row or a column.
 * Init takes a sprite's native size and stretches one side to the span. It then shifts the points
 * through ComputeNewPosition, snaps the angle to a quarter turn, and sets position, rotation and
 * flip. Only the first two points are read.
 */
using UnityEngine;
using UnityEngine.UI;

public class FxTutoArrow : FxTutoHighlightView{

	public Sprite[] m_spriteArray;
	public Image m_arrowImage;
	
	public struct FxTutoArrowData
	{
		public Vector2[] m_vArrowArray;
		public int m_nCellSize;
		public bool m_bRow;
		public bool m_bReverseScale;
		public bool m_bStraight;
		public bool m_bInversed;
		public int m_nSpriteId;
		public FxTutoArrowData(int nCellSize, Vector2[] v3Array, bool bRow, bool bReverseScale, bool bStraight = false, bool bInversed = false, int nSpriteId = 0)
		{
			this.m_vArrowArray = v3Array;
			this.m_nCellSize = nCellSize;
			this.m_bRow = bRow;
			this.m_bReverseScale = bReverseScale;
			this.m_bStraight = bStraight;
			this.m_bInversed = bInversed;
			this.m_nSpriteId = nSpriteId;
		}
	}
	private FxTutoArrowData m_arrowData;

	public override void Init(OnEndFx dlg, GameEnums.ViewFxPrefab prefId, object data)
	{
		base.Init(dlg, prefId, data);
		m_arrowData = (FxTutoArrowData)data;

		// The span is the larger of the absolute x and y differences. When the sprite id is
		// negative, it chooses the sprite: with a cell of 100, a span up to 300 picks 0, up to 600
		// picks 1, and anything longer picks 2.
		Vector2 vRes = m_arrowData.m_vArrowArray[1] - m_arrowData.m_vArrowArray[0];
		ChangeArrowTexture(m_arrowData.m_nCellSize, (int)Mathf.Max(Mathf.Abs(vRes.x), Mathf.Abs(vRes.y)), m_arrowData.m_nSpriteId);

		RectTransform tr = gameObject.GetComponent<RectTransform>();
		// A straight arrow keeps the sprite's height and gets the span plus a fifth of a cell as
		// its width, so a column arrow spanning -300 in y with a cell of 100 becomes 320 wide. A
		// curved arrow keeps the sprite's width and gets the span plus 20 as its height.
		if (m_arrowData.m_bStraight)
		{
			if (!m_arrowData.m_bRow)
			{
				vRes.x = Mathf.Abs((vRes.y));
			}
			vRes.x += m_arrowData.m_nCellSize * 0.2f;
			vRes.y = tr.sizeDelta.y;
		}
		else
		{
			if (m_arrowData.m_bRow)
			{
				vRes.y = Mathf.Abs((vRes.x));
			}
			vRes.x = tr.sizeDelta.x;
			vRes.y += 20f;
		}
		tr.sizeDelta = vRes;

		// The array elements are passed by ref, so the shifted points stay in m_arrowData and feed
		// the position set below; element 1 is passed as v0.
		float fAngle = ComputeNewPosition(ref m_arrowData.m_vArrowArray[1], ref m_arrowData.m_vArrowArray[0],
			m_arrowData.m_bRow, m_arrowData.m_bReverseScale, m_arrowData.m_bStraight);

		// Rounded to the nearest multiple of 90, so 63 becomes 90 and 30 becomes 0.
		fAngle = Mathf.RoundToInt(fAngle / 90f) * 90;

		Vector2 vOffsetPos;
		if (m_arrowData.m_bStraight)
		{
			vOffsetPos = m_arrowData.m_bRow ? new Vector2(-m_arrowData.m_nCellSize * 0.5f, 0) : new Vector2(0, m_arrowData.m_nCellSize * 0.5f);
		}
		else
		{
			vOffsetPos = m_arrowData.m_bReverseScale ? (m_arrowData.m_bRow
			? new Vector2(0, -10) : new Vector2(-10, 0)) : (m_arrowData.m_bRow ? new Vector2(0, 10) : new Vector2(10, 0));
		}
		tr.anchoredPosition = ((m_arrowData.m_vArrowArray[0] + m_arrowData.m_vArrowArray[(m_arrowData.m_bStraight ? 0 : 1)]) / 2) + vOffsetPos;

		transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, fAngle));
		transform.localScale = new Vector3((m_arrowData.m_bReverseScale ? -1 : 1), (m_arrowData.m_bInversed ? -1 : 1), 1);
	}

	void ChangeArrowTexture(int nCellSize, int nLong, int nSpriteId)
	{
		int nSpriteIdx = (nSpriteId >= 0 ? nSpriteId : ComputeSpriteIdFromSize(nCellSize, nLong));
		if ((nSpriteIdx >= 0) && (nSpriteIdx < m_spriteArray.Length))
		{
			m_arrowImage.sprite = m_spriteArray[nSpriteIdx];
			RectTransform tr = gameObject.GetComponent<RectTransform>();
			tr.sizeDelta = new Vector2(m_arrowImage.sprite.rect.width, m_arrowImage.sprite.rect.height);
		}
	}

	int ComputeSpriteIdFromSize(int nCellSize, int nLong)
	{
		float fRatio = (float)nLong / (float)nCellSize;
		if (fRatio <= 3f)
		{
			return (0);
		}
		else if (fRatio <= 6f)
		{
			return (1);
		}
		return (2);
	}

	/// <summary>
	/// For curved arrows, both points are pushed sideways, one by half a cell and the other by
	/// less. The angle is the atan of the smaller half-difference over the larger, which stays
	/// within 45 degrees, signed by bReverse and turned 90 degrees for rows. Straight arrows give 0
	/// for rows and -90 for columns.
	/// </summary>
	float ComputeNewPosition(ref Vector2 v0, ref Vector2 v1, bool bRow, bool bReverse, bool bStraight) {
		float fRes = 0f;
		if (!bStraight) {
			if (bRow) {
				v0.y += m_arrowData.m_nCellSize * 0.5f * (bReverse ? 1 : -1);
				v1.y += m_arrowData.m_nCellSize * 0.3f * (bReverse ? 1 : -1);
			} else {
				v0.x += m_arrowData.m_nCellSize / 2f * (bReverse ? 1 : -1);
				v1.x += m_arrowData.m_nCellSize / 4f * (bReverse ? 1 : -1);
			}

			float fXDiv = Mathf.Abs(v0.x - v1.x) / 2f;
			float fYDiv = Mathf.Abs(v0.y - v1.y) / 2f;

			fRes = Mathf.Atan(Mathf.Min(fXDiv, fYDiv) / (Mathf.Max(fXDiv, fYDiv))) * 180 / Mathf.PI * (bReverse ? 1 : -1);
			if (bRow) {
				fRes = 90 + fRes;
			}
		} else if (!bRow) {
			fRes -= 90f;
		}
		return fRes;
	}
}
