/*
 * Builds the layered UI images that draw a pattern or shape over a grid of cell views, from a bool
 * mask indexed as [row, column]. CreatePatternOrShapeElements clones one element per cell view and
 * asks HasCorner about every corner of the cell and of its neighbours. It turns each corner result
 * into a sprite through SelectCornerSprite and adds corner, center, edge and optional top-cell
 * Images built by CreateImage. All sprites come from one SpriteArray chosen by fillType and
 * indexed by the SpriteId values. The clones end up under rootTransform in row-major order, and
 * only the cell views of cells marked true are returned.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

public static class PatternAndShapeUtils
{
    /// <summary>
    /// Corner of a single cell that HasCorner tests; each value has its own case there.
    /// </summary>
    private enum Corner
    {
        TopLeft,
        TopRight,
        BotRight,
        BotLeft
    }
    /// <summary>
    /// CornerConvex is an outer corner of a filled cell. CornerConcav is an inner corner of a
    /// filled cell whose two side neighbours are filled while the diagonal cell is empty.
    /// CrossCorner is the same neighbour layout around an empty cell, and HasCorner reports it only
    /// for the Shape fill type.
    /// </summary>
    private enum CornerResult
    {
        NoCorner,
        CornerConvex,
        CornerConcav,
        CrossCorner
    }
    /// <summary>
    /// The declared order sets the order in which edge images are created, because the drawing loop
    /// walks Enum.GetValues.
    /// </summary>
    private enum Edge
    {
        Left,
        Top,
        Right,
        Bot
    }
    /// <summary>
    /// The implicit values 0 to 15 are used directly as indices into the loaded SpriteArray and
    /// into the local sprites array. Inserting or reordering a value changes which asset sprite
    /// each piece draws.
    /// </summary>
    private enum SpriteId
    {
        Content,
        Border_Top,
        Border_Right,
        Border_Bot,
        Border_Left,
        ConvexCorner_TopLeft,
        ConvexCorner_TopRight,
        ConvexCorner_BotRight,
        ConvexCorner_BotLeft,
        ConcaveCorner_TopLeft,
        ConcaveCorner_TopRight,
        ConcaveCorner_BotRight,
        ConcaveCorner_BotLeft,
        CrossCorner_TopLeftBotRight,
        CrossCorner_TopRightBotLeft,
        TopCell
    }

    /// <summary>
    /// bArray is read as [row, column], and cellArrayView must return a cell for every row-major
    /// index below rows * columns. outlineSize is both the side of each corner square and the
    /// thickness of each edge strip. mat goes on every image except the top-cell overlay.
    /// </summary>
    public static CellView[] CreatePatternOrShapeElements(CellArrayView cellArrayView, RectTransform rootTransform, Func<CellView, RectTransform> cellViewElementParentGetter, bool[,] bArray, float cellSize, float outlineSize, GameEnums.GridSprites fillType, Material mat)
    {
        List<CellView> cellsOfShape = new List<CellView>();

        // Square corner pieces, for example 10x10 when outlineSize is 10.
        Vector2 cornerElementSize = new Vector2(outlineSize, outlineSize);

        // The cast to int[] works because SpriteId has the default int underlying type, so the
        // values also serve as array indices.
        int[] tempSpriteIdValues = (int[])Enum.GetValues(typeof(SpriteId));

        Sprite[] sprites = new Sprite[tempSpriteIdValues.Length];

        // fillType, cast to int, picks which entry of the "Grid_Sprites" asset array supplies the
        // sprites.
        SpriteArray patternOrShapeSprites = lwAssetHolder.GetArrayAssetElement<SpriteArray>("Grid_Sprites", (int)fillType);

        int patternOrShapeSpritesLength = patternOrShapeSprites.Length;

        // Ids beyond the asset's length are left null. For example, with 15 sprites TopCell (15)
        // stays null, and the top-cell overlay further down is then skipped.
        foreach (var type in tempSpriteIdValues)
        {
            if( type < patternOrShapeSpritesLength )
            {
                sprites[type] = patternOrShapeSprites[type];
            }
            else
            {
                sprites[type] = null; // fallback
            }
            
        }

        // Counts every cell, filled or empty, so clones keep row-major order among rootTransform's
        // first children.
        int childIndex = 0;
        for (int i = 0; i < bArray.GetLength(0); i++)
        {
            for (int j = 0; j < bArray.GetLength(1); j++)
            {
                // Row-major flattening. With 3 columns, row 1 and column 2 give 1 * 3 + 2 = 5.
                int index = (i) * bArray.GetLength(1) + (j);

                var cellViewAtIndex = cellArrayView.GetCell(index);

                // A clone is made for every cell, empty ones included, so empty cells can still
                // carry cross corners.
                var cellViewElement = cellViewElementParentGetter.Invoke(cellViewAtIndex);

                var go = GameObject.Instantiate(cellViewElement.gameObject);

                // Parent, position, scale and rect values are copied so the clone sits exactly
                // over its source before it is moved under rootTransform.
                go.transform.SetParent(cellViewElement.transform.parent);
                go.transform.localPosition = cellViewElement.transform.localPosition;
                go.transform.localScale = cellViewElement.transform.localScale;

                var rT = go.GetComponent<RectTransform>();

                rT.anchoredPosition = cellViewElement.anchoredPosition;
                rT.anchorMin = cellViewElement.anchorMin;
                rT.anchorMax = cellViewElement.anchorMax;
                rT.sizeDelta = cellViewElement.sizeDelta;

                Vector2 elementSize = rT.sizeDelta;

                // Half extents of the clone, symmetric around zero. All child images below are
                // placed by localPosition relative to this origin.
                float maxXValue = rT.rect.width * 0.5f;
                float minXValue = -maxXValue;

                float maxYValue = rT.rect.height * 0.5f;
                float minYValue = -maxYValue;

                float cellSizeInHalf = cellSize * 0.5f;
                float minusCellSizeInHalf = -cellSizeInHalf;

                float cellSizeInHalfPlusOutlineSize = cellSize * 0.5f;
                float minusCellSizeInHalfMinusOutlineSize = -cellSizeInHalfPlusOutlineSize;

                // Example with a 100x100 clone and outlineSize 10: maxXValue is 50, sizeCellMaxX
                // is 50 - 100 = -50, sizeCellMinX is 50, and sizeCornerMaxX is 40.
                float sizeCellMaxX = maxXValue - elementSize.x;
                float sizeCellMinX = minXValue + elementSize.x;

                float sizeCellMaxY = maxYValue - elementSize.y;
                float sizeCellMinY = minYValue + elementSize.y;

                float sizeCornerMaxX = maxXValue - cornerElementSize.x;
                float sizeCornerMinX = -sizeCornerMaxX;

                float sizeCornerMaxY = maxYValue - cornerElementSize.y;
                float sizeCornerMinY = -sizeCornerMaxY;

                // The row index i grows downward, so "upper" means row i - 1 and "lower" means row
                // i + 1.
                bool isNotLeftBorder = j > 0;
                bool isNotUpperBorder = i > 0;
                bool isNotRightBorder = j < bArray.GetLength(1) - 1;
                // This guard also requires the cell below to be filled. So bottomIsPartOfPattern
                // equals it, and the checks on the lower neighbour's corners only run when that
                // cell is filled.
                bool isNotLowerBorder = i < bArray.GetLength(0) - 1 && bArray[i + 1, j];

                bool leftIsPartOfPattern = isNotLeftBorder && bArray[i, j - 1];
                bool upperIsPartOfPattern = isNotUpperBorder && bArray[i - 1, j];
                bool rightIsPartOfPattern = isNotRightBorder && bArray[i, j + 1];
                bool bottomIsPartOfPattern = isNotLowerBorder && bArray[i + 1, j];

                // For an empty cell, only CrossCorner can come back, and only when fillType is
                // Shape.
                CornerResult topLeftCorner = HasCorner(bArray, i, j, Corner.TopLeft, fillType);
                CornerResult topRightCorner = HasCorner(bArray, i, j, Corner.TopRight, fillType);
                CornerResult botRightCorner = HasCorner(bArray, i, j, Corner.BotRight, fillType);
                CornerResult botLeftCorner = HasCorner(bArray, i, j, Corner.BotLeft, fillType);

                #region Create Corners

                if (topLeftCorner != CornerResult.NoCorner)
                {
                    var currentSprite = SelectCornerSprite(topLeftCorner, sprites
                        , (int)SpriteId.ConvexCorner_TopLeft
                        , (int)SpriteId.ConcaveCorner_TopLeft
                        , (int)SpriteId.CrossCorner_TopLeftBotRight
                        );

                    var topLeftCornerImage = CreateImage("corner - topleft", currentSprite, rT, mat);

                    // With the 100x100, outline-10 example, the top-left piece is centered at
                    // (-45, 45) and fills the 10x10 square in that corner.
                    topLeftCornerImage.rectTransform.localPosition = new Vector2(minXValue + cornerElementSize.x * 0.5f, maxYValue - cornerElementSize.y * 0.5f);
                    topLeftCornerImage.rectTransform.sizeDelta = cornerElementSize;
                }

                if (topRightCorner != CornerResult.NoCorner)
                {
                    Sprite topRightCornerSprite = SelectCornerSprite(topRightCorner, sprites
                        , (int)SpriteId.ConvexCorner_TopRight
                        , (int)SpriteId.ConcaveCorner_TopRight
                        , (int)SpriteId.CrossCorner_TopRightBotLeft
                        );

                    var topRightCornerImage = CreateImage("corner - topright", topRightCornerSprite, rT, mat);

                    topRightCornerImage.rectTransform.localPosition = new Vector2(maxXValue - cornerElementSize.x * 0.5f, maxYValue - cornerElementSize.y * 0.5f);
                    topRightCornerImage.rectTransform.sizeDelta = cornerElementSize;
                }

                // Bottom corners skip CrossCorner, so cross images come only from the top-left and
                // top-right checks.
                if (botRightCorner != CornerResult.NoCorner && !(botRightCorner == CornerResult.CrossCorner))
                {
                    Sprite botRightCornerSprite = SelectCornerSprite(botRightCorner, sprites
                        , (int)SpriteId.ConvexCorner_BotRight
                        , (int)SpriteId.ConcaveCorner_BotRight
                        , (int)SpriteId.CrossCorner_TopLeftBotRight
                        );

                    var botRightCornerImage = CreateImage("corner - botright", botRightCornerSprite, rT, mat);

                    botRightCornerImage.rectTransform.localPosition = new Vector2(maxXValue - cornerElementSize.x * 0.5f, minYValue + cornerElementSize.y * 0.5f);
                    botRightCornerImage.rectTransform.sizeDelta = cornerElementSize;
                }

                if (botLeftCorner != CornerResult.NoCorner && !(botLeftCorner == CornerResult.CrossCorner))
                {
                    Sprite botLeftCornerSprite = SelectCornerSprite(botLeftCorner, sprites
                        , (int)SpriteId.ConvexCorner_BotLeft
                        , (int)SpriteId.ConcaveCorner_BotLeft
                        , (int)SpriteId.CrossCorner_TopRightBotLeft
                        );

                    var botLeftCornerImage = CreateImage("corner - botleft", botLeftCornerSprite, rT, mat);

                    botLeftCornerImage.rectTransform.localPosition = new Vector2(minXValue + cornerElementSize.x * 0.5f, minYValue + cornerElementSize.y * 0.5f);
                    botLeftCornerImage.rectTransform.sizeDelta = cornerElementSize;
                }

                #endregion

                // The center and the edge strips exist only for filled cells; empty cells keep
                // just their corner pieces.
                if (bArray[i, j])
                {
                    var centerImage = CreateImage("filler - center", sprites[(int)SpriteId.Content], rT, mat);

                    centerImage.rectTransform.localPosition = Vector2.zero;
                    // Insets the center by one outline on every side. A 100x100 clone with outline
                    // 10 gives an 80x80 center.
                    centerImage.rectTransform.sizeDelta = rT.rect.size - 2 * cornerElementSize;
                    centerImage.transform.rotation = Quaternion.identity;

                    #region Create Edges

                    // The per-edge tables are filled in Left, Top, Right, Bot order and then drawn
                    // together in one loop.
                    var edgeToIsBorder = new lwEnumArray<Edge, bool>();
                    var edgeToRect = new lwEnumArray<Edge, Rect>();
                    var edgeToSprite = new lwEnumArray<Edge, Sprite>();

                    // Corners that a neighbouring cell draws shorten this cell's matching edge
                    // strip. Each lookup sits behind a bound flag, so HasCorner only receives
                    // in-range indices.
                    var hasTopRightCornerLeft = isNotLeftBorder && HasCorner(bArray, i, j - 1, Corner.TopRight, fillType) != CornerResult.NoCorner;
                    var hasBotRightCornerLeft = isNotLeftBorder && HasCorner(bArray, i, j - 1, Corner.BotRight, fillType) != CornerResult.NoCorner;

                    var hasBotLeftCornerUpper = isNotUpperBorder && HasCorner(bArray, i - 1, j, Corner.BotLeft, fillType) != CornerResult.NoCorner;
                    var hasBotRightCornerUpper = isNotUpperBorder && HasCorner(bArray, i - 1, j, Corner.BotRight, fillType) != CornerResult.NoCorner;

                    var hasTopLeftCornerLower = isNotLowerBorder && HasCorner(bArray, i + 1, j, Corner.TopLeft, fillType) != CornerResult.NoCorner;
                    var hasTopRightCornerLower = isNotLowerBorder && HasCorner(bArray, i + 1, j, Corner.TopRight, fillType) != CornerResult.NoCorner;

                    var hasTopLeftCornerRight = isNotRightBorder && HasCorner(bArray, i, j + 1, Corner.TopLeft, fillType) != CornerResult.NoCorner;
                    var hasBotLeftCornerRight = isNotRightBorder && HasCorner(bArray, i, j + 1, Corner.BotLeft, fillType) != CornerResult.NoCorner;

                    float rectXMin;
                    float rectYMin;
                    float rectXMax;
                    float rectYMax;

                    // Left strip. Every later if overrides the earlier ones, so the order of these
                    // checks sets which rule wins.
                    rectXMin = minXValue;
                    rectYMax = sizeCornerMaxY;
                    rectYMin = minusCellSizeInHalfMinusOutlineSize;
                    if (topLeftCorner == CornerResult.NoCorner && isNotUpperBorder && !leftIsPartOfPattern)
                    {
                        rectYMax = cellSizeInHalfPlusOutlineSize;
                    }
                    if (hasBotLeftCornerUpper)
                    {
                        rectYMax = sizeCellMaxY;
                    }
                    if (hasBotRightCornerLeft || bottomIsPartOfPattern == false || botLeftCorner != CornerResult.NoCorner)
                    {
                        rectYMin = sizeCornerMinY;
                    }
                    if (hasTopLeftCornerLower)
                    {
                        rectYMin = sizeCellMinY;
                    }
                    if (leftIsPartOfPattern)
                    {
                        rectXMin = minusCellSizeInHalf;
                    }
                    rectXMax = sizeCornerMinX;
                    // Worked example, a lone filled 100x100 cell with outline 10. rectYMin starts
                    // at -50 and becomes -40 because nothing is below. rectYMax stays 40 because
                    // the corner is convex. This gives Rect(-50, -40, 10, 80), centered at (-45,
                    // 0) between the two left corners.
                    edgeToRect[Edge.Left] = new Rect(rectXMin, rectYMin, rectXMax - rectXMin, rectYMax - rectYMin);
                    // A side counts as a border when it lies on the grid edge or the neighbour is
                    // empty. Otherwise it uses the Content sprite as a filler joining the
                    // neighbour.
                    edgeToIsBorder[Edge.Left] = (j == 0) || (bArray[i, j - 1] == false);
                    edgeToSprite[Edge.Left] = edgeToIsBorder[Edge.Left] ? sprites[(int)SpriteId.Border_Left] : sprites[(int)SpriteId.Content];

                    // Top strip. The same lone cell gives an x range from -40 to 40 and a y range
                    // from 40 to 50, centered at (0, 45).
                    rectYMax = maxYValue;
                    rectXMin = minusCellSizeInHalf;
                    rectXMax = sizeCornerMaxX;
                    if (hasBotLeftCornerUpper || leftIsPartOfPattern == false || topLeftCorner != CornerResult.NoCorner)
                    {
                        rectXMin = sizeCornerMinX;
                    }
                    if (hasTopRightCornerLeft)
                    {
                        rectXMin = sizeCellMinX;
                    }
                    if (topRightCorner == CornerResult.NoCorner && rightIsPartOfPattern && !upperIsPartOfPattern)
                    {
                        rectXMax = cellSizeInHalf;
                    }
                    if (hasTopLeftCornerRight)
                    {
                        rectXMax = sizeCellMaxX;
                    }
                    if (upperIsPartOfPattern)
                    {
                        rectYMax = cellSizeInHalfPlusOutlineSize;
                    }
                    // The strip always starts at sizeCornerMaxY; only its upper y and its x range
                    // vary.
                    edgeToRect[Edge.Top] = new Rect(rectXMin, sizeCornerMaxY, rectXMax - rectXMin, rectYMax - sizeCornerMaxY);
                    edgeToIsBorder[Edge.Top] = (i == 0) || (bArray[i - 1, j] == false);
                    edgeToSprite[Edge.Top] = edgeToIsBorder[Edge.Top] ? sprites[(int)SpriteId.Border_Top] : sprites[(int)SpriteId.Content];

                    rectXMax = maxXValue;
                    rectYMax = cellSizeInHalfPlusOutlineSize;
                    rectYMin = sizeCornerMinY;
                    if (hasTopLeftCornerRight || upperIsPartOfPattern == false || topRightCorner != CornerResult.NoCorner)
                    {
                        rectYMax = sizeCornerMaxY;
                    }
                    if (hasBotRightCornerUpper)
                    {
                        rectYMax = sizeCellMaxY;
                    }
                    if (botRightCorner == CornerResult.NoCorner && bottomIsPartOfPattern && !rightIsPartOfPattern)
                    {
                        rectYMin = minusCellSizeInHalfMinusOutlineSize;
                    }
                    if (hasTopRightCornerLower)
                    {
                        rectYMin = sizeCellMinY;
                    }
                    if (rightIsPartOfPattern)
                    {
                        rectXMax = cellSizeInHalf;
                    }
                    // The strip always starts at sizeCornerMaxX on the left.
                    edgeToRect[Edge.Right] = new Rect(sizeCornerMaxX, rectYMin, rectXMax - sizeCornerMaxX, rectYMax - rectYMin);
                    edgeToIsBorder[Edge.Right] = (j == (bArray.GetLength(1) - 1)) || (bArray[i, j + 1] == false);
                    edgeToSprite[Edge.Right] = edgeToIsBorder[Edge.Right] ? sprites[(int)SpriteId.Border_Right] : sprites[(int)SpriteId.Content];

                    // Bottom strip. Here rectYMax holds the lower y bound, and the top is fixed at
                    // sizeCornerMinY. The lone cell gets a y range from -50 to -40 and an x range
                    // from -40 to 40.
                    rectYMax = minYValue;
                    rectXMin = sizeCornerMinX;
                    rectXMax = cellSizeInHalf;
                    if (botLeftCorner == CornerResult.NoCorner && leftIsPartOfPattern && !bottomIsPartOfPattern)
                    {
                        rectXMin = minusCellSizeInHalf;
                    }
                    if (hasBotRightCornerLeft)
                    {
                        rectXMin = sizeCellMinX;
                    }
                    if (hasTopRightCornerLower || rightIsPartOfPattern == false || botRightCorner != CornerResult.NoCorner)
                    {
                        rectXMax = sizeCornerMaxX;
                    }
                    if (hasBotLeftCornerRight)
                    {
                        rectXMax = sizeCellMaxX;
                    }
                    if (bottomIsPartOfPattern)
                    {
                        rectYMax = minusCellSizeInHalfMinusOutlineSize;
                    }
                    edgeToRect[Edge.Bot] = new Rect(rectXMin, rectYMax, rectXMax - rectXMin, sizeCornerMinY - rectYMax);
                    edgeToIsBorder[Edge.Bot] = (i == (bArray.GetLength(0) - 1)) || (bArray[i + 1, j] == false);
                    edgeToSprite[Edge.Bot] = edgeToIsBorder[Edge.Bot] ? sprites[(int)SpriteId.Border_Bot] : sprites[(int)SpriteId.Content];

                    foreach (var edge in Enum.GetValues(typeof(Edge)))
                    {
                        // Produces names such as "border - Left" or "filler - Top".
                        string sElementType = $"{(edgeToIsBorder[(Edge)edge] ? "border" : "filler") } - {((Edge)edge)}";

                        var edgeImage = CreateImage(sElementType, edgeToSprite[(Edge)edge], rT, mat);

                        edgeImage.rectTransform.localPosition = edgeToRect[(Edge)edge].center;
                        edgeImage.rectTransform.sizeDelta = edgeToRect[(Edge)edge].size;
                        edgeImage.transform.rotation = Quaternion.identity;
                    }

                    #endregion

                    // The overlay is sized to the source cell view's rect, not the clone's, and
                    // gets no material. It is moved under rootTransform, keeping its world
                    // position, before the clone is moved. Because the clone's sibling index is
                    // set afterwards, the overlay sits after the clones and draws over them.
                    if(sprites[(int)SpriteId.TopCell] != null)
                    {
                        var selementType = "top cell " + i + ";" + j;

                        var edgeImage = CreateImage(selementType, sprites[(int)SpriteId.TopCell], rT, null);

                        edgeImage.rectTransform.localPosition = Vector2.zero;
                        edgeImage.rectTransform.sizeDelta = cellViewAtIndex.GetComponent<RectTransform>().rect.size;
                        edgeImage.transform.rotation = Quaternion.identity;
                        edgeImage.rectTransform.SetParent(rootTransform, true);
                    }
                }

                // Passing true keeps the on-screen placement while reparenting. SetSiblingIndex
                // then places the clone at its row-major slot ahead of the later children.
                rT.SetParent(rootTransform, true);
                rT.SetSiblingIndex(childIndex);

                childIndex++;

                // Only filled cells are returned, in row-major order.
                if (bArray[i, j] == true)
                    cellsOfShape.Add(cellViewAtIndex);
            }
        }

        return cellsOfShape.ToArray();
    }

    /// <summary>
    /// For the requested corner of cell (rowIndex, columnIndex), CornerConvex needs a filled cell
    /// whose two neighbours toward that corner are empty or outside the grid. The diagonal must
    /// also be empty, except for the Pattern fill type, which ignores it. Otherwise, when both
    /// neighbours are filled and the diagonal is empty, the result is CornerConcav for a filled
    /// cell and CrossCorner for an empty cell with the Shape fill type.
    /// </summary>
    private static CornerResult HasCorner(bool[,] gridLogic, int rowIndex, int columnIndex, Corner corner, GameEnums.GridSprites fillType)
    {
        switch (corner)
        {
            case Corner.TopLeft:

                if( gridLogic[rowIndex, columnIndex] ) // condition for convex look at the function SelectCornerSprite below
                {
                    // With Shape, a filled diagonal cancels the convex corner. For instance, with
                    // only (0,0) and (1,1) filled, the top-left of (1,1) returns NoCorner because
                    // the concave test also fails.
                    if( (columnIndex == 0 || gridLogic[rowIndex, columnIndex - 1] == false) 
                        && (rowIndex == 0 || gridLogic[rowIndex - 1, columnIndex] == false) 
                        && (columnIndex == 0 || rowIndex == 0 || fillType == GameEnums.GridSprites.Pattern || gridLogic[rowIndex - 1, columnIndex - 1] == false))
                    {
                        return CornerResult.CornerConvex;
                    }
                }

                // The bounds tests come first in this && chain, so the neighbour reads never leave
                // the array.
                if( ((columnIndex > 0) && (rowIndex > 0) 
                    && gridLogic[rowIndex, columnIndex - 1] == true 
                    && gridLogic[rowIndex - 1, columnIndex] == true
                    && gridLogic[rowIndex - 1, columnIndex - 1] == false) 
                    && (gridLogic[rowIndex, columnIndex] || fillType == GameEnums.GridSprites.Shape))
                {
                    if (gridLogic[rowIndex, columnIndex])
                    {
                        return CornerResult.CornerConcav;
                    }

                    return CornerResult.CrossCorner;
                }

                return CornerResult.NoCorner;

            // Mirror of TopLeft, using the last column instead of column 0 and looking at column +
            // 1.
            case Corner.TopRight:

                if (gridLogic[rowIndex, columnIndex])
                {
                    if ((columnIndex == (gridLogic.GetLength(1) - 1) || gridLogic[rowIndex, columnIndex + 1] == false)
                        && (rowIndex == 0 || gridLogic[rowIndex - 1, columnIndex] == false)
                        && (columnIndex == (gridLogic.GetLength(1) - 1) || rowIndex == 0 || fillType == GameEnums.GridSprites.Pattern || gridLogic[rowIndex - 1, columnIndex + 1] == false))
                    {
                        return CornerResult.CornerConvex;
                    }
                }

                if (((columnIndex < (gridLogic.GetLength(1) - 1)) && (rowIndex > 0)
                    && gridLogic[rowIndex - 1, columnIndex] == true
                    && gridLogic[rowIndex, columnIndex + 1] == true
                    && gridLogic[rowIndex - 1, columnIndex + 1] == false)
                    && (gridLogic[rowIndex, columnIndex] || fillType == GameEnums.GridSprites.Shape))
                {
                    if (gridLogic[rowIndex, columnIndex])
                    {
                        return CornerResult.CornerConcav;
                    }

                    return CornerResult.CrossCorner;
                }

                return CornerResult.NoCorner;

            // Mirror of TopLeft on both axes, using the last row and last column as bounds.
            case Corner.BotRight:

                if (gridLogic[rowIndex, columnIndex])
                {
                    if ((columnIndex == (gridLogic.GetLength(1) - 1) || gridLogic[rowIndex, columnIndex + 1] == false)
                        && (rowIndex == (gridLogic.GetLength(0) - 1) || gridLogic[rowIndex + 1, columnIndex] == false)
                        && (columnIndex == (gridLogic.GetLength(1) - 1) || rowIndex == (gridLogic.GetLength(0) - 1) || fillType == GameEnums.GridSprites.Pattern || gridLogic[rowIndex + 1, columnIndex + 1] == false))
                    {
                        return CornerResult.CornerConvex;
                    }
                }

                if (((columnIndex < (gridLogic.GetLength(1) - 1)) && (rowIndex < (gridLogic.GetLength(0) - 1))
                    && gridLogic[rowIndex, columnIndex + 1] == true
                    && gridLogic[rowIndex + 1, columnIndex] == true
                    && gridLogic[rowIndex + 1, columnIndex + 1] == false)
                    && (gridLogic[rowIndex, columnIndex] || fillType == GameEnums.GridSprites.Shape))
                {
                    if (gridLogic[rowIndex, columnIndex])
                    {
                        return CornerResult.CornerConcav;
                    }

                    return CornerResult.CrossCorner;
                }

                return CornerResult.NoCorner;

            // Mirror of TopLeft vertically, using the last row and looking at row + 1.
            case Corner.BotLeft:

                if (gridLogic[rowIndex, columnIndex])
                {
                    if ((columnIndex == 0 || gridLogic[rowIndex, columnIndex - 1] == false)
                        && (rowIndex == (gridLogic.GetLength(0) - 1) || gridLogic[rowIndex + 1, columnIndex] == false)
                        && (columnIndex == 0 || rowIndex == (gridLogic.GetLength(0) - 1) || fillType == GameEnums.GridSprites.Pattern || gridLogic[rowIndex + 1, columnIndex - 1] == false))
                    {
                        return CornerResult.CornerConvex;
                    }
                }

                if (((columnIndex > 0) && (rowIndex < (gridLogic.GetLength(0) - 1))
                    && gridLogic[rowIndex + 1, columnIndex] == true
                    && gridLogic[rowIndex, columnIndex - 1] == true
                    && gridLogic[rowIndex + 1, columnIndex - 1] == false)
                    && (gridLogic[rowIndex, columnIndex] || fillType == GameEnums.GridSprites.Shape))
                {
                    if (gridLogic[rowIndex, columnIndex])
                    {
                        return CornerResult.CornerConcav;
                    }

                    return CornerResult.CrossCorner;
                }

                return CornerResult.NoCorner;

            // Not reached for any declared Corner value.
            default:
                return CornerResult.NoCorner;

        }


    }

    /// <summary>
    /// Maps a corner result to one of three caller-supplied sprite indices. It returns null for
    /// NoCorner, and the entry may also be null when the asset has fewer sprites.
    /// </summary>
    private static Sprite SelectCornerSprite(CornerResult corner, Sprite[] sprites, int convexIndex, int concavIndex, int crossIndex)
    {
        switch (corner)
        {
            case CornerResult.NoCorner:
                return null;
            case CornerResult.CornerConvex:
                return sprites[convexIndex];
            case CornerResult.CornerConcav:
                return sprites[concavIndex];
            case CornerResult.CrossCorner:
                return sprites[crossIndex];
            default:
                return null;
        }
    }

    /// <summary>
    /// Creates a named child Image under trParent on the parent's layer. Adding the Image also
    /// gives the object a RectTransform. Parenting with worldPositionStays false means the caller's
    /// localPosition and sizeDelta are relative to trParent. raycastTarget is off, so these pieces
    /// never catch pointer events.
    /// </summary>
    private static Image CreateImage(string sName, Sprite sprite, Transform trParent, Material mat)
    { 
        var go = new GameObject(sName);

        go.layer = trParent.gameObject.layer;

        var image = go.AddComponent<Image>();
        image.sprite = sprite;
        image.rectTransform.SetParent(trParent, false);
        image.material = mat;
        image.raycastTarget = false;

        return image;
    }

}
