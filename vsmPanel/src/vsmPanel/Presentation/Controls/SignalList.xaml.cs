/*
 * Shows the targets, sources or both of a kernel View as SignalListItems in a ListView, marking
 * each with selection state taken from the panel scope. Setting ViewRsn resolves the View through
 * SetView, which subscribes to its Refresh event and calls Refresh. Refresh rebuilds the items in
 * FillList, keeps the selected index, and reapplies the saved sort for the current page item.
 * Loaded subscribes to kernel signal and view updates and to the scope's Changed event, and
 * Unloaded removes those handlers. Header clicks toggle and persist the sort, a filter term from
 * the page item narrows the view, and mouse presses can start a drag of the selected items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using vsmPanel.Core;
using vsmPanel.Data;
using vsmPanel.Dom;
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.Lib.Controls.Wpf.Extensions;
using vsmPanel.Lib.Interop;
using vsmPanel.Presentation.State;
using vsmPanel.PresentationBinding;
using vsmPanel.Remote.Messages;

namespace vsmPanel.Presentation.Controls
{
	/// <summary>
	/// Interaction logic for SignalList.xaml
	/// </summary>
	public partial class SignalList : UserControl
	{
		/// <summary>
		/// A change looks up the View with that rsn in the kernel; if the lookup gives null,
		/// SetView only unhooks the previous view.
		/// </summary>
		public static readonly DependencyProperty ViewRsnProperty =
			DependencyProperty.Register("ViewRsn", typeof(ulong), typeof(SignalList), new FrameworkPropertyMetadata(0UL,
				(obj, e) => { ((SignalList)obj).SetView(Kernel.Instance.Views[(ulong)e.NewValue]); }));
		/// <summary>
		/// Switching modes swaps the item style and cell templates and then rebuilds the list.
		/// </summary>
		public static readonly DependencyProperty ViewModeProperty =
			DependencyProperty.Register("ViewMode", typeof(SignalListViewMode), typeof(SignalList), new FrameworkPropertyMetadata(SignalListViewMode.Mixed,
				(obj, e) => { ((SignalList)obj).HandleViewModePropertyChanged((SignalListViewMode)e.NewValue); }));
		public static readonly DependencyProperty SourceColumnPositionProperty =
			DependencyProperty.Register("SourceColumnPosition", typeof(int), typeof(SignalList), new FrameworkPropertyMetadata(0,
				(obj, e) => { ((SignalList)obj).HandleSourceColumnPositionChanged((int)e.NewValue); }));

		/// <summary>
		/// Orders items with StrCmpLogicalW, which compares runs of digits as numbers, so "Sig2"
		/// sorts before "Sig10".
		/// </summary>
		private sealed class NaturalStringComparer : IComparer
		{
			private readonly ListSortDirection _direction;
			private readonly string _sortBy;

			public NaturalStringComparer(string sortBy, ListSortDirection direction)
			{
				_sortBy = sortBy;
				_direction = direction;
			}

			/// <summary>
			/// Maps a sort key to the text compared; unknown keys and items without a connected
			/// signal give null.
			/// </summary>
			private string GetSortString(SignalListItem item)
			{
				switch (_sortBy)
				{
					case "Primary":
						return item.Primary.Name;
					case "PrimaryLabel":
						return item.PrimaryLabel;
					case "Connected":
						return item.Connected != null ? item.ConnectedName : null;
					default:
						return null;
				}
			}

			/// <summary>
			/// Null sort strings always go last whatever the direction, because the early returns
			/// are never negated. When both are null, primary names decide in ascending order.
			/// </summary>
			public int Compare(object x, object y)
			{
				SignalListItem left = x as SignalListItem;
				SignalListItem right = y as SignalListItem;

				string sortStringLeft = GetSortString(left);
				string sortStringRight = GetSortString(right);

				if (sortStringLeft == null && sortStringRight == null)
				{
					return PInvoke.StrCmpLogicalW(left.Primary.Name, right.Primary.Name);
				}
				else if (sortStringLeft == null)
				{
					return 1; // means right before left
				}
				else if (sortStringRight == null)
				{
					return -1; // means left before right
				}

				int ret = PInvoke.StrCmpLogicalW(sortStringLeft, sortStringRight);
				// Only the comparison of two non-null strings is reversed for a descending sort.
				return _direction != ListSortDirection.Ascending ? -ret : ret;
			}
		}
		/// <summary>
		/// Stored format is "&lt;column header&gt;:&lt;int of ListSortDirection&gt;", so this means
		/// the Primary column, ascending.
		/// </summary>
		private const string DefaultListSorting = "Primary:0";
		private readonly ObservableCollectionEx<SignalListItem> _items = new ObservableCollectionEx<SignalListItem>();
		private readonly ICollectionView _itemsView;
		private View _view;
		private ulong _pageItemRsn;
		private SignalListPageItemProxy _pageItem;
		private GridViewColumnHeader _lastHeaderClicked;
		private ListSortDirection _lastDirection;
		private PanelContext _panelContext;
		private PanelScope _scope;
		private Rect? _dragRect;
		/// <summary>
		/// Set by PageItem_ItemFilter and cleared by PageItem_ClearFilter; when null,
		/// ListViewFilter lets every item through.
		/// </summary>
		private Func<SignalListItem, bool> _filterFunction;

		public SignalList()
		{
			InitializeComponent();

			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
			DataContextChanged += OnDataContextChanged;

			listView.ItemsSource = _items;

			// ItemsSource is already assigned here, so the Sort done during this Refresh has a
			// collection view to work on. FillList returns early because no view is set yet.
			HandleViewModePropertyChanged(ViewMode);

			_itemsView = CollectionViewSource.GetDefaultView(listView.ItemsSource);
			_itemsView.Filter = ListViewFilter;
		}

		public ulong ViewRsn
		{
			get => (ulong)GetValue(ViewRsnProperty);
			set => SetValue(ViewRsnProperty, value);
		}

		public SignalListViewMode ViewMode
		{
			get => (SignalListViewMode)GetValue(ViewModeProperty);
			set => SetValue(ViewModeProperty, value);
		}

		public int SourceColumnPosition
		{
			get => (int)GetValue(SourceColumnPositionProperty);
			set => SetValue(SourceColumnPositionProperty, value);
		}

		private ulong PageItemRsn => _pageItemRsn;

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// The panel context gives the scope that holds the selection state used by
			// UpdateItems.
			_panelContext = PanelEvents.RaiseRequestPanelContextEvent(this);
			if(_panelContext != null)
			{
				PanelProxy panel = _panelContext.PanelProxy;
				if(panel != null)
				{
					PanelScope scope = panel.Scopes[_pageItem.Scope];
					if(scope != null)
					{
						Refresh();

						scope.Changed += OutsideScope_Changed;
						_scope = scope;
					}
				}
			}
			
			if(_view != null)
			{
				// SetView may already have subscribed before loading, so removing first keeps this
				// from becoming a second subscription.
				_view.Refresh -= View_Refresh;
				_view.Refresh += View_Refresh;
			}
			Kernel.Instance.Signals.EntriesUpdate += Signals_EntriesUpdate;
			Kernel.Instance.Views.EntriesUpdate += Views_EntriesUpdate;
			LoadSavedSettings();
			HandleSourceColumnPositionChanged(SourceColumnPosition);
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if(_view != null)
			{
				_view.Refresh -= View_Refresh;
			}
			Kernel.Instance.Signals.EntriesUpdate -= Signals_EntriesUpdate;
			Kernel.Instance.Views.EntriesUpdate -= Views_EntriesUpdate;
			if(_scope != null)
			{
				_scope.Changed -= OutsideScope_Changed;
				_scope = null;
			}
		}

		private void Views_EntriesUpdate(object sender, EntriesUpdateEventArgs<View> e)
		{
			// Resolves ViewRsn again so a replaced View object for the same rsn is picked up.
			SetView(Kernel.Instance.Views[ViewRsn]);
		}

		private void Signals_EntriesUpdate(object sender, EntriesUpdateEventArgs<Signal> e)
		{
			Refresh();
		}

		private void OutsideScope_Changed(object sender, NotifyChangedEventArgs e)
		{
			Refresh();
		}

		/// <summary>
		/// Only a SignalListPageItemProxy data context is used. If the new context is not one, the
		/// handlers are removed but _pageItemRsn keeps the last rsn.
		/// </summary>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (_pageItem != null)
			{
				_pageItem.ItemFilter -= PageItem_ItemFilter;
				_pageItem.ClearFilter -= PageItem_ClearFilter;
			}
			_pageItem = e.NewValue as SignalListPageItemProxy;
			if(_pageItem != null)
			{
				_pageItemRsn = _pageItem.Rsn;
				_pageItem.ItemFilter += PageItem_ItemFilter;
				_pageItem.ClearFilter += PageItem_ClearFilter;
			}
		}

		private bool ListViewFilter(object value)
		{
			if(_filterFunction == null)
				return true;
			SignalListItem item = (SignalListItem)value;
			return _filterFunction(item);
		}

		/// <summary>
		/// Builds a predicate over the filter term and refreshes the collection view so that
		/// ListViewFilter re-evaluates every item. The case-sensitive branch uses string.Contains,
		/// which is ordinal. The other branch ignores case under the current culture.
		/// </summary>
		private void PageItem_ItemFilter(object sender, SignalListPageItemProxy.ItemFilterEventArgs e)
		{
			var filter = e.Context.FilterTerm;
			Func<string, bool> stringComparer = null;
			if(e.Context.CaseSensitive)
			{
				stringComparer = (@string => @string.Contains(filter));
			}
			else
			{
				stringComparer = (@string => @string.IndexOf(filter, 0, StringComparison.CurrentCultureIgnoreCase) >= 0);
			}

			_filterFunction = (item => this.Filter(item, stringComparer));

			_itemsView.Refresh();
		}

		private void PageItem_ClearFilter(object sender, EventArgs e)
		{
			_filterFunction = null;

			_itemsView.Refresh();
		}

		/// <summary>
		/// Clicking the same header again flips the direction. A different header, or a first
		/// click, always starts ascending.
		/// </summary>
		private void ListViewColumnHeader_Click(object sender, RoutedEventArgs e)
		{
			ListSortDirection direction = ListSortDirection.Ascending;

			if (e.OriginalSource is GridViewColumnHeader header && header.Role != GridViewColumnHeaderRole.Padding)
			{
				if (header != _lastHeaderClicked)
				{
					direction = ListSortDirection.Ascending;
				}
				else
				{
					if (_lastDirection == ListSortDirection.Ascending)
					{
						direction = ListSortDirection.Descending;
					}
					else
					{
						direction = ListSortDirection.Ascending;
					}
				}

				string sortingKey = header.Column.Header as string;
				// Headers that IsSortingNeeded does not recognise, or columns with no sortable
				// data, leave the click ignored.
				if (IsSortingNeeded(sortingKey))
				{
					// Hack: if no primary is connected to the secondaries, the "Primary" option would be the same
					// as "Connected". So, if we see that no items actually have a connected primary sort by the
					// primary label instead. This makes the column results more sensible.
					if (sortingKey == "Primary")
					{
						if (_items.All(item => item.PrimaryLabel != ""))
						{
							sortingKey = "PrimaryLabel";
						}
					}

					// The saved entry below uses the header text ("Primary"), not the substituted
					// key. A restored sort therefore compares primary names, not labels.
					Sort(sortingKey, direction);

					if (direction == ListSortDirection.Ascending)
					{
						header.Column.HeaderTemplate = Resources["sortedAscendingColumnHeader"] as DataTemplate;
					}

					else
					{
						header.Column.HeaderTemplate = Resources["sortedDescendingColumnHeader"] as DataTemplate;
					}

					// Only one header shows a sort arrow; the template of the previously sorted
					// column is cleared.
					if (_lastHeaderClicked != null && _lastHeaderClicked != header)
					{
						_lastHeaderClicked.Column.HeaderTemplate = null;
					}

					_lastHeaderClicked = header;
					_lastDirection = direction;

					// Saved per page item rsn, so each list page restores its own column and
					// direction through LoadSavedSettings.
					UserSettings.Instance.ListSortings[PageItemRsn] = header.Column.Header + ":" + (int)direction;
				}
			}
		}

		private void View_Refresh(object sender, EventArgs e)
		{
			Refresh();
		}

		/// <summary>
		/// Selection is restored by position, not by item. After a rebuild the same index may point
		/// to a different signal.
		/// </summary>
		private void Refresh()
		{
			int selectedIndex = listView.SelectedIndex;
			FillList();
			listView.SelectedIndex = selectedIndex;
			LoadSavedSettings();
		}

		private void SignalButton_Click(object sender, RoutedEventArgs e)
		{
			// In drag-source mode the buttons do not send clicks; items are dragged instead.
			if (e.OriginalSource is DependencyObject visual && ViewMode != SignalListViewMode.SourcesDragSource)
			{

				ListViewItem item = visual.FindVisualParent<ListViewItem>();
				if (item != null)
				{
					SignalListItem entry = item.DataContext as SignalListItem;
					if (entry != null)
					{
						ulong rsn = entry.Primary.Rsn;
						ulong viewRsn = _view != null ? _view.Rsn : 0;

						// Sends the clicked primary's rsn, this page item's rsn, the view rsn (0
						// when no view is set) and whether the item is a target.
						SignalClickMessage clickMessage = new SignalClickMessage(rsn, _pageItemRsn, viewRsn, entry.IsPrimaryTarget);
						_panelContext.RaiseDispatchRemoteMessage(this, clickMessage);
					}
				}
			}
		}

		private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Only allow drag if the element is clicked on a list item and not the scroll bar. 
			if (e.OriginalSource is DependencyObject visual && listView.GetListViewItemFromVisual(visual) != null)
			{
				// The rectangle is centred on the press point and sized by the system drag
				// thresholds. Moving outside it in PreviewMouseMove starts the drag.
				Point pnt = e.GetPosition(listView);

				// Allow a bit of room or else it's hard to start a drag.
				double width = SystemParameters.MinimumHorizontalDragDistance;
				double height = SystemParameters.MinimumVerticalDragDistance;

				_dragRect = new Rect(pnt.X - width / 2, pnt.Y - height / 2, width, height);
			}
		}

		private void ListView_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			// Check if nullable has been initialized and e.GetPosition(listView) is outside the _dragRect rectangle. 
			if (_dragRect.HasValue && !_dragRect.Value.Contains(e.GetPosition(listView)))
			{
				// Every selected item is dragged, not only the one under the cursor, under the
				// format key typeof(SignalListItem[]).
				SignalListItem[] items = listView.SelectedItems.OfType<SignalListItem>().ToArray();
				System.Windows.DataObject data = new System.Windows.DataObject(typeof(SignalListItem[]), items);
				// DoDragDrop blocks until the drop ends, so the rectangle is cleared only
				// afterwards.
				DragDrop.DoDragDrop(listView, data, DragDropEffects.Move);

				// Clear the nullable
				_dragRect = null;
			}
		}

		private void ListView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Clear the nullable
			_dragRect = null;
		}
		
		private void LoadSavedSettings()
		{
			string listSortingString;
			if (UserSettings.Instance.ListSortings.TryGetValue(PageItemRsn, out listSortingString))
			{
				RestoreListViewSorting(listSortingString);
			}
			else
			{
				RestoreListViewSorting(DefaultListSorting);
			}
		}

		/// <summary>
		/// Splits a saved string such as "Connected:1" into the header name and the direction (1 =
		/// Descending). If no visible header has that name, the sort still applies but no arrow is
		/// shown. _lastHeaderClicked then becomes null, so the next click starts ascending.
		/// </summary>
		private void RestoreListViewSorting(string listSortingString)
		{
			var split = listSortingString.Split(':');
			GridViewColumnHeader columnHeader = null;
			foreach (GridViewColumnHeader header in listView.FindVisualChildren<GridViewColumnHeader>())
			{
				if (header.Column != null && header.Column.Header.ToString() == split[0])
				{
					columnHeader = header;
					break;
				}
			}

			var direction = (ListSortDirection)Convert.ToInt32(split[1]);
			Sort(split[0], direction);
			if (columnHeader != null)
			{
				if (direction == 0)
					columnHeader.Column.HeaderTemplate = Resources["sortedAscendingColumnHeader"] as DataTemplate;

				else
					columnHeader.Column.HeaderTemplate = Resources["sortedDescendingColumnHeader"] as DataTemplate;
			}

			_lastHeaderClicked = columnHeader;
		}

		/// <summary>
		/// Unhooks the old view before replacing it so that only the current view triggers
		/// refreshes.
		/// </summary>
		private void SetView(View newView)
		{
			if(_view != null)
			{
				_view.Refresh -= View_Refresh;
			}
			_view = newView;
			if (_view != null)
			{
				_view.Refresh += View_Refresh;
				Refresh();
			}
		}

		private void FillList()
		{
			if(_view == null)
				return;

			SignalHolder signals = Kernel.Instance.Signals;
			// Targets are built from every non-null target slot. Each is paired with the signal
			// named by its SourcePrimary, looked up in the kernel's signal holder.
			IEnumerable<SignalListItem> targets = 
				Enumerable.Range(0, _view.TargetCount)
					.Select(index => new {index, signal = _view.GetTarget(index)})
					.Where(a => a.signal != null)
					.Select(a => new {a, connected = signals[a.signal.SourcePrimary]})
					.Select(a => new SignalListItem(a.a.signal, true, a.connected));
			IEnumerable<SignalListItem> sources =
				Enumerable.Range(0, _view.SourceCount)
					.Select(index => new {index, signal = _view.GetSource(index)})
					.Where(a => a.signal != null)
					.Select(a => new {a, connected = signals[a.signal.SourcePrimary]})
					.Select(a => new SignalListItem(a.a.signal, false, a.connected));

			IEnumerable<SignalListItem> matches;
			// Sources and drag-source mode show sources only, Targets shows targets only, and any
			// other mode shows targets followed by sources.
			switch(ViewMode)
			{
				case SignalListViewMode.Sources:
					matches = sources;
					break;
				case SignalListViewMode.Targets:
					matches = targets;
					break;
				default:
					matches = targets.Concat(sources);
					break;
			}

			List<SignalListItem> items = matches.ToList();

			UpdateItems(items);

			_items.Clear();
			_items.AddRange(items);

			// When the bound collection already has items, entries are updated in place with
			// AssignFrom and only the count difference is added or removed, instead of rebinding.
			var oldLvItems = listView.ItemsSource as ObservableCollectionEx<SignalListItem>;
			if (oldLvItems == null || oldLvItems.Count == 0)
			{
				listView.ItemsSource = _items;
			}
			else
			{
				for (int i = 0; i < _items.Count; i++)
				{
					if (i < oldLvItems.Count)
					{
						oldLvItems[i].AssignFrom(_items[i]);
					}
					else
					{
						oldLvItems.Add(_items[i]);
					}
				}

				// Remove now extra items
				if (oldLvItems.Count > _items.Count)
				{
					while (oldLvItems.Count > _items.Count)
					{
						oldLvItems.RemoveAt(oldLvItems.Count - 1);
					}
				}
			}

			// Rebuilding discards the filtered state of the view, so the page item's current
			// filter is applied again.
			if (_pageItem.CurrentFilter != null)
			{
				PageItem_ItemFilter(this, new SignalListPageItemProxy.ItemFilterEventArgs(_pageItem.CurrentFilter));
			}
		}

		/// <summary>
		/// Precedence per item is: a target in the scope's selected targets, then a source equal to
		/// the selected source, then a source equal to the connected source, else None. A signal
		/// that is both selected and connected source shows as SelectedSource. Items are left
		/// unchanged if there is no panel context, panel or scope.
		/// </summary>
		private void UpdateItems(List<SignalListItem> items)
		{
			if(_panelContext != null)
			{
				PanelProxy panelProxy = _panelContext.PanelProxy;
				if(panelProxy != null)
				{
					PanelScope scope = panelProxy.Scopes[_pageItem.Scope];
					if(scope != null)
					{
						SignalHolder signals = Kernel.Instance.Signals;
						HashSet<ulong> selectedTargets = new HashSet<ulong>(scope.SelectedTargets);
						ulong selectedSource = scope.SelectedSource;
						ulong connectedSource = scope.ConnectedSource;

						foreach (SignalListItem item in items)
						{
							Signal signal = item.Primary;
							ulong rsn = signal.Rsn;
							if (selectedTargets.Contains(rsn) && item.IsPrimaryTarget)
							{
								item.SelectionKind = SignalListItemSelectionKind.SelectedTarget;
							}
							else if (rsn == selectedSource && !item.IsPrimaryTarget)
							{
								item.SelectionKind = SignalListItemSelectionKind.SelectedSource;
							}
							else if (rsn == connectedSource && !item.IsPrimaryTarget)
							{
								item.SelectionKind = SignalListItemSelectionKind.ConnectedSource;
							}
							else
							{
								item.SelectionKind = SignalListItemSelectionKind.None;
							}

							// A SourcePrimary of 0 means no connected signal.
							item.Connected = (signal.SourcePrimary != 0) ? signals[signal.SourcePrimary] : null; 

							item.UpdatePrimaryLabel();
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces the view's custom sort; the comparer is rebuilt on every call, so the key and
		/// direction always come from the latest caller.
		/// </summary>
		private void Sort(string sortBy, ListSortDirection direction)
		{
			var dataView = CollectionViewSource.GetDefaultView(listView.ItemsSource) as ListCollectionView;
			dataView.CustomSort = new NaturalStringComparer(sortBy, direction);
			dataView.Refresh();
		}

		/// <summary>
		/// Returns false for unknown keys, and for "Primary" only when every item has a null
		/// Primary.
		/// </summary>
		private bool IsSortingNeeded(string sortBy)
		{
			var items = _items;
			switch (sortBy)
			{
				case "Primary": return items.Any(item => item.Primary != null);
				case "PrimaryLabel": return items.Any(item => item.PrimaryLabel != null);
				case "Connected": return items.Any(item => item.ConnectedName != null);
				default: return false;
			}
		}

		private void HandleViewModePropertyChanged(SignalListViewMode newValue)
		{
			if (newValue == SignalListViewMode.SourcesDragSource)
			{
				listView.ItemContainerStyle = FindResource("dragSourceListViewItemStyle") as Style;
				primaryListViewColumn.CellTemplate = FindResource("primarySignalTemplate") as DataTemplate;
				connectedListViewColumn.CellTemplate = FindResource("connectedSignalTemplate") as DataTemplate;
			}
			else
			{
				listView.ItemContainerStyle = FindResource("buttonListViewItemStyle") as Style;
				primaryListViewColumn.CellTemplate = FindResource("buttonPrimarySignalTemplate") as DataTemplate;
				connectedListViewColumn.CellTemplate = FindResource("buttonConnectedSignalTemplate") as DataTemplate;
			}

			Refresh();
		}

		/// <summary>
		/// Position 0 hides the connected column by giving it zero width. Other values are 1-based,
		/// so 2 moves the column to index 1.
		/// </summary>
		private void HandleSourceColumnPositionChanged(int position)
		{
			if (position == 0)
			{
				connectedListViewColumn.Width = 0;
			}
			else
			{
				connectedListViewColumn.Width = 100d;
				GridView grid = (GridView)listView.View;
				int index = grid.Columns.IndexOf(connectedListViewColumn);
				grid.Columns.Move(index, position - 1);
			}
		}

		/// <summary>
		/// Matches the primary label, or the name when the label equals it, and otherwise the
		/// connected signal's name.
		/// </summary>
		private bool Filter(SignalListItem item, Func<string, bool> stringComparer)
		{
			var target = item.Primary;

			if (target.Name.Equals(item.PrimaryLabel))
			{
				if (stringComparer(target.Name))
					return true;
			}
			else
			{
				if (stringComparer(item.PrimaryLabel))
					return true;
			}

			if(item.Connected != null)
			{
				if (item.ConnectedName != null && stringComparer(item.ConnectedName))
					return true;
			}

			return false;
		}
	}
}
