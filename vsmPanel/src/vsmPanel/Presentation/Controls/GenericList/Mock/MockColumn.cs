/*
 * Mock column with identifier, display index, title, read-only flag and value type, which starts
 * as String.
 */
using System.Windows;
using vsmPanel.Dom;
using vsmPanel.Presentation.Controls.GenericList.ViewModel;

namespace vsmPanel.Presentation.Controls.GenericList.Mock;

public class MockColumn : Mock, IGenericListColumn
{
    public MockColumn()
    {
        ValueType = GenericListColumnValueType.String;
    }

    public int Identifier { get; set; }
    public int Index { get; set; }
    public string Title { get; set; }
    public bool IsReadOnly { get; set; }
    public GenericListColumnValueType ValueType { get; set; }

    /// <summary>
    /// Width is fixed at 80, so viewport and extent sums grow by 80 for each column.
    /// </summary>
    public double Width => 80;
}
