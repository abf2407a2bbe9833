/*
 * Shows the occurrences of scheduled events as nodes in per-channel lanes on a WPF timeline that
 * runs from Minimum to Maximum around the current time. Users can navigate, zoom, drag out new
 * events, and edit, clone, disable or reassign existing ones. Setting ChannelRsns, or a Refresh or
 * EventRemoved from the schedule, rebuilds the sorted _nodes collection; FilterLanes then splits
 * it per channel, stacks overlapping nodes into lanes and publishes ChannelDescriptions and
 * LaneOffsets for the template. OnLoaded must run before mouse interaction: it gets the panel
 * context, finds the SchedulingPanel in the template, wires its handlers and adds the adorners. A
 * precision timer advances Now once per second, and edits go out as remote messages through the
 * panel context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using vsmPanel.Base;
using vsmPanel.Core;
using vsmPanel.Data;
using vsmPanel.Lib;
using vsmPanel.Lib.Collections.Extensions;
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.Lib.Controls.Wpf.Extensions;
using vsmPanel.Lib.Extensions;
using vsmPanel.Presentation.Dialogs;
using vsmPanel.Presentation.Panels;
using vsmPanel.Presentation.State;
using vsmPanel.Presentation.WindowsForms;
using vsmPanel.Properties;
using vsmPanel.Remote.Messages;
using vsmPanel.Services;

namespace vsmPanel.Presentation.Controls;

public partial class SchedulingBar : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Also the lower clamp for LaneHeight and the starting width that SetDefaultTimeClip adds the
    /// control bar widths to.
    /// </summary>
    public const double CollapsedChannelHeight = 10;
    /// <summary>
    /// Lane height used whenever the bar is not view-only; the LaneHeight property only takes
    /// effect in view-only mode.
    /// </summary>
    public const double StandardViewLaneHeight = 50;
    /// <summary>
    /// Caps how many occurrences of one event a single AddNewNodes pass walks. An event repeating
    /// densely across a wide frame stops after 5000 occurrences, whether or not they were kept.
    /// </summary>
    private const int MaxNodes = 5000;

    /// <summary>
    /// Key under which the channel order is stored in UserSettings.ChannelOrder; LoadChannelOrder
    /// reads it and channelOrderMenuItem_Click writes it.
    /// </summary>
    public static readonly DependencyProperty PageItemRsnProperty = DependencyProperty.Register(nameof(PageItemRsn), typeof(ulong), typeof(SchedulingBar), new FrameworkPropertyMetadata((ulong)0));

    /// <summary>
    /// The coerce callback at the end raises any value below CollapsedChannelHeight to it, so 4
    /// becomes 10. The change callback uses the new value only in view-only mode and otherwise
    /// forces StandardViewLaneHeight. The property therefore keeps the requested height, while edit
    /// mode draws at 50.
    /// </summary>
    public static readonly DependencyProperty LaneHeightProperty = DependencyProperty.Register(nameof(LaneHeight), typeof(double), typeof(SchedulingBar), new PropertyMetadata(StandardViewLaneHeight, (obj, e) =>
    {
        if (obj is SchedulingBar { } scheduler)
        {
            scheduler._laneHeight = 0;
            if (scheduler.IsViewOnly)
            {
                scheduler._laneHeight = (double)e.NewValue;
            }
            else
            {
                scheduler._laneHeight = StandardViewLaneHeight;
            }
            // Refiltering runs before the panel is told the height, so SetChannelLabelHeights
            // recomputes each label as lanes times the new _laneHeight.
            scheduler.FilterLanes();

            // _schedulingPanel stays null until OnLoaded finds it in the template; OnLoaded then
            // applies _laneHeight itself, so early changes are not lost.
            if (scheduler._schedulingPanel is { } sp)
            {
                sp.LaneHeight = scheduler._laneHeight;
            }
        }
    }, (obj, value) => Math.Max(CollapsedChannelHeight, (double)value)));

    /// <summary>
    /// Minimum and Maximum are shared with SchedulingPanel through AddOwner and are written only by
    /// UpdateTimeFrame through SchedulingPanel.SetMinimum/SetMaximum. Both default to
    /// DateTime.MinValue, so the first UpdateTimeFrame call always sees them differ and sets the
    /// frame.
    /// </summary>
    public static readonly DependencyProperty MinimumProperty = SchedulingPanel.MinimumProperty.AddOwner(typeof(SchedulingBar), new FrameworkPropertyMetadata(DateTime.MinValue));

    public static readonly DependencyProperty MaximumProperty = SchedulingPanel.MaximumProperty.AddOwner(typeof(SchedulingBar), new FrameworkPropertyMetadata(DateTime.MinValue));

    /// <summary>
    /// Now holds whole seconds. updateTimer_Tick and JumpTo move it, and it drives the time frame,
    /// the now label and the now bar position.
    /// </summary>
    public static readonly DependencyProperty NowProperty = DependencyProperty.Register(nameof(Now), typeof(DateTime), typeof(SchedulingBar), new FrameworkPropertyMetadata(DateTime.MinValue));

    /// <summary>
    /// A null new value is ignored by ChannelRsnsPropertyChanged, so the bar keeps its previous
    /// channels.
    /// </summary>
    public static readonly DependencyProperty ChannelRsnsProperty = DependencyProperty.Register(nameof(ChannelRsns), typeof(IEnumerable<ulong>), typeof(SchedulingBar), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(ChannelRsnsPropertyChanged)));

    /// <summary>
    /// Default comes from SchedulingPanel's metadata, but the constructor immediately replaces it
    /// with an entry of Resolutions.
    /// </summary>
    public static readonly DependencyProperty ResolutionProperty = SchedulingPanel.ResolutionProperty.AddOwner(typeof(SchedulingBar), new FrameworkPropertyMetadata(SchedulingPanel.ResolutionProperty.DefaultMetadata.DefaultValue));

    /// <summary>
    /// Only the new event button is toggled here; every other editing path checks IsReadOnly at the
    /// moment it runs.
    /// </summary>
    public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(SchedulingBar), new FrameworkPropertyMetadata(false, (obj, e) =>
    {
        if (obj is SchedulingBar { } scheduler)
        {
            bool isReadOnly = (bool)e.NewValue;
            scheduler.newEventButton.IsEnabled = !isReadOnly;
        }
    }));

    /// <summary>
    /// Switching view-only mode changes, together, the lane height source, the context menu, the
    /// now-time adorner, channel selectability and which lane filter FilterLanes uses.
    /// </summary>
    public static readonly DependencyProperty IsViewOnlyProperty = DependencyProperty.Register(nameof(IsViewOnly), typeof(bool), typeof(SchedulingBar), new FrameworkPropertyMetadata(false, (obj, e) =>
    {
        SchedulingBar scheduler = (SchedulingBar)obj;
        bool isViewOnly = (bool)e.NewValue;

        if (isViewOnly)
        {
            // LaneHeight is already coerced to at least CollapsedChannelHeight, so this is safe to
            // use as a lane size.
            scheduler._laneHeight = scheduler.LaneHeight;

            scheduler.nodeList.ContextMenu.Visibility = Visibility.Collapsed;
        }
        else
        {
            scheduler._laneHeight = StandardViewLaneHeight;

            scheduler.nodeList.ContextMenu.Visibility = Visibility.Visible;
        }

        // _nowTimeAdorner exists only if the bar was view-only when OnLoaded ran. Toggling
        // afterwards only adds or removes that existing instance; it never creates one.
        if (scheduler._nowTimeAdorner != null)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(scheduler);

            if (isViewOnly)
            {
                layer.Add(scheduler._nowTimeAdorner);
            }
            else
            {
                layer.Remove(scheduler._nowTimeAdorner);
            }
        }

        if (scheduler._schedulingPanel is { } sp)
        {
            // Channels can be selected in the panel only in edit mode; view-only mode turns
            // selection off.
            sp.SetChannelsSelectability(!isViewOnly);
            sp.LaneHeight = scheduler._laneHeight;
        }

        if (scheduler._nowBarAdorner != null)
        {
            scheduler._nowBarAdorner.SetViewOnlyMode(isViewOnly);
        }

        // Must run after the mode has changed, because FilterLanes picks FilterChannels or
        // FilterChannelsWallMode from IsViewOnly.
        scheduler.FilterLanes();
    }));

    /// <summary>
    /// StartRow and RowCount are read only by FilterChannelsWallMode, so their callbacks refilter
    /// and rescroll only in view-only mode.
    /// </summary>
    public static readonly DependencyProperty StartRowProperty = DependencyProperty.Register(nameof(StartRow), typeof(int), typeof(SchedulingBar), new FrameworkPropertyMetadata(0, (obj, e) =>
    {
        if (obj is SchedulingBar { IsViewOnly: true } scheduler)
        {
            scheduler.FilterLanes();
            scheduler.ScrollToNow();
        }
    }));

    public static readonly DependencyProperty RowCountProperty = DependencyProperty.Register(nameof(RowCount), typeof(int), typeof(SchedulingBar), new FrameworkPropertyMetadata(10, (obj, e) =>
    {
        if (obj is SchedulingBar { IsViewOnly: true } scheduler)
        {
            scheduler.FilterLanes();
            scheduler.ScrollToNow();
        }
    }));

    /// <summary>
    /// Besides the dependency property change, this raises INotifyPropertyChanged for
    /// ChannelDescriptions for bindings that listen on PropertyChanged.
    /// </summary>
    public static readonly DependencyProperty ChannelDescriptionProperty = DependencyProperty.Register(nameof(ChannelDescriptions), typeof(List<ChannelDescription>), typeof(SchedulingBar), new FrameworkPropertyMetadata(null, (obj, e) =>
    {
        SchedulingBar sender = (SchedulingBar)obj;
        sender.IfNotNull(_ => sender.OnPropertyChanged(nameof(ChannelDescriptions)));
    }));

    /// <summary>
    /// Maps each node to its lane index per channel, with 0 as the top lane. FilterLanes assigns
    /// the _laneOffsets dictionary, which BuildChannelList clears and CalculateNodeOffsets refills
    /// in place.
    /// </summary>
    public static readonly DependencyProperty LaneOffsetsProperty = DependencyProperty.Register(nameof(LaneOffsets), typeof(IDictionary<OccurrenceNode, IDictionary<ulong, int>>), typeof(SchedulingBar), new FrameworkPropertyMetadata(null));

    /// <summary>
    /// Default of 3 is replaced from UserSettings in the constructor. While it is non-zero,
    /// updateTimer_Tick re-measures the panel and redraws the time bar at every new minute.
    /// </summary>
    public static readonly DependencyProperty ZoomedMinutesProperty = SchedulingPanel.ZoomedMinutesProperty.AddOwner(typeof(SchedulingBar), new FrameworkPropertyMetadata(3));

    /// <summary>
    /// Kept sorted by EffectiveBegin through OccurrenceNode.CompareTo, so FindNextNode and
    /// FindPreviousNode can binary search it.
    /// </summary>
    private readonly ObservableCollectionEx<OccurrenceNode> _nodes = new();
    /// <summary>
    /// Contents exposed by ChannelLabels; SetChannelLabelHeights replaces them as a whole.
    /// </summary>
    private readonly ObservableCollectionEx<ChannelDescription> _channelLabels = new();
    /// <summary>
    /// Zoom steps indexed by _zoomStepIndex; the zoom buttons move one step within 0..7, and the
    /// start index 2 gives Resolution 5.
    /// </summary>
    private static readonly int[] Resolutions = new[] { 1, 2, 5, 10, 15, 20, 30, 60 };

    /// <summary>
    /// Drives updateTimer_Tick, which does its work only when the wall-clock second differs from
    /// Now.
    /// </summary>
    private readonly PrecisionTimerTick _updateTimer;
    /// <summary>
    /// Runs resetNowTimer_Callback once a minute at background priority.
    /// </summary>
    private readonly DispatcherTimer _resetNowTimer;

    private SchedulingPanel _schedulingPanel;
    private PanelContext _panelContext;
    /// <summary>
    /// The pin button alternates between these two brushes each second while it is checked.
    /// </summary>
    private readonly Brush _signaledButtonColor = Brushes.Yellow;
    private readonly Brush _unsignaledButtonColor = SystemColors.ControlBrush;

    /// <summary>
    /// Last non-negative list selection index; the navigation handlers restore it when they end
    /// with no selected node.
    /// </summary>
    private int _lastSelectedNodeIndex = -1;
    private int _zoomStepIndex = 2; // Initial zoom step
    /// <summary>
    /// Key for SchedulerZoomStep; stays -1 when OnLoaded gets no panel context.
    /// </summary>
    private int _panelNumber = -1;
    private double _laneHeight = StandardViewLaneHeight;
    /// <summary>
    /// True while an editor opening is expected. CommandDialogOpen_Refresh opens the editor only
    /// while this is set and clears it. updateTimer_Tick also clears it once Base.Time.TickCount
    /// has moved 10000 or more past _expectingEditEventTicks.
    /// </summary>
    private bool _isExpectEditEvent = true;

    private Schedule _schedule;
    /// <summary>
    /// _selectedNodeTime and _selectedEvent carry a selection across a rebuild. They are set before
    /// RebuildOccurrenceNodeList, which finds the matching new node and then resets both.
    /// </summary>
    private OccurrenceNode _selectedNode;
    private DateTime _selectedNodeTime;
    private ScheduledEvent _selectedEvent;
    private NowBarAdorner _nowBarAdorner;
    private NowTimeAdorner _nowTimeAdorner;
    /// <summary>
    /// Per-channel subsets of _nodes in begin order, rebuilt by BuildChannelList on every
    /// FilterLanes call.
    /// </summary>
    private Dictionary<ulong, List<OccurrenceNode>> _channelNodeLists;
    private Dictionary<OccurrenceNode, IDictionary<ulong, int>> _laneOffsets;
    /// <summary>
    /// Distinct channel RSNs in display order; OrderChannels reorders it and Channels resolves it
    /// against the schedule.
    /// </summary>
    private List<ulong> _channelRsns;

    /// <summary>
    /// Total width of both control bar panels plus a margin, compared with the render width to show
    /// or hide timeRangeLabel.
    /// </summary>
    private double _timeFrameControlBarWidth;

    /// <summary>
    /// A pending drag exists while _dragRect has a value, from mouse down until mouse up. It
    /// becomes a real drag (_isDragging) once the pointer leaves that small rectangle.
    /// </summary>
    private bool _isDragging;
    private Rect? _dragRect;
    private Point _dragBeginPosition;
    private EventBorderDraggingAdorner _dragAdorner;
    private DateTime _dragTime;
    private DateTime _dragBeginTime;
    /// <summary>
    /// Channel RSN and vertical channel offset under the mouse-down point, taken from
    /// SchedulingPanel.GetChannelOffsetFromPosition.
    /// </summary>
    private Tuple<ulong, double> _dragChannelInfo;

    /// <summary>
    /// Tick count of the last EventDialogOpen request. Zero means no request yet, which keeps the
    /// timer from expiring the initial expectation.
    /// </summary>
    private int _expectingEditEventTicks;
    /// <summary>
    /// Threshold1 and Threshold2 bound the window in which the automatic DST fix runs.
    /// InitDstFixing overwrites both, setting Threshold2 to Threshold1 plus one hour.
    /// </summary>
    private DateTime DaylightSavingTimeThreshold1 = new DateTime(2013, 3, 29, 03, 01, 00);
    private DateTime DaylightSavingTimeThreshold2 = new DateTime(2013, 3, 29, 04, 00, 00);
    private FixDstThresholdAdorner _fixDstThresholdAdorner;
    /// <summary>
    /// Set after FixDaylightSavingTimeOffsets has run once, so neither the timer nor the menu runs
    /// it again for this control.
    /// </summary>
    private bool _daylightSavingTimeOffsetsFixed;
    /// <summary>
    /// True when the nearest time change is more than a day ahead of Now. In that case the timer
    /// never fixes events and only the context menu item does.
    /// </summary>
    private bool _doFixingDaylightSavingTimeOffsetsManuel;

    /// <summary>
    /// Sets up state in an order that matters: resolution and Now come before UpdateTimeFrame,
    /// which centres the frame on Now. At this point _channelRsns is still null, so that call only
    /// sets Minimum and Maximum; nodes appear once ChannelRsns is assigned.
    /// </summary>
    public SchedulingBar()
    {
        InitializeComponent();

        Kernel kernel = Kernel.Instance;
        _schedule = kernel.Schedule;

        _channelNodeLists = new Dictionary<ulong, List<OccurrenceNode>>();
        _laneOffsets = new Dictionary<OccurrenceNode, IDictionary<ulong, int>>();

        // Start at zoom step 2; LoadResolution may replace it with the saved step when the control
        // loads.
        Resolution = Resolutions[_zoomStepIndex];

        Now = Time.Instance.Now.RoundTimeToSecond();
        UpdateTimeFrame();

        _updateTimer = new PrecisionTimerTick(this, updateTimer_Tick);

        _schedule.Refresh += Schedule_Refresh;
        _schedule.EventRemoved += Schedule_EventRemoved;

        // This DispatcherTimer constructor starts the timer at once, on this control's dispatcher.
        _resetNowTimer = new DispatcherTimer(TimeSpan.FromMinutes(1), DispatcherPriority.Background, resetNowTimer_Callback, base.Dispatcher);

        nowLabel.Text = Now.ToString(UserSettings.Instance.TimeFormat);
        ZoomedMinutes = UserSettings.Instance.SchedulerZoomedMinutes;
    }

    public ulong PageItemRsn
    {
        get => (ulong)GetValue(PageItemRsnProperty);
        set => SetValue(PageItemRsnProperty, value);
    }

    public double LaneHeight
    {
        get => (double)GetValue(LaneHeightProperty);
        set => SetValue(LaneHeightProperty, value);
    }

    public DateTime Minimum
    {
        get => (DateTime)GetValue(MinimumProperty);
        private set => SetValue(MinimumProperty, value);
    }

    public DateTime Maximum
    {
        get => (DateTime)GetValue(MaximumProperty);
        private set => SetValue(MaximumProperty, value);
    }

    public DateTime Now
    {
        get => (DateTime)GetValue(NowProperty);
        private set => SetValue(NowProperty, value);
    }

    public IEnumerable<ulong> ChannelRsns
    {
        get => (IEnumerable<ulong>)GetValue(ChannelRsnsProperty);
        set => SetValue(ChannelRsnsProperty, value);
    }

    /// <summary>
    /// Deduplicates the incoming RSNs while keeping first-seen order, so {3, 1, 3} becomes [3, 1].
    /// It then rebuilds nodes for those channels, recomputes lanes and refreshes the channel
    /// assignment submenu. A saved channel order is not applied here; LoadChannelOrder does that
    /// when the control loads.
    /// </summary>
    private static void ChannelRsnsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        if (obj is SchedulingBar sender && e.NewValue is not null)
        {
            var temp = e.NewValue as IEnumerable<ulong>;
            sender._channelRsns = temp.Distinct().ToList();
            sender.RebuildOccurrenceNodeList();
            sender.FilterLanes();

            sender.channelAssignmentMenuItem.ItemsSource = sender.Channels;

            sender.OnPropertyChanged(nameof(Channels));
            sender.OnPropertyChanged(nameof(ChannelLabels));
        }
    }

    public int Resolution
    {
        get => (int)GetValue(ResolutionProperty);
        set => SetValue(ResolutionProperty, value);
    }

    public bool IsReadOnly
    {
        get => (bool)GetValue(IsReadOnlyProperty);
        set => SetValue(IsReadOnlyProperty, value);
    }

    public bool IsViewOnly
    {
        get => (bool)GetValue(IsViewOnlyProperty);
        set => SetValue(IsViewOnlyProperty, value);
    }

    public int StartRow
    {
        get => (int)GetValue(StartRowProperty);
        set => SetValue(StartRowProperty, value);
    }

    public int RowCount
    {
        get => (int)GetValue(RowCountProperty);
        set => SetValue(RowCountProperty, value);
    }

    public List<ChannelDescription> ChannelDescriptions
    {
        get => (List<ChannelDescription>)GetValue(ChannelDescriptionProperty);
        set => SetValue(ChannelDescriptionProperty, value);
    }

    public IDictionary<OccurrenceNode, IDictionary<ulong, int>> LaneOffsets
    {
        get => (IDictionary<OccurrenceNode, IDictionary<ulong, int>>)GetValue(LaneOffsetsProperty);
        set => SetValue(LaneOffsetsProperty, value);
    }

    public int ZoomedMinutes
    {
        get => (int)GetValue(ZoomedMinutesProperty);
        set => SetValue(ZoomedMinutesProperty, value);
    }

    public IEnumerable<OccurrenceNode> Nodes => _nodes;

    /// <summary>
    /// Resolves each RSN in _channelRsns order through _schedule.Channels and drops those that
    /// return null. The query is lazy, so each enumeration reads the schedule again.
    /// </summary>
    public IEnumerable<SchedulingChannel> Channels
    {
        get
        {
            if (_channelRsns is not null)
            {
                return _channelRsns
                    .Select(channelRsn => new { channelRsn, channel = _schedule.Channels[channelRsn] })
                    .Where(a => a.channel != null)
                    .Select(a => a.channel);
            }
            return Enumerable.Empty<SchedulingChannel>();
        }
    }

    public IEnumerable<ChannelDescription> ChannelLabels => _channelLabels;

    /// <summary>
    /// Reloads every node from Minimum onward and drops the selection. The selection is restored
    /// only when _selectedNodeTime and _selectedEvent were both stored beforehand.
    /// </summary>
    private void RebuildOccurrenceNodeList()
    {
        _nodes.Clear();
        _selectedNode = null;

        AddNewNodes(Minimum, true);

        // The search starts one tick early, so a node beginning exactly at the stored time is
        // found. Both stored values are then cleared, so a later rebuild does not reselect.
        if (_selectedNodeTime != DateTime.MinValue && _selectedEvent is not null)
        {
            int index;
            _selectedNode = FindNextNode(_selectedNodeTime.AddTicks(-1), out index, null, _selectedEvent);
            _selectedNodeTime = DateTime.MinValue;
            _selectedEvent = null;
        }
    }

    /// <summary>
    /// For each shown channel and each of its events, collects the occurrences that overlap the
    /// window from begin minus 6 hours to Maximum plus 6 hours. Each node is tagged with the
    /// channel it was found under. Unless the event shows collisions, an occurrence starting before
    /// the previously kept one of the same event ends is skipped.
    /// </summary>
    private void AddNewNodes(DateTime begin, bool rebuild)
    {
        if (_channelRsns is null)
        {
            return;
        }

        // Example: begin 08:00 and Maximum 20:00 give a search from 02:00 to 02:00 on the next
        // day.
        TimeSpan buffer = new TimeSpan(6, 0, 0);
        DateTime searchBegin = begin - buffer;
        DateTime searchEnd = Maximum + buffer;

        List<OccurrenceNode> newNodes = new List<OccurrenceNode>();

        // Iterate over the relevant schedule channels
        foreach (SchedulingChannel channel in Channels)
        {
            // Iterate over each event in the schedule channel
            foreach (ScheduledEvent schedEvent in channel.Events)
            {
                DateTime maxEnd = DateTime.MinValue;
                int numNodesAdded = 0;

                // With rebuild, the first element of OccurrencesBefore(searchBegin) is also added
                // when it is still running at searchBegin, and its end seeds the collision window.
                if (rebuild)
                {
                    ScheduledEvent.Node previousOccurrence = schedEvent.OccurrencesBefore(searchBegin).FirstOrDefault();

                    if (previousOccurrence is not null && previousOccurrence.End > searchBegin)
                    {
                        OccurrenceNode occurrenceNode = new OccurrenceNode(previousOccurrence, channel.Rsn);
                        if (RuntimeSettings.Instance.FixDaylightSavingsTimeOffset && IsDstCritical(schedEvent))
                        {
                            occurrenceNode.IsDstCritical = true;
                        }
                        // Duplicates are checked against _nodes, not newNodes, using
                        // OccurrenceNode.Equals. After the Clear in RebuildOccurrenceNodeList,
                        // _nodes is empty at this point.
                        if (!_nodes.Contains(occurrenceNode))
                        {
                            newNodes.Add(occurrenceNode);
                        }

                        maxEnd = occurrenceNode.End;
                        ++numNodesAdded;
                    }
                }

                foreach (ScheduledEvent.Node node in schedEvent.OccurrencesAfter(searchBegin + TimeSpan.FromTicks(1)))
                {
                    // The walk stops at the first null, the first occurrence starting at or after
                    // searchEnd, the first that ended by searchBegin, or after MaxNodes
                    // occurrences.
                    if (node is null || node.Begin >= searchEnd || node.End <= searchBegin || numNodesAdded >= MaxNodes)
                    {
                        break;
                    }

                    // Example without ShowCollisions: the kept occurrence ends at 10:30, so one
                    // beginning at 10:15 is skipped, while one beginning at 10:30 is kept.
                    if (maxEnd <= node.Begin || schedEvent.ShowCollisions)
                    {
                        OccurrenceNode occurrenceNode = new OccurrenceNode(node, channel.Rsn);
                        if (RuntimeSettings.Instance.FixDaylightSavingsTimeOffset && IsDstCritical(schedEvent))
                        {
                            occurrenceNode.IsDstCritical = true;
                        }
                        if (!_nodes.Contains(occurrenceNode))
                        {
                            newNodes.Add(occurrenceNode);
                        }
                        maxEnd = occurrenceNode.End;
                    }

                    // Skipped occurrences still count toward MaxNodes.
                    ++numNodesAdded;
                }
            }
        }

        // Re-sort node list then insert each node.
        // This is a little optimization to avoid adding and immediately
        // resorting each event one by one.
        newNodes.Sort();
        // AddRange appends after any existing items; the collection stays sorted only because the
        // rebuild emptied it first.
        _nodes.AddRange(newNodes);
    }

    /// <summary>
    /// Walks from the start and removes nodes whose EffectiveEnd is before Minimum. It stops at the
    /// first node beginning at or after Minimum, which the sort order makes valid. Nodes that
    /// started before Minimum but are still running stay.
    /// </summary>
    private void RemovePastNodes()
    {
        var minimum = Minimum;
        var i = 0;
        while (i < _nodes.Count)
        {
            var node = _nodes[i];
            if (node.EffectiveBegin >= minimum)
            {
                break;
            }

            if (node.EffectiveEnd < minimum)
            {
                _nodes.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }
    }

    private void UpdateTimeFrame()
    {
        UpdateTimeFrame(Now);
    }

    /// <summary>
    /// The target frame is the time rounded to the minute, minus SchedulerPastRange to plus
    /// SchedulerFutureRange. Example with a 2 h past range and a 10 h future range: at 12:34:00 the
    /// frame is 10:34 to 22:34. A later call within 12:34 matches both bounds and does nothing; at
    /// 12:35 both differ, so the frame moves and nodes are rebuilt.
    /// </summary>
    private void UpdateTimeFrame(DateTime time)
    {
        var now = time.RoundTimeToMinute();
        var minimum = Minimum.RoundTimeToMinute();
        var maximum = Maximum.RoundTimeToMinute();

        var min = now - UserSettings.Instance.SchedulerPastRange;
        var max = now + UserSettings.Instance.SchedulerFutureRange;

        // The rebuild runs only when both rounded bounds differ from the new ones.
        if (minimum != min && maximum != max)
        {
            SchedulingPanel.SetMinimum(this, min);
            SchedulingPanel.SetMaximum(this, max);
            RebuildOccurrenceNodeList();
            FilterLanes();
        }
    }

    private ScrollViewer GetNodePanelScrollViewer()
    {
        // Returns null until nodeList has its template applied.
        return nodeList.Template.FindName("nodePanelScroll", nodeList) as ScrollViewer;
    }

    private SchedulingChannel GetSelectedSchedulingChannel()
    {
        ChannelDescription channelDescription = _schedulingPanel.SelectedChannel;
        return channelDescription?.Channel;
    }

    private SchedulingChannel GetSchedulingChannel(ulong rsn)
    {
        SchedulingChannel channel = null;
        var channels = Channels;

        if (channels.Any())
            channel = channels.Where(channel => channel.Rsn == rsn).FirstOrDefault();

        return channel;
    }

    /// <summary>
    /// Scrolls so that Now sits just right of the now button. The offset is Now's position minus 1,
    /// minus nowBorder's x plus nowButton's x and width, clamped at 0. Example: Now at 2000 px and
    /// a 150 px control bar give 1849.
    /// </summary>
    private void ScrollToNow()
    {
        ScrollViewer scrollViewer = GetNodePanelScrollViewer();
        if (scrollViewer != null)
        {
            double controlBarWidth = VisualTreeHelper.GetOffset(nowBorder).X;
            controlBarWidth += VisualTreeHelper.GetOffset(nowButton).X + nowButton.ActualWidth;

            // Zero means nothing is laid out yet; a quarter of the list width is used instead.
            if (controlBarWidth == 0)
            {
                controlBarWidth += nodeList.ActualWidth / 4.0;
            }

            double now = SchedulingPanel.TimeToPosition(Now, this) - 1;
            scrollViewer.ScrollToHorizontalOffset(Math.Max(0.0, now - controlBarWidth));
        }
    }

    /// <summary>
    /// Same placement as ScrollToNow, but for any time; the fallback before layout is half the list
    /// width.
    /// </summary>
    private void ScrollToTime(DateTime time)
    {
        ScrollViewer scrollViewer = GetNodePanelScrollViewer();
        if (scrollViewer != null)
        {
            double controlBarWidth = VisualTreeHelper.GetOffset(nowBorder).X;
            controlBarWidth += VisualTreeHelper.GetOffset(nowButton).X + nowButton.ActualWidth;

            if (controlBarWidth == 0)
            {
                controlBarWidth += nodeList.ActualWidth / 2.0;
            }

            double d = SchedulingPanel.TimeToPosition(time, this) - 1;
            scrollViewer.ScrollToHorizontalOffset(Math.Max(0.0, d - controlBarWidth));
        }
    }

    /// <summary>
    /// With now set, this also moves Now, so the frame and the now marker follow. Otherwise only
    /// the frame is centred on the target time. The range message lets the remote side send data
    /// for the new frame.
    /// </summary>
    private void JumpTo(DateTime time, bool now)
    {
        Action onLayoutUpdated;
        if (now)
        {
            Now = time;

            onLayoutUpdated = () =>
            {
                ScrollToNow();
            };
        }
        else
        {
            onLayoutUpdated = () =>
            {
                ScrollToTime(time);
            };
        }

        // These will update if the time is far away from the minimum/maximum
        UpdateTimeFrame(time);

        if (_panelContext != null)
        {
            var schedulingEnquireRangeMessage = new SchedulingEnquireRangeMessage(Minimum, Maximum);
            _panelContext.RaiseDispatchRemoteMessage(this, schedulingEnquireRangeMessage);
        }

        // The scroll is invoked directly, after UpdateTimeFrame, so it sees the new Minimum and
        // Maximum.
        onLayoutUpdated();
    }

    /// <summary>
    /// The stored step is used only when it is a valid index, 0 to 7; otherwise the current zoom
    /// stays.
    /// </summary>
    private void LoadResolution()
    {
        int zoomStep;
        if (UserSettings.Instance.SchedulerZoomStep.TryGetValue(_panelNumber, out zoomStep) && zoomStep >= 0 && zoomStep < Resolutions.Length)
        {
            _zoomStepIndex = zoomStep;
            Resolution = Resolutions[zoomStep];
        }
    }

    private void LoadChannelOrder()
    {
        // TryGetValue leaves channelOrder null when no order is saved for this page item, and the
        // current order is kept.
        UserSettings.Instance.ChannelOrder.TryGetValue(PageItemRsn, out var channelOrder);
        if (channelOrder is not null)
        {
            _channelRsns = OrderChannels(channelOrder);
            FilterLanes();
        }
    }

    private void SaveResolutionSetting()
    {
        // Stored per panel number, which is -1 when no panel context was found.
        UserSettings.Instance.SchedulerZoomStep[_panelNumber] = _zoomStepIndex;
    }

    /// <summary>
    /// Puts saved channels first, then appends the rest in their current order. Example: saved
    /// order [5, 2, 9] and current [2, 7, 5] drop 9, then concatenate to [5, 2, 2, 7, 5], and
    /// Distinct gives [5, 2, 7]. Returns null when there are no channels, which makes FilterLanes
    /// do nothing.
    /// </summary>
    private List<ulong> OrderChannels(IEnumerable<ulong> channelOrder)
    {
        List<ulong> channelRsns = _channelRsns;
        // Remove channels from channel order that do not exist or are not assigned to this panel
        if (channelRsns is not null)
        {
            return channelOrder.Where(channelRsn => channelRsns.Contains(channelRsn))
                            // Add the remaining channels to the end in their current order
                            .Concat(channelRsns).ToList().Distinct().ToList();
        }
        return null;
    }

    /// <summary>
    /// Works on a copy of _channelRsns: it builds the per-channel node lists, stacks lanes and
    /// publishes the result. A null result, when a channel is missing from the schedule, clears the
    /// labels but leaves ChannelDescriptions and LaneOffsets at their previous values.
    /// </summary>
    private void FilterLanes()
    {
        var channelRsns = _channelRsns;
        if (channelRsns is not null)
        {
            var channelRsnsCopy = channelRsns.ToList();

            BuildChannelList(channelRsnsCopy);

            var channelDescriptionsFiltered = new List<ChannelDescription>();

            if (IsViewOnly)
            {
                channelDescriptionsFiltered = FilterChannelsWallMode(channelRsnsCopy);
            }
            else
            {
                channelDescriptionsFiltered = FilterChannels(channelRsnsCopy);
            }


            if (channelDescriptionsFiltered is null)
            {
                _channelLabels.Clear();
            }
            else
            {
                // _laneOffsets is filled as a side effect of the filter call above, so it is
                // published only after that call.
                LaneOffsets = _laneOffsets;
                ChannelDescriptions = channelDescriptionsFiltered;
                SetChannelLabelHeights();
            }
        }
    }

    /// <summary>
    /// Sets each label's height to lanes times _laneHeight; for example, 3 lanes at 50 give 150. A
    /// null or empty list leaves the existing labels untouched.
    /// </summary>
    private void SetChannelLabelHeights()
    {
        List<ChannelDescription> channelDescriptions = ChannelDescriptions;

        if (channelDescriptions is not null && channelDescriptions.Any())
        {
            _channelLabels.Clear();

            double local_laneHeight = _laneHeight;

            channelDescriptions.ForEach(channel =>
            {
                channel.ChannelHeight = channel.Lanes * local_laneHeight;
            });

            _channelLabels.AddRange(channelDescriptions);
        }
    }

    /// <summary>
    /// Produces one description per channel with all its lanes, and zero for both of the last two
    /// ChannelDescription arguments. The lookup in _channelNodeLists cannot miss, because
    /// BuildChannelList keyed the same list.
    /// </summary>
    private List<ChannelDescription> FilterChannels(List<ulong> channelRsns)
    {
        var adjustedChannelDescriptions = new List<ChannelDescription>();

        // iterate filtered channels, and correct overlapping events within individual channels. This will make them
        // overlap with events from other channels in case there are any. DOES NOT HANDLE ADJUSTING FOR PRE AND POST ROLL!!! 
        foreach (var channelRsn in channelRsns)
        {
            // Lane offsets are computed before the schedule check, so the first channel missing
            // from the schedule returns null and discards the descriptions built so far.
            var laneOffsetCount = CalculateNodeOffsets(_channelNodeLists[channelRsn], channelRsn);
            if (_schedule.Channels[channelRsn] is null)
            {
                return null;
            }
            adjustedChannelDescriptions.Add(new ChannelDescription(GetSchedulingChannel(channelRsn), laneOffsetCount, 0, 0));

        }
        return adjustedChannelDescriptions;
    }

    /// <summary>
    /// Takes enough channels from ChannelDescriptions to fill the space of the Scheduler Bar based on the
    /// StartRow and RowCount properties
    /// </summary>
    /// <param name="channelRsns"> Rsn's from pgitm_channels field of Channels specified by the page items </param>
    /// <returns> Adjusted channels accounting for maximum screen space</returns>
    private List<ChannelDescription> FilterChannelsWallMode(List<ulong> channelRsns)
    {
        // Example: channels with 3, 2 and 4 lanes, StartRow 4 and RowCount 3. The first channel is
        // skipped, leaving 1. The second is added with delay 1 and overflow 0, and the screen size
        // drops to 2. The third is added with delay 0 and overflow 2, showing its first two lanes.
        // A StartRow beyond all lanes, or a RowCount of 0 or less, gives an empty list.
        var adjustedChannelDescriptions = new List<ChannelDescription>();

        // this is the total scroller screen size in units of rows
        int screenSize = RowCount;

        // If the screen size isn't zero continue
        if (screenSize > 0)
        {
            // local copy indicating the current index of the Channel Description list
            int startingChannelRow = StartRow;

            // Bool indicates if we have hit the starting channel
            bool skipChannels = startingChannelRow == 0;

            // Iterate over the ChannelDescriptions starting at each one found in specified row and ending at the end of the screen
            foreach (ulong channelRsn in channelRsns)
            {
                var laneOffsetCount = CalculateNodeOffsets(_channelNodeLists[channelRsn], channelRsn);
                SchedulingChannel channel = _schedule.Channels[channelRsn];

                if (channel is null)
                {
                    // As in FilterChannels, one channel missing from the schedule makes the whole
                    // filter return null.
                    return null;
                }

                // If we have not hit the next highlighted channel
                if (!skipChannels)
                {
                    // If the starting row starts after the current channel description skip it
                    if (startingChannelRow >= laneOffsetCount)
                    {
                        startingChannelRow -= laneOffsetCount;
                    }
                    // We hit a channel
                    else
                    {
                        int delayLanes = startingChannelRow;
                        int overflow = 0;

                        // If the end of the screen causes an overflow adjust accordingly
                        if ((startingChannelRow + screenSize) < laneOffsetCount)
                        {
                            // Lanes hidden below the screen; for example, starting row 1 and
                            // screen size 2 in a 5-lane channel hide 5 - 3 = 2.
                            overflow = Math.Abs(startingChannelRow + screenSize - laneOffsetCount);
                        }

                        adjustedChannelDescriptions.Add(new ChannelDescription(GetSchedulingChannel(channelRsn), laneOffsetCount, delayLanes, overflow));

                        // set skipChannels to true so that further channels are not skipped
                        skipChannels = true;

                        // adjust the screensize so that we don't go over
                        screenSize -= laneOffsetCount - delayLanes;
                    }
                }
                else
                {
                    // We are beyond the starting channel and we are starting at the first lane
                    if (screenSize <= 0)
                    {
                        break;
                    }

                    int delayLanes = 0;
                    int overflow = 0;

                    if ((screenSize - laneOffsetCount) < 0)
                    {
                        // The last partly visible channel records how many of its lanes fall below
                        // the bottom.
                        overflow = laneOffsetCount - screenSize;
                    }

                    adjustedChannelDescriptions.Add(new ChannelDescription(GetSchedulingChannel(channelRsn), laneOffsetCount, delayLanes, overflow));
                    screenSize -= laneOffsetCount;
                }
            }
        }
        return adjustedChannelDescriptions;
    }

    /// <summary>
    /// This function builds the _channelNodeLists and the _laneOffsets
    /// </summary>
    /// <param name="channelRsns"> List of filtered rsn</param>
    private void BuildChannelList(IEnumerable<ulong> channelRsns)
    {
        _channelNodeLists.Clear();
        _laneOffsets.Clear();

        // Using a mask build a list of nodes, filtering down to nodes assigned to the following channels
        var nodesSelected = Nodes;

        // need to create a list of lists for each node
        channelRsns.ForEach(rsn => _channelNodeLists.Add(rsn, nodesSelected.Where(e => e.CurrentChannelRsn == rsn).ToList()));
    }

    /// <summary>
    /// Calculates how many levels a list of nodes takes up in a channel.
    /// If an index in list of nodes is overlapping with another index 
    /// in the list of nodes it will readjust the position of that node to
    /// ensure that it does not overlap.
    /// </summary>
    /// <returns> int (the number of deep levels a node is overlapping) </returns>
    private int CalculateNodeOffsets(List<OccurrenceNode> channelNodes, ulong channel)
    {
        // stack indicating how many levels this channel listing is going to take up
        int currentChannelOffset = 0;

        bool recheckOffsets = false;
        // this loop serves as a re-check to ensure everything has the right lane offset
        do
        {
            OccurrenceNode leftNode = null;
            recheckOffsets = false;

            foreach (OccurrenceNode node in channelNodes)
            {
                // A node with no offset yet (-1) starts in the top lane.
                if (GetLaneOffset(node, channel) < 0)
                {
                    SetLaneOffset(node, channel, 0);
                }

                if (GetLaneOffset(node, channel) == currentChannelOffset)
                {
                    // Overlap is tested on the raw Begin and End, without preroll or postroll.
                    if (leftNode is not null && leftNode.End > node.Begin && GetLaneOffset(leftNode, channel) == GetLaneOffset(node, channel) && leftNode != node)
                    {
                        SetLaneOffset(node, channel, currentChannelOffset + 1);
                        recheckOffsets = true;
                    }
                    else
                    {
                        leftNode = node;
                    }
                }
            }
            currentChannelOffset++;

        } while (recheckOffsets);
        return currentChannelOffset;
    }

    /// <summary>
    /// Returns the LaneOffset of a node for a specific channel
    /// </summary>
    private int GetLaneOffset(OccurrenceNode eventNode, ulong channel)
    {
        // Returns -1 when the node has no entry for this channel, which CalculateNodeOffsets
        // treats as unassigned.
        IDictionary<ulong, int> channelDict = null;

        if (_laneOffsets.TryGetValue(eventNode, out channelDict))
        {
            var locOff = 0;
            if (channelDict.TryGetValue(channel, out locOff))
            {
                return locOff;
            }
        }

        return -1;
    }

    private void SetLaneOffset(OccurrenceNode eventNode, ulong channel, int offset)
    {
        // Creates the inner per-channel dictionary on first use, so one node can hold a different
        // lane in each channel.
        if (!_laneOffsets.TryGetValue(eventNode, out var channelDict))
        {
            channelDict = new Dictionary<ulong, int>();
            _laneOffsets[eventNode] = channelDict;
        }

        channelDict[channel] = offset;
    }

    private IntPtr GetWindowHandle()
    {
        // Requires the control to be shown in an HwndSource-backed window; the handle owns the
        // Windows Forms dialogs.
        return (PresentationSource.FromVisual(this) as HwndSource).Handle;
    }

    /// <summary>
    /// Rounds both drag ends to the closest minute and returns them earliest first. Example: a drag
    /// from 10:14:40 back to 09:50:10 gives 09:50 to 10:15.
    /// </summary>
    private Tuple<DateTime, DateTime> GetTimeFrame()
    {
        var currentTime = _dragTime.RoundTimeToClosestMinute();
        var originaltime = _dragBeginTime.RoundTimeToClosestMinute();

        if (currentTime < originaltime)
        {
            return Tuple.Create(currentTime, originaltime);
        }
        else
        {
            return Tuple.Create(originaltime, currentTime);
        }
    }

    private void AbortDrag()
    {
        // Releases capture only when a SchedulingPanel holds it; the pending rectangle is cleared
        // in every case.
        if (_isDragging)
        {
            (Mouse.Captured as SchedulingPanel)?.ReleaseMouseCapture();
            _dragAdorner?.EndDrag();
        }

        _dragRect = null;
        _isDragging = false;
    }

    /// <summary>
    /// Handles the panel proxy's dialog-open refresh after SendEventDialogOpen has sent its
    /// request. The editor opens only if a request is expected, the event exists in the schedule
    /// and the bar is not view-only. The flag is cleared first, so each request opens at most one
    /// editor.
    /// </summary>
    private void CommandDialogOpen_Refresh(object sender, EventArgs e)
    {
        var dialogOpenCommand = (DialogOpenCommand)sender;
        ScheduledEvent item = Kernel.Instance.Schedule.FindEvent(dialogOpenCommand.ObjectRsn);

        if (_isExpectEditEvent && item is not null && !IsViewOnly)
        {
            _isExpectEditEvent = false;
            SchedulingBar schedulingBar = this;
            if (schedulingBar is not null)
            {
                var source = schedulingBar.Channels.Where(channel => channel.ChannelType == ChannelType.Event);
                // With no event-type channel on this bar, no editor opens, but the expectation is
                // already consumed.
                if (source.Any())
                {
                    var windowHandle = GetWindowHandle();
                    var eventContext = new WinFormsRecordingContext(item, source.ToArray(), _panelContext, new Win32Window(windowHandle), System.Windows.Forms.Screen.FromHandle(windowHandle));
                    eventContext.EditEvent();
                }
            }
        }
    }

    /// <summary>
    /// Does nothing while the panel proxy is recording or in view-only mode. Read-only shows the
    /// event dialog locally. Otherwise a command message is sent and the editor opens later in
    /// CommandDialogOpen_Refresh.
    /// </summary>
    private void SendEventDialogOpen(ScheduledEvent scheduledEvent)
    {
        if (_panelContext != null && _panelContext.PanelProxy.IsRecording)
        {
            return;
        }

        if (!IsViewOnly)
        {
            if (IsReadOnly)
            {
                var windowHandle = GetWindowHandle();
                using (var dialog_ScheduleEvent = new Dialog_ScheduleEvent(scheduledEvent, Channels.ToArray(), false, true))
                {
                    dialog_ScheduleEvent.ShowDialog(new Win32Window(windowHandle));
                }
            }
            else
            {
                // This check also covers a missing panel context, which the check at the top lets
                // through.
                if (_panelContext == null || _panelContext.PanelProxy.IsRecording)
                {
                    return;
                }
                var schedulingCommandMessage = new SchedulingCommandMessage(scheduledEvent)
                {
                    Command = "EventDialogOpen"
                };
                // Arms CommandDialogOpen_Refresh and starts the expiry that updateTimer_Tick
                // checks.
                _isExpectEditEvent = true;
                _expectingEditEventTicks = Base.Time.TickCount;
                _panelContext.RaiseDispatchRemoteMessage(this, schedulingCommandMessage);
            }
        }
    }

    private void SendRemoveEvent(ScheduledEvent scheduledEvent)
    {
        // Removal is an ordinary event update with CreationDisposition.Cancel; the passed event
        // itself is changed.
        scheduledEvent.CreationDisposition = CreationDisposition.Cancel;
        SendEvent(scheduledEvent);
    }

    private void SendEvent(ScheduledEvent scheduledEvent)
    {
        var message = new ScheduledEventMessage(scheduledEvent);
        // Without a panel context, nothing is sent.
        _panelContext?.RaiseDispatchRemoteMessage(this, message);
    }

    private void ShowModifyOccurenceNodeDialog(OccurrenceNode node)
    {
        using (var dialog_ModifyNode = new Dialog_ModifyNode(node))
        {
            var windowHandle = GetWindowHandle();
            var dialogResult = dialog_ModifyNode.ShowDialog(new Win32Window(windowHandle));

            // OK sends the whole event, including the changed occurrence; Abort falls through to
            // the full event editor.
            if (dialogResult == System.Windows.Forms.DialogResult.OK)
            {
                SendEvent(node.Event);
            }
            else if (dialogResult == System.Windows.Forms.DialogResult.Abort)
            {
                SendEventDialogOpen(node.Event);
            }
        }
    }

    private void NewEvent(DateTime start, ulong channelRsn) => NewEvent(start, DateTime.MinValue, channelRsn);

    /// <summary>
    /// A DateTime.MinValue end means a default duration of 30 minutes. The new event is only handed
    /// to the dialog flow; it is not added to the schedule here.
    /// </summary>
    private void NewEvent(DateTime start, DateTime end, ulong channelRsn)
    {
        TimeSpan duration;
        if (end == DateTime.MinValue)
        {
            duration = new TimeSpan(0, 30, 0);
        }
        else
        {
            duration = end - start;
        }

        ScheduledEvent scheduledEvent = new ScheduledEvent(_schedule, start, duration);

        scheduledEvent.AddChannel(channelRsn);
        SendEventDialogOpen(scheduledEvent);
    }

    private OccurrenceNode FindNextNode(DateTime time, SchedulingChannel channel)
    {
        int index;
        return FindNextNode(time, out index, channel, null);
    }

    /// <summary>
    /// Finds the first node at or after time, then moves forward to the first node on the given
    /// channel, then to the first one of the given event. Returns null, with index -1, when a scan
    /// runs off the end. index keeps the position from the channel scan and is not advanced by the
    /// event scan.
    /// </summary>
    private OccurrenceNode FindNextNode(DateTime time, out int index, SchedulingChannel channel, ScheduledEvent scheduledEvent)
    {
        ObservableCollectionEx<OccurrenceNode> occNodes = _nodes;

        // The probe node has no event, so its EffectiveBegin is exactly time. With equal keys, the
        // binary search may land on any of them.
        int i = occNodes.BinarySearch(new OccurrenceNode(time));
        if (i < 0)
        {
            // The complement turns a miss into the insertion point, the first node with a later
            // EffectiveBegin.
            i = ~i;
        }

        if (channel is not null)
        {
            while (i < occNodes.Count)
            {
                if (occNodes[i].CurrentChannelRsn == channel.Rsn)
                {
                    break;
                }
                ++i;
            }
        }

        if (i < occNodes.Count)
        {
            index = i;

            if (scheduledEvent is not null)
            {
                while (occNodes[i].Event != scheduledEvent)
                {
                    ++i;
                    if (i >= occNodes.Count)
                    {
                        index = -1;
                        return null;
                    }
                }
            }

            return occNodes[i];
        }

        index = -1;
        return null;
    }

    private OccurrenceNode FindPreviousNode(DateTime time) => FindPreviousNode(time, null);

    /// <summary>
    /// Steps one position back from the binary search hit or insertion point, then backwards to the
    /// first node on the channel. With no channel, any node qualifies. An exact EffectiveBegin
    /// match at the returned index is itself excluded.
    /// </summary>
    private OccurrenceNode FindPreviousNode(DateTime time, SchedulingChannel channel)
    {
        ObservableCollectionEx<OccurrenceNode> occNodes = _nodes;

        int i = occNodes.BinarySearch(new OccurrenceNode(time));
        if (i < 0)
        {
            i = ~i;
        }

        --i;

        if (channel is not null)
        {
            while (i >= 0)
            {
                if (occNodes[i].CurrentChannelRsn == channel.Rsn)
                {
                    break;
                }
                --i;
            }
        }

        if (i < occNodes.Count && i >= 0)
        {
            return occNodes[i];
        }
        else
        {
            return null;
        }
    }

    private void UpdateVisualTimeRange()
    {
        // Turns the visible pixel span into start and end times for the range labels; a visible
        // vertical scrollbar narrows the span.
        var start = _schedulingPanel.HorizontalOffset;
        var end = start + RenderSize.Width;

        ScrollViewer scrollViewer = GetNodePanelScrollViewer();
        if (scrollViewer is not null && scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
        {
            end -= SystemParameters.VerticalScrollBarWidth;
        }

        var time = Time.Instance.Now.RoundTimeToSecond();
        var timeStart = SchedulingPanel.PositionToTime(start, _schedulingPanel);
        var timeEnd = SchedulingPanel.PositionToTime(end, _schedulingPanel);

        // Italic marks a range end that falls on the same day of the year as the current time.
        leftRangeBlock.FontStyle = timeStart.DayOfYear == time.DayOfYear ? FontStyles.Italic : FontStyles.Normal;
        rightRangeBlock.FontStyle = timeEnd.DayOfYear == time.DayOfYear ? FontStyles.Italic : FontStyles.Normal;

        leftRangeBlock.Text = timeStart.ToString(UserSettings.Instance.DateTimeFormat);
        rightRangeBlock.Text = timeEnd.ToString(UserSettings.Instance.DateTimeFormat);
    }

    private void SetDefaultTimeClip()
    {
        // CollapsedChannelHeight serves as a fixed margin before the desired widths of both
        // control bar panels are added.
        _timeFrameControlBarWidth = CollapsedChannelHeight;


        _timeFrameControlBarWidth += leftControlBarPanel.Children.OfType<UIElement>().Sum(child => child is null ? 0 : child.DesiredSize.Width);
        _timeFrameControlBarWidth += rightControlBarPanel.Children.OfType<UIElement>().Sum(child => child is null ? 0 : child.DesiredSize.Width);
        SetCurentTimeClipVisibility();
    }

    /// <summary>
    /// Shows timeRangeLabel only when the control bars fit. Example: width 800, left panel 300 and
    /// total bar width 400 give 800 - 300 + 35 = 535 &gt; 400, so it is visible. A bar width of
    /// zero, or one not below the render width, always collapses it.
    /// </summary>
    private void SetCurentTimeClipVisibility()
    {
        var sizeWidth = RenderSize.Width;
        var nowLabelWidth = 35;
        if (_timeFrameControlBarWidth < sizeWidth && _timeFrameControlBarWidth > 0)
        {
            if ((sizeWidth - leftControlBarPanel.RenderSize.Width) + nowLabelWidth > _timeFrameControlBarWidth)
            {
                timeRangeLabel.Visibility = Visibility.Visible;
            }
            else
            {
                timeRangeLabel.Visibility = Visibility.Collapsed;
            }
        }
        else
        {
            timeRangeLabel.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Picks from this year's daylight changes whichever transition, Start or End, lies nearest to
    /// Now. Within a day of Now, the automatic mode is used, and a nearest Start is moved one hour
    /// later. Otherwise manual mode is set and the threshold is chosen again from the branches
    /// below, which can fall back to the later of last year's two transitions. Threshold2 is always
    /// Threshold1 plus one hour.
    /// </summary>
    private void InitDstFixing()
    {
        var time = Now;
        var tz = TimeZone.CurrentTimeZone;
        var dlt = tz.GetDaylightChanges(time.Year);

        var a = Math.Abs((time - dlt.Start).Ticks);
        var b = Math.Abs((time - dlt.End).Ticks);

        DaylightSavingTimeThreshold1 = a <= b ? dlt.Start : dlt.End;

        if (time.AddDays(1) < DaylightSavingTimeThreshold1)
        {
            _doFixingDaylightSavingTimeOffsetsManuel = true;
            var prevDlt = tz.GetDaylightChanges(time.Year - 1);

            if (DaylightSavingTimeThreshold1 == dlt.Start)
            {
                if (dlt.Start > dlt.End)
                {
                    DaylightSavingTimeThreshold1 = dlt.End;
                }
                else if (dlt.Start < dlt.End)
                {
                    DaylightSavingTimeThreshold1 = prevDlt.Start > prevDlt.End ? prevDlt.Start : prevDlt.End;
                }
            }
            else
            {
                if (dlt.End > dlt.Start)
                {
                    DaylightSavingTimeThreshold1 = dlt.Start;
                }
                else if (dlt.End < dlt.Start)
                {
                    DaylightSavingTimeThreshold1 = prevDlt.Start > prevDlt.End ? prevDlt.Start : prevDlt.End;
                }
            }
        }
        else
        {
            _doFixingDaylightSavingTimeOffsetsManuel = false;
            if (DaylightSavingTimeThreshold1 == dlt.Start)
            {
                DaylightSavingTimeThreshold1 = DaylightSavingTimeThreshold1.AddHours(1);
            }
        }

        DaylightSavingTimeThreshold2 = DaylightSavingTimeThreshold1.AddHours(1);
    }

    /// <summary>
    /// An event counts as DST-critical when its first occurrence begins before Threshold1 and
    /// repeats weekly or monthly.
    /// </summary>
    private bool IsDstCritical(ScheduledEvent scheduledEvent)
    {
        var occ = scheduledEvent.Occurrences.First();

        return occ.Begin < DaylightSavingTimeThreshold1 &&
            (occ.RepeatMode == RepeatMode.Weekly || occ.RepeatMode == RepeatMode.Monthly);
    }

    /// <summary>
    /// Goes through every event in the schedule, not only those on this bar's channels. In
    /// automatic mode, when the previous calculation succeeds and its node lies at or after the
    /// threshold, the series is split: a clone from the next calculated pair carries on with the
    /// same repeat masks, and the original ends one minute before the threshold. Otherwise the
    /// first occurrence is moved to the next calculated pair. Each changed event is sent and
    /// logged.
    /// </summary>
    private void FixDaylightSavingTimeOffsets()
    {
        DateTime node = default;
        ScheduledModifiedNode? modified = null;

        foreach (var scheduledEvent in _schedule.Events.Values)
        {
            if (IsDstCritical(scheduledEvent))
            {
                var occ = scheduledEvent.Occurrences.First();
                var before = DaylightSavingTimeThreshold1;
                bool isFixed = false;
                if (scheduledEvent.CalculatePreviousOccurrence(DaylightSavingTimeThreshold1, out before, out node, out modified) && node >= DaylightSavingTimeThreshold1 && !_doFixingDaylightSavingTimeOffsetsManuel)
                {
                    if (scheduledEvent.CalculateNextOccurrence(DaylightSavingTimeThreshold1, out before, out node, out modified))
                    {
                        var clonedEvent = scheduledEvent.CloneOccurrence(before, node);
                        clonedEvent.Occurrences.First().RepeatMode = occ.RepeatMode;
                        clonedEvent.Occurrences.First().DayOfWeekMask = occ.DayOfWeekMask;
                        clonedEvent.Occurrences.First().DayOfMonthMask = occ.DayOfMonthMask;
                        clonedEvent.Occurrences.First().MonthMask = occ.MonthMask;

                        SendEvent(clonedEvent);
                    }

                    occ.FinalTime = DaylightSavingTimeThreshold1.AddHours(0).AddMinutes(-1);
                    isFixed = true;
                }
                else if (scheduledEvent.CalculateNextOccurrence(DaylightSavingTimeThreshold1, out before, out node, out modified))
                {
                    occ.Begin = before;
                    occ.End = node;
                    isFixed = true;
                }

                if (isFixed)
                {
                    SendEvent(scheduledEvent);
                    Log.Write("Fixed Pre-DST Event: {0}", scheduledEvent);
                }
            }
        }
    }

    /// <summary>
    /// The order matters. The panel context comes first, because LoadResolution needs the panel
    /// number. Adorners need both the adorner layer and the adornerGrid part. InitDstFixing runs
    /// after the threshold adorner exists, because it feeds that adorner. Scrolling to Now comes
    /// last, once the panel and the control bar widths are known.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        _panelContext = PanelEvents.RaiseRequestPanelContextEvent(this);
        if (_panelContext is not null)
        {
            _panelContext.PanelProxy.Commands.DialogOpen.Refresh += CommandDialogOpen_Refresh;
            _panelNumber = _panelContext.PanelProxy.Number;
        }


        var adornerLayer = AdornerLayer.GetAdornerLayer(this);
        if (adornerLayer is not null)
        {
            if (nodeList.Template.FindName("adornerGrid", nodeList) is Grid grid)
            {
                _nowBarAdorner = new NowBarAdorner(grid)
                {
                    BottomMargin = SystemParameters.HorizontalScrollBarHeight
                };
                _nowBarAdorner.SetViewOnlyMode(IsViewOnly);
                adornerLayer.Add(_nowBarAdorner);
            }

            // Created only once, so it is reused if the control loads again.
            if (_dragAdorner is null)
            {
                _dragAdorner = new EventBorderDraggingAdorner(this)
                {
                    IsHitTestVisible = false
                };
                adornerLayer.Add(_dragAdorner);
            }

            if (IsViewOnly)
            {
                _nowTimeAdorner = new NowTimeAdorner(this)
                {
                    Top = -6
                };
                adornerLayer.Add(_nowTimeAdorner);
            }

            if (RuntimeSettings.Instance.FixDaylightSavingsTimeOffset)
            {
                _fixDstThresholdAdorner = new FixDstThresholdAdorner(this);
                adornerLayer.Add(_fixDstThresholdAdorner);
            }
        }

        if (RuntimeSettings.Instance.FixDaylightSavingsTimeOffset)
        {
            InitDstFixing();
            _fixDstThresholdAdorner.DaylightSavingTimeThreshold = DaylightSavingTimeThreshold1;
        }

        Application app = Application.Current;
        if (app is not null)
        {
            app.Deactivated += Application_Deactivated;
        }

        LoadResolution();
        LoadChannelOrder();

        channelAssignmentMenuItem.ItemsSource = Channels;

        // Comparing with the previously found panel means handlers are attached only once per
        // template instance.
        SchedulingPanel loadedPanel = _schedulingPanel;
        _schedulingPanel = nodeList.Template.FindName("itemsHost", nodeList) as SchedulingPanel;
        if (_schedulingPanel is not null)
        {
            SchedulingPanel schedulingPanel = _schedulingPanel;
            schedulingPanel.LaneHeight = _laneHeight;
            schedulingPanel.SetChannelsSelectability(!IsViewOnly);

            // The panel and the channel labels are own types inside templates, whose XAML handlers
            // are never connected: they are attached here, once for each template instance.
            if (schedulingPanel != loadedPanel)
            {
                schedulingPanel.ResolutionChanged += SchedulingPanel_ResolutionChanged;
                schedulingPanel.ChannelSelected += SchedulingPanel_ChannelSelected;
                schedulingPanel.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SchedulingPanel_PreviewMouseLeftButtonDown));
                schedulingPanel.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(SchedulingPanel_MouseLeftButtonDown));
                schedulingPanel.AddHandler(UIElement.MouseMoveEvent, new MouseEventHandler(SchedulingPanel_MouseMove));
                schedulingPanel.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(SchedulingPanel_MouseLeftButtonUp));
                schedulingPanel.AddHandler(UIElement.MouseRightButtonUpEvent, new MouseButtonEventHandler(SchedulingPanel_MouseRightButtonUp));
                ((ListBox)nodeList.Template.FindName("channelLabelList", nodeList)).AddHandler(
                    SchedulingBarChannelLabelVisual.ChannelLabelCollapsedEvent, new RoutedEventHandler(schedulingBarChannelLabelVisual_ChannelCollapsed));
            }
        }
        else
        {
            // Without the itemsHost panel nothing here works, so loading fails immediately.
            throw new NullReferenceException("SchedulingBar.SchedulingPanel");
        }

        SetDefaultTimeClip();
        JumpTo(Now, true);
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Detaches what OnLoaded attached to the adorner layer, the panel proxy command and the
        // application.
        var adornerLayer = AdornerLayer.GetAdornerLayer(this);
        if (adornerLayer is not null)
        {
            if (_nowBarAdorner is not null)
                adornerLayer.Remove(_nowBarAdorner);
            if (_dragAdorner is not null)
                adornerLayer.Remove(_dragAdorner);
            if (_nowTimeAdorner is not null)
                adornerLayer.Remove(_nowTimeAdorner);
            if (_fixDstThresholdAdorner is not null)
                adornerLayer.Remove(_fixDstThresholdAdorner);
        }

        if (_panelContext is not null)
        {
            _panelContext.PanelProxy.Commands.DialogOpen.Refresh -= CommandDialogOpen_Refresh;
        }

        Application app = Application.Current;
        if (app is not null)
        {
            app.Deactivated -= Application_Deactivated;
        }
    }

    private void Application_Deactivated(object sender, EventArgs e)
    {
        // Leaving the application cancels any drag, so mouse capture is not kept while another
        // window is active.
        AbortDrag();
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        // Escape cancels a drag; the key still goes on to the base handler.
        if (e.Key == Key.Escape)
        {
            AbortDrag();
        }
        base.OnPreviewKeyDown(e);
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);

        if (sizeInfo.WidthChanged)
        {
            SetCurentTimeClipVisibility();
        }
    }

    /// <summary>
    /// Does its work once per wall-clock second. It updates Now, expires a stale edit expectation
    /// and refreshes node styles, the now label, the now bar and the now-time adorner. It also runs
    /// the automatic DST fix once inside its window and blinks the pin button.
    /// </summary>
    private void updateTimer_Tick(object sender, EventArgs e)
    {
        DateTime time = Time.Instance.Now;
        DateTime prevNow = Now;

        if (time.Second != prevNow.Second)
        {
            Now = time.RoundTimeToSecond();

            if (_isExpectEditEvent && _expectingEditEventTicks > 0 && Base.Time.TickCount - _expectingEditEventTicks >= 10000)
            {
                _isExpectEditEvent = false;
            }

            // The zoomed minutes start at the current minute, so the timeline is laid out again
            // on every new minute.
            if (ZoomedMinutes != 0 && prevNow.Minute != Now.Minute)
            {
                _schedulingPanel?.InvalidateMeasure();
                (nodeList.Template.FindName("timeBar", nodeList) as UIElement)?.InvalidateVisual();
            }

            // A pinned bar scrolls to Now and updates the range labels once a minute.
            if (pinButton.IsChecked == true && prevNow.Minute != Now.Minute)
            {
                ScrollToNow();
                UpdateVisualTimeRange();
            }

            // Nodes running at the previous second also get one more TimeDisposition notification,
            // so a node that just ended turns to Past.
            _nodes.Where(node => node.TimeDisposition == TimeDisposition.Present || (node.EffectiveBegin <= prevNow && node.EffectiveEnd > prevNow)).ForEach(node => node.TimerTick());
            nowLabel.Text = Now.ToString(UserSettings.Instance.TimeFormat);
            OnPropertyChanged("NowPosition");

            var sb = GetNodePanelScrollViewer();

            // The now bar position is relative to the visible area: the absolute position minus
            // the current horizontal scroll offset.
            var xPosInRange = SchedulingPanel.TimeToPosition(Now, this) - sb.ContentHorizontalOffset;
            _nowBarAdorner.UpdateNowBarPosition(xPosInRange);

            if (IsViewOnly && _nowTimeAdorner is not null)
            {
                _nowTimeAdorner.UpdateNowTimeAdorner(xPosInRange, nowLabel.Text);
            }

            if (RuntimeSettings.Instance.FixDaylightSavingsTimeOffset)
            {
                // The automatic fix runs only between Threshold1 plus one minute and Threshold2,
                // and only once.
                if (!_doFixingDaylightSavingTimeOffsetsManuel && Now >= DaylightSavingTimeThreshold1.AddMinutes(1) && Now < DaylightSavingTimeThreshold2 && !_daylightSavingTimeOffsetsFixed)
                {
                    FixDaylightSavingTimeOffsets();
                    _daylightSavingTimeOffsetsFixed = true; // so we don't keep doing this on each timer tick
                }
            }

            if (pinButton.IsChecked == true)
            {
                if (pinButton.Background == _signaledButtonColor)
                {
                    pinButton.Background = _unsignaledButtonColor;
                }
                else
                {
                    pinButton.Background = _signaledButtonColor;
                }
            }
        }
    }

    private void resetNowTimer_Callback(object sender, EventArgs e)
    {
        // Every minute, if the real time lies outside the visible span and the pin button is
        // explicitly unchecked, the view jumps back to the present.
        var offset = _schedulingPanel.HorizontalOffset;
        var currentPosition = SchedulingPanel.PositionToTime(offset, _schedulingPanel);
        var endPosition = SchedulingPanel.PositionToTime(offset + RenderSize.Width, _schedulingPanel);
        var time = Time.Instance.Now;

        if ((time < currentPosition || time > endPosition) && pinButton.IsChecked == false)
        {
            JumpTo(time, true);
        }
    }

    private void Schedule_Refresh(object sender, EventArgs e)
    {
        // The selection is saved as a begin time and an event, because the rebuild creates new
        // node objects; RebuildOccurrenceNodeList finds the matching one again.
        if (_selectedNode is not null)
        {
            _selectedNodeTime = _selectedNode.ModifiedPrerollBegin;
            _selectedEvent = _selectedNode.Event;
        }

        RebuildOccurrenceNodeList();
        FilterLanes();

        OnPropertyChanged(nameof(ChannelLabels));

    }

    private void Schedule_EventRemoved(object sender, Schedule.EventRemovedArgs e)
    {
        // A selection whose event was removed is dropped, so the rebuild does not try to reselect
        // it.
        if (_selectedNode is not null && _selectedNode.Event == e.Event)
        {
            _selectedNode = null;
        }

        RebuildOccurrenceNodeList();
        FilterLanes();
    }

    private void zoomInButton_Click(object sender, RoutedEventArgs e)
    {
        // Moves one step up Resolutions, stopping at the last one. The step is saved for this
        // panel number, and the view re-centres on Now.
        if (_zoomStepIndex < Resolutions.Count() - 1)
        {
            ++_zoomStepIndex;
            Resolution = Resolutions[_zoomStepIndex];
            SaveResolutionSetting();

            ScrollToNow();
        }
    }

    private void zoomOutButton_Click(object sender, RoutedEventArgs e)
    {
        // Moves one step down Resolutions, stopping at index 0, with the same save and rescroll.
        if (_zoomStepIndex > 0)
        {
            --_zoomStepIndex;
            Resolution = Resolutions[_zoomStepIndex];
            SaveResolutionSetting();

            ScrollToNow();
        }
    }

    private void nowButton_Click(object sender, RoutedEventArgs e)
    {
        JumpTo(Time.Instance.Now, true);
    }

    private void newEventButton_Click(object sender, RoutedEventArgs e)
    {
        newEventMenuItem_Click(sender, e);
    }

    private void gotoButton_Click(object sender, RoutedEventArgs e)
    {
        DateTimePickerDialog dialog = new DateTimePickerDialog
        {
            Owner = this.GetParentWindow()
        };
        if (dialog.ShowDialog() == true)
        {
            // Passing false centres the frame on the chosen time without moving Now.
            JumpTo(dialog.SelectedDateTime, false);
        }
    }

    private void prevEventButton_Click(object sender, RoutedEventArgs e)
    {
        // Searches backwards from just before the selected node's preroll begin, or from Now,
        // within the selected channel; no channel means any channel. A node within one hour after
        // Minimum causes a jump that re-centres the frame; any other found node is only scrolled
        // into view. If no loaded node is found, the schedule supplies the previous occurrence.
        var channel = GetSelectedSchedulingChannel();

        // Decrement to find the previous node
        DateTime time = DateTime.MinValue;
        if (_selectedNode is not null)
        {
            time = _selectedNode.ModifiedPrerollBegin.AddTicks(-1);
        }
        else
        {
            time = Now;
        }

        OccurrenceNode node = FindPreviousNode(time, channel);

        DateTime newTime = DateTime.MinValue;
        ScheduledEvent newEvent = null;
        if (node is not null)
        {
            _selectedNode = node;
            if (node.ModifiedPrerollBegin <= Minimum + new TimeSpan(1, 0, 0))
            {
                newTime = node.ModifiedPrerollBegin;
                newEvent = node.Event;
            }
            else
                ScrollToTime(node.ModifiedPrerollBegin);
        }
        else
        {
            newTime = _schedule.GetPreviousEventOccurrence(time, channel, out newEvent);
        }

        if (nodeList.SelectedIndex > -1)
            _lastSelectedNodeIndex = nodeList.SelectedIndex;

        // The stored time and event let the rebuild inside JumpTo reselect the target node. If the
        // frame does not change, no rebuild happens and the stored values stay for the next one.
        if ((DateTime.MinValue) != newTime)
        {
            _selectedNodeTime = newTime;
            _selectedEvent = newEvent;
            JumpTo(newTime, false);
        }

        // Falls back to the last remembered list index when no node ends up selected.
        if (_selectedNode is not null)
            nodeList.SelectedItem = _selectedNode;
        else if (_lastSelectedNodeIndex > -1)
            nodeList.SelectedIndex = _lastSelectedNodeIndex;
    }

    private void nextEventButton_Click(object sender, RoutedEventArgs e)
    {
        // Mirrors prevEventButton_Click, searching forward from one tick after the selected node's
        // ModifiedBegin. A node within one hour before Maximum causes a jump.
        var channel = GetSelectedSchedulingChannel();

        DateTime time = DateTime.MinValue;
        if (_selectedNode is not null)
        {
            // we want the next, so add a tick
            time = _selectedNode.ModifiedBegin.AddTicks(1);
        }
        else
        {
            time = Now;
        }

        OccurrenceNode node = FindNextNode(time, channel);

        DateTime newTime = DateTime.MinValue;
        ScheduledEvent newEvent = null;
        if (node is not null)
        {
            _selectedNode = node;
            if (node.ModifiedPrerollBegin >= Maximum - new TimeSpan(1, 0, 0))
            {
                newTime = node.ModifiedPrerollBegin;
                newEvent = node.Event;
            }
            else
                ScrollToTime(node.ModifiedPrerollBegin);
        }
        else
        {
            newTime = _schedule.GetNextEventOccurrence(time, channel, out newEvent);
        }

        if (nodeList.SelectedIndex > -1)
            _lastSelectedNodeIndex = nodeList.SelectedIndex;

        if (DateTime.MinValue != newTime)
        {
            _selectedEvent = newEvent;
            _selectedNodeTime = newTime;
            JumpTo(newTime, false);
        }

        if (_selectedNode is not null)
            nodeList.SelectedItem = _selectedNode;
        else if (_lastSelectedNodeIndex > -1)
            nodeList.SelectedIndex = _lastSelectedNodeIndex;
    }

    private void nextGapButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Asks the schedule for the next gap of at least SchedulerMinimumGap on the selected
        // channel, starting from the selected node or Now. Nothing happens when no event follows a
        // gap.
        var channel = GetSelectedSchedulingChannel();

        DateTime time = DateTime.MinValue;
        if (_selectedNode is not null)
        {
            time = _selectedNode.ModifiedPrerollBegin;
        }
        else
        {
            time = Now;
        }

        DateTime newTime = DateTime.MinValue;
        ScheduledEvent newEvent = null;
        _schedule.GetNextOccurrenceGap(time, channel, UserSettings.Instance.SchedulerMinimumGap, out newTime, out newEvent);

        if (newEvent is not null)
        {
            DateTime jumpTime = DateTime.MinValue;
            int index = 0;

            // Looks up the node of the returned event that starts at the gap end. A node not
            // loaded or near Maximum causes a jump; otherwise the view just scrolls.
            OccurrenceNode node = FindNextNode(newTime.AddTicks(-1), out index, channel, newEvent);
            _selectedNode = node;

            if (node is null || node.ModifiedPrerollBegin >= Maximum - new TimeSpan(1, 0, 0))
            {
                jumpTime = newTime;
            }
            else
                ScrollToTime(node.ModifiedPrerollBegin);

            if (nodeList.SelectedIndex > -1)
                _lastSelectedNodeIndex = nodeList.SelectedIndex;

            if (DateTime.MinValue != jumpTime)
            {
                _selectedNodeTime = jumpTime;
                _selectedEvent = newEvent;
                JumpTo(jumpTime, false);
            }

            if (_selectedNode is not null)
                nodeList.SelectedItem = _selectedNode;
            else if (_lastSelectedNodeIndex > -1)
                nodeList.SelectedIndex = _lastSelectedNodeIndex;
        }
    }

    private void nextGapButton_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        // The right button edits the minimum gap setting that the left button uses.
        using (Dialog_EnterTimeGap dialog_EnterTimeGap = new Dialog_EnterTimeGap(UserSettings.Instance.SchedulerMinimumGap))
        {
            if (dialog_EnterTimeGap.ShowDialog(new Win32Window(GetWindowHandle())) == System.Windows.Forms.DialogResult.OK)
            {
                UserSettings.Instance.SchedulerMinimumGap = dialog_EnterTimeGap.GapValue;
            }
        }
    }

    /// <summary>
    /// Reacts to horizontal scrolling only. It keeps the time bar aligned, moves the now bar and
    /// the now-time adorner, and updates the range labels.
    /// </summary>
    private void eventPanelScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (!Utility.AreClose(e.HorizontalChange, 0))
        {
            if (nodeList.Template.FindName("timeBarScroll", nodeList) is ScrollViewer scrollViewer)
            {
                scrollViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
            }

            var sb = GetNodePanelScrollViewer();
            var xPosInRange = SchedulingPanel.TimeToPosition(Now, this) - 1 - sb.ContentHorizontalOffset;
            _nowBarAdorner.UpdateNowBarPosition(xPosInRange);

            if (IsViewOnly && _nowTimeAdorner is not null)
            {
                _nowTimeAdorner.UpdateNowTimeAdorner(xPosInRange, DateTime.Now.ToString(UserSettings.Instance.TimeFormat));
            }
            UpdateVisualTimeRange();
        }
    }

    private void nodeListItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        FrameworkElement element = sender as FrameworkElement;

        if (element.DataContext is OccurrenceNode node && node.Event is { } schedEvent)
        {
            // The first node of an event opens the full event editor; any later occurrence opens
            // the single-occurrence dialog.
            if (node.IsFirstNode)
            {
                SendEventDialogOpen(schedEvent);
            }
            else
            {
                ShowModifyOccurenceNodeDialog(node);
            }
        }
    }

    private void nodeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        _selectedNode = nodeList.SelectedItem as OccurrenceNode;
    }

    private void nodeList_ContextMenuOpening(object sender, RoutedEventArgs e)
    {
        // Marking the event handled in view-only mode keeps the menu from opening.
        e.Handled = IsViewOnly;
    }

    private void nodeList_ContextMenuOpened(object sender, RoutedEventArgs e)
    {
        // Enables items by whether a node is selected and whether the bar is read-only. Channel
        // entries are ticked by the selected event's current assignment, but only for containers
        // already generated.
        var node = _selectedNode;

        bool hasNode = node is not null;
        bool isReadOnly = IsReadOnly;

        if (RuntimeSettings.Instance.FixDaylightSavingsTimeOffset && _doFixingDaylightSavingTimeOffsetsManuel)
        {
            fixDstEventsMenuItem.Header = new TextBlock() { Text = "Fix Post-TimeChange Events", FontWeight = FontWeights.Bold };
        }
        fixDstEventsMenuItem.Visibility = RuntimeSettings.Instance.FixDaylightSavingsTimeOffset ? Visibility.Visible : Visibility.Collapsed;
        newEventMenuItem.IsEnabled = !hasNode && !isReadOnly;
        editEventMenuItem.IsEnabled = hasNode && !isReadOnly;
        removeEventMenuItem.IsEnabled = hasNode && !isReadOnly;
        cloneEventMenuItem.IsEnabled = hasNode && !isReadOnly;
        cloneOccurenceMenuItem.IsEnabled = hasNode && !isReadOnly;

        channelAssignmentMenuItem.IsEnabled = hasNode && !isReadOnly;

        disableOccurenceMenuItem.IsEnabled = hasNode && !isReadOnly;
        disableOccurenceMenuItem.Header = hasNode && node.IsDisabled ? vsmPanel.Properties.Resources.EnableOccurrence : vsmPanel.Properties.Resources.DisableOccurrence;

        modifyOccurenceMenuItem.IsEnabled = hasNode && !isReadOnly;

        channelOrderMenuItem.IsEnabled = !hasNode;
        viewActionListMenuItem.IsEnabled = !hasNode;
        purgeChannelMenuItem.IsEnabled = !hasNode && !isReadOnly;

        if (hasNode)
        {
            var ev = node.Event;

            if (ev is not null)
            {
                foreach (var x in Channels)
                {
                    var tentativeContainer = channelAssignmentMenuItem.ItemContainerGenerator.ContainerFromItem(x);
                    if (tentativeContainer is MenuItem container)
                    {
                        container.IsChecked = ev.Channels.Contains(x);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Toggles the clicked channel on the selected event. A removal is sent only if RemoveChannel
    /// reports a change; an addition is always sent as the whole event.
    /// </summary>
    private void channelSubMenuItem_Click(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource is MenuItem container)
        {
            if (container.DataContext is SchedulingChannel channel && _selectedNode is not null)
            {
                ScheduledEvent ev = _selectedNode.Event;
                bool assignmentChanged = false;

                if (ev.ChannelRsns.Contains(channel.Rsn))
                {
                    assignmentChanged = ev.RemoveChannel(channel.Rsn);
                }
                else
                {
                    ev.AddChannel(channel.Rsn);
                    assignmentChanged = true;
                }

                if (assignmentChanged)
                {
                    SendEvent(ev);
                }
            }
        }
    }

    /// <summary>
    /// Ticks channel entries whose containers are generated after the menu opened, which
    /// ContextMenuOpened could not reach.
    /// </summary>
    private void channelSubMenuItem_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement element)
        {
            var channel = element.DataContext as SchedulingChannel;

            MenuItem menuItem = element.FindVisualParent<MenuItem>();

            if (menuItem is not null && _selectedNode is not null && channel is not null)
            {
                menuItem.IsChecked = _selectedNode.Event.Channels.Contains(channel);
            }
        }
    }

    private void fixDstEventsMenuItem_Click(object sender, RoutedEventArgs e)
    {
        // Manual mode fixes immediately. Otherwise the fix is allowed only after Threshold1 plus
        // one minute. Once done, the item does nothing more.
        if (_doFixingDaylightSavingTimeOffsetsManuel && !_daylightSavingTimeOffsetsFixed)
        {
            FixDaylightSavingTimeOffsets();
            _daylightSavingTimeOffsetsFixed = true; // so we don't keep doing this on each timer tick
            return;
        }
        if (!_daylightSavingTimeOffsetsFixed)
        {
            if (Now > DaylightSavingTimeThreshold1.AddMinutes(1))
            {
                FixDaylightSavingTimeOffsets();
                _daylightSavingTimeOffsetsFixed = true; // so we don't keep doing this on each timer tick
                return;
            }
            MessageBox.Show(string.Format("This can only be done after {0}", DaylightSavingTimeThreshold1.AddMinutes(1)));
        }
    }

    private void newEventMenuItem_Click(object sender, RoutedEventArgs e)
    {
        var channel = GetSelectedSchedulingChannel();

        if (channel is not null)
        {
            // New events start at the next whole minute and last the default 30 minutes. With no
            // selected channel, RSN 0 is passed.
            NewEvent(Time.Instance.Now.RoundTimeToNextMinute(), channel.Rsn);
        }
        else
        {
            NewEvent(Time.Instance.Now.RoundTimeToNextMinute(), 0);
        }
    }

    private void editEventMenuItem_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedNode is not null && _selectedNode.Event is not null)
        {
            SendEventDialogOpen(_selectedNode.Event);
        }
    }

    private void removeEventMenuItem_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedNode is not null)
        {
            if (MessageBox.Show(vsmPanel.Properties.Resources.ConfirmRemoveEvent, vsmPanel.Properties.Resources.Confirmation,
                MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                SendRemoveEvent(_selectedNode.Event);
            }
        }
    }

    private void cloneEventMenuItem_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedNode is not null && _selectedNode.Event is not null)
        {
            // The copy goes to the editor as a new event, with its name cleared.
            var clonedEvent = _selectedNode.Event.CloneNew();
            clonedEvent.Name = string.Empty;

            SendEventDialogOpen(clonedEvent);
        }
    }

    private void cloneOccurence_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedNode is not null && _selectedNode.Event is not null)
        {
            // Copies only the selected occurrence's span into a new event.
            var clonedEvent = _selectedNode.Event.CloneOccurrence(_selectedNode.Begin, _selectedNode.End);
            clonedEvent.Name = string.Empty;
            SendEventDialogOpen(clonedEvent);
        }
    }

    /// <summary>
    /// Toggles the disabled state through a modified node stored under the occurrence's original
    /// Begin. ScheduledModifiedNode is a value type, so the toggled copy is written back to both
    /// the node and the event. A node re-enabled with unchanged times is removed, so the occurrence
    /// returns to unmodified. Without a modification, one is created from the current net times and
    /// disabled.
    /// </summary>
    private void disableOccurence_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedNode is not null)
        {
            var node = _selectedNode;
            var modified = node.Modified;
            var ev = node.Event;

            if (ev is not null)
            {
                if (modified.HasValue)
                {
                    var modNode = modified.Value;
                    modNode.IsDisabled = !modNode.IsDisabled;

                    if (!modNode.IsDisabled && modNode.Begin == node.Begin && modNode.End == node.End)
                    {
                        node.Modified = null;
                        ev.RemoveModifiedNode(node.Begin);
                    }
                    else
                    {
                        node.Modified = modNode;
                        ev.SetModifiedNode(node.Begin, modNode);
                    }
                }
                else
                {
                    var modNode = new ScheduledModifiedNode(node.NetBegin, node.NetEnd);
                    modNode.IsDisabled = true;
                    node.Modified = modNode;
                    ev.SetModifiedNode(node.Begin, modNode);
                }

                SendEvent(ev);
            }
        }
    }

    private void modifyOccurence_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedNode is not null && _selectedNode.Event is not null)
        {
            ShowModifyOccurenceNodeDialog(_selectedNode);
        }
    }

    private void viewActionListMenuItem_Click(object sender, RoutedEventArgs e)
    {
        var channel = GetSelectedSchedulingChannel();
        if (channel is not null)
        {
            var windowHandle = GetWindowHandle();
            using (var dialog_SchedulingListView = new Dialog_SchedulingListView(new[] { channel }))
            {
                dialog_SchedulingListView.ShowDialog(new Win32Window(windowHandle));
            }
        }
    }

    private void channelOrderMenuItem_Click(object sender, RoutedEventArgs e)
    {
        var channels = Channels.ToArray();

        using (var dialog_ChannelEditor = new Dialog_ChannelEditor(_schedule, channels))
        {
            var windowHandle = GetWindowHandle();
            if (dialog_ChannelEditor.ShowDialog(new Win32Window(windowHandle)) == System.Windows.Forms.DialogResult.OK)
            {
                // The order is saved under this page item before it is applied, so
                // LoadChannelOrder restores it next time.
                ulong[] channelOrder = dialog_ChannelEditor.ChannelOrder;
                UserSettings.Instance.ChannelOrder[PageItemRsn] = channelOrder;

                _channelRsns = OrderChannels(channelOrder);
                FilterLanes();
            }
        }
    }

    private void purgeChannelMenuItem_Click(object sender, RoutedEventArgs e)
    {
        // Cancels every event PastEvents(Now) returns for the selected channel. All cancellations
        // are sent in one dispatch and logged with their names.
        var channel = GetSelectedSchedulingChannel();
        if (channel is not null && MessageBox.Show(string.Format(vsmPanel.Properties.Resources.ConfirmPurgeChannel, channel.Name), vsmPanel.Properties.Resources.Confirmation,
            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            StringBuilder stringBuilder = new StringBuilder();

            var events = channel.PastEvents(Now);
            var messages = new List<Remote.Messages.Message>();

            foreach (var scheduledEvent in events)
            {
                scheduledEvent.CreationDisposition = CreationDisposition.Cancel;
                messages.Add(new ScheduledEventMessage(scheduledEvent));

                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Append(", ");
                }

                stringBuilder.Append(scheduledEvent);
            }

            if (messages.Any())
            {
                Log.Write("Purged channel {0}, deleted events: {1}", channel.Name, stringBuilder.ToString());
                _panelContext.RaiseDispatchRemoteMessage(this, messages);
            }
        }
    }

    private void SchedulingPanel_ResolutionChanged(object sender, SchedulingPanel.ResolutionChangedArgs e)
    {
        // Positive directions zoom in and negative ones zoom out; zero is ignored.
        if (e.Direction > 0)
        {
            zoomInButton_Click(null, null);
        }
        else if (e.Direction < 0)
        {
            zoomOutButton_Click(null, null);
        }
    }

    private void SchedulingPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Alt with a left press starts a pending drag at the preview stage, before child elements
        // see the press.
        if (Keyboard.Modifiers == ModifierKeys.Alt && !IsReadOnly)
        {
            SchedulingPanel_MouseLeftButtonDown(sender, e);
        }
    }

    /// <summary>
    /// Ignored while recording or read-only. It records the channel under the pointer and a
    /// rectangle centred on it, sized by the system minimum drag distances. Example: a 4 by 4
    /// distance at (100, 40) gives a rectangle from (98, 38), 4 wide and 4 high. A press outside
    /// any channel cancels the drag.
    /// </summary>
    private void SchedulingPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (_panelContext != null && _panelContext.PanelProxy.IsRecording)
        {
            return;
        }

        if (IsReadOnly)
        {
            return;
        }

        var horMinDragDist = SystemParameters.MinimumHorizontalDragDistance;
        var vertMinDragDist = SystemParameters.MinimumVerticalDragDistance;

        Point beginPos = e.GetPosition(this);

        var schedulingPanel = sender as SchedulingPanel;

        Point panelPos = TranslatePoint(beginPos, schedulingPanel);

        _dragChannelInfo = schedulingPanel.GetChannelOffsetFromPosition(panelPos.Y);

        if (_dragChannelInfo is null)
        {
            AbortDrag();
            return;
        }

        _dragBeginPosition = beginPos;
        _dragRect = new Rect(beginPos.X - horMinDragDist / 2, beginPos.Y - vertMinDragDist / 2,
             horMinDragDist, vertMinDragDist);
    }

    private void SchedulingPanel_MouseMove(object sender, MouseEventArgs e)
    {
        // Only a pending or active drag is handled: the selected node's visual is deselected and
        // the drag is tracked.
        if (_dragRect.HasValue)
        {
            var oldNode = _selectedNode;
            if (oldNode is not null)
            {
                var listBoxItem = nodeList.ItemContainerGenerator.ContainerFromItem(oldNode) as ListBoxItem;
                if (listBoxItem is not null)
                {
                    OccurrenceNodeVisual visual = listBoxItem.Template.FindName("PART_OccurrenceNodeVisual", listBoxItem)
                        as OccurrenceNodeVisual;
                    if (visual is not null)
                    {
                        visual.SetSelected = false;
                    }
                }
            }

            var schedulingPanel = sender as SchedulingPanel;

            Point pos = e.GetPosition(this);

            Point panelPos = TranslatePoint(pos, schedulingPanel);

            var beginTime = SchedulingPanel.PositionToTime(panelPos.X, schedulingPanel);

            if (_isDragging)
            {
                _dragTime = beginTime;

                var frame = GetTimeFrame();
                var format = UserSettings.Instance.TimeFormat;
                // The duration is added to today's date so it prints as a time of day; for
                // example, 09:00 to 10:30 shows 1:30 in the short time format.
                var text = string.Format("{0}-{1}\r\n({2}h)", frame.Item1.ToString(format), frame.Item2.ToString(format),
                    (DateTime.Now.Date + (frame.Item2 - frame.Item1)).ToShortTimeString());
                _dragAdorner.DrawDragRect(pos, text);
            }
            else
            {
                // Leaving the rectangle starts the real drag. The begin time is fixed, and the
                // drag box is snapped into the channel's lane: one sixth of a lane down, two
                // thirds of a lane high. For a 50 px lane that is 8.3 px down and 33.3 px high.
                // The mouse is captured.
                if (!_dragRect.Value.Contains(pos))
                {
                    _dragBeginTime = beginTime;
                    _dragTime = beginTime;

                    var height = _laneHeight;
                    var yPos = _dragChannelInfo.Item2;

                    var transPos = panelPos.X;
                    var translated = schedulingPanel.TranslatePoint(new Point(transPos, yPos), this);
                    _dragBeginPosition.Y = translated.Y + height * 0.1666666666666666666;

                    _dragAdorner.BeginDrag(_dragBeginPosition, height * 0.6666666666666666666);
                    _isDragging = true;
                    schedulingPanel.CaptureMouse();
                }
            }
        }
    }

    private void SchedulingPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (_isDragging)
        {
            var schedulingPanel = sender as SchedulingPanel;
            schedulingPanel.ReleaseMouseCapture();
            _dragAdorner.EndDrag();

            // Only the time of day is compared, and a change of at least one second creates an
            // event. A shorter drag is treated as a click and cancelled.
            if (Math.Abs(_dragBeginTime.TimeOfDay.TotalSeconds - _dragTime.TimeOfDay.TotalSeconds) >= 1)
            {
                var times = GetTimeFrame();

                ScheduledEvent scheduledEvent = new ScheduledEvent(Kernel.Instance.Schedule, times.Item1, times.Item2 - times.Item1);

                ulong currentDragChannelRsn = _dragChannelInfo.Item1;
                // The channel is assigned only if it is still one of this bar's channels.
                if (Channels.Where(ch => ch is not null && ch.Rsn == currentDragChannelRsn).Any())
                {
                    scheduledEvent.AddChannel(_dragChannelInfo.Item1);
                }

                SendEventDialogOpen(scheduledEvent);
            }
            else
            {
                AbortDrag();
            }
        }

        // The drag state is cleared after any button release, whether or not a drag was active.
        _dragRect = null;
        _isDragging = false;
    }

    private void SchedulingPanel_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
        AbortDrag();
    }

    private void SchedulingPanel_ChannelSelected(object sender, SchedulingPanel.ChannelSelectedArgs e)
    {
        // Mirrors the panel's channel selection in the label list by selecting only the matching
        // label container.
        ListBox channelLabelList = nodeList.Template.FindName("channelLabelList", nodeList) as ListBox;

        if (channelLabelList is not null)
        {
            foreach (ChannelDescription item in channelLabelList.Items)
            {
                if (item is not null)
                {
                    ListBoxItem listBoxItem = channelLabelList.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                    listBoxItem.IsSelected = item.Equals(e.SelectedChannel);
                }
            }
        }
    }

    private void schedulingBarChannelLabelVisual_ChannelCollapsed(object sender, RoutedEventArgs e)
    {
        // The collapse event carries the channel RSN as its OriginalSource. Marking it handled
        // stops further routing.
        var channelToCollapse = (ulong)e.OriginalSource;
        _schedulingPanel.CollapseChannel(channelToCollapse);
        e.Handled = true;
    }

    private void channelLabelList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Label list selection drives the panel's SelectedChannel, which navigation, new events
        // and the list view read.
        if (e.AddedItems.Count > 0)
        {
            _schedulingPanel.SelectedChannel = e.AddedItems[0] as ChannelDescription;
        }
        else if (e.RemovedItems.Count > 0)
        {
            _schedulingPanel.SelectedChannel = null;
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        var handler = PropertyChanged;

        if (handler is not null)
        {
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// One occurrence of an event shown on one channel. Nodes sort by EffectiveBegin, and equality
    /// uses the event's SystemNick, the channel RSN, Begin and End.
    /// </summary>
    public class OccurrenceNode : ScheduledEvent.Node, IComparable<OccurrenceNode>, INotifyPropertyChanged
    {
        public OccurrenceNode(ScheduledEvent.Node node, ulong channelRsn)
            : base(node.Event, node.Begin, node.End, node.Modified, node.HasConflict, node.Occurrence)
        {
            Modified = node.Modified;
            CurrentChannelRsn = channelRsn;
            IsDstCritical = false;
        }

        /// <summary>
        /// Search probe for the binary searches: with no event, EffectiveBegin equals begin.
        /// </summary>
        internal OccurrenceNode(DateTime begin)
            : base(null, begin, DateTime.MinValue, null, false, null)
        {
            IsDstCritical = false;
        }

        public ulong CurrentChannelRsn { get; set; }

        /// <summary>
        /// The modified begin when the occurrence is modified; otherwise the original one.
        /// </summary>
        public DateTime NetBegin
        {
            get
            {
                if (Modified.HasValue)
                {
                    return Modified.Value.Begin;
                }
                return Begin;
            }
        }

        /// <summary>
        /// Net begin minus the event's preroll. Example: 10:00 with a 5-minute preroll gives 09:55.
        /// </summary>
        public DateTime EffectiveBegin
        {
            get
            {
                var value = NetBegin;
                var schedEvent = Event;
                if (schedEvent is null)
                {
                    return value;
                }
                return value - schedEvent.Preroll;
            }
        }

        public DateTime NetEnd
        {
            get
            {
                if (Modified.HasValue)
                {
                    return Modified.Value.End;
                }
                return End;
            }
        }

        /// <summary>
        /// Net end plus the event's postroll. Example: 11:00 with a 2-minute postroll gives 11:02.
        /// </summary>
        public DateTime EffectiveEnd
        {
            get
            {
                var value = NetEnd;
                var schedEvent = Event;
                if (schedEvent is null)
                {
                    return value;
                }
                return value + schedEvent.Postroll;
            }
        }

        /// <summary>
        /// Uses the unmodified End plus postroll, and requires an event.
        /// </summary>
        public DateTime EndActionTime
        {
            get
            {
                return End + Event.Postroll;
            }
        }

        /// <summary>
        /// Computed from the current time on every read. That is why TimerTick only needs to raise
        /// a change notification.
        /// </summary>
        public TimeDisposition TimeDisposition
        {
            get
            {
                var now = Time.Instance.Now;
                if (now > EffectiveEnd)
                {
                    return TimeDisposition.Past;
                }
                if (now >= EffectiveBegin && now < EffectiveEnd)
                {
                    return TimeDisposition.Present;
                }
                return TimeDisposition.Future;
            }
        }

        public TimeSpan EffectiveDuration
        {
            get
            {
                return EffectiveEnd - EffectiveBegin;
            }
        }

        public string Description
        {
            get
            {
                // Builds a multi-line summary: the name, then the nick and channels for scheduling
                // nodes with channels, then the effective times, duration, comment and actions.
                StringBuilder stringBuilder = new StringBuilder();

                var scheduledEvent = Event;
                if (scheduledEvent is not null)
                {
                    stringBuilder.AppendLine(Event.Name);

                    if (scheduledEvent.ChannelRsns.Any() && scheduledEvent.IsSchedulingNode)
                    {
                        stringBuilder.AppendLine(vsmPanel.Properties.Resources.SystemNick + ": " + scheduledEvent.SystemNick);
                        stringBuilder.AppendLine(vsmPanel.Properties.Resources.ChannelAssignment + ": ");
                        stringBuilder.Append("  ");
                        foreach (SchedulingChannel schedChan in scheduledEvent.Channels)
                        {
                            stringBuilder.Append(schedChan + ", ");
                        }

                        // Removes the final ", " after the last channel.
                        stringBuilder.Remove(stringBuilder.Length - 2, 2);
                        stringBuilder.Append(Environment.NewLine);
                    }

                    stringBuilder.AppendLine("Begin: " + EffectiveBegin.ToString(UserSettings.Instance.DateTimeFormat));
                    stringBuilder.AppendLine("End: " + EffectiveEnd.ToString(UserSettings.Instance.DateTimeFormat));
                    stringBuilder.AppendLine("Duration: " + EffectiveDuration.ToString());

                    stringBuilder.AppendLine(scheduledEvent.Comment);

                    stringBuilder.Append("Actions:");
                    foreach (var action in scheduledEvent.Actions)
                    {
                        // Tabs in action text are turned into spaces so each action fits on one
                        // line.
                        stringBuilder.Append(Environment.NewLine + action.ToString().Replace("\t", " "));
                    }
                }

                return stringBuilder.ToString();
            }
        }

        public bool IsAssignedToOtherChannel
        {
            get
            {
                // True when the node is drawn on a channel that is not the event's primary
                // channel.
                return CurrentChannelRsn != Event.PrimaryChannel.Rsn;
            }
        }

        public bool IsDstCritical { get; set; }

        public void TimerTick()
        {
            OnPropertyChanged(nameof(TimeDisposition));
        }

        public override string ToString()
        {
            return Event.Name + ": " + EffectiveBegin.ToShortTimeString() + "-" + EffectiveEnd.ToShortTimeString()
                + "  PC: " + Event.PrimaryChannel.Rsn.ToString();
        }

        public override bool Equals(object obj)
        {
            if (obj is OccurrenceNode)
            {
                var other = obj as OccurrenceNode;
                // Two nodes for the same occurrence on different channels are not equal, so each
                // channel keeps its own node.
                return Event.SystemNick == other.Event.SystemNick && CurrentChannelRsn == other.CurrentChannelRsn && Begin == other.Begin && End == other.End;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Orders by EffectiveBegin only, so nodes starting at the same moment compare equal and
        /// keep no guaranteed order after sorting.
        /// </summary>
        public int CompareTo(OccurrenceNode other)
        {
            if (EffectiveBegin > other.EffectiveBegin)
            {
                return 1;
            }
            if (EffectiveBegin < other.EffectiveBegin)
            {
                return -1;
            }
            return 0;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;

            if (handler is not null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
