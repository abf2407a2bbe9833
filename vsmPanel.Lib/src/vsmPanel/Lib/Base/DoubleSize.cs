/*
 * Holds a mutable width and height as doubles. It supports adding and subtracting sizes, scaling
 * by a factor, and Enlarge both in place and on a copy. It converts explicitly to DoubleVector and
 * DoublePoint. DoubleSizeConverter turns it to and from text as "Width;Height".
 */
using System.ComponentModel;
using System.Globalization;
using System;

namespace vsmPanel.Lib.Base;

[TypeConverter(typeof(DoubleSizeConverter))]
public struct DoubleSize
{
    /// <summary>
    /// Nothing is checked here, so a negative width or height is stored as given.
    /// </summary>
    public DoubleSize(double width, double height) : this()
    {
        Width = width;
        Height = height;
    }

    public double Width { get; set; }
    public double Height { get; set; }

    public static readonly DoubleSize Zero;

    /// <summary>
    /// Adds each delta once, whereas DoubleRect.Inflate adds it twice: (4,4) enlarged by 1,2 gives
    /// (5,6).
    /// </summary>
    public void Enlarge(double deltaX, double deltaY)
    {
        Width += deltaX;
        Height += deltaY;
    }

    /// <summary>
    /// Enlarges the by-value copy and returns it, leaving the caller's size as it was.
    /// </summary>
    public static DoubleSize Enlarge(DoubleSize size, double deltaX, double deltaY)
    {
        size.Enlarge(deltaX, deltaY);
        return size;
    }

    public static bool operator ==(DoubleSize size1, DoubleSize size2) => size1.Equals(size2);
    public static bool operator !=(DoubleSize size1, DoubleSize size2) => !size1.Equals(size2);
    public static DoubleSize operator +(DoubleSize size1, DoubleSize size2) => new(size1.Width + size2.Width, size1.Height + size2.Height);
    /// <summary>
    /// Nothing clamps the result, so it can go negative: (2,2) - (3,1) gives (-1,1).
    /// </summary>
    public static DoubleSize operator -(DoubleSize size1, DoubleSize size2) => new(size1.Width - size2.Width, size1.Height - size2.Height);
    /// <summary>
    /// Scales both dimensions by the same factor: (4,6) * 0.5 gives (2,3).
    /// </summary>
    public static DoubleSize operator *(DoubleSize size, double scalar) => new(size.Width * scalar, size.Height * scalar);
    public static explicit operator DoubleVector(DoubleSize size) => new(size.Width, size.Height);
    public static explicit operator DoublePoint(DoubleSize size) => new(size.Width, size.Height);

    public override string ToString() => TypeDescriptor.GetConverter(this).ConvertToInvariantString(this);

    public override bool Equals(object obj)
    {
        if (obj is null || GetType() != obj.GetType()) return false;
        DoubleSize other = (DoubleSize)obj;
        // Compares exactly, and only against another boxed DoubleSize.
        return other.Width == Width && other.Height == Height;
    }

    /// <summary>
    /// Each dimension is scaled by 100 and truncated before the XOR.
    /// </summary>
    public override int GetHashCode() => (int)(Width * 100) ^ (int)(Height * 100);
}

class DoubleSizeConverter : GenericStringConverter<DoubleSize>
{
    protected override DoubleSize ConvertFromStringOverride(string str, CultureInfo culture)
    {
        string[] parts = str.Split(';');
        // Needs exactly two ';'-separated numbers, parsed in the given culture; anything else
        // throws.
        if (parts.Length == 2) return new DoubleSize(double.Parse(parts[0], culture), double.Parse(parts[1], culture));
        throw new ArgumentException();
    }

    protected override string ConvertToStringOverride(DoubleSize value, CultureInfo culture)
        => $"{value.Width.ToString(culture)};{value.Height.ToString(culture)}";
}
