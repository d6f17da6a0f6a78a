/*
 * Holds an ordered color array for a grid, either built from only the colors its cells use, taken
 * as given, or parsed from strings. Lookups by index and by color, string export, sorting by
 * caller keys and a minimum-distance measure all read this one array.
 */
using UnityEngine;

public class Palette : lwBase
{
    /// <summary>
    /// Palette colors in index order. The array is null after Destroy, which GetColor and
    /// GetColorId answer with white and -1.
    /// </summary>
    Color[] m_colorArray;

    //---------------------------------------------------------------
    public Palette( Color[] colorArray, CellArrayModel cellArray, int[] nEmptyColors=null )
	{
        // Reduces the source colors to those the cells use, in order of first use.
        m_colorArray = BuildPalette ( colorArray , cellArray ) ;
    }

    // Minimal construct
    //---------------------------------------------------------------
    public Palette ( Color[] colorArray, int[] nEmptyColors = null )
    {
        // Keeps the caller's array itself, so later edits to that array change this palette.
        m_colorArray = colorArray;
    }

    // Construct from strings, no models needed
    //---------------------------------------------------------------
    public Palette( string[] sColorArray, int[] nEmptyColors = null )
    {
        m_colorArray = SelreniaTools.StringsToColors( sColorArray );  
    }

    // Copy constructor
    //---------------------------------------------------------------
    public Palette ( Palette model )
    {
        m_colorArray = new Color[ model.GetColorCount( ) ] ;

        // A byte counter is enough for the few colors a built palette has, but it would wrap
        // and loop forever past 255 colors.
        for ( byte i = 0 ; i < m_colorArray.Length ; i ++ )
        {
            m_colorArray [ i ] = model.GetColor ( i ) ;
        }
    }

    //---------------------------------------------------------------
    public Color[] colorsCopy                                       { get { Color[] result = new Color[m_colorArray.Length]; System.Array.Copy( m_colorArray, result, m_colorArray.Length ); return result; } }

    //---------------------------------------------------------------
    public override void Destroy()
    {
        base.Destroy();

        m_colorArray = null;
    }
    
    //---------------------------------------------------------------
    public void SortColors( int[] nIndices )
    {
        // Sorts both arrays in place by ascending key, so the caller's nIndices ends up sorted as
        // well. Keys {2,0,1} with colors {A,B,C} give colors {B,C,A}.
        System.Array.Sort<int,Color>( nIndices, m_colorArray );
    }
        
    //---------------------------------------------------------------
    public int GetColorCount()
    {
        return m_colorArray.Length;
    }
    
    //---------------------------------------------------------------
    public int GetVisibleColorCount()
    {
        // Every stored color counts as visible, so this equals GetColorCount.
        return GetColorCount();
    }

    //---------------------------------------------------------------
    public Color GetColor( int nIndex )
    {
        // An index at or past the end, or a destroyed palette, yields white.
        if ( m_colorArray != null && m_colorArray.Length > nIndex )
        {            
            return m_colorArray[nIndex];
        }

        return Color.white;
    }
    
    //---------------------------------------------------------------
    public int GetColorId( Color color )
    {
        if( m_colorArray == null ) { return -1; }

        for( byte colorId = 0; colorId < m_colorArray.Length; colorId++ )
        {
            // Colors are compared with exact float equality, so a color that differs slightly in
            // any channel is not found, and the first match wins.
            if( m_colorArray[colorId] == color )
            {
                return colorId;
            }
        }
        return -1;
    }
    
    //---------------------------------------------------------------
    public string[] GetColorsAsStrings()
    {
        return SelreniaTools.ColorsToStrings(m_colorArray);
    }

    //---------------------------------------------------------------
    public string GetColorsAsString()
    {
        string[] sColors = SelreniaTools.ColorsToStrings( m_colorArray );
                
        if( sColors == null || sColors.Length == 0 ) { return string.Empty; }

        string sColorResult = sColors[0];
        for( int i = 1; i < sColors.Length; i++ )
        {
            // Joins in palette order with " | ", so three colors give "a | b | c".
            sColorResult += " | " + sColors[i];
        }

        return sColorResult;
    }

