/*
 * Formats a DateTime as a date string. A parameter that passes IsVisible is used as the format;
 * otherwise the user's date format is used. Any other value returns Binding.DoNothing.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using vsmPanel.Lib;
using vsmPanel.Lib.Extensions;

namespace vsmPanel.Presentation.XamlHelpers
{
	public class DateTimeToDateStringConverter : IValueConverter
	{
		/// <summary>
		/// The format travels as the converter parameter, so a null format falls back to the user
		/// setting.
		/// </summary>
		public string Convert(DateTime time, string format = null)
		{
			return (string)Convert(time, typeof(string), format, CultureInfo.CurrentUICulture);
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			DateTime? dt = value as DateTime?;

			if (dt != null)
			{
				// A parameter that is not a string becomes null here and so takes the fallback.
				var par = parameter as string;
				string format = par.IsVisible() ? par : UserSettings.Instance.DateFormat;
				
				return dt.Value.ToString(format);
			}

			return Binding.DoNothing;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
