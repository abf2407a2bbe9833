/*
 * Represents a mutable two-dimensional displacement of doubles. It offers three measures of
 * length, the cross product, a signed angle and vector arithmetic. DoublePoint uses it for
 * translation and for the difference of two points. DoubleVectorConverter turns it to and from
 * text as "X;Y".
 */
using System.ComponentModel;
using System.Globalization;
using System;

namespace vsmPanel.Lib.Base;

[TypeConverter(typeof(DoubleVectorConverter))]
public struct DoubleVector
{
    public DoubleVector(double x, double y) : this()
    {
        X = x;
        Y = y;
    }

    public double X { get; set; }
    public double Y { get; set; }

    /// <summary>
    /// Euclidean length: (3,4) gives 5.
    /// </summary>
    public double Length => Math.Sqrt((X * X) + (Y * Y));
    /// <summary>
    /// Skips the square root, so compare it against a squared threshold: (3,4) gives 25.
    /// </summary>
    public double LengthSquared => (X * X) + (Y * Y);
    /// <summary>
    /// Sum of the absolute values of the components: (3, -4) gives 7, and (3, 4) gives 7 against
    /// a true length of 5.
    /// </summary>
    public double LengthApproximate => Math.Abs(X) + Math.Abs(Y);

    public static readonly DoubleVector Zero;

    public void Negate()
    {
        X = -X;
        Y = -Y;
    }

    /// <summary>
    /// The sign shows which side of vector1 that vector2 lies on, and 0 means the vectors are
    /// parallel: (1,0) and (0,1) give 1, while (0,1) and (1,0) give -1.
    /// </summary>
    public static double CrossProduct(DoubleVector vector1, DoubleVector vector2) => vector1.X * vector2.Y - vector1.Y * vector2.X;

    public static double AngleBetween(DoubleVector vector1, DoubleVector vector2)
    {
        // Same cross product as CrossProduct, paired with the dot product.
        double cross = vector1.X * vector2.Y - vector2.X * vector1.Y;
        double dot = vector1.X * vector2.X + vector1.Y * vector2.Y;
        // Atan2 of cross and dot gives a signed angle from vector1 to vector2, whatever the
        // vectors' lengths. For (1,0) and (0,1) it is π/2 before the constant scales it, and
        // swapping the vectors flips the sign.
        return Math.Atan2(cross, dot) * 57.29577951308232;
    }

    public static bool operator ==(DoubleVector vector1, DoubleVector vector2) => vector1.Equals(vector2);
    public static bool operator !=(DoubleVector vector1, DoubleVector vector2) => !vector1.Equals(vector2);
    public static DoubleVector operator +(DoubleVector vector1, DoubleVector vector2) => new(vector1.X + vector2.X, vector1.Y + vector2.Y);
    public static DoubleVector operator -(DoubleVector vector1, DoubleVector vector2) => new(vector1.X - vector2.X, vector1.Y - vector2.Y);
    public static DoubleVector operator *(DoubleVector vector, double scalar) => new(vector.X * scalar, vector.Y * scalar);
    public static DoubleVector operator *(double scalar, DoubleVector vector) => new(vector.X * scalar, vector.Y * scalar);
    /// <summary>
    /// To DoubleSize the signs are dropped, so (-3,4) becomes (3,4); to DoublePoint they are kept.
    /// </summary>
    public static explicit operator DoubleSize(DoubleVector vector) => new(Math.Abs(vector.X), Math.Abs(vector.Y));
    public static explicit operator DoublePoint(DoubleVector vector) => new(vector.X, vector.Y);

    public override string ToString() => TypeDescriptor.GetConverter(this).ConvertToInvariantString(this);

    public override bool Equals(object obj)
    {
        // The pattern already rejects null and other types, so only a boxed DoubleVector reaches
        // the exact comparison.
        if (obj is not DoubleVector vector || GetType() != obj.GetType()) return false;
        return vector.X == X && vector.Y == Y;
    }

    /// <summary>
    /// Scales X and Y by 100 and truncates them before the XOR, as the other double types do.
    /// </summary>
    public override int GetHashCode() => (int)(X * 100) ^ (int)(Y * 100);
}

class DoubleVectorConverter : GenericStringConverter<DoubleVector>
{
    protected override DoubleVector ConvertFromStringOverride(string str, CultureInfo culture)
    {
        string[] parts = str.Split(';');
        // Exactly two ';'-separated numbers are required; any other count throws
        // ArgumentException.
        if (parts.Length == 2) return new DoubleVector(double.Parse(parts[0], culture), double.Parse(parts[1], culture));
        throw new ArgumentException();
    }

    protected override string ConvertToStringOverride(DoubleVector value, CultureInfo culture)
        => $"{value.X.ToString(culture)};{value.Y.ToString(culture)}";
}