    public float GetMinColorDistance()
    {
        // An empty or destroyed palette reports 0.
        if( m_colorArray == null || m_colorArray.Length == 0 ) { return 0.0f; }
        int nMinIndice;
        float fMinDist = float.MaxValue;
        for( int i = 0; i < m_colorArray.Length; i++ )
        {
            float fDist = SelreniaTools.GetColorMinDistance( m_colorArray[i], m_colorArray, out nMinIndice, i );
            // The result is the smallest of the per-color minimum distances, each computed against
            // the whole array with i passed as the last argument.
            if( fDist < fMinDist ) { fMinDist = fDist; }
        }
        return fMinDist;
    }

    //---------------------------------------------------------------
    private Color[] BuildPalette( Color[] colorArray, CellArrayModel cellArray )
    {
        //construct a color palette by extracting the used colors
        const int MAX_NUM_PALETTECOLORS = 7;
        // Capacity covers every source color, since distinct cell colors cannot outnumber them.
        Color [] TempColorArray = new Color[ Mathf.Max ( MAX_NUM_PALETTECOLORS , colorArray.Length ) ] ;
        byte NumUsedColors = 0 ;
        for ( int row = 0 ; row < cellArray.nHeight ; row ++ )
        {
            for ( int col = 0 ; col < cellArray.nWidth ; col ++ )
            {
                CellModel cellModel = cellArray.GetCellModel ( col , row );
                //does this cell color already exist in the fixed sized palette?
                Color CellColor = colorArray [ cellModel.colorIndex ];
                // Colors are compared in their RGB888 form, so two source entries with the same
                // RGB888 value merge into one palette color.
                uint uiCellColorRGB888 = SelreniaTools.ToRGB888 ( CellColor ) ;

                // Starts as "not found" (one past the last used slot), and the scan below lowers
                // it to a matching slot.
                byte PaletteColorId = NumUsedColors ;
                for ( byte j = 0 ; j < NumUsedColors ; j ++ )
                {
                    if ( SelreniaTools.ToRGB888 ( TempColorArray [ j ] ) == uiCellColorRGB888 )
                    {
                        PaletteColorId = j ;
                        break;
                    }
                }

                //not found so add it
                if ( PaletteColorId >= NumUsedColors )
                {
                    // New colors are appended in first-seen order, so cells using source indices
                    // 2, 0, 2 produce the palette {colorArray[2], colorArray[0]}.
                    TempColorArray [ NumUsedColors ] = CellColor ;
                    NumUsedColors ++ ;
                }
            }
        }

        //now copy the palette to a smaller array ( just enough to accomodate used colors )
        Color[] PaletteColorArray = new Color[ NumUsedColors ] ;
        for ( byte i = 0 ; i < NumUsedColors ; i ++ )
        {
            PaletteColorArray [ i ] = TempColorArray [ i ] ;
        }
        return PaletteColorArray ;
    }
    
    private void AddRandomColor ( lwRndArray rndArray , int nRedMin , int nRedMax , int nGreenMin , int nGreenMax , int nBlueMin , int nBlueMax )
    {            
        // Each channel is drawn between its min and max through lwRnd.MinMax before AddColor
        // places the color.
        AddColor ( rndArray , lwRnd.MinMax(nRedMin,nRedMax), lwRnd.MinMax(nGreenMin,nGreenMax), lwRnd.MinMax(nBlueMin,nBlueMax)  );
    }

    private void AddColor ( lwRndArray rndArray , int nRed , int nGreen , int nBlue  )
    {
        // The slot comes from the random array; a slot past the end leaves the palette unchanged.
        int nIndex = (int) rndArray.ChooseValue();
        Color newColor = new Color ( (float)nRed/256f , (float)nGreen/256f  , (float)nBlue/256f );
        if( nIndex < m_colorArray.Length )
        {
            m_colorArray[nIndex] = newColor; 
        }
    }
}
