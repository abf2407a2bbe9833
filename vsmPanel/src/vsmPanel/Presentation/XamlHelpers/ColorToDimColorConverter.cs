/*
 * Makes a muted, fully opaque color. Saturation drops by 0.8; a value above 0.8 drops by 0.3, and
 * any other value rises by 0.1.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using vsmPanel.Lib.Drawing;

namespace vsmPanel.Presentation.XamlHelpers
{
	public class ColorToDimColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			ColorHsv hsv = ColorHsv.FromRgb(value is ColorArgb ? (ColorArgb)value : ((Color)value).ToArgb());
			hsv.AddSaturation(-0.8f);

			// A value of 0.9 becomes 0.6, and a value of 0.5 also becomes 0.6.
			if (hsv.Value > 0.8f)
			{
				hsv.AddValue(-0.30f);
			}
			else
			{
				hsv.AddValue(0.1f);
			}

			// Alpha is set to 255, so any transparency in the input is dropped.
			return BaseColorArgbToColorConverter.LocalInstance.Convert(ColorArgb.FromHsv(255, hsv), targetType, parameter, culture);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
