/*
 * Cell data addressed by row and column identifiers, with a string value and optional colors.
 */
using vsmPanel.Lib.Drawing;

namespace vsmPanel.Presentation.Controls.GenericList.ViewModel
{
    public interface IGenericListCell : IGenericListColoredItem
    {
        int RowId { get; }
        int ColumnId { get; }
        string Value { get; }
    }
}
