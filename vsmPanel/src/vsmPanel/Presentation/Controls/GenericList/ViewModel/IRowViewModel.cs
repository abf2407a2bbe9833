/*
 * A row identified by RowId, holding its cell view models in an array.
 */
namespace vsmPanel.Presentation.Controls.GenericList.ViewModel
{
    public interface IRowViewModel
    {
        int RowId { get; }
        ICellViewModel[] Cells { get; }
    }
}
