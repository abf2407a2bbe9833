/*
 * Formats a DateTime with the user's date-time format for display; a value that is not a DateTime
 * returns Binding.DoNothing and leaves the target unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using vsmPanel.Lib;

namespace vsmPanel.Presentation.XamlHelpers
{
	public class DateTimeConverter : IValueConverter
	{
		/// <summary>
		/// Lets code call the binding path with the current UI culture and cast its string result.
		/// </summary>
		public string Convert(DateTime time)
		{
			return (string)Convert(time, typeof(string), null, CultureInfo.CurrentUICulture);
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			DateTime? dt = value as DateTime?;

		    if (dt != null)
		    {
		        // ToString(format) uses the current thread culture, not the culture argument.
		        return dt.Value.ToString(UserSettings.Instance.DateTimeFormat);
		    }

		    return Binding.DoNothing;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
