using System;
using System.Globalization;
using System.Windows.Data;

namespace vsmPanel.Presentation.XamlHelpers
{
	/// <summary>
	/// Shows a duration as hours, minutes and seconds ("1:05:00"); hours are not wrapped at a day
	/// and a negative span gets a leading minus.
	/// </summary>
	public class TimeSpanToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is not TimeSpan span)
			{
				return Binding.DoNothing;
			}

			string sign = span < TimeSpan.Zero ? "-" : string.Empty;
			span = span.Duration();

			return string.Format(culture, "{0}{1}:{2:00}:{3:00}", sign, (long)span.TotalHours, span.Minutes, span.Seconds);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is string text && TimeSpan.TryParse(text, culture, out var span) ? span : Binding.DoNothing;
		}
	}
}
