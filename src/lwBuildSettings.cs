using System;

//----------------------------------------------------------------------------
// lwBuildSettings
// Build-time settings: store / social ids and the game server address.
// The server address is read from the environment variable GAME_SERVER_URL,
// by default the local host (nothing outside the machine is ever called).
//----------------------------------------------------------------------------
public static class lwBuildSettings
{
	public const string SERVER_URL_VARIABLE = "GAME_SERVER_URL";
	public const string DEFAULT_SERVER_URL = "http://127.0.0.1:8080/request.php";

	// No store or social account is attached to this build.
	private const string GOOGLE_PLAY_KEY = "";
	private const string FACEBOOK_ID = "";

	public static string GetGooglePlayKey()
	{
		return GOOGLE_PLAY_KEY;
	}

	public static string GetFacebookId()
	{
		return FACEBOOK_ID;
	}

	public static string GetServerUrl()
	{
		string sUrl = Environment.GetEnvironmentVariable( SERVER_URL_VARIABLE );
		return string.IsNullOrEmpty( sUrl ) ? DEFAULT_SERVER_URL : sUrl;
	}
}
