/*
 * Base class for page items on a panel. It reads common express attributes (text colour, style,
 * text, alignment, type, scope and persistence) into observable properties and passes unknown ones
 * to PanelElement. Subclasses override ReadExpressAttribute and fall back to this method, so a
 * subclass's own handling wins for any id they share. The z-index is derived from the express
 * order and falls in one of two bands: near int.MinValue by default, or above 0x3FFFFFFF for items
 * that use GetSmartPageItemZIndex.
 */
using vsmPanel.Lib.Drawing;
using vsmPanel.Transport;

namespace vsmPanel.Dom;

public class PageItem : PanelElement
{
    private ColorArgb _textColor;
    
    private uint _alignment;
    
    private string _styleString;
    
    private string _text;
    
    private uint _type;
    
    private int _scope;
    
    private bool _isPersistent;
    
    protected internal PageItem(DomObjectFactory factory, Panel panel) : base(factory, panel)
    {
    }

    public ColorArgb TextColor
    {
        get => _textColor;
        private set => SetProperty(ref _textColor, value);
    }
    
    public uint Alignment
    {
        get => _alignment;
        private set => SetProperty(ref _alignment, value);
    }
    
    public string StyleString
    {
        get => _styleString;
        private set => SetProperty(ref _styleString, value);
    }
    
    public string Text
    {
        get => _text;
        private set => SetProperty(ref _text, value);
    }

    public uint Type
    {
        get => _type;
        private set => SetProperty(ref _type, value);
    }
    
    public int Scope 
    {
        get => _scope;
        private set => SetProperty(ref _scope, value);
    }
    
    public bool IsPersistent 
    {
        get => _isPersistent;
        private set => SetProperty(ref _isPersistent, value);
    }
    
    /// <summary>
    /// Example: ExpressOrder 5 gives int.MinValue + 5, so plain items stack by order at the bottom
    /// of the int range.
    /// </summary>
    public override int ZIndex => int.MinValue + ExpressOrder;

    protected override bool ReadExpressAttribute(ExpressNode node, DomReadingContext context)
    {
        switch (node.Id)
        {
            case EExpress.eeExpress_ColorText:
                TextColor = node.GetValue<ColorArgb>();
                break;
            case EExpress.eeExpress_Style:
                StyleString = node.GetValue<string>();
                break;
            case EExpress.eeExpress_Text:
                Text = node.GetValue<string>();
                break;
            case EExpress.eeExpress_Alignment:
                Alignment = node.GetValue<uint>();
                break;
            case EExpress.eeExpress_Type:
                Type = node.GetValue<uint>();
                break;
            case EExpress.eeExpress_Scope:
                // Scope arrives as an unsigned value and is cast to int, so values above
                // int.MaxValue become negative.
                Scope = (int)node.GetValue<uint>();
                break;
            case EExpress.eeExpress_Persistent:
                IsPersistent = node.GetValue<bool>();
                break;
            default:
                return base.ReadExpressAttribute(node, context);
        }

        return true;
    }
    
    /// <summary>
    /// Example: ExpressOrder 5 gives 0x3FFFFFFF + 5 = 1073741828, far above plain items.
    /// GenericListPageItem and ImageMapPageItem use this band.
    /// </summary>
    public static int GetSmartPageItemZIndex(PageItem pageItem) => 0x3FFFFFFF + pageItem.ExpressOrder;
}
