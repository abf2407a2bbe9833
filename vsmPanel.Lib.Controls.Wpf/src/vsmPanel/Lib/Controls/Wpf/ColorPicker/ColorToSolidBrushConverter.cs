using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace vsmPanel.Lib.Controls.Wpf.ColorPicker;

/// <summary>
/// Paints a Color as a SolidColorBrush; the way back reads the brush's colour.
/// </summary>
public class ColorToSolidBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return new SolidColorBrush((Color)value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return ((SolidColorBrush)value).Color;
    }
}
