/*
 * A page item for an image map. The same MapIdentifier id is read in two ways. As a plain
 * attribute it sets the MapIdentifier string. As a container it is parsed into a new RawResource,
 * with the reading context's refreshable collector passed along. Every other node goes on to
 * PageItem.
 */
using vsmPanel.Data;
using vsmPanel.Transport;

namespace vsmPanel.Dom;

public class ImageMapPageItem : PageItem
{
    private string _mapIdentifier;

    private RawResource _mapResource;

    protected internal ImageMapPageItem(DomObjectFactory factory, Panel panel) : base(factory, panel)
    {
    }

    public override int ZIndex => GetSmartPageItemZIndex(this);

    public string MapIdentifier
    {
        get => _mapIdentifier;
        private set => SetProperty(ref _mapIdentifier, value);
    }

    public RawResource MapResource
    {
        get => _mapResource;
        private set => SetProperty(ref _mapResource, value);
    }

    protected override bool ReadExpressAttribute(ExpressNode node, DomReadingContext context)
    {
        switch (node.Id)
        {
            case EExpress.eeExpress_MapIdentifier:
                MapIdentifier = node.GetValue<string>();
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
            case EExpress.eeExpress_MapIdentifier:
                // A fresh resource is read completely before it is assigned. MapResource therefore
                // changes once and replaces the previous resource instead of modifying it.
                var mapResource = new RawResource();
                mapResource.ReadExpress(node, context.RefreshableCollector);
                MapResource = mapResource;
                break;
            default:
                return base.ReadExpressContainer(node, context);
        }

        return true;
    }
}
