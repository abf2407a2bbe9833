/*
 * Picks black or white as a foreground for a background given as a SolidColorBrush, Color or
 * ColorArgb. The choice then goes through the shared base converter, which applies the parameter
 * alpha and returns a brush or a color as the target needs.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using vsmPanel.Lib.Drawing;

namespace vsmPanel.Presentation.XamlHelpers
{
	public class ColorArgbBackgroundToForegroundConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			ColorArgb color;

            if (value is SolidColorBrush)
			{
				color = ((SolidColorBrush)value).Color.ToArgb();
			}
			else if (value is Color)
			{
				color = ((Color)value).ToArgb();
			}
			else if (value is ColorArgb)
			{
				color = (ColorArgb)value;
			}
			else
			{
				return Binding.DoNothing;
			}

			// Intensity 128 or more counts as light and gets black; intensity 127 gets white.
			ColorArgb result = color.GetIntensityByte() >= 128 ? ColorArgb.Black : ColorArgb.White;
			return BaseColorArgbToColorConverter.LocalInstance.Convert(result, targetType, parameter, culture);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
