using System;

public static class TimeUtils
{
    private static readonly DateTime _unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Whole seconds since 1970-01-01 UTC; a local time is turned to UTC first.
    /// </summary>
    public static long DateTimeToUnixTimestamp(DateTime dateTime)
    {
        return (long)(dateTime.ToUniversalTime() - _unixEpoch).TotalSeconds;
    }
}
