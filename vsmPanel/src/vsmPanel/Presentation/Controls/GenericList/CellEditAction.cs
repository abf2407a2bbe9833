/*
 * Cell edit step marker; None, value zero, is the default.
 */
namespace vsmPanel.Presentation.Controls.GenericList
{
    public enum CellEditAction
    {
        None,
        BeginEdit,
        EndEdit
    }
}
