/*
 * A page item that shows a generic list. It keeps the list's columns and row height itself and
 * hands content containers to its GenericListContent. Attribute and container nodes it does not
 * handle go on to PageItem; for the ones it handles it returns true. Each Columns container
 * synchronises the column list: known identifiers are updated in place, new ones are appended, and
 * any column the container does not name is removed. Its z-index lies in the band given by
 * GetSmartPageItemZIndex.
 */
using System.Collections.ObjectModel;
using vsmPanel.Transport;

namespace vsmPanel.Dom;

public class GenericListPageItem : PageItem
{
    private readonly GenericListContent _content;
    
    private double? _rowHeight;

    private readonly ObservableCollection<GenericListColumn> _columns = new();
    
    protected internal GenericListPageItem(DomObjectFactory factory, Panel panel) : base(factory, panel)
    {
        // The content keeps a reference to this item so it can read Columns when it creates new
        // rows.
        _content = new GenericListContent(this);
    }

    public override int ZIndex => GetSmartPageItemZIndex(this);

    public double? RowHeight
    {
        get => _rowHeight;
        private set => SetProperty(ref _rowHeight, value);
    }

    public IReadOnlyList<GenericListColumn> Columns => _columns;

    public GenericListContent Content => _content;
    
    protected override bool ReadExpressAttribute(ExpressNode node, DomReadingContext context)
    {
        if (node.Id != EExpress.eeExpress_RowHeight)
        {
            return base.ReadExpressAttribute(node, context);
        }
        
        // Integer, long and double nodes are all converted to double. A node of any other type
        // clears RowHeight to null.
        switch (node.Type)
        {
            case EExpress.eeExpressType_Integer:
                RowHeight = node.GetValue<int>(0);
                break;
            case EExpress.eeExpressType_Long:
                RowHeight = node.GetValue<long>(0L);
                break;
            case EExpress.eeExpressType_Double:
                RowHeight = node.GetValue<double>(0d);
                break;
            default:
                RowHeight = null;
                break;
        }

        return true;
    }

    protected override bool ReadExpressContainer(ExpressNode node, DomReadingContext context)
    {
        switch (node.Id)
        {
            case EExpress.eeExpress_Columns:
                ReadColumns(node);
                break;
            case EExpress.eeExpress_GenericListContent:
                _content.ReadExpress(node);
                break;
            default:
                return base.ReadExpressContainer(node, context);
        }

        return true;
    }

    private void ReadColumns(ExpressNode container)
    {
        // Starts with every current identifier. Each identifier the container names is struck out,
        // so whatever is left after the loop belongs to columns that must be deleted.
        var identifiers = new HashSet<long>(_columns.Select(element => element.Identifier));
        foreach (var element in container)
        {
            var identifier = element[EExpress.eeExpress_Column].GetValueAsLong(-1);
            if (identifier == -1) continue;
            identifiers.Remove(identifier);
            if (TryGetColumn(identifier, out var column))
            {
                column.ReadExpress(element);
                continue;
            }

            // Appending a column adds no cell to existing rows, because each row builds its cells
            // once when it is created.
            _columns.Add(new GenericListColumn(element));
        }

        foreach (var identifier in identifiers)
        {
            // Identifiers in _columns are unique, because a repeated identifier in one container
            // is found by TryGetColumn and updated instead of added. One removal per leftover
            // identifier is therefore enough.
            var size = _columns.Count;
            for (var index = 0; index < size; ++index)
            {
                if (_columns[index].Identifier != identifier) continue;
                _columns.RemoveAt(index);
                break;
            }
        }
    }

    private bool TryGetColumn(long identifier, out GenericListColumn result)
    {
        var size = _columns.Count;
        for (var index = 0; index < size; ++index)
        {
            result = _columns[index];
            if (result.Identifier == identifier)
            {
                return true;
            }
        }

        result = null;
        return false;
    }
}
