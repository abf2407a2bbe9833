/*
 * Lightens a color by alpha-compositing it with white at an opacity taken from the parameter or
 * defaulting to 32 of 255. The result goes to the shared base converter for brush or color output.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using vsmPanel.Lib;
using vsmPanel.Lib.Drawing;

namespace vsmPanel.Presentation.XamlHelpers
{
	public class ColorToLightColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			ColorArgb colorArgb = value is ColorArgb ? (ColorArgb)value : ((Color)value).ToArgb();

			byte opacity = 32;

			if (parameter != null)
			{
				// "0.25" times 255 is 63.75, which rounds to 64.
				opacity = (byte)Math.Round(Utility.ConvertFromString<double>(parameter.ToString()) * 255);
			}

			colorArgb = ColorArgb.AlphaComposite(colorArgb, ColorArgb.FromArgb(opacity, 255, 255, 255));
			return BaseColorArgbToColorConverter.LocalInstance.Convert(colorArgb, targetType, parameter, culture);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
