/*
 * Routed event data carrying the new and the previous DateTime of a single-date selection change.
 */
using System;
using System.Windows;

namespace vsmPanel.Lib.Controls.Wpf;

public class SelectedDateChangedEventArgs :
    RoutedEventArgs
{
    public SelectedDateChangedEventArgs(RoutedEvent routedEvent) : base(routedEvent)
    {
    }

    public DateTime NewDate { get; set; }
    public DateTime OldDate { get; set; }
}
