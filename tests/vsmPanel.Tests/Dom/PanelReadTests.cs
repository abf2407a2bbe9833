/*
 * Checks how a Panel reads Express frames into buttons, scopes and page items, and which Changed
 * events that reading raises. Frames are assembled from the Express builders (Container, Int, Str,
 * Rect and the rest). Every value in a frame is derived from a button index or page item kind, so
 * each object can be checked on its own. Read feeds one or more frames to a single panel from
 * TestDomFactory and records the events of each read. The tests cover a first full frame, an
 * update frame, item kinds without their own type, and a reset caused by a new configuration GUID.
 */
using vsmPanel.Dom;
using vsmPanel.Lib.Base;
using vsmPanel.Lib.Drawing;
using vsmPanel.Transport;
using Xunit;
using static vsmPanel.Tests.Dom.Express;

namespace vsmPanel.Tests.Dom;

public sealed class PanelReadTests
{
    private const ulong PanelRsn = 0x100;
    /// <summary>
    /// FullFrame and the update frame share this GUID, so the update counts as the same
    /// configuration; a different GUID resets the panel.
    /// </summary>
    private static readonly Guid Configuration = new("5b0a3c9e-1d2f-4a6b-8c7d-0e1f2a3b4c5d");

    /// <summary>Every page item kind the panel reads, with the Dom type it must become.</summary>
    private static readonly (EExpress Id, Type Kind)[] Kinds =
    [
        (EExpress.PMD_PAGE_VIEW, typeof(ViewPageItem)),
        (EExpress.PMD_PAGE_SCHEDULER, typeof(SchedulerPageItem)),
        (EExpress.PMD_PAGE_PEAKMETER, typeof(PpmPageItem)),
        (EExpress.PMD_PAGE_VLINK, typeof(VisualLinkPageItem)),
        (EExpress.PMD_PAGE_ALARMS, typeof(AlarmsPageItem)),
        (EExpress.PMD_PAGE_IMAGEMAP, typeof(ImageMapPageItem)),
        (EExpress.PMD_PAGE_AUDIO_PLAYER, typeof(AudioPlayerPageItem)),
        (EExpress.PMD_PAGE_WEB_BROWSER, typeof(WebBrowserPageItem)),
        (EExpress.PMD_PAGE_STORAGE_LIST, typeof(StorageListPageItem)),
        (EExpress.PMD_PAGE_CLOCK, typeof(ClockPageItem)),
        (EExpress.PMD_PAGE_IMAGE, typeof(ImagePageItem)),
        (EExpress.PMD_PAGE_EDIT_CONTROL, typeof(EditControlPageItem)),
        (EExpress.PMD_PAGE_TEXT, typeof(TextPageItem)),
        (EExpress.PMD_PAGE_SIGNAL_LIST, typeof(SignalListPageItem)),
        (EExpress.PMD_PAGE_FILTER, typeof(FilterPageItem)),
        (EExpress.PMD_PAGE_SHUFFLE_VIEW, typeof(ShuffleViewPageItem)),
        (EExpress.eeExpress_PageItem_GenericList, typeof(GenericListPageItem)),
    ];

    /// <summary>
    /// Kind 3 gives rsn 0x503; the kind is the item's index in Kinds.
    /// </summary>
    private static ulong ItemRsn(int kind) => 0x500UL + (ulong)kind;

    /// <summary>
    /// The index sets both EX_BUTTON_INDEX and the position, so index 2 gives the rect 20,0,28,6.
    /// The extra containers in more are appended after these.
    /// </summary>
    private static byte[] Button(ulong rsn, int index, string label, params byte[][] more) =>
        Container(EExpress.PMD_BUTTON, rsn,
        [
            Int(EExpress.EX_BUTTON_INDEX, index),
            Str(EExpress.EX_LABEL, label),
            Rect(EExpress.SPINPanel, 10 * index, 0, 10 * index + 8, 6),
            .. more,
        ]);

