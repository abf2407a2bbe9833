/*
 * Routed event data holding the new and old selected-date sets as observable collections, left
 * null until whoever raises the event assigns them.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace vsmPanel.Lib.Controls.Wpf;

public class SelectedDatesChangedEventArgs :
    RoutedEventArgs
{
    public SelectedDatesChangedEventArgs(RoutedEvent routedEvent) : base(routedEvent)
    {
    }

    public ObservableCollection<DateTime> NewDates { get; set; }

    public ObservableCollection<DateTime> OldDates { get; set; }
}
