/*
 * Formats a DateTime as a time string. A parameter that passes IsVisible is used as the format.
 * Otherwise the user's time format is used, with each ':' replaced by the culture's time
 * separator. That adjusted default is built once and shared statically. Both a format error and a
 * non-DateTime value return "Invalid format".
 */
using System;
using System.Globalization;
using System.Windows.Data;
using vsmPanel.Lib;
using vsmPanel.Lib.Extensions;

namespace vsmPanel.Presentation.XamlHelpers
{
	public class DateTimeToTimeStringConverter : IValueConverter
	{
		private static string s_formatString;

		public string Convert(DateTime time, string format = null)
		{
			return (string)Convert(time, typeof(string), format, CultureInfo.CurrentUICulture);
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			DateTime? dt = value as DateTime?;

		    if (dt != null)
		    {
				string timeSeparator = CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator;

                // Built only on the first conversion, so later changes to the setting or to the
                // culture separator are not picked up.
                if (s_formatString == null)
                {
                    // With "HH:mm:ss" and separator "." this gives "HH.mm.ss".
                    s_formatString = UserSettings.Instance.TimeFormat.Replace(":", timeSeparator);
                }

				var par = parameter as string;
				string format = par.IsVisible() ? par : s_formatString;

				try
				{
					return dt.Value.ToString(format);
				}
				catch (FormatException)
				{
					return "Invalid format";
				}
		    }

		    return "Invalid format";
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
