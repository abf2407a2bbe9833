/*
 * Lets the user decide which dates of a scheduled series a change, creation or deletion applies
 * to, working on a clone of the edited event that is also the DataContext. Window_Loaded
 * configures the controls according to OpenAction, fills the calendar with the series dates and
 * starts a one-second timer whose ticks move the clone's first occurrence to each chosen date and
 * check it for resource-calendar collisions. Date selection handling gives each picked day the
 * time of day of the event's begin. OpenAction and ExtendToSeries must be set after construction
 * and before the window loads; callers read SelectedDates and EventSelection once the dialog
 * closes.
 */
#pragma warning disable VSMACCESS

using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using vsmPanel.Core;
using vsmPanel.Data;
using vsmPanel.Properties;

namespace vsmPanel.Presentation.Dialogs;

/// <summary>
/// Interaction logic for ResourceCalendarSeriesDialog.xaml
/// </summary>
public partial class ResourceCalendarSeriesDialog : Window
{
    /// <summary>
    /// The collision check repeatedly rewrites Begin on this object's first occurrence; it is the
    /// Clone result, not the event passed in.
    /// </summary>
    private ScheduledEvent _editedEvent;

    public ResourceCalendarSeriesDialog(ScheduledSeries scheduledSeries, ScheduledEvent editedEvent)
    {
        Series = scheduledSeries;
        DataContext = _editedEvent = (ScheduledEvent)editedEvent.Clone();
        InitializeComponent();

        // Left-button presses anywhere on the window also reach okButton_Click, which checks those
        // whose source is the calendar against the OK button's bounds.
        MouseLeftButtonDown += okButton_Click;
        selDatesList.MouseDoubleClick += selDatesList_MouseDoubleClick;
    }

    public ScheduledSeries Series { get; private set; }

    /// <summary>
    /// Null until UpdateCalendar or okButton_Click has run.
    /// </summary>
    public IEnumerable<DateTime> SelectedDates => _selectedDates;

    public SeriesEventSelection EventSelection { get; private set; }

    public OpenMode OpenAction { get; set; }
    /// <summary>
    /// Write-only. Passing true disables both single and all choices and checks the selection
    /// option, leaving only chosen dates available; false re-enables them.
    /// </summary>
    public bool ExtendToSeries { set { if (value) { rbSingle.IsEnabled = rbAll.IsEnabled = false; rbSelection.IsChecked = true; } else rbSingle.IsEnabled = rbAll.IsEnabled = true; } }


    private List<DateTime> _selectedDates;

    /// <summary>
    /// Begin of the first occurrence, set in Window_Loaded; its time of day is given to every day
    /// picked at midnight.
    /// </summary>
    private DateTime _beginTime;

    void UpdateCalendar()
    {
        // The series keys are copied before they are added to the calendar, so this list keeps the
        // series dates even if the selection handler alters the calendar entries.
        _selectedDates = new List<DateTime>(Series.Keys);
        foreach (DateTime date in Series.Keys)
        {
            selDates.SelectedDates.Add(date);
        }
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // With no occurrences nothing is set up, not even the timer, whose tick reads the first
        // occurrence.
        if (!_editedEvent.Occurrences.Any()) return;

        _beginTime = _editedEvent.Occurrences.First().Begin;
        rbSingle.Content = Properties.Resources.SingleEventDateLabel + _beginTime.ToString(UserSettings.Instance.DateFormat);

        // Only Creation sets EventSelection here, to Chosen, with the begin date preselected;
        // Change and Deletion leave it at Single, the enum's zero value, until a radio button is
        // checked.
        switch (OpenAction)
        {
            case OpenMode.Change:
                eventRangeActionHint.Content = Properties.Resources.EventRangeChangeHint;
                rangeOptionGroup.Visibility = Visibility.Visible;
                break;

            case OpenMode.Creation:
                eventRangeActionHint.Content = Properties.Resources.EventRangeCreateHint;
                rangeOptionGroup.Visibility = Visibility.Collapsed;
                selDateGroup.Visibility = Visibility.Visible;
                selDates.SelectedDates.Add(_beginTime);
                EventSelection = SeriesEventSelection.Chosen;
                break;

            case OpenMode.Deletion:
                eventRangeActionHint.Content = Properties.Resources.EventRangeDeleteHint;
                rangeOptionGroup.Visibility = Visibility.Visible;
                break;
        }

        UpdateCalendar();

        // Re-checks collisions every second while the dialog is open; the Closed handler stops the
        // timer so ticks end with the window.
        DispatcherTimer timer = new();
        timer.Tick += timer_Tick;
        timer.Interval = new TimeSpan(0, 0, 1);
        timer.Start();
        Closed += (s, args) => timer.Stop();

    }

