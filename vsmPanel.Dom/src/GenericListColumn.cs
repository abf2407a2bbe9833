/*
 * Describes one column of a generic list, built from an express node and refreshed later by nodes
 * that carry the same column identifier. The constructor reads the identifier once, using -1 when
 * it is absent, and it never changes after that. ReadExpress copies whatever index, title,
 * read-only flag, value type and colours the node carries into observable properties. SetProperty
 * raises a change notification only when a value actually differs. Element ids that are not listed
 * are ignored, so a partial node updates only the fields it carries.
 */
using vsmPanel.Lib.Drawing;
using vsmPanel.Transport;
using CommunityToolkit.Mvvm.ComponentModel;

namespace vsmPanel.Dom;

public sealed class GenericListColumn : ObservableObject
{
    private int _index;
    
    private string _title;
    
    private bool _isReadOnly;
    
    private GenericListColumnValueType _valueType;

    private ColorArgb? _backgroundColor;

    private ColorArgb? _foregroundColor;
    
    internal GenericListColumn(ExpressNode node)
    {
        // GenericListPageItem matches columns by this value, and rows key their cells by it, so it
        // has to be fixed before any other field is read.
        Identifier = node[EExpress.eeExpress_Column].GetValueAsLong(-1);
        ReadExpress(node);
    }

    public long Identifier { get; }
    
    public int Index
    {
        get => _index;
        private set => SetProperty(ref _index, value);
    }
    
    public string Title
    {
        get => _title;
        private set => SetProperty(ref _title, value);
    }

    public bool IsReadOnly
    {
        get => _isReadOnly;
        private set => SetProperty(ref _isReadOnly, value);
    }
    
    public GenericListColumnValueType ValueType
    {
        get => _valueType;
        private set => SetProperty(ref _valueType, value);
    }

    public ColorArgb? BackgroundColor
    {
        get => _backgroundColor;
        private set => SetProperty(ref _backgroundColor, value);
    }

    public ColorArgb? ForegroundColor
    {
        get => _foregroundColor;
        private set => SetProperty(ref _foregroundColor, value);
    }
    
    /// <summary>
    /// Called once by the constructor and again by GenericListPageItem.ReadColumns for a column
    /// that already exists. Properties missing from the node keep their earlier values.
    /// </summary>
    internal void ReadExpress(ExpressNode node)
    {
        foreach (var element in node)
        {
            switch (element.Id)
            {
                case EExpress.eeExpress_Index:
                    Index = element.GetValue<int>();
                    break;
                case EExpress.eeExpress_Title:
                    Title = element.GetValue<string>();
                    break;
                case EExpress.eeExpress_ReadOnly:
                    IsReadOnly = element.GetValue<bool>();
                    break;
                case EExpress.eeExpress_Type:
                    // Only the wire value of ImageId (0) means image identifiers; any other
                    // number falls back to String.
                    ValueType = element.GetValue<int>() == (int)GenericListColumnValueType.ImageId
                        ? GenericListColumnValueType.ImageId
                        : GenericListColumnValueType.String;
                    break;
                // Both colours are nullable and stay null until some node sends them. A later node
                // can change them but cannot set them back to null.
                case EExpress.eeExpress_ColorBackground:
                    BackgroundColor = element.GetValue<ColorArgb>();
                    break;
                case EExpress.eeExpress_ColorForeground:
                    ForegroundColor = element.GetValue<ColorArgb>();
                    break;
            }
        }
    }
}
