using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;

namespace vsmPanel.Lib.Drawing;

/// <summary>
/// A 32-bit colour laid out like one Bgra32 pixel: B, G, R, A in memory, so Argb reads the same
/// four bytes as 0xAARRGGBB. Being blittable, a pixel buffer can be walked through a ColorArgb
/// pointer. The text form is "AA-RR-GG-BB" in hex.
/// </summary>
[TypeConverter(typeof(ColorArgbConverter))]
[StructLayout(LayoutKind.Explicit, Size = 4)]
public struct ColorArgb : IEquatable<ColorArgb>
{
    [FieldOffset(0)]
    private int _argb;

    [FieldOffset(0)]
    public byte B;

    [FieldOffset(1)]
    public byte G;

    [FieldOffset(2)]
    public byte R;

    [FieldOffset(3)]
    public byte A;

    public static readonly ColorArgb Empty = new ColorArgb();

    public static readonly ColorArgb Black = FromArgb(255, 0, 0, 0);

    public static readonly ColorArgb White = FromArgb(255, 255, 255, 255);

    /// <summary>
    /// White with zero alpha, as in WPF and GDI+; Empty is all zero.
    /// </summary>
    public static readonly ColorArgb Transparent = FromArgb(0, 255, 255, 255);

    public int Argb
    {
        get { return _argb; }
        set { _argb = value; }
    }

    /// <summary>
    /// The colour without its alpha, 0x00RRGGBB.
    /// </summary>
    public int Rgb
    {
        get { return _argb & 0x00FFFFFF; }
    }

    public float ScR
    {
        get { return R / 255f; }
    }

    public float ScG
    {
        get { return G / 255f; }
    }

    public float ScB
    {
        get { return B / 255f; }
    }

    public static ColorArgb FromArgb(byte a, byte r, byte g, byte b)
    {
        return new ColorArgb { A = a, R = r, G = g, B = b };
    }

    /// <summary>
    /// Takes red, green and blue from the low 24 bits of rgb.
    /// </summary>
    public static ColorArgb FromArgb(byte a, int rgb)
    {
        ColorArgb color = new ColorArgb { Argb = rgb };
        color.A = a;
        return color;
    }

    public static ColorArgb FromRgb(byte r, byte g, byte b)
    {
        return FromArgb(255, r, g, b);
    }

    public static ColorArgb FromHsv(ColorHsv hsv)
    {
        return FromHsv(255, hsv);
    }

    /// <summary>
    /// Hue in degrees, saturation and value from 0 to 1.
    /// </summary>
    public static ColorArgb FromHsv(byte alpha, ColorHsv hsv)
    {
        double chroma = hsv.Value * hsv.Saturation;
        return FromHueChroma(alpha, hsv.Hue, chroma, hsv.Value - chroma);
    }

    public static ColorArgb FromHsl(ColorHsl hsl)
    {
        double chroma = (1.0 - Math.Abs(2.0 * hsl.Lightness - 1.0)) * hsl.Saturation;
        return FromHueChroma(255, hsl.Hue, chroma, hsl.Lightness - chroma / 2.0);
    }

    /// <summary>
    /// The sector formula shared by HSV and HSL: chroma spread over the hue's sector, plus the
    /// lightness offset m on all three channels.
    /// </summary>
    private static ColorArgb FromHueChroma(byte alpha, double hue, double chroma, double m)
    {
        double h = (((hue % 360.0) + 360.0) % 360.0) / 60.0;
        double x = chroma * (1.0 - Math.Abs(h % 2.0 - 1.0));
        double r, g, b;
        switch ((int)h)
        {
            case 0: r = chroma; g = x; b = 0; break;
            case 1: r = x; g = chroma; b = 0; break;
            case 2: r = 0; g = chroma; b = x; break;
            case 3: r = 0; g = x; b = chroma; break;
            case 4: r = x; g = 0; b = chroma; break;
            default: r = chroma; g = 0; b = x; break;
        }

        return FromArgb(alpha, ToByte(r + m), ToByte(g + m), ToByte(b + m));
    }

    private static byte ToByte(double value)
    {
        return (byte)Math.Round(Math.Clamp(value, 0.0, 1.0) * 255.0);
    }

