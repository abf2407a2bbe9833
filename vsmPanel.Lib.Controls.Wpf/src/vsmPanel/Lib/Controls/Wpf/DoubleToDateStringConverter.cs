/*
 * Converts between a day count and a short date string. Days are counted from midnight of the
 * DateTime passed as the converter parameter, which both directions require.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace vsmPanel.Lib.Controls.Wpf
{
    public class DoubleToDateStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double doubleValue = (double)value;
            DateTime baseDate = ((DateTime)parameter).Date;

            // A fraction of a day is added but does not appear in the short date text, so 2.75
            // shows the date two days on.
            return baseDate.AddDays(doubleValue).ToShortDateString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var stringValue = (string)value;
            var baseDate = ((DateTime)parameter).Date;

            // Text that cannot be parsed returns Binding.DoNothing, so the source keeps its value.
            if (DateTime.TryParse(stringValue, out DateTime result))
            {
                return (result - baseDate).TotalDays;
            }
            else
            {
                return Binding.DoNothing;
            }
        }
    }
}
