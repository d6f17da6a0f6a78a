/*
 * Sizes a tutorial cell-highlight rectangle: Init runs the FxTutoHighlightView setup, then applies
 * the size from data to the RectTransform cached in Awake.
 */
using UnityEngine;
using UnityEngine.UI;



//======================================================================================================
public class FxTutoCellsHighlight : FxTutoHighlightView 
{
	//---------------------------------------------------------------------------------------
	#region External
	//---------------------------------------------------------------------------------------
	public Image m_image = null;
	private RectTransform m_rectTransform;
	//---------------------------------------------------------------------------------------
	public override void Init(OnEndFx dlg, GameEnums.ViewFxPrefab prefId, object data)
	{
		base.Init(dlg, prefId, data);

		// data must box a Vector3, or the unboxing cast throws. The conversion to sizeDelta drops
		// z.
		Vector3 newSize = (Vector3)data;
		m_rectTransform.sizeDelta = newSize;
	}
	#endregion
	
	//---------------------------------------------------------------------------------------
	#region Internal
	//---------------------------------------------------------------------------------------
	private void Awake()
	{
		m_rectTransform = GetComponent<RectTransform>();
	}
	
	#endregion
}
