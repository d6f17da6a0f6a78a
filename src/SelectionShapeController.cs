/*
 * Tracks a movable multi-cell selection shape on the grid, where each shape is a list of cell
 * offsets and one of them is pinned to a grid cell. Init picks the shape and Select pins a shape
 * cell to a grid cell. The other methods subtract the pinned offset from that grid cell's
 * coordinates to get the shape origin, then add each offset to find, bound-check or list the
 * covered cells. Methods that index by the pinned shape cell need Init and Select to have run
 * first. Until Init, GetCurrentShape returns null and most methods fall back to empty or zero
 * results.
 */
using UnityEngine;
using System.Collections.Generic;


public class SelectionShapeController {
    /// <summary>
    /// Bit positions used by ComputeArrowMask: Left is bit 0, Up bit 1, Right bit 2 and Down bit 3.
    /// </summary>
    public enum SelectionArrow {
        Left,
        Up,
        Right,
        Down,
        Count,
    }

    /// <summary>
    /// Offsets are (x, y) in cells relative to the shape origin; shape 0 is a 2x2 square and shape
    /// 1 a horizontal line of five cells centred on (0, 0).
    /// </summary>
    readonly List<Vector2>[] shapeList = new List<Vector2>[] {
        // Selection Shape 1
        new List<Vector2> { 
            new Vector2(0, 0), new Vector2(1, 0),
            new Vector2(0, 1), new Vector2(1, 1)
        },
        // Selection Shape 2
        new List<Vector2> { 
            new Vector2(2, 0),new Vector2(1, 0),
            new Vector2(0, 0), new Vector2(-1,0),   new Vector2(-2,0)
        }
    };

    /// <summary>
    /// -1 means no shape has been chosen; otherwise this is an index into shapeList.
    /// </summary>
    int m_nCurrentSelectionShape = -1;
    /// <summary>
    /// Index, within the current shape's offset list, of the cell pinned to m_nCurrentGridCellId.
    /// </summary>
    int m_nCurrentShapeCellId;
    int m_nCurrentGridCellId;
    bool m_bIsSelect;

    //----------------------------------------------
    public SelectionShapeController() {
        m_nCurrentShapeCellId = -1;
        m_nCurrentGridCellId = -1;
        m_nCurrentSelectionShape = -1;
        m_nCurrentShapeCellId = -1;
    }

    //----------------------------------------------
    public bool isSelect {
        get {
            return m_bIsSelect;
        }
    }
    
    //----------------------------------------------
    public int nShapeId {
        get {
            return m_nCurrentSelectionShape;
        }
    }
    
    //----------------------------------------------
    public Vector2 GetShapeSize() {
        float fXMin = 0f;
        float fXMax = 0f;
        float fYMin = 0f;
        float fYMax = 0f;
        
        List<Vector2> shape = GetCurrentShape();
        if ( shape != null ) {
            for ( int c = 0; c < shape.Count; c++ ) {
                if ( c == 0 ) {
                    fXMin = fXMax = shape[c].x;
                    fYMin = fYMax = shape[c].y;
                } else {
                    if ( shape[c].x < fXMin ) 	fXMin = shape[c].x;
                    if ( shape[c].x > fXMax ) 	fXMax = shape[c].x;
                    if ( shape[c].y < fYMin ) 	fXMin = shape[c].y;
                    if ( shape[c].y > fYMax ) 	fYMax = shape[c].y;
                }
            }
        } 
        // Size is max minus min plus one on each axis. The square gives (2, 2), and the line, with
        // x from -2 to 2 and y always 0, gives (5, 1); with no shape the result is (1, 1).
        return new Vector2( fXMax + 1 - fXMin, fYMax + 1 - fYMin );
    }
    
    //----------------------------------------------
    public Vector2 GetShapeCenter( GridModel model ) {
        int nX = model.GetCellX( m_nCurrentGridCellId );
        int nY = model.GetCellY( m_nCurrentGridCellId );

        // get shape
        List<Vector2> shapeList = GetCurrentShape();        
        if ( shapeList != null ) {
            // get shape dimension
            float fXMin = 0, fXMax = 0, fYMin = 0, fYMax = 0;
            ComputeMinAndMax( shapeList, out fXMin, out fXMax, out fYMin, out fYMax );
            // get selected shape cell coord
            Vector2 vSelectedCoord = shapeList[m_nCurrentShapeCellId];
            // compute shape pos offest
            nX -= (int)vSelectedCoord.x;
            nY -= (int)vSelectedCoord.y;
            // return shape pos center
            return new Vector2( nX + ( fXMin + fXMax + 1 ) / 2f, nY + ( fYMin + fYMax + 1 ) / 2f );
        }
        return Vector2.zero;
    }

    //----------------------------------------------
    private void ComputeMinAndMax( List<Vector2> shape, out float fXMin, out float fXMax, out float fYMin, out float fYMax ) {
        fXMin = 0f; fXMax = 0f; fYMin = 0f; fYMax = 0f;
        for ( int c = 0; c < shape.Count; c++ ) {
            if ( c == 0 ) {
                fXMax = fXMin = shape[c].x;
                fYMax = fYMin = shape[c].y;
            } else {
                if ( shape[c].x < fXMin ) 	fXMin = shape[c].x;
                if ( shape[c].x > fXMax ) 	fXMax = shape[c].x;
                if ( shape[c].y < fYMin ) 	fXMin = shape[c].y;
                if ( shape[c].y > fYMax ) 	fYMax = shape[c].y;
            }
        }
    }
    
    //----------------------------------------------
    public List<Vector2> GetCurrentShape() {
        if ( m_nCurrentSelectionShape == -1 ) {
            return null;
        }
        return shapeList[m_nCurrentSelectionShape];
    }
    
