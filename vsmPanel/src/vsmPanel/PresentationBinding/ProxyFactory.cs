/*
 * Builds the binding proxy for each panel and page item kind that the DOM factory asks for. Each
 * page item proxy gets this factory and the owning panel cast to PanelProxy. The shuffle and
 * generic list proxies also have their view models built before they are returned. The kernel is
 * kept here for callers to read.
 */
using vsmPanel.Core;
using vsmPanel.Dom;

namespace vsmPanel.PresentationBinding
{
    internal class ProxyFactory : DomObjectFactory
    {
        /// <summary>
        /// The visual interface goes to the base factory, and the kernel is kept in Kernel.
        /// </summary>
        public ProxyFactory(Kernel kernel, IVisualInterface visualInterface) :
            base(visualInterface)
        {
            Kernel = kernel;
        }

        public Kernel Kernel { get; private set; }

        public override Panel CreatePanel(byte s101Identifier, int panelNumber)
        {
            return new PanelProxy(this, s101Identifier, panelNumber);
        }

        public override PanelButton CreatePanelButton(Panel panel, PanelScope scope)
        {
            // The as cast gives null instead of throwing when the panel is not a PanelProxy, and
            // the proxy then receives null. Panels made by CreatePanel are PanelProxy instances.
            return new PanelButtonProxy(this, panel as PanelProxy, scope);
        }

        public override PageItem CreatePageItem(Panel panel)
        {
            return new PageItemProxy(this, panel as PanelProxy);
        }

        public override PpmPageItem CreatePeakMeterPageItem(Panel panel)
        {
            return new PpmPageItemProxy(this, panel as PanelProxy);
        }

        public override SchedulerPageItem CreateSchedulerPageItem(Panel panel)
        {
            return new SchedulerPageItemProxy(this, panel as PanelProxy);
        }

        public override AudioPlayerPageItem CreateAudioPlayerPageItem(Panel panel)
        {
            return new AudioPlayerPageItemProxy(this, panel as PanelProxy);
        }

        public override AlarmsPageItem CreateAlarmsPageItem(Panel panel)
        {
            return new AlarmsPageItemProxy(this, panel as PanelProxy);
        }

        public override ImageMapPageItem CreateImageMapPageItem(Panel panel)
        {
            return new ImageMapPageItemProxy(this, panel as PanelProxy);
        }

        public override ViewPageItem CreateViewPageItem(Panel panel)
        {
            return new ViewPageItemProxy(this, panel as PanelProxy);
        }

        public override VisualLinkPageItem CreateVisualLinkPageItem(Panel panel)
        {
            return new VisualLinkPageItemProxy(this, panel as PanelProxy);
        }

        public override WebBrowserPageItem CreateWebBrowserPageItem(Panel panel)
        {
            return new WebBrowserPageItemProxy(this, panel as PanelProxy);
        }

        public override StorageListPageItem CreateStorageListPageItem(Panel panel)
        {
            return new StorageListPageItemProxy(this, panel as PanelProxy);
        }

        /// <summary>
        /// The override returns the plain PageItem, so callers see the clock proxy only through the
        /// base type.
        /// </summary>
        public override PageItem CreateClockPageItem(Panel panel)
        {
            return new ClockPageItemProxy(this, panel as PanelProxy);
        }

        public override ImagePageItem CreateImagePageItem(Panel panel)
        {
            return new ImagePageItemProxy(this, panel as PanelProxy);
        }

        public override EditControlPageItem CreateEditControlPageItem(Panel panel)
        {
            return new EditControlPageItemProxy(this, panel as PanelProxy);
        }

        public override TextPageItem CreateTextPageItem(Panel panel)
        {
            return new TextPageItemProxy(this, panel as PanelProxy);
        }

        public override SignalListPageItem CreateSignalListPageItem(Panel panel)
        {
            return new SignalListPageItemProxy(this, panel as PanelProxy);
        }

        public override FilterPageItem CreateFilterPageItem(Panel panel)
        {
            return new FilterPageItemProxy(this, panel as PanelProxy);
        }

        public override ShuffleViewPageItem CreateShuffleViewPageItem(Panel panel)
        {
            // The view model is built before the item is returned, so the proxy already has its
            // ViewModel the first time the caller uses it.
            var shufflePageItemProxy = new ShufflePageItemProxy(this, panel as PanelProxy);
            shufflePageItemProxy.CreateViewModel();
            return shufflePageItemProxy;
        }

        public override PageItem CreateGenericListViewPageItem(Panel panel)
        {
            // As with the shuffle item, the view model is built right after construction.
            var genericListViewPageItemProxy = new GenericListViewPageItemProxy(this, panel as PanelProxy);
            genericListViewPageItemProxy.CreateViewModel();

            return genericListViewPageItemProxy;
        }
    }
}
