/*
 * Foreground and background are nullable ColorArgb values, so either may be absent.
 */
using vsmPanel.Lib.Drawing;

namespace vsmPanel.Presentation.Controls.GenericList.ViewModel
{
    public interface IGenericListColoredItem
    {
        ColorArgb? Foreground { get; set; }
        ColorArgb? Background { get; set; }
    }
}
