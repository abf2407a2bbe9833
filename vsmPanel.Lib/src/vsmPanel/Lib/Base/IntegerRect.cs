/*
 * Gives the int counterpart of DoubleRect, with the same top-left-plus-size storage and in-place
 * and copying forms of Normalize, Inflate and Offset. Intersect, Union and the containment tests
 * keep the same inclusive edge rules. It widens implicitly to DoubleRect, and Ceiling, Truncate
 * and Round come back from DoubleRect one field at a time. ToRectangle passes it to
 * System.Drawing, and IntegerRectConverter uses the text form "X;Y;Width;Height".
 */
using System.ComponentModel;
using System.Drawing;
using System;
using System.Globalization;

namespace vsmPanel.Lib.Base;

[TypeConverter(typeof(IntegerRectConverter))]
public struct IntegerRect
{
    public IntegerRect(int x, int y, int width, int height) : this()
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }

    public IntegerRect(IntegerPoint location, IntegerSize size) : this()
    {
        X = location.X;
        Y = location.Y;
        Width = size.Width;
        Height = size.Height;
    }

    public int X { get; set; }
    public int Y { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }

    public IntegerPoint Location => new(X, Y);
    public IntegerSize Size => new(Width, Height);
    public IntegerPoint Center => new(CenterX, CenterY);

    public IntegerPoint TopLeft => new(X, Y);
    public IntegerPoint TopRight => new(Right, Y);
    public IntegerPoint BottomLeft => new(X, Bottom);
    public IntegerPoint BottomRight => new(Right, Bottom);

    public int Left => X;
    public int Top => Y;
    public int Right => X + Width;
    public int Bottom => Y + Height;

    /// <summary>
    /// Integer division truncates toward zero: X=0 with Width=5 gives 2, and Width=-5 gives -2.
    /// </summary>
    public int CenterX => X + Width / 2;
    public int CenterY => Y + Height / 2;

    /// <summary>
    /// True when either dimension is exactly 0; a negative size does not count.
    /// </summary>
    public bool IsZero => Width == 0 || Height == 0;
    public static readonly IntegerRect Zero;

    /// <summary>
    /// Copies the four fields into a System.Drawing.Rectangle unchanged.
    /// </summary>
    public Rectangle ToRectangle() => new(X, Y, Width, Height);

    public void Normalize()
    {
        // Example: Y=8 with Height=-3 gives top 8 and bottom 5. After Tools.Swap and FromLTRB the
        // rectangle becomes Y=5, Height=3.
        int left = Left, top = Top, right = Right, bottom = Bottom;
        if (right < left) Tools.Swap(ref left, ref right);
        if (bottom < top) Tools.Swap(ref top, ref bottom);
        this = FromLTRB(left, top, right, bottom);
    }

    /// <summary>
    /// Each side moves outward by the delta: (0,0,10,10) inflated by -6,0 gives a width of -2, so
    /// the rectangle becomes Zero.
    /// </summary>
    public void Inflate(int deltaX, int deltaY)
    {
        X -= deltaX;
        Y -= deltaY;
        Width += deltaX + deltaX;
        Height += deltaY + deltaY;
        if (Width < 0 || Height < 0) this = Zero;
    }

    public void Offset(int offsetX, int offsetY)
    {
        X += offsetX;
        Y += offsetY;
    }

    /// <summary>
    /// Inclusive on all four edges, so (0,0,10,10) contains (10,10).
    /// </summary>
    public bool Contains(int x, int y) => Left <= x && Right >= x && Top <= y && Bottom >= y;
    public bool Contains(IntegerPoint point) => Contains(point.X, point.Y);
    public bool Contains(IntegerRect rect) => Left <= rect.Left && Right >= rect.Right && Top <= rect.Top && Bottom >= rect.Bottom;
    /// <summary>
    /// Rectangles that merely share an edge or corner count as intersecting.
    /// </summary>
    public bool IntersectsWith(IntegerRect rect) => rect.Left <= Right && rect.Right >= Left && rect.Top <= Bottom && rect.Bottom >= Top;

    public static IntegerRect Intersect(IntegerRect a, IntegerRect b)
    {
        int left = Math.Max(a.X, b.X), right = Math.Min(a.Right, b.Right), top = Math.Max(a.Y, b.Y), bottom = Math.Min(a.Bottom, b.Bottom);
        // Example: (0,0,4,4) and (4,0,4,4) share the edge x=4 and give the zero-width (4,0,0,4).
        // Disjoint rectangles give Zero.
        return right >= left && bottom >= top ? new IntegerRect(left, top, right - left, bottom - top) : Zero;
    }

    public static IntegerRect Union(IntegerRect a, IntegerRect b)
    {
        int left = Math.Min(a.X, b.X), right = Math.Max(a.Right, b.Right), top = Math.Min(a.Y, b.Y), bottom = Math.Max(a.Bottom, b.Bottom);
        // Returns the bounding box of both; a Zero argument still pulls the result toward the
        // origin.
        return new IntegerRect(left, top, right - left, bottom - top);
    }

    public static IntegerRect Normalize(IntegerRect rect) { rect.Normalize(); return rect; }
    public static IntegerRect Inflate(IntegerRect rect, int deltaX, int deltaY) { rect.Inflate(deltaX, deltaY); return rect; }
    public static IntegerRect Offset(IntegerRect rect, int offsetX, int offsetY) { rect.Offset(offsetX, offsetY); return rect; }

    public static IntegerRect FromLTRB(int left, int top, int right, int bottom) => new(left, top, right - left, bottom - top);

    public static bool operator ==(IntegerRect rect1, IntegerRect rect2) => rect1.Equals(rect2);
    public static bool operator !=(IntegerRect rect1, IntegerRect rect2) => !rect1.Equals(rect2);
    /// <summary>
    /// Implicit because each int is exact as a double.
    /// </summary>
    public static implicit operator DoubleRect(IntegerRect rect) => new(rect.X, rect.Y, rect.Width, rect.Height);

    /// <summary>
    /// Each field is rounded up on its own, so edges can drift: X=0.2 with Width=1.2 has Right 1.4,
    /// but the result is X=1, Width=2 with Right 3.
    /// </summary>
    public static IntegerRect Ceiling(DoubleRect rect)
        => new((int)Math.Ceiling(rect.X), (int)Math.Ceiling(rect.Y), (int)Math.Ceiling(rect.Width), (int)Math.Ceiling(rect.Height));

    /// <summary>
    /// Drops each field's fraction toward zero on its own, so Right can shrink by up to 2 relative
    /// to the double rectangle.
    /// </summary>
    public static IntegerRect Truncate(DoubleRect rect)
        => new((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);

    /// <summary>
    /// Rounds halves to even on each field: a Width of 2.5 becomes 2.
    /// </summary>
    public static IntegerRect Round(DoubleRect rect)
        => new((int)Math.Round(rect.X), (int)Math.Round(rect.Y), (int)Math.Round(rect.Width), (int)Math.Round(rect.Height));

    public override string ToString() => TypeDescriptor.GetConverter(this).ConvertToInvariantString(this);

    public override bool Equals(object obj)
    {
        if (obj is null || GetType() != obj.GetType()) return false;
        IntegerRect rect = (IntegerRect)obj;
        return rect.X == X && rect.Y == Y && rect.Width == Width && rect.Height == Height;
    }

    /// <summary>
    /// XOR of the four fields: (1,2,3,4) hashes to 4. Many different rectangles share a hash, but
    /// equal ones always match.
    /// </summary>
    public override int GetHashCode() => X ^ Y ^ Width ^ Height;
}

class IntegerRectConverter : GenericStringConverter<IntegerRect>
{
    protected override IntegerRect ConvertFromStringOverride(string str, CultureInfo culture)
    {
        string[] parts = str.Split(';');
        // Needs exactly four ';'-separated integers; any other count throws ArgumentException.
        if (parts.Length == 4) return new IntegerRect(int.Parse(parts[0], culture), int.Parse(parts[1], culture), int.Parse(parts[2], culture), int.Parse(parts[3], culture));
        throw new ArgumentException();
    }

    protected override string ConvertToStringOverride(IntegerRect value, CultureInfo culture)
        => $"{value.X.ToString(culture)};{value.Y.ToString(culture)};{value.Width.ToString(culture)};{value.Height.ToString(culture)}";
}
