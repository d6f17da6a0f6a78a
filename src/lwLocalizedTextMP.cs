using UnityEngine;
using TMPro;

//----------------------------------------------------------------------------
// lwLocalizedTextMP
// Localized label on a TextMeshPro text of the same GameObject.
//----------------------------------------------------------------------------
public class lwLocalizedTextMP : lwLocalizedTextBase
{
	private TMP_Text m_text = null;

	protected override void SetText( string sText )
	{
		if( m_text == null )
		{
			m_text = GetComponent<TMP_Text>();
			if( m_text == null )
			{
				return;
			}
		}
		m_text.text = sText;
	}
}
