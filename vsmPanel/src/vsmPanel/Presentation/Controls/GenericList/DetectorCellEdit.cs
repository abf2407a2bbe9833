/*
 * Turns a stream of cell selections into edit commands: SelectCell records each selected cell,
 * compares it with the previous one and flips IsEdit to match the action it returns.
 */
using vsmPanel.Presentation.Controls.GenericList.ViewModel;

namespace vsmPanel.Presentation.Controls.GenericList
{
    public class DetectorCellEdit
    {
        public CellViewModel SelectedCell { get; private set; }

        public bool IsEdit { get; set; }

        public CellEditAction SelectCell(CellViewModel cell, bool left)
        {
            var prevCell = SelectedCell;

            SelectedCell = cell;

            if (prevCell == null)
                return CellEditAction.None;

            if (IsEdit)
            {
                if (!prevCell.Equals(SelectedCell))
                {
                    IsEdit = false;
                    return CellEditAction.EndEdit;
                }
                return CellEditAction.None;
            }

            // A second left click on the same string cell begins an edit. A click that moves to
            // another cell only changes the selection.
            if (left && SelectedCell?.IsString == true && prevCell.Equals(SelectedCell))
            {
                IsEdit = true;
                return CellEditAction.BeginEdit;
            }


            return CellEditAction.None;
        }


    }
}
