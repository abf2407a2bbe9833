/*
 * Darkens a color by alpha-compositing it with a layer built by FromArgb(opacity, 0). The opacity
 * comes from the parameter or defaults to 32. The result goes to the shared base converter for
 * brush or color output.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using vsmPanel.Lib;
using vsmPanel.Lib.Drawing;

namespace vsmPanel.Presentation.XamlHelpers
{
	public class ColorToDarkColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Anything that is not a ColorArgb is cast to Color, so other types throw here.
			ColorArgb colorArgb = value is ColorArgb ? (ColorArgb)value : ((Color)value).ToArgb();

			byte opacity = 32;

			if (parameter != null)
			{
				// The parameter is a fraction of full opacity: "0.5" gives 127.5, which Math.Round
				// takes to the even value 128.
				opacity = (byte)Math.Round(Utility.ConvertFromString<double>(parameter.ToString()) * 255);
			}

			colorArgb = ColorArgb.AlphaComposite(colorArgb, ColorArgb.FromArgb(opacity, 0));
			return BaseColorArgbToColorConverter.LocalInstance.Convert(colorArgb, targetType, parameter, culture);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
