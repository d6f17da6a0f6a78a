/*
 * Splits this object's rectangle among its children along one axis, in proportion to per-child
 * weights, by setting each child's anchors. CalculateChildrenWeights gathers the children, their
 * weights (from lwWeightedLayoutElement, else 1) and the total, and registers which child
 * properties the layout drives. SetLayoutHorizontal or SetLayoutVertical, whichever matches the
 * chosen axis, then walks the children, adds up anchor fractions and applies half the spacing as
 * offsets on each inner edge. Changing a property, or waking, marks the layout for rebuild.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Runs in the editor too, so children rearrange while editing.
/// </summary>
[ExecuteInEditMode]
[AddComponentMenu("Layout/garretec/Weighted Layout", 140)]
public class lwWeightedLayout : UIBehaviour, ILayoutController, ILayoutGroup
{
    public enum LayoutType
    {
        Vertical = 0,
        Horizontal = 1
    };

    [SerializeField]
    protected LayoutType m_eLayout = LayoutType.Vertical;
    [Tooltip("Distance in pixels separating elements")]
    [SerializeField]
    protected float m_fSpacing;
    [Tooltip("If layout is vertical, forces the object to take all the horizontal space, and vice-versa")]
    [SerializeField]
    protected bool m_bChildForceExpand = true;
    
    /// <summary>
    /// Records the child RectTransform properties this layout controls; it is cleared and refilled
    /// on every pass, so only the current children stay driven.
    /// </summary>
    private DrivenRectTransformTracker m_drtt = new DrivenRectTransformTracker();

    public bool bChildForceExpand
    {
        get { return m_bChildForceExpand; }
        set { m_bChildForceExpand = value; SetDirty(); }
    }

    public LayoutType eLayout
    {
        get { return m_eLayout; }
        set { m_eLayout = value; SetDirty(); }
    }

    public float fSpacing
    {
        get { return m_fSpacing; }
        set { m_fSpacing = value; SetDirty(); }
    }


    protected override void Awake()
    {
        base.Awake();
        SetDirty();
    }

    /// <summary>
    /// Called by the layout system during a rebuild; it does nothing unless the layout is
    /// horizontal.
    /// </summary>
    public void SetLayoutHorizontal()
    {
        if (m_eLayout == LayoutType.Horizontal)
        {
            // Each inner edge gets half the spacing, so two neighbours together leave the full
            // gap: a spacing of 10 insets each side by 5.
            float fSpacing = m_fSpacing * 0.5f;

            RectTransform[] rtChildren;
            uint[] nWeights;
            uint nWeightsTotal = CalculateChildrenWeights(out rtChildren, out nWeights);
            
            float fAnchorMin = 0;
            for (int i = 0; i < rtChildren.Length; i++)
            {
                // With force expand the child spans the full height; otherwise its current
                // vertical anchors and offsets are kept.
                rtChildren[i].anchorMin = new Vector2(fAnchorMin, m_bChildForceExpand ? 0.0f : rtChildren[i].anchorMin.y);
                // Weights 1, 2, 1 (total 4) give anchor ranges 0-0.25, 0.25-0.75 and 0.75-1 along
                // x.
                fAnchorMin += ((float)nWeights[i]/(float)nWeightsTotal);
                rtChildren[i].anchorMax = new Vector2(fAnchorMin, m_bChildForceExpand ? 1.0f : rtChildren[i].anchorMax.y);

                // Inner children are inset on both sides, while the first keeps its left edge
                // flush and the last its right edge, so the outer border has no gap.
                if ((i > 0) && (i < (rtChildren.Length - 1)))
                {
                    rtChildren[i].offsetMin = new Vector2(fSpacing, m_bChildForceExpand ? 0.0f : rtChildren[i].offsetMin.y);
                    rtChildren[i].offsetMax = new Vector2(-fSpacing, m_bChildForceExpand ? 0.0f : rtChildren[i].offsetMax.y);
                }
                else if (i == 0)
                {
                    rtChildren[i].offsetMin = new Vector2(0, m_bChildForceExpand ? 0.0f : rtChildren[i].offsetMin.y);
                    rtChildren[i].offsetMax = new Vector2(-fSpacing, m_bChildForceExpand ? 0.0f : rtChildren[i].offsetMax.y);
                }
                else
                {
                    rtChildren[i].offsetMin = new Vector2(fSpacing, m_bChildForceExpand ? 0.0f : rtChildren[i].offsetMin.y);
                    rtChildren[i].offsetMax = new Vector2(0, m_bChildForceExpand ? 0.0f : rtChildren[i].offsetMax.y);
                }
            }
        }
    }


    public void SetLayoutVertical()
    {
        if (m_eLayout == LayoutType.Vertical)
        {
            float fSpacing = m_fSpacing * 0.5f;

            RectTransform[] rtChildren;
            uint[] nWeights;
            uint nWeightsTotal = CalculateChildrenWeights(out rtChildren, out nWeights);

            float fAnchorMin = 0;
            // Walks from the last child to the first while the anchors grow upward from 0, so the
            // first child ends at the top and hierarchy order reads top to bottom.
            for (int i = (rtChildren.Length - 1); i >= 0; i--)
            {
                rtChildren[i].anchorMin = new Vector2(m_bChildForceExpand ? 0.0f : rtChildren[i].anchorMin.x, fAnchorMin);
                fAnchorMin += ((float)nWeights[i] / (float)nWeightsTotal);
                rtChildren[i].anchorMax = new Vector2(m_bChildForceExpand ? 1.0f : rtChildren[i].anchorMax.x, fAnchorMin);

                // Child 0, at the top, keeps its top edge flush and the last child, at the bottom,
                // keeps its bottom edge flush; the rest are inset above and below.
                if ((i > 0) && (i < (rtChildren.Length - 1)))
                {
                    rtChildren[i].offsetMin = new Vector2(m_bChildForceExpand ? 0.0f : rtChildren[i].offsetMin.x, fSpacing);
                    rtChildren[i].offsetMax = new Vector2(m_bChildForceExpand ? 0.0f : rtChildren[i].offsetMax.x, -fSpacing);
                }
                else if (i == 0)
                {
                    rtChildren[i].offsetMin = new Vector2(m_bChildForceExpand ? 0.0f : rtChildren[i].offsetMin.x, fSpacing);
                    rtChildren[i].offsetMax = new Vector2(m_bChildForceExpand ? 0.0f : rtChildren[i].offsetMax.x, 0);
                }
                else
                {
                    rtChildren[i].offsetMin = new Vector2(m_bChildForceExpand ? 0.0f : rtChildren[i].offsetMin.x, 0);
                    rtChildren[i].offsetMax = new Vector2(m_bChildForceExpand ? 0.0f : rtChildren[i].offsetMax.x, -fSpacing);
                }
            }
        }
    }

    /// <summary>
    /// Fills both arrays by child index and returns the sum of the weights, which the layout
    /// methods divide by to turn each weight into a fraction.
    /// </summary>
    private uint CalculateChildrenWeights(out RectTransform[] rtChildren, out uint[] nWeights)
    {
        m_drtt.Clear();
        uint nWeightsTotal = 0;

        rtChildren = new RectTransform[transform.childCount];
        nWeights = new uint[transform.childCount];

        int idx = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            // The vertical case visits children in reverse, but each child still lands at its own
            // index, so both arrays keep hierarchy order.
            if (m_eLayout == LayoutType.Vertical) idx = (transform.childCount - 1) - i; else idx = i;
            rtChildren[idx] = transform.GetChild(idx) as RectTransform;

            lwWeightedLayoutElement layoutElement = rtChildren[idx].GetComponent<lwWeightedLayoutElement>();
            if (layoutElement != null)
            {
                switch (m_eLayout)
                {
                    case LayoutType.Vertical: nWeights[idx] = layoutElement.nWeight; break;
                    case LayoutType.Horizontal: nWeights[idx] = layoutElement.nWeight; break;
                }
            }
            else
            {
                // Children without a weight element count as weight 1.
                nWeights[idx] = 1;
            }

            switch (m_eLayout)
            {
                // The layout axis is always driven; the other axis is driven only when force
                // expand overrides it.
                case LayoutType.Vertical:
                    m_drtt.Add(this, rtChildren[idx], DrivenTransformProperties.AnchoredPositionY | DrivenTransformProperties.AnchorMinY | DrivenTransformProperties.AnchorMaxY | DrivenTransformProperties.SizeDeltaY);
                    if (m_bChildForceExpand) m_drtt.Add(this, rtChildren[idx], DrivenTransformProperties.AnchoredPositionX | DrivenTransformProperties.AnchorMinX | DrivenTransformProperties.AnchorMaxX | DrivenTransformProperties.SizeDeltaX);
                    break;
                case LayoutType.Horizontal:
                    m_drtt.Add(this, rtChildren[idx], DrivenTransformProperties.AnchoredPositionX | DrivenTransformProperties.AnchorMinX | DrivenTransformProperties.AnchorMaxX | DrivenTransformProperties.SizeDeltaX);
                    if (m_bChildForceExpand) m_drtt.Add(this, rtChildren[idx], DrivenTransformProperties.AnchoredPositionY | DrivenTransformProperties.AnchorMinY | DrivenTransformProperties.AnchorMaxY | DrivenTransformProperties.SizeDeltaY);
                    break;
            }

            nWeightsTotal += nWeights[idx];
        }

        return nWeightsTotal;
    }

    /// <summary>
    /// Skipped while inactive; otherwise it queues a rebuild, during which the layout system calls
    /// SetLayoutHorizontal and then SetLayoutVertical.
    /// </summary>
    protected void SetDirty()
    {
        if (!IsActive())
            return;

        LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
    }
}
