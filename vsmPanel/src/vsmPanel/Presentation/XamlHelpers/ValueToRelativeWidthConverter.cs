/*
 * Maps a value's position between a minimum and a maximum onto an available width and returns that
 * width as a double; in any other case it returns 0.0.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace vsmPanel.Presentation.XamlHelpers
{
	public class ValueToRelativeWidthConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Expects the value, minimum, maximum and width as doubles; an optional fifth
			// Thickness has its left and right sides taken off the width.
			if (values.Length >= 4)
			{
				double value = (double)values[0];
				double minimum = (double)values[1];
				double maximum = (double)values[2];

				// An infinite bound skips the scaling and returns 0.0.
				if ((!Double.IsInfinity(minimum)) && (!Double.IsInfinity(maximum)))
				{
					Thickness margin = new Thickness(0);

					if (values.Length >= 5)
					{
						margin = (Thickness)values[4];
					}

					double availableWidth = (double)values[3] - (margin.Left + margin.Right);
					double valueRange = maximum - minimum;

					// Value 25 in the range 0 to 100, with width 200 and margins of 10 on each
					// side, gives 180 × 0.25 = 45.
					double ratio = (value - minimum) / valueRange;
					return availableWidth * ratio;
				}
			}

			return 0.0;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
