/*
 * Drives the HUD tile stack for one color. m_nCount tracks tiles left against a floor,
 * m_nEndCount. A ColorStackMagnet is shown while tiles remain above the floor, and a tilde object
 * once the count reaches it. Every count change goes through UpdateValue, which sets the button
 * state, rebuilds or keeps the magnet, and then lets UpdateMagnetAndTilde set what is visible.
 * Tiles leave the stack either by a drag through OnDragEvent, which forwards to the HUD drag
 * delegate, or by PlayTileAnimationRoutine, which sends the magnet to cells one tile at a time.
 * m_bAllowTileDrag chooses between a fresh magnet per tile and one magnet that is kept.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ColorStack : MonoBehaviour
{
    public enum ColorStackSize
    {
        zero,
        one,
        two,
        three,

        Count,
    }

    public enum ColorStackShape
    {
        Left,
        Center,
        Right,

        Count,
    }

    public delegate bool CheckValidTileOnEndAnimation(int nCellId, byte nColorId);
    public delegate int ComputeValueDlg(byte nColor);

    [SerializeField] GameObject         m_goTilde;
    [SerializeField] CellFullView       m_tildeCell;
    [SerializeField] Image[]            m_tildeImagesToTeint;
    [SerializeField] Button             m_button;
    [SerializeField] ColorStackMagnet   m_magnetPrefab;
    [SerializeField] GameObject         m_lastColorFx;
    [SerializeField] float              m_fDelayToShowTilde = 0.5f;

    /// <summary>
    /// When true, UpdateValue destroys and rebuilds the magnet on each call, and the animation
    /// hands off the magnet after each tile. When false, a magnet is only created while none
    /// exists.
    /// </summary>
    bool                    m_bAllowTileDrag = true;

    /// <summary>
    /// Latches: SetLastColorAnimation can set it to true but never back to false.
    /// </summary>
    bool                    m_bIsLastColor = false;

    bool                    m_bIsVisible;
    int                     m_nId;
    int                     m_nCount;
    int                     m_nStartCount;
    /// <summary>
    /// m_nEndCount is the count at which the stack counts as finished for enabling and tilde
    /// display; m_nStartCount is the value Restart restores.
    /// </summary>
    int                     m_nEndCount;

    System.Action<int>      m_onPressDlg;
    HUD.OnDragEvents        m_onDragDlg;

    ColorStackMagnet        m_magnet;
    ColorStackMagnet        m_topMagnet;
    ColorStackMagnet        m_draggedMagnet;
    Color                   m_color;
    float                   m_fStackWidth;
    bool                    m_bSelected;

    ConstantColorPalette    m_constantColors;
    Vector3                 m_v3StacksCenter;

    public bool isSelected
    {
        get { return m_bSelected;}
    }

    public bool isVisible
    {
        get { return m_bIsVisible;}
    }

    public int nTileLeftCount
    {
        get { return m_nCount; }
        private set
        {
            m_nCount = value;
        }
    }

    public Vector3 vMagnetPos
    {
        get { return m_magnet.transform.position;}
    }
    
    public void Init(   int nId, int nColorCount, float fPosX, float fWidth, Color color, ConstantColorPalette constantColors, 
                        float fPosY, int nCount, int nEndCount, System.Action<int> OnPressDlg, HUD.OnDragEvents dragDlg, bool bAllowTileDrag, Vector3 v3StacksCenter)
    {
        m_constantColors = constantColors;

        m_bAllowTileDrag = bAllowTileDrag;

        gameObject.transform.localPosition = Vector3.zero;

        RectTransform goRect    = gameObject.GetComponent<RectTransform>();
        goRect.anchoredPosition = new Vector2(fPosX, fPosY);
        goRect.localScale       = Vector3.one;
        goRect.sizeDelta        = new Vector2(fWidth, fWidth);

        m_color                 = color;
        m_fStackWidth           = fWidth;
        m_onPressDlg            = OnPressDlg;
        m_onDragDlg             = dragDlg;
        m_nId                   = nId;

        m_v3StacksCenter        = v3StacksCenter;

        m_nStartCount           = nCount;
        nTileLeftCount          = nCount;
        m_nEndCount             = nEndCount;

        m_tildeCell.SetColorTile(constantColors.GetColorTile(color));

        SetLastColorAnimation(false);
        
        m_bIsVisible            = true;

        // Builds the first magnet when nCount > 0 and sets button and tilde state before the tilde
        // images are tinted.
        UpdateValue();
        
        for (int i = 0; i < m_tildeImagesToTeint.Length; ++i)
        {
            m_tildeImagesToTeint[i].color = color;
        }
    }

    public void Restart()
    {
        nTileLeftCount = m_nStartCount;

        DestroyMagnet();

        UpdateValue();
    }

    public bool IsEnable()
    {
        return (m_button != null) ? m_button.interactable : false;
    }

    public bool Enable(bool bEnable)
    {
        // Returns false when the button already has the requested state. Otherwise it returns the
        // magnet's EnableInputs result, or true when there is no magnet.
        if (IsEnable() == bEnable)
        {
            return false;
        }

        if (m_button != null)
        {
            m_button.interactable = bEnable;
        }

        return (m_magnet != null) ? m_magnet.EnableInputs(bEnable) : true;
    }

    public void SetVisible(bool bVisible)
    {
        m_bIsVisible = bVisible;

        // Passes the number of tiles above the floor, so visibility and count are judged together.
        UpdateMagnetAndTilde(m_nCount - m_nEndCount);
    }

    public void OnPress()
    {
        if (m_onPressDlg != null)
        {
            m_onPressDlg(m_nId);
        }
    }

    public void Add(int nAdd)
    {
        nTileLeftCount += nAdd;

        UpdateValue();
    }

    public void SetValue(int nCount)
    {
        nTileLeftCount = nCount;

        UpdateValue();
    }

    public void SetSelected(bool bSelected)
    {
        m_bSelected = bSelected;

        if (m_magnet != null)
        {
            m_magnet.SetSelected(bSelected);
        }
    }

    public void UpdateValue()
    {
        int nCount  = m_nCount;
        // The button stays enabled only above the floor. With m_nCount 1 and m_nEndCount 1, the
        // button is disabled and UpdateMagnetAndTilde gets 0, so the tilde takes over even if a
        // magnet exists.
        Enable(nCount > m_nEndCount);

        // Destroys the magnet when drag is allowed, since a fresh one is built below, or when the
        // stack is empty with no tilde delay. Otherwise the magnet is kept so the delayed tilde
        // switch can hide it.
        if (m_bAllowTileDrag || (nCount == 0 && m_fDelayToShowTilde == 0f))
        {   // we destroy the magnet right away
            DestroyMagnet();
        }

        // Without drag, a magnet is only created while none exists, so repeated calls reuse the
        // same one.
        if (m_bAllowTileDrag || m_magnet == null)
        {
            if(nCount > 0)
                CreateMagnet();
        }
        
        UpdateMagnetAndTilde(nCount - m_nEndCount);
    }

    public void DestroyMagnet()
    {
        if (m_magnet != null)
        {
            Destroy(m_magnet.gameObject);
            m_magnet = null;
        }
    }

    public void DestroyTopMagnet()
    {
        if (m_topMagnet != null)
        {
            Destroy(m_topMagnet.gameObject);
            m_topMagnet = null;
        }
    }

    public ColorStackMagnet GetFakeMagnet()
    {
        // Returns a non-interactive magnet that no field of this class keeps; the caller owns it.
        return InstantiateMagnet(false, 0);
    }

    public void CreateMagnet()
    {
        m_magnet = InstantiateMagnet(true, 1);
        m_magnet.SetSelected(m_bSelected);

        if (!IsEnable())
        {
            m_magnet.EnableInputs(false);
        }

        AttachLastColorOnMagnet();
    }

    public void CreateTopMagnet()
    {
        if (m_topMagnet == null)
        {
            // Created only once until DestroyTopMagnet; it is never selectable and never receives
            // input.
            m_topMagnet = InstantiateMagnet(true, 0);
            m_topMagnet.EnableInputs(false);
            m_topMagnet.SetSelected(false);
        }
    }

    public struct TileAnimationData
    {
        public Vector3  vPos;
        public int      nCellId;
        public byte     nColorId;
        public bool     bDestroy;
    }

    private ColorStackMagnet InstantiateMagnet(bool bInteractable, int nSizeOffset = 0)
    {
        RectTransform myRect        = gameObject.GetComponent<RectTransform>();

        ColorStackMagnet magnet     = Instantiate(m_magnetPrefab);
        lwTools.SetParent(magnet.GetComponent<RectTransform>(), myRect, Vector2.zero, Vector3.one);

        magnet.transform.SetParent(transform);
        float fYBorderOffset        = 0.0f;
        // With fYBorderOffset 0 this equals the stack's own height; a sizeDelta.y of 80 gives (40
        // + 0) * 2 = 80.
        float fSize                 = (myRect.sizeDelta.y * 0.5f + fYBorderOffset) * 2; 
        float fSizeRatio            = 1;

        magnet.Init(m_nId, m_color, m_fStackWidth * fSizeRatio, fSize * fSizeRatio, m_constantColors, m_bAllowTileDrag, m_v3StacksCenter);

        if (bInteractable)
        {
            // Only interactable magnets send drag events back to OnDragEvent; the button's enabled
            // state still decides whether their input is on.
            magnet.SetDragDlg(OnDragEvent);

            if (!IsEnable())
            {
                magnet.EnableInputs(false);
            }
        }
        else
        {
            magnet.EnableInputs(false);
        }

        return magnet;
    }

    public void PlayAnimation(TileAnimationData[] array, System.Action<int, byte, ColorStackMagnet> dlg, System.Action<int, byte, ColorStackMagnet> cancelDlg,
                                ColorStack.CheckValidTileOnEndAnimation checkValidDlg, float fDelayBetweeenTile = 0.05f)
    {
        // Coroutines need an active object, so a hidden stack plays nothing and fires no
        // callbacks.
        if (gameObject.activeInHierarchy == false || gameObject.activeSelf == false)
            return;

        StartCoroutine(PlayTileAnimationRoutine(array, dlg, cancelDlg, checkValidDlg, fDelayBetweeenTile));
    }

    private IEnumerator PlayTileAnimationRoutine(TileAnimationData[] array, System.Action<int, byte, ColorStackMagnet> dlg, System.Action<int, byte, ColorStackMagnet> cancelDlg,
                                                 ColorStack.CheckValidTileOnEndAnimation checkValidDlg, float fDelayBetweenTile = 0.05f)
    {
        float fMoveDuration = 0.0f;
        for (int i = 0; i < array.Length; ++i)
        {
            // The draw sound cycles through eight variants by tile index.
            lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayIngameCellDraw(i % 8);
            bool bDestroy = array[i].bDestroy;
            if (m_magnet != null)
            {
                // Tiles marked bDestroy end with cancelDlg and the others with dlg; each move is
                // started with duration 0.
                System.Action<int, byte, ColorStackMagnet> endMoveDlg = bDestroy ? cancelDlg : dlg;
                m_magnet.MoveAnimation(array[i].vPos, endMoveDlg, array[i].nCellId, array[i].nColorId, bDestroy, fMoveDuration);
            }

            if (m_bAllowTileDrag)
            {
                // The moved magnet is let go to finish its own animation; a replacement is only
                // built by a later UpdateValue.
                m_magnet = null;
            }

            if (bDestroy)
            {
                // Only bDestroy tiles lower the count, and only when checkValidDlg is absent or
                // approves the cell and color.
                if (checkValidDlg == null || checkValidDlg(array[i].nCellId, array[i].nColorId))
                {
                    nTileLeftCount--;
                    UpdateValue();
                }
            }

            if (fDelayBetweenTile > 0.0f)
            {
                // With a zero delay the whole loop runs within a single frame.
                yield return new WaitForSeconds(fDelayBetweenTile);
            }            
        }
    }

    public void SetLastColorAnimation(bool bPlay)
    {
        if (!m_bIsLastColor)
        {
            m_bIsLastColor     = bPlay;            
        }

        if (m_lastColorFx != null)
        {
            m_lastColorFx.SetActive(bPlay);
            AttachLastColorOnMagnet();
        }
    }

    public void AttachLastColorOnMagnet(ColorStackMagnet magnet = null)
    {
        if (magnet == null)
        {
            magnet      = m_magnet;
        }

        if (m_bIsLastColor && m_lastColorFx != null && (magnet != null))
        {
            // Copies the magnet's transform so the effect sits on it; nothing moves unless the
            // last-color flag is set and a magnet exists.
            m_lastColorFx.transform.position        = magnet.transform.position;
            m_lastColorFx.transform.localScale      = magnet.transform.localScale;
            m_lastColorFx.transform.localRotation   = magnet.transform.localRotation;
        }
    }

    public void ChangeColor(Color color)
    {
        m_color = color;

        if (m_magnet != null)
        {
            m_magnet.ChangeColor(color);
        }
    }
    
    bool OnDragEvent(HUD.DragEvents evt, object data)
    {
        bool bIsTileSelected = false;

        // Select works even when dragging is not allowed, and always reports true.
        if (evt == HUD.DragEvents.Select)
        {
            OnPress();
            return true;
        }

        if (!m_bAllowTileDrag)
        {
            return false;
        }

        if (evt == HUD.DragEvents.Start)
        {
            // The magnet leaves with the pointer, and UpdateValue then builds a new one in the
            // stack for the next tile, since drag is allowed on this path.
            m_draggedMagnet = m_magnet;
            m_magnet        = null;

			Debug.Log ("HUD.DragEvents.Start - m_magnet = null;");

            UpdateValue();
        }

        if (evt == HUD.DragEvents.Drag)
        {
            AttachLastColorOnMagnet(m_draggedMagnet);
        }

        if (m_onDragDlg != null)
        {
            bIsTileSelected = m_onDragDlg(evt, data);
        }

        if (evt == HUD.DragEvents.End)
        {
            m_draggedMagnet = null;

            if (bIsTileSelected)
            {
                // The count drops only when the HUD delegate reports a tile selected at the end of
                // the drag.
                nTileLeftCount--;
            }

            UpdateValue();
        }

        return bIsTileSelected;
    }

    private void UpdateMagnetAndTilde(int nCount)
    {
        // nCount here is the number of tiles above the floor, not the raw m_nCount.
        bool bShowMagnet    = (nCount > 0)      && (m_magnet != null)   && m_bIsVisible;
        bool bShowTilde     = (nCount == 0)                             && m_bIsVisible;

        // on attend avec les magnets ce qui permet de faire jolie la transition vers les stacks
        if (bShowTilde && m_fDelayToShowTilde > 0.0f)
        {
            SetLastColorAnimation(false);

            StartCoroutine(SelreniaTools.Delay(m_fDelayToShowTilde, () =>
            {
                // Checks again after the delay because the count or visibility may have changed; a
                // tile added back during the wait keeps the tilde hidden.
                if (m_nCount - m_nEndCount != 0 || !m_bIsVisible)
                {
                    return;
                }

                if (m_magnet != null)
                {
                    m_magnet.gameObject.SetActive(false);
                }

                m_goTilde.SetActive(true);

            }));
        }
        else
        {
            if (m_magnet != null)
            {
                m_magnet.gameObject.SetActive(bShowMagnet);
            }

            m_goTilde.SetActive(bShowTilde);
        }
    }

    private void OnDestroy()
    {
        m_constantColors    = null;
    }
}
