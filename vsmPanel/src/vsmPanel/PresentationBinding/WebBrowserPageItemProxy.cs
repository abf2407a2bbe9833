/*
 * Proxy for the web browser page item that only forwards its constructor.
 */
using vsmPanel.Dom;

namespace vsmPanel.PresentationBinding
{
    public class WebBrowserPageItemProxy : WebBrowserPageItem
    {
        internal WebBrowserPageItemProxy(ProxyFactory factory, PanelProxy panel) :
            base(factory, panel)
        {
        }
    }
}
