/*
 * A modal picker that returns a date and time, or an event search token instead, through three
 * dependency properties the caller reads after the dialog closes. On load, the shortcut labels and
 * the time picker are set from the current clock and focus goes to the search box. Typing a token
 * disables the calendar panel. OK builds SelectedDateTime from the calendar date and the time
 * picker value. TimeIsNow is set only by the Now shortcut and cleared by any later calendar or
 * time change.
 */
namespace vsmPanel.Presentation.Dialogs
{
using System;
using System.Windows;
using System.Windows.Input;
using vsmPanel.Lib;
using vsmPanel.Lib.Extensions;

public partial class DateTimePickerDialog : Window
{
    /// <summary>
    /// The default DateTime.Now is evaluated once, when the static metadata is created, so it is
    /// the time the type was first initialized, not the time this dialog opened.
    /// </summary>
    public static readonly DependencyProperty SelectedDateTimeProperty =
        DependencyProperty.Register("SelectedDateTime", typeof(DateTime), typeof(DateTimePickerDialog),
            new FrameworkPropertyMetadata(DateTime.Now));

    public static readonly DependencyProperty EventSearchTokenProperty =
        DependencyProperty.Register("EventSearchToken", typeof(string), typeof(DateTimePickerDialog));

    /// <summary>
    /// Starts false, so the caller sees true only if Now was the last time choice made.
    /// </summary>
    public static readonly DependencyProperty TimeIsNowProperty =
        DependencyProperty.Register("TimeIsNow", typeof(bool), typeof(DateTimePickerDialog), new PropertyMetadata(false));

    public DateTimePickerDialog()
    {
        InitializeComponent();
        Loaded += DateTimePickerDialog_Loaded;
    }

    public DateTime SelectedDateTime
    {
        get
        {
            return (DateTime)GetValue(SelectedDateTimeProperty);
        }
        set
        {
            SetValue(SelectedDateTimeProperty, value);
        }
    }

    public string EventSearchToken
    {
        get
        {
            return (string)GetValue(EventSearchTokenProperty);
        }
        set
        {
            SetValue(EventSearchTokenProperty, value);
        }
    }

    public bool TimeIsNow
    {
        get
        {
            return (bool)GetValue(TimeIsNowProperty);
        }
        set
        {
            SetValue(TimeIsNowProperty, value);
        }
    }

    private void DateTimePickerDialog_Loaded(object sender, RoutedEventArgs e)
    {
        // The labels are captured once at load and are not refreshed while the dialog stays open.
        todayLinkButton.Content = "Today: " + DateTime.Today.ToShortDateString();
        nowLinkButton.Content = "Now: " + DateTime.Now.ToShortTimeString();
        timePicker.Value = DateTime.Now;
        Keyboard.Focus(eventSearchTokenTextBox);
    }

    private void eventSearchTokenTextBox_KeyUp(object sender, KeyEventArgs e)
    {
        // The calendar panel is disabled while IsVisible reports true for the token text, and
        // re-enabled otherwise; the inner checks skip the write when the state already matches.
        if (eventSearchTokenTextBox.Text.IsVisible())
        {
            if (calendarStackPanel.IsEnabled)
            {
                calendarStackPanel.IsEnabled = false;
            }
        }
        else
        {
            if (!calendarStackPanel.IsEnabled)
            {
                calendarStackPanel.IsEnabled = true;
            }
        }
    }

    private void nowLinkButton_Click(object sender, RoutedEventArgs e)
    {
        timePicker.Value = DateTime.Now;
        // The flag is set after the value, so it survives even if the picker's ValueChanged
        // handler, which clears it, runs synchronously during the assignment.
        TimeIsNow = true;
    }

    private void todayLinkButton_Click(object sender, RoutedEventArgs e)
    {
        // DisplayDate is set as well so the calendar also scrolls to the current month, not just
        // marks the day.
        calendar.SelectedDate = DateTime.Now;
        calendar.DisplayDate = DateTime.Now;
    }

    private void cancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private void okButton_Click(object sender, RoutedEventArgs e)
    {
        // With no date selected, SelectedDateTime keeps its previous or default value, yet the
        // dialog still reports success.
        if (calendar.SelectedDate.HasValue)
            SelectedDateTime = Lib.Tools.CombineDateAndTime(calendar.SelectedDate.Value, timePicker.Value);
        DialogResult = true;
    }

    private void calendar_SelectedDatesChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        TimeIsNow = false;
    }

    private void timePicker_ValueChanged(object sender, Lib.Controls.Wpf.TimePicker.ValueChangedRoutedEventArgs e)
    {
        TimeIsNow = false;
    }
}
}
