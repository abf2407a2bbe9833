using System;
using System.ComponentModel;
using System.Globalization;

namespace vsmPanel.Lib;

/// <summary>
/// Base class for type converters converting between a type and string.
/// </summary>
internal abstract class GenericStringConverter<T>
    : TypeConverter
{
    #region Helper Methods
    /// <summary>
    /// Determines whether this converter can convert an object
    /// in the given source type to the native type of the converter.
    /// </summary>
    /// <param name="context">TypeDescriptorContext that provides
    /// a format context.</param>
    /// <param name="sourceType">Type to convert from.</param>
    /// <returns>True if this converter can perform the conversion;
    /// otherwise, false.</returns>
    public override bool CanConvertFrom(
        ITypeDescriptorContext context,
        Type sourceType)
    {
        // Only strings can be converted from.
        return sourceType == typeof(string);
    }

    /// <summary>
    /// Returns whether this converter can convert the object to
    /// the specified type.
    /// </summary>
    /// <param name="context">A TypeDescriptorContext that
    /// provides a format context.</param>
    /// <param name="destinationType">Type to convert to.</param>
    /// <returns>True if the destination type is string.</returns>
    public override bool CanConvertTo(
        ITypeDescriptorContext context,
        Type destinationType)
    {
        return destinationType == typeof(string);
    }

    /// <summary>
    /// Converts the given object to string.
    /// </summary>
    /// <returns>The converted object.</returns>
    /// <exception cref="ArgumentException">If the given object
    /// is not a string.</exception>
    public override object ConvertFrom(
        ITypeDescriptorContext? context,
        CultureInfo? culture,
        object value)
    {
        // Conversion always uses the invariant culture, ignoring the culture passed in, so stored
        // text does not depend on the user's locale.
        string strValue = value as string;
        if (strValue == null)
        {
            // Null input also lands here, since "as" yields null for it.
            throw new ArgumentException("Wrong type for parameter value");
        }
        else
        {
            return ConvertFromStringOverride(strValue, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Converts the given value to the target type.
    /// </summary>
    /// <exception cref="NotSupportedException">If the destination type
    /// is not string.</exception>
    /// <exception cref="ArgumentException">If the passed value is not a string.</exception>
    public override object ConvertTo(
        ITypeDescriptorContext? context,
        CultureInfo? culture,
        object? value,
        Type destinationType)
    {
        if (destinationType != typeof(string))
        {
            throw new NotSupportedException();
        }
        else if (!(value is T))
        {
            throw new ArgumentException("Wrong type for parameter value");
        }
        else
        {
            // The same invariant culture is used as in ConvertFrom, so text written here can be
            // read back there.
            return ConvertToStringOverride((T)value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Convert from string to target type.
    /// </summary>
    /// <param name="str">String to convert.</param>
    /// <returns>Converted object.</returns>
    protected abstract T ConvertFromStringOverride(
        string str,
        CultureInfo culture);

    /// <summary>
    /// Convert target type to string.
    /// </summary>
    /// <param name="value">Value to convert to string.</param>
    /// <returns>String containing the converted value.</returns>
    protected abstract string ConvertToStringOverride(
        T value,
        CultureInfo culture);
    #endregion
}
