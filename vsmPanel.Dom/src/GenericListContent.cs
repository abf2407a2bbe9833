/*
 * Holds the rows of one generic list and applies content messages to them. ReadExpress reads an
 * action, which is Absolute when missing, and a cell container. It then replaces, inserts, updates
 * or removes cells. Each container element names a row identifier and a column identifier, and
 * elements with either one missing (-1) are skipped. Rows are kept both in an observable list for
 * display and in a dictionary for lookup by identifier, so every add or remove must change both.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using vsmPanel.Transport;

namespace vsmPanel.Dom;

public sealed class GenericListContent
{
    private readonly GenericListPageItem _parent;
    
    private readonly ObservableCollection<GenericListRow> _rows = new();

    /// <summary>
    /// Index from row identifier to row. On a miss, TryGetRow falls back to scanning _rows and
    /// stores what it finds here.
    /// </summary>
    private readonly Dictionary<long, GenericListRow> _cache = new();
    
    internal GenericListContent(GenericListPageItem parent)
    {
        _parent = parent;
    }

    public IReadOnlyList<GenericListRow> Rows => _rows;
    
    internal void ReadExpress(ExpressNode content)
    {
        var action = GetContentTypeOrDefault(content[EExpress.eeExpress_GenericListContentAction]);
        var container = content[EExpress.eeExpress_GenericListCells];
        // Without a cell container nothing changes, even for Absolute, so the existing rows stay.
        if (container is not { IsContainer: true }) return;
        // Action values other than these four fall through, and nothing is changed.
        switch (action)
        {
            case GenericListContentAction.Absolute:
                // Absolute clears every row first, so afterwards the list holds exactly the rows
                // named in the container.
                Discard();
                InsertCells(container);
                break;
            case GenericListContentAction.Insert:
                InsertCells(container);
                break;
            case GenericListContentAction.Update:
                UpdateCells(container);
                break;
            case GenericListContentAction.Remove:
                RemoveCells(container);
                break;
        }
    }
    
    internal void Discard()
    {
        _cache.Clear();
        _rows.Clear();
    }

    private void RemoveCells(ExpressNode container)
    {
        foreach (var element in container)
        {
            var rowIdentifier = element[EExpress.eeExpress_Row].GetValueAsLong(-1);
            // Removal needs only the row identifier; the column is not read. An identifier that
            // matches no row is ignored.
            if (rowIdentifier == -1) continue;
            var size = _rows.Count;
            for (var index = 0; index < size; ++index)
            {
                if (_rows[index].Identifier != rowIdentifier) continue;
                _rows.RemoveAt(index);
                _cache.Remove(rowIdentifier);
                // Stops at the first match. GetOrAddRow adds only identifiers that are missing, so
                // there is never a second match, and stopping also avoids indexing past the
                // shortened list.
                break;
            }
        }
    }
    
    private void UpdateCells(ExpressNode container)
    {
        GenericListRow row = null;
        foreach (var element in container)
        {
            var columnIdentifier = element[EExpress.eeExpress_Column].GetValueAsLong(-1);
            var rowIdentifier = element[EExpress.eeExpress_Row].GetValueAsLong(-1);
            // Updates never create rows: cells addressed to an unknown row are dropped, unlike in
            // InsertCells.
            if (columnIdentifier == -1 || rowIdentifier == -1 || !TryGetRow(rowIdentifier, out row)) continue;
            row.UpdateCellFromExpressNode(columnIdentifier, element);
        }
    }
    
    private void InsertCells(ExpressNode container)
    {
        foreach (var element in container)
        {
            var columnIdentifier = element[EExpress.eeExpress_Column].GetValueAsLong(-1);
            var rowIdentifier = element[EExpress.eeExpress_Row].GetValueAsLong(-1);
            if (columnIdentifier == -1 || rowIdentifier == -1) continue;
            // Several elements that name the same row reuse that row, so one row collects cells
            // for many columns from a single container.
            var row = GetOrAddRow(rowIdentifier);
            row.UpdateCellFromExpressNode(columnIdentifier, element);
        }
    }

    private bool TryGetRow(long identifier, out GenericListRow row)
    {
        if (_cache.TryGetValue(identifier, out row))
        {
            return true;
        }

        var size = _rows.Count;
        for (var index = 0; index < size; ++index)
        {
            row = _rows[index];
            if (row.Identifier != identifier) continue;
            _cache[identifier] = row;
            return true;
        }

        row = null;
        return false;
    }

    private GenericListRow GetOrAddRow(long identifier)
    {
        GenericListRow row = null;
        if (TryGetRow(identifier, out row))
        {
            return row;
        }
        
        // The row's cells are fixed from _parent.Columns at this moment, so a column added later
        // has no cell in this row.
        _rows.Add(row = new GenericListRow(identifier, _parent.Columns));
        _cache[identifier] = row;
        return row;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static GenericListContentAction GetContentTypeOrDefault(ExpressNode value, 
        GenericListContentAction @default = GenericListContentAction.Absolute)
    {
        // A missing node gives the default, Absolute. A node without a readable value yields -1,
        // which is cast to the enum as it is.
        return value == null ? @default : (GenericListContentAction)(int)value.GetValueAsLong(-1);
    }
}
