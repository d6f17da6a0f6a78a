/*
 * Holds the colour tile shown by a filled cell and forwards its sprite to the tile controller.
 * SetWhiteColor swaps only the sprite, so GetColor still reports the tile's base colour. Clone
 * instantiates the full-view prefab from the asset holder with the same tile at this position.
 */
using UnityEngine;

public class CellFullView : MonoBehaviour
{
	public Sprite m_spriteWhite;
	public TileController m_tileCtrl;
	private ConstantColorPalette.ColorTile m_colorTile;

	// FUNCTIONS

	public void SetColorTile(ConstantColorPalette.ColorTile colorTile)
	{
		m_colorTile = colorTile;
		m_tileCtrl.SetSprite(m_colorTile.sprite);
	}

	public void SetWhiteColor()
	{
		m_tileCtrl.SetSprite(m_spriteWhite);

	}
	public Color GetColor()
	{
		return m_colorTile.cBase;
	}

	public ConstantColorPalette.ColorTile GetColorTile()
	{
		return m_colorTile;
	}

	public CellFullView Clone()
	{
		CellFullView preFab = lwAssetHolder.GetArrayAssetElement<CellFullView>("View", (int)AssetHolderParam.Type.PreFabFullView);
        CellFullView newCell = Instantiate<CellFullView>(preFab);
		newCell.SetColorTile(m_colorTile);
        newCell.transform.position = transform.position;
        return newCell;
	}
}
