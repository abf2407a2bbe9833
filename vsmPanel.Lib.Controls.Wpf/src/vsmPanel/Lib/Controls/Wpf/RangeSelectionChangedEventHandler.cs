/*
 * Declares the handler signature for range selection change events.
 */
namespace vsmPanel.Lib.Controls.Wpf
{
	public delegate void RangeSelectionChangedEventHandler(object sender, RangeSelectionChangedEventArgs e);
}
