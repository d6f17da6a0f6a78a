/*
 * Sizes a clue highlight image to a square twice the cell size given as data, after the
 * FxTutoHighlightView setup.
 */
using UnityEngine;
using UnityEngine.UI;



//======================================================================================================
public class FxTutoClueHighlight : FxTutoHighlightView 
{

	
	//---------------------------------------------------------------------------------------
	#region External
	//---------------------------------------------------------------------------------------
	public Image m_image = null;
	//---------------------------------------------------------------------------------------
	public override void Init(OnEndFx dlg, GameEnums.ViewFxPrefab prefId, object data)
	{
		base.Init(dlg, prefId, data);
		// data must box an int; 40 gives an 80x80 image.
		int nCellSzie = (int)data;
		float fSize = nCellSzie * 2f;
		m_image.rectTransform.sizeDelta = new Vector2(fSize, fSize);
	}
	#endregion
}
