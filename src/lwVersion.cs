
//----------------------------------------------------------------------------
// lwVersion
// Version of the application (sent to the server and shown in the options).
//----------------------------------------------------------------------------
public static class lwVersion
{
	private const string VERSION_NUMBER = "1.0.0";

	public static string GetVersionNumber()
	{
		return VERSION_NUMBER;
	}
}
