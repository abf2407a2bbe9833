/*
 * Tests RenderBitmap drawing on plain arrays. Create works on the given pixel array, so after
 * disposal the array shows what was drawn.
 */
using vsmPanel.Lib.Drawing;
using Xunit;

namespace vsmPanel.Tests.Lib;

public class RenderBitmapTests
{
    static readonly ColorArgb Red = ColorArgb.FromArgb(255, 255, 0, 0), Green = ColorArgb.FromArgb(255, 0, 255, 0), Blue = ColorArgb.FromArgb(255, 0, 0, 255);

    // One row only: filling or copying more rows goes through Kernel32, which is not here.
    [Fact]
    public void FillRectangleLeftOfTheBitmapPaintsNothing()
    {
        var pixels = new ColorArgb[3];
        // The rectangle spans x from −3 to −1, wholly left of column 0, so clipping leaves nothing
        // to paint.
        using (RenderBitmap bitmap = RenderBitmap.Create(pixels, 3, 1))
            bitmap.FillRectangle(-3, 0, -1, 0, Red);

        Assert.Equal(new ColorArgb[3], pixels);
    }

    [Fact]
    public void BlitClippedOnTheLeftCopiesTheVisiblePartOfTheSource()
    {
        var pixels = new[] { ColorArgb.White, ColorArgb.White, ColorArgb.White };
        // Blitting at x = −1 drops the source's first column. Green and Blue land in columns 0 and
        // 1, and column 2 keeps its white.
        using (RenderBitmap source = RenderBitmap.Create(new[] { Red, Green, Blue }, 3, 1))
        using (RenderBitmap bitmap = RenderBitmap.Create(pixels, 3, 1))
        using (bitmap.PushParameters(RenderBitmapBlendMode.Anded))
            bitmap.Blit(-1, 0, source);

        Assert.Equal(new[] { Green, Blue, ColorArgb.White }, pixels);
    }
}
