using System;

namespace Lanrotor.Common.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// True when at least <paramref name="timeout"/> has passed from <paramref name="time"/>
        /// to <paramref name="now"/>.
        /// </summary>
        public static bool Expired(this DateTime time, DateTime now, TimeSpan timeout) => now - time >= timeout;
    }
}
