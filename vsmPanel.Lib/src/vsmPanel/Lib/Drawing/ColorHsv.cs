using System;

namespace vsmPanel.Lib.Drawing;

/// <summary>
/// Hue in degrees (0 to 360), saturation and value from 0 to 1. It carries no alpha;
/// ColorArgb.FromHsv supplies one.
/// </summary>
public struct ColorHsv
{
    public double Hue { get; set; }

    public double Saturation { get; set; }

    public double Value { get; set; }

    public static ColorHsv FromHsv(double hue, double saturation, double value)
    {
        return new ColorHsv { Hue = hue, Saturation = saturation, Value = value };
    }

    /// <summary>
    /// Alpha is dropped. Greys (no chroma) get hue 0.
    /// </summary>
    public static ColorHsv FromRgb(ColorArgb argb)
    {
        double r = argb.ScR, g = argb.ScG, b = argb.ScB;
        double max = Math.Max(r, Math.Max(g, b));
        double chroma = max - Math.Min(r, Math.Min(g, b));
        return FromHsv(GetHue(r, g, b, max, chroma), max > 0.0 ? chroma / max : 0.0, max);
    }

    /// <summary>
    /// The hue of an RGB colour in degrees, from the channel that is largest; shared with
    /// ColorHsl.
    /// </summary>
    internal static double GetHue(double r, double g, double b, double max, double chroma)
    {
        if (chroma <= 0.0) return 0.0;

        double hue;
        if (max == r) hue = (g - b) / chroma;
        else if (max == g) hue = (b - r) / chroma + 2.0;
        else hue = (r - g) / chroma + 4.0;

        hue *= 60.0;
        return hue < 0.0 ? hue + 360.0 : hue;
    }

    /// <summary>
    /// Adds delta to Value, kept within 0 to 1.
    /// </summary>
    public void AddValue(double delta)
    {
        Value = Math.Clamp(Value + delta, 0.0, 1.0);
    }

    /// <summary>
    /// Adds delta to Saturation, kept within 0 to 1.
    /// </summary>
    public void AddSaturation(double delta)
    {
        Saturation = Math.Clamp(Saturation + delta, 0.0, 1.0);
    }
}
