/*
 * Turns strings and booleans into booleans or Visibility for XAML bindings. In each class a
 * private Invert check compares the converter parameter with "invert" exactly and
 * case-sensitively, and an exact match swaps the outcome. Any other parameter, or none, keeps the
 * direct mapping. For strings, the IsVisible extension decides which outcome applies. All three
 * converters are one-way, and their ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using vsmPanel.Lib.Extensions;
using vsmPanel.Lib.Drawing;
using vsmPanel.Layout;
using vsmPanel.Presentation.Controls;

namespace vsmPanel.Presentation.XamlHelpers
{
    /// <summary>
    /// Returns the result of IsVisible on the bound string, negated when the parameter is "invert".
    /// </summary>
    public class StringVisibilityToBooleanConverter : IValueConverter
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
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string input = value as string;
            // A non-string value reaches IsVisible as null.
            return Invert(parameter as string) ? !input.IsVisible() : input.IsVisible();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// Maps a string to Visible or Collapsed according to IsVisible, with the mapping swapped when
    /// the parameter is "invert".
    /// </summary>
    public class StringVisibilityToVisibilityConverter : IValueConverter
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
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string input = value as string;
            // Collapsed, rather than Hidden, also removes the element from layout, so it takes no
            // space.
            return Invert(parameter as string) ? (input.IsVisible() ? Visibility.Collapsed : Visibility.Visible) : (input.IsVisible() ? Visibility.Visible : Visibility.Collapsed);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// Maps a bool to Visible or Collapsed; with the parameter "invert", true gives Collapsed and
    /// false gives Visible.
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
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
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool? visible = value as bool?;
            // The nested conditional first checks that the value is a bool, then picks the
            // inverted or direct mapping.
            return visible != null ? Invert(parameter as string) ? (bool)visible ? Visibility.Collapsed :
                Visibility.Visible : (bool)visible ? Visibility.Visible : Visibility.Collapsed : false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
