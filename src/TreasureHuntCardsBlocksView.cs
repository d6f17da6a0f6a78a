/*
 * A single tile of a treasure-hunt grid that stands for one map coordinate, which can be shifted.
 * It pulls that cell's state through delegates set by its owner and redraws its background, reward
 * icon, highlight scale and offset from it. Moves are summed by MoveBlockCoord and applied once
 * per frame in Update through SetBlockCoord, which calls SetState before SetSelected so the
 * selection sprite matches the new status. Init must set the map size first, since coordinates
 * outside it are drawn as Free, and PlayRevealCellRoutine is a coroutine that fades the tile,
 * waits, then shows the revealed reward.
 */
using ParticlePlayground;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TreasureHuntCardsBlocksView : MonoBehaviour
{
    /// <summary>
    /// The cell passed back may be null, and SetBlockCoord then treats the coordinate as Revealed
    /// with no treasure.
    /// </summary>
    public delegate void GetCellStateDlg(int nX, int nY, out TreasureCell treasureCell, out bool bSelected);
    public delegate Sprite GetRewardSprite(TreasureType treasureType);
    public delegate Vector2 GetCellSelectionOffset(int nX, int nY);

    private RectTransform m_rtSelf;
	[SerializeField] private RectTransform m_imageRectTransform;
	[SerializeField] private Image m_bkgImage;
    [SerializeField] private Image m_rewardSpr;

    public RectTransform rtRewardSpr => m_rewardSpr.GetComponent<RectTransform>();

    [SerializeField] private Sprite m_freeSprite;
    [SerializeField] private Sprite m_selectdSprite;

    [SerializeField] private Sprite m_emptySprite;
    [SerializeField] private Sprite m_emptySelectedSprite;

    [SerializeField] private Sprite m_busySprite;

    [SerializeField] private PlaygroundParticlesC m_disappearFX;

    [SerializeField] private CanvasGroup m_canvas;

    private TreasureCellStatus m_cellStatus;

    private int m_nMapWidth;
    private int m_nMapHeight;
    private bool bIsClipped = false;

    public static float s_finalScaleSelectedCell = 0.05f;
    /// <summary>
    /// Added to 1 for the selected image's scale, so 0.05 gives 1.05, and also sets how far the
    /// selection offset moves the image.
    /// </summary>
    public static float s_scaleSelectedCell = 0.05f;

	private Action<Vec2i> m_onBlockClickAction;
	public Action<Vec2i> onBlockClickAction { set { m_onBlockClickAction = value; } }

	private GetCellStateDlg m_getCellStateDlg;
	public GetCellStateDlg onGetCellStateDlg { set { m_getCellStateDlg = value; } }

    private GetCellSelectionOffset m_getCellSelectionOffset;
    public GetCellSelectionOffset getCellSelectionOffset { set { m_getCellSelectionOffset = value; } }

    private GetRewardSprite m_getRewardSprite;
    public GetRewardSprite getRewardSprite { set { m_getRewardSprite = value; } }

	private Vec2i m_vBlockCoord;
	private bool m_bIsDirty = false;
	/// <summary>
	/// Sum of all moves requested since the last Update, reset to zero once applied.
	/// </summary>
	private Vec2i m_vDirtyMove = new Vec2i(0, 0);

    public static readonly float s_revealFadeTime = 0.2f;
    public static readonly float s_revealWaitTime = 0.3f;

    protected void Awake()
    {
        m_rtSelf = gameObject.GetComponentSafe<RectTransform>();
    }

    private void Update()
		{
			// Two MoveBlockCoord((1,0)) calls in one frame give a single SetBlockCoord with x
			// raised by 2, so the state delegate runs once per frame rather than once per move.
			if (m_bIsDirty)
			{
				SetBlockCoord(m_vBlockCoord + m_vDirtyMove);

				m_vDirtyMove = Vec2i.zero;
				m_bIsDirty = false;
			}
		}

    public bool CheckClipping(RectTransform rContainer, out bool bPrevious)
		{
			// The earlier result is handed back so the caller can tell whether the tile just
			// entered or left the container's overlap.
			bPrevious = bIsClipped;
      bIsClipped = SelreniaTools.Overlap(rContainer, m_rtSelf);
      return bIsClipped;
		}

    private void OnDestroy()
		{
		}

		public void Init(int nMapWidth, int nMapHeight)
		{
			m_nMapHeight = nMapHeight;
			m_nMapWidth = nMapWidth;

			LazyUITools.MakeNonLazy(gameObject);

			SetSelected(false);
		}

		public void SetBlockCoord(Vec2i vCoord)
		{
			m_vBlockCoord = vCoord;

			TreasureType eTreasureType = TreasureType.None;

			TreasureCellStatus eCellStatus = TreasureCellStatus.Free;
			TreasureCell treasureCell = null;
			bool bSelected = false;

			if (m_getCellStateDlg != null)
			{
                // Coordinates outside the map skip the delegate and keep the Free status, with no
                // treasure and no selection.
                if (m_vBlockCoord.x >= 0 && m_vBlockCoord.x < m_nMapWidth && m_vBlockCoord.y >= 0 && m_vBlockCoord.y < m_nMapHeight)
                {

				m_getCellStateDlg(m_vBlockCoord.x, m_vBlockCoord.y, out treasureCell, out bSelected);
                // A null cell counts as Revealed with TreasureType.None, so the reward icon
                // depends on what getRewardSprite returns for None.
                eCellStatus = treasureCell != null ? treasureCell.m_eCellStatus : TreasureCellStatus.Revealed;
                if (treasureCell != null)
                {
                    eTreasureType = treasureCell.m_eTreasureType;
                }
                }
                else
                {
                    eCellStatus = TreasureCellStatus.Free;
                }
			}

			// SetState has to run first because SetSelected picks its sprite from the m_cellStatus
			// that SetState writes.
			SetState(eCellStatus, eTreasureType);
			SetSelected(bSelected);
		}

		public void MoveBlockCoord(Vec2i vMove)
		{
			m_bIsDirty = true;
			m_vDirtyMove += vMove;
		}

        public void SelectList(List<Vec2i> cellList, bool bSelect)
        {
            int nX = m_vBlockCoord.x;
            int nY = m_vBlockCoord.y;
            for (int i = 0; i < cellList.Count; i++)
            {
                // Each matching entry calls SetSelected, so a duplicated coordinate just applies
                // the same selection again.
                if (cellList[i].x == nX && nY == cellList[i].y)
                {
                    SetSelected(bSelect);
                }
            }
        }

        public TreasureHuntCardsBlocksView SearchCellById(int nCellx, int nCelly)
        {
            // Returns this tile only when it currently shows the given coordinate, and null
            // otherwise, so a caller can ask every tile in turn.
            if (nCellx == m_vBlockCoord.x && nCelly == m_vBlockCoord.y)
            {
                return this;
            }
            return null;
        }

 		public void OnCellClick()
		{
			if (m_onBlockClickAction != null)
			{
				m_onBlockClickAction.Invoke(new Vec2i(m_vBlockCoord.x, m_vBlockCoord.y));
			}
		}

		public void SetSelected(bool bSelect)
		{
        // A Locked tile keeps its busy sprite here, and selection changes only its scale and
        // position.
        if (m_cellStatus == TreasureCellStatus.Revealed)
        {
            m_bkgImage.sprite = bSelect ? m_emptySelectedSprite : m_emptySprite;
        }
        else if (m_cellStatus == TreasureCellStatus.Free)
        {
            m_bkgImage.sprite = bSelect ? m_selectdSprite : m_freeSprite;
        }


        if (bSelect) {
          var parent = transform.parent;
          // Moves the selected tile to the second-to-last sibling so it draws over the other tiles
          // while the last child stays on top.
          transform.SetSiblingIndex( parent.childCount - 2 );
        }

        UpdateSelectedScaleAndPos(bSelect);
    }

        public void UpdateSelectedScaleAndPos(bool bSelected)
        {
            m_imageRectTransform.transform.localScale = Vector3.one * (bSelected ? 1f + s_scaleSelectedCell: 1f);
            if (bSelected)
            {
                // With no offset delegate the image keeps its current position and only the scale
                // changes.
                if (m_getCellSelectionOffset != null)
                {
                    Vector2 vOffset = Vector2.zero;
                    vOffset = m_getCellSelectionOffset(m_vBlockCoord.x, m_vBlockCoord.y);
                    // The delegate's offset is scaled by the tile size: an offset of (1,0) on a
                    // 100-wide tile with scale 0.05 moves the image 5 units right.
                    vOffset.x *= s_scaleSelectedCell * m_rtSelf.sizeDelta.x;
                    vOffset.y *= s_scaleSelectedCell * m_rtSelf.sizeDelta.y;
                    // Half the image's size is the same base position used when unselected, with
                    // the offset added on top.
                    m_imageRectTransform.localPosition = vOffset + m_imageRectTransform.sizeDelta / 2;
                }
            }
            else
            {
                m_imageRectTransform.localPosition = m_imageRectTransform.sizeDelta / 2;
            }

        }

    public void SetState(TreasureCellStatus state, TreasureType treasureType = TreasureType.None)
    {
        m_cellStatus = state;

        float fAlpha = 0.0f;
        switch (state)
        {
            case TreasureCellStatus.Free:
                m_bkgImage.sprite = m_freeSprite;
                m_rewardSpr.enabled = false;
                break;
            case TreasureCellStatus.Revealed:
                m_bkgImage.sprite = m_emptySprite;

                Sprite rewardSprite = null;
				if(m_getRewardSprite != null)
                {
					rewardSprite = m_getRewardSprite(treasureType);
				}

                if (rewardSprite != null)
                {
                    m_rewardSpr.enabled = true;
                    m_rewardSpr.sprite = rewardSprite;
                }
                else
                {
                    m_rewardSpr.enabled = false;
                }
                break;
            case TreasureCellStatus.Locked:
                m_bkgImage.sprite = m_busySprite;
                m_rewardSpr.enabled = false;
                fAlpha = 1.0f;
                break;
        }

        // The red channel is 1 only for Locked, and every other state gets black with full alpha.
        m_bkgImage.color = new Color(fAlpha, 0, 0, 1);
    }

    public IEnumerator PlayRevealCellRoutine(TreasureType eTreasureType)
    {
        // The tile is shown Free and highlighted while it fades, so the reward stays hidden until
        // the end.
        SetState(TreasureCellStatus.Free);
        SetSelected(true);
        float fStartTime = Time.time;
        float fElapsedTime = 0;
        m_disappearFX.Emit(true);
        while ( fElapsedTime < s_revealFadeTime )
        {
            fElapsedTime = Time.time - fStartTime;

            if(fElapsedTime > 0)
            {
                // Alpha falls linearly, so 0.1 s into a 0.2 s fade it is 0.5.
                m_canvas.alpha = (s_revealFadeTime - fElapsedTime) / s_revealFadeTime;
            }
            yield return null;
        }

        fElapsedTime = 0;
        fStartTime = Time.time;
        while (fElapsedTime < s_revealWaitTime)
        {
            fElapsedTime = Time.time - fStartTime;
            yield return null;
        }

        // Full opacity is restored before the Revealed state is drawn, after the wait.
        m_canvas.alpha = 1.0f;
        if(eTreasureType != TreasureType.None)
        {
            // The sound plays only when the cell holds a treasure, not for an empty reveal.
            GameSingleton.instance.sound.PlayBoost(SoundManager.Boost.BoostDroped, false, true);
        }
        SetState(TreasureCellStatus.Revealed, eTreasureType);
    }

    }
