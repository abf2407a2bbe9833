/*
 * Lets the generic string-converter base read and write ColorArgb through ColorArgb.Parse and
 * ColorArgb.ToString, ignoring the culture argument.
 */
using System.Globalization;

namespace vsmPanel.Lib.Drawing;

internal class ColorArgbConverter : GenericStringConverter<ColorArgb>
{
    protected override ColorArgb ConvertFromStringOverride(string str, CultureInfo culture)
    {
        return ColorArgb.Parse(str);
    }

    protected override string ConvertToStringOverride(ColorArgb value, CultureInfo culture)
    {
        return value.ToString();
    }
}
