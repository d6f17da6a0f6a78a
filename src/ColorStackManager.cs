/*
 * Builds and lays out one color stack per visible palette color, skipping the empty color, and
 * keeps the stacks in step with the grid. Stack indices are dense while palette indices are not,
 * so m_nPaletteIndexArray maps stack to palette and GetColorIndexFromColorPalette maps back. Stack
 * presses become color-change events for the HUD callback. Drag events from stacks pause stack
 * inputs on Start, restore them on End, and are then forwarded to the outer drag delegate. Init or
 * RestartGrid must run first, because they create the stack array the other methods index into.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class ColorStackManager : MonoBehaviour
{
    public enum HeightPosType
    {
        Height8,
        OtherHeight
    }

    /// <summary>
    /// Caps each stack's width when only a few stacks share the row.
    /// </summary>
    private const float MAX_STACK_WIDTH = 150.0f;
    #region Fields
    [SerializeField] Sprite     m_spriteSeparator;
    [SerializeField] ColorStack m_colorStackPrefab;
    [SerializeField] RectTransform  m_colorStacksRoot;
    [SerializeField] Image          m_background;

    /// <summary>
    /// Indexed by HeightPosType, so it needs at least two entries.
    /// </summary>
    [SerializeField] float[]        m_fHeightPosArray;
 
    ColorStack[]        m_colorStackArray;
    Image[]             m_imgSeparators;

    HUD.OnHudEvents     m_onChangeColorCbk;
    HUD.OnDragEvents    m_onDragDlg;

    int             m_nSelectedStack;
    int             m_nPaletteColorCount;
    int             m_nButtonColorCount;
    /// <summary>
    /// Palette color index for each stack, filled in InitStacks.
    /// </summary>
    int[]           m_nPaletteIndexArray;

    /// <summary>
    /// Bit i set means stack i was disabled by the last drag start.
    /// </summary>
    int             m_xPausedStackFlag;

    public RectTransform rtStacks { get { return m_colorStacksRoot; } }
    #endregion

    #region Public Methods
    /// <summary>
    /// Sizes the mapping from the visible color count, builds the stacks and clears the selection
    /// with -1. It then hides the whole manager, so the manager has to be activated elsewhere to be
    /// seen.
    /// </summary>
    public void Init(GridModel grid, Palette palette, ConstantColorPalette constantColors, HUD.OnHudEvents cbk = null)
    {
        m_onChangeColorCbk = cbk;
        m_nPaletteColorCount = palette.GetColorCount();
        m_nButtonColorCount = palette.GetVisibleColorCount();
        m_nPaletteIndexArray = new int[m_nButtonColorCount];
        if (m_background != null)
        {
            m_background.gameObject.SetActive(true);
        }
        InitStacks(grid, palette, constantColors);
        SelectStack(-1);
        gameObject.SetActive(false);
    }

    public Transform GetStackTransform()
    {
        if (m_colorStacksRoot != null)
        {
            return m_colorStacksRoot.transform;
        }
        return transform;
    }
    /// <summary>
    /// Returns null outside the stack range instead of throwing.
    /// </summary>
    public Transform GetStackTransform(int nNumStack)
    {
        if (nNumStack >= 0 && nNumStack < m_colorStackArray.Length)
        {
            return m_colorStackArray[nNumStack].transform;
        }
        return null;
    }

    /// <summary>
    /// Rebuilds all stacks for a new grid and selects the first one, whereas Init selects none.
    /// </summary>
    public void RestartGrid(GridModel grid, Palette palette, ConstantColorPalette constantColors)
    {
        DestroyStacks();
        InitStacks(grid, palette, constantColors);
        SelectStack(0);
    }
    public void Restart()
    {
        for (int i = 0; i < m_nPaletteColorCount; i++)
        {
            m_colorStackArray[i].Restart();
        }
        SelectStack(0);
    }
    /// <summary>
    /// Highlights only the stack at nId; -1 or any index outside the array leaves every stack
    /// unselected.
    /// </summary>
    public void SelectStack(int nId, bool bLast = false)
    {
        m_nSelectedStack = nId;
        int nNum = m_colorStackArray.Length;
        for (int i = 0; i < nNum; i++)
        {
            m_colorStackArray[i].SetSelected(i == nId);
        }
    }
    public void SetLastColorAnimation(bool bEnable)
    {
        m_colorStackArray[m_nSelectedStack].SetLastColorAnimation(bEnable);
    }
    /// <summary>
    /// Moves the selection only when the finished color's stack is the selected one. The next
    /// enabled stack after it is requested as a non-user change; nothing is sent when no stack is
    /// enabled.
    /// </summary>
    public void SetNumColorDone(int nNumColor, Vector3 v3Start, bool bChangeColor = true)
    {
        int nStackId = GetColorIndexFromColorPalette(nNumColor);
        if (bChangeColor)
        {
            if (m_nSelectedStack == nStackId)
            {
                int nNextId = GetFirstFreeStack(nStackId);
                ColorChangeRequested(nNextId, false);
            }
        }
    }
    public void SelectColor(int nColorId)
    {
        int nStackId = GetColorIndexFromColorPalette(nColorId);
        SelectStack(nStackId);
    }

    public void UpdateColorCount(int nColorId, int nAdd)
    {
        int nStackId = GetColorIndexFromColorPalette(nColorId);
        if (m_colorStackArray != null)
        {
            m_colorStackArray[nStackId].Add(nAdd);
        }
    }
    /// <summary>
    /// A color with no stack maps to -1 and is ignored here, so no animation plays for it.
    /// </summary>
    public void PlayTileAnimation(int nColorId, ColorStack.TileAnimationData[] array, Action<int, byte, ColorStackMagnet> dlg, Action<int, byte, ColorStackMagnet> cancelDlg, ColorStack.CheckValidTileOnEndAnimation checkValidDlg, float fDelayBetweenTile = 0.05f)
    {
        int nStackId = GetColorIndexFromColorPalette(nColorId);
        if (m_colorStackArray != null && nStackId >= 0 && nStackId < m_colorStackArray.Length)
        {
            m_colorStackArray[nStackId].PlayAnimation(array, dlg, cancelDlg, checkValidDlg, fDelayBetweenTile);
        }
    }

    public void SetDragDlg(HUD.OnDragEvents dlg)
    {
        m_onDragDlg = dlg;
    }

    /// <summary>
    /// Counts removed cells per grid color, then adds each non-zero count to that color's stack in
    /// one call. Removed cells with colors 2, 2 and 5 give colorArray[2] = 2 and colorArray[5] = 1,
    /// so two Add calls are made.
    /// </summary>
    public void UpdateStackCount(GridModel grid, List<int> removedCelList)
    {
        int nNum = grid.nColorCount;
        int[] colorArray = new int[nNum];
        for (int i = 0; i < nNum; i++)
        {
            colorArray[i] = 0;
        }
        for (int i = 0; i < removedCelList.Count; i++)
        {
            CellModel cellModel = grid.cellArray.GetCellModel(removedCelList[i]);
            colorArray[cellModel.colorIndex]++;
        }

        for (int color = 0; color < colorArray.Length; color++)
        {
            if (colorArray[color] != 0)
            {
                int nStackId = GetColorIndexFromColorPalette(color);
                m_colorStackArray[nStackId].Add(colorArray[color]);
            }
        }
    }
    public void UpdateStackCount(GridModel grid)
    {
        for (int i = 0; i < m_nPaletteIndexArray.Length; i++)
        {
            m_colorStackArray[i].SetValue(grid.cellArray.GetUndrawColorCount((byte)i));
        }
    }
    /// <summary>
    /// Returns the stack's world position, or Vector3.zero outside the range.
    /// </summary>
    public Vector3 GetFingerPos(int nNumStack)
    {
        if (nNumStack >= 0 && nNumStack < m_colorStackArray.Length)
        {
            return m_colorStackArray[nNumStack].transform.position;
        }
        return Vector3.zero;
    }
    public ColorStackMagnet InstantiateFakeStackMagnet(int nNumStack)
    {
        if (nNumStack >= 0 && nNumStack < m_colorStackArray.Length)
        {
            return m_colorStackArray[nNumStack].GetFakeMagnet();
        }
        return null;
    }
    /// <summary>
    /// nVisibles is read as decimal digits, with the last digit for the last stack. With three
    /// stacks, 101 shows stacks 0 and 2 and hides stack 1. Only a digit of exactly 1 means visible,
    /// and missing leading digits count as 0.
    /// </summary>
    public void SetVisibleStacks(int nVisibles)
    {
        int nNumStack = m_colorStackArray.Length;
        bool[] bIsStackVisible = new bool[nNumStack];
        int nVisibleCount = 0;
        bool[] bWillBeVisibles = new bool[nNumStack];
        int nWillBeVisibleCount = 0;

        for (int i = nNumStack - 1; i >= 0; i--)
        {
            bool bNewVisibility = (nVisibles % 10 == 1);
            nVisibles /= 10;

            bIsStackVisible[i] = m_colorStackArray[i].isVisible;
            bWillBeVisibles[i] = bNewVisibility;

            if (bIsStackVisible[i]) { nVisibleCount++; }
            if (bWillBeVisibles[i]) { nWillBeVisibleCount++; }
        }

        float[] positions;
        float[] widths;
        Vector3 tmp;
        // Slots are laid out for the stacks that will be visible, not the current ones.
        GetStackPositions(nWillBeVisibleCount, out positions, out widths, out tmp);

        if (m_imgSeparators != null)
        {
            for (int i = 0; i < m_imgSeparators.Length; i++)
            {
                // n visible stacks need n - 1 separators; the first ones are kept and the rest
                // hidden.
                m_imgSeparators[i].gameObject.SetActive(i < nWillBeVisibleCount - 1);
            }
        }

        // Slots are handed out from the rightmost, matching the backward walk, so visible stacks
        // keep their left-to-right order. With 101, stack 2 takes slot 1 and stack 0 takes slot 0.
        int indexForPositions = positions.Length - 1;

        for (int i = nNumStack - 1; i >= 0; i--)
        {
            // Stack will become visible
            if(bIsStackVisible[i] == false && bWillBeVisibles[i])
            {
                // A stack entering view slides in from 500 units to the right of its slot.
                PlayStackIntroAnim(i, positions[indexForPositions]);
                indexForPositions--;
            }
            else if (bIsStackVisible[i] && bWillBeVisibles[i])
            {
                // A stack staying visible slides from its current x to its new slot. A stack being
                // hidden takes no slot and gets no animation.
                PlayStackMoveAnim(i, m_colorStackArray[i].gameObject.transform.localPosition.x, positions[indexForPositions]);
                indexForPositions--;
            }

            m_colorStackArray[i].SetVisible(bWillBeVisibles[i]);
        }
    }

    /// <summary>
    /// Any index past the end counts as hidden.
    /// </summary>
    public bool IsStackVisible(int nStackId)
    {
        if (nStackId < m_colorStackArray.Length)
        {
            return m_colorStackArray[nStackId].isVisible;
        }
        return false;
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Instantiates the stack prefab for each palette color except the empty one. nStackId advances
    /// only for created stacks, so each palette index after the empty color lands on a stack one
    /// lower.
    /// </summary>
    private void InitStacks(GridModel grid, Palette palette, ConstantColorPalette constantPalette)
    {
        DestroyStacks();

        int nColorNum = palette.GetVisibleColorCount();
        m_colorStackArray = new ColorStack[nColorNum];
        if (m_spriteSeparator != null)
        {
            m_imgSeparators = new Image[nColorNum - 1];
        }

        float[] positions;
        float[] widths;
        Vector3 v3CenterPos;
        GetStackPositions(nColorNum, out positions, out widths, out v3CenterPos);

        int nStackId = 0;

        int nStackBiggestDimension = (Mathf.Max((int)grid.nGridWidth, (int)grid.nGridHeight));
        // A grid whose larger side is 8 uses the Height8 entry; any other size uses OtherHeight.
        float halfHeight = nStackBiggestDimension == 8 ? m_fHeightPosArray[(int)HeightPosType.Height8] : m_fHeightPosArray[(int)HeightPosType.OtherHeight];

        for (int i = 0; i < m_nPaletteColorCount; i++)
        {
            if (i == GameConstants.COLOR_EMPTY)
            {
                continue;
            }
            m_colorStackArray[nStackId] = Instantiate(m_colorStackPrefab);
            m_colorStackArray[nStackId].gameObject.layer = gameObject.layer;
            m_colorStackArray[nStackId].transform.SetParent(m_colorStacksRoot);
            // Each stack starts from the grid's undrawn and dead cell counts for its palette
            // color, and reports presses and drags back to this manager.
            m_colorStackArray[nStackId].Init(nStackId, m_nPaletteColorCount, positions[nStackId], widths[nStackId], palette.GetColor(i), constantPalette, halfHeight,
                            grid.cellArray.GetUndrawColorCount((byte)i), grid.cellArray.GetColorDeathCellCount((byte)i),
                            OnStackPress, OnDragEvent,
                            GameSingleton.instance.context.bAllowTileDrag, v3CenterPos);
            
            
            m_nPaletteIndexArray[nStackId] = i;

            // Each separator is a child of its stack, drawn first among its siblings, placed
            // halfway between this stack and the previous one and lowered by 8.
            if (i > 0 && m_spriteSeparator != null)
            {
                GameObject go = new GameObject();
                Image img = go.AddComponent<Image>();
                img.raycastTarget = false;
                img.material = lwAssetHolder.GetArrayAssetElement<Material>("UIMaterials", 1);
                img.sprite = m_spriteSeparator;
                img.SetNativeSize();

                RectTransform rtSeparator = img.rectTransform;
                lwTools.SetParent(rtSeparator, m_colorStackArray[nStackId].transform, Vector2.zero, Vector3.one);
                rtSeparator.SetAsFirstSibling();
                rtSeparator.position = (m_colorStackArray[nStackId].transform.position + m_colorStackArray[nStackId - 1].transform.position) * 0.5f;
                rtSeparator.anchoredPosition += new Vector2(0.0f, -8.0f);

                m_imgSeparators[nStackId - 1] = img;
            }
            nStackId++;
        }
    }
    /// <summary>
    /// Start and End bracket a drag. The return value comes from the outer delegate, or is false
    /// when there is none.
    /// </summary>
    private bool OnDragEvent(HUD.DragEvents evt, object data)
    {
        switch (evt)
        {
            case HUD.DragEvents.Start:
                PauseStacksInputs();
                break;

            case HUD.DragEvents.End:
                ResumeStacksInputs();
                break;
        }
        if (m_onDragDlg != null)
        {
            return m_onDragDlg(evt, data);
        }
        return false;
    }
    private void OnDestroy()
    {
        DestroyStacks();

        m_colorStackPrefab  = null;

        m_onChangeColorCbk  = null;
        m_onDragDlg         = null;
    }
    /// <summary>
    /// Leaves both arrays null, so a second call does nothing.
    /// </summary>
    private void DestroyStacks()
    {
        if (m_colorStackArray != null)
        {
            for (int i = 0; i < m_colorStackArray.Length; i++)
            {
                if (m_colorStackArray[i] != null)
                {
                    Destroy(m_colorStackArray[i].gameObject);
                    m_colorStackArray[i] = null;
                }
            }
            m_colorStackArray = null;
        }

        if (m_imgSeparators != null)
        {
            for (int i = 0; i < m_imgSeparators.Length; i++)
            {
                Destroy(m_imgSeparators[i].gameObject);
            }
            m_imgSeparators = null;
        }
    }
    /// <summary>
    /// Re-enables only the stacks the last pause disabled, so stacks that were already disabled
    /// before the drag stay that way. The mask keeps one bit per stack in an int, which covers at
    /// most 32 stacks.
    /// </summary>
    private void ResumeStacksInputs()
    {
        if (m_xPausedStackFlag != 0)
        {
            for (int i = 0; i < m_colorStackArray.Length; i++)
            {
                if ((m_xPausedStackFlag & (1 << i)) != 0)
                {
                    m_colorStackArray[i].Enable(true);
                }
            }
        }
    }
    /// <summary>
    /// A stack is recorded only when Enable(false) returns true for it.
    /// </summary>
    private void PauseStacksInputs()
    {
        m_xPausedStackFlag = 0;
        for (int i = 0; i < m_colorStackArray.Length; i++)
        {
            if (m_colorStackArray[i].Enable(false))
            {
                m_xPausedStackFlag |= (1 << i);
            }
        }
    }
    private void OnPaletteChange(int nIndex, Color color)
    {
        m_colorStackArray[nIndex].ChangeColor(color);
    }
    /// <summary>
    /// Linear search over the stack mapping; returns -1 when the palette color has no stack.
    /// </summary>
    private int GetColorIndexFromColorPalette(int nNumColor)
    {
        for (int i = 0; i < m_nButtonColorCount; i++)
        {
            if (m_nPaletteIndexArray[i] == nNumColor)
            {
                return i;
            }
        }
        return -1;
    }
    /// <summary>
    /// Searches the other stacks first, wraps around and checks nStart last. With 4 stacks and
    /// nStart 2, the order is 3, 0, 1, 2. Returns -1 when no stack is enabled.
    /// </summary>
    private int GetFirstFreeStack(int nStart)
    {
        int nNum = m_colorStackArray.Length;
        for (int i = 0; i < nNum; i++)
        {
            int nId = (nStart + i + 1) % nNum;
            if (m_colorStackArray[nId].IsEnable())
            {
                return nId;
            }
        }
        return -1;
    }

    /// <summary>
    /// Pressing the already selected stack sends nothing.
    /// </summary>
    private void OnStackPress(int nId)
    {
        if (nId != m_nSelectedStack)
        {
            ColorChangeRequested(nId, true);
        }
    }
    /// <summary>
    /// Sends the stack's palette color, not its stack index, together with the user flag. An id of
    /// -1 or a missing callback sends nothing.
    /// </summary>
    private void ColorChangeRequested(int nId, bool bRequestedByUser)
    {
        if( m_onChangeColorCbk != null && nId != -1 )
        {
            ClassicHUD.ColorEventData data = new ClassicHUD.ColorEventData();
            data.color = (byte)m_nPaletteIndexArray[nId];
            data.userRequest = bRequestedByUser;
            m_onChangeColorCbk(HUD.Events.Color, data);
        }
    }

    private void PlayStackIntroAnim(int nStackId, float targetPosition)
    {
        PlayStackMoveAnim(nStackId, targetPosition + 500.0f, targetPosition);
    }

    /// <summary>
    /// Keeps y and z, jumps to the start x at once, then lets an lwEffectMove carry the stack to
    /// the target x over 0.2 seconds.
    /// </summary>
    private void PlayStackMoveAnim(int nStackId, float startPosition, float targetPosition)
    {
        ColorStack stack = m_colorStackArray[nStackId];
        if (stack != null)
        {
            GameObject stackGO = stack.gameObject;

            Transform stackGOTransform = stackGO.transform;

            Vector3 destinationPosition = stackGOTransform.localPosition;
            destinationPosition.x = targetPosition;

            Vector3 sourcePosition = stackGOTransform.localPosition;
            sourcePosition.x = startPosition;
            stackGOTransform.localPosition = sourcePosition;

            lwEffectMgr goMgr = lwEffectMgr.GetGameObjectEffectMng(stackGO);

            lwEffectMove effectMove = new lwEffectMove();
            effectMove.InitWithTime(sourcePosition, destinationPosition, 0.2f, false, true);
            goMgr.AddEffect(effectMove);
        }
    }

    /// <summary>
    /// Stacks sit one width plus a half-width gap apart, and the row is centered on zero. With a
    /// 600-wide rect and 4 stacks, the width is 100, the gap 50 and the total 550, giving positions
    /// -225, -75, 75 and 225. A count of 0 gives empty arrays.
    /// </summary>
    private void GetStackPositions(int stackCount, out float[] stackPositions, out float[] stackWidths, out Vector3 v3CenterPos)
    {
        // Get GO Rect
        RectTransform rt = gameObject.GetComponent<RectTransform>();
        // The center is in world space: the rect's position plus its local rect center.
        v3CenterPos = rt.position + (Vector3)(rt.rect.center);

        stackPositions = new float[stackCount];
        stackWidths = new float[stackCount];

        float fPart = stackCount * 1.5f;
        float fStackWidth = Mathf.Min(rt.sizeDelta.x / fPart, MAX_STACK_WIDTH);
        float fSpace = fStackWidth / 2.0f;

        float fTotalWidth =  fStackWidth * stackCount + fSpace * (stackCount - 1);
        float fPos = -fTotalWidth / 2.0f + fSpace;

        for (int i = 0; i < stackCount; i++)
        {
            stackPositions[i] = fPos;
            stackWidths[i] = fStackWidth;
            fPos += fStackWidth + fSpace;
        }
    }

    #endregion
}
