/*
 * Runs a WPF dialog for creating or editing a scheduled event on a resource calendar. The dialog
 * binds to EventBindingProxy, which sorts the given channels into TV channels and resources,
 * exposes the event's fields as notifying properties and writes edits into the object returned by
 * Clone. On OK or New Series, the validation state is checked, the selected channels are written
 * back into the event and the dialog closes with a true result, after which the caller reads
 * ResultEvent. While the window is open, a one-second timer rechecks the event against
 * Kernel.Instance.Schedule and shows or hides a collision warning. The converters and validation
 * rules after the dialog class are used by its bindings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using vsmPanel.Core;
using vsmPanel.Data;
using vsmPanel.Lib.Extensions;
using vsmPanel.Properties;

namespace vsmPanel.Presentation.Dialogs
{
    public partial class ResourceCalendarEventDialog : Window
    {
        #region SubClasses
        /// <summary>
        /// One list entry with a checked flag; ToString gives "* name" when selected and " name"
        /// otherwise, the blank first field keeping the space.
        /// </summary>
        class SelectableChannel
        {
            public SchedulingChannel Channel { get; set; }
            public string Name { get { return Channel.ExternalIdentifier; } }
            public bool IsSelected { get; set; }
            public override string ToString() { return string.Format("{0} {1}", IsSelected ? "*" : "", Name); }
        }

        class EventBindingProxy : INotifyPropertyChanged
        {
            /// <summary>
            /// Edits go to the object returned by Clone, and ResultEvent hands that object back.
            /// Each channel lands in exactly one list: channels with a visible Nick go to
            /// TvChannels, and the rest go to Resources. Both lists start with the event's current
            /// channel membership.
            /// </summary>
            public EventBindingProxy(ScheduledEvent oEvent, IEnumerable<SchedulingChannel> channels)
            {
                Event = (ScheduledEvent)oEvent.Clone();
                AllChannels = channels;
                TvChannels = new List<SelectableChannel>();
                Resources = new List<SelectableChannel>();

                foreach (var channel in AllChannels)
                {
                    if (channel.Nick.IsVisible())
                    {
                        var selectable = new SelectableChannel
                        {
                            Channel = channel,
                            IsSelected = Event.Channels.Contains(channel)
                        };

                        TvChannels.Add(selectable);

                        // PrimaryChannel can only be matched among TvChannels, so it stays null
                        // when the event's primary channel is one with no visible Nick.
                        if (Event.PrimaryChannel == channel)
                            PrimaryChannel = selectable;
                    }
                    else
                    {
                        var selectable = new SelectableChannel
                        {
                            Channel = channel,
                            IsSelected = Event.Channels.Contains(channel)
                        };

                        Resources.Add(selectable);
                    }
                }

                // A priority of 0 is replaced with 4, so a new event opens with priority 4 shown.
                if (Event.AutomationPriority == 0)
                    Event.AutomationPriority = 4;
            }

            public ScheduledEvent Event { get; private set; }
            public IEnumerable<SchedulingChannel> AllChannels { get; private set; }
            public List<SelectableChannel> TvChannels { get; set; }
            public List<SelectableChannel> Resources { get; set; }
            public SelectableChannel PrimaryChannel { get; set; }

            #region Event Properties
            public string Title
            {
                get
                {
                    var key = Event.Name;
                    
                    // For an unnamed event the title shows the NewEventName placeholder, and
                    // IsEventNameValid rejects that same text, so the user has to type a real name
                    // before OK succeeds.
                    if (!key.IsVisible())
                        return Properties.Resources.NewEventName;

                    return key;
                }
                set
                {
                    Event.Name = value;
                    OnPropertyChanged("Title");
                }
            }

            public bool BelongsToSeries
            {
                get { return Event.SeriesIdentifier.IsVisible(); }
            }

            public ScheduledSeries Series
            {
                // Returns null rather than calling FindOrCreateSeries when the event has no series
                // identifier.
                get { if (BelongsToSeries) return Event.FindOrCreateSeries(); else return null; }
            }

            public DateTime Begin
            {
                get
                {
                    return Event.Occurrences.First().Begin;
                }
                // Moving Begin keeps the length: an occurrence from 10:00 to 11:00 given Begin
                // 12:00 ends at 13:00. End is raised too because it changed.
                set
                {
                    var occurrence = Event.Occurrences.First();
                    var ts = occurrence.Duration;
                    occurrence.Begin = value;
                    occurrence.End = value + ts;
                    OnPropertyChanged("Begin");
                    OnPropertyChanged("End");
                }
            }

            public TimeSpan Duration
            {
                get
                {
                    return Event.Occurrences.First().Duration;
                }
                set
                {
                    // Only the first occurrence is edited; End is raised as well so the bound end
                    // control picks up the new value.
                    Event.Occurrences.First().Duration = value;
                    OnPropertyChanged("Duration");
                    OnPropertyChanged("End");
                }
            }

            public DateTime End
            {
                get
                {
                    return Event.Occurrences.First().End;
                }
                set
                {
                    // Raising Duration after setting End keeps the duration control in step with
                    // the edited end time.
                    Event.Occurrences.First().End = value;
                    OnPropertyChanged("End");
                    OnPropertyChanged("Duration");
                }
            }

            public TimeSpan Preroll
            {
                get { return Event.Preroll; }
                set
                {
                    Event.Preroll = value;
                    OnPropertyChanged("Preroll");
                }
            }


            public TimeSpan Postroll
            {
                get { return Event.Postroll; }
                set
                {
                    Event.Postroll = value;
                    OnPropertyChanged("Postroll");
                }
            }

            /// <summary>
            /// Computed with no change notification of its own, so bindings read it only when they
            /// are evaluated.
            /// </summary>
            public bool HasPrePostRoll
            {
                get
                {
                    return Preroll != TimeSpan.Zero || Postroll != TimeSpan.Zero;
                }
            }

            public int Priority
            {
                get { return Event.AutomationPriority; }
                set
                {
                    Event.AutomationPriority = value;
                    OnPropertyChanged("Priority");
                }
            }

            public bool IsAcknowledged
            {
                get
                {
                    return Event.IsAutomationAcknowledged;
                }
                set
                {
                    Event.IsAutomationAcknowledged = value;
                    OnPropertyChanged("IsAcknowledged");
                }
            }

            public bool IsLocked
            {
                get
                {
                    return Event.IsLocked;
                }
                set
                {
                    Event.IsLocked = value;
                    OnPropertyChanged("IsLocked");
                }
            }

            public bool IsManualEvent
            {
                get
                {
                    return string.IsNullOrEmpty(Event.AutomationIdentifier);
                }
            }
            #endregion

            #region Members
            /// <summary>
            /// Links the event to the series from FindOrCreateSeries by storing that series' Id as
            /// SeriesIdentifier.
            /// </summary>
            public void SetSeries()
            {
                var series = Event.FindOrCreateSeries();

                Event.SeriesIdentifier = series.Id;
            }

            /// <summary>
            /// Builds the Rsn list with the primary channel first, followed by each selected entry
            /// in Resources. Selections in TvChannels other than the primary are not included.
            /// </summary>
            public void UpdateChannels()
            {
                var channels = new List<ulong>();

                channels.Add(PrimaryChannel.Channel.Rsn);

                foreach (var c in Resources)
                {
                    if (c.IsSelected)
                        channels.Add(c.Channel.Rsn);
                }

                Event.SetChannels(channels); 
            }

            /// <summary>
            /// Returns true when Resources is empty or none of its entries is selected; stops at
            /// the first selected entry.
            /// </summary>
            public bool IsNoChannelSelected()
            {
                var result = true;

                foreach (var c in Resources)
                {
                    if (c.IsSelected)
                    {
                        result = false;
                        break;
                    }
                }

                return result;
            }
            #endregion

            #region INotifyPropertyChanged implementation
            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged(string propertyName)
            {
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            #endregion
        }
        #endregion

        EventBindingProxy _proxy;
        bool _isReadOnly;
        
        /// <summary>
        /// The proxy must be the DataContext before InitializeComponent so the XAML bindings
        /// resolve against it when they are created.
        /// </summary>
        public ResourceCalendarEventDialog(ScheduledEvent scheduledEvent, IEnumerable<SchedulingChannel> channels)
        {
            _proxy = new EventBindingProxy(scheduledEvent, channels);
            DataContext = _proxy;

            InitializeComponent();
        }

        public ScheduledEvent ResultEvent { get { return _proxy.Event; } }

        /// <summary>
        /// Setting true disables the OK button; setting false leaves the button's current state
        /// unchanged.
        /// </summary>
        public bool IsReadOnly 
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;

                if (_isReadOnly)
                    okButton.IsEnabled = false;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Only events being created get the Create label and the New Series button; existing
            // events get the plain OK label and the button is hidden.
            if (_proxy.Event.CreationDisposition == CreationDisposition.Create)
            {
                okButton.Content = Properties.Resources.CreateNewEvent;
                newSeriesButton.Visibility = Visibility.Visible;
            }
            else
            {
                okButton.Content = Properties.Resources.DialogOK;
                newSeriesButton.Visibility = Visibility.Collapsed;
            }

            // The acknowledge and lock group is shown only when the event has an automation
            // identifier, which matches IsManualEvent being false.
            if (string.IsNullOrEmpty(_proxy.Event.AutomationIdentifier))
                eventStateGroup.Visibility = Visibility.Collapsed;
            else
                eventStateGroup.Visibility = Visibility.Visible;

            // Pushing the current values through the bindings runs their validation rules at once,
            // so a placeholder title or a missing channel is flagged before the user edits
            // anything.
            titleTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            channelSelect.GetBindingExpression(Selector.SelectedItemProperty).UpdateSource();

            titleTextBox.Focus();
            titleTextBox.SelectAll();

            beginDateTime.DateFormat = UserSettings.Instance.DateTimeFormat;

            endDateTime.DateFormat = UserSettings.Instance.TimeFormat;

            // Each roll span is shown as a time on today's date, so a 5-minute preroll becomes
            // today at 00:05.
            prerollTime.Value = DateTime.Today + prerollTime.TimeSpanValue;
            postrollTime.Value = DateTime.Today + postrollTime.TimeSpanValue;

            // The timer ticks on the UI thread every second, so collision checks use the latest
            // edits. Stopping it on Closed ends the ticks when the window closes.
            var durationTimer = new DispatcherTimer();
            durationTimer.Tick += new EventHandler(timer_Tick);
            durationTimer.Interval = new TimeSpan(0, 0, 1);            
            durationTimer.Start();
            Closed += (s, args) => durationTimer.Stop();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Refuses to close while any bound control reports a validation error or the title box
            // is empty. No message is shown, and the dialog stays open.
            if (Validation.GetHasError(titleTextBox) || Validation.GetHasError(durationTime) ||
                Validation.GetHasError(channelSelect) || string.IsNullOrEmpty(titleTextBox.Text))
            {
                return;
            }

            // Channel selections live only in the proxy lists until this call copies them into the
            // event.
            _proxy.UpdateChannels();

            DialogResult = true;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Checks the edited event against the live schedule; the out values give the first
            // colliding event, the shared channel ids and the overlap window.
            if (_proxy.Event.HasResourceCalendarCollision(Kernel.Instance.Schedule,
                out var collidingEvent,
                out HashSet<ulong> collidingChannels,
                out DateTime collisionBegin,
                out DateTime collisionEnd))
            {
                StringBuilder channels = new StringBuilder();

                foreach (var channelId in collidingChannels)
                {
                    var channel = Kernel.Instance.Schedule.Channels[channelId];

                    // Each channel is appended through its ToString, followed by a space, so the
                    // list ends with a space.
                    channels.Append(channel);
                    channels.Append(" ");
                }

                // Argument order differs from placeholder order: channels fill {1} and the event
                // name {0}. The overlap begin shows as a full date and time, while the end shows
                // only its time of day.
                collisionWarning.Text = string.Format("event collision on channels {1} for {0} at {2}-{3}", collidingEvent.Name, channels.ToString(), collisionBegin, collisionEnd.TimeOfDay);

                collisionWarning.Visibility = Visibility.Visible;
            }
            else
                collisionWarning.Visibility = Visibility.Hidden;
        }

        private void newSeriesButton_Click(object sender, RoutedEventArgs e)
        {
            // The same checks as okButton_Click, including the duration error.
            if (Validation.GetHasError(titleTextBox) || Validation.GetHasError(durationTime) || Validation.GetHasError(channelSelect) || string.IsNullOrEmpty(titleTextBox.Text))
            {
                return;
            }

            // The series is assigned before the channels are updated, so the returned event
            // carries both.
            _proxy.SetSeries();
            _proxy.UpdateChannels();

            DialogResult = true;
        }

        private void channelCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            // If nothing in Resources is selected after the uncheck, the sender box is checked
            // again.
            if (_proxy.IsNoChannelSelected())
            {
                CheckBox checkBox = sender as CheckBox;

                if (checkBox != null)
                    checkBox.IsChecked = true;
            }
        }

        /// <summary>
        /// Unchecking the pre/post roll option clears both spans through the controls, which makes
        /// HasPrePostRoll false.
        /// </summary>
        private void enablePrePostRoll_Unchecked(object sender, RoutedEventArgs e)
        {
            prerollTime.TimeSpanValue = TimeSpan.Zero;
            postrollTime.TimeSpanValue = TimeSpan.Zero;
        }
    }

    /// <summary>
    /// One-way converter for font weight: true gives Bold and false gives Normal. A value that is
    /// not a bool throws on the cast.
    /// </summary>
    public class BoolToFontWeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((bool)value) == true ? FontWeights.Bold : FontWeights.Normal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Returns true when the value is null, empty or not a string at all; reverse conversion is not
    /// supported.
    /// </summary>
    public class StringToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Accepts a title only if trimming leaves visible text and it is not the NewEventName
    /// placeholder.
    /// </summary>
    public class IsEventNameValid : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            string str = value as string;

            if (str != null && str.Trim().IsVisible() && str != Resources.NewEventName)
            {
                return ValidationResult.ValidResult;
            }

            return new ValidationResult(false, Resources.InvalidEventNameError);
        }
    }

    /// <summary>
    /// Valid only for a nonzero TimeSpan under a day: 23:59 passes, while 0 and exactly 24 hours
    /// fail because TotalHours 24 is not below 24. A value that is not a TimeSpan gives null and
    /// fails.
    /// </summary>
    public class IsDurationValid : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            TimeSpan? ts = value as TimeSpan?;

            if(ts != null && ts != TimeSpan.Zero && ts.Value.TotalHours < 24)
                return ValidationResult.ValidResult;

            return new ValidationResult(false, Resources.InvalidDuration);
        }
    }

    /// <summary>
    /// Fails only on a null selection; any selected object passes.
    /// </summary>
    public class IsChannelSelected : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            if (value == null)
            {
                return new ValidationResult(false, Resources.MissingChannel);
            }

            return ValidationResult.ValidResult;
        }
    }
}
