/*
 * A WPF user control that shows alarms two ways: as buttons placed at configured positions, and as
 * a tabbed list of report rows built from the kernel's reports. User actions on either view become
 * remote messages sent through the panel context. On load it gets the panel context, builds both
 * node lists, attaches an adorner to the button panel, and restores row heights and column widths
 * saved for the page item; on unload or kernel release it saves them again. Delayed update
 * handlers keep the report nodes, their rsn lookup, nuisance flags and button states current, and
 * speak voice messages for new reports with throttling. The list is either grouped by source (bus
 * mode) or sorted by a clicked column, and a 750 ms timer drives button blinking.
 */
using Ionic.Zip;

using Lanrotor.Common.Validation;

using Microsoft.Win32;

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Speech.Synthesis;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Linq;

using vsmPanel.Base;
using vsmPanel.Core;
using vsmPanel.Data;
using vsmPanel.Data.AlarmBinding;
using vsmPanel.Dom;
using vsmPanel.Lib;
using vsmPanel.Lib.Collections;
using vsmPanel.Lib.Collections.Extensions;
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.Lib.Controls.Wpf.Extensions;
using vsmPanel.Lib.Extensions;
using vsmPanel.Presentation.Dialogs;
using vsmPanel.Presentation.Panels;
using vsmPanel.Presentation.State;
using vsmPanel.Presentation.XamlHelpers;
using vsmPanel.Remote.Messages;

using AlarmState =
    vsmPanel.Data.AlarmState;
using Control =
    System.Windows.Controls.Control;
using DateTimeConverter =
    vsmPanel.Presentation.XamlHelpers.DateTimeConverter;
using Kernel =
    vsmPanel.Core.Kernel;
using Panel =
    System.Windows.Controls.Panel;
using SaveFileDialog =
    Microsoft.Win32.SaveFileDialog;
using Timer =
    System.Timers.Timer;
using UserControl =
    System.Windows.Controls.UserControl;
using Window =
    System.Windows.Window;

namespace vsmPanel.Presentation.Controls
{
    public partial class AlarmsBox : UserControl
    {
        #region Static Fields

        /// <summary>
        /// Registered with plain UI metadata and a default of 8; no change callback is attached, so
        /// setting it triggers nothing in this class.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register(
                "Columns",
                typeof(int),
                typeof(AlarmsBox),
                new UIPropertyMetadata(8));

        /// <summary>
        /// Changing the entries rebuilds the alarm buttons, but only once the control is loaded;
        /// before that, OnLoaded does the first rebuild itself.
        /// </summary>
        public static readonly DependencyProperty VisibleEntriesProperty =
            DependencyProperty.Register(
                "VisibleEntries",
                typeof(IEnumerable<AlarmEntry>),
                typeof(AlarmsBox),
                new FrameworkPropertyMetadata(VisibleEntriesPropertyChanged));

        /// <summary>
        /// Defaults to true; every change re-evaluates the report list's context menu, because each
        /// item's enabled state is gated on this flag.
        /// </summary>
        public static readonly DependencyProperty IsEditingEnabledProperty =
            DependencyProperty.Register(
                "IsEditingEnabled",
                typeof(bool),
                typeof(AlarmsBox),
                new FrameworkPropertyMetadata(
                    true,
                    (sender, e) => ((AlarmsBox)sender).UpdateReportingContextMenu()
                )
            );

