/*
 * Audio player page item proxy; construction only, all behaviour comes from AudioPlayerPageItem.
 */
using vsmPanel.Dom;

namespace vsmPanel.PresentationBinding
{
    public class AudioPlayerPageItemProxy : AudioPlayerPageItem
    {
        internal AudioPlayerPageItemProxy(ProxyFactory factory, PanelProxy panel)
            : base(factory, panel) 
        {
        }
    }
}
