/*
 * Lets the rounding helpers of Tools be called as extension methods on a DateTime. Each method
 * passes the value straight to the Tools method of the same name and returns that result
 * unchanged.
 */
using System;

namespace vsmPanel.Lib.Extensions;

/// <summary>
/// Extension forms of the rounding helpers in Tools.
/// </summary>
public static class DateTimeExtensions
{
    public static DateTime RoundTimeToSecond(this DateTime time)
    {
        return Tools.RoundTimeToSecond(time);
    }

    public static DateTime RoundTimeToClosestSecond(this DateTime time)
    {
        return Tools.RoundTimeToClosestSecond(time);
    }

    public static DateTime RoundTimeToMinute(this DateTime time)
    {
        return Tools.RoundTimeToMinute(time);
    }

    public static DateTime RoundTimeToNextMinute(this DateTime time)
    {
        return Tools.RoundTimeToNextMinute(time);
    }

    public static DateTime RoundTimeToClosestMinute(this DateTime time)
    {
        return Tools.RoundTimeToClosestMinute(time);
    }
}
