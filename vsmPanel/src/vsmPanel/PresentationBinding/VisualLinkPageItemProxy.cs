/*
 * Proxy for the visual link page item that only forwards its constructor.
 */
using vsmPanel.Dom;

namespace vsmPanel.PresentationBinding
{
    public class VisualLinkPageItemProxy : VisualLinkPageItem
    {
        internal VisualLinkPageItemProxy(ProxyFactory factory, PanelProxy panel) :
            base(factory, panel)
        {
        }
    }
}
