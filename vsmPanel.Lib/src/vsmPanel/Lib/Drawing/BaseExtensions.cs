/*
 * Extension methods convert between the library's own color and geometry value types and their WPF
 * counterparts. Colors pass through ColorArgb as the hub. HSV and HSL values become ColorArgb
 * before they become a WPF Color, and a WPF Color is copied into ColorArgb before it becomes HSV
 * or HSL. Geometry conversions copy fields one to one, and the WPF-to-Base direction always yields
 * the Double variants.
 */
using System.Windows;
using System.Windows.Media;

using Base = vsmPanel.Lib.Base;

namespace vsmPanel.Lib.Drawing;

public static class BaseExtensions
{
    public static Color ToColor(this ColorArgb argb)
    {
        return Color.FromArgb(argb.A, argb.R, argb.G, argb.B);
    }

    public static Color ToColor(this ColorHsv hsv)
    {
        // The HSV math lives in ColorArgb.FromHsv; this overload only chains that result into the
        // ARGB overload above.
        return ToColor(ColorArgb.FromHsv(hsv));
    }

    public static Color ToColor(this ColorHsl hsl)
    {
        return ToColor(ColorArgb.FromHsl(hsl));
    }

    public static ColorArgb ToArgb(this Color color)
    {
        return ColorArgb.FromArgb(color.A, color.R, color.G, color.B);
    }

    public static ColorHsv ToHsv(this Color color)
    {
        return ColorHsv.FromRgb(ToArgb(color));
    }

    public static ColorHsl ToHsl(this Color color)
    {
        return ColorHsl.FromRgb(ToArgb(color));
    }

    public static global::System.Windows.Rect ToRect(this Base.IntegerRect rectangle)
    {
        // WPF's Rect constructor throws ArgumentException for a negative width or height, so a
        // rectangle with Width -1 fails here instead of producing an empty Rect.
        return new global::System.Windows.Rect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
    }

    public static global::System.Windows.Rect ToRect(this Base.DoubleRect rectangle)
    {
        return new global::System.Windows.Rect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
    }

    public static global::System.Windows.Point ToPoint(this Base.IntegerPoint point)
    {
        return new global::System.Windows.Point(point.X, point.Y);
    }

    public static global::System.Windows.Point ToPoint(this Base.DoublePoint point)
    {
        return new global::System.Windows.Point(point.X, point.Y);
    }

    public static global::System.Windows.Size ToSize(this Base.IntegerSize size)
    {
        // Size's constructor likewise throws ArgumentException when either dimension is negative.
        return new global::System.Windows.Size(size.Width, size.Height);
    }

    public static global::System.Windows.Size ToSize(this Base.DoubleSize size)
    {
        return new global::System.Windows.Size(size.Width, size.Height);
    }

    public static global::System.Windows.Vector ToVector(this Base.IntegerVector vector)
    {
        return new global::System.Windows.Vector(vector.X, vector.Y);
    }

    public static global::System.Windows.Vector ToVector(this Base.DoubleVector vector)
    {
        return new global::System.Windows.Vector(vector.X, vector.Y);
    }
    
    public static Base.DoubleRect ToBaseRect(this Rect rect)
    {
        // An empty WPF Rect, with infinite X and Y and negative-infinite width and height, is
        // handed to the DoubleRect constructor as it stands.
        return new Base.DoubleRect(rect.X, rect.Y, rect.Width, rect.Height);
    }
    
    public static Base.DoublePoint ToBasePoint(this Point point)
    {
        return new Base.DoublePoint(point.X, point.Y);
    }
    
    public static Base.DoubleSize ToBaseSize(this Size size)
    {
        return new Base.DoubleSize(size.Width, size.Height);
    }

    public static Base.DoubleVector ToBaseVector(this Vector vector)
    {
        return new Base.DoubleVector(vector.X, vector.Y);
    }
}
