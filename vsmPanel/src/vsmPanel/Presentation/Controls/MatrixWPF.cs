/*
 * Holds two enums; MixedMode lists None last, so Deactivated is its default.
 */
using System.Windows.Controls;

namespace vsmPanel.Presentation.Controls
{
    public enum MixedMode
    {
        Deactivated,
        Activated,
        None
    }

    public enum ScrollDimension
    {
        None,
        Horizontal,
        Vertical
    }
}
