/*
 * Page item that only overrides ZIndex through GetSmartPageItemZIndex and leaves all node reading
 * to PageItem.
 */
using vsmPanel.Data;

namespace vsmPanel.Dom
{
    public class AudioPlayerPageItem : PageItem
    {
        protected internal AudioPlayerPageItem(DomObjectFactory factory, Panel panel)
            : base(factory, panel)
        {
        }

        public override int ZIndex => GetSmartPageItemZIndex(this);
    }
}