        /// <summary>
        /// Defaults to true with no change callback.
        /// </summary>
        public static readonly DependencyProperty IsExpandingAlarmsEnabledProperty =
            DependencyProperty.Register(
                "IsExpandingAlarmsEnabled",
                typeof(bool),
                typeof(AlarmsBox),
                new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Defaults to false; when true, a left click on an alarm button runs the same
        /// confirm-and-send process flow as the button's process menu item.
        /// </summary>
        public static readonly DependencyProperty IsAlarmButtonLeftClickEnabledProperty =
            DependencyProperty.Register(
                "IsAlarmButtonLeftClickEnabled",
                typeof(bool),
                typeof(AlarmsBox),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Defaults to false; a change is pushed into the button panel's adorner, but only once
        /// loaded, because the adorner is created in OnLoaded.
        /// </summary>
        public static readonly DependencyProperty IsUserInfoOnButtonsVisibleProperty =
            DependencyProperty.Register(
                "IsUserInfoOnButtonsVisible",
                typeof(bool),
                typeof(AlarmsBox),
                new FrameworkPropertyMetadata(false, IsUserInfoOnButtonsVisiblePropertyChanged));

        /// <summary>
        /// Defaults to true, which groups reports by source. The callback swaps the header style: a
        /// non-clickable style while grouping, since column header clicks are refused in bus mode,
        /// and the default style otherwise.
        /// </summary>
        public static readonly DependencyProperty IsBusModeEnabledProperty =
            DependencyProperty.Register(
                "IsBusModeEnabled",
                typeof(bool),
                typeof(AlarmsBox),
                new FrameworkPropertyMetadata(true, (obj, e) =>
                {
                    var alarmsBox = (AlarmsBox)obj;
                    if ((bool)e.NewValue) {
                        // FindResource throws if the key is missing, while the as-cast turns a
                        // resource that is not a Style into null.
                        alarmsBox.reportingListGridView.ColumnHeaderContainerStyle = alarmsBox.FindResource("nonClickableColumnHeaderStyle") as Style;
                    }
                    else {
                        alarmsBox.reportingListGridView.ClearValue(GridView.ColumnHeaderContainerStyleProperty);
                    }
                }));

        /// <summary>
        /// Transient text for display; set while the log is being cleared, and reset to null three
        /// seconds after it finishes.
        /// </summary>
        public static readonly DependencyProperty StatusMessageProperty =
            DependencyProperty.Register("StatusMessage", typeof(string), typeof(AlarmsBox),
            new FrameworkPropertyMetadata(null));

        #endregion
        #region Private Fields

        /// <summary>
        /// List nodes for reports whose alarm resolves; incoming batches keep it ordered by
        /// descending Begin, and RefreshListView derives each tab's rows from it.
        /// </summary>
        private readonly List<ReportingNode> _reportingNodes = new List<ReportingNode>();
        /// <summary>
        /// Maps report rsn to list node, with capacity for 16384 entries up front. It is kept in
        /// step with _reportingNodes on rebuild, removal and insertion, so refreshed reports are
        /// found without a scan.
        /// </summary>
        private readonly IDictionary<ulong, ReportingNode> _reportingNodesHash =
            new ReferenceHash<ulong, ReportingNode>(16384);

        /// <summary>
        /// Alarm buttons indexed by configured position; positions with no alarm hold null, so
        /// every consumer filters null entries out.
        /// </summary>
        private readonly ObservableCollectionEx<AlarmNode> _alarmNodes = new ObservableCollectionEx<AlarmNode>();

        /// <summary>
        /// Expanded flag of each bus-mode group header, keyed by the rsn of its reference report,
        /// because header nodes are recreated on every refresh; cleared when bus mode is turned
        /// off.
        /// </summary>
        private readonly IDictionary<ulong, bool> _reportsExpandedStates = new Dictionary<ulong, bool>();

        /// <summary>
        /// Ticks every 750 ms; _isBlinkOn is the phase the next tick applies.
        /// </summary>
        private readonly DispatcherTimerTick _timer;
        private bool _isBlinkOn;

        /// <summary>
        /// Voice throttling: the last time each message text was spoken (3 s gap unless the text
        /// starts with '!') and each alarm rsn was spoken (30 s gap).
        /// </summary>
        private readonly IDictionary<string, DateTime> _messageLastSpokenTimes
            = new Dictionary<string, DateTime>();
        private readonly IDictionary<ulong, DateTime> _alarmsLastSpokenTimes
            = new Dictionary<ulong, DateTime>();
        /// <summary>
        /// Nodes for kernel alarms flagged as nuisance, rebuilt with the buttons; the nuisance tab
        /// lists these instead of report nodes.
        /// </summary>
        private readonly List<AlarmReportingNode> _nuisanceNodes = new List<AlarmReportingNode>();

        /// <summary>
        /// Obtained on load; every outgoing remote message goes through it and is dropped when it
        /// is null.
        /// </summary>
        private PanelContext _panelContext;

        /// <summary>
        /// Deliver batched kernel report and alarm changes to Reports_Refresh and Alarms_Refresh;
        /// both handlers ignore them until the control is loaded.
        /// </summary>
        private readonly DelayedEntriesUpdate<ReportingEntry> _reportsRefresh;
        private readonly DelayedEntriesUpdate<Alarm> _alarmsRefresh;
        /// <summary>
        /// Created on the first voice message, and disposed and nulled in Release.
        /// </summary>
        private SpeechSynthesizer _speech;

        /// <summary>
        /// Header of the column the list is sorted by, and the sort direction; used only outside
        /// bus mode and reset when bus mode is turned on.
        /// </summary>
        private GridViewColumnHeader _currentSortColumn;
        private bool _isCurrentSortDescending;

        /// <summary>
        /// Rsn of the DomObject data context; keys the saved layout settings and is stamped on
        /// every outgoing message.
        /// </summary>
        private UInt64 _pageItemRsn;

        #endregion
        #region Constructors

        /// <summary>
        /// Only wires events and creates the subscriptions and timer here; the node lists, panel
        /// context and saved layout are set up in OnLoaded, once the visual tree and data context
        /// exist.
        /// </summary>
        public AlarmsBox()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            DataContextChanged += OnDataContextChanged;

            var kernel = Kernel.Instance;

            _reportsRefresh = new DelayedEntriesUpdate<ReportingEntry>(this, kernel.Reports, Reports_Refresh);
            _alarmsRefresh = new DelayedEntriesUpdate<Alarm>(this, kernel.Alarms, Alarms_Refresh);

            _timer = new DispatcherTimerTick(this, TimeSpan.FromMilliseconds(750), timer_Tick);
        }

        #endregion
        #region Public Properties

        public int Columns
        {
            get { return (int)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        public IEnumerable<AlarmEntry> VisibleEntries
        {
            get { return (IEnumerable<AlarmEntry>)GetValue(VisibleEntriesProperty); }
            set { SetValue(VisibleEntriesProperty, value); }
        }

        private static void VisibleEntriesPropertyChanged(
            DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var control = (AlarmsBox)obj;
            if (control.IsLoaded) control.RebuildAlarmNodeList();
        }

        public bool IsEditingEnabled
        {
            get { return (bool)GetValue(IsEditingEnabledProperty); }
            set { SetValue(IsEditingEnabledProperty, value); }
        }

        public bool IsExpandingAlarmsEnabled
        {
            get { return (bool)GetValue(IsExpandingAlarmsEnabledProperty); }
            set { SetValue(IsExpandingAlarmsEnabledProperty, value); }
        }

        public bool IsAlarmButtonLeftClickEnabled
        {
            get { return (bool)GetValue(IsAlarmButtonLeftClickEnabledProperty); }
            set { SetValue(IsAlarmButtonLeftClickEnabledProperty, value); }
        }

        public bool IsUserInfoOnButtonsVisible
        {
            get { return (bool)GetValue(IsUserInfoOnButtonsVisibleProperty); }
            set { SetValue(IsUserInfoOnButtonsVisibleProperty, value); }
        }

        private static void IsUserInfoOnButtonsVisiblePropertyChanged(
            DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var control = (AlarmsBox)obj;
            if (control.IsLoaded) control.UpdatePanelAdorner();
        }

        public bool IsBusModeEnabled
        {
            get { return (bool)GetValue(IsBusModeEnabledProperty); }
            set { SetValue(IsBusModeEnabledProperty, value); }
        }

        public string StatusMessage
        {
            get { return (string)GetValue(StatusMessageProperty); }
            set { SetValue(StatusMessageProperty, value); }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Sets up everything that needs the visual tree: the panel context, both node lists, the
        /// button panel's adorner, and the row heights and column widths saved for this page item.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps exactly one subscription even when Loaded fires more
            // than once.
            Kernel.Instance.Releasing -= Kernel_Releasing;
            Kernel.Instance.Releasing += Kernel_Releasing;
            // Requested again on each load; a null result turns off all outgoing messages.
            _panelContext = PanelEvents.RaiseRequestPanelContextEvent(this);

            // Buttons are built first because RebuildReportingNodeList derives nuisance flags by
            // looking up the alarm buttons, so they must already exist.
            RebuildAlarmNodeList();
            RebuildReportingNodeList();

            // Bound after the rebuild; later changes reach the buttons through the observable
            // collection.
            alarmButtons.ItemsSource = _alarmNodes;

            // The adorner sits on the buttons' row panel and ignores hit testing, so clicks pass
            // through; it is stored on the panel so UpdatePanelAdorner can find it again.
            var panel = alarmButtons.FindVisualChild<RowPanel>("itemsPanel");
            if (panel != null) {
                var adornerLayer = AdornerLayer.GetAdornerLayer(panel);
                var adorner = new AlarmNodePanelAdorner(panel) {
                    IsHitTestVisible = false,
                    IsUserInfoVisible = IsUserInfoOnButtonsVisible
                };
                adornerLayer.Add(adorner);
                panel.Adorner = adorner;
            }

            // The default "2*;*" makes the top row twice the height of the bottom row.
            if (!UserSettings.Instance.AlarmsBoxTopHeight.TryGetValue(PageItemRsn, out string heightString)) {
                heightString = "2*;*";
            }
            Tools.Try(() => {
                // The stored text is split on ';' into the top and bottom lengths, the same format
                // Release writes.
                var sizes = heightString.Split(';');
                topRowDefinition.Height = Utility.ConvertFromString<GridLength>(sizes[0]);
                bottomRowDefinition.Height = Utility.ConvertFromString<GridLength>(sizes[1]);
            });

            if (UserSettings.Instance.AlarmsBoxColumnWidths.TryGetValue(PageItemRsn, out List<double> widths)) {
                var gridViewColumnCollection = ((GridView)reportingList.View).Columns;

                // Only as many columns as both sides have are set: 5 saved widths against 7
                // columns set the first 5 and leave the other 2 at their XAML widths.
                var numberOfColumnsToConfigure
                    = Math.Min(gridViewColumnCollection.Count, widths.Count);

                for (var index = 0; index < numberOfColumnsToConfigure; index++) {
                    gridViewColumnCollection[index].Width = widths[index];
                }
            }
        }

        /// <summary>
        /// Reaches the adorner attached in OnLoaded through the panel and copies the current flag
        /// into it; does nothing if the panel or adorner is absent.
        /// </summary>
        private void UpdatePanelAdorner()
        {
            var panel = alarmButtons.FindVisualChild<RowPanel>("itemsPanel");
            if (panel?.Adorner is AlarmNodePanelAdorner adorner) {
                adorner.IsUserInfoVisible = IsUserInfoOnButtonsVisible;
            }
        }

        /// <summary>
        /// Unsubscribing first stops a later kernel release from saving this control's layout again
        /// after it has left the tree.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Kernel.Instance.Releasing -= Kernel_Releasing;
            Release();
        }

        /// <summary>
        /// Only a DomObject context updates the page item rsn; any other value, including null,
        /// keeps the previous one.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is DomObject domObject) {
                _pageItemRsn = domObject.Rsn;
            }
        }

        private void Kernel_Releasing(object sender, EventArgs e)
        {
            Release();
        }

        /// <summary>
        /// Stops speech and saves the layout under the page item rsn: the row heights as
        /// "top;bottom" and each list column's rendered width, which OnLoaded reads back.
        /// </summary>
        private void Release()
        {
            // Nulling the field lets queued speak calls, which use a null-conditional, skip the
            // disposed synthesizer.
            if (_speech != null) {
                _speech.Dispose();
                _speech = null;
            }

            // The key is the rsn the data context last set; it stays 0 if no DomObject context was
            // ever set.
            UInt64 key = PageItemRsn;
            var topHeightString = Utility.ConvertToString<GridLength>(topRowDefinition.Height) + ";" + Utility.ConvertToString<GridLength>(bottomRowDefinition.Height);
            UserSettings.Instance.AlarmsBoxTopHeight[key] = topHeightString;

            var gridViewColumnCollection = ((GridView)reportingList.View).Columns;
            var columnWidths = new List<double>();

            // ActualWidth is saved, so auto-sized columns come back fixed at their last rendered
            // width.
            gridViewColumnCollection.ForEach(column => columnWidths.Add(column.ActualWidth));
            UserSettings.Instance.AlarmsBoxColumnWidths[key] = columnWidths;
        }

        #endregion
        #region Reporting Node Awareness

        /// <summary>
        /// Rebuilds the list nodes from the kernel's reports that begin no later than one hour from
        /// now, dropping reports whose node has no alarm. Each node gets its state from its alarm
        /// and is indexed by rsn. The nuisance pass then also refreshes the list view.
        /// </summary>
        private void RebuildReportingNodeList()
        {
            // Reports that begin up to one hour in the future are still included.
            var start = Time.Instance.Now + TimeSpan.FromHours(1);

            _reportingNodes.Clear();
            _reportingNodesHash.Clear();

            var tuples = from report in Kernel.Instance.Reports
                         where report.Begin <= start
                         let node = new ReportingNode(report)
                         let alarm = node.Alarm
                         where alarm != null
                         select new { node, alarm };

            // The query is lazy, so nodes are created as this loop enumerates it.
            foreach (var tuple in tuples) {
                tuple.node.State = tuple.alarm.IdentifyState(tuple.node.Report);
                _reportingNodes.Add(tuple.node);

                // A later report with the same rsn overwrites the hash entry, while the list keeps
                // both nodes.
                _reportingNodesHash[tuple.node.Report.Rsn] = tuple.node;
            }

            UpdateNuisanceReports(_reportingNodes);
        }

