namespace vsmPanel.Lib.Drawing;

/// <summary>
/// Wraps pixels at a raw address; the constructor leaves all buffer handling to Init.
/// </summary>
internal class PtrRenderBitmap : RenderBitmap {
    /// <summary>
    /// Creates an instance of the RenderBitmap.
    /// </summary>
    public PtrRenderBitmap(nint bits, int pixelWidth, int pixelHeight)
    {
        Init(bits, pixelWidth, pixelHeight);
    }
}
