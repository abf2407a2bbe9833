/*
 * Supplies WPF binding converters that turn view-model values into display text, brushes, margins,
 * booleans and visual trees. Each class keeps no state and works alone; the shared helpers it
 * leans on are BaseColorArgbToColorConverter.LocalInstance for colour output, WpfUtility for rich
 * text and UserSettings.Instance for the date format. Most converters are one-way and throw
 * NotImplementedException from ConvertBack. SearchModeToBooleanConverter and
 * DoubleToDateStringConverter convert both ways and return Binding.DoNothing when the back
 * conversion should leave the source untouched.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using vsmPanel.Lib.Extensions;
using vsmPanel.Lib.Drawing;
using vsmPanel.Layout;
using System.Text.RegularExpressions;
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.Presentation.Controls;
using vsmPanel.Transport;

namespace vsmPanel.Presentation.XamlHelpers
{
    /// <summary>
    /// Formats a double with a C printf-style format string given as the converter parameter, by
    /// calling the C runtime's _snwprintf_s. An optional second line in the parameter, after a
    /// newline, is a suffix that replaces every degree sign in the formatted text. For example,
    /// parameter "%.1f°" plus a newline plus "Hz" and value 2.5 gives "2.5°", then "2.5Hz". With no
    /// second line the suffix is empty, so degree signs are simply removed.
    /// </summary>
    public class ParameterValueWithFormatConverter : IValueConverter
    {
        //--------------------------------------------------------------------------------
        #region Static and constant fields

        private const int Length = 1024;

        #endregion

        //--------------------------------------------------------------------------------
        #region Table support methods

        //--------------------------------------------------------------------------------
        #region C library wrappers

        [DllImport("msvcrt.dll", EntryPoint = "_snwprintf_s",
            CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int _snwprintf_s(
            [MarshalAs(UnmanagedType.LPWStr)]StringBuilder buffer,
            IntPtr bufferSize, IntPtr length, string format, double p);

        #endregion

        #endregion

        //--------------------------------------------------------------------------------
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string format = parameter as string;
            // Only a double with a format for which IsVisible is true goes through printf; any
            // other value falls to the plain ToString at the end.
            if (value is double && format.IsVisible())
            {
                double v = (double)value;
                string suffix = string.Empty;

                // Only the first two lines are used; anything after a second newline is ignored.
                string[] split = format.Split('\n');
                if (split.Length > 1)
                {
                    format = split[0];
                    suffix = split[1];
                }

                StringBuilder buffer = new StringBuilder(ParameterValueWithFormatConverter.Length);
                // The size given to the native call matches the StringBuilder capacity, so both
                // change together through Length.
                IntPtr bufferSize = new IntPtr(ParameterValueWithFormatConverter.Length);
                try
                {
                    // The native return value is ignored and the text is read back from the
                    // buffer; any exception is swallowed so the binding shows the raw value
                    // instead of failing.
                    _snwprintf_s(buffer, bufferSize, bufferSize, format, v);
                    return buffer.ToString().Replace("°", suffix);
                }
                catch (Exception)
                {
                }
            }
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// Maps a SearchMode value to a boolean for one toggle per member: the parameter names a
    /// SearchMode member, and Convert reports whether the bound value equals it.
    /// </summary>
    public class SearchModeToBooleanConverter : IValueConverter
    {
        //--------------------------------------------------------------------------------
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            SearchMode data = (SearchMode)value;
            string s = parameter as string;
            // Enum.Parse matches the member name case-sensitively and throws for a name that is
            // not a SearchMode member.
            return data == (SearchMode)Enum.Parse(typeof(SearchMode), s);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool data = (bool)value;
            string s = parameter as string;
            // Only true writes the named member back; false returns Binding.DoNothing, so a toggle
            // being cleared does not overwrite the mode another toggle just set.
            return data ? Enum.Parse(typeof(SearchMode), s) : Binding.DoNothing;
        }

        #endregion
    }

    /// <summary>
    /// Shows a byte count in the largest 1024-based unit that gives a value of at least 1, with two
    /// decimals in the current culture.
    /// </summary>
    public class ByteLengthToFormattedTextConverter : IValueConverter
    {
        //--------------------------------------------------------------------------------
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            long length = (long)value;
            string format = "{0:0.00} {1}";

            // Units are tried from largest to smallest. For 1536 bytes, the GB and MB quotients
            // are below 1 and the KB quotient is 1.5, giving "1.50 KB"; 1023 bytes falls through
            // to "1023 Bytes".
            double result = length / 1073741824.0;
            if (result >= 1.0)
                return string.Format(format, result, "GB");

            result = length / 1048576.0;
            if (result >= 1.0)
                return string.Format(format, result, "MB");

            result = length / 1024.0;
            if (result >= 1.0)
                return string.Format(format, result, "KB");

            return length.ToString() + " Bytes";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// Shows a duration given in seconds as minutes, seconds and milliseconds, adding an hours
    /// field once it reaches an hour.
    /// </summary>
    public class SecondsToTimeSpanConverter : IValueConverter
    {
        //--------------------------------------------------------------------------------
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan t = TimeSpan.FromSeconds((double)value);
            string sep = CultureInfo.CurrentUICulture.DateTimeFormat.TimeSeparator;
            // TotalHours is used rather than Hours, so durations over a day keep counting hours.
            // For example, 3725.5 seconds gives "01:02:05.500" with a colon separator, while 65.25
            // gives "01:05.250"; the millisecond point is always a literal dot.
            if (t.TotalHours >= 1.0)
                return string.Format("{1:00}{0}{2:00}{0}{3:00}.{4:000}", sep, (int)t.TotalHours, t.Minutes, t.Seconds, t.Milliseconds);
            else
                return string.Format("{1:00}{0}{2:00}.{3:000}", sep, t.Minutes, t.Seconds, t.Milliseconds);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// Builds a Thickness from up to four bound values in the order Left, Top, Right, Bottom.
    /// </summary>
    public class DoublesToMarginThicknessConverter : IMultiValueConverter
    {
        //--------------------------------------------------------------------------------
        #region Implementation of IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double[] ds = new double[4];
            if (values != null)
            {
                // Values beyond the fourth are ignored, and missing slots stay 0.
                for (int i = 0; i < values.Length && i < 4; i++)
                {
                    // Only a boxed double matches here; a boxed int or other numeric type is
                    // neither a double nor a string and leaves 0.
                    double? d = values[i] as double?;
                    if (d != null)
                        ds[i] = (double)d;
                    else
                    {
                        string s = values[i] as string;
                        if (s != null)
                        {
                            double parsed = 0.0;
                            // Parsing uses the current culture; text that does not parse leaves
                            // that side at 0.
                            if (double.TryParse(s, out parsed))
                                ds[i] = parsed;
                        }
                    }
                }
            }
            return new Thickness() { Left = ds[0], Top = ds[1], Right = ds[2], Bottom = ds[3] };
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// Turns a string of rich text into a new FlowDocument with preset font, size and padding.
    /// </summary>
    public class RtfToFlowDocumentConverter : IValueConverter
    {
        //--------------------------------------------------------------------------------
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string s = value as string;
            if (s != null)
            {
                FlowDocument g = new FlowDocument();
                // The range spans the still-empty document, so loading rich text into it fills the
                // whole document.
                TextRange r = new TextRange(g.ContentStart, g.ContentEnd);

                g.FontFamily = new FontFamily("Sans-serif");
                g.FontSize = WpfUtility.GetFontSize("10pt");
                g.PagePadding = new Thickness(2);

                // The text is decoded with the transport layer's default encoding.
                WpfUtility.LoadRichText(s, r, TransportParameters.DefaultTxEncoding);
                return g;
            }
            // A non-string value leaves the target's current document unchanged.
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// Lightens a colour by giving it a partial alpha and compositing it with ColorArgb.White
    /// through AlphaComposite.
    /// </summary>
    public class ColorCompositeToWhiteConverter : IValueConverter
    {
        //--------------------------------------------------------------------------------
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Binding.DoNothing;

            ColorArgb c;
            if (value is Color)
                c = ((Color)value).ToArgb();
            else if (value is ColorArgb || value is ColorArgb?)
                c = (ColorArgb)value;
            else
                return Binding.DoNothing;

            // The parameter is read as a byte alpha: "64" sets alpha 64, text that does not parse
            // keeps the colour's own alpha, and no parameter at all uses 128.
            if (parameter != null)
            {
                byte alpha;
                if (byte.TryParse(parameter.ToString(), out alpha))
                    c = c.NewAlpha(alpha);
            }
            else
                c = c.NewAlpha(128);

            c = ColorArgb.AlphaComposite(ColorArgb.White, c);
            // The final type conversion is left to the shared BaseColorArgbToColorConverter
            // instance, with the binding's targetType passed through.
            return BaseColorArgbToColorConverter.LocalInstance.Convert(c, targetType, null, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// Treats a double as a day offset from the date given as the converter parameter and shows it
    /// with the user's date format.
    /// </summary>
    public class DoubleToDateStringConverter : IValueConverter
    {
        //--------------------------------------------------------------------------------
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double delta = (double)value;
            // The time of day is dropped, so offsets count from midnight; a delta of 1.5 lands at
            // noon on the following day.
            DateTime baseDate = ((DateTime)parameter).Date;
            return baseDate.AddDays(delta).ToString(UserSettings.Instance.DateFormat);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string stringDate = (string)value;
            DateTime baseDate = ((DateTime)parameter).Date;
            DateTime result;
            // Parsing uses the user's date format with the current culture, allowing surrounding
            // white space; the result is the offset in days from the base date, and text that does
            // not parse leaves the source unchanged.
            if (DateTime.TryParseExact(stringDate, UserSettings.Instance.DateFormat,
				null, DateTimeStyles.AllowWhiteSpaces, out result))
                return (result - baseDate).TotalDays;
            return Binding.DoNothing;
        }

        #endregion
    }

    /// <summary>
    /// Renders a FlowLayout into a UIElement from five bound values: layout, background,
    /// foreground, header strings and a flag for trimming the rendered page.
    /// </summary>
    public class FlowLayoutToUIElementConverter : IMultiValueConverter
    {
        //--------------------------------------------------------------------------------
        #region Implementation of IMultiValueConverter
      
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            UIElement element = null;
            // With fewer than five values, or a missing layout, colour or flag, the result is
            // null.
            if (values != null && values.Length >= 5)
            {
                FlowLayout layout = values[0] as FlowLayout;
                ColorArgb? background = values[1] as ColorArgb?;
                ColorArgb? foreground = values[2] as ColorArgb?;
                // Missing headers become an empty array rather than blocking the render.
                string[] headers = values[3] as string[] ?? new string[0];
                bool? filterNewPage = values[4] as bool?;

                if (layout != null && background != null && foreground != null && filterNewPage != null)
                {
                    // Both colours go through the shared colour converter to become brushes before
                    // rendering.
                    Brush bg = (Brush)BaseColorArgbToColorConverter.LocalInstance
                        .Convert(background, typeof(Brush), null, culture);
                    Brush fg = (Brush)BaseColorArgbToColorConverter.LocalInstance
                        .Convert(foreground, typeof(Brush), null, culture);
                    element = layout.RenderVisual(bg, fg, headers);
                    // When the flag is set, two children are removed from the first child grid of
                    // the rendered grid.
                    if ((bool)filterNewPage)
                    {
                        Grid g = element as Grid;
                        g = g.Children[0] as Grid;
                        if (g != null)
                        {
                            // Index 2 is removed before index 0 so that the first removal does not
                            // shift the second target.
                            g.Children.RemoveAt(2);
                            g.Children.RemoveAt(0);
                        }
                    }
                }
            }
            return element;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// Returns true when at least two of the bound values are set and all of them hold the same
    /// integer; the parameter "invert" negates the answer.
    /// </summary>
    public class IntegersToBooleanConverter : IMultiValueConverter
    {
        //--------------------------------------------------------------------------------
        #region Table support methods

        private bool Invert(string parameter)
        {
            if (parameter == null)
                return false;
            else
                return (parameter == "invert");
        }

        #endregion

        //--------------------------------------------------------------------------------
        #region Implementation of IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var list = new System.Collections.Generic.List<int>();
            bool invert = Invert(parameter as string);
            bool result = false;

            // Null and unset values are skipped, so [3, null, 3] still compares two values and
            // gives true.
            foreach (var value in values)
                if (value != null && value != DependencyProperty.UnsetValue)
                    list.Add(System.Convert.ToInt32(value));

            // A single set value, or none, leaves the result false; [3] gives false, [3, 3, 3]
            // gives true.
            if (list.Count > 1)
                result = list.Distinct().Count() == 1;

            return invert ? !result : result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    [ValueConversion(typeof(string), typeof(string))]
    public partial class StringToCollapsedWhiteSpaceStringConverter : IValueConverter
    {
        /// <summary>
        /// The regex matches each run of one or more white-space characters and is generated at
        /// compile time by the source generator.
        /// </summary>
        [GeneratedRegex(@"\s+")]
        private static partial Regex WhiteSpace();

        //--------------------------------------------------------------------------------
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var input = value as string;
            if (input is null)
                return DependencyProperty.UnsetValue;

            // Trimming happens first, then each inner run becomes one space: "  a \t\n b " gives
            // "a b". A non-string value yields UnsetValue.
            return WhiteSpace().Replace(input.Trim(), " ");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue tells the binding there is no value to write back.
            return DependencyProperty.UnsetValue;
        }

        #endregion
    }
}
