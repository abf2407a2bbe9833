/*
 * Carries the start and end of a date range as two settable values alongside a standard event.
 */
using System;

namespace vsmPanel.Lib.Controls.Wpf;

internal class DateRangeChangingEventArgs : EventArgs
{
    public DateRangeChangingEventArgs(DateTime start, DateTime end)
    {
        Start = start;
        End = end;
    }

    public DateTime Start { get; set; }

    public DateTime End { get; set; }
}
