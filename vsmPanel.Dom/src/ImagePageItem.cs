/*
 * A page item showing an image. Express attributes set its attachment, stretch mode, z-order,
 * border thickness, DPI adjustment and image file name, and an Image container is parsed into a
 * RawResource. Unlike other page items, its z-index depends only on ZOrder, not on the express
 * order. The ZOrder setter also raises a change for ZIndex, so anything bound to ZIndex sees the
 * new value.
 */
using vsmPanel.Data;
using vsmPanel.Transport;

namespace vsmPanel.Dom;

public class ImagePageItem : PageItem
{
    private ulong _attached;
    
    private int _stretchMode;

    private int _zOrder;
    
    private int _borderThickness;

    private bool _dpiAdjustment;
    
    private RawResource _imageResource;

    private string _imageFile;

    protected internal ImagePageItem(DomObjectFactory factory, Panel panel) : base(factory, panel)
    {
    }
    
    public override int ZIndex
    {
        get
        {
            // Example: ZOrder -1 gives int.MinValue, the lowest possible value, and 1 gives
            // int.MaxValue, the highest. A ZOrder of 0, or any value outside -1..1, gives -1, so
            // all such images share the same z-index.
            return ZOrder switch
            {
                -1 => int.MinValue,
                0 => -1,
                1 => int.MaxValue,
                _ => -1
            };
        }
    }

    public override int ExpressOrder
    {
        get => base.ExpressOrder;
        protected set => SetExpressOrder(value, false);
    }

    public ulong Attached
    {
        get => _attached;
        private set => SetProperty(ref _attached, value);
    }

    public int StretchMode
    {
        get => _stretchMode;
        private set => SetProperty(ref _stretchMode, value);
    }

    public int ZOrder
    {
        get => _zOrder;
        private set
        {
            // SetProperty returns false when the value is unchanged, so ZIndex is announced only
            // when ZOrder really changes.
            if (SetProperty(ref _zOrder, value))
            {
                OnPropertyChanged(nameof(ZIndex));
            }
        }
    }

    public int BorderThickness
    {
        get => _borderThickness;
        private set
        {
            SetProperty(ref _borderThickness, value);
        }
    }

    public bool DpiAdjustment
    {
        get => _dpiAdjustment;
        private set => SetProperty(ref _dpiAdjustment, value);
    }

    public RawResource ImageResource
    {
        get => _imageResource;
        private set => SetProperty(ref _imageResource, value);
    }

    public string ImageFile
    {
        get => _imageFile;
        private set => SetProperty(ref _imageFile, value);
    }

    protected override bool ReadExpressAttribute(ExpressNode node, DomReadingContext context)
    {
        switch (node.Id)
        {
            case EExpress.eeExpress_Attached:
                Attached = node.GetValue<ulong>();
                break;
            case EExpress.eeExpress_StretchMode:
                StretchMode = node.GetValue<int>();
                break;
            case EExpress.eeExpress_ZOrder:
                ZOrder = node.GetValue<int>();
                break;
            // As an attribute, eeExpress_Image carries a file name. As a container, the same id
            // carries resource data (see ReadExpressContainer), so both properties can be set.
            case EExpress.eeExpress_Image:
                ImageFile = node.GetValue<string>();
                break;
            case EExpress.eeExpress_BorderThickness:
                BorderThickness = node.GetValue<int>();
                break;
            case EExpress.eeExpress_DpiAdjustment:
                DpiAdjustment = node.GetValue<bool>();
                break;
            default:
                return base.ReadExpressAttribute(node, context);
        }

        return true;
    }

    protected override bool ReadExpressContainer(ExpressNode node, DomReadingContext context)
    {
        switch (node.Id)
        {
            case EExpress.eeExpress_Image:
                var imageResource = new RawResource();
                imageResource.ReadExpress(node, context.RefreshableCollector);
                ImageResource = imageResource;
                break;
            default:
                return base.ReadExpressContainer(node, context);
        }

        return true;
    }
}
