using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Main visual holder for the Clue array (either a column or a row), containing the visuals of the clues making
/// up that same array (ie ClueView objects), an associated CluesShapeManager specific (the shape on the right
/// of the clue array displayed at the end of each row/col clue array visual), and the hidden marks associated to
/// each row/col.
/// </summary>
public class ClueArrayView : BaseView<ClueArrayModel>
{
    private ClueView[] m_views = null;

    /// <summary>
    /// Whether this is a row clue array (as opposed to a column one)
    /// </summary>
    private bool m_bRowTable = false;
    private bool m_bIsFinish = false;
    private CluesShapeManager m_cluesShape = null;
    private CanvasGroup m_canvasGroup = null;

    #region Hidden Marks

    /// <summary>
    /// Whether the clue array can be selected
    /// </summary>
    private bool m_bCanBeSelected = true;

    /// <summary>
    /// The root tranform holding (but NOT controlling) the hidden marks.
    /// </summary>
    private RectTransform m_hiddenMarkRootTransform = null;

    #endregion //Hidden Marks

    public int nLength { get { return m_views != null ? m_views.Length : 0; } }
    public bool canBeSelected { get { return m_bCanBeSelected; } set { m_bCanBeSelected = value; } }
    public bool isFinish { get { return m_bIsFinish; } }
    public CluesShapeManager cluesShape { get { return m_cluesShape; } }

    /// <summary>
    /// Coroutine: hidden marks and finished states are applied only after one frame, once the
    /// pooled views are placed.
    /// </summary>
    public IEnumerator Init(ClueArrayModel model, Color color, int nCellSize, bool bRowTable,
        GridView.ClueViewInitFlags initFlags)
    {
        SetModel(model);
        PoolManager poolMgr = lwSingletonMonoBehaviour<GameSingleton>.instance.poolManager;
        m_bRowTable = bRowTable;

        // Hides nothing by itself; alpha is forced to 1 at the end of Init and SetActive uses it
        // instead of deactivating the object.
        m_canvasGroup = gameObject.AddComponent<CanvasGroup>();

        // Initialize clues views
        ClueModel[] dataArray = model.clueArray;
        int nClueCount = dataArray.Length;
        GetComponent<RectTransform>().sizeDelta = new Vector2(nCellSize, nCellSize);
        m_views = new ClueView[nClueCount];
        Vector2 vRectSize = new Vector2(bRowTable ? GridView.GetReducedCoefForRows(nClueCount) * nCellSize : nCellSize,
            bRowTable ? nCellSize : GridView.GetReducedCoefForCols(nClueCount) * nCellSize);
        bool bLineCompleted = true;
        float fMul = 0.5f;
        // Extra gap between the grid edge and the first clue, as a fraction of a cell. With
        // nCellSize 100 that is 79 units.
        float fOffset = nCellSize * (0.5f + (bRowTable ? 0.2f + 0.09f : 0.2f + 0.09f));
        // Column clue text scales from 1 at one clue down to 0 at four or more clues. Three clues
        // give 1/3.
        float fTextSizeRcoef = m_bRowTable ? 1f : Mathf.InverseLerp(4, 1, nClueCount);
        // Views are filled from the last index down, and fMul grows by one cell step, so index
        // nClueCount-1 sits nearest the grid.
        for (int i = nClueCount - 1; i >= 0; --i)
        {
            int correctedModelIndex = i;
            // The invert flags mirror which model clue each view shows; view indices and their
            // positions stay the same.
            if (((m_bRowTable && (initFlags & GridView.ClueViewInitFlags.InverseRowCluesOrder) > 0)
                || (!m_bRowTable && (initFlags & GridView.ClueViewInitFlags.InverseColCluesOrder) > 0)))
            {
                correctedModelIndex = (nClueCount - 1) - i;
            }

            m_views[i] = poolMgr.GetInstance<ClueView>(PoolManager.PoolType.Clue);
            Vector3 vPos = new Vector3(bRowTable ? -fMul * vRectSize.x - fOffset : 0, bRowTable ? 0 : fMul * vRectSize.y + fOffset);
            m_views[i].Init(vPos, transform, vRectSize, dataArray[correctedModelIndex], color, fTextSizeRcoef, m_bRowTable, i < nClueCount - 1);
            if (dataArray[correctedModelIndex].isHidden)
            {
                // Only hidden clues rebuild the hidden marks when they are done.
                m_views[i].onClueDone += UpdateHiddenCluesVisuals;
            }

            bLineCompleted &= dataArray[correctedModelIndex].isFinish;
            fMul += 1;
        }   // End for each clue view

        // Initialize clues' shapes
        m_hiddenMarkRootTransform = null;
        if (nClueCount > 0)
        {
            CluesShapeManager.Direction eDir = bRowTable ? CluesShapeManager.Direction.Horizontal : CluesShapeManager.Direction.Vertical;
            m_cluesShape = lwSingletonMonoBehaviour<GameSingleton>.instance.poolManager
                .GetInstance<CluesShapeManager>(bRowTable ? PoolManager.PoolType.ClueShapeH : PoolManager.PoolType.ClueShapeV);

            m_cluesShape.Init(this, eDir, color, nCellSize, vRectSize);
            m_hiddenMarkRootTransform = m_cluesShape.GetHiddenMarksRootTransform();
            // A line that is already complete shows no end shape.
            m_cluesShape.gameObject.SetActive(!bLineCompleted);
        }   // End create cluesShape if needed

        // Allow other delayed routines to execute
        yield return null;

        // Update hidden clues
        UpdateHiddenCluesVisuals();

        // If line is done from start, set already all states to done (no need to animate with PlayState...)
        if (bLineCompleted && m_views != null)
        {
            for (int i = 0; i < nClueCount; ++i)
            {
                m_views[i].SetHintState(ClueView.ClueState.LineDone, false);
            }
        }

        m_canvasGroup.alpha = 1;
    }   // End Init

