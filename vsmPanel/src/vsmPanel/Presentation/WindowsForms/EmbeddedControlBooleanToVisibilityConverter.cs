using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace vsmPanel.Presentation.WindowsForms;

/// <summary>
/// Hides an embedded Windows Forms control while the flag is true (an update is in progress), so
/// that the window drawn above the WPF content does not cover the update display.
/// </summary>
public sealed class EmbeddedControlBooleanToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is true ? Visibility.Hidden : Visibility.Visible;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => value is Visibility visibility && visibility != Visibility.Visible;
}
