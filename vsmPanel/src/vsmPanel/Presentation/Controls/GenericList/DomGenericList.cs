using System.Linq;
using vsmPanel.Dom;
using vsmPanel.Lib.Drawing;
using vsmPanel.Presentation.Controls.GenericList.ViewModel;

namespace vsmPanel.Presentation.Controls.GenericList
{
    /// <summary>
    /// The list view model's input taken from a generic list page item as the server last sent it.
    /// The page item has already applied the server's insert, update or remove to its rows, so all
    /// its rows are handed on as one Absolute content.
    /// </summary>
    public sealed class DomGenericList : IGenericList, IGenericListContent
    {
        /// <summary>
        /// The server sends no column width; a column takes the width ColumnViewModel gives a
        /// column without model.
        /// </summary>
        private const double ColumnWidth = 80;

        public DomGenericList(GenericListPageItem pageItem)
        {
            Rsn = pageItem.Rsn;
            RowHeight = pageItem.RowHeight ?? GenericListViewModel.DEFAULT_ROW_HEIGHT;
            Columns = pageItem.Columns.Select(column => (IGenericListColumn)new Column
            {
                Identifier = (int)column.Identifier,
                Index = column.Index,
                Title = column.Title,
                IsReadOnly = column.IsReadOnly,
                ValueType = column.ValueType,
                Foreground = column.ForegroundColor,
                Background = column.BackgroundColor,
            }).ToArray();
            // A row holds a cell for each column it was built with; each cell's colour falls back
            // to its column's.
            Cells = (from row in pageItem.Content.Rows
                     from column in pageItem.Columns
                     let cell = row[column.Identifier]
                     where cell != null
                     select (IGenericListCell)new Cell
                     {
                         RowId = (int)row.Identifier,
                         ColumnId = (int)column.Identifier,
                         Value = cell.Value?.Accept(CellText.Instance, 0),
                         Foreground = cell.ForegroundColor,
                         Background = cell.BackgroundColor,
                     }).ToArray();
        }

        public ulong Rsn { get; }
        public double RowHeight { get; }
        public IGenericListColumn[] Columns { get; }
        public IGenericListContent Content => this;
        public GenericListContentAction Type => GenericListContentAction.Absolute;
        public IGenericListCell[] Cells { get; }
        public ColorArgb? Foreground { get; set; }
        public ColorArgb? Background { get; set; }

        private sealed class Column : IGenericListColumn
        {
            public int Identifier { get; init; }
            public int Index { get; init; }
            public string Title { get; init; }
            public bool IsReadOnly { get; init; }
            public GenericListColumnValueType ValueType { get; init; }
            public double Width => ColumnWidth;
            public ColorArgb? Foreground { get; set; }
            public ColorArgb? Background { get; set; }
        }

        private sealed class Cell : IGenericListCell
        {
            public int RowId { get; init; }
            public int ColumnId { get; init; }
            public string Value { get; init; }
            public ColorArgb? Foreground { get; set; }
            public ColorArgb? Background { get; set; }
        }

        /// <summary>
        /// A text cell shows its text; an image cell names its image by the identifier sent.
        /// </summary>
        private sealed class CellText : IGenericListCellValueVisitor<int, string>
        {
            public static readonly CellText Instance = new();

            public string Visit(GenericListCellValue.ImageId value, int state) => value.Value.ToString();

            public string Visit(GenericListCellValue.String value, int state) => value.Value;
        }
    }
}
