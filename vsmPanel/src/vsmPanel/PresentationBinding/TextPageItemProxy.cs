/*
 * Sealed proxy for the text page item that only forwards its constructor.
 */
using vsmPanel.Dom;

namespace vsmPanel.PresentationBinding
{
    public sealed class TextPageItemProxy : TextPageItem
    {
        internal TextPageItemProxy(ProxyFactory factory, PanelProxy panel) :
            base(factory, panel)
        {
        }
    }
}
