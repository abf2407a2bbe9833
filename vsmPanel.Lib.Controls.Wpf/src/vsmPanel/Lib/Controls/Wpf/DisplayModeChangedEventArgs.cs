/*
 * Routed event data holding the new and the old DisplayType value of a mode switch.
 */
using System.Windows;

namespace vsmPanel.Lib.Controls.Wpf;

public class DisplayModeChangedEventArgs : RoutedEventArgs
{
    public DisplayModeChangedEventArgs(RoutedEvent routedEvent) : base(routedEvent)
    {
    }

    public DisplayType NewMode { get; set; }
    public DisplayType OldMode { get; set; }
}
