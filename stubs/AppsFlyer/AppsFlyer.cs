// Stand-in for the AppsFlyer attribution SDK (global AppsFlyer): no attribution service; the install id is made once per run on this device.
using System;

public static class AppsFlyer
{
	static string s_sAppsFlyerId;

	public static string getAppsFlyerId()
	{
		if (s_sAppsFlyerId == null)
		{
			s_sAppsFlyerId = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + "-" + Random.Shared.NextInt64(1000000000L, 10000000000L);
		}
		return s_sAppsFlyerId;
	}
}
