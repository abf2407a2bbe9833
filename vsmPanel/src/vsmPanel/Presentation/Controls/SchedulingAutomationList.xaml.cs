/*
 * Shows the scheduled-event occurrences of one selected channel in two lists. The active list
 * holds occurrences running now or starting within five minutes. The trailing list covers either a
 * window around the current time or one chosen day. A per-second timer advances Now and
 * incrementally prunes and tops up both lists, while the schedule's Refresh and EventRemoved
 * events trigger rebuilds or targeted removals. Date navigation switches ViewNowFlag and sends a
 * SchedulingEnquireRangeMessage for the matching range. Edits go out as remote messages, and
 * splitter heights and search-box visibility are saved per page item on release and restored on
 * load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using vsmPanel.Base;
using vsmPanel.Core;
using vsmPanel.Data;
using vsmPanel.Lib;
using vsmPanel.Lib.Collections.Extensions;
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.Lib.Controls.Wpf.Extensions;
using vsmPanel.Lib.Drawing;
using vsmPanel.Lib.Extensions;
using vsmPanel.Presentation.Dialogs;
using vsmPanel.Presentation.State;
using vsmPanel.Presentation.WindowsForms;
using vsmPanel.Remote.Messages;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using TimeSpan = System.TimeSpan;

namespace vsmPanel.Presentation.Controls {
	public partial class SchedulingAutomationList : UserControl, IComparer<AutomationNode> {
		/// <summary>
		/// The callback toggles the delete, edit and insert menu items directly;
		/// TrailingNodeListMenu_Opened re-applies the same rule to edit and delete whenever the
		/// menu opens with a selection.
		/// </summary>
		public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(SchedulingAutomationList), new FrameworkPropertyMetadata(false, (d, e) => {
			var list = (SchedulingAutomationList)d;
			bool isReadOnly = (bool)e.NewValue;
			list.deleteEventMenuItem.IsEnabled = !isReadOnly;
			list.editEventMenuItem.IsEnabled = !isReadOnly;
			list.insertEventMenuItem.IsEnabled = !isReadOnly;
		}));
		/// <summary>
		/// ChannelRsns is the input of the control; each change recomputes Channels, ensures a
		/// channel is selected and rebuilds both lists.
		/// </summary>
		public static readonly DependencyProperty ChannelRsnsProperty = DependencyProperty.Register("ChannelRsns", typeof(IEnumerable<UInt64>), typeof(SchedulingAutomationList), new FrameworkPropertyMetadata(null, ChannelRsnsPropertyChanged));
		/// <summary>
		/// Read-only outside the control: derived from ChannelRsns by GetChannelList and reassigned
		/// by Scheduling_Refresh when the schedule's channel set changes.
		/// </summary>
		private static readonly DependencyPropertyKey ChannelsPropertyKey = DependencyProperty.RegisterReadOnly("Channels", typeof(IEnumerable<SchedulingChannel>), typeof(SchedulingAutomationList), new FrameworkPropertyMetadata(null));
		public static readonly DependencyProperty ChannelsProperty = ChannelsPropertyKey.DependencyProperty;
		/// <summary>
		/// Holds the current time rounded to the second; CurrentMinTime, CurrentMaxTime and the
		/// five-minute active window are all measured from it, and Timer_Tick advances it.
		/// </summary>
		private static readonly DependencyPropertyKey NowPropertyKey = DependencyProperty.RegisterReadOnly("Now", typeof(DateTime), typeof(SchedulingAutomationList), new FrameworkPropertyMetadata(DateTime.MinValue));
		public static readonly DependencyProperty NowProperty = NowPropertyKey.DependencyProperty;
		/// <summary>
		/// True means the trailing list follows the moving window around Now; false means it shows
		/// the single day picked through the date controls.
		/// </summary>
		private static readonly DependencyPropertyKey ViewNowFlagPropertyKey = DependencyProperty.RegisterReadOnly("ViewNowFlag", typeof(bool), typeof(SchedulingAutomationList), new FrameworkPropertyMetadata(true));
		public static readonly DependencyProperty ViewNowFlagProperty = ViewNowFlagPropertyKey.DependencyProperty;

		/// <summary>
		/// Maps an event Rsn to its color so all occurrences of one event share a color; entries
		/// are kept for the life of the control, so colors stay stable across rebuilds.
		/// </summary>
		private readonly Dictionary<UInt64, ColorArgb> _eventColors = new Dictionary<UInt64, ColorArgb>();
		/// <summary>
		/// Kept in the natural AutomationNode order, which UpdateNodeLists depends on for its
		/// BinarySearch and its early stop.
		/// </summary>
		private readonly ObservableCollectionEx<AutomationNode> _activeNodes = new ObservableCollectionEx<AutomationNode>();
		/// <summary>
		/// Kept in the order of the current sort column via this class's IComparer implementation.
		/// </summary>
		private readonly ObservableCollectionEx<AutomationNode> _trailingNodes = new ObservableCollectionEx<AutomationNode>();
		/// <summary>
		/// Debounce timer: DatePicker_ValueChanged restarts it so a burst of picker changes commits
		/// one JumpTo.
		/// </summary>
		private readonly DispatcherTimerTick _commitDatePickerValueTimer;
		private readonly PrecisionTimerTick _timer;
		private readonly SearchNode _searchNode = new SearchNode();

		private GridViewColumnHeader _currentSortColumn;
		private ColorProvider _colorProvider;
		private PanelContext _panelContext;
		/// <summary>
		/// These two flags suppress the selection and date-picker handlers while the code itself
		/// changes those controls.
		/// </summary>
		private bool _handleChannelSelectionChangedFlag = true;
		private bool _handleDatePickerValueChangedFlag = true;
		/// <summary>
		/// One-shot: the first now-view timer update scrolls to the first active or pending node,
		/// then clears it.
		/// </summary>
		private bool _scrollToActiveNodeFlag = true;
		private bool _isCurrentSortDescending;
		/// <summary>
		/// Set by SendEventDialogOpen and consumed by CommandDialogOpen_Refresh; Timer_Tick clears
		/// it once 10000 units of Base.Time.TickCount have passed since _expectingEditEventTicks.
		/// </summary>
		private bool _isExpectingEditEvent;
		private int _expectingEditEventTicks;
		/// <summary>
		/// Key for the per-page settings read in OnLoaded and written in Release; taken from the
		/// DataContext.
		/// </summary>
		private UInt64 _pageItemRsn;

		public SchedulingAutomationList() {
			Kernel kernel = Kernel.Instance;

			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
			DataContextChanged += OnDataContextChanged;

			InitializeComponent();

			// Setting the picker silently keeps this initial value from starting the debounce
			// timer and a JumpTo.
			Now = Tools.RoundTimeToSecond(Base.Time.Instance.Now);
			SetDatePickerValueSilent(Now);

			// The default sort is ascending by the begin column, which lets AddNewTrailingNodes
			// take its append-only path.
			_currentSortColumn = this.columnHeaderBegin;
			this.columnHeaderBegin.ContentTemplate = FindResource("sortedColumnHeader") as DataTemplate;

			// With no channel selected yet, the active list is left unchanged and the trailing
			// list is just cleared.
			RebuildActiveNodeList();
			RebuildTrailingNodeList();

			this.activeNodeList.ItemsSource = _activeNodes;
			this.trailingNodeList.ItemsSource = _trailingNodes;
			this.searchNodeList.ItemsSource = new SearchNode[] { _searchNode };

			var scheduling = kernel.Schedule;
			scheduling.Refresh += Scheduling_Refresh;
			scheduling.EventRemoved += Scheduling_EventRemoved;

			// Timer_Tick does its work only when the wall-clock second changes, whatever the tick
			// rate is.
			_timer = new PrecisionTimerTick(this, Timer_Tick);
			_commitDatePickerValueTimer = new DispatcherTimerTick(this, TimeSpan.FromMilliseconds(100),
				CommitDatePickerValueTimer_Tick, System.Windows.Threading.DispatcherPriority.Normal, false);

			_colorProvider = new ColorProvider();
		}

		public bool IsReadOnly {
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}

		public IEnumerable<UInt64> ChannelRsns {
			get { return (IEnumerable<UInt64>)GetValue(ChannelRsnsProperty); }
			set { SetValue(ChannelRsnsProperty, value); }
		}

		/// <summary>
		/// Selects the first channel with the selection handler suppressed, so the rebuild happens
		/// once here rather than also in ChannelsSelector_SelectionChanged.
		/// </summary>
		private static void ChannelRsnsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			var schedulingAutomationList = (SchedulingAutomationList)obj;
			schedulingAutomationList.Channels = schedulingAutomationList.GetChannelList();
			if (schedulingAutomationList.channelsSelector.SelectedIndex == -1 && schedulingAutomationList.channelsSelector.Items.Count > 0) {
				schedulingAutomationList._handleChannelSelectionChangedFlag = false;
				schedulingAutomationList.channelsSelector.SelectedIndex = 0;
				schedulingAutomationList._handleChannelSelectionChangedFlag = true;
			}
			schedulingAutomationList.RebuildActiveNodeList();
			schedulingAutomationList.RebuildTrailingNodeList();
		}

		public IEnumerable<SchedulingChannel> Channels {
			get { return (IEnumerable<SchedulingChannel>)GetValue(ChannelsProperty); }
			private set { SetValue(ChannelsPropertyKey, value); }
		}

		public DateTime Now {
			get { return (DateTime)GetValue(NowProperty); }
			private set { SetValue(NowPropertyKey, value); }
		}

		public bool ViewNowFlag {
			get { return (bool)GetValue(ViewNowFlagProperty); }
			private set { SetValue(ViewNowFlagPropertyKey, value); }
		}

		private UInt64 PageItemRsn {
			get { return _pageItemRsn; }
		}

		/// <summary>
		/// Example: Now 12:00:00 with a past range of one hour gives 11:00:00; CurrentMaxTime adds
		/// the future range in the same way.
		/// </summary>
		private DateTime CurrentMinTime {
			get { return Now - UserSettings.Instance.SchedulerPastRange; }
		}

		private DateTime CurrentMaxTime {
			get { return Now + UserSettings.Instance.SchedulerFutureRange; }
		}

		private SchedulingChannel CurrentChannel {
			get { return this.channelsSelector.SelectedItem as SchedulingChannel; }
		}

		/// <summary>
		/// Removing the Releasing handler before adding it keeps repeated Loaded events from
		/// subscribing it twice.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e) {
			Kernel.Instance.Releasing -= Kernel_Releasing;
			Kernel.Instance.Releasing += Kernel_Releasing;
			_panelContext = PanelEvents.RaiseRequestPanelContextEvent(this);
			if (_panelContext != null) {
				_panelContext.PanelProxy.Commands.DialogOpen.Refresh += CommandDialogOpen_Refresh;
				// Asks the remote side for the now-view range, matching what
				// RebuildTrailingNodeList shows when ViewNowFlag is true.
				var message = new SchedulingEnquireRangeMessage(CurrentMinTime, CurrentMaxTime);
				_panelContext.RaiseDispatchRemoteMessage(this, message);
			}

			var pageItemRsn = PageItemRsn;
			var settings = UserSettings.Instance;

			string topHeightString = null;
			// The stored format is two GridLength strings joined by ';', as written by Release;
			// the default "*;4*" gives the bottom row four times the top row's share.
			if (!settings.AutomationListTopHeight.TryGetValue(pageItemRsn, out topHeightString)) {
				topHeightString = "*;4*";
			}
			Tools.Try(() => {
				var splits = topHeightString.Split(';');
				topRowDefinition.Height = Utility.ConvertFromString<GridLength>(splits[0]);
				bottomRowDefinition.Height = Utility.ConvertFromString<GridLength>(splits[1]);
			});

			bool searchBoxVisibility;
			if (!settings.AutomationListSearchBoxVisibility.TryGetValue(pageItemRsn, out searchBoxVisibility)) {
				searchBoxVisibility = false;
			}
			this.showSearchToggleButton.IsChecked = searchBoxVisibility;
		}

		/// <summary>
		/// Settings are saved both here and on kernel release, so they persist whether the control
		/// unloads or the kernel shuts down first.
		/// </summary>
		private void OnUnloaded(object sender, RoutedEventArgs e) {
			Kernel.Instance.Releasing -= Kernel_Releasing;
			Release();
		}

		/// <summary>
		/// A DataContext that is not a DomObject leaves the previous page Rsn in place.
		/// </summary>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
			var page = e.NewValue as Dom.DomObject;
			if (page != null) {
				_pageItemRsn = page.Rsn;
			}
		}

		private void Kernel_Releasing(object sender, EventArgs e) {
			Release();
		}

		/// <summary>
		/// Acts only when an edit was requested through SendEventDialogOpen and the command's
		/// object is a known event. The flag is then cleared even if no editorial channel exists,
		/// in which case no editor opens.
		/// </summary>
		private void CommandDialogOpen_Refresh(object sender, EventArgs e) {
			var command = (DialogOpenCommand)sender;
			var scheduledEvent = Kernel.Instance.Schedule.FindEvent(command.ObjectRsn);
			if (_isExpectingEditEvent && scheduledEvent != null) {
				_isExpectingEditEvent = false;
				var channels = Channels.Where(channel => channel.ChannelType == ChannelType.Editorial);
				if (channels.Any()) {
					var hwnd = GetWindowHandle();
					var recordingContext = new WinFormsRecordingContext(scheduledEvent, channels.ToArray(), _panelContext,
						new Win32Window(hwnd), System.Windows.Forms.Screen.FromHandle(hwnd));
					recordingContext.EditEvent();
				}
			}
		}

		/// <summary>
		/// A minute change also prunes past trailing nodes; the edit-expectation timeout is checked
		/// only here, once per second. A recorded tick value of zero or less disables that timeout.
		/// </summary>
		private void Timer_Tick(object sender, EventArgs e) {
			var lastTime = this.Now;
			var now = Base.Time.Instance.Now;
			if (now.Second != lastTime.Second) {
				this.Now = Tools.RoundTimeToSecond(now);
				if (now.Minute != lastTime.Minute) {
					RemoveTrailingPastNodes();
				}
				UpdateNodeLists();
				if (_isExpectingEditEvent && _expectingEditEventTicks > 0 && Base.Time.TickCount - _expectingEditEventTicks >= 10000) {
					_isExpectingEditEvent = false;
				}
			}
		}

		private void MenuItemRemoveEvent_Click(object sender, RoutedEventArgs e) {
			// Several selected occurrences of one event collapse to a single event through
			// Distinct, so each event is sent once.
			var scheduledEvents = this.trailingNodeList.SelectedItems.
				Cast<AutomationNode>().Select(node => node.Event).Distinct();
			// Without a panel context nothing happens, not even the confirmation prompt.
			if (scheduledEvents.Any() && _panelContext != null &&
				MessageBox.Show(Properties.Resources.ConfirmRemoveEvent, Properties.Resources.Confirmation,
				MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes) {
				// Each event is marked for deletion and sent in one batch; the lists are not
				// changed here but through the schedule's later notifications.
				var messages = scheduledEvents.
					Iterate(ev => ev.CreationDisposition = CreationDisposition.Delete).
					Select(scheduledEvent => {
					return (Message)new ScheduledEventMessage(scheduledEvent);
				}).ToArray();
				_panelContext.RaiseDispatchRemoteMessage(this, messages);
			}
		}

		/// <summary>
		/// Builds a new event after the selected node and asks the remote side to open its dialog;
		/// nothing is added locally.
		/// </summary>
		private void MenuItemInsertEvent_Click(object sender, RoutedEventArgs e) {
			var node = this.trailingNodeList.SelectedItem as AutomationNode;

			DateTime beginTime = new DateTime();
			TimeSpan eventDuration = new TimeSpan(0, 10, 0);
			TimeSpan duration = TimeSpan.Zero;

			// Example: the selected node ends at 10:30 and the next list entry begins at 10:45, so
			// the event gets 15 minutes. If the next entry begins at or before 10:30, the
			// 10-minute default stays. "Next" follows the current sort order.
			if (node != null) {
				beginTime = node.End;
				var nodeIndex = _trailingNodes.IndexOf(node);
				if (nodeIndex >= 0 && nodeIndex < _trailingNodes.Count - 1) {
					var nextBeginTime = _trailingNodes[nodeIndex + 1].Begin;
					duration = nextBeginTime - node.End;
					if (nextBeginTime > node.End) {
						eventDuration = duration;
					}
				}
			} else {
				// With no selection the event starts at the next whole minute after the current
				// time.
				beginTime = Tools.RoundTimeToNextMinute(Base.Time.Instance.Now);
			}

			var scheduledEvent = new ScheduledEvent(Kernel.Instance.Schedule, beginTime, eventDuration);

			var channel = CurrentChannel;
			if (channel != null) {
				scheduledEvent.AddChannel(channel.Rsn);
			}
			SendEventDialogOpen(scheduledEvent);
		}

		/// <summary>
		/// A double click on the first node of an event opens the full event dialog; any other node
		/// gets the node-modification dialog.
		/// </summary>
		private void NodeListItem_DoubleClicked(object sender, RoutedEventArgs e) {
			if (IsReadOnly) return;
			var listViewItem = e.Source as ListViewItem;
			if (listViewItem != null) {
				var node = listViewItem.DataContext as AutomationNode;
				if (node != null) {
					if (node.IsFirstNode) {
						EditEvent(node.Event);
					} else {
						ShowModifyNodeDialog(node);
					}
				}
			}
		}

		/// <summary>
		/// Switches to the now view if needed so the trailing list contains the clicked occurrence,
		/// then selects it by event and begin time.
		/// </summary>
		private void ActiveNodeListItem_DoubleClicked(object sender, RoutedEventArgs e) {
			if (IsReadOnly) return;
			var listViewItem = e.Source as ListViewItem;
			if (listViewItem != null) {
				var node = listViewItem.DataContext as AutomationNode;
				if (node != null) {
					if (!ViewNowFlag) {
						JumpToNow();
					}
					ScrollToFirstActiveOrPendingNode();
					var selectedNode = SelectTrailingNode(node.Event, node.Begin);
					this.trailingNodeList.ScrollIntoView(selectedNode);
				}
			}
		}

		private void MenuItemEditEvent_Click(object sender, RoutedEventArgs e) {
			var node = this.trailingNodeList.SelectedItem as AutomationNode;
			if (node != null) {
				EditEvent(node.Event);
			}
		}

		private void TrailingNodeListMenu_Opened(object sender, RoutedEventArgs e) {
			var node = this.trailingNodeList.SelectedItem as AutomationNode;
			if (node != null) {
				var hasSelection = node != null;
				this.editEventMenuItem.IsEnabled = hasSelection && !IsReadOnly;
				this.deleteEventMenuItem.IsEnabled = hasSelection && !IsReadOnly;
			}
		}

		private void FindButton_Click(object sender, RoutedEventArgs e) {
			// Collects each string property of _searchNode that has visible text, keeping its name
			// and a SearchString built from it; it is re-evaluated for every candidate node.
			var propertiesInfo = typeof(SearchNode).GetProperties().Where(field => field.PropertyType == typeof(string)).
				Select(field => new { field, value = field.GetValue(_searchNode, null) as string }).
				Where(a => a.value.IsVisible()).
				Select(a => new { name = a.field.Name, value = a.value, searchString = new SearchString(a.value) });

			bool searchSuccess = false;

			IEnumerable<int> indexes = null;
			int start = 0;
			switch (_searchNode.Mode) {
			// Forward starts after the selection and wraps to index 0 past the end. Example: 5
			// nodes with index 4 selected visits 0 through 4.
			case SearchMode.Forward:
				start = this.trailingNodeList.SelectedIndex + 1;
				start = start >= this._trailingNodes.Count ? 0 : start;
				indexes = Enumerable.Range(start, _trailingNodes.Count - start);
				break;
			// Back visits the indexes below the selection in descending order. Example: index 3
			// selected visits 2, 1, 0; with no selection the start is Count-1.
			case SearchMode.Back:
				start = this.trailingNodeList.SelectedIndex;
				start = start == -1 ? this._trailingNodes.Count - 1 : start;
				indexes = Enumerable.Range(0, start).Reverse();
				break;
			default:
				indexes = Enumerable.Range(0, this._trailingNodes.Count);
				break;
			}

			foreach (var index in indexes) {
				var node = this._trailingNodes[index];
				// The searchee is read through SearchNode's own property infos, matching fields by
				// name; a node matches if any filled search field is found in its same-named
				// field.
				var searchee = node.CreateSearchee();

				var searcheeFields = typeof(SearchNode).GetProperties().
					SelectMany(field => propertiesInfo, (field, searchField) => new { field, searchField }).
					Where(a => a.field.Name == a.searchField.name).
					Select(a => new { a, fieldValue = a.field.GetValue(searchee, null) as string }).
					Where(a => a.fieldValue.IsVisible()).
					Where(a => a.a.searchField.searchString.FindIn(a.fieldValue)).
					Select(a => a.fieldValue);
				if (searcheeFields.Any()) {
					this.trailingNodeList.SelectedItem = node;
					this.trailingNodeList.ScrollIntoView(node);
					// After a hit in All mode the mode becomes Forward, so the next click
					// continues after the found node.
					if (_searchNode.Mode == SearchMode.All) {
						_searchNode.Mode = SearchMode.Forward;
					}
					searchSuccess = true;
					break;
				}
			}
			if (!searchSuccess) {
				MessageBox.Show(this.FindVisualParent<Window>(), Properties.Resources.NoSearchResults, String.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		private void Scheduling_Refresh(object sender, EventArgs e) {
			var schedulingChannels = GetChannelList();

			// Channels is reassigned only when the set of channels differs, so an unchanged
			// schedule keeps the existing selector items.
			if (this.Channels != null) {
				var oldChannels = new HashSet<SchedulingChannel>(Channels);
				if (!oldChannels.SetEquals(schedulingChannels)) {
					this.Channels = schedulingChannels;
				}
			}
			else {
				this.Channels = schedulingChannels;
			}

			// The rebuild creates new node objects, so the selection is restored by event and
			// begin time.
			DoAndRestoreTrailingSelection(() => {
				RebuildActiveNodeList();
				RebuildTrailingNodeList();
			});
		}

		/// <summary>
		/// Drops every node of the removed event from both lists without a full rebuild.
		/// </summary>
		private void Scheduling_EventRemoved(object sender, Schedule.EventRemovedArgs e) {
			var eventsToRemove = _activeNodes.Where(node => node.Event == e.Event).ToArray();
			foreach (var eventToRemove in eventsToRemove) {
				_activeNodes.Remove(eventToRemove);
			}

			var nodesToRemove = _trailingNodes.Where(node => node.Event == e.Event).ToArray();
			foreach (var nodeToRemove in nodesToRemove) {
				_trailingNodes.Remove(nodeToRemove);
			}
		}

		private void ChannelsSelector_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (_handleChannelSelectionChangedFlag) {
				// Ensures some channel is selected whenever the selector has items before
				// rebuilding.
				if (this.channelsSelector.SelectedIndex == -1 && this.channelsSelector.Items.Count > 0) {
					this.channelsSelector.SelectedIndex = 0;
				}
				RebuildActiveNodeList();
				RebuildTrailingNodeList();
				ScrollToFirstActiveOrPendingNode();
			}
		}

		/// <summary>
		/// Each change restarts the 100 ms timer, so only a value left untouched that long is
		/// committed.
		/// </summary>
		private void DatePicker_ValueChanged(object sender, DateTimePicker.ValueChangedRoutedEventArgs e) {
			if (_handleDatePickerValueChangedFlag) {
				_commitDatePickerValueTimer.Stop();
				_commitDatePickerValueTimer.Start();
			}
		}

		private void NowButton_Click(object sender, RoutedEventArgs e) {
			JumpToNow();
			ScrollToFirstActiveOrPendingNode();
		}

		private void CommitDatePickerValueTimer_Tick(object sender, EventArgs e) {
			// Stopping first makes the timer act as a one-shot.
			_commitDatePickerValueTimer.Stop();
			JumpTo(this.datePicker.Value);
		}

		private void PreviousDayButton_Click(object sender, RoutedEventArgs e) {
			JumpTo(this.datePicker.Value.AddDays(-1));
		}

		private void NextDayButton_Click(object sender, RoutedEventArgs e) {
			JumpTo(this.datePicker.Value.AddDays(1));
		}

		private void CalendarButton_Click(object sender, RoutedEventArgs e) {
			var calendarDialog = new DateTimePickerDialog { Owner = this.GetParentWindow() };
			if (calendarDialog.ShowDialog() == true) {
				JumpTo(calendarDialog.SelectedDateTime);
			}
		}

		/// <summary>
		/// Clicking the current column toggles the direction; a new column starts ascending and
		/// clears the old header's sort template. Only the trailing list is re-sorted.
		/// </summary>
		private void NodeListColumnHeader_Click(object sender, RoutedEventArgs e) {
			var columnHeader = sender as GridViewColumnHeader;
			if (columnHeader != null) {
				if (_currentSortColumn != null) {
					if (_currentSortColumn == columnHeader) {
						// if it's the same column, change the sort order
						_isCurrentSortDescending = !_isCurrentSortDescending;
					}
					else {
						// if it's a different column, reset the sort order and remove the old column's header visual style
						_isCurrentSortDescending = false;
						_currentSortColumn.ClearValue(ContentControl.ContentTemplateProperty);
					}
				}
				_currentSortColumn = columnHeader;
				_currentSortColumn.ContentTemplate = FindResource(_isCurrentSortDescending ? "sortedDescendingColumnHeader" : "sortedColumnHeader") as DataTemplate;
				_trailingNodes.Sort(this);
			}
		}

		private void Release() {
			var pageItemRsn = PageItemRsn;
			var settings = UserSettings.Instance;
			// Saved as "top;bottom", the format OnLoaded parses; an indeterminate toggle state is
			// stored as false.
			string topHeightString = Utility.ConvertToString<GridLength>(this.topRowDefinition.Height) + ";" + Utility.ConvertToString<GridLength>(this.bottomRowDefinition.Height);
			settings.AutomationListTopHeight[pageItemRsn] = topHeightString;
			settings.AutomationListSearchBoxVisibility[pageItemRsn] = this.showSearchToggleButton.IsChecked.HasValue ? this.showSearchToggleButton.IsChecked.Value : false;
		}


		private void SetDatePickerValueSilent(DateTime value) {
			_handleDatePickerValueChangedFlag = false;
			// Only the date part is kept in the picker.
			this.datePicker.Value = value.Date;
			_handleDatePickerValueChangedFlag = true;
		}

		/// <summary>
		/// Rebuilds from the locally known schedule, then asks for the whole day. Example: a time
		/// of 15:20 yields a range from that day's midnight to the next midnight.
		/// </summary>
		private void JumpTo(DateTime time) {
			SetDatePickerValueSilent(time);
			this.ViewNowFlag = false;
			this.RebuildTrailingNodeList();
			if (_panelContext != null) {
				DateTime min = time.Date;
				DateTime max = time.AddDays(1).Date;
				var message = new SchedulingEnquireRangeMessage(min, max);
				_panelContext.RaiseDispatchRemoteMessage(this, message);
			}
		}

		private void JumpToNow() {
			// Returns to the moving window: resets the picker to today's date, rebuilds and
			// re-requests the range around Now.
			SetDatePickerValueSilent(this.Now);
			this.ViewNowFlag = true;
			this.RebuildTrailingNodeList();

			if (_panelContext != null) {
				var message = new SchedulingEnquireRangeMessage(CurrentMinTime, CurrentMaxTime);
				_panelContext.RaiseDispatchRemoteMessage(this, message);
			}
		}

		private void SendEventDialogOpen(ScheduledEvent scheduledEvent) {
			var message = new SchedulingCommandMessage(scheduledEvent) {Command = "EventDialogOpen"};
			// The expectation is set even without a panel context, in which case no message is
			// sent and the flag stays set until the timeout.
			_isExpectingEditEvent = true;
			_expectingEditEventTicks = Base.Time.TickCount;
			if (_panelContext != null) {
				_panelContext.RaiseDispatchRemoteMessage(this, message);
			}
		}

		private IntPtr GetWindowHandle() {
			// Requires the control to be shown in an HwndSource-backed window.
			var hwndSource = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
			return hwndSource.Handle;
		}

		private IEnumerable<SchedulingChannel> GetChannelList() {
			// Rsns the schedule does not know are skipped, and the result is a snapshot array.
			if (this.ChannelRsns != null) {
				return (from rsn in this.ChannelRsns
				let channel = Kernel.Instance.Schedule.Channels[rsn]
				where channel != null
				select channel).ToArray();
			}
			return Enumerable.Empty<SchedulingChannel>();
		}

		/// <summary>
		/// Adds the nodes of the current channel whose occurrences fall after min, stopping at the
		/// first occurrence that begins after max.
		/// </summary>
		private void AddNewTrailingNodes(DateTime min, DateTime max) {
			var currentChannel = this.CurrentChannel;
			if (currentChannel == null) {
				return;
			}
			var nodes = new List<AutomationNode>();
			foreach (var scheduledEvent in currentChannel.Events) {
				var color = ProvideEventColor(scheduledEvent);
				foreach (var occurrence in scheduledEvent.OccurrencesAfter(min)) {
					if (occurrence.Begin > max) break;
					nodes.Add(new AutomationNode(occurrence, color));
				}
			}
			if (nodes.Any()) {
				// Under the default ascending begin sort the batch is sorted and appended. Callers
				// pass a cleared list or a min beyond the latest existing begin.
				if (_currentSortColumn == this.columnHeaderBegin && !_isCurrentSortDescending) {
					nodes.Sort(); // it is enough. we can just add them.
					_trailingNodes.AddRange(nodes);
				}
				else if (nodes.Count > 10 || nodes.Count > this._trailingNodes.Count) {
					_trailingNodes.AddRange(nodes);
					_trailingNodes.Sort(this);
				}
				else {
					foreach (var node in nodes) {
						_trailingNodes.SortedInsert(node, this);
					}
				}
			}
		}

		/// <summary>
		/// In the now view, removes trailing nodes whose modified postroll ended before the window
		/// start; the index advances only when nothing was removed.
		/// </summary>
		private void RemoveTrailingPastNodes() {
			if (this.ViewNowFlag) {
				DateTime minTime = CurrentMinTime;
				for (int i = 0; i < _trailingNodes.Count; ) {
					if (_trailingNodes[i].ModifiedPostrollEnd < minTime) {
						_trailingNodes.RemoveAt(i);
						continue;
					}
					++i;
				}
			}
		}

		/// <summary>
		/// Returns null without a channel. Otherwise each event contributes at most two nodes: its
		/// latest earlier occurrence if still running, and its next occurrence if its preroll
		/// begins within five minutes.
		/// </summary>
		private List<AutomationNode> GetActiveNodes() {
			var channel = this.CurrentChannel;

			if (channel == null) {
				return null;
			}

			var nodes = new List<AutomationNode>();
			var begin = Now;
			var end = Now.AddMinutes(5);
			foreach (var scheduledEvent in channel.Events) {
				var min = begin;
				var color = ProvideEventColor(scheduledEvent);
				var beforeOccurrence = scheduledEvent.OccurrencesBefore(min).FirstOrDefault();
				// Example: Now 12:00:00 and an occurrence began at 11:58 with postroll ending at
				// 12:01, so it is included. Moving min one tick past its begin stops
				// OccurrencesAfter from returning it again.
				if (beforeOccurrence != null && beforeOccurrence.ModifiedPostrollEnd >= min) {
					nodes.Add(new AutomationNode(beforeOccurrence, color));
					min = beforeOccurrence.Begin.AddTicks(1);
				}
				var afterOccurrence = scheduledEvent.OccurrencesAfter(min).FirstOrDefault();
				// Continuing the example, a next occurrence with preroll at 12:04 is included,
				// while one at 12:06 is not.
				if (afterOccurrence != null && afterOccurrence.ModifiedPrerollBegin < end) {
					nodes.Add(new AutomationNode(afterOccurrence, color));
				}
			}
			return nodes;
		}

		/// <summary>
		/// Assigns each event a color from the provider on first sight and reuses it afterwards.
		/// </summary>
		private ColorArgb ProvideEventColor(ScheduledEvent scheduledEvent) {
			ColorArgb color;
			if (!_eventColors.TryGetValue(scheduledEvent.Rsn, out color)) {
				color = _colorProvider.GetNextColor();
				_eventColors[scheduledEvent.Rsn] = color;
			}
			return color;
		}

		private void RebuildActiveNodeList() {
			var newActiveNodes = GetActiveNodes();

			// With no channel selected the previous active list is kept rather than cleared.
			if (newActiveNodes != null) {
				newActiveNodes.Sort();
				_activeNodes.Clear();
				_activeNodes.AddRange(newActiveNodes);
			}
		}

		private void RebuildTrailingNodeList() {
			DateTime min = DateTime.MinValue;
			DateTime max = DateTime.MaxValue;
			if (ViewNowFlag) {
				min = CurrentMinTime;
				max = CurrentMaxTime;
			}
			else {
				// The day view runs from the picker value to the next midnight. Example: a value
				// of 08:00 gives 08:00 to 24:00; a value at midnight gives the full day.
				min = this.datePicker.Value;
				max = min.AddDays(1).Date;
			}
			_trailingNodes.Clear();
			AddNewTrailingNodes(min, max);
		}

		/// <summary>
		/// Remembers the selected node by event and begin time, runs the action, then reselects the
		/// equivalent node if one still exists.
		/// </summary>
		private void DoAndRestoreTrailingSelection(Action action) {
			ScheduledEvent scheduledEvent = null;
			DateTime begin = DateTime.MinValue;
			AutomationNode node = this.trailingNodeList.SelectedItem as AutomationNode;
			if (node != null) {
				scheduledEvent = node.Event;
				begin = node.Begin;
			}
			action();

			if (scheduledEvent != null) {
				SelectTrailingNode(scheduledEvent, begin);
			}
		}

		/// <summary>
		/// Returns the first node matching both event and begin, or null, in which case the
		/// selection is left as it was.
		/// </summary>
		private AutomationNode SelectTrailingNode(ScheduledEvent scheduledEvent, DateTime begin) {
			var nodes = this._trailingNodes.Where(node => node.Event == scheduledEvent && node.Begin == begin).
					Select(node => node).FirstOrDefault();
			if (nodes != null) {
				this.trailingNodeList.SelectedItem = nodes;
			}
			return nodes;
		}

		private void UpdateNodeLists() {
			DateTime now = Now;
			// Because _activeNodes is sorted, trimming ended nodes stops at the first node whose
			// preroll has not begun yet.
			for (int i = 0; i < _activeNodes.Count; ) {
				if (_activeNodes[i].ModifiedPostrollEnd < now) {
					_activeNodes.RemoveAt(i);
					continue;
				}
				if (_activeNodes[i].ModifiedPrerollBegin >= now) {
					break;
				}
				++i;
			}

			var newNodes = GetActiveNodes();
			if (newNodes != null) {
				foreach (var newNode in newNodes) {
					// BinarySearch uses the natural order. A miss gives the complement of the
					// insertion point, and an equal-ranked node of another event is inserted
					// beside it. A match of the same event only gets its timer refreshed.
					var index = _activeNodes.BinarySearch(newNode);
					if (index < 0) {
						_activeNodes.Insert(~index, newNode);
					}
					else if (_activeNodes[index].Event != newNode.Event) {// special case
						_activeNodes.Insert(index, newNode);
					}
					else {
						_activeNodes[index].TimerUpdate();
					}
				}
			}

			if (ViewNowFlag) {
				// Finds the latest trailing begin, starting from one tick before the window, and
				// fetches only occurrences after it. Example: a latest begin of 13:00 asks from
				// 13:00 plus one tick up to CurrentMaxTime.
				var maxTime = CurrentMinTime.AddTicks(-1);
				foreach (var node in _trailingNodes) {
					if (node.IsActiveOrPending) {
						node.TimerUpdate();
					}
					if (node.Begin > maxTime) {
						maxTime = node.Begin;
					}
				}

				var min = maxTime.AddTicks(1);
				var max = CurrentMaxTime;
				AddNewTrailingNodes(min, max);

				if (_scrollToActiveNodeFlag) {
					ScrollToFirstActiveOrPendingNode();
					_scrollToActiveNodeFlag = false;
				}
			}
		}

		private void ScrollToFirstActiveOrPendingNode() {
			if (this.ViewNowFlag) {
				var scrollViewer = this.trailingNodeList.FindVisualChild<ScrollViewer>();
				// With CanContentScroll the vertical offset counts items, so the node index can be
				// used as the offset directly.
				if (scrollViewer != null && scrollViewer.CanContentScroll) {
					// Projecting to int? makes FirstOrDefault yield null rather than 0 when no
					// node is active or pending.
					var index = _trailingNodes.Select((node, i) => new int?(i)).Where(i => _trailingNodes[i.Value].IsActiveOrPending).FirstOrDefault();
					if (index != null) {
						int currentIndex = index.Value;
						if (currentIndex >= 0) {
							scrollViewer.ScrollToVerticalOffset(currentIndex);
						}
					}

				}
			}
		}

		private void SendEvent(ScheduledEvent scheduledEvent) {
			var message = new ScheduledEventMessage(scheduledEvent);
			_panelContext?.RaiseDispatchRemoteMessage(this, message);
		}

		/// <summary>
		/// OK sends the modified event; Abort escalates to the full event dialog through
		/// SendEventDialogOpen.
		/// </summary>
		private void ShowModifyNodeDialog(AutomationNode node) {
			var scheduledEvent = node.Event;
			if (scheduledEvent != null) {
				using (var dialog = new Dialog_ModifyNode(node)) {
					var dialogResult = dialog.ShowDialog(new Win32Window(this.GetWindowHandle()));
					if (dialogResult == System.Windows.Forms.DialogResult.OK) {
						SendEvent(scheduledEvent);
					}
					else if (dialogResult == System.Windows.Forms.DialogResult.Abort) {
						SendEventDialogOpen(scheduledEvent);
					}
				}
			}
		}

		private void EditEvent(ScheduledEvent scheduledEvent) {
			SendEventDialogOpen(scheduledEvent);
		}

		#region IComparer<AutomationNode> Members

		/// <summary>
		/// Descending order is produced by swapping the operands. The column Tag selects the key
		/// and text keys compare case-insensitively. The "date" key compares only the calendar
		/// date, so nodes on the same day tie, and any other tag falls back to the node's natural
		/// order.
		/// </summary>
		int IComparer<AutomationNode>.Compare(AutomationNode x, AutomationNode y) {
			var sortBy = _currentSortColumn.Tag as string;
			if (_isCurrentSortDescending) {
				Tools.Swap(ref x, ref y);
			}
			switch (sortBy) {
			case "eventName":
				return String.Compare(x.Title, y.Title, true);
			case "date":
				return x.Begin.Date.CompareTo(y.Begin.Date);
			case "duration":
				return x.Duration.CompareTo(y.Duration);
			case "remaining":
				return x.Remaining.CompareTo(y.Remaining);
			case "comment":
				return String.Compare(x.Comment, y.Comment, true);
			case "actions":
				return String.Compare(x.FirstAction, y.FirstAction, true);
			default:
				return x.CompareTo(y);
			}
		}

		private void activeNodeList_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e) {
			ScrollHorizontally(sender, e);
		}

		/// <summary>
		/// Shift plus the wheel scrolls the first inner ScrollViewer horizontally by the wheel
		/// delta; marking the event handled keeps it from also scrolling vertically.
		/// </summary>
		private static void ScrollHorizontally(object sender, System.Windows.Input.MouseWheelEventArgs e) {
			if ((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) != 0) {
				var scrollViewer = ((System.Windows.FrameworkElement)sender).FindVisualChildren<ScrollViewer>().First();
				scrollViewer.ScrollToHorizontalOffset(scrollViewer.ContentHorizontalOffset - e.Delta);
				e.Handled = true;
			}
		}

		private void trailingNodeList_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e) {
			ScrollHorizontally(sender, e);
		}
		#endregion

		#region ColorProvider class

		/// <summary>
		/// Hands out colors round-robin from a fixed 18-entry palette, so the 19th event requesting
		/// a color gets the first entry again.
		/// </summary>
		private sealed class ColorProvider {
			private ColorArgb[] _colors;
			private int _lastColorIndex;

			public ColorProvider() {
				_colors = new ColorArgb[] {
					ColorArgb.Parse("FF-80-00-00"),//Maroon
					ColorArgb.Parse("FF-00-00-FF"),//Blue
					ColorArgb.Parse("FF-00-FF-00"),//Lime
					ColorArgb.Parse("FF-FF-FF-00"),//Yellow
					ColorArgb.Parse("FF-80-00-FF"),//Purple
					ColorArgb.Parse("FF-FF-80-00"),//Orange
					ColorArgb.Parse("FF-00-80-00"),//Green
					ColorArgb.Parse("FF-00-FF-FF"),//Cyan
					ColorArgb.Parse("FF-FF-00-D4"),//Fuchsia
					ColorArgb.Parse("FF-00-80-80"),//Teal
					ColorArgb.Parse("FF-00-80-FF"),
					ColorArgb.Parse("FF-00-00-80"),//Navy
					ColorArgb.Parse("FF-40-00-80"),
					ColorArgb.Parse("FF-80-80-00"),//Olive
					ColorArgb.Parse("FF-80-00-6A"),//Violet
					ColorArgb.Parse("FF-FF-00-55"),
					ColorArgb.Parse("FF-80-40-00"),
					ColorArgb.Parse("FF-00-40-80"),
				};
			}

			public IEnumerable<ColorArgb> Colors {
				get { return _colors; }
			}

			/// <summary>
			/// Returns the color at the cursor, then advances it and wraps to 0 after the last
			/// entry.
			/// </summary>
			public ColorArgb GetNextColor() {
				var color = _colors[_lastColorIndex];
				++_lastColorIndex;
				if (_lastColorIndex >= _colors.Length) {
					_lastColorIndex = 0;
				}
				return color;
			}

			public void Reset() {
				_lastColorIndex = 0;
			}
		}
		#endregion
	}
}
