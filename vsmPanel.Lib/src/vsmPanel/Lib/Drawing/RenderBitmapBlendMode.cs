namespace vsmPanel.Lib.Drawing;

/// <summary>
/// None overwrites the destination pixels; the alpha modes blend using the source alpha, and
/// Anded keeps the bits set in both pixels.
/// </summary>
public enum RenderBitmapBlendMode
{
    None = 0,

    AlphaBlend = 1,

    AlphaComposite = 2,

    Anded = 3
}
