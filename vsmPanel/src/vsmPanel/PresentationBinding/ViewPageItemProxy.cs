/*
 * Proxy for the view page item that only forwards its constructor.
 */
using vsmPanel.Dom;

namespace vsmPanel.PresentationBinding
{
    public class ViewPageItemProxy : ViewPageItem
    {
        internal ViewPageItemProxy(ProxyFactory factory, PanelProxy panel) :
            base(factory, panel)
        {
        }
    }
}
