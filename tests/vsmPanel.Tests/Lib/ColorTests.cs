/*
 * Exercises ColorArgb: its hyphenated hex text, its four-byte memory layout, conversion to and
 * from HSV and HSL, and two ways of laying one colour over another. The HSV and HSL tests convert
 * there and back and require the same bytes.
 */
using vsmPanel.Lib.Drawing;
using Xunit;

namespace vsmPanel.Tests.Lib;

public class ColorTests
{
    [Theory]
    [InlineData("FF-80-00-00", 0xFF, 0x80, 0x00, 0x00)]
    [InlineData("00-12-AB-CD", 0x00, 0x12, 0xAB, 0xCD)]
    public void ParseAndFormatRoundTrip(string text, int a, int r, int g, int b)
    {
        // Four hyphenated hex parts read as alpha, red, green, blue.
        var color = ColorArgb.Parse(text);

        Assert.Equal(ColorArgb.FromArgb((byte)a, (byte)r, (byte)g, (byte)b), color);
        // ToString(true) writes the alpha part, and the default ToString gives text that Parse
        // reads back.
        Assert.Equal(text, color.ToString(true));
        Assert.Equal(color, ColorArgb.Parse(color.ToString()));
    }

    [Fact]
    public void ParseWithoutAlphaIsOpaque_AndOtherFormsAreRejected()
    {
        Assert.Equal(ColorArgb.FromRgb(0x80, 0x00, 0x40), ColorArgb.Parse("80-00-40"));
        Assert.Equal("80-00-40", ColorArgb.FromRgb(0x80, 0x00, 0x40).ToString(false));
        // Only the hyphenated form parses; a leading # with packed digits throws FormatException.
        Assert.Throws<FormatException>(() => ColorArgb.Parse("#FF800000"));
    }

    [Fact]
    public unsafe void MemoryLayoutIsBgra32()
    {
        var color = ColorArgb.FromArgb(0x11, 0x22, 0x33, 0x44);
        // Reads the struct's bytes in place: blue comes first and alpha last. Argb packs alpha
        // into the top byte, and Rgb leaves it out.
        byte* bytes = (byte*)&color;

        Assert.Equal(4, sizeof(ColorArgb));
        Assert.Equal(new byte[] { 0x44, 0x33, 0x22, 0x11 }, new[] { bytes[0], bytes[1], bytes[2], bytes[3] });
        Assert.Equal(0x11223344, color.Argb);
        Assert.Equal(0x223344, color.Rgb);
    }

    [Theory]
    [InlineData(255, 0, 0, 0.0)]
    [InlineData(0, 128, 0, 120.0)]
    [InlineData(30, 60, 200, 229.4)]
    [InlineData(200, 180, 90, 49.1)]
    [InlineData(128, 128, 128, 0.0)]
    public void HsvRoundTrip(int r, int g, int b, double hue)
    {
        var color = ColorArgb.FromRgb((byte)r, (byte)g, (byte)b);
        var hsv = ColorHsv.FromRgb(color);

        // Hue is compared to one decimal. For (30, 60, 200) blue is largest, so hue = 60 × (4 +
        // (30 − 60) / (200 − 30)) ≈ 229.4. Grey has no spread and gets 0.
        Assert.Equal(hue, hsv.Hue, 1);
        Assert.Equal(color, ColorArgb.FromHsv(hsv));
    }

    [Theory]
    [InlineData(255, 0, 0)]
    [InlineData(0, 128, 0)]
    [InlineData(30, 60, 200)]
    [InlineData(250, 240, 230)]
    [InlineData(128, 128, 128)]
    public void HslRoundTrip(int r, int g, int b)
    {
        var color = ColorArgb.FromRgb((byte)r, (byte)g, (byte)b);

        Assert.Equal(color, ColorArgb.FromHsl(ColorHsl.FromRgb(color)));
    }

    [Fact]
    public void HsvAddValueStaysWithinRange()
    {
        var hsv = ColorHsv.FromHsv(10.0, 0.5, 0.9);
        hsv.AddValue(0.3);
        hsv.AddSaturation(-0.8);

        // 0.9 + 0.3 is clamped down to 1.0, and 0.5 − 0.8 is clamped up to 0.0.
        Assert.Equal(1.0, hsv.Value);
        Assert.Equal(0.0, hsv.Saturation);
    }

    [Fact]
    public void AlphaCompositeCombinesBothAlphas()
    {
        // Half-transparent black over opaque white gives opaque mid grey.
        Assert.Equal(ColorArgb.FromArgb(255, 127, 127, 127),
            ColorArgb.AlphaComposite(ColorArgb.White, ColorArgb.FromArgb(128, 0, 0, 0)));

        // Two half-transparent layers: alpha 0.5 + 0.5 * 0.5 = 0.75, and the top colour weighs twice.
        var result = ColorArgb.AlphaComposite(ColorArgb.FromArgb(128, 0, 0, 255), ColorArgb.FromArgb(128, 255, 0, 0));
        Assert.Equal(ColorArgb.FromArgb(192, 170, 0, 85), result);

        // Nothing over nothing stays empty.
        Assert.Equal(ColorArgb.Empty, ColorArgb.AlphaComposite(ColorArgb.Empty, ColorArgb.Transparent));
    }

    [Fact]
    public void AlphaBlendKeepsDestinationAlpha()
    {
        var result = ColorArgb.AlphaBlend(ColorArgb.FromArgb(64, 0, 0, 0), ColorArgb.FromArgb(128, 255, 255, 255));

        // The first argument is the destination, and its alpha 64 is kept. White at source alpha
        // 128/255 over black gives 255 × 128/255 = 128 in each channel.
        Assert.Equal(ColorArgb.FromArgb(64, 128, 128, 128), result);
    }
}
