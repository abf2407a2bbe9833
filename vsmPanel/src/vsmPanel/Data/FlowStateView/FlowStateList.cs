/*
 * Supplies a fixed generic list of flow states. FlowStateList defines nine read-only string
 * columns and creates one FlowState, whose constructor fills 48 rows of cells with values built
 * from the row index. The list hands out its columns and its content through the generic list
 * interfaces, and the list and each column carry optional foreground and background colors.
 * Nothing here changes the rows after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using vsmPanel.Dom;
using vsmPanel.Lib.Drawing;
using vsmPanel.Presentation.Controls.GenericList.ViewModel;

namespace vsmPanel.Data.FlowStateView
{
    internal class FlowStateList : IGenericList, IGenericListColoredItem
    {
        /// <summary>
        /// Always returns 0 in this list.
        /// </summary>
        public ulong Rsn
        {
            get
            {
                return 0;
            }
        }

        public double RowHeight { get { return 30;} }

        /// <summary>
        /// Filled once in the constructor, and the index given to each column matches its position
        /// in this list.
        /// </summary>
        private List<FlowStateListColumn> _columns = new List<FlowStateListColumn>();
        public IGenericListColumn[] Columns
        {
            // ToArray copies the list, so each read returns a new array, and changing that array
            // does not change the column set.
            get
            {
                return _columns.ToArray();
            }
        }
        public IGenericListContent Content { get; private set; }

        public ColorArgb? Foreground { get; set; }

        public ColorArgb? Background { get; set; }

        public FlowStateList()
        {
            // Column indices 0 to 8 must line up with the ColumnId values FlowState gives its
            // cells and with its column count of nine.
            _columns.Add(new FlowStateListColumn(0) { Title = "", Width = 40 });
            _columns.Add(new FlowStateListColumn(1) { Title = "Source signal name", Width = 120 });
            _columns.Add(new FlowStateListColumn(2) { Title = "Multicast IP address", Width = 120 });
            _columns.Add(new FlowStateListColumn(3) { Title = "Host IP address", Width = 100 });
            _columns.Add(new FlowStateListColumn(4) { Title = "Source interface", Width = 100 });
            _columns.Add(new FlowStateListColumn(5) { Title = "Target IP address", Width = 100 });
            _columns.Add(new FlowStateListColumn(6) { Title = "Target interface", Width = 100 });
            _columns.Add(new FlowStateListColumn(7) { Title = "Target signal name", Width = 120 });
            _columns.Add(new FlowStateListColumn(8) { Title = "Layer name", Width = 80 });
            Content = new FlowState();
        }
    }

    internal class FlowStateListColumn : IGenericListColumn, IGenericListColoredItem
    {
        /// <summary>
        /// Set only by the constructor and returned by both Identifier and Index, so the two are
        /// always equal.
        /// </summary>
        private int _index;
        public int Identifier
        {
            get { return _index; }
        }
        public int Index
        {
            get { return _index; }
        }

        public string Title { get; set; }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public GenericListColumnValueType ValueType
        {
            get { return GenericListColumnValueType.String; }
        }

        public double Width { get; set; } = 80;

        public ColorArgb? Foreground { get; set; }

        /// <summary>
        /// The background defaults to a grey of RGB 191,191,191, and the width defaults to 80,
        /// which FlowStateList overrides for each column.
        /// </summary>
        public ColorArgb? Background { get; set; } = ColorArgb.FromRgb(191,191,191);

        public FlowStateListColumn(int index)
        {
            _index = index;
        }
    }

    internal class FlowState : IGenericListContent
    {
        public GenericListContentAction Type
        {
            get
            {
                return GenericListContentAction.Absolute;
            }
        }

        public IGenericListCell[] Cells { get; private set; }

        public FlowState()
        {
            // __Cols must equal the nine columns FlowStateList adds. Each cell sits at row *
            // __Cols + column, so row 2, column 3 is at index 21.
            const int __Cols = 9;
            const int __Rows = 48;
            // The array is created as FlowStateCell[] but used as IGenericListCell[]. Because
            // arrays are covariant, storing any other cell type in it would throw
            // ArrayTypeMismatchException.
            IGenericListCell[] cells = new FlowStateCell[__Cols * __Rows];
            Cells = cells;

            for (int row = 0; row < __Rows; row++)
            {
                Cells[row * __Cols + 0] = new FlowStateCell() { RowId = row, ColumnId = 0, Value = "" };
                // Values come from the row number: for row 5, column 1 reads "tx 5" and column 7
                // reads "rx5", with no space.
                Cells[row * __Cols + 1] = new FlowStateCell() { RowId = row, ColumnId = 1, Value = "tx " + row.ToString() };
                Cells[row * __Cols + 2] = new FlowStateCell() { RowId = row, ColumnId = 2, Value = "239.1.5.".ToString() + (row+10).ToString() + ":9040"};
                Cells[row * __Cols + 3] = new FlowStateCell() { RowId = row, ColumnId = 3, Value = "172.1.5.".ToString() +(row+100).ToString() };
                Cells[row * __Cols + 4] = new FlowStateCell() { RowId = row, ColumnId = 4, Value = "src_ethernet"+row.ToString() };
                Cells[row * __Cols + 5] = new FlowStateCell() { RowId = row, ColumnId = 5, Value = "172.1.10.".ToString() + (row+10).ToString() };
                Cells[row * __Cols + 6] = new FlowStateCell() { RowId = row, ColumnId = 6, Value = "dst_ethernet" + row.ToString() };
                Cells[row * __Cols + 7] = new FlowStateCell() { RowId = row, ColumnId = 7, Value = "rx" + row.ToString() };
                Cells[row * __Cols + 8] = new FlowStateCell() { RowId = row, ColumnId = 8, Value = "test_layer"};
            }
        }
    }
}
