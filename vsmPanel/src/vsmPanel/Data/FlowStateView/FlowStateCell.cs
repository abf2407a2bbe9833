/*
 * Holds one cell of the flow state grid: ids, a text value and colours.
 */
using vsmPanel.Presentation.Controls.GenericList;
using vsmPanel.Presentation.Controls.GenericList.ViewModel;
using vsmPanel.Lib.Drawing;

namespace vsmPanel.Data.FlowStateView
{
  class FlowStateCell : IGenericListCell, IGenericListColoredItem
  {
    ColorArgb? _altBackground = ColorArgb.FromRgb(0xF4,0xF4,0xF4);

    public int RowId { get; set; }
    public int ColumnId { get; set; }

    public ColorArgb? Foreground { get; set; }

    public ColorArgb? Background
    {
      get
      {
        // Even columns are always white and odd columns return the stored colour, so setting
        // Background on an even-column cell shows no change; ColumnId 3 returns the initial
        // alternate colour.
        return ((ColumnId % 2) == 0) ? ColorArgb.White : _altBackground;
      }
      set
      {
        _altBackground = value;
      }
    }

    public string Value { get; set; } = "";
  }

}
