/*
 * Turns a value's position between a minimum and a maximum into a length proportional to the space
 * left after subtracting a horizontal margin.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace vsmPanel.Lib.Controls.Wpf
{
    public class ValueToRelativeWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The inputs must be value, minimum, maximum and available length in that order, with
            // an optional Thickness fifth. Too few inputs or an infinite bound give 0.
            if (values.Length >= 4)
            {
                var value = (double)values[0];
                var minimum = (double)values[1];
                var maximum = (double)values[2];

                if (!double.IsInfinity(minimum) && !double.IsInfinity(maximum))
                {
                    var margin = new Thickness(0);

                    if (values.Length >= 5)
                    {
                        margin = (Thickness)values[4];
                    }

                    var availableLength = (double)values[3];
                    var marginLeftAndRignt = margin.Left + margin.Right;
                    var availableWidth = availableLength - marginLeftAndRignt;
                    var maximumWidth = maximum - minimum;
                    var offsetRatio = (value - minimum) / maximumWidth;

                    // Example: value 25 in the range 0 to 100, with length 220 and margins of 10
                    // and 10, gives 200 × 0.25 = 50.
                    return availableWidth * offsetRatio;
                }
            }

            return 0d;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
