using System;
using csharp_fsrs;

static public class DataHandler
{

	public static ulong? UnixTimestamp(this DateTime dt)
	{
		// A default DateTime stands for "no time" and maps to null, matching ToDateTime's reverse
		// mapping.
		if (dt == default(DateTime)) return null;
		// Fractional seconds are truncated by the cast.
		return (ulong)dt.Subtract(DateTime.UnixEpoch).TotalSeconds;
	}
	public static DateTime ToDateTime(this ulong? ts) => ts == null ? default(DateTime) : DateTime.UnixEpoch.AddSeconds((double)ts);
	public static _ReviewLog ToInternal(this ReviewLog l) => _ReviewLog.From(l);
	public static _Card ToInternal(this Card c) => _Card.From(c);
}
