using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace vsmPanel.Lib.Controls.Wpf.ColorPicker;

/// <summary>
/// Shows a Color as #AARRGGBB and reads back anything ColorConverter accepts (#RGB, #RRGGBB,
/// #AARRGGBB, colour names). Text it cannot read leaves the colour unchanged.
/// </summary>
public class ColorToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return ((Color)value).ToString(CultureInfo.InvariantCulture);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            return ColorConverter.ConvertFromString(((string)value).Trim());
        }
        catch (FormatException)
        {
            return Binding.DoNothing;
        }
    }
}
