/*
 * Lets the player drag a colored tile out of a stack, and animates tiles toward a target. Pointer
 * events drive the drag. On begin, the tile leaves its stack view, moves under the main canvas and
 * is enlarged. Update then moves it along a short buffer of past pointer positions. On end, it
 * reports to the drag delegate and destroys itself. Init must run before ChangeColor or the move
 * routine, because both read the palette Init stores.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class ColorStackMagnet : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler
{
    #region Fields
    /// <summary>
    /// Hashed once, so SetSelected can set the animator flag without hashing the name on every
    /// call.
    /// </summary>
    private static readonly int ms_isSelectedAnimationBoolean = Animator.StringToHash("IsSelected");

    HUD.OnDragEvents    m_onDragDlg;
    const float         fSELECTED_SCALE = 1.25f;

    public CellFullView     m_cellFullViewOnStack;
    public CellFullView     m_cellFullViewDragged;
    public GameObject       m_dragObject;
    public GameObject       m_goSelected;
    [SerializeField] TileController m_cellFullViewWhenSelected;

    float                   m_fDragTimer;
    const float             fDRAG_LATENCY = 0.07f;
    bool                    m_bIsDragged;
    /// <summary>
    /// Pointer positions waiting to be applied. Update appends one each frame and applies the
    /// oldest, so the tile trails the pointer slightly.
    /// </summary>
    List<Vector3>           m_vLastPosList = new List<Vector3>();
    /// <summary>
    /// -1 means the buffer length has not been measured yet; Update sets it on the first dragged
    /// frame.
    /// </summary>
    int                     m_nSavedPositionCount = -1;
    /// <summary>
    /// Keeps the timed movement path in OnDrag switched off, leaving movement to Update.
    /// </summary>
    const bool              bLATENCY_TIME = false;

    ConstantColorPalette    m_constantColors;
    Animator                m_fullViewAnimator;
    /// <summary>
    /// Mirrors the CanvasGroup state, so EnableInputs can report whether a call changed anything.
    /// </summary>
    bool                    m_bIsInputEnable = true;
    bool                    m_bIsDragEnable = true;
    #endregion

    #region Public
    /// <summary>
    /// Carries the completion callback and its arguments through the move coroutine to OnEndMove.
    /// </summary>
    public struct EndAnimationData
    {
        public Action<int, byte, ColorStackMagnet>    dlg;
        public int              nParam;
        public byte             nColorId;
        public ColorStackMagnet magnet;
        public EndAnimationData(Action<int, byte, ColorStackMagnet> _dlg, int _nParam, byte _nColorId, ColorStackMagnet _magnet) { dlg = _dlg; nParam = _nParam; nColorId = _nColorId; magnet = _magnet; }
    }

    // Drag Event
    public void OnPointerDown(PointerEventData eventData)
    {
        // Selection is reported on press, before any drag and even when dragging is disabled.
        CallEvent(HUD.DragEvents.Select, Input.mousePosition);
    }
    public void OnBeginDrag(PointerEventData eventData)
    {
        // With dragging disabled, begin, drag and end are all ignored, so the tile stays in its
        // stack.
        if (m_bIsDragEnable)
        {
            m_fDragTimer = Time.realtimeSinceStartup;
            m_bIsDragged = true;
            // The stack view is hidden and the drag visual shown, so only the moving copy is seen.
            m_cellFullViewOnStack.gameObject.SetActive(false);
            if (m_goSelected != null)
            {
                m_goSelected.SetActive(false);
            }

            m_dragObject.SetActive(true);
            Canvas mainCanvas = SelreniaTools.GetMainCanvas(transform);
            // Moving under the main canvas lets the tile travel over the whole screen. The 1.5
            // scale replaces any selected scale.
            transform.SetParent(mainCanvas.transform);
            transform.localScale = Vector3.one * 1.5f;

            CallEvent(HUD.DragEvents.Start, Input.mousePosition); // Request parent to pause input drag
        }
    }
    public void OnDrag(PointerEventData eventData)
    {
        if (m_bIsDragEnable)
        {
            // This timed path runs only when the constant is true; otherwise movement happens in
            // Update.
            if (bLATENCY_TIME)
            {
                float fTimeNow = Time.realtimeSinceStartup;
                if (fTimeNow - m_fDragTimer > fDRAG_LATENCY)
                {
                    m_fDragTimer = fTimeNow;
                    gameObject.transform.position = ComputeCurrentPosition();
                    CallEvent(HUD.DragEvents.Drag, Input.mousePosition);
                }
            }
        }
    }
    private void Update()
    {
        if (m_bIsDragged)
        {
            // The buffer length comes from the first dragged frame's rate. At 60 fps, 1/deltaTime
            // is 60, and 0.07 × 60 = 4.2, truncated to 4; Max keeps it at least 1.
            if (m_nSavedPositionCount == -1)
            {
                float fDifference = 1.0f / Time.deltaTime;
                m_nSavedPositionCount = Mathf.Max(1, (int)(fDRAG_LATENCY * fDifference));
            }
            m_vLastPosList.Add(ComputeCurrentPosition());
            // Once the buffer holds that many positions, the oldest is applied and dropped each
            // frame. With a length of 4, the fourth frame moves the tile to the first frame's
            // position and the list settles at three entries, so the tile lags the pointer by
            // three frames.
            if (m_vLastPosList.Count >= m_nSavedPositionCount)
            {
                Vector3 v3Tmp = m_vLastPosList[0];
                m_vLastPosList.RemoveAt(0);
                gameObject.transform.position = v3Tmp;
                CallEvent(HUD.DragEvents.Drag, Input.mousePosition);
            }
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (m_bIsDragEnable)
        {
            m_bIsDragged = false;
            CallEvent(HUD.DragEvents.End, Input.mousePosition);
            // The magnet is destroyed after End is reported, so each instance serves a single
            // drag.
            GameObject.Destroy(gameObject);
        }
    }
    /// <summary>
    /// A selected tile scales to 1.25 in x and y, while z stays 1. The animator flag is set only
    /// once the Animator is initialized.
    /// </summary>
    public void SetSelected(bool bSelected)
    {
        if (m_goSelected != null)
        {
            m_goSelected.SetActive(bSelected);
        }
        float fSelect = bSelected ? fSELECTED_SCALE : 1.0f;
        transform.localScale = new Vector3(fSelect, fSelect, 1.0f);
        if (m_fullViewAnimator.isInitialized)
        {
            m_fullViewAnimator.SetBool(ms_isSelectedAnimationBoolean, bSelected);
        }
    }

    public void Init(int nNumPattern, Color c, float fWidth, float fHeight, ConstantColorPalette constantColors, bool bAllowTileDrag, Vector3 v3StacksCenter)
    {
        m_constantColors = constantColors;
        m_bIsDragEnable = bAllowTileDrag;
        RectTransform rt = gameObject.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(fWidth, fHeight);
        ChangeColor(c);

        if (m_cellFullViewOnStack != null)
        {
            m_cellFullViewOnStack.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// Looks up the palette tile for the color and applies it to whichever of the stack, dragged
    /// and selected views are assigned. The selected view takes only the tile's selected sprite.
    /// </summary>
    public void ChangeColor(Color color)
    {
        ConstantColorPalette.ColorTile colorTile = m_constantColors.GetColorTile(color);

        if (m_cellFullViewOnStack != null)
        {
            m_cellFullViewOnStack.SetColorTile(colorTile);
        }
        if (m_cellFullViewDragged != null)
        {
            m_cellFullViewDragged.SetColorTile(colorTile);
        }

        if (m_cellFullViewWhenSelected != null)
        {
            m_cellFullViewWhenSelected.SetSprite(colorTile.spriteWhenSelected);
        }
    }
    public void SetDragDlg(HUD.OnDragEvents dlg)
    {
        m_onDragDlg = dlg;
    }
    /// <summary>
    /// When dragging is allowed, the tile glides to vTarget with its inputs blocked, and the
    /// callback fires on arrival. When it is not, the callback fires at once, and the tile is
    /// neither moved nor destroyed.
    /// </summary>
    public void MoveAnimation(Vector3 vTarget, Action<int, byte, ColorStackMagnet> dlg, int nParam, byte nColorId, bool bDestroy, float fDuration)
    {
        if (m_bIsDragEnable)
        {
            EnableInputs(false);
            StartCoroutine(MoveMagnetRoutine(vTarget, fDuration, new EndAnimationData(dlg, nParam, nColorId, this), bDestroy));
        }
        else if (dlg != null)
        {
            dlg(nParam, nColorId, this);
        }
    }
    /// <summary>
    /// The payload arrives as object, so anything other than an EndAnimationData throws on the
    /// cast. The callback runs before the optional Destroy, so it still receives a live magnet.
    /// </summary>
    public void OnEndMove(object data, bool bDestroy)
    {
        EndAnimationData ead = (EndAnimationData)data;
        if (ead.dlg != null)
        {
            ead.dlg(ead.nParam, ead.nColorId, ead.magnet);
        }
        if (bDestroy)
        {
            GameObject.Destroy(gameObject);
        }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Interpolates linearly by elapsed Time.time, so the move follows the time scale. A duration
    /// of zero or less skips the loop and snaps straight to vTarget.
    /// </summary>
    private IEnumerator MoveMagnetRoutine(Vector3 vTarget, float fDuration, EndAnimationData data, bool bDestroy)
    {
        Vector3 v3Start = transform.position;
        Color color = m_cellFullViewOnStack.GetColor();
        float fStartTime = Time.time;
        while (Time.time - fStartTime < fDuration)
        {
            float fRatio = (Time.time - fStartTime) / fDuration;
            transform.position = Vector3.Lerp(v3Start, vTarget, fRatio);
            yield return null;
        }
        // The last loop frame can stop short of vTarget, so the position is set exactly here.
        transform.position = vTarget;
        // The color read before the move is reapplied to the stack view through the palette once
        // the tile arrives.
        m_cellFullViewOnStack.SetColorTile(m_constantColors.GetColorTile(color));
        OnEndMove(data, bDestroy);
    }

    /// <summary>
    /// Returns true only when the state actually changes, and adds a CanvasGroup on first use.
    /// Blocking raycasts stops the tile from receiving pointer events while it is disabled.
    /// </summary>
    public bool EnableInputs(bool bEnable)
    {
        if (m_bIsInputEnable != bEnable)
        {
            m_bIsInputEnable = bEnable;
            CanvasGroup cg = gameObject.GetComponent<CanvasGroup>();
            if (cg == null)
            {
                cg = gameObject.AddComponent<CanvasGroup>();
            }
            cg.blocksRaycasts = bEnable;
            cg.interactable = bEnable;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Converts the pointer from screen to viewport space, then into canvas space scaled to the
    /// default screen size with a centered pivot. The tile's own depth is kept. Without a main
    /// canvas, the current position is returned, so the tile stays put.
    /// </summary>
    private Vector3 ComputeCurrentPosition()
    {
        Canvas mainCanvas = SelreniaTools.GetMainCanvas(transform);
        if (mainCanvas != null)
        {
            Vector2 refCanvaSize = new Vector2(GameConstants.SCREEN_DEFAULT_WIDTH, GameConstants.SCREEN_DEFAULT_HEIGHT);
            Vector3 vPos = (Vector3)SelreniaTools.MouseToViewPortPosition(Input.mousePosition);
            vPos = (Vector3)SelreniaTools.ViewportToCanvasPosition(vPos, refCanvaSize, new Vector2(0.5f, 0.5f));
            vPos.z = transform.position.z;
            return vPos;
        }
        return gameObject.transform.position;
    }
    /// <summary>
    /// Every drag phase goes through here, so nothing is reported until SetDragDlg has been called.
    /// </summary>
    private void CallEvent(HUD.DragEvents evt, object data)
    {
        if (m_onDragDlg != null)
        {
            m_onDragDlg(evt, data);
        }
    }
    /// <summary>
    /// The drag visual starts hidden until a drag begins. The Animator is cached from the stack
    /// view, which has to be assigned before Awake runs.
    /// </summary>
    private void Awake()
    {
        if (m_dragObject != null)
        {
            m_dragObject.SetActive(false);
        }
        m_fullViewAnimator = m_cellFullViewOnStack.GetComponent<Animator>();
    }
    private void OnDestroy()
    {
        m_constantColors = null;
    }
    #endregion
}
