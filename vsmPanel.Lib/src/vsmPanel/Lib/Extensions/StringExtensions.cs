using System;
using System.Globalization;
using System.Text;

namespace vsmPanel.Lib.Extensions;

/// <summary>
/// Helpers on strings. Numbers are read in the invariant culture.
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// True when the string has at least one character that is not white space.
    /// </summary>
    public static bool IsVisible(this string value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }

    public static string EmptyIfNull(this string value)
    {
        return value ?? string.Empty;
    }

    public static bool EqualsNoCase(this string value, string other)
    {
        return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// defaultValue when the text is null or no integer.
    /// </summary>
    public static int ToInteger(this string value, int defaultValue)
    {
        int result;
        return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
    }

    /// <summary>
    /// defaultValue when the text is null or no number.
    /// </summary>
    public static double ToDouble(this string value, double defaultValue = 0.0)
    {
        double result;
        return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
    }

    /// <summary>
    /// "true"/"false" in any case, or an integer where anything but 0 is true; other text is
    /// false.
    /// </summary>
    public static bool ToBoolean(this string value)
    {
        bool result;
        if (bool.TryParse(value?.Trim(), out result)) return result;
        return value.ToInteger(0) != 0;
    }

    /// <summary>
    /// Keeps the first maxChars characters and marks the cut with "..."; a string that fits is
    /// returned as it is.
    /// </summary>
    public static string Truncate(this string value, int maxChars)
    {
        if (value == null || value.Length <= maxChars) return value;
        return value.Substring(0, Math.Max(0, maxChars)) + "...";
    }

    /// <summary>
    /// Keeps the first line of a multi-line text and puts replacement in place of the rest.
    /// </summary>
    public static string ReplaceMultiline(this string value, string replacement)
    {
        if (value == null) return null;
        int lineBreak = value.IndexOfAny(new[] { '\r', '\n' });
        return lineBreak < 0 ? value : value.Substring(0, lineBreak) + replacement;
    }

    public static string RemoveControlCharacters(this string value)
    {
        return value.ReplaceeControlCharacters(string.Empty, false, false);
    }

    /// <summary>
    /// Puts replacement in place of control characters such as line breaks and tabs. With
    /// collapseRuns a run of them ("\r\n") gets one replacement; with trim runs at the start
    /// and end are dropped.
    /// </summary>
    public static string ReplaceeControlCharacters(this string value, string replacement, bool collapseRuns, bool trim)
    {
        if (value == null) return null;

        StringBuilder result = new StringBuilder(value.Length);
        int i = 0;
        while (i < value.Length)
        {
            if (!char.IsControl(value[i]))
            {
                result.Append(value[i++]);
                continue;
            }

            int start = i;
            while (i < value.Length && char.IsControl(value[i])) ++i;

            if (trim && (start == 0 || i == value.Length)) continue;

            if (collapseRuns)
            {
                result.Append(replacement);
            }
            else
            {
                for (int j = start; j < i; ++j) result.Append(replacement);
            }
        }
        return result.ToString();
    }
}
