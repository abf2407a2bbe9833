/*
 * Parses and formats IntegerVector as "X;Y", with each integer formatted by the given culture.
 */
using System;

namespace vsmPanel.Lib.Base;

class IntegerVectorConverter : GenericStringConverter<IntegerVector>
{
    protected override IntegerVector ConvertFromStringOverride(string str, System.Globalization.CultureInfo culture)
    {
        // Only two semicolon-separated parts are accepted: "1;-2" gives (1,-2), and any other
        // count throws ArgumentException. int.Parse accepts white space around each number.
        string[] parts = str.Split(';');
        if (parts.Length == 2)
        {
            return new IntegerVector(int.Parse(parts[0], culture), int.Parse(parts[1], culture));
        }

        throw new ArgumentException();
    }

    protected override string ConvertToStringOverride(IntegerVector value, System.Globalization.CultureInfo culture)
    {
        return string.Format("{0};{1}", value.X.ToString(culture), value.Y.ToString(culture));
    }
}
