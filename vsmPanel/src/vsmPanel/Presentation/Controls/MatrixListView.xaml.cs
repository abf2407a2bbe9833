/*
 * Shows the target and source signal pairs of one View in a sortable list and remembers its sort
 * and column layout for each page item. Setting ViewRsn calls SetView, which subscribes to the
 * view's Refresh event and calls FillList to rebuild the ConnectedSignal rows held in the
 * collection bound to the list. On Loaded the saved sorting and column layout are applied and
 * kernel update handlers are attached; Unloaded detaches them. Column moves, width changes and
 * header clicks write settings back under the Rsn taken from the DataContext, so that Rsn should
 * be set before Loaded.
 */
using vsmPanel.Core;
using vsmPanel.Data;
using vsmPanel.Presentation.Panels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.Lib.Controls.Wpf.Extensions;
using System.ComponentModel;
using vsmPanel.Transport;
using vsmPanel.Lib;
using vsmPanel.Lib.Extensions;
using vsmPanel.Dom;
using vsmPanel.Services;
using vsmPanel.Remote;
using vsmPanel.Discovery;

namespace vsmPanel.Presentation.Controls
{
    public partial class MatrixListView : UserControl
    {
        /// <summary>
        /// The change callback looks up the new value in Kernel.Instance.Views and passes the
        /// result straight to SetView.
        /// </summary>
        public static readonly DependencyProperty ViewRsnProperty = DependencyProperty.Register("ViewRsn", typeof(ulong), typeof(MatrixListView), new FrameworkPropertyMetadata((ulong)0, (obj, e) => ((MatrixListView)obj).SetView(Kernel.Instance.Views[(ulong)e.NewValue])));

        /// <summary>
        /// Format is "header:direction", where direction is the integer of ListSortDirection, so 0
        /// means Ascending.
        /// </summary>
        private const string DefaultListSorting = "Target:0";
        /// <summary>
        /// Entries are "header:position:width" joined by ';', with widths written in invariant
        /// culture.
        /// </summary>
        private const string DefaultColumnOrder = "Target:0:100;Source:1:100";

        /// <summary>
        /// Bound as ItemsSource in the constructor; sorting works on the default collection view
        /// over this collection.
        /// </summary>
        private readonly ObservableCollectionEx<ConnectedSignal> _connectedSignals = new ObservableCollectionEx<ConnectedSignal>();
        private View _view = null;
        private string _columnOrder;
        /// <summary>
        /// Key for every UserSettings lookup; it stays 0 until a DomObject DataContext arrives.
        /// </summary>
        private ulong _pageItemRsn;
        /// <summary>
        /// Header and direction of the last sort, used so that a second click on the same header
        /// flips the direction.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;

        public MatrixListView()
        {
            this.InitializeComponent();
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
            this.DataContextChanged += OnDataContextChanged;

            GridView gridView = listView.View as GridView;

            // Reorders arrive as Move actions on the collection, and resizes arrive through each
            // column's ActualWidth; only columns present here get the width handler.
            gridView.Columns.CollectionChanged += Columns_CollectionChanged;
            foreach (GridViewColumn column in gridView.Columns)
            {
                ((INotifyPropertyChanged)column).PropertyChanged += Column_PropertyChanged;
            }

            listView.ItemsSource = _connectedSignals;
        }

        /// <summary>
        /// A matching view among the new entries is rebound, so a replaced view with the same Rsn
        /// is picked up; a null NewEntries list is ignored.
        /// </summary>
        private void Views_EntriesUpdate(object sender, EntriesUpdateEventArgs<View> e)
        {
            if (e.NewEntries != null)
            {
                View view = e.NewEntries.Where(view => view.Rsn == ViewRsn).FirstOrDefault();
                if (view != null)
                {
                    SetView(view);
                }
            }
        }

        public ulong ViewRsn
        {
            get { return (ulong)GetValue(ViewRsnProperty); }
            set { SetValue(ViewRsnProperty, value); }
        }

        private ulong PageItemRsn
        {
            get { return _pageItemRsn; }
        }

