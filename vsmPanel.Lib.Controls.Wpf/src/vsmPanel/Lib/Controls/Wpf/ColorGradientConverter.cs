/*
 * Builds a horizontal gradient brush that previews one channel of a color. The chosen channel runs
 * from 0 to 255 while the other three channels keep the color's values, so a swatch shows every
 * setting of that channel. The multi-binding must supply the color first and the channel second.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

using vsmPanel.Lib.Controls.Wpf.ColorPicker;

namespace vsmPanel.Lib.Controls.Wpf
{
    public class ColorGradientConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var color = (Color)values[0];
            var selectedChannel = (ColorChannel)values[1];
            var startColor = Colors.Transparent;
            var endColor = Colors.Transparent;

            // A channel value with no matching case leaves both ends Transparent. Example: color
            // A255 R100 G50 B20 with Red gives (255,0,50,20) to (255,255,50,20).
            switch (selectedChannel)
            {
                case ColorChannel.Red:
                    startColor = Color.FromArgb(color.A, 0, color.G, color.B);
                    endColor = Color.FromArgb(color.A, 255, color.G, color.B);
                    break;
                case ColorChannel.Green:
                    startColor = Color.FromArgb(color.A, color.R, 0, color.B);
                    endColor = Color.FromArgb(color.A, color.R, 255, color.B);
                    break;
                case ColorChannel.Blue:
                    startColor = Color.FromArgb(color.A, color.R, color.G, 0);
                    endColor = Color.FromArgb(color.A, color.R, color.G, 255);
                    break;
                case ColorChannel.Alpha:
                    startColor = Color.FromArgb(0, color.R, color.G, color.B);
                    endColor = Color.FromArgb(255, color.R, color.G, color.B);
                    break;

            }

            // An angle of 0 runs the gradient from left to right.
            return new LinearGradientBrush(startColor, endColor, 0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
