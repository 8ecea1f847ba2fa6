/*
 * Converts between whole seconds since the Unix epoch and DateTime values.
 */
using System;

public static class UnixTime
{
	static readonly DateTime UNIX_EPOCH = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static long Now ()
	{
		return FromDateTime (DateTime.UtcNow);
	}

	public static DateTime FromUnixTime (long unixTime)
	{
		DateTime d = UNIX_EPOCH;
		// The result is in local time.
		return d.AddSeconds (unixTime).ToLocalTime ();
	}

	public static long FromDateTime (DateTime dateTime)
	{
		// ToUniversalTime treats an Unspecified kind as local, and the cast truncates toward zero,
		// dropping fractions.
		double seconds = (dateTime.ToUniversalTime () - UNIX_EPOCH).TotalSeconds;
		return (long)seconds;
	}
}
