using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace vsmPanel.Presentation.XamlHelpers
{
	/// <summary>
	/// Reads the horizontal text alignment from the low two bits of a page item's Alignment: 1 is left,
	/// 2 is right, 0 and 3 are centre (the rule of PageItemProxy.TextAlignment).
	/// </summary>
	public class AlignmentToTextAlignmentConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			switch (System.Convert.ToUInt32(value) & 0x3)
			{
				case 0x1:
					return TextAlignment.Left;
				case 0x2:
					return TextAlignment.Right;
				default:
					return TextAlignment.Center;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
