/*
 * Alarms page item proxy; construction only, all behaviour comes from AlarmsPageItem.
 */
using vsmPanel.Base;
using vsmPanel.Data;
using vsmPanel.Dom;

namespace vsmPanel.PresentationBinding
{
    public class AlarmsPageItemProxy : AlarmsPageItem
    {
        internal AlarmsPageItemProxy(ProxyFactory factory, PanelProxy panel) : base(factory, panel)
        {
        }
    }
}
