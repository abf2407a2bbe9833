/*
 * Compares the year and month of two bound DateTime values and yields true when the first falls in
 * a later month than the second, ignoring day and time.
 */
namespace vsmPanel.Presentation.Controls;

using System;
using System.Globalization;
using System.Windows.Data;

public class MonthGtConverter : IMultiValueConverter
{
    #region Member Functions
    public object Convert ( object[] values, Type targetType, object parameter, CultureInfo culture )
    {
        if (values.Length < 2)
            return Binding.DoNothing;

        // Values that are not DateTime, such as null, leave the target unchanged. 31 Jan and 1 Jan
        // of one year compare equal and give false.
        if ((values[0] as DateTime?) is { } first
        &&  (values[1] as DateTime?) is { } second)
            return MultiCalendar.YearAndMonth (first) > MultiCalendar.YearAndMonth (second);

        return Binding.DoNothing;
    }
    public object[] ConvertBack ( object value, Type[] targetTypes, object parameter, CultureInfo culture ) =>
        throw new NotImplementedException();
    #endregion Member Functions
}
