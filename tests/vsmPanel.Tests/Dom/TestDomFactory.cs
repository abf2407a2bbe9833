/*
 * Builds Dom objects for tests through a DomObjectFactory whose Create methods each construct a
 * small private subclass, or ClockPageItem directly. Visual gives the factory zero element margin
 * and offset. Context returns a reading context with fresh holders and a collector that drops
 * whatever is registered with it.
 */
using vsmPanel.Data;
using vsmPanel.Dom;
using vsmPanel.Lib.Base;

namespace vsmPanel.Tests.Dom;

/// <summary>
/// A factory as the program's proxies make one: each Dom type through a subclass, since their
/// constructors are for subclasses.
/// </summary>
internal sealed class TestDomFactory() : DomObjectFactory(new Visual())
{
    /// <summary>
    /// Returns zero for both values. PanelReadTests asserts positions equal to the rects written in
    /// its frames while these are zero.
    /// </summary>
    private sealed class Visual : IVisualInterface
    {
        public IntegerPoint PanelElementMargin => IntegerPoint.Zero;
        public IntegerPoint PanelElementOffset => IntegerPoint.Zero;
    }

    /// <summary>
    /// Each nested class only forwards its constructor arguments to the Dom base type.
    /// </summary>
    private sealed class TPanel(DomObjectFactory f, byte id, int number) : Panel(f, id, number);
    private sealed class TButton(DomObjectFactory f, Panel p, PanelScope s) : PanelButton(f, p, s);
    private sealed class TPageItem(DomObjectFactory f, Panel p) : PageItem(f, p);
    private sealed class TAudio(DomObjectFactory f, Panel p) : AudioPlayerPageItem(f, p);
    private sealed class TAlarms(DomObjectFactory f, Panel p) : AlarmsPageItem(f, p);
    private sealed class TImageMap(DomObjectFactory f, Panel p) : ImageMapPageItem(f, p);
    private sealed class TPpm(DomObjectFactory f, Panel p) : PpmPageItem(f, p);
    private sealed class TScheduler(DomObjectFactory f, Panel p) : SchedulerPageItem(f, p);
    private sealed class TView(DomObjectFactory f, Panel p) : ViewPageItem(f, p);
    private sealed class TVisualLink(DomObjectFactory f, Panel p) : VisualLinkPageItem(f, p);
    private sealed class TBrowser(DomObjectFactory f, Panel p) : WebBrowserPageItem(f, p);
    private sealed class TStorage(DomObjectFactory f, Panel p) : StorageListPageItem(f, p);
    private sealed class TImage(DomObjectFactory f, Panel p) : ImagePageItem(f, p);
    private sealed class TEdit(DomObjectFactory f, Panel p) : EditControlPageItem(f, p);
    private sealed class TText(DomObjectFactory f, Panel p) : TextPageItem(f, p);
    private sealed class TSignalList(DomObjectFactory f, Panel p) : SignalListPageItem(f, p);
    private sealed class TFilter(DomObjectFactory f, Panel p) : FilterPageItem(f, p);
    private sealed class TShuffle(DomObjectFactory f, Panel p) : ShuffleViewPageItem(f, p);
    private sealed class TGenericList(DomObjectFactory f, Panel p) : GenericListPageItem(f, p);

    public override Panel CreatePanel(byte s101Identifier, int panelNumber) => new TPanel(this, s101Identifier, panelNumber);
    public override PanelButton CreatePanelButton(Panel panel, PanelScope scope) => new TButton(this, panel, scope);
    /// <summary>
    /// Used for page item kinds without their own type, such as Box. PanelReadTests checks that the
    /// object's base type is PageItem.
    /// </summary>
    public override PageItem CreatePageItem(Panel panel) => new TPageItem(this, panel);
    public override AudioPlayerPageItem CreateAudioPlayerPageItem(Panel panel) => new TAudio(this, panel);
    public override AlarmsPageItem CreateAlarmsPageItem(Panel panel) => new TAlarms(this, panel);
    public override ImageMapPageItem CreateImageMapPageItem(Panel panel) => new TImageMap(this, panel);
    public override PpmPageItem CreatePeakMeterPageItem(Panel panel) => new TPpm(this, panel);
    public override SchedulerPageItem CreateSchedulerPageItem(Panel panel) => new TScheduler(this, panel);
    public override ViewPageItem CreateViewPageItem(Panel panel) => new TView(this, panel);
    public override VisualLinkPageItem CreateVisualLinkPageItem(Panel panel) => new TVisualLink(this, panel);
    public override WebBrowserPageItem CreateWebBrowserPageItem(Panel panel) => new TBrowser(this, panel);
    public override StorageListPageItem CreateStorageListPageItem(Panel panel) => new TStorage(this, panel);
    /// <summary>
    /// Constructed directly with no subclass; PanelReadTests still accepts it, because it checks
    /// kinds with IsAssignableFrom.
    /// </summary>
    public override PageItem CreateClockPageItem(Panel panel) => new ClockPageItem(this, panel);
    public override ImagePageItem CreateImagePageItem(Panel panel) => new TImage(this, panel);
    public override EditControlPageItem CreateEditControlPageItem(Panel panel) => new TEdit(this, panel);
    public override TextPageItem CreateTextPageItem(Panel panel) => new TText(this, panel);
    public override SignalListPageItem CreateSignalListPageItem(Panel panel) => new TSignalList(this, panel);
    public override FilterPageItem CreateFilterPageItem(Panel panel) => new TFilter(this, panel);
    public override ShuffleViewPageItem CreateShuffleViewPageItem(Panel panel) => new TShuffle(this, panel);
    /// <summary>
    /// Declared to return PageItem, but the object is a GenericListPageItem subclass.
    /// </summary>
    public override PageItem CreateGenericListViewPageItem(Panel panel) => new TGenericList(this, panel);

    /// <summary>The reading context the Kernel hands in, with a collector that refreshes nothing.</summary>
    public static DomReadingContext Context() => new(new GadgetHolder(), new StorageHolder(), new Collector());

    /// <summary>
    /// AddRefreshable does nothing, so any refreshable the Dom registers is dropped.
    /// </summary>
    private sealed class Collector : IRefreshableCollector
    {
        // Refreshing is the Kernel's job; the Dom only registers.
        public void AddRefreshable(IRefreshable refreshable)
        {
        }
    }
}
