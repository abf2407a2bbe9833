/*
 * Wraps a list cell model for display, copying its optional colours into brushes and exposing its
 * row and column ids. Editing goes through RequestEditValue, which raises EditingCellValue with
 * the current and proposed text. Equals treats two cells as the same when their row and column ids
 * match.
 */
using System;
using vsmPanel.Lib.Annotations;
using vsmPanel.Lib.Drawing;

namespace vsmPanel.Presentation.Controls.GenericList.ViewModel
{
    public class CellViewModel : ColoredItemViewModel, ICellViewModel
    {
        public CellViewModel([NotNull] IGenericListCell cellModel) : this(cellModel, null)
        {
        }

        public CellViewModel([NotNull] IGenericListCell cellModel, SelectedCellOnViewport cellView)
        {
            Model = cellModel;
            SelectedOnViewport = cellView;

            // A missing model colour clears the brush instead of keeping the white or black
            // default set by the base constructor.
            if (cellModel.Background != null)
                BackgroundColor = cellModel.Background.Value;
            else
                Background = null;

            if (cellModel.Foreground != null)
                ForegroundColor = cellModel.Foreground.Value;
            else
                Foreground = null;
        }



        public IGenericListCell Model { get; private set; }

        public SelectedCellOnViewport SelectedOnViewport { get; set; }

        public int RowId => Model.RowId;
        public int ColumnId => Model.ColumnId;
        public string Value { get; set; }

        public bool IsReadOnly { get; set; }

        public bool IsString { get; set; }

        public event EventHandler<EditingCellValueEventArgs> EditingCellValue;

        /// <summary>
        /// Value itself is not changed here; handlers receive the old and the new text.
        /// </summary>
        public void RequestEditValue(string nextValue)
        {
            EditingCellValue?.Invoke(this, new EditingCellValueEventArgs(Value, nextValue));

        }

        public bool Equals(ICellViewModel other)
        {
            if (other == null)
            {
                return false;
            }

            if (ColumnId == other.ColumnId && RowId == other.RowId)
                return true;
            return false;

        }
    }
}
