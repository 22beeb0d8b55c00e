/*
 * Tracks server time: Update stores a server Unix timestamp in seconds along with the local UTC
 * moment it arrived, and each read adds the local time elapsed since then.
 */
using System;

/// <summary>
/// サーバー時間
/// </summary>
public static class ServerTime
{
	private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	private static long timestamp;
	private static DateTime received = DateTime.MinValue;

	public static void Update(long _timestamp)
	{
		timestamp = _timestamp;
		received = DateTime.UtcNow;
	}

	public static long Get
	{
		get { return (long)(getUtc() - Epoch).TotalSeconds; }
	}

	public static DateTime GetDateTime
	{
		get { return getUtc().ToLocalTime(); }
	}

	private static DateTime getUtc()
	{
		if (received == DateTime.MinValue)
		{
			return DateTime.UtcNow;
		}
		// Example: a timestamp of 1000 stored 5 s ago makes Get return 1005.
		return Epoch.AddSeconds(timestamp) + (DateTime.UtcNow - received);
	}
}
