/*
 * Drives the on-screen view of one grid cell in a Unity UI canvas. It places the cell and shows
 * one visual state at a time from parallel object and image arrays indexed by CellViewState. It
 * also owns the cell's extra visuals: bonus points, power-ups, glow, and special-state objects
 * such as ice, chained bombs, countdown bombs, holes and freeze generators. Init builds the cell
 * from its model. InitSplitElements moves sub-roots into shared per-element layers,
 * RegroupElements returns them, and PoolObject resets everything before handing the object back to
 * the pool. When a special state is removed, the cell may record waiting data that
 * OnNeighbourgComing later resolves, and coroutines run the bump, wave, grey-fade, explosion and
 * draw-offset animations.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CellView : BaseView<CellModel> {
    // Inspector
    [SerializeField] private BonusMaxAlphaByState m_fBonusMaxAlphaByStateArray;
    public enum CellAnim {
        IDLE,
        APPEAR,
        TOUCH,
        RANDOM,
        Count
    }

    /// <summary>
    /// Each value doubles as an index into m_stateObjectArray and m_stateImageArray. Count means no
    /// state yet, and SetState always re-applies it.
    /// </summary>
    public enum CellViewState {
        SELECTED,
        DRAWN,
        LOCKED,
        CROSS,
        EMPTY,
        HOLE,
        POWER_UP_TARGET,
        Count
    }

    /// <summary>
    /// Indexes m_cvoSplitElemRoots and both parent arrays. Remind is the one element placed
    /// straight into its layer parent rather than into a per-cell copy.
    /// </summary>
    public enum SplitElem {
        Bkg, Draw,
        Bonus, Power,
        Brick,
        Grey, Remind,
        Count
    }

    /// <summary>
    /// These concrete non-generic subclasses give the inspector a serializable type for each
    /// enum-indexed array.
    /// </summary>
    [Serializable]
    private class BonusMaxAlphaByState : lwEnumArray<CellViewState, float> {}

    [Serializable]
    private class OptimizerByElem : lwEnumArray<SplitElem, CellViewOptimizer> {}

    // Components
    public Image m_background;
    public Image m_bkgIcon;
    /// <summary>
    /// Parallel to m_stateImageArray: SetState loops over the image array's length and indexes this
    /// array the same way, so it must be at least as long. Element 0 carries the bump effect, and
    /// the DRAWN element's transform gets the random draw offset.
    /// </summary>
    public GameObject[] m_stateObjectArray;
    /// <summary>
    /// Parent of the instantiated special-state prefab; bomb and countdown views are also
    /// initialised against it in Start.
    /// </summary>
    [SerializeField] private Transform m_specialObjectRootTransform;
    public Image[] m_stateImageArray;
    public GameObject m_gofirstCellRoot;
    public Image m_firstCellImage;
    public Image m_otherColorImage;
    /// <summary>
    /// Parent of instantiated bonus prefabs; Awake gives it a fixed-rotation component.
    /// </summary>
    [SerializeField] private RectTransform m_pointsCellRootTransform;
    [SerializeField] private RectTransform m_rtPowerUp;
    [SerializeField] private RectTransform m_patternRootTransform;
    [SerializeField] private RectTransform m_shapeRootTransform;
    public Animator m_animator;
    public CellFullView m_fullView;
    /// <summary>
    /// Counter-rotated by UpdatePowerText so the power-up text stays readable when the grid turns.
    /// </summary>
    [SerializeField] private Transform m_trPowerUpText;
    /// <summary>
    /// Per-element optimiser roots that SplitElements and RegroupElements reparent between the cell
    /// and the shared layers.
    /// </summary>
    [SerializeField] private OptimizerByElem m_cvoSplitElemRoots;

    // Runtime
    private CellViewState m_currentViewState = CellViewState.Count;
    private int m_nId = -1;
    /// <summary>
    /// Set while a countdown explosion plays; the explosion's completion callback clears it, and
    /// ExplodeCountdownRoutine polls it.
    /// </summary>
    private bool m_bIsSpecialStateAnimating;
    private GameObject m_goSpecial;
    private SpecialCellBomb m_bomb;
    private SpecialCellCountdown m_countdown;
    private SpecialCellIce m_ice;
    private PowerView m_powerView;
    private BonusCellView m_bonusCellView;
    /// <summary>
    /// Non-null while a removed special state is still waiting for a neighbour's animation;
    /// OnNeighbourgComing consumes it.
    /// </summary>
    private WaitingNeighbourgData m_waitingData;
    private CellFreezeGeneratorView m_cellFreezeGeneratorView;
    private CellGlowView m_cellGlowView;
    /// <summary>
    /// Shared by PlayWave and Bump, so only one of these animations runs at a time; a request made
    /// while one is running is ignored.
    /// </summary>
    private Coroutine m_animRoutine;
    /// <summary>
    /// Parents recorded by InitSplitElements, so RegroupElements can put each element back.
    /// </summary>
    private Transform[] m_trOriginalElemParents;
    /// <summary>
    /// Per-element destination parents: per-cell copies for most elements, the shared layer itself
    /// for Remind.
    /// </summary>
    private Transform[] m_trSplitedElemParents;
    /// <summary>
    /// Copied from the grid view in Init and handed to the optimisers whenever they are reparented.
    /// </summary>
    private Transform m_tCellsPool;

    /// <summary>
    /// Records which special state is waiting. For Bomb, m_nParam is a bitmask with bit n set for
    /// each BombLink n still to arrive; the other types use 0.
    /// </summary>
    public class WaitingNeighbourgData {
        public GameEnums.CellSpecialState m_waitingType;
        public int m_nParam;

        public WaitingNeighbourgData(GameEnums.CellSpecialState type, int nParam) {
            m_waitingType = type;
            m_nParam = nParam;
        }
    }

    // getters
    public int nId => m_nId;
    public PowerView powerView => m_powerView;
    public BonusCellView bonusCellView => m_bonusCellView;
    public GameObject goSpecial => m_goSpecial;
    public CellGlowView cellGlowView => m_cellGlowView;
    /// <summary>
    /// True only while an ice component is attached and reports itself alive.
    /// </summary>
    public bool bHasSpecialFreeze => m_ice != null && m_ice.bIsAlive;
    public SpecialCellCountdown specialCountdown => m_countdown;
    public CellViewState currentViewState => m_currentViewState;
    public RectTransform patternRootTransform => m_patternRootTransform;
    public RectTransform shapeRootTransform => m_shapeRootTransform;

    /// <summary>
    /// Sets the model before anything reads it, then parents the cell under the cell array without
    /// keeping world position. Both anchors are at Vector2.up, the top-left corner, so vPos is an
    /// offset from the parent's top-left.
    /// </summary>
    public void Init(CellArrayView cells, CellModel model, Palette palette, ConstantColorPalette constantColors, Vector2 vPos, Vector2 v2GridCenter, GridView gridView) {
        m_tCellsPool = gridView.m_tCellsPool;
        SetModel(model);
        RectTransform rectTr = transform as RectTransform;
        rectTr.SetParent(cells.transform, false);
        rectTr.anchorMin = Vector2.up;
        rectTr.anchorMax = Vector2.up;
        rectTr.anchoredPosition = vPos;
        rectTr.localScale = Vector3.one;

        // Background
        EnableBackground(true);

        // State
        Color color = palette.GetColor(model.colorIndex);
        // Only DrawnSameColor shows as DRAWN in the palette colour. Every other cell state becomes
        // HOLE or EMPTY in white.
        GameEnums.CellState cellState = model.GetCellState(model.colorIndex);
        switch (cellState) {
            case GameEnums.CellState.DrawnSameColor: {
                SetState(CellViewState.DRAWN, color);
            } break;
            default: {
                if (model.IsHole()) {
                    SetState(CellViewState.HOLE, Color.white);
                }
                else {
                    SetState(CellViewState.EMPTY, Color.white);
                }
            } break;
        }

        // Other color
        if (m_otherColorImage != null) {
            m_otherColorImage.color = SelreniaTools.GetOtherColorFilter(color);
        }

        // A ratio of 0 gives the background icon an alpha of 0.3, the lower bound used by
        // SetCompletionRatio.
        SetCompletionRatio(0.0f);

        // Full view
        int nFullviewColor = constantColors.GetColorIndex(color);
        // The full view is shown only when the cell has a colour index other than 255 and that
        // colour exists in the constant palette (a non-negative index); otherwise it is hidden.
        if (model.colorIndex != 255 && nFullviewColor >= 0) {
            EnableFullView(true);
            m_fullView.SetColorTile(constantColors.GetColorTile(color));
        }
        else {
            EnableFullView(false);
        }

        // Snaps the drawn-state object to a fresh random offset without animation.
        InitDrawTransform(false);

        m_nId = model.nId;
        // With previousState left at Count, a Freeze state is treated as a first initialisation.
        SetSpecialState(model.specialState, model.specialData);
    }

    /// <summary>
    /// trParents must hold one layer parent per SplitElem. The parent arrays are allocated once and
    /// reused, but each call creates new copy objects for the non-Remind elements.
    /// </summary>
    public void InitSplitElements(Transform[] trParents) {
        int nSplitElemsCount = (int)SplitElem.Count;

        // Set original parents
        if (m_trOriginalElemParents == null) {
            m_trOriginalElemParents = new Transform[nSplitElemsCount];
        }

        // Set splited parents
        if (m_trSplitedElemParents == null) {
            m_trSplitedElemParents = new Transform[nSplitElemsCount];
        }

        for (int nElem = 0; nElem < nSplitElemsCount; ++nElem) {
            if (m_cvoSplitElemRoots[nElem] != null) {
                // The parent is recorded before anything moves. Call this while the elements sit
                // under their own parents, otherwise RegroupElements would return them to the
                // split layer.
                m_trOriginalElemParents[nElem] = m_cvoSplitElemRoots[nElem].transform.parent;
                m_cvoSplitElemRoots[nElem].Init();
            }

            // Split elements
            if (nElem != (int)SplitElem.Remind) {
                // The copy mirrors the cell's RectTransform, so an element moved into it keeps the
                // same on-screen placement inside the shared layer.
                m_trSplitedElemParents[nElem] = CreateCopyOfRootCell("_" + (SplitElem)nElem, trParents[nElem]);
            }
            else {
                // Except reminds, off course!
                m_trSplitedElemParents[nElem] = trParents[nElem];
            }
        }

        // Moves every element into its split parent right away.
        SplitElements();
    }

    /// <summary>
    /// Reparents each present element into its split parent; InitSplitElements must have filled
    /// m_trSplitedElemParents first.
    /// </summary>
    public void SplitElements() {
        int nSplitElemsCount = (int)SplitElem.Count;

        for (int nElem = 0; nElem < nSplitElemsCount; ++nElem) {
            if (m_cvoSplitElemRoots[nElem] != null) {
                m_cvoSplitElemRoots[nElem].SetParent(m_trSplitedElemParents[nElem], m_tCellsPool);
            }
        }
    }

    /// <summary>
    /// Moves each element back to the parent recorded by InitSplitElements. Passing false hands
    /// null instead of the cells pool to the optimiser.
    /// </summary>
    public void RegroupElements(bool bUseCellsPool = true) {
        if (m_cvoSplitElemRoots != null) {
            int nSplitElemsCount = (int)SplitElem.Count;

            for (int nElem = 0; nElem < nSplitElemsCount; ++nElem) {
                if (m_cvoSplitElemRoots[nElem] != null) {
                    // Regroup in original parent
                    m_cvoSplitElemRoots[nElem].SetParent(m_trOriginalElemParents[nElem], bUseCellsPool ? m_tCellsPool : null);
                }
            }
        }
    }

    /// <summary>
    /// Returns the cell to a neutral look before the pool takes it back. State objects are hidden,
    /// images re-enabled, the locked image's alpha restored to 1 (the grey fade may have left it
    /// lower), and the bump, special, glow and bonus objects removed. The pool call comes last so
    /// the pool never holds a half-reset cell.
    /// </summary>
    public void PoolObject(PoolManager poolMgr) {
        ResetStateObjects();
        ResetImageObjects();
        ResetSplitOptimizers();
        EnableBackground(true);
        SetStateAlpha(CellViewState.LOCKED, 1.0f);
        ResetBumpEffect();
        DestroySpecialGo();
        ClearGlowView();
        DestroyBonusObject();
        EnableFullView(true);
        PoolGameObject(poolMgr);
    }

    /// <summary>
    /// Hides every state object; the next SetState call activates just the one it needs.
    /// </summary>
    private void ResetStateObjects() {
        // Init all state objects
        if (m_stateObjectArray != null) {
            for (int nState = 0; nState < m_stateObjectArray.Length; ++nState) {
                if (m_stateObjectArray[nState] != null) {
                    m_stateObjectArray[nState].SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Re-enables every state image so a later state can be shown.
    /// </summary>
    private void ResetImageObjects() {
        if (m_stateImageArray != null) {
            for (int nState = 0; nState < m_stateImageArray.Length; ++nState) {
                if (m_stateImageArray[nState] != null) {
                    m_stateImageArray[nState].enabled = true;
                }
            }
        }
    }

    public void EnableBackground(bool bEnable) {
        if (m_background != null) {
            m_background.enabled = bEnable;
        }
    }

    /// <summary>
    /// Removes any bump component left on state object 0 by a previous SELECTED state.
    /// </summary>
    private void ResetBumpEffect() {
        if (m_stateObjectArray != null && m_stateObjectArray.Length > 0) {
            UpdateBumpEffect(false, m_stateObjectArray[0]);
        }
    }

    private void EnableFullView(bool bEnable) {
        if (m_fullView != null) {
            m_fullView.gameObject.SetActive(bEnable);
        }
    }

    /// <summary>
    /// Resets each optimiser and re-enables its component.
    /// </summary>
    private void ResetSplitOptimizers() {
        if (m_cvoSplitElemRoots != null) {
            int nSplitElemsCount = (int)SplitElem.Count;

            for (int nElem = 0; nElem < nSplitElemsCount; ++nElem) {
                if (m_cvoSplitElemRoots[nElem] != null) {
                    m_cvoSplitElemRoots[nElem].Reset();
                    m_cvoSplitElemRoots[nElem].enabled = true;
                }
            }
        }
    }

    private void PoolGameObject(PoolManager poolMgr) {
        // Pool instance
        if (poolMgr != null) {
            poolMgr.FreeInstance(PoolManager.PoolType.Cell, gameObject);
        }
    }

    /// <summary>
    /// Builds an empty RectTransform object under trParent that copies the cell's local position,
    /// anchors, anchored position and size, to serve as a per-cell landing spot in a shared layer.
    /// </summary>
    private RectTransform CreateCopyOfRootCell(string sName, Transform trParent) {
        RectTransform rectTransform = gameObject.GetComponent<RectTransform>();

        GameObject newObj = new GameObject();
        newObj.transform.SetParent(trParent);
        newObj.transform.localPosition = rectTransform.localPosition;

        RectTransform rtr = newObj.AddComponent<RectTransform>();
        rtr.anchoredPosition = rectTransform.anchoredPosition;
        rtr.anchorMin = rectTransform.anchorMin;
        rtr.anchorMax = rectTransform.anchorMax;
        rtr.sizeDelta = rectTransform.sizeDelta;

        return rtr;
    }

    /// <summary>
    /// The bomb is initialised only if it is not already, and the countdown is always initialised
    /// against the special root. The freeze generator view moves to the cell's grandparent so it
    /// renders outside the cell's own hierarchy, which requires the cell to have a grandparent.
    /// </summary>
    public void Start() {
        if (m_bomb != null && !m_bomb.bIsInitialized) {
            m_bomb.Init(m_specialObjectRootTransform);
        }

        if (m_countdown != null) {
            m_countdown.Init(m_specialObjectRootTransform);
        }

        if (m_cellFreezeGeneratorView != null) {
            m_cellFreezeGeneratorView.transform.SetParent(this.transform.parent.parent);
        }
    }

    /// <summary>
    /// Forgets pending neighbour data and the bomb reference; the special object itself is left in
    /// place.
    /// </summary>
    public void Restart() {
        m_waitingData = null;
        m_bomb = null;
    }

    public bool SetState(CellViewState state) { return SetState(state, Color.white); }
    /// <summary>
    /// Returns whether the visible state changed. The locked (grey) image is shown only under
    /// forced colouration. Forced colouration is always false while the current state is HOLE.
    /// </summary>
    public bool SetState(CellViewState state, Color color) {
        bool isForcedColoration = false;
        GameSingleton gameMgr = GameSingleton.instance;
        if (m_currentViewState != CellViewState.HOLE) {
            bool bTutoFoceGreyedCells = gameMgr.tutoManager.IsTutoBehavior(TutoManager.BooleanBehavior.TUTO_FORCE_GREYEDCELL);
            bool bNoGrey = gameMgr.context.currentLevelModel != null && gameMgr.context.currentLevelModel.gridModel.brickFlag.HasFlagNoGreyCells();
            bool bTutoGreyedCellsActive = gameMgr.tutoManager.IsTutoBehavior(TutoManager.BooleanBehavior.TUTO_GREYEDCELL);
            // Example: locked cells on, no grid no-grey flag, greyed-cell tutorial behaviour
            // active gives false here, so forced colouration turns on. Any one of those conditions
            // missing gives true, and forcing then depends only on the force-grey tutorial flag.
            bool bGreyedCellsNotBlocked = !gameMgr.context.bLockedCells || bNoGrey || !bTutoGreyedCellsActive;

            if (bTutoFoceGreyedCells || !bGreyedCellsNotBlocked) {
                isForcedColoration = true;
            }
            else {
                isForcedColoration = false;
            }
        }

        if (state == CellViewState.SELECTED) {
            gameMgr.sound.PlayIngameCellSelect();
        }

        int nState = (int)state;
        bool bStateHasChanged = false;
        // An unchanged state is normally skipped. Count and CROSS are re-applied every time so
        // that a new cross colour takes effect.
        if (m_currentViewState != state || state == CellViewState.Count || state == CellViewState.CROSS) {
            m_currentViewState = state;
            for (int nImageElem = 0; nImageElem < m_stateImageArray.Length; ++nImageElem) {
                if (m_stateImageArray[nImageElem] != null) {
                    // Only the slot matching the new state is activated, and a LOCKED slot only
                    // when colouration is forced. Slots whose image is null are left untouched.
                    m_stateObjectArray[nImageElem].SetActive(nState == nImageElem && (isForcedColoration || !(state == CellViewState.LOCKED)));

                    // DRAWN keeps the image's own colour; every other state is tinted with the
                    // given colour.
                    if (nState == nImageElem && (state != CellViewState.DRAWN)) {
                        m_stateImageArray[nImageElem].color = color;
                    }
                }
            }

            bStateHasChanged = true;
        }

        // Locked without forcing returns early, which also skips the bump update below. Forced
        // locking fades the grey image in over 0.25 s.
        if (state == CellViewState.LOCKED) {
            if (!isForcedColoration) {
                return bStateHasChanged;
            }

            StartCoroutine(GreyCellAnimRoutine(m_stateImageArray[(int)state]));
        }

        // Every SELECTED call adds a bump component to object 0; any other state removes one if
        // present.
        UpdateBumpEffect(state == CellViewState.SELECTED, m_stateObjectArray[0]);

        return bStateHasChanged;
    }

    /// <summary>
    /// Sets the CanvasGroup alpha in the bonus view's children from the per-state table, and also
    /// passes the value to a points bonus for its remaining-moves effect. The bonus prefab must
    /// contain a CanvasGroup.
    /// </summary>
    public void UpdateBonusAlpha() {
        if (m_bonusCellView != null) {
            float fMaxAlphaBonus = m_fBonusMaxAlphaByStateArray[(int)m_currentViewState];
            m_bonusCellView.gameObject.GetComponentInChildren<CanvasGroup>().alpha = fMaxAlphaBonus;
            if (m_bonusCellView is BonusPointCellView) {
                (m_bonusCellView as BonusPointCellView).UpdateRemainingMovesFX(fMaxAlphaBonus);
            }
        }
    }

    /// <summary>
    /// True shows a cross. False reverts only a CROSS or SELECTED cell to EMPTY, leaving drawn,
    /// locked and other states unchanged.
    /// </summary>
    public void UpdateMarkedCell(bool bCross, Color color) {
        if (bCross) {
            SetState(CellViewState.CROSS, color);
        }
        else if (m_currentViewState == CellViewState.CROSS || m_currentViewState == CellViewState.SELECTED) {
            SetState(CellViewState.EMPTY, color);
        }
    }

    /// <summary>
    /// Same rule as UpdateMarkedCell: an error shows a cross, and clearing it restores EMPTY only
    /// from CROSS or SELECTED.
    /// </summary>
    public void UpdateErrorOnCell(bool bError, Color color) {
        if (bError) {
            SetState(CellViewState.CROSS, color);
        }
        else if (m_currentViewState == CellViewState.CROSS || m_currentViewState == CellViewState.SELECTED) {
            SetState(CellViewState.EMPTY, color);
        }
    }

    /// <summary>
    /// Counter-rotates the power-up text against the grid's turn: a 90° turn gives 270°, 180° stays
    /// 180°, 270° gives 90°, and any other angle resets it to 0°.
    /// </summary>
    public void UpdatePowerText(GridView.TurningAngle eAngle) {
        float fTextAngle = 0.0f;
        switch (eAngle) {
            case GridView.TurningAngle.Rotation90: {
                fTextAngle = 270.0f;
            } break;
            case GridView.TurningAngle.Rotation180: {
                fTextAngle = 180.0f;
            } break;
            case GridView.TurningAngle.Rotation270: {
                fTextAngle = 90.0f;
            } break;
        }
        if (m_trPowerUpText != null) {
            m_trPowerUpText.localRotation = Quaternion.Euler(0.0f, 0.0f, fTextAngle);
        }
    }

    /// <summary>
    /// The default colour is transparent black, but it is applied only when bUseColor is true and
    /// the cell is marked first.
    /// </summary>
    public void SetFirstCell(bool bFirstCell, bool bUseColor = false, Color color = new Color()) {
        m_gofirstCellRoot.SetActive(bFirstCell);
        if (bFirstCell && bUseColor) {
            m_gofirstCellRoot.GetComponent<Image>().color = color;
        }
    }

    public void DrawCell(CellModel cellModel, Palette palette) {
        SetState(CellViewState.DRAWN, palette.GetColor(cellModel.colorIndex));
    }

    /// <summary>
    /// Maps completion to icon alpha: 0 gives 0.3, 0.5 gives 0.65, and anything below 1 rises
    /// linearly. At 1 or above the icon is hidden with alpha 0. Lerp clamps, so negative ratios
    /// stay at 0.3.
    /// </summary>
    public void SetCompletionRatio(float fRatio) {
        float fMin = 0.3f;
        float fAlpha = fRatio < 1.0f ? Mathf.Lerp(fMin, 1.0f, fRatio) : 0.0f;
        SetAlpha(m_bkgIcon, fAlpha);
    }

    /// <summary>
    /// Clones the full view and sizes the clone to this cell's sizeDelta.
    /// </summary>
    public CellFullView CreateCellFullView() {
        CellFullView fullview = m_fullView.Clone();
        RectTransform rectTransformFullView = fullview.gameObject.GetComponent<RectTransform>();
        RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
        rectTransformFullView.sizeDelta = rectTransform.sizeDelta;

        return fullview;
    }

    /// <summary>
    /// Indexes beyond the image array are ignored. Enum values are never negative, so only the
    /// upper bound needs a check.
    /// </summary>
    public void SetStateAlpha(CellViewState state, float fAlpha) {
        int nIndex = (int)state;
        if (nIndex < m_stateImageArray.Length) {
            Image img = m_stateImageArray[nIndex];
            SetAlpha(img, fAlpha);
        }
    }

    private void UpdateBumpEffect(bool bIsInSelection, GameObject go) {
        if (go != null) {
            if (bIsInSelection) {
                var bumpEffect = go.AddComponent<BumpEffectComponent>();
                bumpEffect.m_bScale = true;
                bumpEffect.SetStartTime(0.0f);
            }
            else {
                var bumpEffect = go.GetComponent<BumpEffectComponent>();
                if (bumpEffect != null) {
                    Destroy(bumpEffect);
                }
            }
        }
    }

    /// <summary>
    /// Fades the image from 0 to 1 linearly over fDuration; for example, 0.1 s into a 0.25 s fade
    /// the alpha is 0.4. The final assignment sets exactly 1 after the last frame.
    /// </summary>
    private System.Collections.IEnumerator GreyCellAnimRoutine(Image img, float fDuration = 0.25f) {
        SetAlpha(img, 0.0f);
        float fAlpha = 1.0f;
        float fTime = Time.time;
        while (Time.time - fTime < fDuration) {
            float fRatio = ((Time.time - fTime) / fDuration);
            fAlpha = fRatio;
            SetAlpha(img, fAlpha);
            yield return null;
        }
        SetAlpha(img, 1.0f);
    }

    /// <summary>
    /// Changes only the alpha channel and keeps the image's RGB.
    /// </summary>
    private void SetAlpha(Image img, float fAlpha) {
        Color color = img.color;
        color.a = fAlpha;
        img.color = color;
    }

    /// <summary>
    /// None with moves remaining creates the bonus view if needed, then updates it. None with no
    /// moves lets it play its miss and drops it. Draw lets it play its catch. Error plays the
    /// vanish sound before the miss. In every case where the view plays an ending, only the
    /// reference is cleared and the object is left to the view.
    /// </summary>
    public void UpdateBonusPoints(BonusCellManager<GameEnums.BonusType>.CellData bonusPoints, BonusCellManager<GameEnums.BonusType>.CellAction eAction) {
        switch (eAction) {
            case BonusCellManager<GameEnums.BonusType>.CellAction.None: {
                if (bonusPoints.nMoves > 0) {
                    if (m_bonusCellView == null) {
                        int nResId;
                        switch (bonusPoints.eType) {
                            case GameEnums.BonusType.Points: {
                                int nRarity = bonusPoints.nRarity;

                                // Security: By convention a multiplier has a rarity = -1
                                // A multiplier may be called by a BonusPointCellView so we test the associated type if rarity < 0
                                if (nRarity < 0) {
                                    nRarity = 1;
                                }

                                // Pool resources for points are consecutive, offset from
                                // BonusPointCell1 by rarity.
                                nResId = (int)GameEnums.ViewPrefabs.BonusPointCell1 + nRarity;
                                break;
                            }
                            case GameEnums.BonusType.Multipliers: {
                                nResId = (int)GameEnums.ViewPrefabs.BonusMultiplier;
                                break;
                            }
                            case GameEnums.BonusType.Extra: {
                                // Timed levels get a time bonus and others a moves bonus. The
                                // current level model must exist here.
                                LevelModel levelModel = lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentLevelModel;
                                if (levelModel.HasOptionsDefined(Level.Options.Timed)) {
                                    nResId = (int)GameEnums.ViewPrefabs.BonusTime;
                                } else {
                                    nResId = (int)GameEnums.ViewPrefabs.BonusMoves;
                                }
                                break;
                            }
                            default: {
                                nResId = (int)GameEnums.ViewPrefabs.BonusPointCell1;
                                break;
                            }
                        }

                        // Loads the prefab by its index in the "View" asset array and parents it
                        // under the points root without keeping world position.
                        GameObject goPrefab = lwAssetHolder.GetArrayAssetElement<GameObject>("View", nResId);
                        GameObject go = Instantiate(goPrefab);
                        go.transform.SetParent(m_pointsCellRootTransform, false);
                        go.transform.rotation = Quaternion.identity; // Stay upwards

                        // If the prefab has no BonusPointCellView, the field stays null and the
                        // check below skips the update.
                        m_bonusCellView = go.GetComponent<BonusPointCellView>();
                    }

                    if (m_bonusCellView != null) {
                        m_bonusCellView.Set(bonusPoints.eType, bonusPoints.nRarity, bonusPoints.nMoves);
                        UpdateBonusAlpha();
                    }
                }
                else if (m_bonusCellView != null) {
                    m_bonusCellView.OnMissed();
                    m_bonusCellView = null;
                }
                break;
            }
            case BonusCellManager<GameEnums.BonusType>.CellAction.Draw: {
                if (m_bonusCellView != null) {
                    m_bonusCellView.OnCatch();
                    m_bonusCellView = null;
                }
                break;
            }
            case BonusCellManager<GameEnums.BonusType>.CellAction.Error: {
                if (m_bonusCellView != null) {
                    GameSingleton gameMgr = GameSingleton.instance;
                    gameMgr.sound.PlayBoost(SoundManager.Boost.BoostDisppeared);

                    m_bonusCellView.OnMissed();
                    m_bonusCellView = null;
                }
                break;
            }
        }
    }

    /// <summary>
    /// A power view is created lazily through the callback on the power-up root, then blinks with
    /// the remaining moves. Draw activates it with the bonus id and keeps it. Error, or None with
    /// no moves left, plays the vanish sound and destroys it.
    /// </summary>
    public void UpdatePower(BonusCellManager<int>.CellData bonusPoints, BonusCellManager<int>.CellAction eAction, Func<int, RectTransform, PowerView> cbkNewPower) {
        if (eAction == BonusCellManager<int>.CellAction.None && bonusPoints.nMoves > 0) {
            if (m_powerView == null && cbkNewPower != null) {
                m_powerView = cbkNewPower(bonusPoints.eType, m_rtPowerUp);
            }

            if (m_powerView != null) {
                m_powerView.Blink(bonusPoints.nMoves);
            }
        }
        else if (m_powerView != null) {
            if (eAction == BonusCellManager<int>.CellAction.Draw) {
                m_powerView.ActivatePower(bonusPoints.nId);
            }
            else {
                GameSingleton gameMgr = GameSingleton.instance;
                gameMgr.sound.PlayBoost(SoundManager.Boost.BoostDisppeared);
                DestroyPower();
            }
        }
    }

    public Vector3 GetCellPosition() {
        return transform.position;
    }

    /// <summary>
    /// Destroys the power view's object and clears the reference so UpdatePower can create a new
    /// one.
    /// </summary>
    public void DestroyPower() {
        if (m_powerView != null) {
            Destroy(m_powerView.gameObject);
            m_powerView = null;
        }
    }

    public void DestroyCellBrickObject() {
        DestroySpecialGo();
    }

    /// <summary>
    /// False only drops the reference, leaving the object alive for whatever code still handles it.
    /// </summary>
    public void DestroyBonusObject(bool bDestroyObject = true) {
        if (m_bonusCellView != null) {
            if (bDestroyObject) {
                Destroy(m_bonusCellView.gameObject);
            }
            m_bonusCellView = null;
        }
    }

    /// <summary>
    /// Count means no special state. A prefab is instantiated from the "CellSpecialState" asset
    /// array by state index only when no special object exists yet, so a later state keeps working
    /// on the existing object. The second block handles removal, when state is Count and
    /// previousState names what was removed.
    /// </summary>
    public void SetSpecialState(GameEnums.CellSpecialState state, object data = null, GameEnums.CellSpecialState previousState = GameEnums.CellSpecialState.Count) {
        if (m_goSpecial == null && (state != GameEnums.CellSpecialState.Count)) {
            m_goSpecial = Instantiate(lwAssetHolder.GetArrayAssetElement<GameObject>("CellSpecialState", (int)state));
            lwTools.SetParent(m_goSpecial.transform, m_specialObjectRootTransform, Vector3.zero, Vector3.one);
        }
        if (m_goSpecial != null) {
            switch (state) {
                case GameEnums.CellSpecialState.Freeze: {
                    FreezeData fd = data as FreezeData;

                    int nHealth = fd.health;

                    // Example: with previousState Count, or on first finding the ice component,
                    // health is set as the initial value; otherwise it is applied as an update.
                    bool bForceInit = previousState == GameEnums.CellSpecialState.Count;
                    if (m_ice == null) {
                        m_ice = m_goSpecial.GetComponent<SpecialCellIce>();
                        bForceInit = true;
                    }
                    if (m_ice != null) {
                        if (bForceInit) {
                            m_ice.SetInitialValue(nHealth);
                        }
                        else {
                            m_ice.UpdateValue(nHealth);
                        }
                    }
                }

                    break;
                case GameEnums.CellSpecialState.Bomb: {
                    // The first call captures the bomb view and sets its countdown and links.
                    // Later calls play the counter sound and update it.
                    ChainedBombData bomb = (ChainedBombData) data;

                    if (m_bomb == null) {
                        m_bomb = m_goSpecial.GetComponent<SpecialCellBomb>();
                        if (m_bomb != null) {
                            m_bomb.SetInitialValue(bomb.countdown, bomb.links);
                        }
                    }
                    else {
                        GameSingleton gameMgr = GameSingleton.instance;
                        gameMgr.sound.PlayBricks(SoundManager.Bricks.BombCounter);

                        m_bomb.UpdateValue(bomb.countdown, bomb.links, false);
                    }
                }
                    break;
                case GameEnums.CellSpecialState.PoisonBomb:
                case GameEnums.CellSpecialState.RemoveBomb:
                case GameEnums.CellSpecialState.GameOverBomb: {
                    BombData bomb = (BombData) data;

                    // The first call activates the object, resets the animator and sets the
                    // countdown with this state as its type. Later calls only update the
                    // countdown.
                    if (m_countdown == null) {   // First init
                        m_goSpecial.SetActive(true);
                        m_countdown = m_goSpecial.GetComponent<SpecialCellCountdown>();
                        if (m_countdown != null) {
                            m_countdown.ResetAnimator();
                            m_countdown.SetInitialValue(bomb.countdown, state);
                        }
                    }
                    else {
                        m_countdown.UpdateValue(bomb.countdown);
                    }
                }
                    break;
                case GameEnums.CellSpecialState.Hole: {
                    // A hole has no background; Init and PoolObject turn it back on.
                    EnableBackground(false);
                }
                    break;
                case GameEnums.CellSpecialState.FreezeGenerator: {
                    // The generator view starts in Idle, and Start moves it out of the cell's
                    // hierarchy.
                    m_cellFreezeGeneratorView = m_goSpecial.GetComponent<CellFreezeGeneratorView>();
                    if (m_cellFreezeGeneratorView != null) {
                        m_cellFreezeGeneratorView.SetState(CellFreezeGeneratorView.GeneratorState.Idle);
                    }
                }
                    break;
            }
        }

        if (state == GameEnums.CellSpecialState.Count && previousState != GameEnums.CellSpecialState.Count) {
            // moves them from special root stuff
            switch (previousState) {
                case GameEnums.CellSpecialState.Bomb: {
                    if (m_bomb != null) {
                        // We should wait for neighbor's animation to play before resetting the bomb view
                        InitWaitingData(GameEnums.CellSpecialState.Bomb, (int)m_bomb.links);
                    }
                }
                    break;
                case GameEnums.CellSpecialState.PoisonBomb:
                case GameEnums.CellSpecialState.RemoveBomb:
                case GameEnums.CellSpecialState.GameOverBomb: {
                    if (m_countdown != null) {
                        if (data != null) { // in case last neighbour is badluck we need to reset now
                            DestroySpecialGo();
                        }
                        else {
                            // Waits for a neighbour before removing the countdown object, keeping
                            // the countdown's own special type.
                            InitWaitingData(m_countdown.specialType, 0);
                        }
                    }
                }
                    break;
                case GameEnums.CellSpecialState.Freeze: {
                    if (m_cellFreezeGeneratorView != null) {
                        // A freeze generator waits for a neighbour before dying. Plain ice gets -1
                        // and keeps its object, and anything else is destroyed at once.
                        InitWaitingData(GameEnums.CellSpecialState.FreezeGenerator, 0);
                    }
                    else if (m_ice != null) {
                        m_ice.UpdateValue(-1);
                    }
                    else {
                        DestroySpecialGo();
                    }
                }
                    break;
            }
        }
    }

    /// <summary>
    /// The cell takes ownership: ClearGlowView and PoolObject destroy this glow object.
    /// </summary>
    public void SetGlowView(CellGlowView glowView) {
        m_cellGlowView = glowView;
    }

    public void ClearGlowView() {
        if (m_cellGlowView != null) {
            Destroy(m_cellGlowView.gameObject);
            m_cellGlowView = null;
        }
    }

    /// <summary>
    /// Clears every special reference before destroying the shared object. It also serves as the
    /// completion callback of the countdown destroy animation.
    /// </summary>
    private void DestroySpecialGo() {
        m_ice = null;
        m_bomb = null;
        m_countdown = null;
        m_cellFreezeGeneratorView = null;
        if (m_goSpecial != null) {
            Destroy(m_goSpecial);
            m_goSpecial = null;
        }
    }

    /// <summary>
    /// Reactivates the special object so it stays visible until the awaited neighbour arrives.
    /// </summary>
    private void InitWaitingData(GameEnums.CellSpecialState eType, int nParam) {
        m_waitingData = new WaitingNeighbourgData(eType, nParam);
        if (m_goSpecial != null) {
            m_goSpecial.SetActive(true);
        }
    }

    /// <summary>
    /// Resolves any pending special state for the arriving link. Whatever was pending, it always
    /// ends by animating the drawn-state object to a new random offset.
    /// </summary>
    public void OnNeighbourgComing(ChainedBombData.BombLink nlink) {
        if (m_waitingData != null) {
            switch (m_waitingData.m_waitingType) {
                case GameEnums.CellSpecialState.Bomb: {
                    CheckBombNeighbourgComplete(nlink);
                }
                    break;
                case GameEnums.CellSpecialState.FreezeGenerator: {
                    // The waiting data is cleared once the freeze generator dies, so later
                    // neighbours do not trigger Die again.
                    if (m_cellFreezeGeneratorView != null) {
                        m_cellFreezeGeneratorView.SetState(CellFreezeGeneratorView.GeneratorState.Die);
                    }
                    m_waitingData = null;
                }
                    break;
                case GameEnums.CellSpecialState.PoisonBomb:
                case GameEnums.CellSpecialState.RemoveBomb:
                case GameEnums.CellSpecialState.GameOverBomb: {
                    if (m_countdown != null) {
                        // The reference is cleared right away; the destroy animation calls
                        // DestroySpecialGo when it ends, and that clears the rest.
                        m_countdown.PlayDestroyAnimation(DestroySpecialGo);
                        m_countdown = null;
                    }
                    else {
                        DestroySpecialGo();
                    }

                    m_waitingData = null;
                    break;
                }
            }
        }

        InitDrawTransform(true);
    }

    public void PlayFreezeGeneraorSpawn() {
        if (m_cellFreezeGeneratorView != null) {
            m_cellFreezeGeneratorView.SetState(CellFreezeGeneratorView.GeneratorState.Spawn);
        }
    }

    /// <summary>
    /// Clears the bit for the arriving link. Example: a pending mask of 0b0101 becomes 0b0001 when
    /// link 2 arrives, and 0 when link 0 follows. At 0 the bomb is reset to no countdown and no
    /// links, drops away, and the waiting data is cleared.
    /// </summary>
    public void CheckBombNeighbourgComplete(ChainedBombData.BombLink nlink) {
        if (m_waitingData != null && m_bomb != null) {
            m_waitingData.m_nParam &= ~(1 << ((int)nlink));
            if (m_waitingData.m_nParam == 0) {
                m_bomb.UpdateValue(0, (ChainedBombData.BombLink)0, false);

                FallBomb();
                m_waitingData = null;
            }
        }
    }

    /// <summary>
    /// Triggers the animator's Wave after an optional delay, unless a wave or bump is already
    /// running.
    /// </summary>
    public void PlayWave(float fDelay = 0.0f) {
        if (m_animRoutine == null) {
            m_animRoutine = StartCoroutine(PlayWaveRoutine(fDelay));
        }
    }

    private System.Collections.IEnumerator PlayWaveRoutine(float fDelay) {
        if (fDelay > 0.0f) {
            yield return new WaitForSeconds(fDelay);
        }
        if ((m_animator != null) && (m_animator.isActiveAndEnabled == true)) {
            m_animator.SetTrigger("Wave");
        }
        m_animRoutine = null;
    }

    public void Bump(float fDelay, int nSortingOrder, Action action = null) {
        if (m_animRoutine == null) {
            m_animRoutine = StartCoroutine(BumpRoutine(fDelay, nSortingOrder, action));
        }
    }

    // nSortingOrder : parameter to fix the rendering of the cell (an active sorting order)
    private System.Collections.IEnumerator BumpRoutine(float fDelay, int nSortingOrder, Action action = null) {
        if (fDelay > 0.0f) {
            yield return new WaitForSeconds(fDelay);
        }
        if ((m_animator != null) && (m_animator.isActiveAndEnabled == true)) {
            m_animator.SetTrigger("Bump");
        }

        if (action != null) {
            action.Invoke();
        }

        Canvas canvasCell = null;
        if (nSortingOrder >= 0) {
            canvasCell = SelreniaTools.SetSorting(gameObject, null, nSortingOrder, false);
        }

        Vector3 vDefaultLocalScale = Vector3.one; // default tile scale
        float fBumpedScale = 1.3f; // multiply to have a punch effect
        Vector3 vBumpedLocalScale = vDefaultLocalScale * fBumpedScale; // bump tile scale
        float fBumpedScaleDuration = 0.05f; // duration of scaling from default to bumped tile scale
        float fUnbumpScaleDuration = 0.2f; // duration of scaling from bumped to default tile scale

        // bump in 0.05 seconds
        float fStart = Time.time;
        while (Time.time < fStart + fBumpedScaleDuration) {
            // Each frame lerps by elapsed time; the exact assignment after the loop fixes any
            // last-frame shortfall.
            transform.localScale = Vector3.Lerp(vDefaultLocalScale, vBumpedLocalScale, (Time.time - fStart) / fBumpedScaleDuration);
            yield return null;
        }
        transform.localScale = vBumpedLocalScale;

        // wait for other cells to bump
        yield return new WaitForSeconds(0.4f);

        // unbump in 0.2 seconds
        fStart = Time.time;
        while (Time.time < fStart + fUnbumpScaleDuration) {
            transform.localScale = Vector3.Lerp(vBumpedLocalScale, vDefaultLocalScale, (Time.time - fStart) / fUnbumpScaleDuration);
            yield return null;
        }
        transform.localScale = vDefaultLocalScale;

        // Removes the temporary sorting canvas so the cell returns to normal draw order.
        if (canvasCell != null) {
            Destroy(canvasCell);
        }

        m_animRoutine = null;
    }

    /// <summary>
    /// m_bomb must be set, because the routine starts its explosion directly.
    /// </summary>
    public void ExplodeBomb(Action<int> dlg, int nCount) {
        StartCoroutine(ExplodeBombRoutine(dlg, nCount));
    }

    public void ExplodeCountdown(Action<CellArrayModel.SpecialStateMalus> onMalusDlg, CellArrayModel.SpecialStateMalus malusData, object explosionData) {
        StartCoroutine(ExplodeCountdownRoutine(onMalusDlg, malusData, explosionData));
    }

    /// <summary>
    /// After the bomb's explosion finishes, the reference is dropped and the state is set to Count
    /// with the default previousState, so the removal branch does not run. Then the callback
    /// receives nCount.
    /// </summary>
    private System.Collections.IEnumerator ExplodeBombRoutine(Action<int> dlg, int nCount) {
        yield return StartCoroutine(m_bomb.ExplodeBomb());

        m_bomb = null;
        SetSpecialState(GameEnums.CellSpecialState.Count, null);

        if (dlg != null) {
            dlg(nCount);
        }
    }

    /// <summary>
    /// The flag is raised before the explosion starts, and the explosion's completion callback
    /// lowers it, so the loop waits for the whole animation.
    /// </summary>
    private System.Collections.IEnumerator ExplodeCountdownRoutine(Action<CellArrayModel.SpecialStateMalus> onMalusDlg, CellArrayModel.SpecialStateMalus malusData, object explosionData) {
        m_bIsSpecialStateAnimating = true;

        m_countdown.Explode(explosionData, () => {
            OnSpecialStateAnimationEnd();
        });

        // The type is read from m_countdown before waiting, and it is passed as previousState.
        GameEnums.CellSpecialState eType = m_countdown.specialType;

        while (m_bIsSpecialStateAnimating) {
            yield return null;
        }

        // With null data and a countdown previousState, this records waiting data rather than
        // destroying; the next OnNeighbourgComing then destroys the special object.
        SetSpecialState(GameEnums.CellSpecialState.Count, null, eType);
        m_countdown = null;

        // If action defined : we may init new special state with actual trap
        if (onMalusDlg != null) {
            onMalusDlg(malusData);
        }
    }

    private void OnSpecialStateAnimationEnd() {
        m_bIsSpecialStateAnimating = false;
    }

    /// <summary>
    /// Shows the special object again, then spins the bomb by a random angle between -45° and 45°
    /// over 0.1 s. The throw effect gets the starting position, which OnEndFall receives back as
    /// its data.
    /// </summary>
    private void FallBomb() {
        if (m_goSpecial != null) {
            m_goSpecial.SetActive(true);
        }

        GameObject go = m_bomb.gameObject;

        Vector3 vPosition = go.transform.position;

        lwEffectMgr ef = lwEffectMgr.GetGameObjectEffectMng(go);

        lwEffectRotation eRot = new lwEffectRotation(Vector3.one, new Vector3(0.0f, 0.0f, UnityEngine.Random.Range(-45.0f, 45.0f)), 0.1f, false, true, 1);
        ef.AddEffect(eRot);

        lwEffectThrown eThrown = new lwEffectThrown(new Vector3(0.0f, -300.0f, 0.0f), new Vector3(0.0f, -200.0f, 0.0f), 3.0f);
        ef.AddEffect(eThrown, OnEndFall, vPosition);
    }

    /// <summary>
    /// Hides the special object and puts the bomb back at its starting position with zero rotation,
    /// ready for reuse.
    /// </summary>
    private void OnEndFall(object data) {
        if (m_goSpecial != null) {
            m_goSpecial.SetActive(false);
        }
        m_bomb.transform.position = (Vector3)data;
        m_bomb.transform.localRotation = Quaternion.Euler(Vector3.zero);
    }

    /// <summary>
    /// Fixed-rotation components on the bonus and power-up roots keep those items upright when the
    /// grid turns.
    /// </summary>
    void Awake() {
        SetSpecialState(GameEnums.CellSpecialState.Count, null, GameEnums.CellSpecialState.Count);

        // Keep power ups and cell bonuses upright
        m_pointsCellRootTransform.gameObject.AddComponent<CellViewItemFixedRotation>();
        m_rtPowerUp.gameObject.AddComponent<CellViewItemFixedRotation>();
    }

    // Base
    protected override void OnDestroy() {
        base.OnDestroy();

        // Components
        m_background = null;
        m_bkgIcon = null;
        m_stateObjectArray = null;
        m_specialObjectRootTransform = null;
        m_stateImageArray = null;
        m_gofirstCellRoot = null;
        m_firstCellImage = null;
        m_otherColorImage = null;
        m_animator = null;
        m_fullView = null;

        // Runtime
        m_goSpecial = null;
        m_bomb = null;
        m_countdown = null;
        m_ice = null;
        m_waitingData = null;
        m_cellFreezeGeneratorView = null;
        m_cellGlowView = null;

        // Inspector
        m_cvoSplitElemRoots = null;
    }

    /// <summary>
    /// Does nothing unless grid cell parameters exist. The offset is a random point within a circle
    /// whose radius lies between the min and max translation offsets, plus a random rotation and a
    /// uniform scale, each drawn from its own range. Example: a radius range of 0 to 5 places the
    /// drawn image up to 5 units from its origin. The change is animated only when asked and when
    /// the neighbour animation duration is positive.
    /// </summary>
    private void InitDrawTransform(bool bPlayAnim)
    {
        if (GameParams.gridCellInitializeParams != null)
        {
            Transform tr = this.m_stateObjectArray[(int)CellViewState.DRAWN].transform;

            // translation
            float fOffset = UnityEngine.Random.Range(GameParams.gridCellInitializeParams.minTranslationOffset, GameParams.gridCellInitializeParams.maxTranslationOffset);
            Vector3 vOffset = UnityEngine.Random.insideUnitCircle * fOffset;

            // rotation
            float fRotationOffset = UnityEngine.Random.Range(GameParams.gridCellInitializeParams.minRotationOffset, GameParams.gridCellInitializeParams.maxRotationOffset);

            // scale
            float fScaleOffset = UnityEngine.Random.Range(GameParams.gridCellInitializeParams.minScalePercent, GameParams.gridCellInitializeParams.maxScalePercent);

            if (bPlayAnim && GameParams.gridCellInitializeParams.neighborDrawnAnimationDuration > 0.0f)
            {
                StartCoroutine(AnimateTransform(tr, vOffset, fRotationOffset, fScaleOffset));
            }
            else
            {
                tr.localScale = new Vector3(fScaleOffset, fScaleOffset, 1.0f);
                tr.localRotation = Quaternion.Euler(0, 0, fRotationOffset);
                tr.localPosition = vOffset;
            }
        }
    }

    /// <summary>
    /// Interpolates position, z angle and uniform scale from their current values to the targets
    /// over the neighbour animation duration, optionally reshaped by the curve. Clamping t means
    /// the last frame lands on t = 1, or on the curve's value at 1.
    /// </summary>
    System.Collections.IEnumerator AnimateTransform(Transform tr, Vector3 targetTranslationOffset, float fTargetRotationOffset, float fTargetScaleOffset)
    {
        Vector3 initPosition = tr.localPosition;
        float initAngle = tr.localEulerAngles.z;
        float initScale = tr.localScale.x;
        float fDuration = GameParams.gridCellInitializeParams.neighborDrawnAnimationDuration;
        float fElapsedTime = 0.0f;
        while (fElapsedTime < fDuration)
        {
            fElapsedTime += Time.deltaTime;
            float t = Mathf.Clamp01(fElapsedTime / fDuration);
            
            if (GameParams.gridCellInitializeParams.useNeighborDrawnAnimationCurve)
            {
                t = GameParams.gridCellInitializeParams.neighborAnimationCurve.Evaluate(t);
            }

            // Linear blend: for example, t = 0.25 moves a quarter of the way from the starting
            // value to each target.
            Vector3 currentPosition = initPosition * (1.0f-t) + targetTranslationOffset * t;
            float currentAngle = initAngle * (1.0f-t) + fTargetRotationOffset * t;
            float currentScale = initScale * (1.0f-t) + fTargetScaleOffset * t;

            tr.localScale = new Vector3(currentScale, currentScale, 1.0f);
            tr.localRotation = Quaternion.Euler(0, 0, currentAngle);
            tr.localPosition = currentPosition;
            yield return null;
        }
    }
}
