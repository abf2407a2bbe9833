using System;
using System.Globalization;
using System.Windows.Data;
using vsmPanel.Presentation.Controls;

namespace vsmPanel.Presentation.XamlHelpers
{
	/// <summary>
	/// Turns the font string of a text page item (TextPageItem.FontString) into the font a TextView
	/// draws with; a missing or unusable string gives TextViewFont.Invalid.
	/// </summary>
	public class StringToTextViewFontConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is string fontString ? TextViewFont.Parse(fontString) : TextViewFont.Invalid;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