    public void SetActive(bool bActive)
    {
        if (m_canvasGroup != null)
        {
            m_canvasGroup.alpha = bActive ? 1 : 0;
        }
        else
        {
            gameObject.SetActive(bActive);
        }
    }
    public void FadeTo(float targetAlpha, float duration)
    {
        StartCoroutine(FadeToRoutine(targetAlpha, duration));
    }

    public void ChangeColor(Color color)
    {
        for (int i = 0, nMax = m_views.Length; i < nMax; ++i)
        {
            m_views[i].ChangeColor(color);
        }
        if (m_cluesShape != null)
        {
            m_cluesShape.ChangeColor(color);
        }
    }   // End ChangeColor

    public bool LaunchRandomPokeAnimRoutine()
    {
        if (m_cluesShape != null)
        {
            return m_cluesShape.LaunchRandomPokeAnim();
        }
        return false;
    }

    // Put the shape back to idle and clear the finished flag
    public void Restart()
    {
        if (m_cluesShape != null)
        {
            m_cluesShape.PlayState(CluesShapeManager.State.Idle);
        }
        m_bIsFinish = false;
    }   // End Restart

    // Return bitMask of the cluesId actually changed
    public byte SetHintFinish(byte nClueMask, bool bFinish, bool bPlayAnimation = true)
    {
        byte nModifiedBitMask = 0;
        // Returns 0 and changes nothing when the line has no clues, since the shape exists only
        // then.
        if (m_views != null && m_cluesShape != null)
        {
            for (int i = 0; i < m_views.Length; ++i)
            {
                if (nClueMask == 0 || (1 << i & nClueMask) != 0)
                {
                    // Mask 0 means the whole line: it is set to LineDone. Otherwise only the
                    // masked clues are set to ClueDone. Bit i maps to view i, so only the first 8
                    // clues can be addressed.
                    ClueView.ClueState eNextState = bFinish ? (nClueMask == 0 ? ClueView.ClueState.LineDone : ClueView.ClueState.ClueDone) : ClueView.ClueState.Normal;
                    // A Normal clue is first moved to ClueDone, so LineDone is never entered
                    // straight from Normal.
                    if (eNextState == ClueView.ClueState.LineDone && m_views[i].clueState == ClueView.ClueState.Normal)
                    {
                        m_views[i].SetHintState(ClueView.ClueState.ClueDone, false);
                    }
                    if (m_views[i].SetHintState(eNextState, false))
                    {
                        nModifiedBitMask |= (byte)(1 << i);
                    }
                }
            }   // End look clue states

            if (bFinish)
            {
                m_bIsFinish = true;
                m_cluesShape.SetState(nClueMask == 0 ? CluesShapeManager.State.Win : CluesShapeManager.State.Validation,
                    bPlayAnimation);
            }
            else if (m_bIsFinish)
            {
                Restart();
            }
        }   // End cluesShape exists

        return nModifiedBitMask;
    }   // End SetHintFinish

    public Vector3 GetCluePosition(int nClueId)
    {
        return nClueId >= 0 && nClueId < m_views.Length ? m_views[nClueId].transform.position : Vector3.zero;
    }

    public Vector2 GetClueSize(int nClueId)
    {
        if (nClueId >= 0 && nClueId < m_views.Length)
        {
            RectTransform recTrans = m_views[nClueId].transform as RectTransform;

            return recTrans.rect.size;
        }
        else
        {
            return Vector3.zero;
        }
    }

    public Vector3[] GetCluesPosition()
    {
        Vector3[] cluesPosition = new Vector3[m_views.Length];

        for (int i = 0; i < cluesPosition.Length; i++)
        {
            cluesPosition[i] = GetCluePosition(i);
        }

        return cluesPosition;
    }

