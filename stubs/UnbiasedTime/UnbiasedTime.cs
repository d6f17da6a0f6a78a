// Stand-in for the Unbiased Time clock plugin (global UnbiasedTime): hands on to the system clock.
using System;

public class UnbiasedTime
{
	static readonly UnbiasedTime s_instance = new UnbiasedTime();

	public static UnbiasedTime Instance
	{
		get { return s_instance; }
	}

	// Whole seconds since 1970-01-01 UTC.
	public long GetTimeSinceUnixEpochTime()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}
}
