/*
 * A multi-binding converter that takes a DateTime and a format string. It uses the time converter
 * unless the parameter is "date", in which case it uses the date converter. Both converters are
 * created on first use and kept in static fields shared by every instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace vsmPanel.Presentation.XamlHelpers
{
	public class DateTimeWithFormatConverter : IMultiValueConverter
	{
		private static DateTimeToTimeStringConverter s_timeConverter;
		private static DateTimeToDateStringConverter s_dateConverter;

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Values past the first two are ignored. Fewer than two values, a non-DateTime first
			// value or a non-string second value returns Binding.DoNothing.
			if (values != null && values.Length >= 2)
			{
				DateTime? dt = values[0] as DateTime?;
				var fmt = values[1] as string;

				if (dt != null && fmt != null)
				{
					if (s_timeConverter == null)
					{
						s_timeConverter = new DateTimeToTimeStringConverter();
					}

					if (s_dateConverter == null)
					{
						s_dateConverter = new DateTimeToDateStringConverter();
					}

                    // Any parameter other than the exact text "date", including null, selects time
                    // formatting.
                    if (parameter == null || parameter.ToString() != "date") 
					{
						return s_timeConverter.Convert(dt.Value, fmt);
                    }

                    return s_dateConverter.Convert(dt.Value, fmt);
				}
			}

			return Binding.DoNothing;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new System.NotImplementedException();
		}
	}
}