    /// <summary>
    /// Reads "AA-RR-GG-BB" or "RR-GG-BB" (alpha 255) in hex.
    /// </summary>
    /// <exception cref="FormatException">If the text has another form.</exception>
    public static ColorArgb Parse(string text)
    {
        string[] parts = text.Trim().Split('-');
        if (parts.Length != 3 && parts.Length != 4)
        {
            throw new FormatException("Colour must be given as AA-RR-GG-BB: " + text);
        }

        byte[] values = new byte[4];
        values[0] = 255;
        for (int i = 0; i < parts.Length; ++i)
        {
            values[i + 4 - parts.Length] = byte.Parse(parts[i], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
        }

        return FromArgb(values[0], values[1], values[2], values[3]);
    }

    /// <summary>
    /// Source over destination with the source alpha; the destination keeps its own alpha.
    /// </summary>
    public static ColorArgb AlphaBlend(ColorArgb dest, ColorArgb source)
    {
        int alpha = source.A;
        int inverse = 255 - alpha;
        return FromArgb(dest.A,
            (byte)((source.R * alpha + dest.R * inverse + 127) / 255),
            (byte)((source.G * alpha + dest.G * inverse + 127) / 255),
            (byte)((source.B * alpha + dest.B * inverse + 127) / 255));
    }

    /// <summary>
    /// Porter-Duff "source over destination": both alphas count, and the result alpha is
    /// As + Ad * (1 - As).
    /// </summary>
    public static ColorArgb AlphaComposite(ColorArgb dest, ColorArgb source)
    {
        double sourceAlpha = source.A / 255.0;
        double destAlpha = dest.A / 255.0 * (1.0 - sourceAlpha);
        double alpha = sourceAlpha + destAlpha;
        if (alpha <= 0.0)
        {
            return Empty;
        }

        return FromArgb(ToByte(alpha),
            ToByte((source.ScR * sourceAlpha + dest.ScR * destAlpha) / alpha),
            ToByte((source.ScG * sourceAlpha + dest.ScG * destAlpha) / alpha),
            ToByte((source.ScB * sourceAlpha + dest.ScB * destAlpha) / alpha));
    }

    /// <summary>
    /// Inverts red, green and blue and keeps alpha.
    /// </summary>
    public ColorArgb Invert()
    {
        return FromArgb(A, (byte)(255 - R), (byte)(255 - G), (byte)(255 - B));
    }

    public ColorArgb NewAlpha(byte alpha)
    {
        ColorArgb color = this;
        color.A = alpha;
        return color;
    }

    /// <summary>
    /// Perceived brightness (Rec. 601 luma) from 0 to 1; alpha is ignored.
    /// </summary>
    public float GetIntensity()
    {
        return (0.299f * R + 0.587f * G + 0.114f * B) / 255f;
    }

    public byte GetIntensityByte()
    {
        return (byte)Math.Round(GetIntensity() * 255f);
    }

    public System.Drawing.Color ToDrawingColor()
    {
        return System.Drawing.Color.FromArgb(_argb);
    }

    /// <summary>
    /// "AA-RR-GG-BB", or "RR-GG-BB" without alpha; Parse reads both.
    /// </summary>
    public string ToString(bool withAlpha)
    {
        return withAlpha
            ? string.Format(CultureInfo.InvariantCulture, "{0:X2}-{1:X2}-{2:X2}-{3:X2}", A, R, G, B)
            : string.Format(CultureInfo.InvariantCulture, "{0:X2}-{1:X2}-{2:X2}", R, G, B);
    }

    public override string ToString()
    {
        return ToString(true);
    }

    public bool Equals(ColorArgb other)
    {
        return _argb == other._argb;
    }

    public override bool Equals(object obj)
    {
        return obj is ColorArgb other && Equals(other);
    }

    public override int GetHashCode()
    {
        return _argb;
    }

    public static bool operator ==(ColorArgb left, ColorArgb right)
    {
        return left._argb == right._argb;
    }

    public static bool operator !=(ColorArgb left, ColorArgb right)
    {
        return left._argb != right._argb;
    }
}
