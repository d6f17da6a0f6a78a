using System.Text;

//----------------------------------------------------------------------------
// NetworkSyncable
// Server-sync state of a saved object: Done (server has it), Dirty (changed
// locally, not sent yet) and InProgress (sent, waiting for the answer).
// The state is written into the object's save string as one number.
//----------------------------------------------------------------------------
public class NetworkSyncable
{
	private enum SyncState
	{
		Done = 0,
		Dirty,
		InProgress,
	}

	private SyncState m_eSyncState = SyncState.Done;

	//------------------------------------------------------------------------
	protected void SetSyncDirty()
	{
		m_eSyncState = SyncState.Dirty;
	}

	//------------------------------------------------------------------------
	// Called when the object's values are put in a request.
	//------------------------------------------------------------------------
	public void SetSyncInProgress()
	{
		m_eSyncState = SyncState.InProgress;
	}

	//------------------------------------------------------------------------
	// Called on the server's answer or when server values come in.
	// Returns true when the local values must be kept (incoming values are not
	// applied): the object changed again after it was sent (it stays dirty so it
	// goes out with the next request) or it was in flight (what was sent is
	// what the server will hold).
	//------------------------------------------------------------------------
	public bool SetSyncDone()
	{
		if( m_eSyncState == SyncState.Dirty )
			return true;

		bool bWasInProgress = ( m_eSyncState == SyncState.InProgress );
		m_eSyncState = SyncState.Done;
		return bWasInProgress;
	}

	//------------------------------------------------------------------------
	public bool IsSyncDirty()
	{
		return m_eSyncState == SyncState.Dirty;
	}

	//------------------------------------------------------------------------
	protected void SerializeSyncState( StringBuilder sb )
	{
		sb.Append( ( (int)m_eSyncState ).ToString() );
	}

	//------------------------------------------------------------------------
	// A request in flight when the game was saved is lost with the session, so
	// such an object loads as dirty and is sent again.
	//------------------------------------------------------------------------
	protected void DeserializeSyncState( string sData )
	{
		SyncState eState = (SyncState)lwParseTools.ParseIntSafe( sData, 0 );
		switch( eState )
		{
			case SyncState.Dirty:
			case SyncState.InProgress:
				m_eSyncState = SyncState.Dirty;
				break;
			default:
				m_eSyncState = SyncState.Done;
				break;
		}
	}
}
