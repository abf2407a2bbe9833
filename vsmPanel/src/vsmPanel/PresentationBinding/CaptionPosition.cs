/*
 * Places a caption above or to the left; Top is default.
 */
namespace vsmPanel.PresentationBinding
{
    public enum CaptionPosition
    {
        Top,
        Left
    }
}
