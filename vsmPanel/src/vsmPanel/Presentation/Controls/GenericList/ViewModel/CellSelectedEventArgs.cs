/*
 * Event data carrying the selected cell; RectCell reads its viewport position on demand and is
 * null when the cell or its viewport information is missing.
 */
using System;
using System.Windows;

namespace vsmPanel.Presentation.Controls.GenericList.ViewModel
{
    public class CellSelectedEventArgs : EventArgs
    {
        public CellSelectedEventArgs(ICellViewModel cellViewModel)
        {
            CellViewModel = cellViewModel;
        }

        public Rect? RectCell
        {
            get { return CellViewModel?.SelectedOnViewport?.PositionOnViewport; }
        }

        public ICellViewModel CellViewModel { get; }
    }
}
