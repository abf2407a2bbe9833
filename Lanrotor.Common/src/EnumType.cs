using System;

namespace Lanrotor.Common
{
    public static class EnumType
    {
        /// <summary>
        /// Parses a member name (or number) of <typeparamref name="T"/>, giving
        /// <paramref name="defaultValue"/> when the text does not parse.
        /// </summary>
        public static T Parse<T>(string value, bool ignoreCase, T defaultValue)
            where T : struct, Enum
            => Enum.TryParse(value, ignoreCase, out T result) ? result : defaultValue;
    }
}
