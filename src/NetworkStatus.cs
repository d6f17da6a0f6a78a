/*
 * Tracks whether the game is online from each request result the NetworkManager reports, and can
 * draw that state as an on-screen label. Init subscribes the result callback, dropping it from any
 * previous manager first; each result updates the state, and OnDestroy unsubscribes.
 */
using UnityEngine;

//----------------------------------------------------------------------------
// NetworkStatus
// Connection indicator: follows the answers of the NetworkManager and, when
// bDisplayGUI is set (debug cheat), draws the state in a corner.
//----------------------------------------------------------------------------
public class NetworkStatus : MonoBehaviour
{
	private NetworkManager	m_network		= null;
	private bool			m_bConnected	= false;
	private bool			m_bDisplayGUI	= false;
	private string			m_sLastMethod	= string.Empty;
	private NetworkManager.RequestError m_eLastError = NetworkManager.RequestError.None;

	//------------------------------------------------------------------------
	// Connected: logged in and the last answer was not a transport failure.
	//------------------------------------------------------------------------
	public bool bConnected
	{
		get { return m_bConnected; }
	}

	public bool bDisplayGUI
	{
		get { return m_bDisplayGUI; }
		set { m_bDisplayGUI = value; }
	}

	//------------------------------------------------------------------------
	public void Init( NetworkManager network )
	{
		// Unsubscribing from the previous manager keeps a second Init from leaving a callback
		// behind that would still change this object's state.
		if( m_network != null )
			m_network.RemoveResultCallback( OnNetworkResult );

		m_network = network;
		if( m_network != null )
		{
			m_network.AddResultCallback( OnNetworkResult );
			// Until the first answer arrives, the state is the login flag alone.
			m_bConnected = m_network.bLoggedIn;
		}
	}

	//------------------------------------------------------------------------
	private void OnNetworkResult( NetworkManager.NetMessage msg )
	{
		m_sLastMethod = msg.sMethod;
		m_eLastError = msg.eError;
		// Only GeneralError and InvalidMessage count as transport failures; any other error code
		// keeps the indicator online as long as the player is logged in.
		m_bConnected = m_network != null && m_network.bLoggedIn
			&& msg.eError != NetworkManager.RequestError.GeneralError
			&& msg.eError != NetworkManager.RequestError.InvalidMessage;
	}

	//------------------------------------------------------------------------
	private void OnDestroy()
	{
		if( m_network != null )
		{
			m_network.RemoveResultCallback( OnNetworkResult );
			m_network = null;
		}
	}

	//------------------------------------------------------------------------
	private void OnGUI()
	{
		if( !m_bDisplayGUI )
			return;

		// The label reads, for example, "Online - <method> : None", with the last method name and
		// error.
		string sText = ( m_bConnected ? "Online" : "Offline" ) + " - " + m_sLastMethod + " : " + m_eLastError;
		GUI.Label( new Rect( 5, 5, 400, 25 ), sText );
	}
}
