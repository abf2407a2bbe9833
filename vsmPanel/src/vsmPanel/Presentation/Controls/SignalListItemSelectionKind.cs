/*
 * Selection kinds for signal list items; None, value zero, is the default.
 */
namespace vsmPanel.Presentation.Controls
{
    public enum SignalListItemSelectionKind
    {
        None,
        SelectedTarget,
        SelectedSource,
        ConnectedSource
    }
}
