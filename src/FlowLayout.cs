/*
 * Places this object's child rects in wrapping lines. Each child advances along a main axis until
 * the next one would pass the padded edge, and then a new line starts further along the secondary
 * axis. m_direction picks which axis is main and which way each axis runs. ComputeData turns that
 * into start and stop offsets inside the padding, and collects every child's min and preferred
 * size as (main, secondary) pairs. The input passes report a size from a simulated wrap, and both
 * set passes run the full placement: preferred sizes first, min sizes when the preferred result
 * exceeds the rect.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


[AddComponentMenu("Layout/Flow Layout", 152)]
public class FlowLayout : LayoutGroup
{
    /// <summary>
    /// The first part of each name is the main axis and the way children advance along a line; the
    /// second part is the way successive lines stack.
    /// </summary>
    private enum Direction
    {
        GoRightThenGoDown,
        GoRightThenGoUp,
        GoLeftThenGoDown,
        GoLeftThenGoUp,
        GoDownThenGoRight,
        GoDownThenGoLeft,
        GoUpThenGoRight,
        GoUpThenGoLeft
    }

    /// <summary>
    /// Read by ComputeData on every input and placement pass, so a change takes effect at the next
    /// layout rebuild.
    /// </summary>
    [SerializeField] private Direction m_direction;
    /// <summary>
    /// Spacing stays in x/y terms: x is the gap between horizontal neighbours, y between vertical
    /// ones. Code indexes it with the main or secondary axis, or reorders it through
    /// GetSpacingVector.
    /// </summary>
    [SerializeField] private Vector2 m_spacing;

    public override void CalculateLayoutInputHorizontal()
    {
        // The base call rebuilds rectChildren, the list that every later step in this class reads,
        // including the vertical input pass, which does not call its base.
        base.CalculateLayoutInputHorizontal();
        CalculateLayoutInputForAxis(0);
    }

    public override void CalculateLayoutInputVertical()
    {
        // Runs the same full size calculation as the horizontal pass but reports only the y
        // component.
        CalculateLayoutInputForAxis(1);
    }

    public override void SetLayoutHorizontal()
    {
        // Both set passes run the complete placement of both axes, so children are positioned
        // twice per layout rebuild with the same inputs.
        UpdateChildrenTransform();
    }

    public override void SetLayoutVertical()
    {
        UpdateChildrenTransform();
    }

    private void CalculateLayoutInputForAxis(int axis)
    {
        Vector2 minSize;
        Vector2 preferredSize;
        // Both sizes already include padding. They depend on the rect's current width or height,
        // because that bounds how many children fit on one line.
        CalculateLayoutSizes(out minSize, out preferredSize);

        // choose this layout preferred size for parent layout group
        this.SetLayoutInputForAxis(minSize[axis], preferredSize[axis], -1, axis);
    }

    /// <summary>
    /// Runs the wrapping simulation twice with the same available main-axis space: once with child
    /// min sizes, once with preferred sizes.
    /// </summary>
    private void CalculateLayoutSizes(out Vector2 minSize, out Vector2 preferredSize)
    {
        // compute mandatory info
        int mainAxis;
        int mainAxisDirection;
        float mainAxisStartOffset;
        float mainAxisStopOffset;
        int secundaryAxisDirection;
        float secundaryAxisStartOffset;
        Vector2[] childrenMinSize;
        Vector2[] childrenPreferredSize;
        ComputeData(out mainAxis, out mainAxisDirection, out mainAxisStartOffset, out mainAxisStopOffset,
            out secundaryAxisDirection, out secundaryAxisStartOffset, out childrenMinSize, out childrenPreferredSize);

        // compute layout size
        minSize = CalculateLayoutSize(mainAxis, mainAxisDirection, mainAxisStartOffset, mainAxisStopOffset, childrenMinSize);
        preferredSize = CalculateLayoutSize(mainAxis, mainAxisDirection, mainAxisStartOffset, mainAxisStopOffset, childrenPreferredSize);
    }

    /// <summary>
    /// Gathers everything the size and placement passes share. The offsets are measured in the
    /// rect's local space from its lower-left corner with y growing upward, and a direction of 1 or
    /// -1 says whether positions grow or shrink along that axis.
    /// </summary>
    private void ComputeData(out int mainAxis, out int mainAxisDirection, out float mainAxisStartOffset, out float mainAxisStopOffset,
        out int secundaryAxisDirection, out float secundaryAxisStartOffset,
        out Vector2[] childrenMinSize, out Vector2[] childrenPreferredSize)
    {
        // compute main axis
        int secundaryAxis;
        // Horizontal directions make x (0) the main axis and y the secondary one; vertical
        // directions swap them.
        switch (m_direction)
        {
            case Direction.GoRightThenGoDown:
            case Direction.GoRightThenGoUp:
            case Direction.GoLeftThenGoDown:
            case Direction.GoLeftThenGoUp:
                mainAxis = 0;
                secundaryAxis = 1;
                break;

            case Direction.GoDownThenGoRight:
            case Direction.GoDownThenGoLeft:
            case Direction.GoUpThenGoRight:
            case Direction.GoUpThenGoLeft:
                mainAxis = 1;
                secundaryAxis = 0;
                break;

            // Only reached for a value outside the enum; it falls back to horizontal lines.
            default:
                mainAxis = 0;
                secundaryAxis = 1;
                break;
        }

        // prepare helpers
        switch (m_direction)
        {
            // Example: right then down starts each line at padding.left, stops at width minus
            // padding.right, and starts the first line just below the top padding, moving downward
            // (-1).
            case Direction.GoRightThenGoDown:
                mainAxisStartOffset = padding.left;
                mainAxisStopOffset = rectTransform.rect.width - padding.right;
                secundaryAxisStartOffset = rectTransform.rect.height - padding.top;
                mainAxisDirection = 1;
                secundaryAxisDirection = -1;
                break;
            case Direction.GoRightThenGoUp:
                mainAxisStartOffset = padding.left;
                mainAxisStopOffset = rectTransform.rect.width - padding.right;
                secundaryAxisStartOffset = padding.bottom;
                mainAxisDirection = 1;
                secundaryAxisDirection = 1;
                break;
            case Direction.GoLeftThenGoDown:
                mainAxisStartOffset = rectTransform.rect.width - padding.right;
                mainAxisStopOffset = padding.left;
                secundaryAxisStartOffset = rectTransform.rect.height - padding.top;
                mainAxisDirection = -1;
                secundaryAxisDirection = -1;
                break;
            case Direction.GoLeftThenGoUp:
                mainAxisStartOffset = rectTransform.rect.width - padding.right;
                mainAxisStopOffset = padding.left;
                secundaryAxisStartOffset = padding.bottom;
                mainAxisDirection = -1;
                secundaryAxisDirection = 1;
                break;
            // For the vertical directions the main axis runs between the top and bottom padding,
            // and lines stack from the left or right padding.
            case Direction.GoDownThenGoRight:
                mainAxisStartOffset = rectTransform.rect.height - padding.top;
                mainAxisStopOffset = padding.bottom;
                secundaryAxisStartOffset = padding.left;
                mainAxisDirection = -1;
                secundaryAxisDirection = 1;
                break;
            case Direction.GoDownThenGoLeft:
                mainAxisStartOffset = rectTransform.rect.height - padding.top;
                mainAxisStopOffset = padding.bottom;
                secundaryAxisStartOffset = rectTransform.rect.width - padding.right;
                mainAxisDirection = -1;
                secundaryAxisDirection = -1;
                break;
            case Direction.GoUpThenGoRight:
                mainAxisStartOffset = padding.bottom;
                mainAxisStopOffset = rectTransform.rect.height - padding.top;
                secundaryAxisStartOffset = padding.left;
                mainAxisDirection = 1;
                secundaryAxisDirection = 1;
                break;
            case Direction.GoUpThenGoLeft:
                mainAxisStartOffset = padding.bottom;
                mainAxisStopOffset = rectTransform.rect.height - padding.top;
                secundaryAxisStartOffset = rectTransform.rect.width - padding.right;
                mainAxisDirection = 1;
                secundaryAxisDirection = -1;
                break;
            // With every direction at zero the available space computes to 0, so each child ends
            // up alone on its own line.
            default:
                mainAxisStartOffset = 0;
                mainAxisStopOffset = 0;
                secundaryAxisStartOffset = 0;
                mainAxisDirection = 0;
                secundaryAxisDirection = 0;
                break;
        }

        // collect children sizes
        childrenMinSize = new Vector2[rectChildren.Count];
        childrenPreferredSize = new Vector2[rectChildren.Count];
        for (int i = 0; i < rectChildren.Count; ++i)
        {
            RectTransform child = rectChildren[i];
            float minPrimary = LayoutUtility.GetMinSize(child, mainAxis);
            float prefPrimary = LayoutUtility.GetPreferredSize(child, mainAxis);
            float minSecondary = LayoutUtility.GetMinSize(child, secundaryAxis);
            float preferredSecondary = LayoutUtility.GetPreferredSize(child, secundaryAxis);

            childrenMinSize[i] = new Vector2(minPrimary, minSecondary);
            childrenPreferredSize[i] = new Vector2(prefPrimary, preferredSecondary);
        }
    }

    /// <summary>
    /// Returns the whole content size in x/y order, padding included, for the given child sizes.
    /// Example: horizontal, 100 available, children 40x20, 40x30 and 40x10, spacing (10, 5). The
    /// first line holds two children, 40+10+40 = 90. The third would reach 140, so it wraps. The
    /// result is x 90 and y 30+5+10 = 45, plus padding.
    /// </summary>
    private Vector2 CalculateLayoutSize(int mainAxis, int mainAxisDirection,
        float mainAxisStartOffset, float mainAxisStopOffset,
        Vector2[] childrenSizes)
    {          
        // compute how many space we can use on main axis
        float mainAxisAvailableSpace = CalculateAvailableSpaceOnAxis(mainAxisDirection, mainAxisStartOffset, mainAxisStopOffset);

        // calculate sizes with main axis priority
        Vector2 layoutSize = CalculateLayoutContentSizeBasedOnAxisPriority(mainAxisAvailableSpace, childrenSizes, GetSpacingVector(mainAxis, m_spacing));
        // The simulation works in (main, secondary) order, so a vertical main axis must be swapped
        // back to x/y before padding is added.
        if (mainAxis == 1)
        {
            float swap = layoutSize.x;
            layoutSize.x = layoutSize.y;
            layoutSize.y = swap;
        }

        // add padding
        layoutSize.x += padding.horizontal;
        layoutSize.y += padding.vertical;

        return layoutSize;
    }

    /// <summary>
    /// The result is the distance from start to stop measured along the direction, for example
    /// (10 - 190) * -1 = 180.
    /// </summary>
    private static float CalculateAvailableSpaceOnAxis(int axisDirection, float startOffset, float stopOffset)
    {
        // compute how many space we can use on axis
        float mainAxisAvailableSpace = (stopOffset - startOffset) * axisDirection;
        // The space is cleared when it is negative along the direction.
        if (mainAxisAvailableSpace < 0)
        {
            mainAxisAvailableSpace = 0; // case of children at the other side of the panel
        }

        // Zero space still places every child, one per line, because both wrapping loops always
        // accept the first child of a line.
        return mainAxisAvailableSpace;
    }

    /// <summary>
    /// Swapping is its own inverse, so this converts an (x, y) pair to (main, secondary) and also
    /// back again, as the placement loop does for child sizes.
    /// </summary>
    private static Vector2 GetSpacingVector(int mainAxis, Vector2 spacing)
    {
        if (mainAxis == 0)
        {
            return spacing;
        }
        else
        {
            return new Vector2(spacing.y, spacing.x);
        }
    }

    /// <summary>
    /// Greedy wrap on pairs already in (main, secondary) order, spacing included. The result's x is
    /// the longest line and its y is the sum of line thicknesses plus one spacing between
    /// consecutive lines.
    /// </summary>
    private static Vector2 CalculateLayoutContentSizeBasedOnAxisPriority(float mainAxisAvailableSpace, Vector2[] childrenSizes, Vector2 spacing)
    {
        Vector2 layoutSize = Vector2.zero;

        // algorithm on primary axis
        float currentMainAxisSize = 0.0f;
        int nbElementAdded = 0;
        float secundaryAxisCurrentLineHeight = 0.0f;
        // A child moves to a new line only when its line already holds one and spacing plus the
        // child would exceed the space. A child longer than the space therefore sits alone and
        // widens the result past the available space.
        for (int i = 0; i < childrenSizes.Length; ++i)
        {
            // check insert new row          
            if ((nbElementAdded > 0) && (currentMainAxisSize + spacing[0] + childrenSizes[i].x > mainAxisAvailableSpace))
            {
                // insert new line
                layoutSize.x = Mathf.Max(layoutSize.x, currentMainAxisSize);
                // Line spacing is added only when another line follows; the final line is added
                // below without it.
                layoutSize.y += secundaryAxisCurrentLineHeight + spacing[1];

                // reset for next element
                nbElementAdded = 0;
                currentMainAxisSize = 0;
                secundaryAxisCurrentLineHeight = 0;
            }

            // add the size
            currentMainAxisSize += (nbElementAdded > 0 ? spacing[0] : 0.0f) + childrenSizes[i].x;
            secundaryAxisCurrentLineHeight = Mathf.Max(secundaryAxisCurrentLineHeight, childrenSizes[i].y);
            ++nbElementAdded;
        }

        // finally insert current size of line
        if (childrenSizes.Length > 0)
        {
            // With no children nothing is added, so the size is zero and only padding remains.
            layoutSize.x = Mathf.Max(layoutSize.x, currentMainAxisSize);
            layoutSize.y += secundaryAxisCurrentLineHeight;
        }

        return layoutSize;
    }

    /// <summary>
    /// The choice is all or nothing: if the preferred layout exceeds the rect in either dimension,
    /// every child is placed at its min size, even when that also overflows.
    /// </summary>
    private void UpdateChildrenTransform()
    {
        // compute mandatory info
        int mainAxis;
        int mainAxisDirection;
        float mainAxisStartOffset;
        float mainAxisStopOffset;
        int secundaryAxisDirection;
        float secundaryAxisStartOffset;
        Vector2[] childrenMinSize;
        Vector2[] childrenPreferredSize;
        ComputeData(out mainAxis, out mainAxisDirection, out mainAxisStartOffset, out mainAxisStopOffset,
            out secundaryAxisDirection, out secundaryAxisStartOffset, out childrenMinSize, out childrenPreferredSize);

        // compute preferred size
        Vector2 preferredLayoutSize = CalculateLayoutSize(mainAxis, mainAxisDirection, mainAxisStartOffset, mainAxisStopOffset, childrenPreferredSize);

        // update children
        if (((preferredLayoutSize.x > this.rectTransform.rect.width)
            || (preferredLayoutSize.y > this.rectTransform.rect.height)))
        {
            // can't be good with preferred size => try with min size
            UpdateChildrenTransformUsingSizes(mainAxis, mainAxisDirection, mainAxisStartOffset, mainAxisStopOffset,
                secundaryAxisDirection, secundaryAxisStartOffset, childrenMinSize);
        }
        else
        {
            // Preferred sizes fit inside the rect in both dimensions, so every child gets its
            // preferred size.
            UpdateChildrenTransformUsingSizes(mainAxis, mainAxisDirection, mainAxisStartOffset, mainAxisStopOffset,
                secundaryAxisDirection, secundaryAxisStartOffset, childrenPreferredSize);
        }
    }

    /// <summary>
    /// Every child is anchored on the one point that childAlignment names: x 0, 0.5 or 1 from left
    /// to right, y 1, 0.5 or 0 from upper to lower.
    /// </summary>
    private void GetChildAnchors(out Vector2 anchorMin, out Vector2 anchorMax)
    {
        anchorMin = new Vector2(GetAlignmentOnAxis(0), 1.0f - GetAlignmentOnAxis(1));
        anchorMax = anchorMin;
    }

    /// <summary>
    /// Repeats the same greedy wrap as the size pass, using the &lt;= counterpart of its &gt; test
    /// so lines break at the same children. Each finished line is then positioned. The full layout
    /// size is needed to offset the secondary axis for the chosen alignment.
    /// </summary>
    private void UpdateChildrenTransformUsingSizes(int mainAxis, int mainAxisDirection, float mainAxisStartOffset, float mainAxisStopOffset,
        int secundaryAxisDirection, float secundaryAxisStartOffset,
        Vector2[] childrenSizes)
    {
        // compute how many space we can use on main axis
        float mainAxisAvailableSpace = CalculateAvailableSpaceOnAxis(mainAxisDirection, mainAxisStartOffset, mainAxisStopOffset);

        // compute secundary axis
        int secundaryAxis = (mainAxis == 0 ? 1 : 0);

        // get children anchors
        Vector2 anchorMin, anchorMax;
        GetChildAnchors(out anchorMin, out anchorMax);

        // compute layout size
        Vector2 layoutSize = CalculateLayoutSize(mainAxis, mainAxisDirection, mainAxisStartOffset, mainAxisStopOffset, childrenSizes);

        // update children position
        float currentSecondaryAxisOffset = 0.0f;
        // Children are consumed in rectChildren order. currentSecondaryAxisOffset grows by each
        // finished line's thickness plus the secondary spacing.
        int iChildrenProcessed = 0;
        while (iChildrenProcessed < rectChildren.Count)
        {
            float currentLineOffset = 0.0f;
            float currentLineMaxRequestedOffsetOnSecondaryAxis = 0.0f;
            List<int> iChildrenOnCurrentLine = new List<int>();

            // add elements of line
            while ((iChildrenProcessed < rectChildren.Count) && ((iChildrenOnCurrentLine.Count == 0) || (currentLineOffset + m_spacing[mainAxis] + childrenSizes[iChildrenProcessed].x <= mainAxisAvailableSpace)))
            {
                // With a negative main direction each new child goes to the front, so the loop
                // below visits that line's children in reverse processing order.
                if (mainAxisDirection < 0)
                {
                    iChildrenOnCurrentLine.Insert(0, iChildrenProcessed); // left or top
                }
                else
                {
                    iChildrenOnCurrentLine.Insert(iChildrenOnCurrentLine.Count, iChildrenProcessed); // right or bottom
                }

                // manage offset
                if (iChildrenOnCurrentLine.Count > 1)
                {
                    // Spacing is counted only between children, matching the size pass, so
                    // currentLineOffset ends as the line's total length.
                    currentLineOffset += m_spacing[mainAxis]; // have a spacing
                }
                currentLineOffset += childrenSizes[iChildrenProcessed].x;
                // The line's thickness is its thickest child; the next line starts after it.
                currentLineMaxRequestedOffsetOnSecondaryAxis = Mathf.Max(currentLineMaxRequestedOffsetOnSecondaryAxis, childrenSizes[iChildrenProcessed].y);

                // next child
                iChildrenProcessed += 1;
            }

            // add elements that already processed (computed sizes are aligned in reverse of direction)
            if (iChildrenOnCurrentLine.Count > 0)
            {
                // Every line restarts at the main-axis start offset; only the secondary offset
                // carries over between lines.
                float currentTargetChildOffset = mainAxisStartOffset;

                for (int i = 0; i < iChildrenOnCurrentLine.Count; ++i)
                {
                    RectTransform child = rectChildren[iChildrenOnCurrentLine[i]];
                    // Turns the stored (main, secondary) size back into x/y so it can be written
                    // to the RectTransform.
                    Vector2 childSize = GetSpacingVector(mainAxis, childrenSizes[iChildrenOnCurrentLine[i]]);

                    // state that we manage child their transform
                    m_Tracker.Add(this, child, DrivenTransformProperties.Anchors
                        | DrivenTransformProperties.AnchoredPositionX
                        | DrivenTransformProperties.AnchoredPositionY
                        | DrivenTransformProperties.SizeDeltaX
                        | DrivenTransformProperties.SizeDeltaY);

                    // processing child position
                    child.anchorMin = anchorMin;
                    // All children share one point anchor taken from childAlignment, so
                    // anchoredPosition is measured from that point.
                    child.anchorMax = anchorMax;
                        
                    // Example, upper-left alignment with a horizontal main axis: anchor x is 0, so
                    // the x offset is half the child width plus the running offset plus i times
                    // spacing. Widths 40 and 40, spacing 10 and start 5 give centres at 25 and 75,
                    // spanning 5 to 45 and 55 to 95.
                    Vector2 elementOffset = Vector2.zero;

                    // position on primary axis
                    elementOffset[mainAxis] = childSize[mainAxis] * 0.5f
                        + currentTargetChildOffset
                        - currentLineOffset * anchorMin[mainAxis];

                    // position on secundary axis
                    elementOffset[secundaryAxis] =
                            layoutSize[secundaryAxis] * (1.0f - anchorMin[secundaryAxis])
                            - (rectTransform.rect.size[secundaryAxis] - secundaryAxisStartOffset)
                            + secundaryAxisDirection * (currentSecondaryAxisOffset + childSize[secundaryAxis] * 0.5f);
                    // Spacing comes from the child's index in the line list, not from its
                    // processing order.
                    elementOffset[mainAxis] += i * m_spacing[mainAxis];

                    // Example on the secondary axis, right then down with upper alignment: anchor
                    // y is 1, so the first term is 0 and the second is minus padding.top. The last
                    // term is minus half the child height. With top padding 5 and height 20, y is
                    // -15, which puts the child's top edge 5 below the rect's top.
                    child.anchoredPosition = elementOffset;
                    // With anchorMin equal to anchorMax, sizeDelta is the child's actual size.
                    child.sizeDelta = childSize;

                    // update current offset (reversed because children are computed inverted)
                    currentTargetChildOffset += childSize[mainAxis];
                }
            }

            // next line
            currentSecondaryAxisOffset += currentLineMaxRequestedOffsetOnSecondaryAxis + m_spacing[secundaryAxis];
        }
    }
}
