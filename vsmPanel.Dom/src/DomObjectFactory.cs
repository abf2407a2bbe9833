/*
 * Abstract factory through which the DOM creates panels, panel buttons, scopes and each kind of
 * page item, so a concrete subclass decides the actual types built. Each page item creator takes
 * the owning Panel, and the factory also carries the IVisualInterface handed in at construction.
 * DomReadingContext bundles what a read pass needs: gadget and storage holders, a refreshable
 * collector, a page element counter, and the lists of children added or removed.
 * DomObject.ReadExpress passes those lists on in its Changed event.
 */
using System.Collections.Generic;
using vsmPanel.Data;

namespace vsmPanel.Dom
{
    public abstract class DomObjectFactory
    {
        public abstract Panel CreatePanel(byte s101Identifier, int panelNumber);

        public abstract PanelButton CreatePanelButton(Panel panel, PanelScope scope);

        public abstract PageItem CreatePageItem(Panel panel);

        public abstract AudioPlayerPageItem CreateAudioPlayerPageItem(Panel panel);

        public abstract AlarmsPageItem CreateAlarmsPageItem(Panel panel);

        public abstract ImageMapPageItem CreateImageMapPageItem(Panel panel);

        public abstract PpmPageItem CreatePeakMeterPageItem(Panel panel);

        public abstract SchedulerPageItem CreateSchedulerPageItem(Panel panel);

        public abstract ViewPageItem CreateViewPageItem(Panel panel);

        public abstract VisualLinkPageItem CreateVisualLinkPageItem(Panel panel);

        public abstract WebBrowserPageItem CreateWebBrowserPageItem(Panel panel);

        public abstract StorageListPageItem CreateStorageListPageItem(Panel panel);

        /// <summary>
        /// Declared to return PageItem rather than ClockPageItem, so callers receive the base type.
        /// </summary>
        public abstract PageItem CreateClockPageItem(Panel panel);

        public abstract ImagePageItem CreateImagePageItem(Panel panel);

        public abstract EditControlPageItem CreateEditControlPageItem(Panel panel);

        public abstract TextPageItem CreateTextPageItem(Panel panel);

        public abstract SignalListPageItem CreateSignalListPageItem(Panel panel);

        public abstract FilterPageItem CreateFilterPageItem(Panel panel);

        public abstract ShuffleViewPageItem CreateShuffleViewPageItem(Panel panel);

        public abstract PageItem CreateGenericListViewPageItem(Panel panel);

        public DomObjectFactory(IVisualInterface visualInterface)
        {
            VisualInterface = visualInterface;
        }

        public IVisualInterface VisualInterface { get; }

        /// <summary>
        /// By default builds a PanelScope bound to this factory and the given panel; subclasses may
        /// override it.
        /// </summary>
        public virtual PanelScope CreatePanelScope(Panel panel) => new PanelScope(this, panel);
    }

    public class DomReadingContext {
        /// <summary>
        /// All three holders are checked for null before they are stored. The child lists start
        /// empty and, being internal, can only be filled by code in this assembly.
        /// </summary>
        public DomReadingContext(GadgetHolder gadgets, StorageHolder storage, IRefreshableCollector collector) {
            Lanrotor.Common.Validation.Contract.ArgumentNotNull<GadgetHolder>(gadgets, nameof(gadgets));
            Lanrotor.Common.Validation.Contract.ArgumentNotNull<StorageHolder>(storage, nameof(storage));
            Lanrotor.Common.Validation.Contract.ArgumentNotNull<IRefreshableCollector>(collector, nameof(collector));
            Gadgets = gadgets;
            Storage = storage;
            RefreshableCollector = collector;
            NewChildren = new List<DomObject>();
            RemovedChildren = new List<DomObject>();
        }
        internal List<DomObject> NewChildren { get; }
        internal List<DomObject> RemovedChildren { get; }
        public GadgetHolder Gadgets { get; }
        public IRefreshableCollector RefreshableCollector { get; }
        public StorageHolder Storage { get; }
        public int PageElementCounter { get; set; }
    }
}