    /// <summary>
    /// One page item per kind, with its rect, style, text and blue channel all derived from the
    /// kind. Kind 5, for example, gets rect 5,100,55,130, "style5", "text5" and color 0x10,0x20,5.
    /// </summary>
    private static byte[] PageItems(IEnumerable<int> kinds) =>
        Container(EExpress.PMD_PAGEITEMS, kinds.Select(kind => Container(Kinds[kind].Id, ItemRsn(kind),
            Rect(EExpress.SPINPanel, kind, 100, kind + 50, 130),
            Str(EExpress.eeExpress_Style, "style" + kind),
            Str(EExpress.eeExpress_Text, "text" + kind),
            Rgb(EExpress.eeExpress_ColorText, 0x10, 0x20, (byte)kind))).ToArray());

    private static byte[] PanelFrame(Guid configuration, params byte[][] containers) =>
        Container(EExpress.eeExpress_Panel, PanelRsn,
        [
            Guid(EExpress.PMD_CONFIG_GUID, configuration),
            Size(EExpress.PMD_SIZE, 800, 600),
            Int(EExpress.PMD_NUMBER, 7),
            .. containers,
        ]);

    /// <summary>
    /// Two element lists become scopes 0 and 1. Scope 0 has target 0x2001 and buttons 0x11 and
    /// 0x12, and scope 1 has button 0x13. Every page item kind follows.
    /// </summary>
    private static byte[] FullFrame() => PanelFrame(Configuration,
        Indexed(EExpress.PMD_ELEMENT_LIST, 0,
            Int(EExpress.SPINScopeNumber, 0),
            Rsn(EExpress.SPINTargetID, 0x2001),
            Button(0x11, 0, "One", Rgb(EExpress.SPINBkgrdColor, 1, 2, 3), Rsn(EExpress.EX_ATTACHED, 0x3001)),
            Button(0x12, 1, "Two", Str(EExpress.EX_STYLE_STRING, "push"))),
        Indexed(EExpress.PMD_ELEMENT_LIST, 1,
            Int(EExpress.SPINScopeNumber, 1),
            Button(0x13, 2, "Three", Rgb(EExpress.EX_ACTIVE_BGCOLOR, 9, 8, 7))),
        PageItems(Enumerable.Range(0, Kinds.Length)));

    /// <summary>
    /// Each call reads all frames, in order, into one new panel.
    /// </summary>
    private static (Panel Panel, List<NotifyChangedEventArgs> Changes) Read(params byte[][] frames)
    {
        var panel = new TestDomFactory().CreatePanel(1, 7);
        var changes = new List<NotifyChangedEventArgs>();
        foreach (var frame in frames)
        {
            // The handler is attached only around ReadExpress, so only events raised by reading
            // are recorded.
            panel.Changed += Record;
            // Single requires the frame to decode to exactly one top-level node.
            panel.ReadExpress(Tree(frame).Single(), TestDomFactory.Context());
            panel.Changed -= Record;
        }
        return (panel, changes);

        void Record(object sender, NotifyChangedEventArgs e) => changes.Add(e);
    }

    [Fact]
    public void PanelFrameBuildsScopesButtonsAndEveryPageItemKind()
    {
        var (panel, changes) = Read(FullFrame());

        Assert.Equal(PanelRsn, panel.Rsn);
        Assert.Equal(Configuration, panel.ConfigurationGuid);
        Assert.Equal(new IntegerSize(800, 600), panel.Size);
        Assert.Equal(7, panel.Number);

        Assert.Equal(2, panel.Scopes.Count);
        Assert.Equal(0x2001UL, panel.Scopes[0].SelectedTarget);
        Assert.Equal(1, panel.Scopes[1].Number);

        var one = panel.Buttons[0x11];
        // LayoutButtons holds the buttons in button-index order across both scopes.
        Assert.Equal(new[] { "One", "Two", "Three" }, panel.LayoutButtons.Take(3).Select(button => button.Label));
        Assert.Same(panel.Scopes[0], one.Scope);
        Assert.Same(panel.Scopes[1], panel.Buttons[0x13].Scope);
        // Button index 0 gives the rect 0,0,8,6.
        Assert.Equal(IntegerRect.FromLTRB(0, 0, 8, 6), one.Position);
        Assert.Equal(ColorArgb.FromRgb(1, 2, 3), one.BackgroundColor);
        Assert.Equal(0x3001UL, one.Attached);
        Assert.Equal("push", panel.Buttons[0x12].StyleString);
        Assert.Equal(ColorArgb.FromRgb(9, 8, 7), panel.Buttons[0x13].BackgroundColorActive);

        Assert.Equal(Kinds.Length, panel.PageItems.Count);
        for (var kind = 0; kind < Kinds.Length; kind++)
        {
            var item = panel.PageItems[ItemRsn(kind)];
            Assert.IsAssignableFrom(Kinds[kind].Kind, item);
            Assert.Equal(IntegerRect.FromLTRB(kind, 100, kind + 50, 130), item.Position);
            Assert.Equal("style" + kind, item.StyleString);
            Assert.Equal("text" + kind, item.Text);
            Assert.Equal(ColorArgb.FromRgb(0x10, 0x20, (byte)kind), item.TextColor);
        }

        // The whole first frame raises a single event; its new children are compared as sets with
        // every button and page item, so their order does not matter.
        var change = changes.Single();
        Assert.Equal(panel.Buttons.Values.Cast<DomObject>().Concat(panel.PageItems.Values).ToHashSet(), change.NewChildren.ToHashSet());
        Assert.Empty(change.RemovedChildren);
    }

