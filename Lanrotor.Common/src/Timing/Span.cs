/*
 * Holds a duration in Stopwatch ticks and converts to and from nanoseconds and milliseconds
 * through Time, using the Stopwatch frequency. Because the unit is the tick, a Span built from
 * nanoseconds keeps only whole ticks. At a frequency of 10_000_000 ticks per second,
 * FromNanoseconds(150) stores 1 tick and reads back as 100 ns.
 */
using System;
using System.Diagnostics;

namespace Lanrotor.Common.Timing
{
    [DebuggerDisplay("Span (TotalMillis = {TotalMilliseconds}, TotalNanos = {TotalNanoseconds})")]
    public struct Span : IEquatable<Span>
    {
        private readonly long _ticks;

        internal Span(long ticks)
        {
            _ticks = ticks;
        }

        public long Ticks => _ticks;

        public long TotalNanoseconds => Time.TicksToNanoseconds(_ticks, Time.Frequency);

        public long TotalMilliseconds => Time.TicksToMilliseconds(_ticks, Time.Frequency);

        public static Span FromMilliseconds(long milliseconds) => new Span(Time.MillisecondsToTicks(milliseconds, Time.Frequency));

        public static Span FromNanoseconds(long nanoseconds) => new Span(Time.NanosecondsToTicks(nanoseconds, Time.Frequency));

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((Span)obj);
        }

        public override int GetHashCode()
        {
            // Keeps the low 31 bits, so the hash is never negative. Spans whose ticks differ by a
            // multiple of 2^31 hash the same.
            return (int)(_ticks & 0x7fffffff);
        }

        public override string ToString()
        {
            return $"Span ({_ticks})";
        }

        public static bool operator ==(Span x, Span y)
        {
            return x._ticks == y._ticks;
        }

        public static bool operator !=(Span x, Span y)
        {
            return x._ticks != y._ticks;
        }

        public bool Equals(Span other)
        {
            return _ticks == other._ticks;
        }
    }
}
