using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

//----------------------------------------------------------------------------
// lwNetJSONRPC
// JSON-RPC 2.0 client over HTTP POST, run as a coroutine.
// Request body:  {"jsonrpc":"2.0","method":M,"params":{...},"id":N}
//   params also carries "sSession" (the session got at login) unless a new
//   session is asked for, and "sBinData" (base 64) when binary data is sent.
// Reply body:    {"jsonrpc":"2.0","result":{...},"id":N}
//            or  {"jsonrpc":"2.0","error":{"code":C,"message":"...","data":{...}},"id":N}
//   the result (or the error data) becomes the message params; an error code
//   that is a NetworkManager.RequestError value is that error, any other is
//   GeneralError. A reply asked with bGetSession gives the session in
//   result "sSession".
// No answer (no server, HTTP failure, timeout) → GeneralError and bHasFailed;
// an answer that is not JSON-RPC → InvalidMessage.
// The server address is the build setting (lwBuildSettings.GetServerUrl: the
// environment variable GAME_SERVER_URL, by default the local host); the
// address compiled into the caller is not used.
//----------------------------------------------------------------------------
public class lwNetJSONRPC
{
	//------------------------------------------------
	// One request / reply
	//------------------------------------------------
	public class NetMessage
	{
		public string sMethod;
		public NetworkManager.RequestError eError = NetworkManager.RequestError.GeneralError;

		private Dictionary<string, object> m_params = new Dictionary<string, object>();
		private bool m_bExpectAnswer;

		/// <summary>
		/// Without bExpectAnswer the request is a JSON-RPC notification (no id, no reply awaited).
		/// </summary>
		public NetMessage( string sMethod, bool bExpectAnswer )
		{
			this.sMethod = sMethod;
			m_bExpectAnswer = bExpectAnswer;
		}

		public bool bExpectAnswer
		{
			get { return m_bExpectAnswer; }
		}

		public void SetParams( Dictionary<string, object> paramDic )
		{
			m_params = ( paramDic != null ) ? paramDic : new Dictionary<string, object>();
		}

		public object GetParams()
		{
			return m_params;
		}
	}

	private const int TIMEOUT_SECONDS = 30;

	private static HttpClient s_httpClient = null;

	public string sServerUrl;
	public bool bHasFailed = false;

	private bool m_bUseSession;
	private string m_sSession = null;
	private int m_nNextId = 1;

	public lwNetJSONRPC( string sCompiledServerUrl, bool bUseSession )
	{
		sServerUrl = lwBuildSettings.GetServerUrl();
		m_bUseSession = bUseSession;
	}

	public void ResetSession()
	{
		m_sSession = null;
		bHasFailed = false;
	}

	//------------------------------------------------
	// Send: the callback always runs once with the reply (or the failure)
	//------------------------------------------------
	public IEnumerator SendRequestAsync( NetMessage msg, byte[] pBinData, bool bGetSession, Action<NetMessage> onReply )
	{
		NetMessage reply = new NetMessage( msg.sMethod, msg.bExpectAnswer );

		Dictionary<string, object> requestParams = new Dictionary<string, object>( (Dictionary<string, object>)msg.GetParams() );
		if( m_bUseSession && !bGetSession && m_sSession != null )
			requestParams["sSession"] = m_sSession;
		if( pBinData != null )
			requestParams["sBinData"] = Convert.ToBase64String( pBinData );

		Dictionary<string, object> request = new Dictionary<string, object>();
		request["jsonrpc"] = "2.0";
		request["method"] = msg.sMethod;
		request["params"] = requestParams;
		if( msg.bExpectAnswer )
			request["id"] = m_nNextId++;

		string sBody = lwJSON.Serialize( request );

		Task<string> task = null;
		try
		{
			task = PostAsync( sServerUrl, sBody );
		}
		catch( Exception )
		{
			task = null;
		}

		while( task != null && !task.IsCompleted )
			yield return null;

		if( task == null || task.IsFaulted || task.IsCanceled || task.Result == null )
		{
			reply.eError = NetworkManager.RequestError.GeneralError;
			bHasFailed = true;
		}
		else if( !msg.bExpectAnswer )
		{
			reply.eError = NetworkManager.RequestError.None;
		}
		else
		{
			ReadReply( task.Result, bGetSession, reply );
		}

		if( onReply != null )
			onReply( reply );
	}

	private static async Task<string> PostAsync( string sUrl, string sBody )
	{
		if( s_httpClient == null )
		{
			s_httpClient = new HttpClient();
			s_httpClient.Timeout = TimeSpan.FromSeconds( TIMEOUT_SECONDS );
		}

		using( StringContent content = new StringContent( sBody, Encoding.UTF8, "application/json" ) )
		using( HttpResponseMessage response = await s_httpClient.PostAsync( sUrl, content ).ConfigureAwait( false ) )
		{
			if( !response.IsSuccessStatusCode )
				return null;
			return await response.Content.ReadAsStringAsync().ConfigureAwait( false );
		}
	}

	private void ReadReply( string sReply, bool bGetSession, NetMessage reply )
	{
		Dictionary<string, object> replyDic = lwJSON.Deserialize( sReply ) as Dictionary<string, object>;
		if( replyDic == null )
		{
			reply.eError = NetworkManager.RequestError.InvalidMessage;
			return;
		}

		Dictionary<string, object> error = lwDicTools.GetValueDictionary( replyDic, "error" );
		if( error != null )
		{
			int nCode = lwDicTools.GetValueInt32( error, "code", (int)NetworkManager.RequestError.GeneralError );
			reply.eError = ( nCode > (int)NetworkManager.RequestError.None && Enum.IsDefined( typeof( NetworkManager.RequestError ), nCode ) )
				? (NetworkManager.RequestError)nCode
				: NetworkManager.RequestError.GeneralError;
			reply.SetParams( lwDicTools.GetValueDictionary( error, "data" ) );
			return;
		}

		if( !replyDic.ContainsKey( "result" ) )
		{
			reply.eError = NetworkManager.RequestError.InvalidMessage;
			return;
		}

		Dictionary<string, object> result = lwDicTools.GetValueDictionary( replyDic, "result" );
		reply.SetParams( result );
		reply.eError = NetworkManager.RequestError.None;

		if( bGetSession )
		{
			string sSession = lwDicTools.GetValueString( result, "sSession" );
			if( !string.IsNullOrEmpty( sSession ) )
				m_sSession = sSession;
			bHasFailed = false;
		}
	}
}
