using UnityEngine;

//----------------------------------------------------------------------------
// lwLocalizedTextBase
// Label showing the text of a localization key: the key is resolved through
// lwLanguageManager and the text is written again whenever the language changes
// while the component is enabled (and on every enable). Subclasses write the
// text into their own text component.
//----------------------------------------------------------------------------
public abstract class lwLocalizedTextBase : MonoBehaviour
{
	[SerializeField] protected string m_sTextId = null;

	private bool m_bListening = false;

	//------------------------------------------------
	public void SetTextId( string sTextId )
	{
		m_sTextId = sTextId;
		RefreshText();
	}

	/// <summary>
	/// Writes the text of the current key; nothing is written while no key is set.
	/// </summary>
	protected void RefreshText()
	{
		if( string.IsNullOrEmpty( m_sTextId ) )
		{
			return;
		}
		SetText( lwSingleton<lwLanguageManager>.instance.GetString( m_sTextId ) );
	}

	protected abstract void SetText( string sText );

	//------------------------------------------------
	// MonoBehaviour
	//------------------------------------------------
	protected virtual void OnEnable()
	{
		if( !m_bListening )
		{
			lwSingleton<lwLanguageManager>.instance.m_onLanguageChangedEvent += OnLanguageChanged;
			m_bListening = true;
		}
		RefreshText();
	}

	protected virtual void OnDisable()
	{
		if( m_bListening )
		{
			lwSingleton<lwLanguageManager>.instance.m_onLanguageChangedEvent -= OnLanguageChanged;
			m_bListening = false;
		}
	}

	private void OnLanguageChanged()
	{
		RefreshText();
	}
}
