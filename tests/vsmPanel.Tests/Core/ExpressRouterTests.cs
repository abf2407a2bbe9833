/*
 * Builds frames with the Ex record helpers and reads them through one ExpressRouter that shares
 * its holders with the test, so each assertion looks at the same SignalHolder, AlarmHolder and
 * TimerHolder the router wrote to. A test either subscribes to EntriesUpdate and Refresh before
 * reading, or reads first and then inspects the holder indexers and the panel.
 */
using vsmPanel.Core;
using vsmPanel.Data;
using vsmPanel.Dom;
using vsmPanel.Lib.Base;
using vsmPanel.Tests.Dom;
using Xunit;
using static vsmPanel.Tests.Data.Ex;

namespace vsmPanel.Tests.Core;

/// <summary>
/// Frames as the kernel receives them, read through its router into a panel and the kernel-wide
/// holders.
/// </summary>
public sealed class ExpressRouterTests
{
    private readonly SignalHolder _signals = new();
    private readonly ViewHolder _views;
    /// <summary>
    /// The false argument is deleteHistoryReports, as AlarmTests names it.
    /// </summary>
    private readonly ReportingHolder _reports = new(false);
    private readonly AlarmHolder _alarms;
    private readonly Schedule _schedule = new();
    private readonly TimerHolder _timers = new();
    private readonly ExpressRouter _router;
    /// <summary>
    /// Starts with Number 7, and the null-panel test relies on that value staying unchanged.
    /// </summary>
    private readonly Panel _panel = new TestDomFactory().CreatePanel(1, 7);

    public ExpressRouterTests()
    {
        // ViewHolder and AlarmHolder take the signal and report holders, so they are built here,
        // after the field initialisers have run.
        _views = new ViewHolder(_signals);
        _alarms = new AlarmHolder(_reports);
        _router = new ExpressRouter(_signals, _views, _alarms, _reports, new GadgetHolder(), new StorageHolder(),
            new LayerInfoPoolHandleHolder(), _schedule, _timers, new LabelCategoryHolder(), new NotificationHolder());
    }

    private static byte[] Signal(ulong rsn, string name) => Obj(EExpress.SIGNAL, rsn, Str(EExpress.SET_NAME, name));

    /// <summary>
    /// Rsn 0x100 is only the container identifier; the panel's number comes from PMD_NUMBER.
    /// </summary>
    private static byte[] PanelRecord(int number, int width, int height) =>
        Obj(EExpress.eeExpress_Panel, 0x100, Int(EExpress.PMD_NUMBER, number),
            Express.Size(EExpress.PMD_SIZE, width, height));

    [Fact]
    public void A_frame_fills_the_panel_and_the_holders_and_reports_once_it_is_read()
    {
        var signalUpdates = new List<EntriesUpdateEventArgs<Signal>>();
        var alarmUpdates = new List<EntriesUpdateEventArgs<Alarm>>();
        _signals.EntriesUpdate += (_, e) => signalUpdates.Add(e);
        _alarms.EntriesUpdate += (_, e) => alarmUpdates.Add(e);
        var refreshes = 0;
        // If Refresh came before the signal batch event, Assert.Single would fail inside this
        // handler and fail the read with it.
        _timers.Refresh += (_, _) =>
        {
            // Raised after the frame: the holders have reported by then.
            Assert.Single(signalUpdates);
            refreshes++;
        };

        // All five records travel in one frame, so each holder is expected to raise a single
        // EntriesUpdate for them.
        _router.ReadFrame(_panel, Tree(
            PanelRecord(9, 800, 600),
            Signal(0x10, "CAM 1"),
            Signal(0x11, "MON 1"),
            Obj(EExpress.ALARM, 0x30, Str(EExpress.NAME, "Fire")),
            Obj(EExpress.eeExpress_Timers, 0, Obj(EExpress.TIMER_TIMER, 0x40))));

        Assert.Equal(9, _panel.Number);
        Assert.Equal(new IntegerSize(800, 600), _panel.Size);
        Assert.Equal(new[] { "CAM 1", "MON 1" }, Assert.Single(signalUpdates).NewEntries.Select(s => s.Name));
        Assert.Equal("Fire", Assert.Single(Assert.Single(alarmUpdates).NewEntries).Name);
        Assert.NotNull(_timers[0x40]);
        Assert.Equal(1, refreshes);
    }

    [Fact]
    public void A_delete_notification_removes_the_objects_from_the_holders()
    {
        _router.ReadFrame(_panel, Tree(Signal(0x10, "CAM 1"), Signal(0x11, "MON 1")));
        var removed = new List<Signal>();
        // Subscribing after the first frame keeps the creation event out of the list, leaving only
        // the removal.
        _signals.EntriesUpdate += (_, e) => removed.AddRange(e.RemovedEntries ?? []);

        _router.ReadFrame(_panel, Tree(List(EExpress.eeExpress_NotificationDelete, Rsn(EExpress.wdNotificatRSN, 0x11))));

        Assert.Equal("MON 1", Assert.Single(removed).Name);
        Assert.Null(_signals[0x11]);
        Assert.NotNull(_signals[0x10]);
    }

    /// <summary>
    /// 0x11 is deleted, re-created as MON 2, and then 0x10 is deleted; the last frame must remove
    /// 0x10 alone and leave the re-created 0x11 in place.
    /// </summary>
    [Fact]
    public void A_later_delete_notification_removes_only_what_it_names()
    {
        _router.ReadFrame(_panel, Tree(Signal(0x10, "CAM 1"), Signal(0x11, "MON 1")));
        _router.ReadFrame(_panel, Tree(List(EExpress.eeExpress_NotificationDelete, Rsn(EExpress.wdNotificatRSN, 0x11))));
        _router.ReadFrame(_panel, Tree(Signal(0x11, "MON 2")));

        _router.ReadFrame(_panel, Tree(List(EExpress.eeExpress_NotificationDelete, Rsn(EExpress.wdNotificatRSN, 0x10))));

        Assert.Null(_signals[0x10]);
        Assert.Equal("MON 2", _signals[0x11]?.Name);
    }

    [Fact]
    public void Without_a_panel_the_panel_data_is_skipped_and_the_shared_data_still_read()
    {
        // The panel record is read against no panel, so _panel keeps Number 7 while the signal in
        // the same frame still reaches the holder.
        _router.ReadFrame(null, Tree(PanelRecord(9, 800, 600), Signal(0x10, "CAM 1")));

        Assert.Equal(7, _panel.Number);
        Assert.Equal("CAM 1", _signals[0x10].Name);
    }
}
