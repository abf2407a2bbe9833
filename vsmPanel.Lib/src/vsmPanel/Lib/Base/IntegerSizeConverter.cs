/*
 * Parses and formats IntegerSize as two culture-formatted integers separated by a semicolon, the
 * same text that IntegerSize.ToString produces.
 */
using System;

namespace vsmPanel.Lib.Base;

class IntegerSizeConverter : GenericStringConverter<IntegerSize>
{
    protected override IntegerSize ConvertFromStringOverride(string str, System.Globalization.CultureInfo culture)
    {
        // "3;4" gives (3,4). Input such as "3" or "3;4;5" fails the count check and throws
        // ArgumentException, and int.Parse throws on a non-numeric part.
        string[] parts = str.Split(';');
        if (parts.Length == 2)
        {
            return new IntegerSize(int.Parse(parts[0], culture), int.Parse(parts[1], culture));
        }

        throw new ArgumentException();
    }

    protected override string ConvertToStringOverride(IntegerSize value, System.Globalization.CultureInfo culture)
    {
        return string.Format("{0};{1}", value.Width.ToString(culture), value.Height.ToString(culture));
    }
}
