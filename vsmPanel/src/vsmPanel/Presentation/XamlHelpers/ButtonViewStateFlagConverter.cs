using System;
using System.Globalization;
using System.Windows.Data;
using vsmPanel.PresentationBinding;

namespace vsmPanel.Presentation.XamlHelpers
{
	/// <summary>
	/// True when a button's ViewState holds any flag of the mask named by the parameter (a
	/// ButtonViewState name, e.g. "Active" or "AnySelected"), so view triggers can follow one flag.
	/// </summary>
	public class ButtonViewStateFlagConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var mask = Enum.Parse<ButtonViewState>((string)parameter, true);
			return value is ButtonViewState state && (state & mask) != 0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
