using System;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TMPro;

[AddComponentMenu("UI/Menus/Settings/Color Profile/Color Profile View")]
public class ColorProfileView : UIBehaviour
{
    //------------------------------------------------------------------------//
    // INTERNAL
    //------------------------------------------------------------------------//
    [SerializeField] LayoutGroup m_tileParentLayout         = null;

    /// <summary>
    /// Cached between calls so a repeated SetPalette reuses existing cells instead of duplicating
    /// them.
    /// </summary>
    CellFullView[] m_cellViews = null;

    //------------------------------------------------------------------------//
    // PUBLIC METHODS
    //------------------------------------------------------------------------//

    /// <summary>
    /// convenience function to set the palette
    /// </summary>
    /// <param name="colorPalette">profile color palette.</param>
    public void SetPalette(ConstantColorPalette colorPalette)
    {
        //  get the view prefab tile to be displayed
        CellFullView viewPrefab     = lwAssetHolder.GetArrayAssetElement<CellFullView>("View", (int)GameGrid.Aspect.Sudoku);

        ConstantColorPalette.ColorTile[] colorTiles = colorPalette.colorTileArray;

        // First call sizes the array to the palette; later calls only adjust when the tile count
        // differs.
        if ( m_cellViews == null )
        {
            //  create array
            m_cellViews = new CellFullView[colorTiles.Length];
        }

        //  destroy or create cellviews
        else if ( m_cellViews.Length != colorTiles.Length )
        {
            //  destroy gameobjects from indexes from the old size to the new one
            for ( int i = colorTiles.Length; i < m_cellViews.Length; ++i )
            {
                // Only cells beyond the new length are destroyed; with a larger palette this loop
                // does nothing and Array.Resize adds null slots filled below.
                GameObject.Destroy(m_cellViews[i].gameObject);
            }

            //  resize the array
            Array.Resize(ref m_cellViews, colorTiles.Length);
        }

        //  instantiate
        for ( int i = 0; i < colorTiles.Length; ++i )
        {
            //  create the instance if need be
            if ( m_cellViews[i] == null )
            {
                //  create the prefab instance
                CellFullView colorView = GameObject.Instantiate<CellFullView>(viewPrefab);

                //  attach it to the scene
                colorView.transform.SetParent(m_tileParentLayout.transform, false);

                m_cellViews[i] = colorView;
            }

            //  set the color tile
            m_cellViews[i].SetColorTile(colorTiles[i]);

            // Called on the prefab, not the instance, and repeated once per tile.
            LazyUITools.MakeNonLazy(viewPrefab.gameObject);
        }
    }
}