    private void okButton_Click(object sender, RoutedEventArgs e)
    {
        // Runs on every routed call, including plain window clicks, so the calendar selection is
        // captured even when the dialog stays open.
        _selectedDates = new List<DateTime>(selDates.SelectedDates);
        if ((e.Source == okButton))
        {
            DialogResult = true;
        }
        else if ((e.Source == selDates))
        {
            // The pointer position is taken relative to the OK button, so a rectangle at the
            // origin with the button's size tells whether the press landed on it.
            System.Windows.Point p = ((MouseButtonEventArgs)e).MouseDevice.GetPosition(okButton);
            Rect r = new(0, 0, okButton.ActualWidth, okButton.ActualHeight);

            if (r.Contains(p))
            {
                DialogResult = true;
            }
        }

    }

    private void timer_Tick(object sender, EventArgs e)
    {
        var occ = _editedEvent.Occurrences.First();
        var dates = selDates.SelectedDates.ToList();
        // With Single only the occurrence's current begin is checked; otherwise every selected
        // calendar entry is checked in turn, and the occurrence stays at the last date tried.
        if (EventSelection == SeriesEventSelection.Single)
        {
            dates = new List<DateTime>();
            dates.Add(occ.Begin);
        }
        foreach (DateTime date in dates)
        {
            // Duration is read before Begin changes and written back afterwards so the occurrence
            // keeps its length at each new date.
            TimeSpan duration = occ.Duration;
            occ.Begin = date;
            occ.Duration = duration;

            ScheduledEvent eventInCollision;
            HashSet<ulong> collisionChannels;
            DateTime collisionBegin;
            DateTime collisionEnd;
            bool isCollision = _editedEvent.HasResourceCalendarCollision(Kernel.Instance.Schedule, out eventInCollision, out collisionChannels, out collisionBegin, out collisionEnd);

            // Set per date, so the warning stays shown only if a collision is found; with no dates
            // to check its visibility is left as it was.
            collisionWarning.Visibility = isCollision ? Visibility.Visible : Visibility.Hidden;
            if (isCollision)
            {
                System.Text.StringBuilder buf = new();
                foreach (ulong ch in collisionChannels)
                {
                    SchedulingChannel channel = Kernel.Instance.Schedule.Channels[ch];
                    buf.Append(channel);
                    buf.Append(" ");
                }

                // The placeholders are out of argument order: channels first, then the other
                // event's name, the full collision begin and only the time of day of the end. The
                // loop stops at the first colliding date.
                collisionWarning.Text = string.Format("event collision on channels {1} for {0} at {2}-{3}", eventInCollision.Name, buf.ToString(), collisionBegin, collisionEnd.TimeOfDay);
                break;
            }
        }

    }

    private void rbSingle_Checked(object sender, RoutedEventArgs e)
    {
        EventSelection = SeriesEventSelection.Single;
    }

    private void rbAll_Checked(object sender, RoutedEventArgs e)
    {
        EventSelection = SeriesEventSelection.All;
    }

    private void rbSelection_Checked(object sender, RoutedEventArgs e)
    {
        EventSelection = SeriesEventSelection.Chosen;
    }

    /// <summary>
    /// Guards against re-entry, since the removals and additions below raise SelectedDatesChanged
    /// again.
    /// </summary>
    bool _whileDateSelectionChange = false;

    private void selDates_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_whileDateSelectionChange) return;
        _whileDateSelectionChange = true;

        HashSet<DateTime> addedDates = new();
        foreach (DateTime date in e.AddedItems)
        {
            addedDates.Add(date);
        }
        // Removes every selected entry whose day is exactly one of the added values. A click on
        // day D adds D at midnight, so here D at midnight is dropped, then re-added below with the
        // begin time, e.g. D at 14:30. Added values that already carry a time match no entry's
        // Date, so they stay as added.
        foreach (DateTime date in (from DateTime d in selDates.SelectedDates where addedDates.Contains(d.Date) select d).ToList())
        {
            selDates.SelectedDates.Remove(date);
        }

        // forces the default begin time on calendar day events
        foreach (DateTime date in e.AddedItems)
        {
            if (date.TimeOfDay == new TimeSpan())
                selDates.SelectedDates.Add(date + _beginTime.TimeOfDay);
        }

        _whileDateSelectionChange = false;
    }

    private void selDatesList_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        var selectedItems = selDatesList.SelectedItems;
        if (selectedItems.Count == 0)
            return;

        // Double-clicking the list removes only its first selected date from the calendar
        // selection.
        selDates.SelectedDates.Remove((DateTime)selectedItems[0]);
    }

    /// <summary>
    /// Which occurrences the action covers; Single is the default value.
    /// </summary>
    public enum SeriesEventSelection
    {
        Single,
        All,
        Chosen
    }


    /// <summary>
    /// Read only by Window_Loaded to pick the hint text and which option groups appear.
    /// </summary>
    public enum OpenMode
    {
        Change,
        Creation,
        Deletion
    }
}
