/*
 * Turns a server-fed list of columns and cells into the columns and rows visible in a scrolling
 * table, and reports clicks and edits back through ProxyServer. UpdateGenericList merges incoming
 * content into a map from row id to cells according to the content action, re-sorts the row keys,
 * resets both offsets and raises notifications. Table size and scroll offsets then decide what
 * TitlesViewport and RowArrayByViewport build on each read. Clicks are resolved against the rows
 * last built by RowArrayByViewport and pass through an edit detector that may begin or end
 * editing; a committed edit sends the new value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using vsmPanel.Dom;

namespace vsmPanel.Presentation.Controls.GenericList.ViewModel;

public class GenericListViewModel : PageItemViewModel, IHorizontalHeaderViewModel, ICountColumnViewModel
{
    #region readonly fields

    public const double DEFAULT_ROW_HEIGHT = 30;

    #endregion

    #region private field

    /// <summary>
    /// Taken both when swapping the page item's subscription and inside its change handler, so the
    /// two never interleave.
    /// </summary>
    private readonly object _lockPageItemChange = new();

    /// <summary>
    /// Maps row id to that row's cells in insertion order; a row keeps its key even after its last
    /// cell is removed.
    /// </summary>
    private readonly Dictionary<int, List<IGenericListCell>> _cells;
    /// <summary>
    /// Row ids in ascending order, rebuilt after each content merge; a position in this list is the
    /// absolute row index used by scrolling and selection.
    /// </summary>
    private List<int> _rowKeys;
    /// <summary>
    /// Rows built by the latest RowArrayByViewport read; OnCellSelected looks up rows only here.
    /// </summary>
    private List<RowViewModel> _viewportRowList;

    private PageItem _genericListpageItem;
    private IGenericList _genericList;

    /// <summary>
    /// Pixel size of the table area; a zero width empties TitlesViewport, and a zero height makes
    /// CountRowViewport 0.
    /// </summary>
    private Size _actualSizeTable;

    /// <summary>
    /// Recreated by every UpdateGenericList, which resets the detector's state.
    /// </summary>
    private DetectorCellEdit _detectorCellEdit;
    /// <summary>
    /// Cell whose EditingCellValue was subscribed on BeginEdit; EndEdit unsubscribes from it.
    /// </summary>
    private CellViewModel _selectedCellViewModel;

    #endregion

    #region Events

    public event EventHandler<CellSelectedEventArgs> BeginEditCell;
    public event EventHandler<CellSelectedEventArgs> EndEditCell;
    public event EventHandler Reset;

    #endregion

    #region Constructors

    public GenericListViewModel()
    {
        Background = Brushes.LightGray;

        _cells = new Dictionary<int, List<IGenericListCell>>();
        // Starts empty, so viewport reads before the first update produce no rows.
        _rowKeys = [];
    }
    
    #endregion

    public int CountColumn => _genericList?.Columns.Length ?? 0;

    public double RenderViewportWidth => _actualSizeTable.Width;
    public double TitlesViewportWidth => ValueOrDefault<double>(TitlesViewport.Sum(t => t.Width), 0);

    #region ICountColumnViewModel Members

    /// <summary>
    /// Sorted by display Index; every read wraps the columns in new ColumnViewModel instances.
    /// </summary>
    public IColumnViewModel[] Titles => _genericList == null
        ? []
        : _genericList.Columns.OrderBy(c => c.Index).Select(c => new ColumnViewModel(c)).ToArray();

    public IColumnViewModel[] TitlesViewport
    {
        get
        {
            if (_genericList == null || _actualSizeTable.Width == 0)
            {
                return [];
            }
            var titlesViewport = new List<IColumnViewModel>();
            // Passes the table width as the position, so titles are collected from
            // OffsetHorizontal until one ends past that width, partly visible columns included:
            // widths of 80 and a width of 200 give three titles, ending at 80, 160 and 240.
            PositionOutOfTitles(_actualSizeTable.Width, (startTitle, title) =>
            {
                titlesViewport.Add(title);
            });
            return titlesViewport.ToArray();
        }
    }

    public int CountColumnViewport => TitlesViewport.Length;


    public void ForEachTitleViewport(Action<double, IColumnViewModel, int> action)
    {
        ForEachTitle(TitlesViewport, action);
    }

    public void ForEachTitle(Action<double, IColumnViewModel, int> action)
    {
        ForEachTitle(Titles, action, OffsetHorizontal);
    }

    /// <summary>
    /// Calls action with each title's left x, counted from 0 at the first visited title, the title
    /// and its array index. The full variant starts at OffsetHorizontal, so its indexes are
    /// absolute; the viewport variant starts at 0. Widths 80, 80, 80 with offset 1 give (0, t1, 1)
    /// and (80, t2, 2).
    /// </summary>
    void ForEachTitle(IColumnViewModel[] titles, Action<double, IColumnViewModel, int> action = null, int startIdx = 0)
    {
        double start = 0;
        for (int i = startIdx; i < titles.Length; i++)
        {
            var item = titles[i];
            action?.Invoke(start, item, i);
            start += item.Width;
        }
    }

    #endregion

    #region override PageItemViewModel

    public override PageItem PageItemModel => GenericListPageItem;

    #endregion

    #region External interfaces connection

    public PageItem GenericListPageItem
    {
        get => _genericListpageItem;
        set
        {
            // Unsubscribes the old item before subscribing the new one, so only the current page
            // item's changes reach OnPageItemPropertyChanged.
            lock (_lockPageItemChange)
            {
                if (_genericListpageItem != null)
                {
                    _genericListpageItem.PropertyChanged -= OnPageItemPropertyChanged;
                }

                _genericListpageItem = value;

                if (_genericListpageItem != null)
                {
                    _genericListpageItem.PropertyChanged += OnPageItemPropertyChanged;
                }
            }
        }
    }

    #endregion

    #region Size axes (x, y)

    /// <summary>
    /// With no list set, this is DEFAULT_ROW_HEIGHT.
    /// </summary>
    public double RowHeight => _genericList?.RowHeight ?? DEFAULT_ROW_HEIGHT;

    /// <summary>
    /// Total height of the scrollable part.
    /// </summary>
    public double ExtentRenderHeight => RowHeight * CountRow;

    /// <summary>
    /// Total width of the scrollable part.
    /// </summary>
    public double ExtentRenderWidth => ValueOrDefault<double>(Titles.Sum(t => t.Width), 0);

    /// <summary>
    /// Height of the scroll elevator.
    /// </summary>
    public double RenderViewportHeight => _actualSizeTable.Height;

    #endregion

    #region CountRow, CountColumn, CountCell

    /// <summary>
    /// Counts row keys, so rows emptied by RemoveContent still count.
    /// </summary>
    public int CountRow => _cells.Count;

    public int CountCell => _cells.Sum(kvp => kvp.Value.Count);

    #endregion

    #region Viewport

    public int CountRowViewport
    {
        get
        {
            if (_actualSizeTable.Height == 0)
            {
                return 0;
            }
            // A partial row counts as whole: a height of 100 with rows of 30 gives ceil(3.33) = 4.
            return (int)Math.Ceiling(_actualSizeTable.Height / RowHeight);
        }
    }

    #endregion

    #region Scrollable

    /// <summary>
    /// Horizontal: Maximum offset index, the last index that can be used in the viewport.
    /// Vertical: Maximum offset index, the last index that can be used in the viewport.
    /// </summary>
    public int ScrollableHeight
    {
        get
        {
            var countRow = CountRow;
            var viewport = CountRowViewport;
            // With 10 rows and 4 visible, this is 10 - 4 + 1 = 7; it is clamped to 0 through
            // CountRow, so fewer rows than the viewport holds gives 0.
            var out_index = countRow - viewport + 1;

            return Math.Min(Math.Max(0, out_index), countRow);
        }
    }

    /// <summary>
    /// Horizontal: Maximum offset index, the last index that can be used in the viewport.
    /// Vertical: Maximum offset index, the last index that can be used in the viewport.
    /// </summary>
    public int ScrollableWidth
    {
        get
        {
            var countColumn = CountColumn;
            // CountColumnViewport is measured from the current OffsetHorizontal, so this value
            // changes with horizontal scrolling.
            var viewport = CountColumnViewport;
            var out_index = countColumn - viewport + 1;

            return Math.Min(Math.Max(0, out_index), countColumn);
        }
    }

    #endregion

    #region Offset index Horizontal Right_Bottom source

    /// <summary>
    /// Absolute index of the first visible column; SetScroll stores it as given, and
    /// UpdateGenericList resets it to 0.
    /// </summary>
    public int OffsetHorizontal { get; private set; }

    public int OffsetVertical { get; private set; }

    #region Index limit viewport in Columns

    public int RightViewportIndex => OffsetHorizontal + CountColumnViewport - 1;

    #endregion

    #region Index limit viewport in Row

    /// <summary>
    /// Can pass the last row; RowArrayByViewport clamps it with GetIndexIn.
    /// </summary>
    public int BottomViewportIndex => OffsetVertical + CountRowViewport - 1;

    #endregion

    #endregion

    #region IRowsViewModel Members

    public IServerGenericList ProxyServer { get; set; }
    
    public IGenericList GenericList => _genericList;

    public IRowViewModel[] RowArrayByViewport
    {
        get
        {
            if (_genericList == null)
            {
                return [];
            }
            var title = TitlesViewport;
            var firstColumn = title.FirstOrDefault();
            var lastColumn = title.LastOrDefault();
            if (firstColumn == null || lastColumn == null)
            {
                return [];
            }
            // Taking the min and max lets the range hold whichever edge title has the larger Id;
            // cells are then filtered by ColumnId within it.
            var firstColumnId = Math.Min(firstColumn.Id, lastColumn.Id);
            var lastColumnId = Math.Max(firstColumn.Id, lastColumn.Id);

            // Clamps the last row to the range OffsetVertical through row count - 1: offset 5, 4
            // visible and 7 rows gives 6. With no rows the result is -1, and the loop adds
            // nothing.
            var bottomValue = GetIndexIn(BottomViewportIndex, OffsetVertical, _rowKeys.Count);

            // Replaced on every read, so a click is matched against the rows of the last read.
            _viewportRowList = new List<RowViewModel>(CountRowViewport);

            for (int i = OffsetVertical; i <= bottomValue; i++)
            {
                var rowId = _rowKeys[i];
                var row = new RowViewModel
                {
                    RowId = rowId
                };

                if (_cells.ContainsKey(rowId))
                {
                    row.CellList = _cells[rowId]
                        .Where(cell => cell.ColumnId >= firstColumnId && cell.ColumnId <= lastColumnId)
                        .Select(cell =>
                        {
                            // Each read makes new cell view models, with read-only and string
                            // flags taken from the matching column.
                            var model = new CellViewModel(cell) { Value = cell.Value };
                            SetPropertiesCellViewModel(cell.ColumnId, model);
                            return model;
                        })
                        .ToList();
                }

                _viewportRowList.Add(row);
            }

            return _viewportRowList.ToArray();
        }
    }

    /// <summary>
    /// Viewport index 2 at offset 5 is absolute row index 7; ColumnIdxByViewport does the same with
    /// OffsetHorizontal.
    /// </summary>
    public int RowIdxByViewport(int viewportIndex) => OffsetVertical + viewportIndex;

    public int ColumnIdxByViewport(int viewportIndex) => OffsetHorizontal + viewportIndex;

    public bool PositionOutOfTitlesViewport(double position, Action<double, IColumnViewModel> action = null)
    {
        return PositionOutOfTitles(TitlesViewport, position, action);
    }

    public bool PositionOutOfTitles(double position, Action<double, IColumnViewModel> action = null)
    {
        return PositionOutOfTitles(Titles, position, action, OffsetHorizontal);
    }

    /// <summary>
    /// Walks titles from startIdx, calling action with each title's left x, and stops at the first
    /// title whose right edge passes position. It returns true only when no title was hit: after
    /// the last title the loop sets start equal to end, as it also does when there are no titles.
    /// Widths 80, 80 and position 100 stop at the second title with start 80 and end 160, so it
    /// returns false; position 200 returns true.
    /// </summary>
    bool PositionOutOfTitles(IColumnViewModel[] titles, double position, Action<double, IColumnViewModel> action = null, int startIdx = 0)
    {
        double start = 0;
        double end = 0;
        for (int i = startIdx; i < titles.Length; i++)
        {
            var item = titles[i];
            end += item.Width;
            action?.Invoke(start, item);

            if (position < end)
            {
                break;
            }
            start = end;
        }
        return Math.Abs(Math.Round(start, 3) - Math.Round(end, 3)) <= double.Epsilon;
    }

    #endregion

    #region public methods

    public void UpdateGenericList(IGenericList genericList)
    {

        _genericList = genericList;
        // A new detector discards any begun edit before content changes.
        _detectorCellEdit = new DetectorCellEdit();
        if (_genericList != null)
        {
            if (_genericList.Background != null)
            {
                BackgroundColor = _genericList.Background.Value;
            }
            if (_genericList.Foreground != null)
            {
                ForegroundColor = _genericList.Foreground.Value;
            }

            // With no content, the cell map and row keys stay as they were.
            if (_genericList.Content != null)
            {
                switch (_genericList.Content.Type)
                {
                    case GenericListContentAction.Absolute:
                        AbsoluteContent();
                        break;
                    case GenericListContentAction.Insert:
                        InsertContent();
                        break;
                    case GenericListContentAction.Remove:
                        RemoveContent();
                        break;
                    case GenericListContentAction.Update:
                        UpdateContent();
                        break;
                }

                // Sorted ids make positions follow row ids, whatever order the cells arrived in.
                _rowKeys = _cells.Keys.ToList();
                _rowKeys.Sort();
            }
        }

        // Offsets return to 0 on every update, and Reset lets listeners drop view state before
        // notifications go out.
        OffsetHorizontal = 0;
        OffsetVertical = 0;
        Reset?.Invoke(this, EventArgs.Empty);
        Raise();
    }

    public void SetActualSizeTable(Size size)
    {
        // Notifications are raised only when the size actually changes.
        if (_actualSizeTable != size)
        {
            _actualSizeTable = size;
            RaiseAfterSizeViewportChanged();
        }
    }

    #region Offset Horizontal

    /// <summary>
    /// Set horizontal value.
    /// </summary>
    /// <param name="offsetHorizontal">Value between 0 and ScrollableWidth.</param>
    public void SetHorizontalScroll(int offsetHorizontal) => SetScroll(offsetHorizontal, OffsetVertical);

    #endregion

    #region Offset Vertical

    /// <summary>
    /// Set vertical value.
    /// </summary>
    /// <param name="offsetVertical">Value between 0 and ScrollableHeight</param>
    public void SetVerticalScroll(int offsetVertical) => SetScroll(OffsetHorizontal, offsetVertical);

    #endregion

    public void SetScroll(int offsetHorizontal, int offsetVertical)
    {
        // Values are stored without clamping; only the two viewport collections are re-announced.
        if (OffsetHorizontal == offsetHorizontal && OffsetVertical == offsetVertical)
        {
            return;
        }

        OffsetHorizontal = offsetHorizontal;
        OffsetVertical = offsetVertical;
        OnPropertyChanged(nameof(TitlesViewport));
        OnPropertyChanged(nameof(RowArrayByViewport));
    }

    #endregion

    public void OnCellMouseLeftButtonDown(SelectedCellOnViewport cell) => OnCellMouseDown(cell, true);

    public void OnCellMouseRightButtonDown(SelectedCellOnViewport cell) => OnCellMouseDown(cell, false);
    
    #region content mode Reset_Insert_Remove_Update

    /// <summary>
    /// Replaces only cells whose row and column already exist and ignores all others; the new cell
    /// goes to the end of its row's list.
    /// </summary>
    void UpdateContent()
    {
        foreach (var cell in _genericList.Content.Cells)
        {
            if (_cells.ContainsKey(cell.RowId))
            {
                var oldCell = _cells[cell.RowId].FirstOrDefault(c => c.ColumnId == cell.ColumnId);
                if (oldCell != null)
                {
                    _cells[cell.RowId].Remove(oldCell);
                    _cells[cell.RowId].Add(cell);
                }
            }
        }
    }

    /// <summary>
    /// Deletes the matching cells, but a row left empty keeps its key and still renders as a blank
    /// row.
    /// </summary>
    void RemoveContent()
    {
        foreach (var cell in _genericList.Content.Cells)
        {
            if (_cells.ContainsKey(cell.RowId))
            {
                var oldCell = _cells[cell.RowId].FirstOrDefault(c => c.ColumnId == cell.ColumnId);
                if (oldCell != null)
                {
                    _cells[cell.RowId].Remove(oldCell);
                }
            }
        }
    }

    /// <summary>
    /// An existing row and column pair keeps its old cell; unknown rows get a new list.
    /// </summary>
    void InsertContent()
    {
        foreach (var cell in _genericList.Content.Cells)
        {
            if (_cells.ContainsKey(cell.RowId))
            {
                if (!_cells[cell.RowId].Any(c => c.ColumnId == cell.ColumnId))
                {
                    _cells[cell.RowId].Add(cell);
                }
            }
            else
            {
                _cells[cell.RowId] = new List<IGenericListCell> { cell };
            }
        }
    }

    /// <summary>
    /// Clears everything and regroups the cells by row; two cells with the same row and column are
    /// both kept.
    /// </summary>
    void AbsoluteContent()
    {
        _cells.Clear();

        foreach (var cell in _genericList.Content.Cells)
        {
            if (_cells.ContainsKey(cell.RowId))
            {
                _cells[cell.RowId].Add(cell);
            }
            else
            {
                _cells[cell.RowId] = new List<IGenericListCell> { cell };
            }
        }
    }

    #endregion

    void OnCellMouseDown(SelectedCellOnViewport cell, bool left)
    {
        // Returns when nothing was selected, but only after the edit detector has already seen the
        // click.
        var cellModel = OnCellSelected(cell, left);
        if (cellModel == null)
        {
            return;
        }

        var message = new GenericListActionMessage();
        if (left)
        {
            // Left and right clicks send different actions, each carrying the list's Rsn text, the
            // column id and the row id.
            message.SetActionLeftClick(GenericList.Rsn.ToString(), cellModel.ColumnId, cellModel.RowId);
        }
        else
        {
            message.SetActionRightClick(GenericList.Rsn.ToString(), cellModel.ColumnId, cellModel.RowId);
        }
        ProxyServer.Send(message);
    }

    CellViewModel OnCellSelected(SelectedCellOnViewport cellSelected, bool left)
    {
        CellViewModel selectedCell = null;
        if (cellSelected != null)
        {
            // RowIndex is an absolute position in the sorted row keys, and ColumnIndex matches a
            // title's display Index.
            var selectedRowId = _rowKeys[cellSelected.RowIndex];
            var selectedColumnId = Titles.FirstOrDefault(t => t.Index == cellSelected.ColumnIndex).Id;
            var selectedRow = _viewportRowList.FirstOrDefault(r => r.RowId == selectedRowId);
            if (selectedRow != null && selectedRow.Cells != null)
            {
                selectedCell = selectedRow.Cells.FirstOrDefault(c => c.ColumnId == selectedColumnId) as CellViewModel;
            }


            // An empty cell in a visible row gets a blank cell view model, added to that row so
            // later lookups find it until the rows are rebuilt.
            if (selectedCell == null)
            {
                selectedCell = new CellViewModel(new Mock.MockCell()
                {
                    ColumnId = selectedColumnId,
                    RowId = selectedRowId,
                    Value = string.Empty
                }, cellSelected);

                SetPropertiesCellViewModel(selectedColumnId, selectedCell);
                selectedRow.CellList.Add(selectedCell);
            }
            else
            {
                selectedCell.SelectedOnViewport = cellSelected;
            }
        }

        // A null selection also reaches the detector, so a click outside the cells can produce
        // EndEdit.
        var action = _detectorCellEdit.SelectCell(selectedCell, left);
        switch (action)
        {
            case CellEditAction.BeginEdit:
                _selectedCellViewModel = selectedCell;
                _selectedCellViewModel.EditingCellValue += CellViewModel_EditingCellValue;
                BeginEditCell?.Invoke(this, new CellSelectedEventArgs(selectedCell));
                break;

            case CellEditAction.EndEdit:
                if (_selectedCellViewModel != null)
                {
                    _selectedCellViewModel.EditingCellValue -= CellViewModel_EditingCellValue;
                }
                EndEditCell?.Invoke(this, new CellSelectedEventArgs(selectedCell));
                break;
        }
        return selectedCell;
    }

    void OnPageItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        lock (_lockPageItemChange)
        {
            // Only position changes matter here; they re-announce the model size limits.
            if (e.PropertyName == nameof(Dom.PageItem.Position))
            {
                OnPropertyChanged(nameof(MaxModelHeight));
                OnPropertyChanged(nameof(MaxModelWidth));
            }
        }
    }

    private void CellViewModel_EditingCellValue(object sender, EditingCellValueEventArgs e)
    {
        if (_detectorCellEdit != null)
        {
            _detectorCellEdit.IsEdit = false;
        }
        var selectedCell = sender as CellViewModel;
        // One-shot handler: it unsubscribes itself, clears the detector's edit flag, then sends
        // the new value.
        selectedCell.EditingCellValue -= CellViewModel_EditingCellValue;

        var message = new GenericListActionMessage();
        message.SetActionValue(GenericList.Rsn.ToString(), selectedCell.ColumnId, selectedCell.RowId, e.NextValue);
        ProxyServer.Send(message);
    }

    /// <summary>
    /// Clamps to the range idxStart through count - 1, with the upper bound winning: value 12,
    /// start 5, count 10 gives 9; value 3, start 5 gives 5.
    /// </summary>
    int GetIndexIn(int value, int idxStart, int count)
    {
        if (value < idxStart)
        {
            value = idxStart;
        }

        if (value >= count)
        {
            value = count - 1;
        }
        return value;
    }

    void SetPropertiesCellViewModel(int columnId, CellViewModel cvm)
    {
        // Matches by Identifier, not display Index; with no match, the cell keeps its default
        // flags.
        var column = _genericList.Columns.FirstOrDefault(c => c.Identifier == columnId);
        if (column != null)
        {
            cvm.IsReadOnly = column.IsReadOnly;
            cvm.IsString = column.ValueType == GenericListColumnValueType.String;
        }
    }

    #region Raise

    void Raise()
    {
        // Re-announces everything that depends on size, then the row and cell counts that depend
        // on content.
        RaiseAfterSizeViewportChanged();

        OnPropertyChanged(nameof(CountRow));
        OnPropertyChanged(nameof(CountCell));
    }

    void RaiseAfterSizeViewportChanged()
    {
        OnPropertyChanged(nameof(MaxModelWidth));
        OnPropertyChanged(nameof(MaxModelHeight));

        OnPropertyChanged(nameof(ScrollableWidth));
        OnPropertyChanged(nameof(ScrollableHeight));

        OnPropertyChanged(nameof(CountColumnViewport));
        OnPropertyChanged(nameof(CountRowViewport));
        OnPropertyChanged(nameof(RowArrayByViewport));
        OnPropertyChanged(nameof(TitlesViewport));
    }

    #endregion
}
