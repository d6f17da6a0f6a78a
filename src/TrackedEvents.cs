//----------------------------------------------------------------------------
// TrackedEvents
// Funnel step ids sent with TrackingManager.EventFunnel (the numbering of
// the boot steps: 200100 app_loads, 200200 app_loaded_successfully).
//----------------------------------------------------------------------------
public static class TrackedEvents
{
	public enum Id
	{
		FUNL_MetaGame			= 200300,
		FUNL_TutorialBasics		= 200400,
		FUNL_TutorialShuffle	= 200500,
	}
}