        /// <summary>
        /// Derives list-node nuisance flags from the alarm buttons. For each node that is on and
        /// whose own alarm is not flagged nuisance, it collects the button alarms that are that
        /// alarm or a stack containing it. The node is set to nuisance only if such buttons exist
        /// and all of them are nuisance; otherwise the flag is cleared with null. Ends by
        /// refreshing the list view.
        /// </summary>
        private void UpdateNuisanceReports(IEnumerable<ReportingNode> nodes)
        {
            var alarmNodesToMarkAsNuisance = from node in nodes
                                             where node.IsOn
                                             let alarm = node.Alarm
                                             where alarm != null && !alarm.IsNuisance
                                             select node;

            foreach (var nodeToMarkAsNuisance in alarmNodesToMarkAsNuisance) {
                var alarm = nodeToMarkAsNuisance.Alarm;

                // Null gap entries in the button list are skipped before their Alarm is read.
                var walkNodes = from alarmNode in _alarmNodes.Where(alarmNode => alarmNode != null)
                                let stack = alarmNode.Alarm as AlarmStack
                                where (stack != null && stack.ContainedAlarmRsns.Contains(alarm.Rsn))
                                || alarmNode.Alarm.Rsn == alarm.Rsn
                                select alarmNode.Alarm;

                // Example: alarm 7 shown on a nuisance stack and also on a non-nuisance plain
                // button gives one non-nuisance match, so the flag is cleared; with only the
                // nuisance stack, it is set.
                if (!walkNodes.Any() || walkNodes.Any(walkAlarm => !walkAlarm.IsNuisance)) {
                    nodeToMarkAsNuisance.SetNuisance(null);
                } else {
                    nodeToMarkAsNuisance.SetNuisance(true);
                }
            }

            RefreshListView();
        }

        private void RefreshListView()
        {
            RefreshListView(true);
        }

        /// <summary>
        /// Builds the rows for the selected tab, applies grouping or sorting, and swaps them in
        /// while keeping the selection by report rsn. With no selected tab, or an unknown tab tag,
        /// listItems stays null and the list is left untouched.
        /// </summary>
        private void RefreshListView(bool scrollToPreviouslySelected)
        {
            // Shows the app-starting cursor for the whole rebuild; it is reverted when the method
            // exits.
            using var c = new OverrideCursor(Cursors.AppStarting);

            IEnumerable<ReportingNode> listItems = null;
            // Each node passes through a step that clears TopNode, so grouping from an earlier
            // refresh does not carry over.
            var allNodes = _reportingNodes.Iterate(node => node.TopNode = null);

            if (listViewTab.SelectedItem is TabItem selectedTab) {
                // Log tabs hide nodes that are both on and nuisance; nuisance nodes that are off
                // still show.
                var visibleNodes = from node in allNodes
                                   where !node.IsNuisance || !node.IsOn
                                   select node;

                switch (selectedTab.Tag as string) {
                    case "Current":
                        // Current lists nodes that are on and not nuisance.
                        listItems = allNodes.Where(item => item.IsOn && !item.IsNuisance);
                        break;
                    case "LogHighPriority":
                        // Priority splits the log: above 0 goes to the high tab, and 0 or below
                        // goes to the low tab, so priority 0 lands in the low tab.
                        listItems = from item in visibleNodes
                                    let alarm = item.Alarm
                                    where alarm != null && alarm.Priority > 0
                                    select item;
                        break;
                    case "LogLowPriority":
                        listItems = from item in visibleNodes
                                    let alarm = item.Alarm
                                    where alarm != null && alarm.Priority <= 0
                                    select item;
                        break;
                    case "LogNuisance":
                        // This tab lists the alarm-based nuisance nodes rather than report nodes;
                        // their type makes ConnectMultilineListNodes pass them through ungrouped.
                        listItems = _nuisanceNodes.Cast<ReportingNode>();
                        break;
                    case "LogAll":
                        listItems = from item in visibleNodes
                                    select item;
                        break;
                }
            }

            if (listItems != null) {
                // Bus mode groups rows by source and hides sub-rows of collapsed groups. ToArray
                // runs the grouping once, so TopNode values are fixed before the list binds.
                // Otherwise the current column sort applies.
                if (IsBusModeEnabled) {
                    listItems = ConnectMultilineListNodes(listItems)
                        .Where(item => item.TopNode == null || item.IsTopExpanded)
                        .ToArray();
                } else {
                    listItems = SortReportingNodes(listItems);
                }

                // save the selected rsns we want to select again
                var rsnsToSelect = (from ReportingNode node in reportingList.SelectedItems
                                    where node.Report != null
                                    select node.Report.Rsn).ToArray();

                reportingList.ItemsSource = listItems;

                // Restore the selections, but find the ReportingNodes in the new collection
                // that reference the selected entries. Otherwise, the wrong object is selected.
                if (rsnsToSelect.Any()) {
                    // Example: rsns 42 and 43 were selected and only 42 is still listed, so only
                    // the new row for 42 is reselected and scrolled to. In bus mode a header comes
                    // before the members carrying the same report, so FirstOrDefault picks the
                    // header.
                    var nodesToSelect = (from rsn in rsnsToSelect
                                         select new { rsn, node = listItems.FirstOrDefault(item => item.Report != null && item.Report.Rsn == rsn) })
                        .Where(a => a.node != null)
                        .Select(a => a.node);

                    if (nodesToSelect.Any()) {
                        nodesToSelect.ForEach(node => reportingList.SelectedItems.Add(node));

                        if (scrollToPreviouslySelected) {
                            reportingList.ScrollIntoView(nodesToSelect.First());
                        }
                    }
                }
            }
        }

        #endregion
        #region Alarm Button Stuff

        /// <summary>
        /// Recreates the buttons from VisibleEntries, resolving each entry's alarm rsn in the
        /// kernel and skipping entries whose alarm is missing. It then rebuilds the nuisance list
        /// from the kernel's alarms and recomputes the button states.
        /// </summary>
        private void RebuildAlarmNodeList()
        {
            using (new OverrideCursor()) {
                _alarmNodes.Clear();

                if (VisibleEntries != null) {
                    var alarms = from entry in VisibleEntries
                                 select new { entry, alarm = Kernel.Instance.Alarms[entry.AlarmRsn] } into a
                                 where a.alarm != null
                                 select new { a.alarm, a.entry.Position };

                    foreach (var alarm in alarms) {
                        var alarmNode = new AlarmNode(alarm.alarm);
                        // Positions need not be contiguous or ordered: SetAlarmNodeAt pads gaps,
                        // and a later entry at the same position replaces the earlier one.
                        SetAlarmNodeAt(alarmNode, alarm.Position);
                    }
                }

                _nuisanceNodes.Clear();
                var nuisanceNodes = from alarm in Kernel.Instance.Alarms
                                    where alarm.IsNuisance
                                    select alarm into a
                                    select new AlarmReportingNode(a, null);

                foreach (var nuisanceNode in nuisanceNodes) {
                    _nuisanceNodes.Add(nuisanceNode);
                }

                RefreshAlarmTriggers();
            }
        }

        /// <summary>
        /// Places a node at a position, padding with null. Example: with 2 nodes and index 5, three
        /// nulls fill positions 2 to 4 and the node goes to 5; an index below the count overwrites
        /// what is there.
        /// </summary>
        private void SetAlarmNodeAt(AlarmNode node, int index)
        {
            if (index < _alarmNodes.Count) {
                _alarmNodes[index] = node;
            } else if (index == _alarmNodes.Count) {
                _alarmNodes.Add(node);
            } else {
                IEnumerable<AlarmNode> dummies = Enumerable.Repeat<AlarmNode>(null, index - _alarmNodes.Count);
                _alarmNodes.AddRange(dummies);
                _alarmNodes.Add(node);
            }
        }

        /// <summary>
        /// For each real button, asks its alarm for the current state and report. Alarms set to
        /// show signaled only display Inactive unless a report exists and is infinite, but the
        /// report is still attached to the node.
        /// </summary>
        private void RefreshAlarmTriggers()
        {
            using (new OverrideCursor()) {
                var alarmNodes = _alarmNodes.Where(node => node != null && node.HasAlarm);
                foreach (var alarmNode in alarmNodes) {
                    var alarm = alarmNode.Alarm;
                    var state = alarm.IdentifyState(out var report);
                    if (alarm.ShowSignaledOnly) {
                        if (report == null || !report.IsInfinite) {
                            state = AlarmState.Inactive;
                        }
                    }

                    alarmNode.Report = report;
                    alarmNode.State = state;
                }
            }
        }

        #endregion
        #region Multiline Reporting List

        /// <summary>
        /// Applies the current phase to every blinking button and then flips it, so one full on/off
        /// cycle takes two ticks, 1.5 s.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            var items = reportingList.ItemsSource;

            var blinkingNodes = from node in _alarmNodes.Cast<Node>()
                                 where node != null && node.IsBlinking
                                 select node;

            blinkingNodes.ForEach(node => node.IsBlinkOn = _isBlinkOn);

