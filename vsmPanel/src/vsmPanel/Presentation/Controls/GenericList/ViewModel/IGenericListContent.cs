/*
 * Pairs a content action type with the array of cells it covers.
 */
using System;
using vsmPanel.Dom;

namespace vsmPanel.Presentation.Controls.GenericList.ViewModel
{
    public interface IGenericListContent
    {
        GenericListContentAction Type { get; }
        IGenericListCell[] Cells { get; }
    }
}
