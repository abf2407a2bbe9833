using System.Threading;

namespace Lanrotor.Common
{
    /// <summary>
    /// Interlocked reads and swaps of reference fields.
    /// </summary>
    public static class Atomic
    {
        public static T InterlockedGet<T>(ref T location)
            where T : class
            => Volatile.Read(ref location);

        /// <summary>
        /// Stores <paramref name="value"/> and returns the previous value.
        /// </summary>
        public static T InterlockedGetAndSet<T>(ref T location, T value)
            where T : class
            => Interlocked.Exchange(ref location, value);

        /// <summary>
        /// Stores <paramref name="value"/> only when the field holds <paramref name="comparand"/>;
        /// returns the value the field held before.
        /// </summary>
        public static T InterlockedGetAndSetIfEqual<T>(ref T location, T comparand, T value)
            where T : class
            => Interlocked.CompareExchange(ref location, value, comparand);
    }
}
