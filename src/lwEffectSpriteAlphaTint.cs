using UnityEngine;

//----------------------------------------------------------------------------
// lwEffectSpriteAlphaTint
// Fades the alpha of the GameObject's SpriteRenderer colour from one value to
// another over the duration. Without a SpriteRenderer nothing changes.
//----------------------------------------------------------------------------
public class lwEffectSpriteAlphaTint : lwEffectBase
{
	private float m_fAlphaFrom;
	private float m_fAlphaTo;
	private SpriteRenderer m_sprite = null;

	//------------------------------------------------
	public lwEffectSpriteAlphaTint( float fDuration, float fAlphaFrom, float fAlphaTo, lwEffectMgr.LoopType eLoopType, int nLoopCount )
		: base( fDuration, eLoopType, nLoopCount, false )
	{
		m_fAlphaFrom = fAlphaFrom;
		m_fAlphaTo = fAlphaTo;
	}

	//------------------------------------------------
	protected override void Apply( GameObject go, float t )
	{
		if( m_sprite == null )
		{
			m_sprite = go.GetComponent<SpriteRenderer>();
			if( m_sprite == null )
			{
				return;
			}
		}
		Color color = m_sprite.color;
		color.a = Mathf.Lerp( m_fAlphaFrom, m_fAlphaTo, t );
		m_sprite.color = color;
	}
}
