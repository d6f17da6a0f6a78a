using UnityEngine;
using TMPro;

//----------------------------------------------------------------------------
// SocialRequest
// One received request in the InboxMenu: its message, and accept / decline buttons that hand the
// request back to the menu through the callback.
//----------------------------------------------------------------------------
public class SocialRequest : MonoBehaviour
{
	//------------------------------------------------
	// Types
	//------------------------------------------------
	public enum RequestEvent
	{
		ACCEPT,
		DECLINE,
	}

	public delegate void OnRequestEvent( RequestEvent eEvent, SocialManager.Request request );

	//------------------------------------------------
	// Members
	//------------------------------------------------
	[SerializeField] private TextMeshProUGUI	m_txtMessage	= null;

	private SocialManager.Request	m_request;
	private OnRequestEvent			m_cbkEvent;

	//------------------------------------------------
	public void Init( SocialManager.Request request, OnRequestEvent cbkEvent )
	{
		m_request = request;
		m_cbkEvent = cbkEvent;

		if( m_txtMessage != null )
			m_txtMessage.text = request != null ? request.sMessage : string.Empty;
	}

	//------------------------------------------------
	// Buttons
	//------------------------------------------------
	public void OnClickAccept()
	{
		Answer( RequestEvent.ACCEPT );
	}

	public void OnClickDecline()
	{
		Answer( RequestEvent.DECLINE );
	}

	// A request is answered once.
	private void Answer( RequestEvent eEvent )
	{
		OnRequestEvent cbk = m_cbkEvent;
		m_cbkEvent = null;
		if( cbk != null && m_request != null )
			cbk( eEvent, m_request );
	}

	private void OnDestroy()
	{
		m_cbkEvent = null;
		m_request = null;
	}
}