    [Fact]
    public void UpdateFrameChangesAButtonAndReportsTheRemovedPageItem()
    {
        // The update changes button 0x11 and leaves out page item kind 0.
        var update = PanelFrame(Configuration,
            Indexed(EExpress.PMD_ELEMENT_LIST, 0, Button(0x11, 0, "Uno", Str(EExpress.EX_VIEW_STATE_STRING, "active"))),
            PageItems(Enumerable.Range(1, Kinds.Length - 1)));

        var (panel, changes) = Read(FullFrame(), update);

        Assert.Equal("Uno", panel.Buttons[0x11].Label);
        Assert.Equal("active", panel.Buttons[0x11].ViewStateString);
        Assert.Equal(Kinds.Length - 1, panel.PageItems.Count);
        // The indexer gives null for an rsn the panel no longer holds.
        Assert.Null(panel.PageItems[ItemRsn(0)]);

        // The last event is the one raised by the update frame.
        var change = changes.Last();
        Assert.Empty(change.NewChildren);
        var removed = Assert.Single(change.RemovedChildren);
        Assert.Equal(ItemRsn(0), removed.Rsn);
        // Kind 0 is PMD_PAGE_VIEW, so the removed item is a ViewPageItem.
        Assert.IsAssignableFrom<ViewPageItem>(removed);
    }

    /// <summary>HMI page items are not read; a kind the panel does not know becomes a plain page item.</summary>
    [Theory]
    [InlineData(EExpress.PMD_PAGE_HMI, null)]
    [InlineData(EExpress.eeExpress_PageItem_Box, typeof(PageItem))]
    public void PageItemKindsWithoutTheirOwnType(EExpress id, Type kind)
    {
        var (panel, _) = Read(PanelFrame(Configuration, Container(EExpress.PMD_PAGEITEMS, Container(id, 0x600))));

        // BaseType is compared because the factory returns private subclasses such as TPageItem,
        // whose base is PageItem. For HMI the indexer gives null and ?. carries that null through.
        Assert.Equal(kind, panel.PageItems[0x600]?.GetType().BaseType);
    }

    [Fact]
    public void NewConfigurationGuidResetsThePanel()
    {
        // The second frame has a new GUID and no containers.
        var (panel, changes) = Read(FullFrame(), PanelFrame(System.Guid.NewGuid()));
        // Buttons created by the first frame, taken from its event.
        var buttons = changes[0].NewChildren.OfType<PanelButton>().ToArray();

        Assert.Empty(panel.Buttons);
        Assert.Empty(panel.PageItems);
        Assert.Empty(panel.Scopes);
        // The layout slots remain, but every one is null.
        Assert.All(panel.LayoutButtons, button => Assert.Null(button));
        Assert.All(buttons, button => Assert.True(button.Hidden));
        // The second event's removed children are exactly the first frame's page items, so the
        // first frame's buttons are hidden but not reported as removed.
        Assert.Equal(changes[0].NewChildren.Where(child => child is PageItem).ToHashSet(), changes[1].RemovedChildren.ToHashSet());
    }
}
