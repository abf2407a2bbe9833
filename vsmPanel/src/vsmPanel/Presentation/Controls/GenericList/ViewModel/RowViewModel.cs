/*
 * One table row: its row id and a mutable CellList that starts empty, while Cells returns a new
 * array copied from that list on every read.
 */
using System.Collections.Generic;
using System.Linq;
using vsmPanel.Presentation.Controls.GenericList.ViewModel;

namespace vsmPanel.Presentation.Controls.GenericList.ViewModel;

public class RowViewModel : IRowViewModel 
{
    public RowViewModel()
    {
        CellList = new List<CellViewModel>();
    }

    #region INote Members

    public int RowId { get; set; }

    #endregion

    #region IRowViewModel Members

    public ICellViewModel[] Cells
    {
        get
        {
            return CellList.ToArray();
        }
    }

    #endregion

    public List<CellViewModel> CellList { get; set; }
}
