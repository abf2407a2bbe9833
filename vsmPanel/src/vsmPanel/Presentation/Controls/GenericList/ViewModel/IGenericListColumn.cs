/*
 * Column definition using ColorArgb colors; unlike the brush-based column view model, its content
 * kind comes from one ValueType rather than separate flags.
 */
using System;
using vsmPanel.Dom;
using vsmPanel.Lib.Drawing;

namespace vsmPanel.Presentation.Controls.GenericList.ViewModel
{
    public interface IGenericListColumn : IGenericListColoredItem
    {
        int Identifier { get; }
        int Index { get; }
        string Title { get; }
        bool IsReadOnly { get; }
        GenericListColumnValueType ValueType { get; }
        double Width { get; }
    }
}
