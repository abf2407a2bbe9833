/*
 * Bindable cell keyed by row and column identifiers; Value has no setter, so edits go through
 * RequestEditValue instead.
 */
namespace vsmPanel.Presentation.Controls.GenericList.ViewModel
{
    public interface ICellViewModel : IColoredItemViewModel
    {
        SelectedCellOnViewport SelectedOnViewport { get; set; }
        int RowId { get; }
        int ColumnId { get; }
        bool IsReadOnly { get; }
        bool IsString { get; }

        string Value { get; }

        void RequestEditValue(string nextValue);
    }
}
