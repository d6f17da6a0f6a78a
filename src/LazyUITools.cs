using UnityEngine;
using UnityEngine.UI;

//----------------------------------------------------------------------------
// LazyUITools
// UI built lazily (layouts and graphics rebuilt on the next canvas update)
// is forced to build now, so its sizes and positions can be read at once.
//----------------------------------------------------------------------------
public static class LazyUITools
{
	//------------------------------------------------------------------------
	public static void MakeNonLazy( GameObject go )
	{
		if( go == null )
			return;

		RectTransform[] rts = go.GetComponentsInChildren<RectTransform>( true );
		for( int i = 0; i < rts.Length; ++i )
		{
			LayoutRebuilder.MarkLayoutForRebuild( rts[i] );
		}

		Graphic[] graphics = go.GetComponentsInChildren<Graphic>( true );
		for( int i = 0; i < graphics.Length; ++i )
		{
			graphics[i].SetAllDirty();
		}

		Canvas.ForceUpdateCanvases();
	}
}
