using System.Globalization;

namespace Lanrotor.Common
{
    /// <summary>
    /// Parses numbers with the invariant culture, giving a default instead of throwing.
    /// </summary>
    public static class StringConverter
    {
        public static double ToDouble(string value, double defaultValue, NumberStyles styles)
            => double.TryParse(value, styles, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;

        public static float ToSingle(string value, float defaultValue, NumberStyles styles)
            => float.TryParse(value, styles, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;
    }
}
