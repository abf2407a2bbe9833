using System;
using System.Globalization;
using System.Windows.Data;

namespace vsmPanel.Presentation.Controls;

/// <summary>
/// True while a value is present (not null). Back: true gives an empty value to fill in, false
/// gives null, meaning no value.
/// </summary>
public sealed class NotNullToBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value != null;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => value is true ? string.Empty : null;
}
