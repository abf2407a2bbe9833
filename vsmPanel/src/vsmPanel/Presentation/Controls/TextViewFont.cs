/*
 * Builds immutable font descriptions from a comma-separated font string and writes them back in
 * the same field layout. Parse reads size, weight, italic, underline, strikeout and face name by
 * field position, and turns the sign of the size into a unit flag. A string without exactly
 * fourteen fields yields the shared Invalid instance, whose size of 0 makes TextViewCanvas skip
 * drawing.
 */
using Lanrotor.Common.Validation;
using System;
using System.Windows;
using System.Windows.Media;

using vsmPanel.Lib.Extensions;

namespace vsmPanel.Presentation.Controls;

public sealed class TextViewFont
{
    public static readonly TextViewFont Invalid =  new(0, "");

    /// <summary>
    /// Parses the specified font string.
    /// </summary>
    /// <remarks>
    /// String format: Size,Escapement,Orientation,Weight,Italic, Underscore,Strikeout,CharSet,OutPrecision,ClipPrecision,Quality,PitchAndFamily,FontName
    /// <para />
    /// The size unit can be either pt (positive value) or px (negative value). If the size value is 0 ... don't know which unit is used.
    /// <seealso href="https://docs.microsoft.com/en-us/windows/win32/api/wingdi/ns-wingdi-logfonta"/>
    /// <seealso href="https://developer.mozilla.org/en-US/docs/Web/CSS/font-size#pt" />
    /// </remarks>
    public static TextViewFont Parse(string fontString)
    {
        // The limit of 14 keeps any further commas inside the last field, so a face name that
        // contains commas stays whole. A string with fewer fields gives a shorter array and falls
        // through to Invalid.
        var parts = fontString.Split([','], 14);

        if (parts.Length == 14)
        {
            var fontSize = parts[0].ToDouble();
            // The sign only selects the unit: -12 becomes 12 with the pixel flag, 12 becomes 12
            // with the point flag, and 0 stays 0 with the pixel flag.
            var absFontSize = Math.Abs(fontSize);
            var fontName = parts[13].Trim('"');
            // A weight of 0, or one that is not a multiple of 100, is replaced by 400 before
            // mapping; 650, for example, is mapped as 400.
            var fontWeight = parts[4].ToInteger(400);

            return new TextViewFont(absFontSize, fontName)
            {
                SizeUnitIsPt = fontSize > 0, // 0 is unknown
                FontWeight = MapFontWeight(fontWeight == 0 || fontWeight % 100 != 0 ? 400 : fontWeight),
                IsItalic = parts[5].ToBoolean(),
                IsUnderlined = parts[6].ToBoolean(),
                IsStrikeout = parts[7].ToBoolean(),
            };
        }

        return Invalid;
    }

    private TextViewFont(double fontSize, string fontName)
    {
        FontSize = fontSize;
        FontFamily = new FontFamily(fontName);
    }

    public double FontSize { get; private set; }
    public bool SizeUnitIsPt { get; private set; }
    public FontWeight FontWeight { get; private set; }
    public bool IsItalic { get; private set; }
    public bool IsUnderlined { get; private set; }
    public bool IsStrikeout { get; private set; }
    public FontFamily FontFamily { get; private set; }

    /// <summary>
    /// Accepts only multiples of 100 from 100 upward and throws through Contract.Argument for any
    /// other value. Only 700 maps to Bold; every other accepted weight maps to Normal.
    /// </summary>
    private static FontWeight MapFontWeight(int fontWeight)
    {
        Contract.Argument(fontWeight >= 100, nameof(fontWeight), "fontWeight must be >= 100 and <= 900");
        Contract.Argument(fontWeight % 100 == 0, nameof(fontWeight), "fontWeight must be multiples of hundreds");

        switch (fontWeight)
        {
            case 400:
                return FontWeights.Normal;
            case 700:
                return FontWeights.Bold;
            default:
                return FontWeights.Normal;
        }
    }

    public override string ToString()
    {
        // Writes the OpenType weight at index 4 and the three flags as 0 or 1 at the positions
        // Parse reads, with the face name in quotes. The size is written without a sign, so Parse
        // reads it back as a point size.
        return string.Format(@"{0},0,0,0,{1},{2},{3},{4},1,4,0,2,2,""{5}""",
            FontSize, FontWeight.ToOpenTypeWeight(),
            Convert.ToInt32(IsItalic), Convert.ToInt32(IsUnderlined), Convert.ToInt32(IsStrikeout), FontFamily.Source);
    } 
}
