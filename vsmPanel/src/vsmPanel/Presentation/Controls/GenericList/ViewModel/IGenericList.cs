using System;
using vsmPanel.Lib.Drawing;

namespace vsmPanel.Presentation.Controls.GenericList.ViewModel
{
    public interface IGenericList : IGenericListColoredItem
    {
        /// <summary>
        /// Presumably a sequence number of the list.
        /// </summary>
        ulong Rsn { get; }
        double RowHeight { get; }
        /// <summary>
        /// Array of the current columns in order of appearance
        /// </summary>
        IGenericListColumn[] Columns { get; }

        /// <summary>
        /// The client content of the current update operation, which could mean adding new rows, modifying individual cells
        /// of removing rows entirely
        /// </summary>
        IGenericListContent Content { get; }
    }
}