    //----------------------------------------------
    public int IsCellInShape( GridModel model, int nCellId ) {
        int nCellX = model.GetCellX( nCellId );
        int nCellY = model.GetCellY( nCellId );

        int nX = model.GetCellX( m_nCurrentGridCellId );
        int nY = model.GetCellY( m_nCurrentGridCellId );
        // get shape list
        List<Vector2> shapeList = GetCurrentShape();        
        if ( shapeList != null ) {
            Vector2 cellId = shapeList[m_nCurrentShapeCellId];
            nX -= (int)cellId.x;
            nY -= (int)cellId.y;
            for ( int c = 0; c < shapeList.Count; c++ ) {
                if ( ( nX + shapeList[c].x ) == nCellX && ( nY + shapeList[c].y ) == nCellY ) {
                    return c;
                }
            }
        }  
        return -1;
    }

    //----------------------------------------------
    public void Release() {
        // Clears only the selected flag; the shape, the pinned shape cell and the grid cell keep
        // their values.
        m_bIsSelect = false;
    }

    //----------------------------------------------
    public void Init( int nShapeId, bool bCurrentColor ) {
        m_nCurrentSelectionShape = nShapeId;
    }

    //----------------------------------------------
    public void Select( int nCellInShape, int nCellId ) {
        // With no shape cell given, pins the offset equal to (0, 0), falling back to index 0; that
        // gives index 0 for the square and 2 for the line. GetCurrentShape must be non-null here.
        if ( nCellInShape == -1 ) {
            // set center
            nCellInShape = 0; // default index
            List<Vector2> list = GetCurrentShape();
            for ( int c = 0; c < list.Count; c++ ) {
                if ( list[c] == Vector2.zero ) {
                    nCellInShape = c; break;
                }
            }
        }
        m_nCurrentShapeCellId = nCellInShape;
        m_nCurrentGridCellId = nCellId;
        m_bIsSelect = true;        
    }

    //----------------------------------------------
    public bool Move( GridModel model, int nCellId ) {
        int nX = model.GetCellX( nCellId );
        int nY = model.GetCellY( nCellId );
        int nWidth = (int)model.nGridWidth;
        int nHeight = (int)model.nGridHeight;
        // get shape list
        List<Vector2> shapeList = GetCurrentShape();        
        if ( shapeList != null ) {	        
            Vector2 cellId = shapeList[m_nCurrentShapeCellId];
            nX -= (int)cellId.x;
            nY -= (int)cellId.y;
            for ( int c = 0; c < shapeList.Count; c++ ) {
                int nShapeX = (int)( nX + shapeList[c].x );                
                int nShapeY = (int)( nY + shapeList[c].y );
                // check bounds
                if ( nShapeX < 0 || nShapeX >= nWidth || nShapeY < 0 || nShapeY >= nHeight ) {
                    return( false );
                }
            }
        }
        return( true );
    }

    //----------------------------------------------
    public int ComputeArrowMask( GridModel model ) {
        // get shape list
        List<Vector2> shapeList = GetCurrentShape();        
        
        if ( shapeList != null ) {
            float fXMin = 0f, fXMax = 0f, fYMin = 0f, fYMax = 0f;

            ComputeMinAndMax( shapeList, out fXMin, out fXMax, out fYMin, out fYMax );

            int nX = model.GetCellX( m_nCurrentGridCellId );
            int nY = model.GetCellY( m_nCurrentGridCellId );
            Vector2 cellId = shapeList[m_nCurrentShapeCellId];

            nX -= (int)cellId.x;
            nY -= (int)cellId.y;
            int nArrowState = 0;
            // Each arrow bit is set while the shape can still shift one cell in that direction;
            // for the square with origin (0, 0) on a 4x4 grid only Right and Down are set, giving
            // 4 | 8 = 12.
            if ( ( nX + fXMin ) > 0 ) 	            nArrowState |= 1 << (int)SelectionArrow.Left;
            if ( ( nX + fXMax ) < ( model.nGridWidth - 1 ) )  nArrowState |= 1 << (int)SelectionArrow.Right;
            if ( ( nY + fYMin ) > 0 ) 		        nArrowState |= 1 << (int)SelectionArrow.Up;
            if ( ( nY + fYMax ) < ( model.nGridHeight - 1 ) ) nArrowState |= 1 << (int)SelectionArrow.Down;
            return( nArrowState );
        } 
        return( 0 );
    }

    //----------------------------------------------
    public void UpdateCellId( int nCellId ) {
        // Moves the pin to another grid cell without bounds checking; Move can be called first to
        // test the new position.
        m_nCurrentGridCellId = nCellId;
    }

    //----------------------------------------------
    public List<int> ComputeCellList( GridModel model, byte nCurrentColor ) {
        CellModel cellModel;
        List<int> cellIdList = new List<int>();
        int nX = model.GetCellX( m_nCurrentGridCellId );
        int nY = model.GetCellY( m_nCurrentGridCellId );

        // get shape list
        List<Vector2> shapeList = GetCurrentShape();        
        if ( shapeList != null ) {	        
            Vector2 cellId = shapeList[m_nCurrentShapeCellId];
            nX -= (int)cellId.x;
            nY -= (int)cellId.y;
            // Cell ids are added in the shape's offset order, so their positions match the indexes
            // that IsCellInShape returns.
            for ( int c = 0; c < shapeList.Count; c++ ) {
                int nShapeX = (int)( nX + shapeList[c].x );                
                int nShapeY = (int)( nY + shapeList[c].y );
                cellModel = model.cellArray.GetCellModel( nShapeX, nShapeY );
                cellIdList.Add( cellModel.nId );
            }
        }
        return( cellIdList );
    }
    
}
