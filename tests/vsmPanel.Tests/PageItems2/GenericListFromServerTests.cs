/*
 * Feeds a panel frame that holds a generic-list page item through two reads, an absolute content
 * followed by an update, and checks what DomGenericList then exposes. Frame nests its children
 * under panel 0x100, then the page-items container, then the list item at ListRsn. Column, Content
 * and Cell build containers tagged with numeric EExpress values, used as given.
 */
using vsmPanel.Dom;
using vsmPanel.Presentation.Controls.GenericList;
using vsmPanel.Tests.Dom;
using vsmPanel.Transport;
using Xunit;
using static vsmPanel.Tests.Dom.Express;

namespace vsmPanel.Tests.PageItems2;

/// <summary>
/// The generic list's proxy hands DomGenericList to GenericListViewModel.UpdateGenericList after
/// every read; the view model itself needs WPF brushes, so the test stops at what it is handed.
/// </summary>
public class GenericListFromServerTests
{
    private const ulong ListRsn = 0x700;

    private static byte[] Frame(params byte[][] children) =>
        Container(EExpress.eeExpress_Panel, 0x100,
            Container(EExpress.PMD_PAGEITEMS, Container(EExpress.eeExpress_PageItem_GenericList, ListRsn, children)));

    private static byte[] Column(int id, int index, string title, bool readOnly, int type) =>
        Container((EExpress)8633, Int((EExpress)8633, id), Int((EExpress)8450, index), Str((EExpress)8470, title),
            Bool((EExpress)16395, readOnly), Int((EExpress)8449, type));

    /// <summary>
    /// The action integer comes first, followed by a container of cells.
    /// </summary>
    private static byte[] Content(GenericListContentAction action, params byte[][] cells) =>
        Container((EExpress)8637, Int((EExpress)8636, (int)action), Container((EExpress)8635, cells));

    /// <summary>
    /// Column id and row id come first, followed by the cell's value element.
    /// </summary>
    private static byte[] Cell(int column, int row, byte[] value) =>
        Container((EExpress)8635, Int((EExpress)8633, column), Int((EExpress)8634, row), value);

    [Fact]
    public void ServerColumnsAndRowsReachTheListViewModelInputAsOneAbsoluteContent()
    {
        var panel = new TestDomFactory().CreatePanel(1, 7);
        // The 8523 attribute is expected to surface as a RowHeight of 24.
        panel.ReadExpress(Tree(Frame(
            Int((EExpress)8523, 24),
            Container((EExpress)8545, Column(1, 0, "Signal", false, 1), Column(2, 1, "State", true, 0)),
            Content(GenericListContentAction.Absolute,
                Cell(1, 10, Str(EExpress.Text, "tx 1")), Cell(2, 10, Int(EExpress.Icon, 5)),
                Cell(1, 11, Str(EExpress.Text, "tx 2"))))).Single(), TestDomFactory.Context());
        // An update names only the changed cell; the list handed on still holds every row.
        panel.ReadExpress(Tree(Frame(Content(GenericListContentAction.Update, Cell(1, 11, Str(EExpress.Text, "rx 2"))))).Single(),
            TestDomFactory.Context());

        // The wrapper is built only after both reads, so it reflects the merged content.
        var list = new DomGenericList((GenericListPageItem)panel.PageItems[ListRsn]);

        Assert.Equal(ListRsn, list.Rsn);
        Assert.Equal(24d, list.RowHeight);
        Assert.Equal(new[] { (1, 0, "Signal", false, GenericListColumnValueType.String), (2, 1, "State", true, GenericListColumnValueType.ImageId) },
            list.Columns.Select(c => (c.Identifier, c.Index, c.Title, c.IsReadOnly, c.ValueType)));
        // The content type stays Absolute even though the last read was an Update.
        Assert.Equal(GenericListContentAction.Absolute, list.Content.Type);
        // The icon value 5 arrives as the string "5". Row 11 gets a column-2 entry with a null
        // value even though no cell named it.
        Assert.Equal(new[] { (10, 1, "tx 1"), (10, 2, "5"), (11, 1, "rx 2"), (11, 2, null) },
            list.Content.Cells.Select(c => (c.RowId, c.ColumnId, c.Value)));
    }
}
