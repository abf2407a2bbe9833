using System;

namespace Lanrotor.Common.Timing
{
    /// <summary>
    /// Parses a run of decimal digits inside a string without allocating a substring.
    /// </summary>
    public static class PositiveInteger
    {
        public enum Flags
        {
            None = 0
        }

        /// <summary>
        /// Parses the digits of value[start .. start + length).
        /// </summary>
        /// <exception cref="FormatException">The range is empty or holds a non-digit.</exception>
        /// <exception cref="OverflowException">The number exceeds <see cref="long.MaxValue"/>.</exception>
        public static long Parse(string value, int start, int length, Flags flags)
        {
            if (length <= 0)
            {
                throw new FormatException("No digits to parse.");
            }

            var result = 0L;

            for (var i = start; i < start + length; i++)
            {
                var digit = value[i] - '0';

                if (digit < 0 || digit > 9)
                {
                    throw new FormatException($"'{value[i]}' at {i} is not a digit.");
                }

                result = checked(result * 10 + digit);
            }

            return result;
        }

        /// <summary>
        /// Parses the digits from <paramref name="start"/> up to the first
        /// <paramref name="terminator"/> within the range, whose index is returned in
        /// <paramref name="terminatorIndex"/>.
        /// </summary>
        /// <exception cref="FormatException">No terminator, no digits, or a non-digit.</exception>
        public static long Parse(string value, int start, int length, char terminator, Flags flags, out int terminatorIndex)
        {
            terminatorIndex = value.IndexOf(terminator, start, length);

            if (terminatorIndex < 0)
            {
                throw new FormatException($"'{terminator}' expected.");
            }

            return Parse(value, start, terminatorIndex - start, flags);
        }
    }
}
