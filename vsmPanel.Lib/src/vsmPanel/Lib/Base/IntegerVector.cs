/*
 * Integer 2D displacement with vector arithmetic, length measures, cross product and signed angle,
 * plus conversions to size, point and DoubleVector. It follows the same pattern as IntegerSize.
 * DoubleVector values come back only through Ceiling, Truncate or Round, ToString goes through the
 * registered converter, and equality compares both components.
 */
using System;
using System.ComponentModel;

namespace vsmPanel.Lib.Base;

[TypeConverter(typeof(IntegerVectorConverter))]
public struct IntegerVector
{
    public static readonly IntegerVector Zero = new IntegerVector();

    public IntegerVector(int x, int y)
        : this()
    {
        X = x;
        Y = y;
    }

    public int X { get; set; }
    public int Y { get; set; }

    public double Length
    {
        // The squares are summed in int before Math.Sqrt: (3,4) gives 25, then 5.
        get { return Math.Sqrt(X * X + Y * Y); }
    }

    public int LengthSquared
    {
        get { return X * X + Y * Y; }
    }

    public int LengthApproximate
    {
        // The sum of the absolute values of X and Y: (3,-3) gives 6.
        get { return Math.Abs(X) + Math.Abs(Y); }
    }

    public void Negate()
    {
        X = -X;
        Y = -Y;
    }

    /// <summary>
    /// Z component of the 3D cross product: (1,0)×(0,1) gives 1 and the reverse gives -1. Zero
    /// means the vectors are parallel or one of them is zero.
    /// </summary>
    public static int CrossProduct(IntegerVector vector1, IntegerVector vector2)
    {
        return vector1.X * vector2.Y - vector1.Y * vector2.X;
    }

    /// <summary>
    /// Uses the cross product as sine and the dot product as cosine, so Atan2 yields a signed angle
    /// in degrees from vector1 to vector2. For example, (1,0),(0,1) gives 90, (1,0),(0,-1) gives
    /// -90 and (1,0),(-1,0) gives 180, while a zero vector gives 0. The products are computed in
    /// int before they become double.
    /// </summary>
    public static double AngleBetween(IntegerVector vector1, IntegerVector vector2)
    {
        double sin = vector1.X * vector2.Y - vector2.X * vector1.Y;
        double cos = vector1.X * vector2.X + vector1.Y * vector2.Y;
        return Math.Atan2(sin, cos) * (180 / Math.PI);
    }

    public static bool operator ==(IntegerVector vector1, IntegerVector vector2)
    {
        return vector1.Equals(vector2);
    }

    public static bool operator !=(IntegerVector vector1, IntegerVector vector2)
    {
        return !vector1.Equals(vector2);
    }

    public static IntegerVector operator +(IntegerVector vector1, IntegerVector vector2)
    {
        return new IntegerVector(vector1.X + vector2.X, vector1.Y + vector2.Y);
    }

    public static IntegerVector operator -(IntegerVector vector1, IntegerVector vector2)
    {
        return new IntegerVector(vector1.X - vector2.X, vector1.Y - vector2.Y);
    }

    public static IntegerVector operator *(IntegerVector vector, int scalar)
    {
        return new IntegerVector(vector.X * scalar, vector.Y * scalar);
    }

    /// <summary>
    /// Scalar-first form, so 2 * v compiles as well as v * 2.
    /// </summary>
    public static IntegerVector operator *(int scalar, IntegerVector vector)
    {
        return new IntegerVector(vector.X * scalar, vector.Y * scalar);
    }

    /// <summary>
    /// Drops the signs: (-3,4) becomes the size (3,4). Math.Abs throws OverflowException for
    /// int.MinValue.
    /// </summary>
    public static explicit operator IntegerSize(IntegerVector vector)
    {
        return new IntegerSize(Math.Abs(vector.X), Math.Abs(vector.Y));
    }

    public static explicit operator IntegerPoint(IntegerVector vector)
    {
        return new IntegerPoint(vector.X, vector.Y);
    }

    public static implicit operator DoubleVector(IntegerVector vector)
    {
        return new DoubleVector(vector.X, vector.Y);
    }

    public static IntegerVector Ceiling(DoubleVector vector)
    {
        return new IntegerVector((int)Math.Ceiling(vector.X), (int)Math.Ceiling(vector.Y));
    }

    public static IntegerVector Truncate(DoubleVector vector)
    {
        return new IntegerVector((int)vector.X, (int)vector.Y);
    }

    public static IntegerVector Round(DoubleVector vector)
    {
        return new IntegerVector((int)Math.Round(vector.X), (int)Math.Round(vector.Y));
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

        IntegerVector other = (IntegerVector)obj;
        return other.X == X && other.Y == Y;
    }

    public override int GetHashCode()
    {
        return this.X ^ this.Y;
    }
}
