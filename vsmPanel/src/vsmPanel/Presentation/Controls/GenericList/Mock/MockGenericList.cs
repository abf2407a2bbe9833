/*
 * Builds synthetic columns and content for a generic list so the list can be exercised without
 * real data. GenerateColumns clears and refills the column set and fixes Rsn and RowHeight; each
 * generator then creates a fresh MockContent and fills it with a pattern, and some also tag it
 * with an action type. The Update, Insert and Remove generators keep the existing columns and
 * replace only content. The color setters work on columns and cells that already exist, so a
 * generator must run before them.
 */
namespace vsmPanel.Presentation.Controls.GenericList.Mock;
#pragma warning disable CS8618
using System.Collections.Generic;
using System.Linq;
using vsmPanel.Dom;
using vsmPanel.Lib.Drawing;
using vsmPanel.Presentation.Controls.GenericList.ViewModel;

public class MockGenericList : Mock, IGenericList, IGenericListColoredItem {
    /// <summary>
    /// Opaque (A = 255) primary colors used by the color-setting helpers.
    /// </summary>
    public static ColorArgb Red = new() { A = 255, R = 255, G = 0, B = 0 },
        Green = new() { A = 255, R = 0, G = 255, B = 0 },
        Blue = new() { A = 255, R = 0, G = 0, B = 255 };

    /// <summary>
    /// Titles are PrefixIdx + Index + Delim + Identifier; with 10 reversed columns, loop position 0
    /// gets index 9 and identifier 0, giving "indx-9;0".
    /// </summary>
    public const string PrefixIdx = "indx-",
        Delim = ";";

    public const int MaxDebugCountRow = 100000;

    private readonly List<MockColumn> _columns;
    /// <summary>
    /// Fixed sizes for the parameterless generators; the cell color helpers use _countColumn - 1 to
    /// reach the last column.
    /// </summary>
    private readonly int _countColumn = 10,
        _countRow = 15;

    /// <summary>
    /// Incremented before each GenerateDebug_Update call uses it, so successive calls pass the tags
    /// "1", "2", "3" and so on.
    /// </summary>
    private int _v;

    public MockGenericList() {
        _columns = new List<MockColumn>();
    }

    public ulong Rsn { get; private set; }

    public double RowHeight { get; set; }

    public IGenericListColumn[] Columns {
        get {
            // Returns a new array on each read, so later changes to the list do not resize an
            // array already handed out.
            return _columns.ToArray();
        }
    }

    public IGenericListContent Content => MockContent;

    public MockContent MockContent { get; private set; }

    public void GenerateDebug_Max() {
        // With setColor true, every column also gets a green background and a blue foreground.
        Background = Red;
        Foreground = Green;
        GenerateDebug(30, MaxDebugCountRow, 64, true);
    }

    public void GenerateDebug(bool setColor = false) {
        // Defaults are row height 30, 5000 rows and 64 columns.
        GenerateDebug(30, 5000, 64, setColor);
    }

    public void GenerateDebug(double heightRow, int countRow, int countColumn, bool setColor = false) {
        GenerateColumns(heightRow, countColumn, true, null, setColor);
        MockContent = new MockContent();
        MockContent.GenerateDebug(countRow, countColumn, null, 0, 0, null, setColor);
    }

    public void GenericDebug_Sparse_FistLastEmpty(double heightRow, int countRow, int countColumn) {
        // Columns at loop positions 0 and 1 are made read-only.
        GenerateColumns(heightRow, countColumn, true, null, false, new[] { 0, 1 });
        MockContent = new MockContent();
        MockContent.GenerateDebug_Sparse_FistLastEmpty(countRow, countColumn);
    }

    public void GenerateDebug_ReverseColumns_SparseRows_Diagonal(double heightRow,
        int countRow,
        int countColumn) {
        // With directOrder false, column c gets Index countColumn - 1 - c, so 4 columns get
        // indexes 3, 2, 1, 0 while identifiers stay 0 to 3.
        GenerateColumns(heightRow, countColumn, false);
        MockContent = new MockContent();
        MockContent.GenerateDebug_SparseRow_Diagonal(countRow, countColumn);
    }

