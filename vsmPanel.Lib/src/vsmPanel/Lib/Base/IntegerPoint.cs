/*
 * Mirrors DoublePoint with int coordinates, including arithmetic with IntegerVector and "X;Y" text
 * through IntegerPointConverter. It links the two kinds of point with an implicit widening to
 * DoublePoint and with Ceiling, Truncate and Round back from DoublePoint. ToPoint hands the value
 * on as a System.Drawing.Point.
 */
using System.ComponentModel;
using System.Drawing;
using System;
using System.Globalization;

namespace vsmPanel.Lib.Base;

[TypeConverter(typeof(IntegerPointConverter))]
public struct IntegerPoint
{
    public IntegerPoint(int x, int y) : this()
    {
        X = x;
        Y = y;
    }

    public int X { get; set; }
    public int Y { get; set; }

    public static readonly IntegerPoint Zero;

    public void Offset(int offsetX, int offsetY)
    {
        X += offsetX;
        Y += offsetY;
    }

    public static bool operator ==(IntegerPoint point1, IntegerPoint point2)
        => point1.Equals(point2);

    public static bool operator !=(IntegerPoint point1, IntegerPoint point2)
        => !point1.Equals(point2);

    public static IntegerPoint operator +(IntegerPoint point, IntegerVector vector)
        => new(point.X + vector.X, point.Y + vector.Y);

    public static IntegerPoint operator -(IntegerPoint point, IntegerVector vector)
        => new(point.X - vector.X, point.Y - vector.Y);

    public static IntegerVector operator -(IntegerPoint point1, IntegerPoint point2)
        => new(point1.X - point2.X, point1.Y - point2.Y);

    public static explicit operator IntegerVector(IntegerPoint point)
        => new(point.X, point.Y);

    public static explicit operator IntegerSize(IntegerPoint point)
        => new(point.X, point.Y);

    /// <summary>
    /// Implicit because every int is exact as a double, so the conversion loses nothing.
    /// </summary>
    public static implicit operator DoublePoint(IntegerPoint point)
        => new(point.X, point.Y);

    /// <summary>
    /// Rounds each coordinate up toward positive infinity: (1.2, -1.8) gives (2, -1).
    /// </summary>
    public static IntegerPoint Ceiling(DoublePoint point)
        => new((int)Math.Ceiling(point.X), (int)Math.Ceiling(point.Y));

    /// <summary>
    /// The cast drops the fraction toward zero: (1.8, -1.8) gives (1, -1).
    /// </summary>
    public static IntegerPoint Truncate(DoublePoint point)
        => new((int)point.X, (int)point.Y);

    /// <summary>
    /// Math.Round without a MidpointRounding argument rounds halves to even: 2.5 gives 2 and 3.5
    /// gives 4.
    /// </summary>
    public static IntegerPoint Round(DoublePoint point)
        => new((int)Math.Round(point.X), (int)Math.Round(point.Y));

    public Point ToPoint()
        => new(X, Y);

    public override string ToString()
        => TypeDescriptor.GetConverter(this).ConvertToInvariantString(this);

    public override bool Equals(object obj)
    {
        if (obj is null || GetType() != obj.GetType()) return false;
        IntegerPoint other = (IntegerPoint)obj;
        return other.X == X && other.Y == Y;
    }

    /// <summary>
    /// Plain XOR of the coordinates, so (1,2) and (2,1) both hash to 3 and any (n,n) hashes to 0;
    /// equal points still hash alike.
    /// </summary>
    public override int GetHashCode() => X ^ Y;
}

class IntegerPointConverter : GenericStringConverter<IntegerPoint>
{
    protected override IntegerPoint ConvertFromStringOverride(string str, CultureInfo culture)
    {
        string[] parts = str.Split(';');
        // int.Parse rejects fractional text such as "1.5" with a FormatException. A count of parts
        // other than two throws ArgumentException.
        if (parts.Length == 2) return new IntegerPoint(int.Parse(parts[0], culture), int.Parse(parts[1], culture));
        throw new ArgumentException();
    }

    protected override string ConvertToStringOverride(IntegerPoint value, CultureInfo culture)
        => $"{value.X.ToString(culture)};{value.Y.ToString(culture)}";
}
