/*
 * Models an axis-aligned rectangle of doubles as a top-left corner plus a size. The edges, corners
 * and centre are worked out from these four values each time they are read. Normalize, Inflate and
 * Offset change the struct in place. Their static overloads apply the same change to a by-value
 * copy and return it. Intersect, Union and the containment tests compare the Left, Top, Right and
 * Bottom edges. DoubleRectConverter reads and writes the rectangle as "X;Y;Width;Height".
 */
using System.ComponentModel;
using System.Globalization;
using System;

namespace vsmPanel.Lib.Base;

[TypeConverter(typeof(DoubleRectConverter))]
public struct DoubleRect
{
    public DoubleRect(double x, double y, double width, double height) : this()
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }

    public DoubleRect(DoublePoint location, DoubleSize size) : this()
    {
        X = location.X;
        Y = location.Y;
        Width = size.Width;
        Height = size.Height;
    }

    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }

    public DoublePoint Location => new(X, Y);
    public DoubleSize Size => new(Width, Height);
    public DoublePoint Center => new(CenterX, CenterY);

    public DoublePoint TopLeft => new(X, Y);
    public DoublePoint TopRight => new(Right, Y);
    public DoublePoint BottomLeft => new(X, Bottom);
    public DoublePoint BottomRight => new(Right, Bottom);

    public double Left => X;
    public double Top => Y;
    /// <summary>
    /// Right and Bottom add the size to the origin, so a negative Width puts Right to the left of
    /// X; Normalize reorders such edges.
    /// </summary>
    public double Right => X + Width;
    public double Bottom => Y + Height;

    public double CenterX => X + Width / 2;
    public double CenterY => Y + Height / 2;

    /// <summary>
    /// True when either dimension is exactly 0, wherever the rectangle sits; a negative size does
    /// not count as zero.
    /// </summary>
    public bool IsZero => Width == 0 || Height == 0;
    public static readonly DoubleRect Zero;

    public void Normalize()
    {
        // Example: X=10 with Width=-4 gives left 10 and right 6. Tools.Swap reorders them, and
        // FromLTRB rebuilds the rectangle as X=6, Width=4.
        double left = Left, top = Top, right = Right, bottom = Bottom;
        if (right < left) Tools.Swap(ref left, ref right);
        if (bottom < top) Tools.Swap(ref top, ref bottom);
        this = FromLTRB(left, top, right, bottom);
    }

    /// <summary>
    /// Moves each side outward by the delta, so each dimension grows by twice the delta:
    /// (0,0,10,10) inflated by 2,3 becomes (-2,-3,14,16).
    /// </summary>
    public void Inflate(double deltaX, double deltaY)
    {
        X -= deltaX;
        Y -= deltaY;
        Width += deltaX + deltaX;
        Height += deltaY + deltaY;
        // Shrinking past a zero width or height replaces the whole rectangle with Zero, so its
        // position is lost as well.
        if (Width < 0 || Height < 0) this = Zero;
    }

    public void Offset(double offsetX, double offsetY)
    {
        X += offsetX;
        Y += offsetY;
    }

    /// <summary>
    /// The edges are inclusive, so a point lying exactly on Right or Bottom counts as inside.
    /// </summary>
    public bool Contains(double x, double y) => Left <= x && Right >= x && Top <= y && Bottom >= y;
    public bool Contains(DoublePoint point) => Contains(point.X, point.Y);
    public bool Contains(DoubleRect rect) => Left <= rect.Left && Right >= rect.Right && Top <= rect.Top && Bottom >= rect.Bottom;

    /// <summary>
    /// Because the comparisons are inclusive, rectangles that only touch along an edge or corner
    /// count as intersecting.
    /// </summary>
    public bool IntersectsWith(DoubleRect rect) => rect.Left <= Right && rect.Right >= Left && rect.Top <= Bottom && rect.Bottom >= Top;

    public static DoubleRect Intersect(DoubleRect a, DoubleRect b)
    {
        double left = Math.Max(a.X, b.X), right = Math.Min(a.Right, b.Right), top = Math.Max(a.Y, b.Y), bottom = Math.Min(a.Bottom, b.Bottom);
        // Example: (0,0,10,10) and (5,5,10,10) give (5,5,5,5). Touching rectangles give a
        // zero-width or zero-height strip on the shared edge. Disjoint rectangles give Zero, which
        // sits at the origin.
        return right >= left && bottom >= top ? new DoubleRect(left, top, right - left, bottom - top) : Zero;
    }

    public static DoubleRect Union(DoubleRect a, DoubleRect b)
    {
        // Returns the bounding box even when the rectangles are apart: (0,0,2,2) and (5,5,1,1)
        // give (0,0,6,6). Zero is not skipped, so a union with Zero stretches to reach the origin.
        double left = Math.Min(a.X, b.X), right = Math.Max(a.Right, b.Right), top = Math.Min(a.Y, b.Y), bottom = Math.Max(a.Bottom, b.Bottom);
        return new DoubleRect(left, top, right - left, bottom - top);
    }

    /// <summary>
    /// Each of these works on the rectangle passed by value and returns it, so the caller's
    /// variable is left unchanged.
    /// </summary>
    public static DoubleRect Normalize(DoubleRect rect) { rect.Normalize(); return rect; }
    public static DoubleRect Inflate(DoubleRect rect, double deltaX, double deltaY) { rect.Inflate(deltaX, deltaY); return rect; }
    public static DoubleRect Offset(DoubleRect rect, double offsetX, double offsetY) { rect.Offset(offsetX, offsetY); return rect; }

    public static DoubleRect FromLTRB(double left, double top, double right, double bottom) => new(left, top, right - left, bottom - top);

    public static bool operator ==(DoubleRect rect1, DoubleRect rect2) => rect1.Equals(rect2);
    public static bool operator !=(DoubleRect rect1, DoubleRect rect2) => !rect1.Equals(rect2);

    public override string ToString() => TypeDescriptor.GetConverter(this).ConvertToInvariantString(this);

    public override bool Equals(object obj)
    {
        if (obj is null || GetType() != obj.GetType()) return false;
        DoubleRect rect = (DoubleRect)obj;
        return rect.X == X && rect.Y == Y && rect.Width == Width && rect.Height == Height;
    }

    /// <summary>
    /// Each field is scaled by 100 and truncated before the XOR, so equal rectangles hash alike
    /// while nearby ones may collide.
    /// </summary>
    public override int GetHashCode() => (int)(X * 100) ^ (int)(Y * 100) ^ (int)(Width * 100) ^ (int)(Height * 100);
}

class DoubleRectConverter : GenericStringConverter<DoubleRect>
{
    protected override DoubleRect ConvertFromStringOverride(string str, CultureInfo culture)
    {
        string[] parts = str.Split(';');
        // Exactly four ';'-separated numbers are required; any other count throws
        // ArgumentException.
        if (parts.Length == 4) return new DoubleRect(double.Parse(parts[0], culture), double.Parse(parts[1], culture), double.Parse(parts[2], culture), double.Parse(parts[3], culture));
        throw new ArgumentException();
    }

    protected override string ConvertToStringOverride(DoubleRect value, CultureInfo culture)
        => $"{value.X.ToString(culture)};{value.Y.ToString(culture)};{value.Width.ToString(culture)};{value.Height.ToString(culture)}";
}
