/*
 * Wraps a list column model for display, mapping its optional colours to brushes the same way
 * CellViewModel does and exposing id, index, width, title and value-type flags.
 */
using vsmPanel.Lib.Annotations;
using vsmPanel.Dom;

namespace vsmPanel.Presentation.Controls.GenericList.ViewModel
{
    public class ColumnViewModel : ColoredItemViewModel, IColumnViewModel
    {
        public ColumnViewModel([NotNull] IGenericListColumn columnModel)
        {
            ColumnModel = columnModel;

            if (columnModel.Background != null)
                BackgroundColor = columnModel.Background.Value;
            else
                Background = null;

            if (columnModel.Foreground != null)
                ForegroundColor = columnModel.Foreground.Value;
            else
                Foreground = null;
        }

        public IGenericListColumn ColumnModel { get; }


        /// <summary>
        /// The fallbacks in these getters (-1, 80, "NoTitle", read-only) are used only when
        /// ColumnModel is null.
        /// </summary>
        public int Id => ColumnModel?.Identifier ?? -1;


        public int Index => ColumnModel?.Index ?? -1;

        public double Width => ColumnModel?.Width ?? 80;

        public string Title => ColumnModel != null ? ColumnModel.Title : "NoTitle";

        public bool IsReadOnly => ColumnModel?.IsReadOnly ?? true;

        /// <summary>
        /// Both flags are false when the column is null or has another value type.
        /// </summary>
        public bool IsImage => ColumnModel?.ValueType == GenericListColumnValueType.ImageId;

        public bool IsString => ColumnModel?.ValueType == GenericListColumnValueType.String;
    }
}
