/*
 * Defines a mutable point of two doubles. Adding or subtracting a DoubleVector moves it, and
 * subtracting one point from another gives the DoubleVector between them. It converts explicitly
 * to DoubleVector and DoubleSize. DoublePointConverter turns it to and from text as "X;Y" in a
 * given culture.
 */
using System.ComponentModel;
using System.Globalization;
using System;

namespace vsmPanel.Lib.Base;

[TypeConverter(typeof(DoublePointConverter))]
public struct DoublePoint
{
    public DoublePoint(double x, double y) : this()
    {
        X = x;
        Y = y;
    }

    public double X { get; set; }
    public double Y { get; set; }

    /// <summary>
    /// Left at its default value, so both coordinates are 0.
    /// </summary>
    public static readonly DoublePoint Zero;

    public void Offset(double offsetX, double offsetY)
    {
        X += offsetX;
        Y += offsetY;
    }

    public static bool operator ==(DoublePoint point1, DoublePoint point2)
        => point1.Equals(point2);

    public static bool operator !=(DoublePoint point1, DoublePoint point2)
        => !point1.Equals(point2);

    public static DoublePoint operator +(DoublePoint point, DoubleVector vector)
        => new(point.X + vector.X, point.Y + vector.Y);

    public static DoublePoint operator -(DoublePoint point, DoubleVector vector)
        => new(point.X - vector.X, point.Y - vector.Y);

    /// <summary>
    /// Gives the displacement from point2 to point1: (5,3) - (2,1) gives the DoubleVector (3,1).
    /// </summary>
    public static DoubleVector operator -(DoublePoint point1, DoublePoint point2)
        => new(point1.X - point2.X, point1.Y - point2.Y);

    public static explicit operator DoubleVector(DoublePoint point)
        => new(point.X, point.Y);

    public static explicit operator DoubleSize(DoublePoint point)
        => new(point.X, point.Y);

    public override string ToString()
        => TypeDescriptor.GetConverter(this).ConvertToInvariantString(this);

    public override bool Equals(object obj)
    {
        // The type check lets only a boxed DoublePoint through, so a DoubleVector with the same
        // coordinates is not equal.
        if (obj is null || GetType() != obj.GetType()) return false;
        DoublePoint other = (DoublePoint)obj;
        // Compares the doubles exactly, so points that differ only by rounding error are unequal.
        return other.X == X && other.Y == Y;
    }

    /// <summary>
    /// Scales by 100 and truncates before the XOR: (1.234, 2) hashes as 123 ^ 200. Equal points
    /// always hash alike, and points less than 0.01 apart often do too.
    /// </summary>
    public override int GetHashCode() => (int)(X * 100) ^ (int)(Y * 100);
}

class DoublePointConverter : GenericStringConverter<DoublePoint>
{
    protected override DoublePoint ConvertFromStringOverride(string str, CultureInfo culture)
    {
        // The parts are split on ';', so a culture with a comma decimal separator still parses:
        // "1,5;2" gives (1.5, 2) there. Any count of parts other than two throws
        // ArgumentException, and a non-numeric part makes double.Parse throw.
        string[] parts = str.Split(';');
        if (parts.Length == 2) return new DoublePoint(double.Parse(parts[0], culture), double.Parse(parts[1], culture));
        throw new ArgumentException();
    }

    protected override string ConvertToStringOverride(DoublePoint value, CultureInfo culture)
        => $"{value.X.ToString(culture)};{value.Y.ToString(culture)}";
}
