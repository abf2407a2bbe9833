using System;

namespace vsmPanel.Lib.Drawing;

/// <summary>
/// Hue in degrees (0 to 360), saturation and lightness from 0 to 1. It carries no alpha.
/// </summary>
public struct ColorHsl
{
    public double Hue { get; private set; }

    public double Saturation { get; private set; }

    public double Lightness { get; private set; }

    /// <summary>
    /// Alpha is dropped. Greys (no chroma) get hue and saturation 0.
    /// </summary>
    public static ColorHsl FromRgb(ColorArgb argb)
    {
        double r = argb.ScR, g = argb.ScG, b = argb.ScB;
        double max = Math.Max(r, Math.Max(g, b));
        double min = Math.Min(r, Math.Min(g, b));
        double chroma = max - min;
        double lightness = (max + min) / 2.0;
        double divisor = 1.0 - Math.Abs(2.0 * lightness - 1.0);
        return new ColorHsl
        {
            Hue = ColorHsv.GetHue(r, g, b, max, chroma),
            Saturation = divisor > 0.0 ? chroma / divisor : 0.0,
            Lightness = lightness
        };
    }
}
