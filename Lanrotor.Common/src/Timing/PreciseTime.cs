/*
 * Holds a time as whole seconds plus a nanosecond part, built from milliseconds, nanoseconds or
 * "seconds.fraction" text. The factories split by truncating division, so a negative input gives
 * negative values in both fields. From and the constructor keep the parts as given, and Equals
 * compares raw fields, so 1 s + 0 ns and 0 s + 1_000_000_000 ns are not equal.
 */
using System;
using System.Runtime.CompilerServices;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Timing
{
    // Time implemented with seconds and nanoseconds.
    public struct PreciseTime : IEquatable<PreciseTime>
    {
        private readonly long _seconds;
        private readonly long _nanoseconds;

        public long Seconds => _seconds;

        public long Nanoseconds => _nanoseconds;

        public bool IsZero => _seconds == 0 && _nanoseconds == 0;

        public static PreciseTime Parse(string value)
        {
            Contract.ArgumentNotNull(value, nameof(value));

            var dotIndex = 0;
            // The seconds are read up to the '.', and dotIndex receives its position. The text
            // after the dot is then parsed on its own as the nanosecond count.
            var seconds = PositiveInteger.Parse(value, 0, value.Length, '.', PositiveInteger.Flags.None, out dotIndex);
            var nanoseconds = PositiveInteger.Parse(value, dotIndex + 1, value.Length - dotIndex - 1, PositiveInteger.Flags.None);

            return new PreciseTime(seconds, nanoseconds);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static PreciseTime From(long seconds, long nanoseconds) => new PreciseTime(seconds, nanoseconds);

        /// <summary>
        /// Example: 1234 ms gives 1 s + 234_000_000 ns. With C# truncation, -1500 ms gives -1 s +
        /// -500_000_000 ns.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static PreciseTime FromMilliseconds(long milliseconds) => new PreciseTime(milliseconds / 1000, milliseconds % 1_000 * Time.OneMillisecondAsNanoseconds);

        /// <summary>
        /// Example: 2_500_000_000 ns gives 2 s + 500_000_000 ns.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static PreciseTime FromNanoseconds(long nanoseconds) => new PreciseTime(nanoseconds / Time.OneSecondAsNanoseconds, nanoseconds % Time.OneSecondAsNanoseconds);

        /// <summary>
        /// Carries overflowing nanoseconds into seconds. Example: (1 s, 700_000_000) + (2 s,
        /// 600_000_000) gives raw 1_300_000_000 ns, hence 4 s + 300_000_000 ns.
        /// </summary>
        public static PreciseTime operator +(PreciseTime x, PreciseTime y)
        {
            var rawSeconds = x._seconds + y._seconds;
            var rawNanoseconds = x._nanoseconds + y._nanoseconds;

            var seconds = rawNanoseconds / Time.OneSecondAsNanoseconds;
            var nanoseconds = rawNanoseconds % Time.OneSecondAsNanoseconds;

            return new PreciseTime(rawSeconds + seconds, nanoseconds);
        }

        public override string ToString()
        {
            // D9 pads the fraction to nine digits. Example: 3 s and 250 ns gives "3.000000250".
            return string.Empty + _seconds.ToString() + '.' + _nanoseconds.ToString("D9");
        }

        public override int GetHashCode()
        {
            // The mask clears the sign bit, so the result is never negative.
            return (int)((_seconds ^ _nanoseconds) & 0x7fffffff);
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType() && Equals((PreciseTime)obj);
        }

        public static bool operator ==(PreciseTime x, PreciseTime y)
        {
            return x.Equals(y);
        }

        public static bool operator !=(PreciseTime x, PreciseTime y)
        {
            return !x.Equals(y);
        }

        private PreciseTime(long seconds, long nanoseconds)
        {
            _seconds = seconds;
            _nanoseconds = nanoseconds;
        }

        public bool Equals(PreciseTime other)
        {
            return _seconds == other._seconds
                && _nanoseconds == other._nanoseconds;
        }
    }
}
