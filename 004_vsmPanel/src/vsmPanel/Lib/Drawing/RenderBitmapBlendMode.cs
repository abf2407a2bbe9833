namespace vsmPanel.Lib.Drawing;

/// <summary>
/// Copy overwrites the destination pixels; the alpha modes blend using the source alpha.
/// </summary>
public enum RenderBitmapBlendMode
{
    Copy = 0,

    AlphaBlend = 1,

    AlphaComposite = 2
}
