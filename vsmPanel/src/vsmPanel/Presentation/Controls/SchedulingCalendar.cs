/*
 * Shows a scheduling calendar for a set of channels in day, week or month layout and turns mouse
 * drags, menu commands and double-clicks into remote scheduling messages. SelectedDates drives
 * everything below it: its callback rebuilds Days, and each CalendarDay then gets the occurrences
 * of the selected channel wrapped in nodes sized by DipsPerHour. The zoom index picks both
 * DipsPerHour and the time-bar label step, and it is saved per page item. New, copied, edited and
 * extended events are not opened here directly. A request message is sent, and the edit dialog
 * opens only when the matching DialogOpen command refresh arrives while a flag set by that request
 * is still live. Load and unload attach and detach the adorner, the schedule events and the
 * viewport listener.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Automation.Peers;
using System.Windows.Documents;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using vsmPanel;
using vsmPanel.Base;
using vsmPanel.Core;
using vsmPanel.Data;
using vsmPanel.Dom;
using vsmPanel.Lib;
using vsmPanel.Lib.Extensions;
using vsmPanel.Lib.Collections.Extensions;
using vsmPanel.Lib.Controls.Wpf.Extensions;
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.Presentation.XamlHelpers;
using vsmPanel.Presentation.Panels;
using vsmPanel.Presentation.Dialogs;
using vsmPanel.Presentation.Controls;
using vsmPanel.Presentation.State;
using vsmPanel.Presentation.WindowsForms;
using vsmPanel.Remote;
using vsmPanel.Remote.Messages;

namespace vsmPanel.Presentation.Controls
{
    public partial class SchedulingCalendar : UserControl, INotifyPropertyChanged
    {
        #region Private Fields

        /// <summary>
        /// Shared schedule taken from the kernel once, in the constructor. It supplies channels,
        /// series and event lookups, and its Refresh and EventRemoved events trigger a rebuild of
        /// the node lists.
        /// </summary>
        private Schedule _schedule;
        /// <summary>
        /// Ticks call timer_Tick, which keeps the Now property and each day's timer state current.
        /// </summary>
        private PrecisionTimerTick _timer;
        /// <summary>
        /// Draws the drag rectangle and its time label. It is created in OnLoaded and removed in
        /// OnUnloaded, so it is null while the control is not loaded.
        /// </summary>
        private SchedulingCalendarAdorner _adorner;
        /// <summary>
        /// Holds a value from left mouse-down on a day panel until button-up or abort. The small
        /// rectangle around the press point is the threshold the pointer must leave before a drag
        /// starts.
        /// </summary>
        private Rect? _dragRect;
        private Point _dragBeginPosition;
        /// <summary>
        /// Both times are snapped to quarter hours. The new event spans from the earlier of the two
        /// to the later, so dragging upward works as well as downward.
        /// </summary>
        private DateTime _dragBeginTime, _dragTime;
        /// <summary>
        /// Becomes true once the threshold is crossed. While it is true, a day panel holds mouse
        /// capture and the adorner shows the rectangle.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// Obtained in OnLoaded and possibly null. Every dispatch goes through the null-conditional
        /// operator, and the menu commands that create messages also check it first.
        /// </summary>
        private PanelContext _panelContext;
        /// <summary>
        /// Set by SendEventDialogOpen. While it is true, the next DialogOpen refresh whose rsn
        /// resolves to an event opens the edit dialog. That refresh clears it, and so does
        /// timer_Tick once 10000 ticks of Time.TickCount have passed.
        /// </summary>
        private bool _isExpectingEditEvent = false;
        /// <summary>
        /// Set only by the extend menu item and cleared by copy, edit and the extend path of
        /// CommandDialogOpen_Refresh. It decides whether the answered request goes straight to the
        /// series dialog.
        /// </summary>
        private bool _extendToSeries = false;
        private int _expectingEditEventTicks = 0;
        /// <summary>
        /// Index into both Resolutions and minuteSteps, which have ten entries each. The zoom
        /// buttons keep it between 0 and 9, and 2 (60 DIPs per hour) is the default when no saved
        /// value exists.
        /// </summary>
        private int _zoomIndex;
        /// <summary>
        /// Rsn of the DomObject data context, used as the key for the saved zoom step. It stays 0
        /// until such a data context arrives.
        /// </summary>
        private ulong _pageItemRsn;
        /// <summary>
        /// The event node the context menu acts on. RebuildNodeLists resets it to null because the
        /// old node objects are replaced.
        /// </summary>
        private CalendarEventNode _selectedNode;
        private StringBuilder _warn;
        /// <summary>
        /// Cleared while code sets the channel selector itself, so
        /// channelsSelector_SelectionChanged does not react to that change.
        /// </summary>
        private bool _handleChannelSelectionChangedFlag = true;
        /// <summary>
        /// Cleared inside the ViewMode callback while it checks a radio button, so
        /// viewModeRadio_Checked does not set ViewMode again.
        /// </summary>
        private bool _handleViewModeChangedFlag = true;

        /// <summary>
        /// Vertical scale in DIPs per hour for each zoom step. It is paired index by index with
        /// minuteSteps.
        /// </summary>
        private static readonly int[] Resolutions = new[] { 30, 45, 60, 90, 120, 180, 240, 360, 480, 600 };
        /// <summary>
        /// Minutes between time-bar labels for each zoom step. At index 4, for example, 120 DIPs
        /// per hour with a 30-minute step places labels 120 * 30 / 60 = 60 DIPs apart.
        /// </summary>
        private static readonly int[] minuteSteps = new[] { 60, 60, 60, 30, 30, 30, 15, 15, 5, 5 };

        #endregion
        #region Public Instance Constructors

        public SchedulingCalendar()
        {
            // Named parts such as timeBar and channelsSelector must exist before the SelectedDates
            // assignment below, because its callback touches them.
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(this.OnLoaded);
            this.Unloaded += new RoutedEventHandler(this.OnUnloaded);

            // Assigning runs the SelectedDates callback, which sets the range text and CenterDate
            // and rebuilds the day list for today.
            this.SelectedDates = new[] { Time.Instance.Now.Date };

            _timer = new PrecisionTimerTick(this, new EventHandler(this.timer_Tick));

            _schedule = Kernel.Instance.Schedule;
            // OnLoaded removes and re-adds these same handlers, so the subscription made here
            // stays single.
            _schedule.Refresh += new EventHandler<EventArgs>(this.Schedule_Refresh);
            _schedule.EventRemoved += new EventHandler<Schedule.EventRemovedArgs>(this.Schedule_EventRemoved);

            this.DataContextChanged += new DependencyPropertyChangedEventHandler(this.OnDataContextChanged);
        }

        #endregion

        #region Public Dependency Properties

        /// <summary>
        /// The scale shared by the time bar, the scroll math and every event node. A change
        /// repaints the time bar and recomputes the half-hour scroll range, but node lists are
        /// rebuilt only by the callers that change it.
        /// </summary>
        public static readonly DependencyProperty DipsPerHourProperty = DependencyProperty.Register(
            "DipsPerHour",
            typeof(double),
            typeof(SchedulingCalendar),
            new FrameworkPropertyMetadata(60.0,
                (DependencyObject obj, DependencyPropertyChangedEventArgs e) =>
                {
                    SchedulingCalendar calendar = (SchedulingCalendar)obj;
                    calendar.timeBar.InvalidateVisual();
                    calendar.InitVerticalDaysScroll();
                },
                (DependencyObject obj, object value) => (double)value));

        public double DipsPerHour
        {
            get { return (double)GetValue(SchedulingCalendar.DipsPerHourProperty); }
            set { SetValue(SchedulingCalendar.DipsPerHourProperty, value); }
        }

        #endregion
        #region Public Instance Properties

        /// <summary>
        /// Setting it resolves the rsns into SchedulingChannel objects and rebuilds the days. Rsns
        /// unknown to the schedule are dropped.
        /// </summary>
        public static readonly DependencyProperty ChannelRsnsProperty = DependencyProperty.Register(
            "ChannelRsns",
            typeof(IEnumerable<ulong>),
            typeof(SchedulingCalendar),
            new FrameworkPropertyMetadata(null,
                new PropertyChangedCallback(SchedulingCalendar.ChannelRsnsPropertyChanged)));

        public IEnumerable<ulong> ChannelRsns
        {
            get { return (IEnumerable<ulong>)GetValue(SchedulingCalendar.ChannelRsnsProperty); }
            set { SetValue(SchedulingCalendar.ChannelRsnsProperty, value); }
        }

        /// <summary>
        /// After resolving the channels, the callback selects the first selector item when nothing
        /// is selected. It does so with the selection flag off, so the selector handler does not
        /// also run, and then rebuilds the days and their nodes.
        /// </summary>
        private static void ChannelRsnsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            SchedulingCalendar calendar = (SchedulingCalendar)obj;
            calendar.Channels = calendar.GetChannelList();

            if (calendar.channelsSelector.SelectedIndex == -1 && calendar.channelsSelector.Items.Count > 0)
            {
                calendar._handleChannelSelectionChangedFlag = false;
                calendar.channelsSelector.SelectedIndex = 0;
                calendar._handleChannelSelectionChangedFlag = true;
            }

            calendar.RebuildDayList();
            // Channels is a dependency property already, and this also raises the change through
            // INotifyPropertyChanged for listeners bound that way.
            calendar.OnPropertyChanged("Channels");
        }

        private static readonly DependencyPropertyKey ChannelsPropertyKey = DependencyProperty.RegisterReadOnly(
            "Channels",
            typeof(IEnumerable<SchedulingChannel>),
            typeof(SchedulingCalendar),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty ChannelsProperty = ChannelsPropertyKey.DependencyProperty;

        public IEnumerable<SchedulingChannel> Channels
        {
            get { return (IEnumerable<SchedulingChannel>)GetValue(SchedulingCalendar.ChannelsProperty); }
            private set { SetValue(SchedulingCalendar.ChannelsPropertyKey, value); }
        }
        #endregion
        #region Internal Dependency Properties

        /// <summary>
        /// One CalendarDay per selected date. Only RebuildDayList sets it, so it always follows
        /// SelectedDates.
        /// </summary>
        private static readonly DependencyPropertyKey DaysPropertyKey = DependencyProperty.RegisterReadOnly(
            "Days",
            typeof(IEnumerable<CalendarDay>),
            typeof(SchedulingCalendar),
            new FrameworkPropertyMetadata(null));

        internal static readonly DependencyProperty DaysProperty = DaysPropertyKey.DependencyProperty;

        internal IEnumerable<CalendarDay> Days
        {
            get { return (IEnumerable<CalendarDay>)GetValue(SchedulingCalendar.DaysProperty); }
            private set { SetValue(SchedulingCalendar.DaysPropertyKey, value); }
        }

        #endregion
        #region Internal Instance Properties

        /// <summary>
        /// The callback converts the current selection to the new layout, starting from the first
        /// selected date. When leaving month view it uses the first of CenterDate's month instead,
        /// because the month grid starts before the month. A grid beginning in late February would
        /// otherwise switch to a February week or day.
        /// </summary>
        internal static readonly DependencyProperty ViewModeProperty = DependencyProperty.Register(
            "ViewMode",
            typeof(CalendarViewMode),
            typeof(SchedulingCalendar),
            new FrameworkPropertyMetadata(CalendarViewMode.Day,
                (DependencyObject obj, DependencyPropertyChangedEventArgs e) =>
                {
                    SchedulingCalendar calendar = (SchedulingCalendar)obj;
                    var dates = calendar.SelectedDates;

                    calendar._handleViewModeChangedFlag = false;
                    // With no selected dates nothing changes, including the radio buttons and
                    // scroll bars.
                    if (dates != null && dates.Any())
                    {
                        var date = dates.First();
                        if ((CalendarViewMode)e.OldValue == CalendarViewMode.Month)
                        {
                            var centerDate = calendar.CenterDate;
                            date = new DateTime(centerDate.Year, centerDate.Month, 1);
                        }

                        switch ((CalendarViewMode)e.NewValue)
                        {
                            case CalendarViewMode.Day:
                                calendar.SelectedDates = date.ToEnumerable();
                                calendar.dayViewModeRadio.IsChecked = true;
                                // Day and week views hide the viewer's own scroll bar and scroll
                                // through verticalDaysScroll in half-hour units instead.
                                calendar.daysScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                                calendar.verticalDaysScroll.ClearValue(UIElement.VisibilityProperty);
                                calendar.timeBar.ClearValue(UIElement.VisibilityProperty);
                                calendar.UpdateScrollPosition();
                                break;
                            case CalendarViewMode.Week:
                                calendar.SelectWeek(date);
                                calendar.weekViewModeRadio.IsChecked = true;
                                calendar.daysScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                                calendar.verticalDaysScroll.ClearValue(UIElement.VisibilityProperty);
                                calendar.timeBar.ClearValue(UIElement.VisibilityProperty);
                                calendar.UpdateScrollPosition();
                                break;
                            case CalendarViewMode.Month:
                                calendar.SelectMonth(date);
                                calendar.monthViewModeRadio.IsChecked = true;
                                // Month view shows whole days without a time axis, so the separate
                                // scroll bar and the time bar are collapsed.
                                calendar.daysScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                                calendar.verticalDaysScroll.Visibility = Visibility.Collapsed;
                                calendar.timeBar.Visibility = Visibility.Collapsed;
                                break;
                        }
                    }
                    calendar._handleViewModeChangedFlag = true;
                }));

        internal CalendarViewMode ViewMode
        {
            get { return (CalendarViewMode)GetValue(SchedulingCalendar.ViewModeProperty); }
            set { SetValue(SchedulingCalendar.ViewModeProperty, value); }
        }

        /// <summary>
        /// The callback derives the range text and CenterDate, pushes the range to the small
        /// calendar and rebuilds the days. CenterDate is the element at index Count / 2, which is
        /// index 3 of a week and index 21 of a 42-day month grid. Since the grid starts at most 6
        /// days before the 1st, index 21 always falls inside the target month.
        /// </summary>
        public static readonly DependencyProperty SelectedDatesProperty = DependencyProperty.Register(
            "SelectedDates",
            typeof(IEnumerable<DateTime>),
            typeof(SchedulingCalendar),
            new FrameworkPropertyMetadata(null,
                (DependencyObject obj, DependencyPropertyChangedEventArgs e) =>
                {
                    SchedulingCalendar calendar = (SchedulingCalendar)obj;
                    IEnumerable<DateTime> dates = (IEnumerable<DateTime>)e.NewValue;

                    string rangeText = null;
                    if (dates != null && dates.Any())
                    {
                        var converter = new DateTimeToDateStringConverter();
                        var centerDate = dates.Skip(dates.Count() / 2).First();

                        if (dates.HasMultiple())
                        {
                            // Month view names the month of CenterDate, because the first and last
                            // grid dates usually belong to the neighbouring months.
                            rangeText = calendar.ViewMode == CalendarViewMode.Month
                                ? CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(centerDate.Month) + " " + centerDate.Year.ToString()
                                : String.Format("{0} - {1}", converter.Convert(dates.First(), null), converter.Convert(dates.Last(), null));
                        }
                        else
                        {
                            rangeText = converter.Convert(dates.First(), null);
                        }

                        calendar.CenterDate = centerDate;
                        calendar.calendar.SelectRange(dates.First(), dates.Last(), true);
                    }
                    else
                    {
                        // An empty or null selection leaves CenterDate at MinValue, and rangeText
                        // stays null, which clears the text.
                        calendar.CenterDate = DateTime.MinValue;
                    }

                    calendar.rangeText.Text = rangeText;
                    calendar.timeBar.InvalidateVisual();
                    calendar.RebuildDayList();
                },
                (DependencyObject obj, object value) =>
                {
                    // The coerce step strips times so every stored date is a midnight. Null passes
                    // through unchanged.
                    var dates = value as IEnumerable<DateTime>;
                    if (dates != null)
                    {
                        var list = dates as IList<DateTime>;
                        // Writable lists and arrays are truncated in place, so the caller's array
                        // ends up holding the coerced values. Arrays need the separate check
                        // because through IList<T> they report IsReadOnly as true even though
                        // their elements can be set.
                        if (list != null && !list.IsReadOnly || dates is DateTime[])
                        {
                            // in-place coerce if possible
                            for (int index = 0; index < list.Count; index++)
                            {
                                list[index] = list[index].Date;
                            }
                        }
                        else
                        {
                            // no other option but to create a new collection
                            dates = dates.Select(date => date.Date).ToArray();
                        }
                    }
                    return dates;
                }));

        public IEnumerable<DateTime> SelectedDates
        {
            get { return (IEnumerable<DateTime>)GetValue(SchedulingCalendar.SelectedDatesProperty); }
            set { SetValue(SchedulingCalendar.SelectedDatesProperty, value); }
        }

        private static readonly DependencyPropertyKey CenterDatePropertyKey = DependencyProperty.RegisterReadOnly(
            "CenterDate",
            typeof(DateTime),
            typeof(SchedulingCalendar),
            new FrameworkPropertyMetadata(DateTime.MinValue));

        public static readonly DependencyProperty CenterDateProperty = CenterDatePropertyKey.DependencyProperty;

        public DateTime CenterDate
        {
            get { return (DateTime)GetValue(SchedulingCalendar.CenterDateProperty); }
            private set { SetValue(SchedulingCalendar.CenterDatePropertyKey, value); }
        }

        /// <summary>
        /// The default is read once, when the property is registered. From then on timer_Tick
        /// replaces it about once a second.
        /// </summary>
        private static readonly DependencyPropertyKey NowPropertyKey = DependencyProperty.RegisterReadOnly(
            "Now",
            typeof(DateTime),
            typeof(SchedulingCalendar),
            new FrameworkPropertyMetadata(DateTime.Now));

        public static readonly DependencyProperty NowProperty = NowPropertyKey.DependencyProperty;

        public DateTime Now
        {
            get { return (DateTime)GetValue(SchedulingCalendar.NowProperty); }
            private set { SetValue(SchedulingCalendar.NowPropertyKey, value); }
        }

        /// <summary>
        /// When true, drags on day panels are ignored, every context menu item is disabled and the
        /// event dialog opens read-only.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            "IsReadOnly",
            typeof(bool),
            typeof(SchedulingCalendar),
            new FrameworkPropertyMetadata(false));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(SchedulingCalendar.IsReadOnlyProperty); }
            set { SetValue(SchedulingCalendar.IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Null whenever the selector shows a collisions or series node instead of a channel.
        /// RebuildNodeLists then has nothing to collect.
        /// </summary>
        public SchedulingChannel CurrentChannel
        {
            get
            {
                ChannelNode channelNode = this.channelsSelector.SelectedItem as ChannelNode;
                if (channelNode != null && channelNode.NodeKind == ChannelNodeKind.Channel)
                {
                    return channelNode.Channel;
                }
                return null;
            }
        }
        #endregion

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CustomWindowAutomationPeer(this);
        }
        private ulong PageItemRsn
        {
            get { return _pageItemRsn; }
        }
        /// <summary>
        /// Treated as a plain channel when nothing is selected.
        /// </summary>
        private ChannelNodeKind SelectedChannelKind
        {
            get
            {
                ChannelNode selected = channelsSelector.SelectedItem as ChannelNode;
                return selected == null
                    ? ChannelNodeKind.Channel
                    : selected.NodeKind;
            }
        }
        #region Private Instance Methods

        /// <summary>
        /// The order here matters. The scroll range is set before ScrollToNow uses its viewport
        /// size. The saved zoom is applied afterwards, and UpdateScrollPosition then converts the
        /// half-hour scroll value into pixels at the new scale.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // ViewportHeight has no change event, so a property descriptor listener keeps the
            // scroll range in step with resizing. OnUnloaded removes it again.
            DependencyPropertyDescriptor.FromProperty(ScrollViewer.ViewportHeightProperty, typeof(ScrollViewer)).AddValueChanged(daysScrollViewer, daysScrollViewer_ViewportHeightPropertyChanged);
            DetectCollisions();
            InitVerticalDaysScroll();
            ScrollToNow();

            // Created only once per load. Hit testing is off so the mouse still reaches the day
            // panels underneath the rectangle.
            if (_adorner == null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                _adorner = new SchedulingCalendarAdorner(this) { IsHitTestVisible = false };
                layer.Add(_adorner);
            }

            _panelContext = PanelEvents.RaiseRequestPanelContextEvent(this);
            if (_panelContext != null)
            {
                // DialogOpen refreshes are how an answered SendEventDialogOpen request comes back
                // to this control.
                _panelContext.PanelProxy.Commands.DialogOpen.Refresh += new EventHandler<EventArgs>(this.CommandDialogOpen_Refresh);
            }

            Application application = Application.Current;
            if (application != null)
            {
                application.Deactivated += new EventHandler(this.Application_Deactivated);
            }
            // Removing before adding keeps exactly one subscription, whether the handlers came
            // from the constructor or from an earlier load followed by an unload.
            _schedule.Refresh -= new EventHandler<EventArgs>(this.Schedule_Refresh);
            _schedule.EventRemoved -= new EventHandler<Schedule.EventRemovedArgs>(this.Schedule_EventRemoved);
            _schedule.Refresh += new EventHandler<EventArgs>(this.Schedule_Refresh);
            _schedule.EventRemoved += new EventHandler<Schedule.EventRemovedArgs>(this.Schedule_EventRemoved);
            // A snapshot of the series at load time, listed by name. Choosing the series node in
            // the selector takes a fresh snapshot.
            seriesContainer.DataContext = new ObservableCollection<ScheduledSeries>(_schedule.EventSeries.Values);
            SortDescriptionCollection sortBy = seriesList.Items.SortDescriptions;
            sortBy.Clear();
            sortBy.Add(new SortDescription("Name", ListSortDirection.Ascending));
            ulong rsn = this.PageItemRsn;
            // When nothing is saved for this page item, TryGetValue leaves 0 in the field, which
            // is overwritten with the default step 2.
            if (!UserSettings.Instance.CalendarZoomStep.TryGetValue(rsn, out _zoomIndex))
            {
                _zoomIndex = 2;
            }
            // Assigning DipsPerHour also recomputes the scroll range through the property
            // callback.
            this.DipsPerHour = Resolutions[this._zoomIndex]; // override by zoom index
            this.RebuildNodeLists();
            this.UpdateScrollPosition();
        }

        /// <summary>
        /// Ends any drag first so mouse capture and the adorner rectangle are released before the
        /// adorner is removed.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            AbortDrag();

            DependencyPropertyDescriptor.FromProperty(ScrollViewer.ViewportHeightProperty, typeof(ScrollViewer)).RemoveValueChanged(daysScrollViewer, daysScrollViewer_ViewportHeightPropertyChanged);

            if (_adorner != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                if (layer != null)
                    layer.Remove(_adorner);
                _adorner = null;
            }

            Application application = Application.Current;
            if (application != null)
            {
                application.Deactivated -= new EventHandler(this.Application_Deactivated);
            }

            _schedule.Refresh -= new EventHandler<EventArgs>(this.Schedule_Refresh);
            _schedule.EventRemoved -= new EventHandler<Schedule.EventRemovedArgs>(this.Schedule_EventRemoved);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other kind of data context keeps the previous rsn.
            DomObject domObject = e.NewValue as DomObject;
            if (domObject != null)
            {
                _pageItemRsn = domObject.Rsn;
            }
        }

        /// <summary>
        /// No dialog opens here. The event is wrapped in an EventDialogOpen command and dispatched,
        /// and the flag with its timestamp arms CommandDialogOpen_Refresh to open the dialog when
        /// the matching DialogOpen refresh arrives. Without a panel context the flag is still set
        /// but nothing is sent, and timer_Tick clears it after 10000 ticks.
        /// </summary>
        private void SendEventDialogOpen(ScheduledEvent scheduledEvent)
        {
            SchedulingCommandMessage message = new SchedulingCommandMessage(scheduledEvent) { Command = "EventDialogOpen" };
            _isExpectingEditEvent = true;
            _expectingEditEventTicks = Time.TickCount;
            // dispatch
            _panelContext?.RaiseDispatchRemoteMessage(this, message);
        }

        /// <summary>
        /// Lets the user apply an event change to one occurrence, the whole series or chosen dates.
        /// The dialog opens in Change mode for events marked Update and in Creation mode otherwise.
        /// Each resulting event is sent separately, and nothing is sent when the dialog is
        /// cancelled.
        /// </summary>
        private void ChooseSeries(ScheduledEvent evt)
        {
            ScheduledSeries series = evt.FindOrCreateSeries();
            ResourceCalendarSeriesDialog dlg = new ResourceCalendarSeriesDialog(series, evt);
            dlg.Owner = this.GetParentWindow();
            dlg.OpenAction = evt.CreationDisposition == CreationDisposition.Update ? ResourceCalendarSeriesDialog.OpenMode.Change : ResourceCalendarSeriesDialog.OpenMode.Creation;
            dlg.ExtendToSeries = _extendToSeries;
            if (dlg.ShowDialog() == true)
            {
                switch (dlg.EventSelection)
                {
                    case ResourceCalendarSeriesDialog.SeriesEventSelection.Single:
                        SendEvent(evt);
                        break;
                    case ResourceCalendarSeriesDialog.SeriesEventSelection.All:
                        foreach (ScheduledEvent seriesEvent in series.UpdateWholeSeries(evt))
                        {
                            SendEvent(seriesEvent);
                        }
                        break;
                    case ResourceCalendarSeriesDialog.SeriesEventSelection.Chosen:
                        var events = series.UpdateChosenDates(evt, dlg.SelectedDates);
                        // A collision found while placing the chosen dates is reported once, and
                        // the flag is reset so the next edit starts clean.
                        if (series.OccurrencesCollided)
                        {
                            series.OccurrencesCollided = false;
                            MessageBox.Show(Properties.Resources.OccurrencesCollided);
                        }
                        foreach (ScheduledEvent seriesEvent in events)
                        {
                            SendEvent(seriesEvent);
                        }
                        break;
                }
            }
        }
        
        /// <summary>
        /// Reacts only to the first DialogOpen refresh after a request whose rsn resolves in the
        /// schedule, and the flag is cleared even when no dialog opens. The dialog needs at least
        /// one automation channel among Channels, and only those channels are offered. An extend
        /// request attaches the event to its series and goes straight to the series dialog.
        /// </summary>
        private void CommandDialogOpen_Refresh(object sender, EventArgs e)
        {
            DialogOpenCommand command = (DialogOpenCommand)sender;
            ScheduledEvent scheduledEvent = Kernel.Instance.Schedule.FindEvent(command.ObjectRsn);
            if (_isExpectingEditEvent && scheduledEvent != null)
            {
                _isExpectingEditEvent = false;
                var automationChannels = Channels.Where(channel => channel.ChannelType == ChannelType.Automation);
                if (automationChannels.Any())
                {
                    if (_extendToSeries)
                    {
                        ScheduledSeries series = scheduledEvent.FindOrCreateSeries();
                        scheduledEvent.SeriesIdentifier = series.Id;
                        series.Add(scheduledEvent);
                        ChooseSeries(scheduledEvent);
                        _extendToSeries = false;
                        return;
                    }

                    ResourceCalendarEventDialog dialog = new ResourceCalendarEventDialog(scheduledEvent, automationChannels);
                    dialog.Owner = this.GetParentWindow();
                    dialog.IsReadOnly = IsReadOnly;
                    if (dialog.ShowDialog() == true)
                    {
                        ScheduledEvent resultEvent = dialog.ResultEvent;
                        // An event without a series identifier is sent as is. One in a series goes
                        // through ChooseSeries so the user picks which occurrences change.
                        if (String.IsNullOrEmpty(resultEvent.SeriesIdentifier))
                        {
                            SendEvent(resultEvent);
                        }
                        else
                        {
                            ChooseSeries(resultEvent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives the hosting window's HWND, used as the owner of the Windows Forms node dialog. The
        /// control must be inside a presentation source for this to work.
        /// </summary>
        private IntPtr GetWindowHandle()
        {

            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            IntPtr handle = source.Handle;
            return handle;
        }

        /// <summary>
        /// Beyond rebuilding the nodes, the channel list is resolved again when it has fewer than
        /// two entries. GetChannelList drops rsns the schedule did not know at the time, and a
        /// refresh can make them resolvable. The collision list is recomputed only while it is on
        /// screen.
        /// </summary>
        private void Schedule_Refresh(object sender, EventArgs e)
        {
            RebuildNodeLists();

            var channels = Channels;
            var rsns = ChannelRsns;
            if (channels == null || channels.Count() < 2)
            {
                if (rsns != null && rsns.Any())
                {
                    Channels = GetChannelList();
                }
            }
            if (SelectedChannelKind == ChannelNodeKind.Collisions)
            {
                DetectCollisions();
            }
        }

        private void Schedule_EventRemoved(object sender, Schedule.EventRemovedArgs e)
        {
            RebuildNodeLists();
        }

        private void daysScrollViewer_ViewportHeightPropertyChanged(object sender, EventArgs e)
        {
            InitVerticalDaysScroll();
        }

        /// <summary>
        /// Scroll units are half hours, so a day has 48 of them. With a 600-DIP viewport at 60 DIPs
        /// per hour, the viewport holds floor(600 * 2 / 60) = 20 half hours and the maximum is 28,
        /// so the top row can reach 14:00.
        /// </summary>
        private void InitVerticalDaysScroll()
        {
            double daysViewPortSize = Math.Floor(daysScrollViewer.ViewportHeight * 2 / DipsPerHour);
            verticalDaysScroll.ViewportSize = daysViewPortSize;
            verticalDaysScroll.Maximum = 48 - daysViewPortSize;
        }

        /// <summary>
        /// Work happens only when the second changes, and the time bar repaints only when the
        /// minute changes as well. The pending-edit flag is dropped 10000 ticks after its request,
        /// and only when a timestamp was recorded.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            var now = Now;
            var newNow = Time.Instance.Now;
            if (newNow.Second != now.Second)
            {
                if (newNow.Minute != now.Minute)
                {
                    timeBar.InvalidateVisual();
                }
                var days = Days;
                if (days != null)
                {
                    days.ForEach(day => day.TimerUpdate(newNow));
                }
                Now = newNow;
                if (_isExpectingEditEvent)
                {
                    if (_expectingEditEventTicks > 0 && Time.TickCount - _expectingEditEventTicks >= 10000)
                    {
                        _isExpectingEditEvent = false;
                    }
                }
            }
        }

        /// <summary>
        /// Iterate calls TimerUpdate on each new day as the sequence is materialised by ToArray, so
        /// days start with the current Now. The node lists are rebuilt right after because the day
        /// objects are new.
        /// </summary>
        private void RebuildDayList()
        {
            Days = SelectedDates
                .Select(date => new CalendarDay(date))
                .Iterate(day => day.TimerUpdate(Now))
                .ToArray();

            RebuildNodeLists();
        }

        /// <summary>
        /// Returns without touching the days when no real channel is selected or no days exist.
        /// Otherwise each day gets the channel's occurrences from its midnight to the next
        /// midnight. The current Now and DipsPerHour are baked into the nodes, so a zoom change
        /// needs this rebuild.
        /// </summary>
        private void RebuildNodeLists()
        {
            SchedulingChannel channel = this.CurrentChannel;
            var days = Days;
            var now = Now;

            _selectedNode = null;

            if (channel == null || days == null)
            {
                return;
            }

            foreach (var day in days)
            {
                DateTime min = day.Date.Date;
                DateTime max = min.AddDays(1);

                day.Nodes = channel.CollectOccurrences(min, max, node => new CalendarEventNode(node, now, this.DipsPerHour));
            }
        }

        /// <summary>
        /// Checks the month starting at today's midnight, whatever dates are shown.
        /// </summary>
        private void DetectCollisions()
        {
            DateTime min = Time.Instance.Now.Date;
            DetectCollisions(min, min.AddMonths(1));
        }

        /// <summary>
        /// Disabled occurrences are skipped. The result list is created lazily, only once some
        /// channel has enabled occurrences, so a month with none at all sets ItemsSource to null
        /// rather than to an empty list. Found collisions are sorted by CollisionNode's own
        /// ordering.
        /// </summary>
        private void DetectCollisions(DateTime min, DateTime max)
        {
            var collisions = Lazy.Let(() => new List<CollisionNode>());
            _warn = new StringBuilder("the last event change resulted in the following collisions:\n");
            foreach (SchedulingChannel channel in this.Channels)
            {
                var nodesDisabled = channel.CollectOccurrences(min, max).Where(node => !node.IsDisabled);
                var nodes = nodesDisabled.ToArray();

                if (nodes.Any())
                {
                    collisions.Value.AddRange(RetrieveCollisions(nodes, channel));
                }
            }
            if (collisions.IsValueCreated)
            {
                collisions.Value.Sort();
                this.collisionsList.ItemsSource = collisions.Value;
            }
            else
            {
                this.collisionsList.ItemsSource = null;
            }
        }

        /// <summary>
        /// Pairs each node with every later node that starts before the head's postroll ends. The
        /// break at the first non-overlapping node relies on the array being ordered by
        /// ModifiedPrerollBegin. For a head 10:00–11:00, a body 10:30–10:45 yields 10:30–10:45, and
        /// a body 10:30–11:30 yields 10:30–11:00. Results are produced lazily as the caller
        /// enumerates.
        /// </summary>
        private IEnumerable<CollisionNode> RetrieveCollisions(ScheduledEvent.Node[] nodes, SchedulingChannel channel)
        {
            int headIndex = 0;
            while (headIndex < nodes.Length)
            {
                var head = nodes[headIndex];

                for (int index = headIndex + 1; index < nodes.Length; index++)
                {
                    var body = nodes[index];
                    if (body.ModifiedPrerollBegin >= head.ModifiedPostrollEnd)
                        break;

                    yield return new CollisionNode(
                        channel,
                        body.ModifiedPrerollBegin,
                        body.ModifiedPostrollEnd < head.ModifiedPostrollEnd ? body.ModifiedPostrollEnd : head.ModifiedPostrollEnd,
                        head,
                        body);
                }

                headIndex++;
            }
        }

        /// <summary>
        /// Rounds up to the next full hour, converts to half-hour units and centres that hour. At
        /// 14:20 with a 20-unit viewport the value is 15 * 2 - 10 = 20, so the view starts at
        /// 10:00. The scroll bar keeps the value inside its range.
        /// </summary>
        private void ScrollToTimeOfDay(TimeSpan timeOfDay)
        {
            verticalDaysScroll.Value = Math.Ceiling(timeOfDay.TotalHours) * 2 - verticalDaysScroll.ViewportSize / 2;
        }

        private void ScrollToNow()
        {
            ScrollToTimeOfDay(Now.TimeOfDay);
        }

        private void UpdateScrollPosition()
        {
            // Converts whole half-hour units to DIPs. A value of 20 at 60 DIPs per hour gives an
            // offset of 600.
            daysScrollViewer.ScrollToVerticalOffset(Math.Floor(verticalDaysScroll.Value) * this.DipsPerHour / 2);
        }

        /// <summary>
        /// Paints the hour axis down the left edge. If today is among the selected days, it draws a
        /// red now line with a fading band 12 DIPs tall above it. Labels start at 00:00 and repeat
        /// every minuteSteps minutes, with the hour in 12pt and the minutes in 8pt just after it.
        /// </summary>
        private void timeBar_Render(object sender, RenderHost.RenderRoutedEventArgs e)
        {
            DrawingContext dc = e.DrawingContext;
            Pen pen = new Pen(new SolidColorBrush(Color.FromArgb(192, 0, 0, 0)), 1.0);
            double width = timeBar.ActualWidth;

            double left = 4;
            double top = 1.0;
            double fontSize = WpfUtility.GetFontSize("12pt");
            double minuteFontSize = WpfUtility.GetFontSize("8pt");
            var date = Time.Instance.Now.Date;

            Typeface typeface = GetTypeface();
            double y = top;
            Func<string, double, FormattedText> makeFormattedText = (string str, double fontSize) => GetFormattedText(str, typeface, fontSize);

            if (SelectedDates.Any(selectedDate => selectedDate == Now.Date))
            {
                Pen redPen = new Pen(System.Windows.Media.Brushes.Red, 1.0);
                LinearGradientBrush brush = new LinearGradientBrush(Color.FromArgb(0, 0xFF, 0xC0, 0x00), Color.FromArgb(160, 0xFF, 0x80, 0x00), 90.0);

                // The now line sits at hours times scale plus the top margin. At 13:30 with 60
                // DIPs per hour that is 13.5 * 60 + 1 = 811.
                double time = Time.Instance.Now.TimeOfDay.TotalHours * this.DipsPerHour + top;
                Rect rect = new Rect(left, time - 12, width - left, 12);
                dc.DrawRectangle(brush, null, rect);
                dc.DrawLine(redPen, new Point(left, time), new Point(width, time));
            }
            int step = minuteSteps[this._zoomIndex];

            for (int minute = 0; minute <= 1439; minute += step)
            {
                dc.DrawLine(pen, new Point(left, y), new Point(width - left, y));

                // The date only serves to turn the minute counter into hour and minute parts for
                // the labels.
                DateTime time = date.AddMinutes(minute);
                FormattedText hourText = makeFormattedText(time.Hour.ToString("00"), fontSize);
                FormattedText minuteText = makeFormattedText(time.Minute.ToString("00"), minuteFontSize);
                dc.DrawText(hourText, new Point(left, y));
                dc.DrawText(minuteText, new Point(left + hourText.Width + 1.0, y));

                y += (this.DipsPerHour * step) / 60f;
            }
        }

        private FormattedText GetFormattedText(string str, Typeface typeface, double fontSize)
        {
            // Uses the control's Foreground and the current DPI scale so the text renders sharply
            // on high-DPI screens.
            return new FormattedText(str, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        private Typeface GetTypeface()
        {
            return new Typeface(TextElement.GetFontFamily(this), TextElement.GetFontStyle(this), TextElement.GetFontWeight(this), TextElement.GetFontStretch(this));
        }

        /// <summary>
        /// Looks each rsn up in the schedule and keeps only those that resolve, in the rsn order. A
        /// null rsn sequence gives an empty list.
        /// </summary>
        private IEnumerable<SchedulingChannel> GetChannelList()
        {
            var rsns = ChannelRsns;
            if (rsns != null)
            {
                return rsns
                    .Select(rsn => new { rsn, channel = _schedule.Channels[rsn] })
                    .Where(a => a.channel != null)
                    .Select(a => a.channel)
                    .ToArray(); ;
            }
            return Enumerable.Empty<SchedulingChannel>();
        }

        /// <summary>
        /// Ignored while code is setting the selection. A cleared selection jumps back to the first
        /// item. Selecting the collisions node shows the collision list and recomputes it, the
        /// series node shows a fresh series snapshot, and a channel hides both panels before the
        /// node lists are rebuilt.
        /// </summary>
        private void channelsSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this._handleChannelSelectionChangedFlag)
            {
                if (channelsSelector.SelectedIndex == -1 && channelsSelector.Items.Count > 0)
                {
                    channelsSelector.SelectedIndex = 0;
                }

                var selected = channelsSelector.SelectedItem as ChannelNode;
                if (selected != null)
                {
                    if (selected.NodeKind == ChannelNodeKind.Collisions)
                    {
                        collisionsContainer.Visibility = Visibility.Visible;
                        seriesContainer.Visibility = Visibility.Collapsed;
                        DetectCollisions();
                    }
                    else if (selected.NodeKind == ChannelNodeKind.Series)
                    {
                        seriesContainer.DataContext = new ObservableCollection<ScheduledSeries>(_schedule.EventSeries.Values);
                        seriesContainer.Visibility = Visibility.Visible;
                        collisionsContainer.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        collisionsContainer.Visibility = Visibility.Collapsed;
                        seriesContainer.Visibility = Visibility.Collapsed;
                    }
                }
                RebuildNodeLists();
            }
        }

        private void verticalDaysScroll_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateScrollPosition();
        }

        /// <summary>
        /// One wheel notch (Delta 120) at 60 DIPs per hour moves by 2 half-hour units, which is one
        /// hour. Marking the event handled stops the ScrollViewer from scrolling on its own.
        /// </summary>
        private void daysScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            verticalDaysScroll.Value -= e.Delta / DipsPerHour;
            e.Handled = true;
        }

        /// <summary>
        /// Runs only for user clicks. When the ViewMode callback checks a radio itself, the flag is
        /// off.
        /// </summary>
        private void viewModeRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (this._handleViewModeChangedFlag)
            {
                if (sender == this.dayViewModeRadio)
                {
                    ViewMode = CalendarViewMode.Day;
                }
                else if (sender == this.weekViewModeRadio)
                {
                    ViewMode = CalendarViewMode.Week;
                }
                else if (sender == this.monthViewModeRadio)
                {
                    ViewMode = CalendarViewMode.Month;
                }
            }
        }

        /// <summary>
        /// A day's DayPanel is an own type inside an items-panel template, whose XAML handlers are
        /// never connected, so its mouse handlers are attached here once the panel exists. The
        /// panel stays with its list, so this runs once for each list.
        /// </summary>
        private void dayNodesList_Loaded(object sender, RoutedEventArgs e)
        {
            ListBox nodesList = (ListBox)sender;
            // The panel exists only after the list's template is applied. If it is not found yet,
            // the handler stays attached and a later Loaded tries again.
            DayPanel dayPanel = nodesList.FindVisualChild<DayPanel>();
            if (dayPanel != null)
            {
                // Detaching first means a list that loads again does not get a second set of mouse
                // handlers on the same panel.
                nodesList.Loaded -= new RoutedEventHandler(this.dayNodesList_Loaded);
                dayPanel.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(this.DayPanel_MouseLeftButtonDown));
                dayPanel.AddHandler(UIElement.MouseMoveEvent, new MouseEventHandler(this.DayPanel_MouseMove));
                dayPanel.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(this.DayPanel_MouseLeftButtonUp));
                dayPanel.AddHandler(UIElement.MouseRightButtonUpEvent, new MouseButtonEventHandler(this.DayPanel_MouseRightButtonUp));
            }
        }

        /// <summary>
        /// Records the press in calendar coordinates and builds a threshold rectangle centred on it
        /// from the system minimum drag distances. If both distances were 4, the rectangle would be
        /// 4 by 4 around the press point.
        /// </summary>
        private void DayPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsReadOnly)
            {
                return;
            }
            double xOffset = SystemParameters.MinimumHorizontalDragDistance;
            double yOffset = SystemParameters.MinimumVerticalDragDistance;
            Point position = e.GetPosition(this);
            _dragBeginPosition = position;
            _dragRect = new Rect(position.X - xOffset / 2, position.Y - yOffset / 2, xOffset, yOffset);
        }

        /// <summary>
        /// Does nothing until a press has been recorded. Past the threshold it starts the drag, and
        /// after that it follows the pointer, snapping to quarter hours.
        /// </summary>
        private void DayPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsReadOnly)
            {
                return;
            }
            if (_dragRect.HasValue)
            {
                Point position = e.GetPosition(this);

                DayPanel dayPanel = sender as DayPanel;
                // Maps a calendar point to its day panel, reads the time at that height and snaps
                // it to the nearest quarter hour by adding 7 minutes and flooring to a multiple of
                // 15. For example 10:07 becomes 614 minutes and then 10:00, while 10:08 becomes
                // 615 and stays 10:15. The point is returned moved to the snapped time's height,
                // back in calendar coordinates.
                Func<Point, Tuple<Point, DateTime>> getAdornerPosition = (Point point) =>
                {
                    point = this.TranslatePoint(point, dayPanel);
                    DateTime min = dayPanel.Date ?? Now.Date;
                    var everySecond = (int)Math.Round(dayPanel.PositionToTime(point.Y).TimeOfDay.TotalMinutes) + 7;
                    var everyQuarterHour = everySecond - (everySecond % 15);
                    DateTime time = min.AddMinutes(everyQuarterHour);
                    point = new Point(point.X, dayPanel.TimeToPosition(time));
                    return Tuple.Create(dayPanel.TranslatePoint(point, this), time);
                };

                if (_isDragging)
                {
                    var results = getAdornerPosition(position);
                    string newTimeFormat = UserSettings.Instance.TimeFormat;
                    (position, _dragTime) = results;

                    Tuple<DateTime, DateTime> dt = Tuple.Create(_dragTime < _dragBeginTime ? _dragTime : _dragBeginTime, _dragTime < _dragBeginTime ? _dragBeginTime : _dragTime);

                    // The duration label adds the span to a midnight and formats it as a short
                    // time, so 90 minutes reads as 1:30 in the culture's format.
                    string text = string.Format("{0}-{1}\r\n({2}h)", dt.Item1.ToString(newTimeFormat), dt.Item2.ToString(newTimeFormat), (DateTime.Now.Date + (dt.Item2 - dt.Item1)).ToShortTimeString());
                    _adorner.DrawDragRect(position, text);
                }
                else if (!_dragRect.Value.Contains(position))
                {
                    var results = getAdornerPosition(_dragBeginPosition);
                    (position, _dragBeginTime) = results;
                    _dragTime = results.Item2;

                    Rect rect = LayoutInformation.GetLayoutSlot(dayPanel);
                    rect = ((Visual)VisualTreeHelper.GetParent(dayPanel) as FrameworkElement).TransformToVisual(this).TransformBounds(rect);

                    _dragBeginTime = _dragTime;

                    _adorner.BeginDragRect(new Point(rect.Left, position.Y), Rect.Inflate(rect, -2.0, 0.0));
                    _isDragging = true;
                    dayPanel.CaptureMouse();
                }
            }
        }

        private void Application_Deactivated(object sender, EventArgs e)
        {
            AbortDrag();
        }

        /// <summary>
        /// Any button-up ends the press. After a real drag, a new event spanning the ordered times
        /// is created, with zero length when both ends snap to the same quarter hour. The current
        /// channel is added if one is selected, and the event goes out as a dialog request, so
        /// nothing is stored until the user confirms.
        /// </summary>
        private void DayPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isDragging)
            {
                (sender as DayPanel).ReleaseMouseCapture();
                _adorner.EndDragRect();

                Tuple<DateTime, DateTime> dt = Tuple.Create(_dragTime < _dragBeginTime ? _dragTime : _dragBeginTime,
                    _dragTime < _dragBeginTime ? _dragBeginTime : _dragTime);

                var ev = new ScheduledEvent(Kernel.Instance.Schedule, dt.Item1, dt.Item2 - dt.Item1);
                var channel = this.CurrentChannel;
                if (channel != null)
                {
                    ev.AddChannel(channel.Rsn);
                }
                SendEventDialogOpen(ev);
            }

            _dragRect = null;
            _isDragging = false;
        }

        private void DayPanel_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            AbortDrag();
        }

        /// <summary>
        /// Escape cancels a drag. The key still goes on to normal processing.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                AbortDrag();
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Cancels without creating an event. Capture is released only when the captured element is
        /// a day panel.
        /// </summary>
        private void AbortDrag()
        {
            if (_isDragging)
            {
                DayPanel dayPanel = Mouse.Captured as DayPanel;
                if (dayPanel != null)
                {
                    dayPanel.ReleaseMouseCapture();
                }
                if (_adorner != null)
                {
                    _adorner.EndDragRect();
                }
            }

            _dragRect = null;
            _isDragging = false;
        }

        /// <summary>
        /// Week steps are counted from the first selected date, which is already the week start.
        /// Month steps use CenterDate because the first grid date may lie in the previous month.
        /// </summary>
        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            var dates = SelectedDates;
            if (dates != null && dates.Any())
            {
                switch (ViewMode)
                {
                    case CalendarViewMode.Day:
                        SelectedDates = new[] { dates.First().AddDays(-1) };
                        break;
                    case CalendarViewMode.Week:
                        SelectWeek(dates.First().AddDays(-7));
                        break;
                    case CalendarViewMode.Month:
                        SelectMonth(CenterDate.AddMonths(-1));
                        break;
                }
            }
        }

        private void forwardButton_Click(object sender, RoutedEventArgs e)
        {
            var dates = SelectedDates;
            if (dates != null && dates.Any())
            {
                switch (ViewMode)
                {
                    case CalendarViewMode.Day:
                        SelectedDates = new[] { dates.First().AddDays(1) };
                        break;
                    case CalendarViewMode.Week:
                        SelectWeek(dates.First().AddDays(7));
                        break;
                    case CalendarViewMode.Month:
                        SelectMonth(CenterDate.AddMonths(1));
                        break;
                }
            }
        }

        /// <summary>
        /// Refuses to go past the last step. The nodes are still rebuilt and the step saved, even
        /// when the index did not change.
        /// </summary>
        private void zoomInButton_Click(object sender, RoutedEventArgs e)
        {
            if (this._zoomIndex < Resolutions.Length - 1)
            {
                this.DipsPerHour = Resolutions[++this._zoomIndex];
            }
            this.RebuildNodeLists();
            this.UpdateScrollPosition();
            this.SaveResolutionSetting();
        }

        private void zoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            if (this._zoomIndex > 0)
            {
                this.DipsPerHour = Resolutions[--this._zoomIndex];
            }
            this.RebuildNodeLists();
            this.UpdateScrollPosition();
            this.SaveResolutionSetting();
        }

        /// <summary>
        /// Walks back to the culture's first day of the week and selects seven days. A Thursday
        /// with a Monday week start moves back three days.
        /// </summary>
        private void SelectWeek(DateTime dateInWeek)
        {
            DateTimeFormatInfo formatInfo = CultureInfo.CurrentCulture.DateTimeFormat;
            while (dateInWeek.DayOfWeek != formatInfo.FirstDayOfWeek)
            {
                dateInWeek = dateInWeek.AddDays(-1);
            }
            SelectedDates = Enumerable.Range(0, 7).Select(index => dateInWeek.AddDays(index)).ToArray();
        }

        /// <summary>
        /// Selects six full weeks from the first weekday on or before the 1st. The grid starts at
        /// most 6 days early, and 6 + 31 = 37 days fit in 42, so any month is covered.
        /// </summary>
        private void SelectMonth(DateTime dateInMonth)
        {
            DateTimeFormatInfo formatInfo = CultureInfo.CurrentCulture.DateTimeFormat;
            dateInMonth = new DateTime(dateInMonth.Year, dateInMonth.Month, 1);
            while (dateInMonth.DayOfWeek != formatInfo.FirstDayOfWeek)
            {
                dateInMonth = dateInMonth.AddDays(-1);
            }
            SelectedDates = Enumerable.Range(0, 6 * 7).Select(index => dateInMonth.AddDays(index)).ToArray();
        }

        /// <summary>
        /// Switching the mode first converts the current selection. The clicked date then replaces
        /// it, so the result is always that single day.
        /// </summary>
        private void DayHeaderButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            var day = button.DataContext as CalendarDay;

            ViewMode = CalendarViewMode.Day;
            SelectedDates = new[] { day.Date };
        }

        /// <summary>
        /// Keeps the small calendar and the main view in step by using the first newly added date
        /// to rebuild the selection for the current mode.
        /// </summary>
        private void calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            IEnumerable<DateTime> addedDates = e.AddedItems.Cast<DateTime>();
            switch (ViewMode)
            {
                case CalendarViewMode.Day:
                    SelectedDates = new[] { addedDates.First() };
                    break;
                case CalendarViewMode.Week:
                    SelectWeek(addedDates.First());
                    break;
                case CalendarViewMode.Month:
                    SelectMonth(addedDates.First());
                    break;
            }
        }

        /// <summary>
        /// Only one node stays selected at a time. The previous node is deselected before the new
        /// one is recorded.
        /// </summary>
        private void eventNode_Selected(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (_selectedNode != null)
            {
                _selectedNode.IsSelected = false;
            }
            if (element != null)
            {
                CalendarEventNode node = element.DataContext as CalendarEventNode;
                if (node != null)
                {
                    _selectedNode = node;
                }
            }
        }

        /// <summary>
        /// Clears the record only when the node leaving selection is the one recorded, so an older
        /// node's unselect cannot wipe a newer choice.
        /// </summary>
        private void eventNode_Unselected(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element != null && element.DataContext == _selectedNode)
            {
                _selectedNode = null;
            }
        }

        /// <summary>
        /// Read-only mode disables every menu item. Otherwise item availability follows the
        /// selection, channel items are checked for the event's channels, and priority and
        /// acknowledgement appear only for automation events. Clone is hidden for events that
        /// belong to a series.
        /// </summary>
        private void daysListContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            if (IsReadOnly)
            {
                foreach(var item in daysList.ContextMenu.Items)
                {
                    if(item is MenuItem)
                    {
                        (item as MenuItem).IsEnabled = false;
                    }
                }
            }
            else
            {
                bool hasSelection = _selectedNode != null;
                removeEventMenuItem.IsEnabled = hasSelection;
                editEventMenuItem.IsEnabled = hasSelection;
                channelsMenuItem.IsEnabled = hasSelection;
                acknowledgedMenuItem.IsEnabled = hasSelection;
                copyEventMenuItem.IsEnabled = hasSelection;
                cloneEventMenuItem.IsEnabled = hasSelection;
                priorityMenuItem.IsEnabled = hasSelection;
                if (hasSelection)
                {
                    ScheduledEvent evt = _selectedNode.Event;
                    foreach (var channel in Channels)
                    {
                        MenuItem childMenuItem = channelsMenuItem.ItemContainerGenerator.ContainerFromItem(channel) as MenuItem;
                        if (childMenuItem != null)
                        {
                            childMenuItem.IsChecked = evt.Channels.Contains(channel);
                        }
                    }

                    if (evt.IsAutomationEvent)
                    {
                        priorityMenuItem.Visibility = Visibility.Visible;
                        priority1MenuItem.IsChecked = evt.AutomationPriority == 1;
                        priority4MenuItem.IsChecked = evt.AutomationPriority == 4;

                        acknowledgedMenuItem.Visibility = Visibility.Visible;
                        acknowledgedMenuItem.IsChecked = evt.IsAutomationAcknowledged;
                    }
                    else
                    {
                        priorityMenuItem.Visibility = Visibility.Collapsed;
                        acknowledgedMenuItem.Visibility = Visibility.Collapsed;
                    }

                    if (String.IsNullOrEmpty(evt.SeriesIdentifier))
                    {
                        cloneEventMenuItem.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        cloneEventMenuItem.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Needs a selected node and a panel context. A single event is confirmed and sent marked
        /// Remove. A series event goes through the deletion dialog, and a series left with no
        /// events is also dropped from the schedule's series table.
        /// </summary>
        private void removeEventMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedNode != null && _panelContext != null)
            {
                ScheduledEvent scheduledEvent = _selectedNode.Event;
                if (String.IsNullOrEmpty(scheduledEvent.SeriesIdentifier))
                {
                    if (MessageBox.Show(Properties.Resources.ConfirmRemoveEvent, Properties.Resources.Confirmation, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        scheduledEvent.CreationDisposition = CreationDisposition.Remove;
                        SendEvent(scheduledEvent);
                    }
                }
                else
                {
                    ScheduledSeries series = scheduledEvent.FindOrCreateSeries();
                    ResourceCalendarSeriesDialog dlg = new ResourceCalendarSeriesDialog(series, scheduledEvent);
                    dlg.Owner = this.GetParentWindow();
                    dlg.OpenAction = ResourceCalendarSeriesDialog.OpenMode.Deletion;
                    if (dlg.ShowDialog() == true)
                    {
                        if (dlg.EventSelection == ResourceCalendarSeriesDialog.SeriesEventSelection.Single)
                        {
                            scheduledEvent.CreationDisposition = CreationDisposition.Remove;
                            SendEvent(scheduledEvent);
                        }
                        else
                        {
                            foreach (ScheduledEvent seriesEvent in series.DeleteChoosenDates(dlg.SelectedDates))
                            {
                                SendEvent(seriesEvent);
                            }
                        }
                        if (series.Count == 0)
                        {
                            _schedule.EventSeries.Remove(scheduledEvent.SeriesIdentifier);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies only timing, channels and the name, and the timing comes from the clicked
        /// occurrence rather than the series head. The copy is sent as a dialog request, so nothing
        /// is stored until the user confirms it.
        /// </summary>
        private void copyEventMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _extendToSeries = false;
            if (_selectedNode != null && _panelContext != null)
            {
                ScheduledEvent clonedEvent = new ScheduledEvent(Kernel.Instance.Schedule, _selectedNode.Begin, _selectedNode.Duration);
                clonedEvent.Name = _selectedNode.Event.Name + " copy";
                clonedEvent.SetChannels(_selectedNode.Event.ChannelRsns);
                SendEventDialogOpen(clonedEvent);
            }
        }

        private void editEventMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _extendToSeries = false;
            if (_selectedNode != null && _panelContext != null)
            {
                SendEventDialogOpen(_selectedNode.Event);
            }
        }

        /// <summary>
        /// The flag is set before the selection check, so it stays set until an edit or copy
        /// command clears it.
        /// </summary>
        private void extendEventMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _extendToSeries = true;
            if (_selectedNode != null && _panelContext != null)
            {
                SendEventDialogOpen(_selectedNode.Event);
            }
        }

        /// <summary>
        /// The first occurrence opens the full event dialog request. Later occurrences open the
        /// node dialog, which edits only that occurrence.
        /// </summary>
        private void eventNode_DoubleClicked(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element != null)
            {
                CalendarEventNode node = element.DataContext as CalendarEventNode;
                if (node != null)
                {
                    if (node.IsFirstNode)
                    {
                        SendEventDialogOpen(node.Event);
                    }
                    else
                    {
                        ShowModifyNodeDialog(node);
                    }
                }
            }
        }

        /// <summary>
        /// Jumps to the day of the series head's first occurrence. It then selects the first
        /// channel node whose channel the head event uses, and scrolls to that time only when such
        /// a channel is found.
        /// </summary>
        private void seriesList_DoubleClicked(object sender, RoutedEventArgs e)
        {
            var series = (sender as FrameworkElement).DataContext as ScheduledSeries;
            if (series == null)
            {
                return;                
            }
            var ev = series.Head;
            if (ev == null)
            {
                return;
            }
            var firstDt = ev.First.Begin;
            ViewMode = CalendarViewMode.Day;
            calendar.DisplayDate = firstDt;
            SelectedDates = new[] { firstDt };
            foreach(ChannelNode channelNode in channelsSelector.ItemsSource)
            {
                if (ev.Channels.Contains(channelNode.Channel))
                {
                    channelsSelector.SelectedItem = channelNode;
                    ScrollToTimeOfDay(firstDt.TimeOfDay);
                    break;
                }
            }
        }

        /// <summary>
        /// A Windows Forms dialog owned by the hosting window. OK sends the changed event, Abort
        /// escalates to the full event dialog request, and any other result changes nothing.
        /// </summary>
        private void ShowModifyNodeDialog(CalendarEventNode node)
        {
            ScheduledEvent scheduledEvent = node.Event;
            if (scheduledEvent != null)
            {
                using (Dialog_ModifyNode dlg = new Dialog_ModifyNode(node))
                {
                    var owner = new Win32Window(GetWindowHandle());
                    var result = dlg.ShowDialog(owner);
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        SendEvent(scheduledEvent);
                    }
                    else if (result == System.Windows.Forms.DialogResult.Abort)
                    {
                        SendEventDialogOpen(scheduledEvent);
                    }
                }
            }
        }

        private void SendEvent(ScheduledEvent scheduledEvent)
        {
            // Without a panel context the message is built but not dispatched.
            ScheduledEventMessage message = new ScheduledEventMessage(scheduledEvent);

            // dispatch
            _panelContext?.RaiseDispatchRemoteMessage(this, message);
        }

        private void todayButton_Click(object sender, RoutedEventArgs e)
        {
            DateTime now = Time.Instance.Now.Date;
            ViewMode = CalendarViewMode.Day;
            calendar.DisplayDate = now;
            SelectedDates = new[] { now };
            ScrollToNow();
        }

        /// <summary>
        /// SelectedDates coerces its new array to midnight, but selectedDay is a separate value and
        /// keeps its time, which the final scroll uses.
        /// </summary>
        private void collisionNode_DoubleClicked(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element != null)
            {
                CollisionNode node = element.DataContext as CollisionNode;
                if (node != null)
                {
                    DateTime selectedDay = node.CollisionBegin;
                    ViewMode = CalendarViewMode.Day;
                    calendar.DisplayDate = selectedDay;
                    SelectedDates = new[] { selectedDay };
                    var selectedChannel = channelsSelector.ItemsSource.OfType<ChannelNode>().Where(temp => temp.Channel == node.Channel).FirstOrDefault();
                    if (selectedChannel != null)
                    {
                        channelsSelector.SelectedItem = selectedChannel;
                    }
                    ScrollToTimeOfDay(selectedDay.TimeOfDay);
                }
            }
        }

        /// <summary>
        /// Sets each channel item's check mark when the submenu item is created, from the selected
        /// event's channels.
        /// </summary>
        private void channelSubMenuItem_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element != null)
            {
                SchedulingChannel channel = element.DataContext as SchedulingChannel;
                MenuItem parent = element.FindVisualParent<MenuItem>();
                if (parent != null && _selectedNode != null && channel != null)
                {
                    parent.IsChecked = _selectedNode.Event.Channels.Contains(channel);
                }
            }
        }

        /// <summary>
        /// Toggles membership of the clicked channel. A removal counts as a change only when
        /// RemoveChannel reports one, while an addition always does, and only a changed event is
        /// sent.
        /// </summary>
        private void channelSubMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = e.OriginalSource as MenuItem;
            if (menuItem != null)
            {
                SchedulingChannel channel = menuItem.DataContext as SchedulingChannel;
                if (_selectedNode != null && channel != null)
                {
                    ScheduledEvent evt = _selectedNode.Event;
                    bool modified = false;
                    if (evt.ChannelRsns.Contains(channel.Rsn))
                    {
                        modified = evt.RemoveChannel(channel.Rsn);
                    }
                    else
                    {
                        evt.AddChannel(channel.Rsn);
                        modified = true;
                    }
                    if (modified)
                    {
                        SendEvent(evt);
                    }
                }
            }
        }

        private void acknowledgedMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedNode != null)
            {
                ScheduledEvent evt = _selectedNode.Event;
                evt.IsAutomationAcknowledged = !evt.IsAutomationAcknowledged;
                SendEvent(evt);
            }
        }

        /// <summary>
        /// The priority comes from the menu item's Tag text. Items without a numeric tag change
        /// nothing.
        /// </summary>
        private void priorityMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = e.OriginalSource as MenuItem;
            if (menuItem != null && _selectedNode != null)
            {
                var tag = menuItem.Tag as string;
                int priority;
                if (tag != null && Int32.TryParse(tag, out priority))
                {
                    _selectedNode.Event.AutomationPriority = priority;
                    SendEvent(_selectedNode.Event);
                }
            }
        }

        private void SaveResolutionSetting()
        {
            // Keyed by the page item rsn, so every calendar on a page item without a DomObject
            // data context shares key 0.
            UserSettings.Instance.CalendarZoomStep[this.PageItemRsn] = this._zoomIndex;
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised in addition to the dependency-property change, currently only for Channels.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