    public Vector2[] GetCluesSize()
    {
        Vector2[] cluesSize = new Vector2[m_views.Length];

        for (int i = 0; i < cluesSize.Length; i++)
        {
            cluesSize[i] = GetClueSize(i);
        }

        return cluesSize;
    }

    public void BounceClues(bool bBounce, List<int> cluesIdList)
    {
        // A null list bounces every clue; out-of-range ids are skipped.
        for (int i = 0, nMax = cluesIdList == null ? m_views.Length : cluesIdList.Count; i < nMax; ++i)
        {
            int nCluesId = cluesIdList == null ? i : cluesIdList[i];
            if (nCluesId >= 0 && nCluesId < m_views.Length)
            {
                m_views[nCluesId].HighlightHint(bBounce);
            }
        }
    }

    public void PoolClueObjects()
    {
        PoolManager poolMgr = lwSingletonMonoBehaviour<GameSingleton>.instance.poolManager;
        if (poolMgr != null)
        {
            if (m_views != null)
            {
                for (int i = 0, nMax = m_views.Length; i < nMax; ++i)
                {
                    ClueView clueView = m_views[i];
                    if (clueView != null)
                    {
                        // Each view is prepared before it returns to the pool and the array is
                        // dropped, so a second call does nothing.
                        clueView.PrepareToBePooled();
                        poolMgr.FreeInstance(PoolManager.PoolType.Clue, clueView.gameObject);
                    }
                }
                m_views = null;
            }

            if (m_cluesShape != null)
            {
                // Returned to the pool matching its direction, which is the one it was taken from
                // in Init.
                if (m_cluesShape.eDir == CluesShapeManager.Direction.Horizontal)
                {
                    poolMgr.FreeInstance(PoolManager.PoolType.ClueShapeH, m_cluesShape.gameObject);
                }
                else
                {
                    poolMgr.FreeInstance(PoolManager.PoolType.ClueShapeV, m_cluesShape.gameObject);
                }
                m_cluesShape = null;
            }
        }   // End pool manager valid
    }   // End PoolClueObjects

