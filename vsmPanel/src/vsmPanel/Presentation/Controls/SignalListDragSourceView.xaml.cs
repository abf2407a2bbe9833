/*
 * Shows a view's target and source signals in a grid with one editable column per chosen label
 * category. It lets the user drag selected rows out as SignalListItem arrays, or drag across label
 * cells to fill many labels at once. Kernel signal and view updates only collect signal RSNs and
 * restart a 100 ms timer; its tick rebuilds the rows through FillList, which refreshes label text
 * and column widths in UpdateItems and puts back the selected cell and any open edit. Columns come
 * from the page item's label categories and SourceColumnPosition, so categories must be filled
 * before columns, and sorting can only be restored once the columns exist. Label edits, single or
 * dragged, leave as SignalLabelMessage objects through the panel context rather than being written
 * to the signals here.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using vsmPanel.Core;
using vsmPanel.Lib;
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.Lib.Controls.Wpf.Extensions;
using vsmPanel.Lib.Extensions;
using vsmPanel.Lib.Interop;
using vsmPanel.Presentation.State;
using vsmPanel.PresentationBinding;
using vsmPanel.Remote.Messages;

namespace vsmPanel.Presentation.Controls;

public partial class SignalListDragSourceView : UserControl
{
    /// <summary>
    /// Header texts of the read-only columns; a click on these cells arms a row drag instead of
    /// selecting a cell, and the horizontal label drag skips them.
    /// </summary>
    private static readonly string[] FixedColumns = ["Identifier", "Family", "Connected"];

    /// <summary>
    /// Shares SignalList's ViewRsn property; a new value moves the Refresh handler to the kernel
    /// view with that RSN and restarts the update timer, so the rows are rebuilt on the next tick
    /// rather than at once.
    /// </summary>
    public static readonly DependencyProperty ViewRsnProperty = SignalList.ViewRsnProperty.AddOwner(
        typeof(SignalListDragSourceView),
        new FrameworkPropertyMetadata(
            0UL,
            static (obj, e) =>
            {
                var signalViewListItem = (SignalListDragSourceView)obj;
                signalViewListItem.SetView(Kernel.Instance.Views[(ulong)e.NewValue]);
                signalViewListItem._updateTimer.Stop();
                signalViewListItem._updateTimer.Start();
            }));

    /// <summary>
    /// Position of the Connected column: 1 puts it before Family, 2 after Family, and 0 leaves it
    /// out. Each change refills the label categories and rebuilds all columns.
    /// </summary>
    public static readonly DependencyProperty SourceColumnPositionProperty =
        DependencyProperty.Register(
            nameof(SourceColumnPosition),
            typeof(int),
            typeof(SignalListDragSourceView),
            new FrameworkPropertyMetadata(0, (obj, e) =>
            {
                var signalListDragSourceView = (SignalListDragSourceView)obj;
                var value = (int)e.NewValue;
                signalListDragSourceView.HandleSourceColumnPositionChanged(value);
            }));

    /// <summary>
    /// Padding added to a header's measured text width to form that column's MinWidth.
    /// </summary>
    private const double AdditionalColumnWidth = 20;
    /// <summary>
    /// Sort used when none is saved for this view, in "header:direction" form, where 0 is
    /// ListSortDirection.Ascending, so Identifier ascending.
    /// </summary>
    private const string DefaultListSorting = "Identifier:0";

    /// <summary>
    /// Grid rows; FillList replaces every item, so per-item state such as FilterMatched and the
    /// LabelEntered subscription must be set again after each rebuild.
    /// </summary>
    private readonly ObservableCollection<DragSourceSignalListItem> _items = [];
    /// <summary>
    /// Label categories of the current page item; they drive the label columns, the labels the
    /// filter searches and the category menu.
    /// </summary>
    private readonly ObservableCollection<LabelCategoryItem> _labelCategoryItems = [];

    /// <summary>
    /// Every change source restarts this timer, and its tick stops it and runs a single FillList.
    /// </summary>
    private readonly DispatcherTimerTick _updateTimer;
    private readonly LabelDragState _labelDrag;

    /// <summary>
    /// Collection view over _items that the grid binds to; filtering and custom sorting are set on
    /// it, never on _items.
    /// </summary>
    private readonly ICollectionView _itemList;
    /// <summary>
    /// RSNs of signals reported as refreshed since the last tick; UpdateTimer_Tick drains and sorts
    /// them.
    /// </summary>
    private readonly HashSet<ulong> _updatedSignals = [];

    private SignalListSelectionAdorner? _adorner;
    private SignalListPageItemProxy? _pageItem;

    private PanelContext? _panelContext;
    private vsmPanel.Data.View? _view;
    /// <summary>
    /// Small rectangle around a mouse-down point, in grid coordinates; leaving it with the button
    /// held starts the row drag. Null when no row drag is armed.
    /// </summary>
    private Rect? _dragRect;
    /// <summary>
    /// Set when a mouse down on an already selected row was swallowed to keep a multi-row selection
    /// for dragging; on mouse up that row is then selected alone.
    /// </summary>
    private bool _isClicking;

    /// <summary>
    /// Text box of the label cell being edited, set in PreparingCellForEdit and cleared in
    /// CellEditEnding; non-null means an edit is open.
    /// </summary>
    private TextBox? _cellEditTextBox;
    private DataGridTextColumn? _currentEditingColumn;
    private DataGridRow? _currentEditingRow;

    /// <summary>
    /// Header that currently shows the sort indicator, so sorting by another header can clear it.
    /// </summary>
    private DragSourceSignalListHeader? _lastHeaderClicked;
    /// <summary>
    /// Display index of the last current column; FillList reselects this column and
    /// CurrentCellChanged compares against it to detect moves to the left.
    /// </summary>
    private int _lastColumnIndex = -1;

    /// <summary>
    /// Editing event args that carry a text box snapshot taken before a rebuild;
    /// DataGrid_PreparingCellForEdit recognises this type and applies the snapshot to the new
    /// editor.
    /// </summary>
    private class RestoreEditingEventsArgs : RoutedEventArgs
    {
        public EditingState EditingState { get; }

        public RestoreEditingEventsArgs(EditingState editingState) => EditingState = editingState;
    }

    /// <summary>
    /// Snapshot of an edit text box; -1 marks a selection or caret value that was not taken.
    /// </summary>
    private record EditingState(string Text,
                                int SelectionStart = -1,
                                int SelectionLength = -1,
                                int CaretIndex = -1);

    /// <summary>
    /// The grid binds to a collection view rather than to _items itself, so filters and custom
    /// sorts apply without touching the collection. Row virtualization means rows that are off
    /// screen have no containers, which every row and cell lookup here must allow for.
    /// </summary>
    public SignalListDragSourceView()
    {
        InitializeComponent();

        // Each change restarts this timer, so UpdateTimer_Tick rebuilds the rows only once 100 ms
        // pass without a further restart.
        _updateTimer = new(this, TimeSpan.FromMilliseconds(100), UpdateTimer_Tick, System.Windows.Threading.DispatcherPriority.Normal, false);
        _labelDrag = new(this);

        var collectionViewSource = new CollectionViewSource { Source = _items };

        _itemList = collectionViewSource.View;
        dataGrid.ItemsSource = _itemList;

        dataGrid.Sorting += DataGrid_Sorting;
        dataGrid.PreparingCellForEdit += DataGrid_PreparingCellForEdit;
        dataGrid.CellEditEnding += DataGrid_CellEditEnding;
        dataGrid.PreviewKeyDown += DataGrid_PreviewKeyDown;

        dataGrid.EnableRowVirtualization = true;

        DataContextChanged += OnDataContextChanged;
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    public ulong ViewRsn
    {
        get => (ulong)GetValue(ViewRsnProperty);
        set => SetValue(ViewRsnProperty, value);
    }

    public int SourceColumnPosition
    {
        get => (int)GetValue(SourceColumnPositionProperty);
        set => SetValue(SourceColumnPositionProperty, value);
    }

    /// <summary>
    /// Collection view filter that keeps the items whose FilterMatched flag the last filter or
    /// clear-filter pass set to true.
    /// </summary>
    private static bool FilterByMatched(object obj) =>
        obj is DragSourceSignalListItem item
        && item.FilterMatched;

    /// <summary>
    /// Saves the indices of hidden categories for this view as one comma-separated string; e.g.
    /// with categories 2 and 5 hidden it is "2,5", and with all shown it is empty.
    /// </summary>
    private void PersistUnselectedLabelCategories()
    {
        var labelItems = _labelCategoryItems;

        var unselected =
            string.Join(",", from category in labelItems
                             where category.IsSelected == false
                             select category.LabelIndex);

        UserSettings.Instance.PseudoDeviceViewUnselectedLabels[ViewRsn] = unselected;
    }

    protected override AutomationPeer OnCreateAutomationPeer() =>
        new SignalListDragSourceViewAutomationPeer(dataGrid);

    /// <summary>
    /// Reads the saved string back, e.g. "2,5", hides those categories, then rebuilds columns so
    /// the hidden ones lose their column. RemoveEmptyEntries makes an empty string hide nothing,
    /// and categories missing from the string keep their state.
    /// </summary>
    private void LoadUnselectedLabelCategories()
    {
        if (UserSettings.Instance.PseudoDeviceViewUnselectedLabels.TryGetValue(ViewRsn, out string? unselectedValues))
        {
            int[] labels = [.. from i in unselectedValues.Split([','], StringSplitOptions.RemoveEmptyEntries)
                              select int.Parse(i)];

            foreach (var labelCategory in _labelCategoryItems)
            {
                if (labels.Contains(labelCategory.LabelIndex))
                {
                    labelCategory.IsSelected = false;
                }
            }
        }

        CreateDataGridColumns();
    }

    /// <summary>
    /// Moves the Refresh subscription from the old view to the new one; a null view only
    /// unsubscribes.
    /// </summary>
    private void SetView(vsmPanel.Data.View? newView)
    {
        if (_view != null)
        {
            _view.Refresh -= View_Refresh;
        }

        _view = newView;

        if (_view != null)
        {
            _view.Refresh += View_Refresh;
        }
    }

    /// <summary>
    /// Builds one label per category, whose application text is the signal's user label if visible
    /// and its default label otherwise.
    /// </summary>
    private IEnumerable<DragSourceSignalListLabel> CreateLabels(vsmPanel.Data.Signal signal) =>
        from labelItem in _labelCategoryItems
        let label = signal.GetUserLabel(labelItem.LabelIndex)
        let displayLabel = label.IsVisible() ? label : signal.GetDefaultLabel(labelItem.LabelIndex)
        select new DragSourceSignalListLabel(labelItem.LabelIndex)
        {
            ApplicationLabelText = displayLabel
        };

    /// <summary>
    /// Rebuilds every row from the current view. updatedSignals, sorted ascending, picks the items
    /// whose labels UpdateItems refreshes; null refreshes them all.
    /// </summary>
    private void FillList(ulong[]? updatedSignals)
    {
        if (_view == null)
        {
            return;
        }

        var signalHolder = Kernel.Instance.Signals;

        // Null entries from the view are skipped, and Connected is looked up by the signal's
        // SourcePrimary.
        var sources =
            from a in from index in Enumerable.Range(0, _view.SourceCount)
                      select (index, signal: _view.GetSource(index))
            where a.signal != null
            select new DragSourceSignalListItem(a.signal, isPrimaryTarget: false, CreateLabels(a.signal))
            {
                Connected = signalHolder[a.signal.SourcePrimary]
            };

        // Targets are flagged as primary targets and are listed before the sources.
        var targets =
            from a in (from index in Enumerable.Range(0, _view.TargetCount)
                       select (index, signal: _view.GetTarget(index)))
            where a.signal != null
            select new DragSourceSignalListItem(a.signal, isPrimaryTarget: true, CreateLabels(a.signal))
            {
                Connected = signalHolder[a.signal.SourcePrimary]
            };

        // Selection and edit state are captured before Clear, because clearing the items takes
        // away the rows and the editing text box.
        int row = dataGrid.SelectedIndex;
        int col = _lastColumnIndex;

        bool resortAfterEdit = HasDataGridSelectedItem();

        EditingState? editingState = null;

        if (_cellEditTextBox is TextBox textBox)
        {
            editingState = new(textBox.Text, textBox.SelectionStart, textBox.SelectionLength, textBox.CaretIndex);
        }

        _items.Clear();

        foreach (var item in targets.Concat(sources))
        {
            _items.Add(item);
        }

        // Queued at Loaded priority so the new rows exist before SelectCell looks up their
        // containers. If an edit was open, BeginEdit with the snapshot lets PreparingCellForEdit
        // restore its text, caret and selection.
        if (resortAfterEdit)
        {
            Dispatcher.InvokeAsync(() =>
            {
                SelectCell(row, col);

                if (editingState != null)
                {
                    dataGrid.BeginEdit(new RestoreEditingEventsArgs(editingState));
                }
            }, System.Windows.Threading.DispatcherPriority.Loaded);
        }

        // Each new item needs its own subscription so typing into one of its label cells produces
        // a remote message.
        foreach (var item in _items)
        {
            item.LabelEntered += Item_LabelEntered;
        }

        UpdateItems(updatedSignals);
    }

    /// <summary>
    /// Does nothing until the panel context has a proxy. For the chosen items it resets Connected
    /// (null when SourcePrimary is 0) and each label's application text: user label if visible,
    /// else default label if visible, else empty. Then it sizes every label column to its widest
    /// visible text.
    /// </summary>
    private void UpdateItems(ulong[]? updatedSignals)
    {
        if (_panelContext?.PanelProxy != null)
        {
            List<DragSourceSignalListItem> itemsToUpdate;

            if (updatedSignals == null)
            {
                itemsToUpdate = new(_items);
            }
            else
            {
                itemsToUpdate = new(updatedSignals.Length);

                ObservableCollection<DragSourceSignalListItem> items = _items;

                foreach (DragSourceSignalListItem item in items)
                {
                    // BinarySearch needs updatedSignals sorted ascending, which UpdateTimer_Tick
                    // ensures; any index >= 0 means the item's RSN is in the array.
                    if (Array.BinarySearch(updatedSignals, item.Primary.Rsn) >= 0)
                    {
                        itemsToUpdate.Add(item);
                    }
                }
            }

            var signalHolder = Kernel.Instance.Signals;

            foreach (var item in itemsToUpdate)
            {
                var signal = item.Primary;
                item.Connected = signal.SourcePrimary == 0UL ? null : signalHolder[signal.SourcePrimary];
                foreach (var label in item.Labels)
                {
                    string labelText = signal.GetUserLabel(label.Key);

                    if (labelText.IsVisible())
                    {
                        label.Value.ApplicationLabelText = labelText;
                    }
                    else
                    {
                        labelText = signal.GetDefaultLabel(label.Key);
                        label.Value.ApplicationLabelText = labelText.IsVisible() ? labelText : string.Empty;
                    }
                }
            }

            // Only editable columns with a real label index are resized; the fixed columns carry
            // -1.
            var columns = from column in dataGrid.Columns where !column.IsReadOnly select column;

            foreach (var column in columns)
            {
                if (column.Header is DragSourceSignalListHeader columnHeader && columnHeader.LabelIndex >= 0)
                {
                    int labelColumnIndex = columnHeader.LabelIndex;

                    string[] renderTexts =
                        [.. from item in _items
                            let label = item.Labels[labelColumnIndex]
                            where label.ApplicationLabelText.IsVisible()
                            select label.ApplicationLabelText];

                    if (renderTexts.Length > 0)
                    {
                        // Width is the widest application label, measured in this control's font,
                        // plus 7; e.g. widest text 93 wide gives 100. A column with no visible
                        // label falls back to its MinWidth.
                        var colWidth = renderTexts.Select(label => Helper.GetFormattedText(label, this, Brushes.Black).Width).Max();

                        column.Width = new DataGridLength(colWidth + 7);
                    }
                    else
                    {
                        column.Width = new DataGridLength(column.MinWidth);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds one category per kernel label that has an entry in the page item's LabelEntries, in
    /// kernel label order; labels without an entry are left out. With no page item the list stays
    /// empty, so only the fixed columns are shown. Ends with a column rebuild.
    /// </summary>
    private void FillLabelCategories()
    {
        _labelCategoryItems.Clear();

        if (_pageItem != null)
        {
            var signalHolder = Kernel.Instance.Labels;

            vsmPanel.Dom.SignalListLabelEntry[] labelEntries = _pageItem.LabelEntries;

            var categories =
                from category in signalHolder
                let labelEntry = labelEntries.FirstOrDefault(entry => entry.LabelIndex == category.LabelIndex)
                where labelEntry != null
                select new LabelCategoryItem(category.Text, category.LabelIndex, !labelEntry.IsFixed);

            foreach (var category in categories)
            {
                _labelCategoryItems.Add(category);
            }
        }

        CreateDataGridColumns();
    }

    /// <summary>
    /// Clears and recreates all columns: Identifier, then Family and, for SourceColumnPosition 1 or
    /// 2, Connected, then one editable column per selected category. The fixed columns are frozen:
    /// 2 of them without Connected, 3 with it. New columns carry no sort indicator, so sorting is
    /// restored separately.
    /// </summary>
    private void CreateDataGridColumns()
    {
        int sourcePos = SourceColumnPosition;

        dataGrid.Columns.Clear();

        dataGrid.Columns.Add(new DataGridTextColumn
        {
            Header = new DragSourceSignalListHeader("Identifier", -1),
            MinWidth = 100,
            IsReadOnly = true,
            Binding = new Binding("Primary.Name"),
            HeaderTemplate = (DataTemplate)FindResource("identifierDataGridColumnHeaderTemplate")
        });

        var familyColumn = new DataGridTemplateColumn
        {
            Header = new DragSourceSignalListHeader("Family", -1),
            MinWidth = Helper.GetFormattedText("Family", this, Brushes.Black).Width + AdditionalColumnWidth,
            Width = new DataGridLength(1, DataGridLengthUnitType.Star),
            IsReadOnly = true,
            CellTemplate = (DataTemplate)FindResource("familyColumnTemplate"),
            HeaderTemplate = (DataTemplate)FindResource("textDataGridColumnHeaderTemplate")
        };

        // 1 puts Connected before Family, 2 puts it after.
        if (sourcePos > 0)
        {
            var connectedColumn = new DataGridTextColumn
            {
                Header = new DragSourceSignalListHeader("Connected", -1),
                MinWidth = Helper.GetFormattedText("Connected", this, Brushes.Black).Width + AdditionalColumnWidth,
                Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                IsReadOnly = true,
                Binding = new Binding("Connected.Name"),
                HeaderTemplate = (DataTemplate)FindResource("textDataGridColumnHeaderTemplate")
            };

            if (sourcePos == 1)
            {
                dataGrid.Columns.Add(connectedColumn);
                dataGrid.Columns.Add(familyColumn);
            }
            else if (sourcePos == 2)
            {
                dataGrid.Columns.Add(familyColumn);
                dataGrid.Columns.Add(connectedColumn);
            }

            dataGrid.FrozenColumnCount = 3;
        }
        else
        {
            dataGrid.Columns.Add(familyColumn);
            dataGrid.FrozenColumnCount = 2;
        }

        // Each label column binds to the user text of its category's label, e.g. label index 3
        // gives the path "Labels[3].UserLabelText". It is editable because IsReadOnly stays false.
        var labelColumns =
            from a in from labelCategory in _labelCategoryItems
                      where labelCategory.IsSelected == true
                      select (labelCategory, text: labelCategory.Text)
            select new DataGridTextColumn
            {
                Header = new DragSourceSignalListHeader(a.text, a.labelCategory.LabelIndex),
                MinWidth = Helper.GetFormattedText(a.text, this, Brushes.Black).Width + AdditionalColumnWidth,
                Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                Binding = new Binding("Labels[" + a.labelCategory.LabelIndex + "].UserLabelText"),
                EditingElementStyle = (Style)FindResource("editingCellTextBoxStyle"),
                CellStyle = (Style)FindResource("selectedCellStyle"),
                HeaderTemplate = (DataTemplate)FindResource("textDataGridColumnHeaderTemplate")
            };

        foreach (var labelColumn in labelColumns)
        {
            dataGrid.Columns.Add(labelColumn);
        }
    }

    /// <summary>
    /// Returns false when no item has anything to compare in the column, e.g. a label column where
    /// every label is blank, so clicking that header leaves the order alone. Label columns are
    /// found by matching the header text to a category's text.
    /// </summary>
    private bool IsSortingNeeded(string headerText)
    {
        switch (headerText)
        {
            case "Identifier":
                return (from item in _items where item.Primary != null select item).Any();
            case "Connected":
                return (from item in _items where item.Connected != null select item).Any();
            default:
                {
                    int labelCategoryIndex =
                        (from category in _labelCategoryItems where category.Text == headerText select category).First().LabelIndex;

                    return (from item in _items
                            let label = item.Labels[labelCategoryIndex]
                            where label.ApplicationLabelText.IsVisible() || label.UserLabelText.IsVisible()
                            select item).Any();
                }
        }
    }

    /// <summary>
    /// Sets a natural-order comparer on the ListCollectionView. Identifier and Connected compare
    /// names; any other header compares the label of the category whose text equals the header.
    /// </summary>
    private void Sort(string columnHeader, ListSortDirection sortDirection)
    {
        if (dataGrid.ItemsSource is not ListCollectionView list)
        {
            return;
        }

        var labelItems = _labelCategoryItems;

        switch (columnHeader)
        {
            case "Identifier":
            case "Connected":
                list.CustomSort = new NaturalStringComparer(columnHeader, sortDirection);
                break;
            default:
                {
                    int labelIndex =
                        (from item in labelItems where item.Text == columnHeader select item)
                        .First().LabelIndex;

                    list.CustomSort = new NaturalStringComparer(labelIndex, sortDirection);
                }
                break;
        }

        list.Refresh();
    }

    /// <summary>
    /// Parses a saved "header:direction" string; e.g. "Connected:1" sorts Connected descending. If
    /// no column has that header, e.g. a hidden category, nothing is sorted. The column and its
    /// header both get the direction so the indicator shows, and the header becomes the last one
    /// clicked.
    /// </summary>
    private void RestoreItemSorting(string listSorting)
    {
        var split = listSorting.Split(':');
        string columnHeader = split[0];
        string direction = split[1];

        //look for the dataGrid column which has the sortedItem name
        var columns = dataGrid.Columns;
        DataGridColumn? restoredColumn = null;

        foreach (var column in columns)
        {
            if (column.Header is DragSourceSignalListHeader dragSourceSignalListHeader &&
                dragSourceSignalListHeader.HeaderText == columnHeader)
            {
                restoredColumn = column;
                break;
            }
        }

        if (restoredColumn != null)
        {
            var restoredHeader = restoredColumn.Header as DragSourceSignalListHeader;
            var sortDirection = (ListSortDirection)Convert.ToInt32(direction);

            restoredColumn.SortDirection = sortDirection;
            restoredHeader!.SortDirection = sortDirection;

            Sort(columnHeader, sortDirection);

            _lastHeaderClicked = restoredHeader;
        }
    }

    /// <summary>
    /// Maps a position in dataGrid.Columns to a label index by matching the header text to a
    /// category's text. Returns -1 for out-of-range positions and for fixed columns, whose text
    /// matches no category.
    /// </summary>
    private int LabelIndexFromColumn(int columnIndex)
    {
        ObservableCollection<DataGridColumn> columns = dataGrid.Columns;

        if (columnIndex < columns.Count)
        {
            DataGridColumn column = columns[columnIndex];

            if (column.Header is DragSourceSignalListHeader columnHeader)
            {
                var labelItems = _labelCategoryItems;

                var item = labelItems.FirstOrDefault(item => item.Text == columnHeader.HeaderText);

                if (item != null)
                {
                    return item.LabelIndex;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Refills the categories from the page item and reapplies the saved hidden set, which also
    /// rebuilds the columns; the position itself is read again in CreateDataGridColumns.
    /// </summary>
    private void HandleSourceColumnPositionChanged(int position)
    {
        FillLabelCategories();
        LoadUnselectedLabelCategories();
    }

    /// <summary>
    /// An item matches when the term is found in its name, its connected signal's name, its family
    /// name, or the user text of any label in the given categories; blank labels are skipped.
    /// Checking stops at the first match.
    /// </summary>
    private static bool Filter(DragSourceSignalListItem item, int[] labelCategories, Func<string, bool> stringComparer)
    {
        if (stringComparer(item.Primary.Name))
        {
            return true;
        }

        if (item.Connected != null && stringComparer(item.Connected.Name))
        {
            return true;
        }

        if (item.PrimaryFamily != null && stringComparer(item.PrimaryFamily.Name))
        {
            return true;
        }

        foreach (int labelIndex in labelCategories)
        {
            string labelText = item.Labels[labelIndex].UserLabelText;

            if (labelText.IsVisible() && stringComparer(labelText))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True only when the grid has both a current column and a selected row, which keyboard
    /// wrapping and edit commits require.
    /// </summary>
    private bool HasDataGridSelectedItem()
    {
        var column = dataGrid.CurrentColumn;
        int row = dataGrid.SelectedIndex;

        return (column != null) && (row >= 0);
    }

    private void ClearAdorner() => _adorner?.Clear();

    private void DrawAdornerRectangle(Rect rectangle) => _adorner?.DrawRect(rectangle);

    /// <summary>
    /// Detaches the kernel, view and page item PropertyChanged handlers and removes the adorner;
    /// OnLoaded attaches them again if the control comes back.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        Kernel.Instance.Views.EntriesUpdate -= Views_EntriesUpdate;
        Kernel.Instance.Signals.EntriesUpdate -= Signals_EntriesUpdate;

        if (_view != null)
        {
            _view.Refresh -= View_Refresh;
        }

        if (_pageItem != null)
        {
            _pageItem.PropertyChanged -= PageItem_PropertyChanged;
        }

        AdornerLayer.GetAdornerLayer(this)?.Remove(_adorner);
    }

    /// <summary>
    /// The view with this RSN may have been replaced, so it is looked up again and the rows are
    /// rebuilt on the next tick.
    /// </summary>
    private void Views_EntriesUpdate(object? sender, vsmPanel.Data.EntriesUpdateEventArgs<vsmPanel.Data.View> e)
    {
        SetView(Kernel.Instance.Views[ViewRsn]);

        _updateTimer.Stop();
        _updateTimer.Start();
    }

    /// <summary>
    /// Categories and columns must exist before RestoreItemSorting looks the column up by header
    /// text. The adorner goes into the adorner layer and ignores hit testing, so it takes no mouse
    /// input from the grid.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        _panelContext = PanelEvents.RaiseRequestPanelContextEvent(this);

        Kernel.Instance.Signals.EntriesUpdate += Signals_EntriesUpdate;
        Kernel.Instance.Views.EntriesUpdate += Views_EntriesUpdate;

        // Removing before adding keeps a single subscription when the control is loaded again.
        if (_pageItem != null)
        {
            _pageItem.PropertyChanged -= PageItem_PropertyChanged;
            _pageItem.PropertyChanged += PageItem_PropertyChanged;
        }

        FillLabelCategories();
        LoadUnselectedLabelCategories();

        _adorner = new(this)
        {
            IsHitTestVisible = false
        };

        AdornerLayer.GetAdornerLayer(this)?.Add(_adorner);

        HandleSourceColumnPositionChanged(SourceColumnPosition);

        if (UserSettings.Instance.ListSortings.TryGetValue(ViewRsn, out string? listSorting))
        {
            RestoreItemSorting(listSorting);
        }
        else
        {
            RestoreItemSorting(DefaultListSorting);
        }
    }

    /// <summary>
    /// Selects and focuses one cell, with both indices checked against the filtered view and the
    /// column count. Returns null when the row or cell has no container, e.g. a virtualized row off
    /// screen.
    /// </summary>
    private DataGridCell? SelectCell(int rowIndex, int columnIndex)
    {
        if (rowIndex >= 0 && columnIndex >= 0 &&
            rowIndex < _itemList.Cast<DragSourceSignalListItem>().Count() &&
            columnIndex < dataGrid.Columns.Count)
        {
            if (dataGrid.SelectedIndex >= 0)
            {
                var oldRow = Helper.GetRow(dataGrid, dataGrid.SelectedIndex);

                if (oldRow != null)
                {
                    oldRow.IsSelected = false;
                }
            }

            if (Helper.GetRow(dataGrid, rowIndex) is DataGridRow row)
            {
                row.IsSelected = true;

                if (Helper.GetCell(row, columnIndex) is DataGridCell cell)
                {
                    cell.Focus();

                    return cell;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Sends a single label change as a SignalLabelMessage carrying the signal RSN, text, label
    /// index, page RSN and view RSN.
    /// </summary>
    private void Item_LabelEntered(object? sender, DragSourceSignalListItem.LabelEnteredArgs e)
    {
        var message =
            new SignalLabelMessage(e.Signal.Rsn, e.LabelText, e.LabelIndex, _pageItem!.Rsn, _view!.Rsn);

        _panelContext!.RaiseDispatchRemoteMessage(this, message);
    }

    /// <summary>
    /// The DataContext is taken as the page item: all three handlers move to the new one, and
    /// categories, columns and rows are rebuilt. A DataContext of any other type leaves _pageItem
    /// null.
    /// </summary>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (_pageItem != null)
        {
            _pageItem.PropertyChanged -= PageItem_PropertyChanged;
            _pageItem.ItemFilter -= PageItem_ItemFilter;
            _pageItem.ClearFilter -= PageItem_ClearFilter;
        }

        _pageItem = DataContext as SignalListPageItemProxy;

        FillLabelCategories();
        FillList(updatedSignals: null);

        if (_pageItem != null)
        {
            _pageItem.PropertyChanged += PageItem_PropertyChanged;
            _pageItem.ItemFilter += PageItem_ItemFilter;
            _pageItem.ClearFilter += PageItem_ClearFilter;
        }
    }

    /// <summary>
    /// Rebuilds at once, bypassing the timer, and refreshes all items.
    /// </summary>
    private void View_Refresh(object? sender, EventArgs e) => FillList(updatedSignals: null);

    /// <summary>
    /// Only records which signals changed; the HashSet merges duplicates. A null RefreshedEntries
    /// still restarts the timer, which leads to a rebuild that refreshes no item's labels.
    /// </summary>
    private void Signals_EntriesUpdate(object? sender, vsmPanel.Data.EntriesUpdateEventArgs<vsmPanel.Data.Signal> e)
    {
        if (e.RefreshedEntries != null)
        {
            foreach (var signal in e.RefreshedEntries)
            {
                _updatedSignals.Add(signal.Rsn);
            }
        }

        _updateTimer.Stop();
        _updateTimer.Start();
    }

    /// <summary>
    /// Stops itself, so one burst of changes gives one rebuild. The RSNs are sorted for the binary
    /// search in UpdateItems, and the set is cleared before FillList. The rebuilt items are new
    /// objects, so the page's current filter is run again to set their FilterMatched.
    /// </summary>
    private void UpdateTimer_Tick(object? sender, EventArgs e)
    {
        _updateTimer.Stop();

        var updatedSignals = (from i in _updatedSignals
                              orderby i
                              select i).ToArray();

        _updatedSignals.Clear();

        FillList(updatedSignals);

        if (_pageItem!.CurrentFilter != null)
        {
            PageItem_ItemFilter(this, new(_pageItem.CurrentFilter));
        }
    }

    /// <summary>
    /// Only a change to LabelEntries affects the categories; other property changes are ignored.
    /// </summary>
    private void PageItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(SignalListPageItemProxy.LabelEntries))
        {
            FillLabelCategories();
            FillList(updatedSignals: null);
        }
    }

    /// <summary>
    /// Flags each item with whether it matches the term, searching only the categories whose
    /// columns are shown. Case-sensitive uses Contains; otherwise current-culture ignore-case.
    /// Assigning Filter makes the view evaluate every item again.
    /// </summary>
    private void PageItem_ItemFilter(object? sender, SignalListPageItemProxy.ItemFilterEventArgs e)
    {
        string filter = e.Context.FilterTerm;
        Func<string, bool> stringComparer;

        var items = _items;

        int[] visibleLabelCategories = [
            .. from category in _labelCategoryItems
               where category.IsSelected
               select category.LabelIndex
            ];

        if (e.Context.CaseSensitive)
        {
            stringComparer = @string => @string.Contains(filter);
        }
        else
        {
            stringComparer = @string =>
                @string.IndexOf(filter, 0, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        foreach (DragSourceSignalListItem item in items)
        {
            item.FilterMatched = Filter(item, visibleLabelCategories, stringComparer);
        }

        _itemList.Filter = FilterByMatched;
    }

    /// <summary>
    /// Flags every item as matched, so the view shows all rows again.
    /// </summary>
    private void PageItem_ClearFilter(object? sender, EventArgs e)
    {
        foreach (var item in _items)
        {
            item.FilterMatched = true;
        }

        _itemList.Filter = FilterByMatched;
    }

    /// <summary>
    /// A click on an editable label cell that is not editing selects it and queues focus. Any other
    /// click on a row, while no label edit is open, arms a row drag around the click; e.g. minimum
    /// drag distances of 4 by 4 and a click at (50,20) give the rect (48,18,4,4). Without Ctrl or
    /// Shift on an already selected row the event is swallowed, so the multi-selection lasts until
    /// the drag starts or the button is released.
    /// </summary>
    private void DataGrid_PreviewMouseLeftButtonDown(object? sender, MouseButtonEventArgs e)
    {
        bool selected = false;

        if (e.OriginalSource is DependencyObject obj)
        {
            var cell = obj.FindVisualParent<DataGridCell>();
            var row = obj.FindVisualParent<DataGridRow>();

            if (cell != null && cell.Column != null)
            {
                var columnHeader = cell.Column.Header as DragSourceSignalListHeader;

                // Don't select if clicked in non-user editable cell.
                if (columnHeader == null || !FixedColumns.Contains(columnHeader.HeaderText))
                {
                    if (cell.IsEditing == false && cell.IsReadOnly == false)
                    {
                        selected = true;

                        if (!cell.IsFocused)
                        {
                            Dispatcher.InvokeAsync(() => cell.Focus());
                        }

                        // With cell selection the cell is selected; otherwise the whole row is.
                        if (dataGrid.SelectionUnit != DataGridSelectionUnit.FullRow && cell.IsSelected == false)
                        {
                            cell.IsSelected = true;
                        }
                        else if (row != null && row.IsSelected == false)
                        {
                            row.IsSelected = true;
                        }
                    }
                }

                if (!selected && row != null && _cellEditTextBox == null)
                {
                    var position = e.GetPosition(dataGrid);

                    double cxSize = SystemParameters.MinimumHorizontalDragDistance;
                    double cySize = SystemParameters.MinimumVerticalDragDistance;

                    _dragRect = new Rect(position.X - (cxSize / 2), position.Y - (cySize / 2), cxSize, cySize);

                    if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == ModifierKeys.None &&
                        dataGrid.SelectedItems.Contains(row.DataContext))
                    {
                        e.Handled = true;
                        _isClicking = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Once the pointer leaves the armed rect, the selected rows that are SignalListItem go out as
    /// a SignalListItem[] with the Copy effect. DoDragDrop returns only when the drop is over,
    /// after which the drag state is reset.
    /// </summary>
    private void DataGrid_PreviewMouseMove(object? sender, MouseEventArgs e)
    {
        if (_dragRect.HasValue)
        {
            var mousePosition = e.GetPosition(dataGrid);

            if (!_dragRect.Value.Contains(mousePosition))
            {
                var selectedItems = (from selectedItem in dataGrid.SelectedItems.OfType<SignalListItem>() select selectedItem).ToArray();

                var dataObject = new DataObject(typeof(SignalListItem[]), selectedItems);

                DragDrop.DoDragDrop(dataGrid, dataObject, DragDropEffects.Copy);

                _dragRect = null;
                _isClicking = false;
            }
        }
    }

    /// <summary>
    /// Mouse up disarms the row drag, and a swallowed click then selects only the clicked row.
    /// </summary>
    private void DataGrid_PreviewMouseLeftButtonUp(object? sender, MouseButtonEventArgs e)
    {
        _dragRect = null;

        if (_isClicking)
        {
            if (e.OriginalSource is DependencyObject obj)
            {
                var row = obj.FindVisualParent<DataGridRow>();

                if (row != null)
                {
                    dataGrid.SelectedItem = row.DataContext;
                }
            }

            _isClicking = false;
        }
    }

    /// <summary>
    /// Toggles the direction: unsorted or descending becomes ascending, and ascending becomes
    /// descending. The custom comparer does the sort, the previous header's indicator is cleared,
    /// and the choice is saved per view, e.g. "Identifier:1".
    /// </summary>
    private void DataGrid_Sorting(object? sender, DataGridSortingEventArgs e)
    {
        if (e.Column.Header is DragSourceSignalListHeader columnHeader)
        {
            if (IsSortingNeeded(columnHeader.HeaderText))
            {
                var direction = (e.Column.SortDirection != ListSortDirection.Ascending) ?
                    ListSortDirection.Ascending : ListSortDirection.Descending;

                e.Column.SortDirection = direction;
                columnHeader.SortDirection = direction;

                string headerText = columnHeader.HeaderText;

                Sort(headerText, direction);

                if (_lastHeaderClicked != null && !_lastHeaderClicked.Equals(columnHeader))
                {
                    _lastHeaderClicked.HasSortDirection = false;
                }

                _lastHeaderClicked = columnHeader;

                UserSettings.Instance.ListSortings[ViewRsn] = headerText + ':' + (int)direction;
            }
        }

        //this is used to prevent the base DataGrid internal Sorting method from trying to sort
        e.Handled = true;
    }

    /// <summary>
    /// A new edit starts with all text selected when the editor shows the label's user text. After
    /// a rebuild the snapshot overwrites text, caret and selection; selection is set last, so it
    /// wins over the caret. The editor gets the range-drag and wheel handlers, and its column and
    /// row are stored for LabelDragState.
    /// </summary>
    private void DataGrid_PreparingCellForEdit(object? sender, DataGridPreparingCellForEditEventArgs e)
    {
        var restore = e.EditingEventArgs is RestoreEditingEventsArgs restoreEvent ? restoreEvent.EditingState : null;
        var editingElement = e.EditingElement as TextBox;

        if (editingElement != null)
        {
            if (e.Column.Header is DragSourceSignalListHeader header &&
                editingElement.DataContext is DragSourceSignalListItem item &&
                item.Labels[header.LabelIndex].UserLabelText == editingElement.Text)
            {
                editingElement.SelectAll();
            }

            if (restore != null)
            {
                editingElement.Text = restore.Text;
                editingElement.CaretIndex = restore.CaretIndex;
                editingElement.SelectionStart = restore.SelectionStart;
                editingElement.SelectionLength = restore.SelectionLength;
            }

            _cellEditTextBox = editingElement;
            _cellEditTextBox.PreviewMouseLeftButtonDown += CellEditTextBox_PreviewMouseLeftButtonDown;
            _cellEditTextBox.PreviewMouseWheel += CellEditTextBox_PreviewMouseWheel;

            _currentEditingColumn = e.Column as DataGridTextColumn;
            _currentEditingRow = e.Row;
        }
    }

    /// <summary>
    /// Undoes the editor subscriptions from PreparingCellForEdit and clears the edit fields, so
    /// checks for an open edit see none.
    /// </summary>
    private void DataGrid_CellEditEnding(object? sender, DataGridCellEditEndingEventArgs e)
    {
        if (_cellEditTextBox != null)
        {
            _cellEditTextBox.PreviewMouseLeftButtonDown -= CellEditTextBox_PreviewMouseLeftButtonDown;
            _cellEditTextBox.PreviewMouseWheel -= CellEditTextBox_PreviewMouseWheel;

            _cellEditTextBox = null;
            _currentEditingColumn = null;
            _currentEditingRow = null;
        }
    }

    /// <summary>
    /// On a move to a column further left, and when already scrolled, scrolls left by that column's
    /// displayed width; e.g. offset 300 and width 80 give 220. The new display index is kept for
    /// this check and for FillList's reselect.
    /// </summary>
    private void DataGrid_CurrentCellChanged(object? sender, EventArgs e)
    {
        var column = dataGrid.CurrentColumn;

        if (column != null)
        {
            int columnIndex = column.DisplayIndex;

            if (_lastColumnIndex > columnIndex)
            {
                var scrollViewer = dataGrid.FindVisualChild<ScrollViewer>();

                if (scrollViewer != null)
                {
                    double offset = scrollViewer.HorizontalOffset;

                    if (offset > 0)
                    {
                        double width = column.Width.DisplayValue;

                        scrollViewer.ScrollToHorizontalOffset(offset - width);
                    }
                }
            }

            _lastColumnIndex = columnIndex;
        }
    }

    /// <summary>
    /// Left at caret 0 and Ctrl+Tab move back; Right at the end of the text and Tab move forward;
    /// both wrap within the non-frozen columns and commit the open edit, as do Up and Down. The key
    /// is marked handled only when this code moved focus for a wrap; otherwise the grid's own
    /// navigation follows the commit.
    /// </summary>
    private void DataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        bool handled = false;

        bool ctrlKeyDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        bool commitEdit = false;
        bool atEditTextEdge = false;

        if (_cellEditTextBox != null)
        {
            int caretIndex = _cellEditTextBox.CaretIndex;

            if (e.Key == Key.Left && caretIndex == 0)
            {
                atEditTextEdge = true;
            }
            else if (e.Key == Key.Right && caretIndex == _cellEditTextBox.Text.Length)
            {
                atEditTextEdge = true;
            }
        }

        // Ctrl+Tab is tested here first, so it never reaches the forward Tab branch below.
        if ((e.Key == Key.Left && atEditTextEdge) || (e.Key == Key.Tab && ctrlKeyDown))
        {
            if (HasDataGridSelectedItem())
            {
                int displayIndex = dataGrid.CurrentColumn.DisplayIndex;
                int frozenIndex = dataGrid.FrozenColumnCount - 1;

                // Moving left from the first non-frozen column wraps to the last column; e.g. with
                // 3 frozen columns frozenIndex is 2, so display index 3 wraps.
                if (displayIndex - 1 == frozenIndex)
                {
                    var cell = Helper.GetCell(dataGrid, dataGrid.SelectedIndex, dataGrid.Columns.Count - 1);

                    if (cell != null)
                    {
                        cell.Focus();

                        handled = true;
                    }
                }

                commitEdit = true;
            }
        }
        else if ((e.Key == Key.Right && atEditTextEdge) || e.Key == Key.Tab)
        {
            if (HasDataGridSelectedItem())
            {
                int displayIndex = dataGrid.CurrentColumn.DisplayIndex;
                int lastColumnIndex = dataGrid.Columns.Count - 1;

                // Moving right from the last column wraps to the first non-frozen column, whose
                // index equals FrozenColumnCount.
                if (displayIndex == lastColumnIndex)
                {
                    var cell = Helper.GetCell(dataGrid, dataGrid.SelectedIndex, dataGrid.FrozenColumnCount);

                    if (cell != null)
                    {
                        cell.Focus();

                        handled = true;
                    }
                }

                commitEdit = true;
            }
        }
        else if (e.Key == Key.Down)
        {
            commitEdit = HasDataGridSelectedItem();
        }
        else if (e.Key == Key.Up)
        {
            commitEdit = HasDataGridSelectedItem();
        }

        if (commitEdit)
        {
            dataGrid.CommitEdit();
        }

        e.Handled = handled;
    }

    /// <summary>
    /// Opens the button's context menu below it, listing the label categories.
    /// </summary>
    private void LabelCategoriesButton_Click(object sender, RoutedEventArgs e)
    {
        var button = (Button)sender;
        var menu = button.ContextMenu;

        if (menu != null)
        {
            menu.ItemsSource = _labelCategoryItems;
            menu.PlacementTarget = button;
            menu.Placement = PlacementMode.Bottom;
            menu.IsOpen = true;
        }
    }

    /// <summary>
    /// Toggles one category's visibility, saves the hidden set for this view and rebuilds the
    /// columns.
    /// </summary>
    private void LabelCategoryMenuItem_Clicked(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement item)
        {
            if (item.DataContext is LabelCategoryItem labelCategory)
            {
                labelCategory.IsSelected = !labelCategory.IsSelected;

                PersistUnselectedLabelCategories();

                CreateDataGridColumns();
            }
        }
    }

    /// <summary>
    /// A mouse down inside a label editor may start a range drag.
    /// </summary>
    private void CellEditTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) => _labelDrag.MouseDown((TextBox)sender, e);

    /// <summary>
    /// Scrolling would move cells under the pointer, so it cancels any range drag.
    /// </summary>
    private void CellEditTextBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e) => _labelDrag.AbortDrag();

    /// <summary>
    /// Row and cell lookups return null when there is no container, which under row virtualization
    /// includes rows off screen.
    /// </summary>
    private static class Helper
    {
        public static DataGridRow? GetRow(DataGrid dataGrid, int rowIndex) =>
            dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;

        public static DataGridCell? GetCell(DataGridRow row, int columnIndex)
        {
            var presenter = row.FindVisualChild<DataGridCellsPresenter>();

            return presenter?.ItemContainerGenerator.ContainerFromIndex(columnIndex) as DataGridCell;
        }

        public static DataGridCell? GetCell(DataGrid dataGrid, int rowIndex, int columnIndex)
        {
            var containerFromIndex = dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex);

            if (containerFromIndex is not null)
            {
                var presenter = containerFromIndex.FindVisualChild<DataGridCellsPresenter>();

                return presenter?.ItemContainerGenerator.ContainerFromIndex(columnIndex) as DataGridCell;
            }

            return null;
        }

        /// <summary>
        /// Measures text with the element's font family, style, weight, stretch and size at the
        /// main window's DPI; the result sets column widths.
        /// </summary>
        public static FormattedText GetFormattedText(string text, DependencyObject obj, Brush foreground, Typeface? typeface = null) =>
            new(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface ?? GetTypeface(obj), TextElement.GetFontSize(obj), foreground, VisualTreeHelper.GetDpi(App.Current.MainWindow).PixelsPerDip);

        public static Typeface GetTypeface(DependencyObject obj) =>
            new(TextElement.GetFontFamily(obj), TextElement.GetFontStyle(obj), TextElement.GetFontWeight(obj), TextElement.GetFontStretch(obj));
    }

    /// <summary>
    /// Sorts rows by name or by one label's application text using StrCmpLogicalW, which compares
    /// runs of digits as numbers, so "In2" comes before "In10". Rows with no sort value go last in
    /// both directions; two such rows compare by name ascending whatever the direction.
    /// </summary>
    private sealed class NaturalStringComparer : IComparer
    {
        private readonly ListSortDirection _direction;
        private readonly int _labelIndex;
        private readonly string? _sortBy;

        public NaturalStringComparer(int labelIndex, ListSortDirection direction)
        {
            _sortBy = null;
            _labelIndex = labelIndex;
            _direction = direction;
        }

        public NaturalStringComparer(string sortBy, ListSortDirection direction)
        {
            _labelIndex = -1;
            _sortBy = sortBy;
            _direction = direction;
        }

        public int Compare(object? x, object? y)
        {
            var first = x as DragSourceSignalListItem;
            var second = y as DragSourceSignalListItem;

            string? firstSortString = GetSortString(first!);
            string? secondSortString = GetSortString(second!);

            if (firstSortString == null && secondSortString == null)
            {
                return PInvoke.StrCmpLogicalW(first!.Primary.Name, second!.Primary.Name);
            }
            else if (firstSortString == null)
            {
                return 1;
            }
            else if (secondSortString == null)
            {
                return -1;
            }

            int result = PInvoke.StrCmpLogicalW(firstSortString, secondSortString);

            return _direction == ListSortDirection.Ascending ? result : -result;
        }

        /// <summary>
        /// Identifier gives the name and Connected the connected name or null; any other header
        /// text gives null. In label mode, a blank application label gives null.
        /// </summary>
        private string? GetSortString(DragSourceSignalListItem item)
        {
            if (_sortBy is not null)
            {
                return _sortBy switch
                {
                    "Identifier" => item.Primary.Name,
                    "Connected" => item.Connected?.Name,
                    _ => null
                };
            }

            var label = item.Labels[_labelIndex];
            var text = label.ApplicationLabelText;

            if (!text.IsVisible())
            {
                return null;
            }
            else
            {
                return text;
            }
        }
    }

    /// <summary>
    /// Holds the state of the current drag operation which allows the user to edit a range of labels at once.
    /// </summary>
    private sealed class LabelDragState
    {
        /// <summary>
        /// The view holding this object.
        /// </summary>
        private readonly SignalListDragSourceView _owner;

        /// <summary>
        /// The label which is currently being edited. Only valid if the drag is in progress.
        /// </summary>
        private DragSourceSignalListLabel _originLabel = null!;

        /// <summary>
        /// The label edit text box where the drag has started on.
        /// </summary>
        private TextBox _sender = null!;

        /// <summary>
        /// Area around the initial mouse down event which determines whether the drag begins.
        /// </summary>
        private Rect? _dragBeginRect;

        /// <summary>
        /// The adorner rect.
        /// </summary>
        private Rect _dragRect;

        /// <summary>
        /// The bounds of the label which should be edited.
        /// </summary>
        private Rect _originLabelRect;

        /// <summary>
        /// <see langword="true"/> if the drag is currently in progress.
        /// </summary>
        private bool _isDragging;

        /// <summary>
        /// <see langword="true"/> if the drag runs horizontally.
        /// </summary>
        private bool _isHorizontal;

        /// <summary>
        /// Labels under the drag rect, as index into _allVisibleTextBlocks, label, item, and the
        /// text block's bounds in view coordinates.
        /// </summary>
        private Tuple<int, DragSourceSignalListLabel, DragSourceSignalListItem, Rect>[]? _labelsInDragRect;
        /// <summary>
        /// Text blocks that can join the drag, each tagged in BeginDrag with its item and label
        /// index.
        /// </summary>
        private TextBlock[] _allVisibleTextBlocks = [];

        public LabelDragState(SignalListDragSourceView view)
        {
            _owner = view;
        }

        /// <summary>
        /// Arms the drag only when the click lands on the editor's "dragBeginThumb" element,
        /// setting a minimum-drag rect around the point in view coordinates. The up and move
        /// handlers and mouse capture are set on every mouse down, so AbortDrag is the one place
        /// that undoes them.
        /// </summary>
        public void MouseDown(TextBox sender, MouseButtonEventArgs e)
        {
            _sender = sender;

            double cxSize = SystemParameters.MinimumHorizontalDragDistance;
            double cySize = SystemParameters.MinimumVerticalDragDistance;

            var positionInSender = e.GetPosition(sender);
            var positionInOwner = e.GetPosition(_owner);

            var parent = (UIElement)_sender.Parent;

            var dragEventHandler = _sender.FindVisualChild<FrameworkElement>("dragBeginThumb");

            var transform = dragEventHandler.TransformToAncestor(sender);
            var bounds = transform.TransformBounds(VisualTreeHelper.GetDescendantBounds(dragEventHandler));

            if (bounds.Contains(positionInSender))
            {
                _dragBeginRect = new Rect(positionInOwner.X - (cxSize / 2), positionInOwner.Y - (cySize / 2), cxSize, cySize);
            }

            sender.PreviewMouseLeftButtonUp += Sender_PreviewMouseLeftButtonUp;
            sender.PreviewMouseMove += Sender_PreviewMouseMove;

            sender.CaptureMouse();
        }

        /// <summary>
        /// Ends the gesture without sending anything. If dragging, it clears the adorner and the
        /// right-button and deactivation handlers; then it hides highlights, disarms, releases
        /// capture and removes the move and up handlers. It also runs when no drag began, e.g. on a
        /// mouse wheel.
        /// </summary>
        public void AbortDrag()
        {
            if (_isDragging)
            {
                _owner.ClearAdorner();

                _sender.PreviewMouseRightButtonUp -= Sender_PreviewMouseRightButtonUp;

                Application.Current.Deactivated -= Application_Deactivated;
            }

            UnfocusLabelsInDragRect();

            _dragBeginRect = null;
            _isDragging = false;

            if (_sender != null)
            {
                _sender.ReleaseMouseCapture();

                _sender.PreviewMouseLeftButtonUp -= Sender_PreviewMouseLeftButtonUp;
                _sender.PreviewMouseMove -= Sender_PreviewMouseMove;
            }
        }

        /// <summary>
        /// The direction is fixed once: horizontal when the horizontal distance from the rect
        /// centre is larger, e.g. 10 right and 3 down is horizontal. Horizontal drags collect the
        /// edited row's label cells; vertical ones collect the same column in every row that has a
        /// container.
        /// </summary>
        private void BeginDrag(Point position)
        {
            var origin = new Point(_dragBeginRect!.Value.Left + (_dragBeginRect.Value.Width / 2),
                _dragBeginRect.Value.Top + (_dragBeginRect.Value.Height / 2));

            bool isHorizontal = Math.Abs(position.X - origin.X) > Math.Abs(position.Y - origin.Y);

            var slot = LayoutInformation.GetLayoutSlot(_sender);
            var parent = (UIElement)_sender.Parent;
            var p = parent.TranslatePoint(slot.TopLeft, _owner);

            _isHorizontal = isHorizontal;
            _originLabelRect = new Rect(p, slot.Size);
            // The origin label is the edited item's label for the column being edited.
            _originLabel = ((DragSourceSignalListItem)_sender.DataContext).Labels[_owner.LabelIndexFromColumn(_owner._currentEditingColumn!.DisplayIndex)];

            DrawDragRect(position);

            _isDragging = true;

            _sender.PreviewMouseRightButtonUp += Sender_PreviewMouseRightButtonUp;

            // Leaving the application cancels the drag.
            Application.Current.Deactivated += Application_Deactivated;

            var list = new List<TextBlock>();

            if (_isHorizontal)
            {
                var currentEditingRow = _owner._currentEditingRow;

                var displayIndices = from column in _owner.dataGrid.Columns
                                     let header = column.Header as DragSourceSignalListHeader
                                     where !FixedColumns.Contains(header!.HeaderText)
                                     select column.DisplayIndex;

                foreach (int displayIndex in displayIndices.ToArray())
                {
                    var cell = Helper.GetCell(currentEditingRow!, displayIndex);
                    if (cell != null)
                    {
                        var textBlock = cell.FindVisualChild<TextBlock>();
                        if (textBlock != null)
                        {
                            var dataBinding = currentEditingRow!.DataContext as DragSourceSignalListItem;
                            int labelIndex = _owner.LabelIndexFromColumn(displayIndex);

                            if (labelIndex != -1)
                            {
                                textBlock.Tag = Tuple.Create(dataBinding, labelIndex);

                                list.Add(textBlock);
                            }
                        }
                    }
                }
            }
            else
            {
                int itemInfoColumnIndex = _owner._currentEditingColumn!.DisplayIndex;
                int itemCount = _owner._items.Count;
                var dataGrid = _owner.dataGrid;

                foreach (int rowIndex in Enumerable.Range(0, itemCount))
                {
                    var row = Helper.GetRow(dataGrid, rowIndex);

                    if (row != null)
                    {
                        var cell = Helper.GetCell(row, itemInfoColumnIndex);
                        var textBlock = cell?.FindVisualChild<TextBlock>();

                        if (textBlock != null)
                        {
                            var dataBinding = row.DataContext as DragSourceSignalListItem;
                            int labelIndex = _owner.LabelIndexFromColumn(itemInfoColumnIndex);

                            if (labelIndex != -1)
                            {
                                textBlock.Tag = Tuple.Create(dataBinding, labelIndex);

                                list.Add(textBlock);
                            }
                        }
                    }
                }
            }

            _allVisibleTextBlocks = [.. list];
        }

        /// <summary>
        /// Horizontal: spans from the origin label's left edge to the pointer, or from the pointer
        /// to its right edge when the pointer is to the left; e.g. origin X 100, width 80: pointer
        /// at 250 gives X 100 width 150, pointer at 60 gives X 60 width 120. Vertical works the
        /// same on Y, one pixel wider than the label.
        /// </summary>
        private void DrawDragRect(Point position)
        {
            if (_isHorizontal)
            {
                _dragRect = position.X >= _originLabelRect.X
                    ? _originLabelRect with { Width = position.X - _originLabelRect.X }
                    : _originLabelRect with { X = position.X, Width = _originLabelRect.Right - position.X };
            }
            else
            {
                _dragRect = position.Y >= _originLabelRect.Y
                    ? _originLabelRect with { Width = _originLabelRect.Width + 1, Height = position.Y - _originLabelRect.Y }
                    : new Rect(_originLabelRect.X, position.Y, _originLabelRect.Width + 1, _originLabelRect.Bottom - position.Y);
            }

            _owner.DrawAdornerRectangle(_dragRect);
        }

        /// <summary>
        /// Finds the tagged text blocks whose bounds in view coordinates meet the rect, replaces
        /// the previous highlight set and shows each cell's "selectionRect". Any failure while
        /// walking the cells aborts the drag.
        /// </summary>
        private void FocusLabelsInDragRect(Rect dragRect)
        {
            try
            {
                var labelsInDragRect =
                    from pair in _allVisibleTextBlocks.Select((tb, index) => (tb, index))
                    let textBlock = pair.tb
                    let tag = (Tuple<DragSourceSignalListItem, int>)textBlock.Tag
                    let item = tag.Item1
                    let label = item.Labels[tag.Item2]
                    let slot = LayoutInformation.GetLayoutSlot(textBlock)
                    let parent = (UIElement)textBlock.Parent
                    let origin = parent.TranslatePoint(slot.TopLeft, _owner)
                    let rect = new Rect(origin, slot.Size)
                    where dragRect.IntersectsWith(rect)
                    select Tuple.Create(pair.index, label, item, rect);

                UnfocusLabelsInDragRect();

                _labelsInDragRect = [.. labelsInDragRect];

                foreach (var element in _labelsInDragRect)
                {
                    // FillList() is recreating the DataGridCell including its children. Therefore we need to re-"lookup".
                    if (((DataGridCell)_allVisibleTextBlocks[element.Item1].Parent).FindVisualChild<Rectangle>("selectionRect") is Rectangle selectionRect)
                    {
                        selectionRect.Visibility = Visibility.Visible;
                    }
                }
            }
            catch
            {
                AbortDrag();
            }
        }

        /// <summary>
        /// Hides highlights on every label except the origin, then forgets the set.
        /// </summary>
        private void UnfocusLabelsInDragRect()
        {
            if (_labelsInDragRect != null)
            {
                foreach (var element in _labelsInDragRect)
                {
                    if (element.Item2 != _originLabel)
                    {
                        // FillList() is recreating the DataGridCell including its children. Therefore we need to re-"lookup".
                        if (((DataGridCell)_allVisibleTextBlocks[element.Item1].Parent).FindVisualChild<Rectangle>("selectionRect") is Rectangle selectionRect)
                        {
                            selectionRect.Visibility = Visibility.Collapsed;
                        }
                    }
                }

                _labelsInDragRect = null;
            }
        }

        /// <summary>
        /// Labels of filtered-out rows are skipped, and the rest are ordered outward from the
        /// origin, so index 0 is the nearest. With handlePrefix a trailing number counts on: "Ch5"
        /// dragged down over three labels gives "Ch6", "Ch7", "Ch8", and dragged up gives "Ch4",
        /// "Ch3", "Ch2". A leading number counts the same way: "5A" gives "6A", "7A". With no
        /// number, or with Ctrl held, every label gets the same text. The origin's own message,
        /// with the base text, goes last.
        /// </summary>
        private void UpdateLabels(bool handlePrefix)
        {
            if (_labelsInDragRect != null)
            {
                bool countToNegative = false;

                var visibleLabels = from l in _labelsInDragRect where l.Item3.FilterMatched select l;

                IEnumerable<Tuple<int, DragSourceSignalListLabel, DragSourceSignalListItem, Rect>>? labelsInDragRect = null;

                if (_isHorizontal)
                {
                    if (countToNegative = _dragRect.Left < _originLabelRect.Left)
                    {
                        labelsInDragRect = from l in visibleLabels orderby l.Item4.Left descending select l;
                    }
                    else
                    {
                        labelsInDragRect = from l in visibleLabels orderby l.Item4.Left select l;
                    }
                }
                else
                {
                    if (countToNegative = _dragRect.Top < _originLabelRect.Top)
                    {
                        labelsInDragRect = from l in visibleLabels orderby l.Item4.Top descending select l;
                    }
                    else
                    {
                        labelsInDragRect = from l in visibleLabels orderby l.Item4.Top select l;
                    }
                }

                string baseLabel = _sender.Text;

                var messages = default(IEnumerable<SignalLabelMessage>);

                var labelAndNumber = labelsInDragRect.Select((item, index) => Tuple.Create(item.Item2, item.Item3, index));

                if (handlePrefix)
                {
                    baseLabel = baseLabel.Trim();

                    // The optional minus joins the number, so "Ch-3" has base -3 and prefix "Ch",
                    // and the next label below is "Ch-2".
                    var matchSuffix = Regex.Match(baseLabel, @"(-?\d+)$");
                    if (matchSuffix.Success)
                    {
                        var found = matchSuffix.Groups[1].Value;

                        int baseNumber = 0;
                        string overflow = string.Empty;

                        // A digit run too large for int keeps only its last digit as the counter
                        // and the rest as fixed text: "Ch12345678901" gives overflow "1234567890",
                        // base 1, and next "Ch12345678902".
                        if (!int.TryParse(found, out baseNumber))
                        {
                            baseNumber = int.Parse(found.Last().ToString());
                            overflow = found[..^1];
                        }

                        string prefix = baseLabel[..^found.Length];

                        messages = from entry in labelAndNumber
                                   let sign = countToNegative ? -1 : 1
                                   let labelText = $"{prefix}{overflow}{baseNumber + (sign * (entry.Item3 + 1))}"
                                   select new SignalLabelMessage(entry.Item2.Primary.Rsn, labelText, entry.Item1.LabelIndex, _owner._pageItem!.Rsn, _owner._view!.Rsn);
                    }
                    else
                    {
                        var matchPrefix = Regex.Match(baseLabel, @"^(-?\d+)");

                        if (matchPrefix.Success)
                        {
                            var found = matchPrefix.Groups[1].Value;

                            int baseNumber;
                            string overflow = string.Empty;

                            // Likewise for a leading run, where the first digit counts and the
                            // rest stays fixed: "12345678901A" gives "2", then "2345678901", then
                            // "A".
                            if (!int.TryParse(found, out baseNumber))
                            {
                                baseNumber = int.Parse(found.First().ToString());
                                overflow = found[1..];
                            }

                            string suffix = baseLabel[found.Length..];

                            messages = from entry in labelAndNumber
                                       let sign = countToNegative ? -1 : 1
                                       let labelText = $"{baseNumber + (sign * (entry.Item3 + 1))}{overflow}{suffix}"
                                       select new SignalLabelMessage(entry.Item2.Primary.Rsn, labelText, entry.Item1.LabelIndex, _owner._pageItem!.Rsn, _owner._view!.Rsn);
                        }
                    }
                }

                messages ??= from labelAndNumber2 in labelAndNumber
                             select new SignalLabelMessage(labelAndNumber2!.Item2.Primary.Rsn, baseLabel, labelAndNumber2.Item1.LabelIndex, _owner._pageItem!.Rsn, _owner._view!.Rsn);

                var senderMessage = new SignalLabelMessage(((DragSourceSignalListItem)_sender.DataContext).Primary.Rsn,
                    baseLabel, _originLabel.LabelIndex,
                    _owner._pageItem!.Rsn, _owner._view!.Rsn);

                _owner._panelContext?.RaiseDispatchRemoteMessage(this, messages.Concat(senderMessage.ToEnumerable()));
            }
        }

        /// <summary>
        /// Moves do nothing until the drag is armed. Armed but not yet dragging, leaving the rect
        /// starts the drag. While dragging, the rect is redrawn and shrunk by 2 on each side before
        /// hit testing, so labels that only touch its edge are not picked.
        /// </summary>
        private void Sender_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragBeginRect != null)
            {
                var position = e.GetPosition(_owner);

                if (_isDragging)
                {
                    DrawDragRect(position);

                    var rect = _dragRect;
                    rect.Inflate(-2, -2);

                    FocusLabelsInDragRect(rect);

                    e.Handled = true;
                }
                else if (!_dragBeginRect.Value.Contains(position))
                {
                    BeginDrag(position);
                }
            }
        }

        /// <summary>
        /// Holding Ctrl at release turns numbering off, so the base text is copied as is; the drag
        /// then ends.
        /// </summary>
        private void Sender_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bool handlePrefix = Keyboard.Modifiers != ModifierKeys.Control;

            UpdateLabels(handlePrefix);
            AbortDrag();
        }

        /// <summary>
        /// Releasing the right button cancels the drag without sending any labels.
        /// </summary>
        private void Sender_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e) => AbortDrag();

        private void Application_Deactivated(object? sender, EventArgs e) => AbortDrag();
    }
}
