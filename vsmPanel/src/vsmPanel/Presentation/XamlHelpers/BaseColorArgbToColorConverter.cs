/*
 * Turns a WPF Color or a ColorArgb into a Color, or into a frozen SolidColorBrush when the binding
 * target type is a Brush. A byte parameter can replace the alpha first. Brushes are reused from a
 * shared cache searched by exact color. The other color converters pass their results through
 * LocalInstance to get this handling.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using vsmPanel.Lib;
using vsmPanel.Lib.Drawing;
using vsmPanel.Services;

namespace vsmPanel.Presentation.XamlHelpers
{
	public class BaseColorArgbToColorConverter : IValueConverter
	{
		/// <summary>
		/// Static, so every instance of this converter shares the same cached brushes.
		/// </summary>
		private static readonly ObjectCache<SolidColorBrush> BrushCache = new ObjectCache<SolidColorBrush>(256);

        internal static readonly BaseColorArgbToColorConverter LocalInstance = new BaseColorArgbToColorConverter();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Color color;

			if (value is Color)
			{
				color = (Color)value;
			}
			else if (value is ColorArgb || value is ColorArgb?)
			{
				ColorArgb localColorArgb = (ColorArgb)value;
				color = localColorArgb.ToColor();
			}
			else
			{
				return Binding.DoNothing;
			}

			// Apply alpha?
			byte alpha;

			// A parameter that parses as a byte, such as "128", replaces the alpha; text such as
			// "0.5" fails the parse and keeps the color's own alpha.
			if (parameter != null && byte.TryParse(parameter.ToString(), out alpha))
			{
				color = System.Windows.Media.Color.FromArgb(alpha, color.R, color.G, color.B);
			}

			if (typeof(Brush).IsAssignableFrom(targetType))
			{
				SolidColorBrush cached = BrushCache.Get(b => b.Color == color);

				if (cached == null)
				{
					cached = new SolidColorBrush(color);
					// A frozen brush is immutable, so one cached instance can be shared by many
					// bindings.
					cached.Freeze();

					BrushCache.Add(cached);
				}

				return cached;
			}

		    return color;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return ((Color)value).ToArgb();
		}
	}
}
