using UnityEngine;
using UnityEngine.UI;

//----------------------------------------------------------------------------
// lwEffectImageAlphaTint
// Fades the alpha of the GameObject's UI Image colour from one value to another
// over the duration. Without an Image nothing changes.
//----------------------------------------------------------------------------
public class lwEffectImageAlphaTint : lwEffectBase
{
	private float m_fAlphaFrom;
	private float m_fAlphaTo;
	private Image m_image = null;

	//------------------------------------------------
	public lwEffectImageAlphaTint( float fDuration, float fAlphaFrom, float fAlphaTo, lwEffectMgr.LoopType eLoopType )
		: base( fDuration, eLoopType, -1, false )
	{
		m_fAlphaFrom = fAlphaFrom;
		m_fAlphaTo = fAlphaTo;
	}

	//------------------------------------------------
	protected override void Apply( GameObject go, float t )
	{
		if( m_image == null )
		{
			m_image = go.GetComponent<Image>();
			if( m_image == null )
			{
				return;
			}
		}
		Color color = m_image.color;
		color.a = Mathf.Lerp( m_fAlphaFrom, m_fAlphaTo, t );
		m_image.color = color;
	}
}
