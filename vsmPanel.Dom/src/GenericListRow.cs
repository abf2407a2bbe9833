/*
 * One row of a generic list, holding one cell for each column known when the row was created,
 * keyed by column identifier. The indexer returns null for a column with no cell, and updates
 * addressed to such a column are dropped without error.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using vsmPanel.Transport;

namespace vsmPanel.Dom;

public sealed class GenericListRow : ObservableObject
{
    private readonly IReadOnlyDictionary<long, GenericListCell> _cells;

    internal GenericListRow(long identifier, IReadOnlyList<GenericListColumn> columns)
    {
        Identifier = identifier;
        _cells = columns.ToDictionary(column => column.Identifier, column => new GenericListCell(column, this));
    }

    public long Identifier { get; }

    public GenericListCell this[long identifier]
    {
        get
        {
            return _cells.TryGetValue(identifier, out var cell) ? cell : null;
        }
    }

    internal void UpdateCellFromExpressNode(long identifier, ExpressNode node)
    {
        if (_cells.TryGetValue(identifier, out var cell))
        {
            cell.ReadExpress(node);
        }
    }
}