    /// <summary>
    /// Rebuilds every hidden mark from scratch. Only hidden clues still Idle get one.
    /// </summary>
    private void UpdateHiddenCluesVisuals()
    {
        if (m_hiddenMarkRootTransform == null || m_views == null)
        {
            return;
        }

        int nViewCount = m_views.Length;
        if (nViewCount == 0)
        {
            return;
        }

        // Delete previous all previews child objects before moving on
        foreach (Transform child in m_hiddenMarkRootTransform)
        {
            Destroy(child.gameObject);
        }

        // Fetch Image component (setting any Image component that has ClueHidden flag as sprite type SpriteType should suffice)
        Image hiddenMarkImageBase = lwAssetHolder.GetArrayAssetElement<Image>("View", (int)lwAssetHolder.ViewAssets.ClueHiddenMark_1);

        // View-level rotation offset
        Quaternion qOffsetRot = hiddenMarkImageBase.transform.rotation;

        if (m_bRowTable)
        {
            RectTransform currentHiddenGroupTransform = null;
            int nBoundsXStartIndex = -1;

            // Runs to nViewCount inclusive so a run of hidden clues that reaches the end is still
            // closed.
            for (int i = 0; i <= nViewCount; ++i)
            {
                if (i < nViewCount && m_views[i].shouldHide && m_views[i].clueState == ClueView.ClueState.Normal)
                {
                    // Check if start index already marked, if not then new sequence
                    if (currentHiddenGroupTransform == null)
                    {
                        // Create new merged-hidden-clues image if needed
                        Image newHiddenMarkImage = GameObject.Instantiate(hiddenMarkImageBase);

                        newHiddenMarkImage.transform.SetParent(m_hiddenMarkRootTransform, false);
                        // Reset rotation as the instantiate aligns with hidden holder parent
                        newHiddenMarkImage.transform.rotation = Quaternion.identity;
                        // Choose either ending or mid sprite depending on index
                        newHiddenMarkImage.sprite = m_cluesShape.hiddenSpriteArray[i == 0 ? 0 : 1];
                        newHiddenMarkImage.material = m_cluesShape.hiddenMat;
                        newHiddenMarkImage.color = m_cluesShape.color;

                        currentHiddenGroupTransform = newHiddenMarkImage.rectTransform;
                        nBoundsXStartIndex = i;
                    }   // End create a new hidden group
                }   // End current view going to be added to the sequence
                else if (currentHiddenGroupTransform != null)
                {
                    // Closing off a group, overtaking any rotation afterwards
                    int nGroupCount = (i - nBoundsXStartIndex);

                    Vector2 v2Center = Vector2.zero;
                    float fBoundLeft = float.MaxValue, fBoundRight = float.MinValue;
                    float fBoundBottom = float.MaxValue, fBoundTop = float.MinValue;
                    for (int j = nBoundsXStartIndex; j < i; j++)
                    {
                        Rect viewReplaceRect = m_views[j].hiddenMarkRect;
                        // Each rect keeps its centre but takes the shape's height, so merged marks
                        // line up with the shape.
                        viewReplaceRect.y += (viewReplaceRect.height - m_cluesShape.rect.height) * 0.5f;
                        viewReplaceRect.height = m_cluesShape.rect.height;
                        v2Center += viewReplaceRect.center;
                        fBoundLeft = Mathf.Min(fBoundLeft, viewReplaceRect.xMin);
                        fBoundRight = Mathf.Max(fBoundRight, viewReplaceRect.xMax);
                        fBoundBottom = Mathf.Min(fBoundBottom, viewReplaceRect.yMin);
                        fBoundTop = Mathf.Max(fBoundTop, viewReplaceRect.yMax);
                    }   // End loop for calculating bounds between both indices

                    Vector2 sizeDelta = new Vector2((fBoundRight - fBoundLeft), (fBoundTop - fBoundBottom));
                    currentHiddenGroupTransform.sizeDelta = sizeDelta;
                    // The group sits at the mean of its clue centres, and its size covers all of
                    // them. Two clues centred at x 0 and 100 give centre 50.
                    currentHiddenGroupTransform.position = v2Center / nGroupCount;
                    // Override z to match shapes z (make sure this is happening after the position as otherwise the up might return a mix)
                    currentHiddenGroupTransform.localPosition += Vector3.back * currentHiddenGroupTransform.localPosition.z;
                    // Begone, rotation done on top
                    currentHiddenGroupTransform.rotation = qOffsetRot;

                    currentHiddenGroupTransform = null;
                    nBoundsXStartIndex = -1;
                }   // End ending off current hidden group
            }   // End for view count
        }   // End update for rows
        else
        {
            // Cols don't have sequence unification, per specifications, hence much simpler code
            for (int i = 0; i < nViewCount; i++)
            {
                if (m_views[i].shouldHide && m_views[i].clueState == ClueView.ClueState.Normal)
                {
                    // Create new merged-hidden-clues image
                    Image newHiddenMarkImage = GameObject.Instantiate(hiddenMarkImageBase);

                    newHiddenMarkImage.transform.SetParent(m_hiddenMarkRootTransform, false);
                    // Reset rotation as the instantiate aligns with hidden holder parent
                    newHiddenMarkImage.transform.rotation = Quaternion.identity;
                    // Choose either ending or mid sprite depending on index
                    newHiddenMarkImage.sprite = m_cluesShape.hiddenSpriteArray[i == 0 ? 2 : 3];
                    newHiddenMarkImage.material = m_cluesShape.hiddenMat;
                    newHiddenMarkImage.color = m_cluesShape.color;

                    RectTransform currentHiddenTransform = newHiddenMarkImage.rectTransform;

                    Rect viewReplaceRect = m_views[i].hiddenMarkRect;
                    // Don't expand too far left or right
                    viewReplaceRect.x += (viewReplaceRect.width - m_cluesShape.rect.width) * 0.5f;
                    viewReplaceRect.width = m_cluesShape.rect.width;

                    currentHiddenTransform.sizeDelta = viewReplaceRect.size;
                    currentHiddenTransform.position = viewReplaceRect.center;
                    // Override z to match shapes z (make sure this is happening after the position as otherwise the up might return a mix)
                    currentHiddenTransform.localPosition += Vector3.back * currentHiddenTransform.localPosition.z;

                    newHiddenMarkImage.transform.rotation = qOffsetRot;
                }   // End current view going to be added to the sequence
            }   // End for view count
        }   // End update visuals only for columns
    }   // End UpdateHiddenCluesVisuals

    #region Routines

    private IEnumerator FadeToRoutine(float targetAlpha, float duration)
    {
        if (duration <= 0)
        {
            m_canvasGroup.alpha = targetAlpha;
        }
        else
        {
            float distance = Mathf.Abs(m_canvasGroup.alpha - targetAlpha);
            float speed = distance / duration;

            // Ends exactly on the target because MoveTowards never overshoots it.
            while (m_canvasGroup.alpha != targetAlpha)
            {
                m_canvasGroup.alpha = Mathf.MoveTowards(m_canvasGroup.alpha, targetAlpha, Time.deltaTime * speed);
                yield return null;
            }
        }
    }

    #endregion //Routines

    #region Engine Methods

    protected override void OnDestroy()
    {
        // The pool lives on the game singleton, so nothing is pooled once that is gone.
        if (lwSingletonMonoBehaviour<GameSingleton>.IsInstanceValid())
        {
            PoolClueObjects();
        }
        base.OnDestroy();
    }

    #endregion //Engine Methods
}
