/*
 * Mock cell placed by row id and column id with a text value, inheriting its optional colors from
 * Mock.
 */
using vsmPanel.Presentation.Controls.GenericList.ViewModel;

namespace vsmPanel.Presentation.Controls.GenericList.Mock;

public class MockCell : Mock, IGenericListCell
{
    public int RowId { get; set; }
    public int ColumnId { get; set; }
    public string Value { get; set; }
}
