/*
 * Builds a diagonal gradient brush that runs from the given color to a copy whose HSV value is
 * 0.05 lower, keeping the original alpha.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using vsmPanel.Lib.Drawing;

namespace vsmPanel.Presentation.XamlHelpers
{
	public class ColorArgbToPageItemBackgroundConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The value must be a ColorArgb; any other input makes this cast throw.
			ColorArgb c = (ColorArgb)value;
			ColorHsv light = ColorHsv.FromRgb(c);
            light.AddValue(-0.05f);
            var color1 =  c.ToColor();
            var color2 =  ColorArgb.FromHsv(color1.A, light).ToColor();

            // In relative brush coordinates, (0,0) to (1,1) runs from the top-left corner to the
            // bottom-right corner.
            return new LinearGradientBrush(color1, color2, new Point(0, 0), new Point(1, 1));
        }

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