    public void GenerateDebug_Absolute() {
        GenerateColumns(30, _countColumn);
        MockContent = new MockContent();
        MockContent.GenerateDebug_Sparse_FistLastEmpty(_countRow, _countColumn, "Abs");
        MockContent.Type = GenericListContentAction.Absolute;
    }

    public void GenerateDebug_Update() {
        // Columns are not rebuilt here, so the column set from an earlier generator stays in use.
        MockContent = new MockContent();
        MockContent.GenerateDebug_Sparse_FistLastEmpty(_countRow, _countColumn, (++_v).ToString());
        MockContent.Type = GenericListContentAction.Update;
    }

    public void GenerateDebug_Insert() {
        MockContent = new MockContent();
        MockContent.GenerateDebug_Sparse_FistLastOnly(_countRow, _countColumn, "Ins");
        MockContent.Type = GenericListContentAction.Insert;
    }

    public void GenerateDebug_Remove() {
        MockContent = new MockContent();
        MockContent.GenerateDebug_Sparse_FistLastOnly(_countRow, _countColumn, "Rem");
        MockContent.Type = GenericListContentAction.Remove;
    }

    public void GenerateDebug_Image() {
        // Columns with Index 0 and 1 become ImageId columns; every other column falls back to
        // String in GenerateColumns.
        var types = new Dictionary<int, GenericListColumnValueType> { { 0, GenericListColumnValueType.ImageId }, { 1, GenericListColumnValueType.ImageId } };
        GenerateColumns(30, _countColumn, true, types);
        var images = new Dictionary<int, string> { { 0, "arrow-down.png" }, { 1, "arrow-up.png" } };
        MockContent = new MockContent();
        MockContent.GenerateDebug(_countRow, _countColumn, null, 0, 0, images);
    }

    public void GenerateDebug_SetListBackround() {
        Background = Red;
    }

    public void GenerateDebug_SetColumnBackround() {
        // First and Last throw when no columns have been generated yet.
        _columns.First().Background = Green;
        _columns.Last().Background = Green;
    }

    public void GenerateDebug_SetCellBackround() {
        // Targets row 1 in the first and last column ids; First throws when MockContent has no
        // such cell, and MockContent must already be set.
        MockContent.Cells.First(c => c.RowId == 1 && c.ColumnId == 0).Background = Blue;
        MockContent.Cells.First(c => c.RowId == 1 && c.ColumnId == _countColumn - 1).Background = Blue;
    }

    public void GenerateDebug_SetListForeground() {
        Foreground = Green;
    }

    public void GenerateDebug_SetColumnForeround() {
        _columns.First().Foreground = Blue;
        _columns.Last().Foreground = Blue;
    }

    public void GenerateDebug_SetCellForeround() {
        MockContent.Cells.First(c => c.RowId == 1 && c.ColumnId == 0).Foreground = Red;
        MockContent.Cells.First(c => c.RowId == 1 && c.ColumnId == _countColumn - 1).Foreground = Red;
    }

    private void GenerateColumns(double heightRow,
        int countColumn,
        bool directOrder = true,
        Dictionary<int, GenericListColumnValueType> columnType = null,
        bool setColor = false,
        IEnumerable<int> isReadOnlyIndexes = null) {
        // Clearing first makes each call replace the column set rather than append to it.
        _columns.Clear();
        // Rsn is set to 1000 every time columns are generated.
        Rsn = 1000;
        RowHeight = heightRow;
        for (var c = 0; c < countColumn; c++) {
            var column = new MockColumn {
                Index = directOrder ? c : countColumn - 1 - c,
                Identifier = c
            };
            column.Title = PrefixIdx + column.Index + Delim + column.Identifier;
            // The type lookup is keyed by Index, so in reversed order it follows the index, not
            // the loop position or identifier.
            column.ValueType = columnType?.ContainsKey(column.Index) == true
                ? columnType[column.Index]
                : GenericListColumnValueType.String;
            // The read-only check uses loop position c, unlike the type lookup; a read-only column
            // at position 0 in direct order gets the title "indx-0;0;read".
            column.IsReadOnly = isReadOnlyIndexes?.Contains(c) ?? false;
            if (column.IsReadOnly)
                column.Title += $"{Delim}read";
            if (setColor) {
                column.Background = Green;
                column.Foreground = Blue;
            }

            _columns.Add(column);
        }
    }
}
