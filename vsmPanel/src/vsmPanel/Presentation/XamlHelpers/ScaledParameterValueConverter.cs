using System;
using System.Globalization;
using System.Windows.Data;

namespace vsmPanel.Presentation.XamlHelpers
{
	/// <summary>
	/// Scales a raw gadget number by the gadget factor (values: number, factor), e.g. 125 with factor
	/// 100 gives 1.25; a factor of zero leaves the number unscaled. PanelVisual scales the edited value
	/// back by the same factor before sending it.
	/// </summary>
	public class ScaledParameterValueConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			double number = System.Convert.ToDouble(values[0]);
			int factor = System.Convert.ToInt32(values[1]);
			return factor != 0 ? number / factor : number;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
