/*
 * Holds a point in time as a raw Stopwatch tick value, typically taken from Time.TicksAsStamp.
 * Subtracting two stamps gives a Span, and adding a Span or a millisecond or nanosecond amount
 * gives a later stamp. Comparisons and equality look at the tick values alone. Only stamps from
 * the same Stopwatch source are meaningful to compare.
 */
using System;
using System.Runtime.CompilerServices;

namespace Lanrotor.Common.Timing
{
    public struct Stamp : IEquatable<Stamp>
    {
        private readonly long _ticks;

        internal Stamp(long ticks)
        {
            _ticks = ticks;
        }

        public long Ticks => _ticks;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Elapsed(long ticks) => _ticks < ticks;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Elapsed(Stamp other) => Elapsed(other.Ticks);

        /// <summary>
        /// Returns this minus other, which is negative when other is later.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Span DeltaOf(Stamp other) => new Span(_ticks - other._ticks);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Stamp AddDelta(Span span) => new Stamp(_ticks + span.Ticks);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Stamp AddDeltaInMilliseconds(long milliseconds) => new Stamp(_ticks + Time.MillisecondsToTicks(milliseconds, Time.Frequency));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Stamp AddDeltaInNanoseconds(long nanoseconds) => new Stamp(_ticks + Time.NanosecondsToTicks(nanoseconds, Time.Frequency));

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((Stamp)obj);
        }

        public override int GetHashCode()
        {
            // Keeps the low 32 bits of the tick count before the cast to int.
            return (int)(0xffffffff & _ticks);
        }

        public static Span operator -(Stamp x, Stamp y)
        {
            return x.DeltaOf(y);
        }

        public static Stamp operator +(Stamp x, Span y)
        {
            return x.AddDelta(y);
        }

        public static bool operator ==(Stamp x, Stamp y)
        {
            return x.Ticks == y.Ticks;
        }

        public static bool operator !=(Stamp x, Stamp y)
        {
            return x.Ticks != y.Ticks;
        }

        public static bool operator <(Stamp x, Stamp y)
        {
            return x.Ticks < y.Ticks;
        }

        public static bool operator >(Stamp x, Stamp y)
        {
            return x.Ticks > y.Ticks;
        }

        public static bool operator <=(Stamp x, Stamp y)
        {
            return x.Ticks <= y.Ticks;
        }

        public static bool operator >=(Stamp x, Stamp y)
        {
            return x.Ticks >= y.Ticks;
        }

        public bool Equals(Stamp other)
        {
            return other._ticks == _ticks;
        }
    }
}
