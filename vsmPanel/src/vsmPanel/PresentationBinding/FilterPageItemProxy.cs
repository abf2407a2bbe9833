/*
 * Filter page item proxy; construction only, behaviour comes from FilterPageItem.
 */
using vsmPanel.Dom;


namespace vsmPanel.PresentationBinding
{
    public class FilterPageItemProxy : FilterPageItem
    {
        internal FilterPageItemProxy(ProxyFactory factory, PanelProxy panel) : base(factory, panel)
        {
        }
    }
}
