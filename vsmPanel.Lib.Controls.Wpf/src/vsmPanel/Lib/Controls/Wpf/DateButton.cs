using System.Windows.Controls;

namespace vsmPanel.Lib.Controls.Wpf;

/// <summary>
/// The button that stands for one date of a calendar; a drag started on it is held in DragData
/// with this button as Parent. It keeps the plain Button style.
/// </summary>
public class DateButton : Button
{
}
