using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Lanrotor.Common.Timing
{
    /// <summary>
    /// Converts between Stopwatch ticks and wall units. Each conversion takes whole seconds apart
    /// and multiplies only the rest before dividing, so long spans do not overflow and precision
    /// finer than one tick is kept until the final division.
    /// </summary>
    public static class Time
    {
        public const long OneSecondAsNanoseconds = 1_000_000_000;

        public const long OneMillisecondAsNanoseconds = 1_000_000;

        public static DateTime UtcNow => DateTime.UtcNow;

        public static Stamp TicksAsStamp => new Stamp(Ticks);

        // Gets the current number of ticks in the timer mechanism.
        public static long Ticks
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => Stopwatch.GetTimestamp();
        }

        // Gets the frequency of the timer as the number of ticks per second.
        internal static long Frequency
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => Stopwatch.Frequency;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static long TicksToNanoseconds(long ticks, long frequency) => (ticks / frequency) * OneSecondAsNanoseconds + ((ticks % frequency) * OneSecondAsNanoseconds) / frequency;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static long TicksToMilliseconds(long ticks, long frequency) => TicksToNanoseconds(ticks, frequency) / OneMillisecondAsNanoseconds;

        /// <summary>
        /// Example: at 10_000_000 ticks per second, 1_500 ns gives 15 ticks. Anything under 100 ns
        /// truncates to 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static long NanosecondsToTicks(long nanoseconds, long frequency) => (nanoseconds / OneSecondAsNanoseconds) * frequency + ((nanoseconds % OneSecondAsNanoseconds) * frequency) / OneSecondAsNanoseconds;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static long MillisecondsToTicks(long milliseconds, long frequency) => (milliseconds / 1000) * frequency + ((milliseconds % 1000) * frequency) / 1000;
    }
}
