/*
 * Integer width-and-height value with component-wise arithmetic, conversions to the other integer
 * types and to DoubleSize, and text conversion through IntegerSizeConverter. DoubleSize values
 * come back only through the Ceiling, Truncate and Round factories, and each one drops fractions
 * in its own way. Going out to DoubleSize is implicit. Equality and hashing compare both
 * components. ToString defers to the registered converter, so the "Width;Height" text format is
 * defined in one place.
 */
using System;
using System.ComponentModel;
using System.Windows.Markup;
using System.Windows;
using System.ComponentModel.Design;

namespace vsmPanel.Lib.Base;

/// <summary>
/// Lets TypeDescriptor, and through it ToString and any converter-based parsing, find
/// IntegerSizeConverter.
/// </summary>
[TypeConverter(typeof(IntegerSizeConverter))]
public struct IntegerSize
{
    public static readonly IntegerSize Zero = new IntegerSize();

    public IntegerSize(int width, int height)
        : this()
    {
        Width = width;
        Height = height;
    }

    public int Width { get; set; }
    public int Height { get; set; }

    /// <summary>
    /// Mutates this instance. Nothing keeps Width or Height non-negative, so negative deltas can
    /// push a side below zero.
    /// </summary>
    public void Enlarge(int deltaX, int deltaY)
    {
        Width += deltaX;
        Height += deltaY;
    }

    /// <summary>
    /// size arrives as a copy, so the caller's variable is untouched: Enlarge((2,3), 1, -5) returns
    /// (3,-2).
    /// </summary>
    public static IntegerSize Enlarge(IntegerSize size, int deltaX, int deltaY)
    {
        size.Enlarge(deltaX, deltaY);
        return size;
    }

    public static bool operator ==(IntegerSize size1, IntegerSize size2)
    {
        return size1.Equals(size2);
    }

    public static bool operator !=(IntegerSize size1, IntegerSize size2)
    {
        return !size1.Equals(size2);
    }

    public static IntegerSize operator +(IntegerSize size1, IntegerSize size2)
    {
        return new IntegerSize(size1.Width + size2.Width, size1.Height + size2.Height);
    }

    public static IntegerSize operator -(IntegerSize size1, IntegerSize size2)
    {
        return new IntegerSize(size1.Width - size2.Width, size1.Height - size2.Height);
    }

    public static IntegerSize operator *(IntegerSize size, int scalar)
    {
        return new IntegerSize(size.Width * scalar, size.Height * scalar);
    }

    public static explicit operator IntegerVector(IntegerSize size)
    {
        return new IntegerVector(size.Width, size.Height);
    }

    public static explicit operator IntegerPoint(IntegerSize size)
    {
        return new IntegerPoint(size.Width, size.Height);
    }

    public static implicit operator DoubleSize(IntegerSize size)
    {
        return new DoubleSize(size.Width, size.Height);
    }

    /// <summary>
    /// Rounds each side up: (1.2, -1.7) gives (2, -1), while Truncate gives (1, -1).
    /// </summary>
    public static IntegerSize Ceiling(DoubleSize size)
    {
        return new IntegerSize((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
    }

    public static IntegerSize Truncate(DoubleSize size)
    {
        return new IntegerSize((int)size.Width, (int)size.Height);
    }

    /// <summary>
    /// Math.Round rounds midpoints to even here: 2.5 gives 2 and 3.5 gives 4.
    /// </summary>
    public static IntegerSize Round(DoubleSize size)
    {
        return new IntegerSize((int)Math.Round(size.Width), (int)Math.Round(size.Height));
    }

    public override string ToString()
    {
        return System.ComponentModel.TypeDescriptor.GetConverter(this).ConvertToInvariantString(this);
    }

    public override bool Equals(object obj)
    {
        if (obj == null || this.GetType() != obj.GetType())
        {
            return false;
        }

        IntegerSize other = (IntegerSize)obj;
        return other.Width == Width && other.Height == Height;
    }

    public override int GetHashCode()
    {
        // XOR of the components: (3,5) and (5,3) both give 6, and any size with equal sides gives
        // 0.
        return this.Width ^ this.Height;
    }
}