        /// <summary>
        /// Writes the displayed order and actual widths, for example "Target:0:120;Source:1:100",
        /// with the position taken from the loop index.
        /// </summary>
        private void SaveColumnStatus()
        {
            List<string> data = new List<string>();

            GridView gridView = listView.View as GridView;
            int index = 0;
            foreach (GridViewColumn column in gridView.Columns)
            {
                // Header text is the column's key, so headers must be strings that match those in
                // DefaultColumnOrder.
                data.Add(column.Header.ToString() + ":" + index++ + ":" + column.ActualWidth.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            UserSettings.Instance.ListColumnStatus[PageItemRsn] = string.Join(";", data.ToArray());
        }

        /// <summary>
        /// Sorting falls back to DefaultListSorting when no entry exists; the column layout tries
        /// the saved string, or the default string if none is saved, and then the default again if
        /// restoring fails.
        /// </summary>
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

            if (!UserSettings.Instance.ListColumnStatus.TryGetValue(PageItemRsn, out _columnOrder))
            {
                _columnOrder = DefaultColumnOrder;
            }

            if (!TryRestoreColumnStatus(_columnOrder))
            {
                TryRestoreColumnStatus(DefaultColumnOrder);
            }
        }

        private void RestoreListViewSorting(string listSortingString)
        {
            // Strings with fewer than two parts are ignored; a non-integer second part makes
            // Convert.ToInt32 throw.
            string[] split = listSortingString.Split(':');
            if (split.Length > 1)
            {
                GridViewColumnHeader lastHeaderClicked = null;
                // Header controls exist only in the built visual tree, which is why this runs from
                // OnLoaded.
                IEnumerable<GridViewColumnHeader> columnHeaders = listView.FindVisualChildren<GridViewColumnHeader>();
                foreach (GridViewColumnHeader columnHeader in columnHeaders)
                {
                    if (columnHeader.Column != null && columnHeader.Column.Header.ToString() == split[0])
                    {
                        lastHeaderClicked = columnHeader;
                        break;
                    }
                }
                // For example "Source:1" gives Descending.
                ListSortDirection direction = (ListSortDirection)Convert.ToInt32(split[1]);
                // The sort is applied even when no header matched, but then no arrow template is
                // set.
                Sort(split[0], direction);
                if (lastHeaderClicked != null)
                {
                    if (direction == ListSortDirection.Ascending)
                    {
                        lastHeaderClicked.Column.HeaderTemplate = Resources["sortedAscendingColumnHeader"] as DataTemplate;
                    }
                    else
                    {
                        lastHeaderClicked.Column.HeaderTemplate = Resources["sortedDescendingColumnHeader"] as DataTemplate;
                    }
                }
                _lastHeaderClicked = lastHeaderClicked;
            }
        }

        /// <summary>
        /// Example with columns [Target, Source] and input "Source:0:80;Target:1:150": Source gets
        /// width 80 and, since Columns[0] is Target, moves to index 0; Target then gets width 150
        /// and already sits at index 1, so true is returned.
        /// </summary>
        private bool TryRestoreColumnStatus(string columnOrderString)
        {
            bool restored = false;

            if (columnOrderString.IsVisible())
            {
                string[] savedColumnStatus = columnOrderString.Split(';');
                GridView gridView = listView.View as GridView;
                // Snapshot of the starting order, used both to find columns by header and to put
                // them back after a parse failure.
                List<GridViewColumn> columns = new List<GridViewColumn>();

                foreach (GridViewColumn column in gridView.Columns)
                {
                    columns.Add(column);
                }

                for (int i = 0; i < savedColumnStatus.Length; i++)
                {
                    try
                    {
                        string[] values = savedColumnStatus[i].Split(':');

                        // An entry without exactly three fields ends the restore with false, and
                        // LoadSavedSettings then tries the default layout.
                        if (values.Length != 3)
                        {
                            return false;
                        }

                        int pos = int.Parse(values[1]);
                        // Columns are matched by header text; the saved position only decides
                        // where a column is inserted.
                        GridViewColumn column = columns.Find(item => item.Header.ToString().Equals(values[0]));
                        column.Width = double.Parse(values[2], System.Globalization.CultureInfo.InvariantCulture);
                        if (column != gridView.Columns[i])
                        {
                            // Remove and Insert raise Remove and Add actions rather than Move, so
                            // these moves do not trigger SaveColumnStatus through
                            // Columns_CollectionChanged.
                            gridView.Columns.Remove(column);
                            gridView.Columns.Insert(pos, column);
                        }

                    }
                    catch (FormatException)
                    {
                        // One of the parsings failed. Put the columns back in their original order so another layout can be applied.
                        gridView.Columns.Clear();
                        // Re-adding the snapshot restores the starting order; widths set by
                        // earlier entries are kept.
                        foreach (GridViewColumn original in columns)
                        {
                            gridView.Columns.Add(original);
                        }
                        return false;
                    }
                    restored = true;
                }

                restored = true;
            }

            return restored;
        }

        /// <summary>
        /// The old view's Refresh handler is removed so a view that is no longer shown cannot
        /// refill the list; a null view leaves the current rows in place.
        /// </summary>
        private void SetView(View newView)
        {
            if (_view != null)
            {
                _view.Refresh -= View_Refresh;
            }
            _view = newView;
            if (_view != null)
            {
                _view.Refresh += View_Refresh;
                FillList();
            }
        }

        /// <summary>
        /// Each non-null target from index 0 to TargetCount-1 is paired with the signal that
        /// Kernel.Instance.Signals returns for its SourcePrimary.
        /// </summary>
        private void FillList()
        {
            // Clearing the collection drops the selection, so the index is put back afterwards; it
            // is restored by position, not by row.
            int selectedIndex = listView.SelectedIndex;
            SignalHolder signalHolder = Kernel.Instance.Signals;

            var connectedSignals = Enumerable.Range(0, _view.TargetCount).Select(targetIndex => new { targetIndex = targetIndex, target = _view.GetTarget(targetIndex) })
                .Where(a => a.target != null)
                .Select(a => new { a = a, source = signalHolder[a.target.SourcePrimary] })
                .Select(a => new ConnectedSignal(a.a.target, a.source));

            _connectedSignals.Clear();
            _connectedSignals.AddRange(connectedSignals);

            listView.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// The header text is used as the property path on ConnectedSignal, so "Target" and
        /// "Source" sort by those properties; the sort stays on the view while rows are rebuilt.
        /// </summary>
        private void Sort(string sortBy, ListSortDirection direction)
        {
            ICollectionView dataView = CollectionViewSource.GetDefaultView(listView.ItemsSource);

            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded, so settings saved while the control was away are applied
            // again.
            LoadSavedSettings();
            Kernel.Instance.Signals.EntriesUpdate += Signals_EntriesUpdate;
            Kernel.Instance.Views.EntriesUpdate += Views_EntriesUpdate;
            if (_view != null)
            {
                // Removing before adding keeps a single Refresh subscription when Loaded fires
                // more than once and restores the one that OnUnloaded removed.
                _view.Refresh -= View_Refresh;
                _view.Refresh += View_Refresh;
                FillList();
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Detaching from the Kernel singleton's events stops updates while unloaded and drops
            // the singleton's references to this control.
            Kernel.Instance.Views.EntriesUpdate -= Views_EntriesUpdate;
            Kernel.Instance.Signals.EntriesUpdate -= Signals_EntriesUpdate;
            if (_view != null)
            {
                _view.Refresh -= View_Refresh;
            }
        }

        /// <summary>
        /// Any signal update rebuilds every row, since each row's source is looked up from the
        /// signal holder.
        /// </summary>
        private void Signals_EntriesUpdate(object sender, EntriesUpdateEventArgs<Signal> e)
        {
            if (_view != null)
            {
                FillList();
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is not a DomObject leaves the previous Rsn in place.
            Dom.DomObject pageItem = e.NewValue as Dom.DomObject;
            if (pageItem != null)
            {
                _pageItemRsn = pageItem.Rsn;
            }
        }
        private void listViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // A new header starts Ascending and the same header flips, for example Target clicked
            // twice gives Ascending and then Descending.
            ListSortDirection direction = ListSortDirection.Ascending;
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;

            if (headerClicked != null && headerClicked.Column != null)
            {
                if (headerClicked != _lastHeaderClicked)
                {
                    direction = ListSortDirection.Ascending;
                }
                else if (_lastDirection == ListSortDirection.Ascending)
                {
                    direction = ListSortDirection.Descending;
                }
                else
                {
                    direction = ListSortDirection.Ascending;
                }

                // Only string headers can sort, because a non-string header gives null here.
                String sortBy = headerClicked.Column.Header as string;
                if (sortBy.IsVisible())
                {
                    Sort(sortBy, direction);

                    if (direction == ListSortDirection.Ascending)
                    {
                        headerClicked.Column.HeaderTemplate = Resources["sortedAscendingColumnHeader"] as DataTemplate;
                    }
                    else
                    {
                        headerClicked.Column.HeaderTemplate = Resources["sortedDescendingColumnHeader"] as DataTemplate;
                    }

                    // Remove arrow from previously sorted header
                    if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                    {
                        _lastHeaderClicked.Column.HeaderTemplate = null;
                    }
                    _lastHeaderClicked = headerClicked;
                    _lastDirection = direction;

                    // Stored as "header:direction", for example "Target:1", in the format that
                    // RestoreListViewSorting reads.
                    UserSettings.Instance.ListSortings[PageItemRsn] = headerClicked.Column.Header?.ToString() + ":" + (int)direction;
                }

            }
        }

        private void Columns_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only drag reordering produces Move, so the layout is saved after each user reorder.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Move)
            {
                SaveColumnStatus();
            }
        }

        private void Column_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every ActualWidth change rewrites the whole layout, so dragging a column edge saves
            // many times.
            if (e.PropertyName == "ActualWidth")
            {
                SaveColumnStatus();
            }
        }

        private void View_Refresh(object sender, EventArgs e)
        {
            FillList();
        }
    }

    /// <summary>
    /// Row item for the list, pairing a target with its primary source signal as read by the
    /// bindings and sort paths.
    /// </summary>
    public class ConnectedSignal
    {
        public ConnectedSignal(Signal target, Signal source)
        {
            this.Target = target;
            this.Source = source;
        }

        public Signal Target { get; private set; }
        public Signal Source { get; private set; }
    }     
}