            _isBlinkOn = !_isBlinkOn;
        }

        private ulong PageItemRsn
        {
            get { return _pageItemRsn; }
        }

        /// <summary>
        /// Clearing first stops RefreshListView from carrying the previous tab's selection over;
        /// the new tab then starts scrolled to its first row.
        /// </summary>
        private void listViewTab_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            reportingList.SelectedItems.Clear();

            RefreshListView();

            var items = reportingList.Items;
            if (items.Count > 0) {
                reportingList.ScrollIntoView(items[0]);
            }
        }

        /// <summary>
        /// Publishes the primary selected row's report rsn, the page item rsn and the state name as
        /// a remote message, then re-evaluates the context menu for the new selection.
        /// </summary>
        private void reportingList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (reportingList.SelectedItem is ReportingNode selectedNode) {
                var report = selectedNode.Report;
                if (report != null) {
                    var reportSelectionMessage = new ReportSelectionMessage {
                        ReportRsn = report.Rsn,
                        PageItemRsn = PageItemRsn,
                        State = selectedNode.State.ToString()
                    };

                    if (_panelContext != null) {
                        _panelContext.RaiseDispatchRemoteMessage(this, reportSelectionMessage);
                    }
                }
            }

            UpdateReportingContextMenu();
        }

        /// <summary>
        /// Enables and checks the report list's menu items based on the primary selected row.
        /// Sub-rows of a group (TopNode set) cannot be processed, acknowledged or marked as
        /// nuisance; those actions are reached through the group header, whose selection expands to
        /// its sub-rows.
        /// </summary>
        private void UpdateReportingContextMenu()
        {
            var selectedReport = reportingList.SelectedItem as ReportingNode;

            // Processing needs editing on and exactly one selected row, which must have a report,
            // be unacknowledged and infinite, and not be a sub-row.
            processMenuItem.IsEnabled =
              IsEditingEnabled && selectedReport != null
              && !selectedReport.IsAcknowledged
              && selectedReport.Report != null
              && reportingList.SelectedItems.Count == 1
              && selectedReport.IsInfinite
              && selectedReport.TopNode == null;

            // Even when processing could start, it is disabled if every report under the selected
            // row (its sub-rows, for a group header) already has its target in process.
            if (processMenuItem.IsEnabled && selectedReport.State != AlarmState.Processing) {
                var reportsHolder = Kernel.Instance.Reports;
                if (SelectedReportingNodes(true).All(node => reportsHolder.IsTargetInProcess(node.Report.Target))) {
                    processMenuItem.IsEnabled = false;
                }
            }
            processMenuItem.IsChecked = selectedReport != null && selectedReport.State == AlarmState.Processing;

            // Nuisance toggling needs an alarm that allows it, a row that is on or already
            // nuisance, and a row that is not a sub-row; the check mark mirrors the alarm's flag,
            // but only while editing is on.
            nuisanceMenuItem.IsEnabled = IsEditingEnabled
              && selectedReport != null && selectedReport.Alarm != null
              && selectedReport.Alarm.IsNuisanceEnabled
              && (selectedReport.IsOn || selectedReport.IsNuisance)
              && selectedReport.TopNode == null;
            nuisanceMenuItem.IsChecked = IsEditingEnabled && selectedReport != null
              && selectedReport.Alarm != null && selectedReport.Alarm.IsNuisance;

            // Acknowledging needs a report and a non-nuisance alarm; the check mark shows the
            // row's acknowledged state even when editing is off.
            acknowledgeMenuItem.IsEnabled = IsEditingEnabled
              && selectedReport != null && selectedReport.Report != null
              && !selectedReport.Alarm.IsNuisance
              && selectedReport.TopNode == null;
            acknowledgeMenuItem.IsChecked = selectedReport != null && selectedReport.IsAcknowledged;

            editMenuItem.IsEnabled = IsEditingEnabled && reportingList.SelectedIndex != -1
                && reportingList.SelectedItems.Count == 1;

            // The enable item is visible only while editing is off.
            enableMenuItem.Visibility = IsEditingEnabled ? Visibility.Collapsed : Visibility.Visible;
        }

        private void reportingListContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            UpdateReportingContextMenu();
        }

        /// <summary>
        /// A left double-click opens the report editor with comments collapsed, only while editing
        /// is on and the row has a report.
        /// </summary>
        private void reportingListItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsEditingEnabled && e.ChangedButton == MouseButton.Left) {
                if (((FrameworkElement)sender).DataContext is ReportingNode reportingNode) {
                    if (reportingNode.Report is ReportingEntry report) {
                        EditReport(report, false);
                    }
                }
            }
        }

        /// <summary>
        /// Applies one batch of kernel report changes: removed, refreshed, then new entries. New
        /// entries are placed by descending Begin, run through the nuisance pass, and may trigger
        /// voice output. Afterwards the list and button states are refreshed as needed. Batches are
        /// ignored while unloaded, since OnLoaded rebuilds from scratch.
        /// </summary>
        private void Reports_Refresh(object sender, EntriesUpdateEventArgs<ReportingEntry> e)
        {
            if (!IsLoaded) return;

            var needRefresh = false;
            var threshHoldMayReached = false;

            if (e.RemovedEntries != null) {
                var removeCount = 0;

                // This is an O(n) operation, unfortunately
                for (var index = 0; index < _reportingNodes.Count;) {
                    // The index only advances when nothing was removed, so consecutive matches are
                    // not skipped.
                    if (e.RemovedEntries.Contains(_reportingNodes[index].Report)) {
                        _reportingNodes.RemoveAt(index);
                        removeCount++;
                    } else {
                        index++;
                    }
                }

                if (removeCount > 0) {
                    foreach (var report in e.RemovedEntries) {
                        // Hash entries are removed for every removed report rsn in the batch, but
                        // only when at least one list node was removed.
                        _reportingNodesHash.Remove(report.Rsn);
                    }

                    needRefresh = true;
                    threshHoldMayReached = true;
                }
            }

            if (e.RefreshedEntries != null) {
                foreach (var report in e.RefreshedEntries) {
                    // A refreshed report keeps its node; only the node's state is recomputed from
                    // the alarm.
                    var node = _reportingNodesHash[report.Rsn];
                    if (node != null) {
                        var alarm = node.Alarm;
                        if (alarm != null) {
                            // Nodes whose alarm no longer resolves keep their old state.
                            node.State = alarm.IdentifyState(node.Report);
                        }
                    }
                }

                needRefresh = true;
                threshHoldMayReached = true;
            }

            if (e.NewEntries != null) {
                // newNodes collects only this batch, for the nuisance pass and for speech.
                var newNodes = new List<ReportingNode>(e.NewEntries.Count);
                var comparer = new CallbackComparer<ReportingNode>((x, y) => y.Begin.CompareTo(x.Begin));
                // Insertion is used when the batch is under a tenth of the list: with 2000 nodes,
                // 150 new ones are inserted one by one, while 250 are appended and the whole list
                // is re-sorted. Integer division makes the threshold 0 below 10 nodes, so small
                // lists are always re-sorted.
                var useInsertionSort = e.NewEntries.Count < _reportingNodes.Count / 10;

                var result = from report in e.NewEntries
                             let node = new ReportingNode(report)
                             let alarm = node.Alarm
                             where alarm != null
                             select new { node, alarm };

                foreach (var pair in result) {
                    pair.node.State = pair.alarm.IdentifyState(pair.node.Report);
                    newNodes.Add(pair.node);

                    // New nodes are indexed before any sorting, so the hash is complete on either
                    // path.
                    _reportingNodesHash[pair.node.Report.Rsn] = pair.node;
                    if (useInsertionSort) {
                        _reportingNodes.SortedInsert(pair.node, comparer);
                    }
                }

                if (!useInsertionSort) {
                    _reportingNodes.AddRange(newNodes);
                    _reportingNodes.Sort(comparer);
                }

                // The nuisance pass already refreshes the list view, which is why needRefresh is
                // reset below.
                UpdateNuisanceReports(newNodes);

                // Play acoustic notification if a subscribed alarm store a new report.
                // Do this only once for each alarm and notification message - although several alarms
                // might have multiple reports.

                var now = Time.Instance.Now;

                // Speech candidates are new nodes that are on, began within the last second and
                // are not nuisance, whose alarm is not nuisance and has visible voice text. An
                // alarm spoken in the last 30 s is skipped. A text spoken in the last 3 s is
                // skipped unless it starts with '!', which is stripped before speaking. Example:
                // alarm 5 spoken at 0 s stays silent at 10 s.
                var voiceMessages = from tuple in from pair in from node in newNodes
                                                               select new { node, alarm = node.Alarm }
                                                  where pair.node.IsOn && pair.node.Begin > now.AddSeconds(-1)
                                                      && !pair.node.IsNuisance && pair.alarm != null
                                                  select new { pair, voiceMessage = pair.alarm.VoiceMessage }
                                    where !tuple.pair.alarm.IsNuisance && tuple.voiceMessage.IsVisible()
                                    select new { tuple, alarmLastSpoken = Unit.TryGetValue(_alarmsLastSpokenTimes, tuple.pair.alarm.AlarmRsn) }
                                    into t
                                    where !t.alarmLastSpoken.HasValue || t.alarmLastSpoken.Value < now.AddSeconds(-30)
                                    select new { t, msgLastSpoken = Unit.TryGetValue(_messageLastSpokenTimes, t.tuple.voiceMessage) }
                                    into tt
                                    where !tt.msgLastSpoken.HasValue || tt.msgLastSpoken.Value < now.AddSeconds(-3)
                                        || tt.t.tuple.voiceMessage.StartsWith("!")
                                    select new { VoiceMessage = tt.t.tuple.voiceMessage.TrimStart('!'), tt.t.tuple.pair.alarm.AlarmRsn };

                // Any() runs the whole query once just to test it; the query runs again below to
                // build the message list.
                if (voiceMessages.Any()) {
                    // Records the current time for each spoken alarm rsn and text; Distinct queues
                    // each text only once per batch.
                    var messages = (from item in voiceMessages.Iterate(item => _alarmsLastSpokenTimes[item.AlarmRsn] = now)
                                      .Iterate(item => _messageLastSpokenTimes[item.VoiceMessage] = now)
                                    select item.VoiceMessage).Distinct().ToArray();

                    if (_speech == null) {
                        _speech = new SpeechSynthesizer();
                    }
                    // Speaking is queued on the UI dispatcher without waiting; the
                    // null-conditional covers Release disposing the synthesizer before the queued
                    // work runs.
                    Application.Current.Dispatcher.InvokeAsync(() => {
                        foreach (var msg in messages) {
                            _speech?.SpeakAsync(msg);
                        }
                    });
                }

                // needRefresh is cleared because UpdateNuisanceReports already refreshed the list,
                // which includes any removals and state changes above.
                needRefresh = false;
                threshHoldMayReached = true;
            }

            if (needRefresh) {
                RefreshListView();
            }

            // Button states depend on the current reports, so any removal, refresh or new entry
            // recomputes them.
            if (threshHoldMayReached) {
                RefreshAlarmTriggers();
            }
        }

        /// <summary>
        /// Alarm changes can move, add or drop buttons, so the buttons are rebuilt first. Every
        /// report node's nuisance flag is then derived again against them, which also refreshes the
        /// list.
        /// </summary>
        private void Alarms_Refresh(object sender, EntriesUpdateEventArgs<Alarm> e)
        {
            if (IsLoaded) {
                RebuildAlarmNodeList();
                UpdateNuisanceReports(_reportingNodes);
            }
        }

        #endregion

        /// <summary>
        /// Edits the primary selected row's report; a group header carries its reference report, so
        /// it can be edited too.
        /// </summary>
        private void editMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (reportingList.SelectedItem is ReportingNode selectedNode) {
                var report = selectedNode.Report;
                if (report != null) {
                    EditReport(report, false);
                }
            }
        }

        /// <summary>
        /// Acknowledges or un-acknowledges all selected rows, with group headers expanded to their
        /// sub-rows. The first node decides the direction for all, so a mixed selection is flipped
        /// the same way. Rows without a report are dropped, and nothing is sent if none remain.
        /// </summary>
        private void acknowledgeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var reportingNodes = SelectedReportingNodes(false);

            if (reportingNodes.Any()) {
                var referenceNode = reportingNodes.First();

                var message = referenceNode.IsAcknowledged
                  ? Properties.Resources.AlarmConfirmUnacknowledge : Properties.Resources.AlarmConfirmAcknowledge;

                var result = System.Windows.MessageBox.Show(message, Properties.Resources.Confirmation,
                                  MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes) {
                    var multiReportSelectionMessage = new MultiReportSelectionMessage {
                        Action = referenceNode.IsAcknowledged ? "CancelAcknowledge" : "Acknowledge",
                        PageItemRsn = PageItemRsn,
                        AlarmReports = reportingNodes
                            .Where(node => node.Report != null)
                            .Select(node => Tuple.Create(node.Report.Rsn, node.Alarm.Rsn))
                            .ToArray()
                    };
                    if (_panelContext != null && multiReportSelectionMessage.AlarmReports.Any()) {
                        _panelContext.RaiseDispatchRemoteMessage(this, multiReportSelectionMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Only the first selected row is processed, expanded to its sub-rows. The first node's
        /// state chooses start or cancel. When starting, reports whose target is already in process
        /// are left out; when cancelling, all are sent.
        /// </summary>
        private void processMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var reportingNodes = SelectedReportingNodes(true);

            if (reportingNodes.Any()) {
                var referenceNode = reportingNodes.First();
                var cancelProcessFlag = referenceNode.State == AlarmState.Processing;

                var message = cancelProcessFlag ? Properties.Resources.AlarmConfirmCancelProcess
                                                : Properties.Resources.AlarmConfirmProcess;

                var result = System.Windows.MessageBox.Show(message, Properties.Resources.Confirmation,
                              MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes) {
                    var reportsHolder = Kernel.Instance.Reports;

                    var multiReportSelectionMessage = new MultiReportSelectionMessage {
                        Action = cancelProcessFlag ? "CancelProcessLock" : "Process",
                        PageItemRsn = PageItemRsn,
                        AlarmReports = reportingNodes
                            .Select(node => new { node, report = node.Report })
                            .Where(a => a.report != null && (cancelProcessFlag || !reportsHolder.IsTargetInProcess(a.report.Target)))
                            .Select(a => Tuple.Create(a.report.Rsn, a.node.Alarm.Rsn))
                            .ToArray()
                    };

                    if (_panelContext != null && multiReportSelectionMessage.AlarmReports.Any()) {
                        _panelContext.RaiseDispatchRemoteMessage(this, multiReportSelectionMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the first selected row's reports, expanded to sub-rows, without asking for
        /// confirmation.
        /// </summary>
        private void sendToXyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var reportingNodes = SelectedReportingNodes(true);

            if (reportingNodes.Any()) {
                var multiReportSelectionMessage = new MultiReportSelectionMessage {
                    Action = "SendToXY",
                    PageItemRsn = PageItemRsn,
                    AlarmReports = reportingNodes
                        .Where(node => node.Report != null)
                        .Select(node => Tuple.Create(node.Report.Rsn, node.Alarm.Rsn))
                        .ToArray()
                };

                if (_panelContext != null && multiReportSelectionMessage.AlarmReports.Any()) {
                    _panelContext.RaiseDispatchRemoteMessage(this, multiReportSelectionMessage);
                }
            }
        }

        /// <summary>
        /// A left click reuses the process handler, which reads the button's AlarmNode from the
        /// sender's DataContext just as the menu item does.
        /// </summary>
        private void alarmButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsAlarmButtonLeftClickEnabled) {
                processAlarmMenuItem_Click(sender, e);
            }
        }

        /// <summary>
        /// Re-checks the button's own process item each time its menu opens, except while the
        /// button is already processing. If every list node matching the button has its target in
        /// process, the item is disabled. Because All is true on an empty set, a button with no
        /// report or no matching node also ends up disabled.
        /// </summary>
        private void alarmButton_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var contextMenu = ((FrameworkElement)sender).ContextMenu;

            if (contextMenu != null && ((FrameworkElement)sender).DataContext is AlarmNode alarmNode && alarmNode.State != AlarmState.Processing) {
                // This local variable refers to the button's own context menu item and hides the
                // list menu's field of the same name.
                var processMenuItem = contextMenu.Items.OfType<MenuItem>().Where(menuItem => menuItem.Name == "processMenuItem").FirstOrDefault();

                if (processMenuItem != null && processMenuItem.IsEnabled) {
                    var reportsHolder = Kernel.Instance.Reports;

                    if ((GetReportingNodesForAlarmNode(alarmNode, false) ?? Enumerable.Empty<ReportingNode>()).All(reportingNode => reportsHolder.IsTargetInProcess(reportingNode.Report.Target))) {
                        processMenuItem.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Starts or cancels processing for the button's current report group and requires a
        /// report. Only reports that are on are gathered, and the message is sent even if that set
        /// is empty.
        /// </summary>
        private void processAlarmMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var alarmNode = ((FrameworkElement)sender).DataContext as AlarmNode;

            if (alarmNode != null && alarmNode.Report != null) {
                var cancelProcessFlag = alarmNode.State == AlarmState.Processing;

                var message = cancelProcessFlag ? Properties.Resources.AlarmConfirmCancelProcess
                                                : Properties.Resources.AlarmConfirmProcess;

                var result = System.Windows.MessageBox.Show(message, Properties.Resources.Confirmation,
                              MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes) {
                    var multiReportSelectionMessage = new MultiReportSelectionMessage {
                        Action = cancelProcessFlag ? "CancelProcessLock" : "Process",
                        PageItemRsn = PageItemRsn,
                        AlarmReports = GetRsnsForAlarmNode(alarmNode, false)
                    };

                    if (_panelContext != null) {
                        _panelContext.RaiseDispatchRemoteMessage(this, multiReportSelectionMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the button's report group without confirmation; with no report, a single pair of
        /// report rsn 0 and the alarm's AlarmRsn is sent instead.
        /// </summary>
        private void sendAlarmToXyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var alarmNode = ((FrameworkElement)sender).DataContext as AlarmNode;
            if (alarmNode != null) {
                var multiReportSelectionMessage = new MultiReportSelectionMessage {
                    Action = "SendToXY",
                    PageItemRsn = PageItemRsn,
                    AlarmReports = (alarmNode.Report != null) ? GetRsnsForAlarmNode(alarmNode, false)
                        : Tuple.Create(0UL, alarmNode.Alarm.AlarmRsn).ToEnumerable()
                };

                if (_panelContext != null) {
                    _panelContext.RaiseDispatchRemoteMessage(this, multiReportSelectionMessage);
                }
            }
        }

        /// <summary>
        /// Acknowledges when the button is not yet acknowledged, and cancels otherwise. Cancelling
        /// also gathers reports that are off, while acknowledging takes only those that are on.
        /// </summary>
        private void acknowledgeAlarmMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var alarmNode = ((FrameworkElement)sender).DataContext as AlarmNode;
            if (alarmNode != null && alarmNode.Report != null) {
                var shouldAcknowledge = alarmNode.IsAcknowledged == false;

                var message = shouldAcknowledge ? Properties.Resources.AlarmConfirmAcknowledge
                                               : Properties.Resources.AlarmConfirmUnacknowledge;

                var result = System.Windows.MessageBox.Show(message, Properties.Resources.Confirmation,
                                  MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes) {
                    var multiReportSelectionMessage = new MultiReportSelectionMessage {
                        Action = shouldAcknowledge ? "Acknowledge" : "CancelAcknowledge",
                        PageItemRsn = PageItemRsn,
                        AlarmReports = GetRsnsForAlarmNode(alarmNode, !shouldAcknowledge)
                    };

                    if (_panelContext != null) {
                        _panelContext.RaiseDispatchRemoteMessage(this, multiReportSelectionMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the nuisance flag of the button's alarm after confirmation. The report rsn is 0
        /// for alarm stacks and for buttons without a report; otherwise it is the button's current
        /// report.
        /// </summary>
        private void markAlarmAsNuisanceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var alarmNode = ((FrameworkElement)sender).DataContext as AlarmNode;
            if (alarmNode != null) {
                var message = alarmNode.Alarm.IsNuisance ? Properties.Resources.AlarmConfirmClearNuisance
                                                        : Properties.Resources.AlarmConfirmMarkAsNuisance;

                var result = System.Windows.MessageBox.Show(message, Properties.Resources.Confirmation,
                                  MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes) {
                    var reportRsn = 0UL;
                    if (!(alarmNode.Alarm is AlarmStack) && alarmNode.Report != null) {
                        reportRsn = alarmNode.Report.Rsn;
                    }

                    var multiReportSelectionMessage = new MultiReportSelectionMessage {
                        Action = alarmNode.Alarm.IsNuisance ? "ClearNuisance" : "SetNuisance",
                        PageItemRsn = PageItemRsn,
                        AlarmReports = Tuple.Create(reportRsn, alarmNode.Alarm.Rsn).ToEnumerable()
                    };

                    if (_panelContext != null) {
                        _panelContext.RaiseDispatchRemoteMessage(this, multiReportSelectionMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the list nodes in the button's report group. Returns null when the button has no
        /// report, an empty set when no node matches, the matching group's sub-rows that have a
        /// report, or the single matching node. Nodes are limited to those that are on unless all
        /// is true.
        /// </summary>
        private IEnumerable<ReportingNode> GetReportingNodesForAlarmNode(AlarmNode node, bool all)
        {
            if (node.Report != null) {
                // The grouping below rewrites TopNode on the live nodes, so their current values
                // are saved first.
                var previousTopNodes = _reportingNodes.Select(reportingNode => reportingNode.TopNode).ToArray();
                var nodes = _reportingNodes.Where(reportingNode =>
                    reportingNode.Alarm != null
                    && reportingNode.Report != null
                    && (reportingNode.IsOn || all)
                );

                // ToArray forces the lazy grouping to finish before TopNode values are restored.
                // Headers are yielded before their members, so a group match is found before a
                // member could match on its own.
                var matchingNode = ConnectMultilineListNodes(nodes).ToArray()
                    .Where(walkNode =>
                    {
                        return (walkNode.HasSubNodes && walkNode.SubNodes.Any(subNode => subNode.Report.Rsn == node.Report.Rsn))
                            || (!walkNode.HasSubNodes && walkNode.Report.Rsn == node.Report.Rsn);
                    }).FirstOrDefault();

                var matchingSubNodes = (matchingNode != null && matchingNode.HasSubNodes)
                    ? matchingNode.SubNodes.Where(subNode => subNode.Report != null).ToArray() : null;
                // The grouping above sets parents on the live list nodes, so the parents they had
                // in the list are put back.
                for (var index = 0; index < _reportingNodes.Count; index++) {
                    if (_reportingNodes[index].TopNode != previousTopNodes[index]) _reportingNodes[index].TopNode = previousTopNodes[index];
                }

                if (matchingNode != null) {
                    if (matchingSubNodes != null) {
                        // in bus mode, we need to return all nodes grouped under the software here
                        return matchingSubNodes;
                    }

                    return matchingNode.ToEnumerable();
                }

                return Enumerable.Empty<ReportingNode>();
            }

            return null;
        }

        /// <summary>
        /// Turns those nodes into (report rsn, alarm AlarmRsn) pairs; a button without a report
        /// gives an empty set. The result stays lazy over the returned nodes.
        /// </summary>
        private IEnumerable<Tuple<ulong, ulong>> GetRsnsForAlarmNode(AlarmNode node, bool all)
        {
            var nodes = GetReportingNodesForAlarmNode(node, all);
            if (nodes != null) {
                return nodes.Select(reportingNode => Tuple.Create(reportingNode.Report.Rsn, reportingNode.Alarm.AlarmRsn));
            }
            return Enumerable.Empty<Tuple<ulong, ulong>>();
        }

        /// <summary>
        /// Toggles nuisance for all selected rows, with headers expanded to sub-rows; the direction
        /// comes from the first row's alarm.
        /// </summary>
        private void nuisanceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var reportingNodes = SelectedReportingNodes(false);
            var referenceNode = reportingNodes.FirstOrDefault();

            if (referenceNode != null) {
                var message = referenceNode.Alarm.IsNuisance ? Properties.Resources.AlarmConfirmClearNuisance
                                                             : Properties.Resources.AlarmConfirmMarkAsNuisance;

                var result = System.Windows.MessageBox.Show(message, Properties.Resources.Confirmation,
                                  MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes) {
                    // A row without a report falls back to its alarm's current report, except for
                    // alarm stacks; if none is found, the report rsn is 0.
                    Func<ReportingNode, ulong> getReportRsn = node =>
                    {
                        if (node.Report != null) return node.Report.Rsn;

                        ReportingEntry report = null;
                        if (!(node.Alarm is AlarmStack)) {
                            node.Alarm.IdentifyState(out report);
                        }
                        return (report == null) ? 0 : report.Rsn;
                    };

                    var multiReportSelectionMessage = new MultiReportSelectionMessage {
                        Action = referenceNode.Alarm.IsNuisance ? "ClearNuisance" : "SetNuisance",
                        PageItemRsn = PageItemRsn,
                        AlarmReports = reportingNodes.Select(node => new { node, reportRsn = getReportRsn(node) })
                            .Select(a => Tuple.Create(a.reportRsn, a.node.Alarm.Rsn))
                            .ToArray()
                    };

                    if (_panelContext != null) {
                        _panelContext.RaiseDispatchRemoteMessage(this, multiReportSelectionMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Lazily yields the selected rows, replacing each group header with its sub-rows. With
        /// firstTopLevelOnly, only the first entry of SelectedItems is used. Example: a selection
        /// of [a group of 3, a single row S] yields the 3 sub-rows and S, or only the 3 sub-rows.
        /// Each enumeration reads the current selection.
        /// </summary>
        private IEnumerable<ReportingNode> SelectedReportingNodes(bool firstTopLevelOnly)
        {
            var selection = reportingList.SelectedItems.Cast<ReportingNode>();
            if (firstTopLevelOnly) selection = selection.Take(1);

            foreach (var node in selection) {
                if (node.HasSubNodes) {
                    foreach (var subNode in node.SubNodes) yield return subNode;

                    continue;
                }
                yield return node;
            }
        }

        /// <summary>
        /// Shows the editor with the report's comment history and log instructions. On OK, the
        /// entered comment is trimmed of line breaks, spaces and tabs; if the rest passes
        /// IsVisible, a clone carrying the new comment is sent as a report message.
        /// </summary>
        private void EditReport(ReportingEntry report, bool initiallyShowComments)
        {
            var dialog = new EditAlarmDialog(initiallyShowComments) {
                Owner = this.GetParentWindow(),
                ReportCommentHistory = report.Comment,
                ReportLogInstructions = report.LogInstructions,
            };

            var result = dialog.ShowDialog();
            if (result.HasValue && result.Value == true) {
                var comment = dialog.ReportComment.EmptyIfNull().Trim(new[] { '\r', '\n', ' ', '\t' });
                if (comment.IsVisible()) {
                    var updatedReport = (ReportingEntry)report.Clone();
                    updatedReport.Comment = comment;

                    var reportMessage = new ReportMessage(updatedReport);
                    if (_panelContext != null) {
                        _panelContext.RaiseDispatchRemoteMessage(this, reportMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Exports the selected rows, with headers expanded to sub-rows, after asking for a file;
        /// no shadow copy is made.
        /// </summary>
        private void exportMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var reportingNodes = SelectedReportingNodes(false);
            var baseFileName = "alarms";

            var stream = PromptExportXmlFileName(baseFileName);
            if (stream != null) {
                ExportXml(baseFileName, stream, reportingNodes, false);
            }
        }

        /// <summary>
        /// Only rows without a TopNode are taken, so sub-rows already in the list are not exported
        /// a second time next to their group.
        /// </summary>
        private void exportAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Group header rows are replaced by their sub-rows, which carry the same reports and
            // are included even while the group is collapsed.
            var reportingNodes = (reportingList.ItemsSource as IEnumerable<ReportingNode>).Where(node => node.TopNode == null)
                .SelectMany(node => node.HasSubNodes ? node.SubNodes.AsEnumerable() : node.ToEnumerable());
            var baseFileName = "alarms";

            var stream = PromptExportXmlFileName(baseFileName);
            if (stream != null) {
                ExportXml(baseFileName, stream, reportingNodes, false);
            }
        }

        /// <summary>
        /// Asks for a target file and opens it. Returns null when cancelled, or when opening fails
        /// after showing the error. The caller owns the stream, and ExportXml closes it.
        /// </summary>
        private Stream PromptExportXmlFileName(string initialFileName)
        {
            // Contract.Argument rejects a file name that IsVisible does not accept.
            Contract.Argument(initialFileName.IsVisible(), "initialFileName");

            var dialog = new SaveFileDialog {
                FileName = initialFileName,
                Filter = Properties.Resources.ReportsExportFilter,
                AddExtension = true
            };

            // ShowDialog returns a nullable bool, and only an explicit true proceeds.
            if (dialog.ShowDialog(this.GetParentWindow()) == true) {
                try {
                    return dialog.OpenFile();
                } catch (Exception exception) {
                    System.Windows.MessageBox.Show(exception.Message);
                }
            }

            return null;
        }

        /// <summary>
        /// Writes the nodes' XML to the stream and closes the stream in every case, showing any
        /// write error. With createShadowCopy, the same XML is also zipped, as a single entry named
        /// baseFileName.xml, into baseFileName.zip; that work is queued on the dispatcher rather
        /// than done inline.
        /// </summary>
        private void ExportXml(string baseFileName, Stream stream, IEnumerable<ReportingNode> nodes, bool createShadowCopy)
        {
            Contract.ArgumentNotNull(stream, "stream");
            Contract.Argument(stream.CanWrite, "stream is not writeable");
            Contract.ArgumentNotNull(nodes, "nodes");

            XElement xmlRoot = null;

            if (createShadowCopy) {
                xmlRoot = ReportingNode.ExportXml(nodes);

                Application.Current.Dispatcher.InvokeAsync(() => {
                    // Path.ChangeExtension replaces or appends the extension, giving
                    // baseFileName.zip for a name without one.
                    var shadowCopyFileName = Path.ChangeExtension(baseFileName, ".zip");
                    var shadowCopyStream = CreateShadowCopyStream(shadowCopyFileName);
                    if (shadowCopyStream != null) {
                        using (var writer = new StringWriter()) {
                            xmlRoot.Save(writer);

                            using (var zip = new ZipFile()) {
                                zip.AddEntry(Path.ChangeExtension(baseFileName, ".xml"), writer.ToString());
                                zip.Save(shadowCopyStream);
                            }
                        }

                        shadowCopyStream.Close();
                    }
                });
            }

            // The XML is built only once; on the shadow copy path it already exists.
            xmlRoot ??= ReportingNode.ExportXml(nodes);

            try {
                using var writer = new StreamWriter(stream);
                xmlRoot.Save(writer);
            } catch (Exception exception) {
                System.Windows.MessageBox.Show(exception.Message);
            } finally {
                stream?.Close();
            }
        }

        /// <summary>
        /// Opens a shadow copy file, trying the active host resource folder first and then
        /// AlarmsLog under the startup path. FileMode.Create overwrites an existing file; failures
        /// are swallowed, and null means neither location worked.
        /// </summary>
        private Stream CreateShadowCopyStream(String fileName)
        {
            var resourceFolder = Kernel.Instance.Connector.ActiveHostResourceFolder;
            if (resourceFolder != null) {
                var shadowCopyPath = resourceFolder + "\\" + fileName;

                try {
                    return new FileStream(shadowCopyPath, FileMode.Create, FileAccess.Write);
                } catch {
                }
            }

            var path = Tools.StartupPath + "\\AlarmsLog\\" + fileName;

            try {
                return new FileStream(path, FileMode.Create, FileAccess.Write);
            } catch {
            }

            return null;
        }

        /// <summary>
        /// Shows the find bar and selects the current search text so typing replaces it.
        /// </summary>
        private void findMenuItem_Click(object sender, RoutedEventArgs e)
        {
            findBar.Visibility = Visibility.Visible;
            findTextBox.Focus();
            findTextBox.SelectAll();
        }

        /// <summary>
        /// Exports the whole log to a file named after the current time, with a shadow copy, then
        /// on confirmation sends removal updates. Reports that are off and not infinite are
        /// collected on the UI thread and sent from a worker in batches. Nothing happens if the
        /// export is cancelled.
        /// </summary>
        private async void clearMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var now = Time.Instance.Now;
            var dateTimeString = new DateTimeConverter().Convert(now);
            // ':' is not allowed in Windows file names, so time separators become '_'.
            var baseFileName = "AlarmsLog " + dateTimeString.Replace(':', '_');

            var stream = PromptExportXmlFileName(baseFileName);
            if (stream != null) {
                ExportXml(baseFileName, stream, _reportingNodes, true);

                var message = Properties.Resources.AlarmsClearLogQuestion;
                var result = System.Windows.MessageBox.Show(message, string.Empty,
                                  MessageBoxButton.YesNo, MessageBoxImage.Warning);

                if (result == MessageBoxResult.Yes) {
                    // The context is captured once, so the worker uses the value present at
                    // confirmation time.
                    var context = _panelContext;

                    // RaiseDispatchRemoteMessage is significantly slow, so use a thread here
                    var reportsToRemove = (from node in _reportingNodes
                                           where !node.IsOn && !node.IsInfinite
                                           select new { node, report = node.Report }
                        into a
                                           where a.report != null
                                           select a.report).ToArray();

                    // With no panel context, nothing is sent and no status is shown.
                    if (context != null) {
                        StatusMessage = "Clearing reports...";

                        // Each report is flagged Modify in place and queued. Every 20 reports, and
                        // at the last one, the batch is sent on the UI thread, followed by a 100
                        // ms pause. Example: 45 reports go out as 20, 20 and 5. Dispatcher.Invoke
                        // waits for the send to return before the list is cleared.
                        await Task.Run(() => {
                            var messages = new List<Message>();
                            var count = 0;
                            foreach (var report in reportsToRemove) {
                                report.CreationDisposition = CreationDisposition.Modify;
                                messages.Add(new ReportMessage(report));

                                count++;
                                if (count % 20 == 0 || count == reportsToRemove.Length) {
                                    Application.Current.Dispatcher.Invoke(() => {
                                        context!.RaiseDispatchRemoteMessage(this, messages);
                                    });
                                    messages.Clear();
                                    Thread.Sleep(100);
                                }
                            }
                        });
                        // Runs back on the UI thread after the await; the status text is cleared
                        // three seconds later.
                        StatusMessage = "Done.";
                        DispatcherTimerTick.DelayedExecute(Dispatcher, TimeSpan.FromSeconds(3), () => {
                            StatusMessage = null;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Searches the current rows for the find text. Forward starts after the selection, at the
        /// top when nothing is selected (index -1 + 1 = 0). Back scans the rows above the selection
        /// in reverse, so with no selection Take(-1) gives nothing. Otherwise the whole list is
        /// scanned. The first hit is selected and scrolled to.
        /// </summary>
        private void findButton_Click(object sender, RoutedEventArgs e)
        {
            var nodes = reportingList.ItemsSource as IEnumerable<ReportingNode>;
            var searchString = new SearchString(findTextBox.Text);

            if (nodes != null) {
                IEnumerable<ReportingNode> searchedNodes;

                if (searchForwardRadioButton.IsChecked == true) {
                    var startIndex = reportingList.SelectedIndex + 1;
                    searchedNodes = nodes.Skip(startIndex);
                } else if (searchBackRadioButton.IsChecked == true) {
                    var endIndex = reportingList.SelectedIndex;
                    searchedNodes = nodes.Take(endIndex).Reverse();
                } else {
                    searchedNodes = nodes;
                }

                var foundResult = false;
                foreach (var node in searchedNodes) {
                    var nodeText = NodeToSearcheeString(node);
                    if (searchString.FindIn(nodeText)) {
                        reportingList.SelectedItem = node;
                        reportingList.ScrollIntoView(node);
                        // A hit inside a collapsed group expands its header.
                        if (!node.IsTopExpanded && node.TopNode != null) {
                            node.TopNode.IsExpanded = true;
                        }

                        // After a whole-list hit the mode switches to forward, so the next search
                        // continues after this row.
                        if (searchAllRadioButton.IsChecked == true) {
                            searchForwardRadioButton.IsChecked = true;
                        }

                        foundResult = true;
                        break;
                    }
                }

                if (!foundResult) {
                    System.Windows.MessageBox.Show(Properties.Resources.NoSearchResults,
                                  string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        private void findCloseButton_Click(object sender, RoutedEventArgs e)
        {
            findBar.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Turns grouping on and drops any column sort, since grouped rows keep their group order,
        /// then switches to the multiline item style and begin-cell template.
        /// </summary>
        private void busButton_Click(object sender, RoutedEventArgs e)
        {
            IsBusModeEnabled = true;

            if (_currentSortColumn != null) {
                _isCurrentSortDescending = false;
                _currentSortColumn.ClearValue(ContentTemplateProperty);
                _currentSortColumn = null;
            }

            reportingList.ItemContainerStyle = (Style)FindResource("multilineReportingListItemStyle");
            beginColumn.CellTemplate = (DataTemplate)FindResource("multilineReportingItemBeginCellTemplate");

            RefreshListView();
        }

        /// <summary>
        /// Turns grouping off, forgets saved group expansion, and restores the default item style
        /// and begin-cell template. No sort column is active after bus mode, so rows keep their
        /// filter order until a header is clicked.
        /// </summary>
        private void singleButton_Click(object sender, RoutedEventArgs e)
        {
            IsBusModeEnabled = false;

            _reportsExpandedStates.Clear();

            reportingList.ClearValue(ItemsControl.ItemContainerStyleProperty);
            beginColumn.CellTemplate = (DataTemplate)FindResource("reportingItemBeginCellTemplate");

            RefreshListView();
        }

        /// <summary>
        /// Remembers a row's expanded flag under its report rsn, because the grouping recreates
        /// header nodes on every refresh and reapplies the flag from there. Only a group header
        /// rebuilds the list, and it does so without scrolling back to the selection.
        /// </summary>
        private void toggleExpand_Click(object sender, RoutedEventArgs e)
        {
            var node = (sender as Control)?.DataContext as ReportingNode;
            if (node != null) {
                var report = node.Report;
                if (report != null) {
                    // Rows without a report are not remembered, but a header still triggers the
                    // rebuild.
                    _reportsExpandedStates[report.Rsn] = node.IsExpanded;
                }

                if (node.HasSubNodes) {
                    RefreshListView(false);
                }
            }
        }

        /// <summary>
        /// Lazily groups rows by source for bus mode. If any node's type is not exactly
        /// ReportingNode, the input is returned unchanged. Otherwise groups are ordered by their
        /// newest Begin. Inside a group, nodes without an alarm are dropped and the rest are
        /// ordered infinite first, then higher priority, then newer. A group of several yields a
        /// header followed by every member with TopNode set; a single node is yielded as is.
        /// </summary>
        private IEnumerable<ReportingNode> ConnectMultilineListNodes(IEnumerable<ReportingNode> nodes)
        {
            // We can only detect double entries if the nodes type is ReportingNode.
            // Otherwise we have a list that is already merged - like the lowpriority/nuisance log.

            // It might be faster to iterate over data twice instead of iterating it once
            // while using property lookups and adding the nodes to vectors.
            if (nodes.Any(node => node.GetType() != typeof(ReportingNode))) {
                foreach (var node in nodes) {
                    yield return node;
                }
                yield break;
            }

            // Sorting before GroupBy, which keeps element order, puts each group's newest node
            // first, so group.First().Begin orders the groups newest first.
            var groups = nodes
                .OrderByDescending(node => node.Begin)
                .GroupBy(node => node, new ReportingNodeBySourceComparer())
                .OrderByDescending(group => group.First().Begin);

            foreach (var group in groups) {
                var sortedGroup = group
                    .Where(node => node.Alarm != null)
                    .OrderByDescending(node => node, new GroupedReportingNodeComparer());

                var referenceNode = sortedGroup.First();
                if (group.HasMultiple()) {
                    // The header is a fresh node for the reference report, separate from the
                    // members that follow it, and it takes the reference node's state.
                    var topNode = new ReportingNode(referenceNode.Report) {State = referenceNode.State};

                    // The key is the reference report's rsn, so if a newer infinite or
                    // higher-priority report becomes the reference, the saved expansion no longer
                    // applies to the new header.
                    var expanded = Unit.TryGetValue(_reportsExpandedStates, referenceNode.Report.Rsn);
                    if (expanded.HasValue) {
                        topNode.IsExpanded = expanded.Value;
                    }

                    yield return topNode;

                    foreach (var node in sortedGroup) {
                        node.TopNode = topNode;
                        yield return node;
                    }
                } else {
                    yield return referenceNode;
                }
            }
        }

        private void enableButton_Click(object sender, RoutedEventArgs e)
        {
            // Flipping the flag runs its property callback, which updates the context menu.
            IsEditingEnabled = !IsEditingEnabled;
        }

        /// <summary>
        /// Clears the selection and scrolls to the top; does nothing on an empty list.
        /// </summary>
        private void releaseSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            if (reportingList.Items.Count > 0) {
                reportingList.SelectedItems.Clear();
                reportingList.ScrollIntoView(reportingList.Items[0]);
            }
        }

        private void findSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            if (reportingList.SelectedItems.Count > 0) {
                reportingList.ScrollIntoView(reportingList.SelectedItems[0]);
            }
        }

        /// <summary>
        /// The row icon opens the editor with comments shown from the start.
        /// </summary>
        private void icon_Click(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is ReportingNode reportingNode) {
                if (reportingNode.Report is ReportingEntry report) {
                    EditReport(report, true);
                }
            }
        }

        /// <summary>
        /// Sorts by the clicked column outside bus mode. Clicking the same header flips the
        /// direction; a new header starts ascending, and the old one loses its sorted header
        /// template. Example: Begin clicked twice sorts ascending, then descending. Only the
        /// current rows are re-sorted, not re-filtered.
        /// </summary>
        private void reportingListColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            var columnHeader = sender as GridViewColumnHeader;
            if (columnHeader != null && !IsBusModeEnabled) {
                if (_currentSortColumn != null) {
                    if (_currentSortColumn == columnHeader) {
                        _isCurrentSortDescending = !_isCurrentSortDescending;
                    } else {
                        _isCurrentSortDescending = false;
                        _currentSortColumn.ClearValue(ContentTemplateProperty);
                    }
                }
                _currentSortColumn = columnHeader;
                _currentSortColumn.ContentTemplate = FindResource(
                    _isCurrentSortDescending ? "sortedDescendingColumnHeader" : "sortedColumnHeader") as DataTemplate;

                // The sorted array replaces ItemsSource directly, so the selection is not restored
                // as it is in RefreshListView.
                reportingList.ItemsSource = SortReportingNodes().ToArray();
            }
        }

        private IEnumerable<ReportingNode> SortReportingNodes()
        {
            return SortReportingNodes(reportingList.ItemsSource as IEnumerable<ReportingNode>);
        }

        /// <summary>
        /// With no sort column the tag is empty and is still passed to ReportingNode.Sort; only a
        /// header whose Tag is not a string leaves the nodes as given.
        /// </summary>
        private IEnumerable<ReportingNode> SortReportingNodes(IEnumerable<ReportingNode> nodes)
        {
            string tag = (_currentSortColumn != null) ? _currentSortColumn.Tag as string : string.Empty;
            return (tag != null) ? ReportingNode.Sort(nodes, tag, _isCurrentSortDescending) : nodes;
        }

        /// <summary>
        /// Builds the text a search matches against, one value per line: the begin time; the status
        /// text for signaled or processing rows, otherwise the end time; the alarm's name, label
        /// and log text; and the report's target and source labels.
        /// </summary>
        private string NodeToSearcheeString(ReportingNode node)
        {
            var converter = new DateTimeConverter();

            var searcheeBuilder = new StringBuilder();
            searcheeBuilder.AppendLine(converter.Convert(node.Begin));

            switch (node.State) {
                case AlarmState.Signaled:
                    searcheeBuilder.AppendLine(Properties.Resources.AlarmStatusSignaled);
                    break;
                case AlarmState.Processing:
                    searcheeBuilder.AppendLine(Properties.Resources.AlarmStatusProcessing);
                    break;
                default:
                    searcheeBuilder.AppendLine(converter.Convert(node.End));
                    break;
            }

            if (node.Alarm != null) {
                searcheeBuilder.AppendLine(node.Alarm.Name);
                searcheeBuilder.AppendLine(node.Alarm.AlarmLabel);
                searcheeBuilder.AppendLine(node.Alarm.LogSignaled);
            }

            if (node.Report != null) {
                searcheeBuilder.AppendLine(node.Report.TargetLabel);
                searcheeBuilder.AppendLine(node.Report.SourceLabel);
            }

            return searcheeBuilder.ToString();
        }

        /// <summary>
        /// Opens the report history modally with this control's panel context.
        /// </summary>
        private void historyButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new AlarmReportsHistoryDialog(_panelContext) {
                Owner = this.GetParentWindow(),
            };

            dialog.ShowDialog();
        }

        /// <summary>
        /// Ranks nodes within a group. ConnectMultilineListNodes sorts descending, so the lead node
        /// is infinite before finite, then higher priority, then later Begin. Example: a finite
        /// priority-5 node against an infinite priority-1 node returns -1, so the infinite one
        /// leads.
        /// </summary>
        private class GroupedReportingNodeComparer : IComparer<ReportingNode>
        {
            public int Compare(ReportingNode x, ReportingNode y)
            {
                if (x.IsInfinite != y.IsInfinite) {
                    return x.IsInfinite ? 1 : -1;
                }

                // The priority difference is positive when x has the higher priority.
                if (x.Alarm.Priority != y.Alarm.Priority) {
                    return x.Alarm.Priority - y.Alarm.Priority;
                }

                return x.Begin.CompareTo(y.Begin);
            }
        }
    }
}
