/*
 * Checks that Schedule and TimerHolder build their state from express trees made with the Ex
 * helpers. EventRecord, ChannelRecord and Repeat assemble byte records. Each test passes a Tree of
 * records and a Collector to ReadExpress, then inspects the resulting events, channels,
 * occurrences, actions or timers. Reading twice into the same Schedule covers rereads: the event
 * is updated in place and moved to its new channels. TimerHolder instead drops any timer that is
 * absent from the latest read.
 */
using vsmPanel;
using vsmPanel.Data;
using Xunit;
using static vsmPanel.Tests.Data.Ex;

namespace vsmPanel.Tests.Data;

public class ScheduleTests
{
    /// <summary>
    /// Local kind matters because Repeat converts the final time with ToFileTime, which treats a
    /// local DateTime as local and converts it to UTC. Every expected occurrence is an hour offset
    /// from this instant.
    /// </summary>
    internal static readonly DateTime Begin = new(2025, 3, 3, 20, 0, 0, DateTimeKind.Local);

    /// <summary>An event on the given channels with one occurrence of an hour (net of preroll).</summary>
    internal static byte[] EventRecord(ulong rsn, string name, TimeSpan preroll, byte[][] repeat, ulong[] channels, params byte[][] more) =>
        Obj(EExpress.Event, rsn, new[]
        {
            Str(EExpress.evt_name, name),
            Long(EExpress.evt_preroll, preroll.Ticks),
            List(EExpress.evt_channels, channels.Select(c => Rsn(EExpress.evt_channel, c)).ToArray()),
            // The wire times include the preroll.
            List(EExpress.evt_occurrences, List(EExpress.evt_occurrence, new[]
            {
                Time(EExpress.oid_DatabaseView_ScheduledOccurrence_Start, Begin - preroll),
                Time(EExpress.oid_DatabaseView_ScheduledOccurrence_End, Begin.AddHours(1)),
            }.Concat(repeat).ToArray())),
        }.Concat(more).ToArray());

    /// <summary>
    /// The name attribute comes first, and any extra children follow it.
    /// </summary>
    internal static byte[] ChannelRecord(ulong rsn, string name, params byte[][] more) =>
        Obj(EExpress.Channel, rsn, new[] { Str(EExpress.oid_DatabaseView_Channel_Name, name) }.Concat(more).ToArray());

    /// <summary>
    /// A default final time is written as 0 rather than converted, because ToFileTime throws for
    /// DateTime.MinValue, which lies before 1601. A default interval is written as 0 ticks.
    /// </summary>
    static byte[][] Repeat(RepeatMode mode, uint repeats, TimeSpan interval = default, DateTime final = default) => new[]
    {
        Int(EExpress.oid_DatabaseView_ScheduledOccurrence_RepeatMode, (int)mode),
        UInt(EExpress.oid_DatabaseView_ScheduledOccurrence_Repeats, repeats),
        Long(EExpress.oid_DatabaseView_ScheduledOccurrence_Interval, interval.Ticks),
        Long(EExpress.oid_DatabaseView_ScheduledOccurrence_Final, final == default ? 0 : final.ToFileTime()),
    };

    /// <summary>
    /// Daily with 3 repeats gives three begins, so the count includes the first occurrence. The
    /// Interval row uses a 90-minute step with the final time 4 hours out: begins at 0, 1.5 and 3
    /// hours, and the next one at 4.5 is past the final time.
    /// </summary>
    public static TheoryData<RepeatMode, uint, int, int, double[]> Rules => new()
    {
        // mode, repeats, interval minutes, hours to the final time (0: none), expected begins in hours from Begin
        { RepeatMode.Once, 0, 0, 0, new[] { 0.0 } },
        { RepeatMode.Daily, 3, 0, 0, new[] { 0.0, 24, 48 } },
        { RepeatMode.Weekly, 2, 0, 0, new[] { 0.0, 168 } },
        { RepeatMode.Interval, 0, 90, 4, new[] { 0.0, 1.5, 3 } },
    };

    [Theory]
    [MemberData(nameof(Rules))]
    public void A_scheduled_event_with_a_repeat_rule_yields_its_occurrences(RepeatMode mode, uint repeats, int intervalMinutes, int finalHours, double[] expectedHours)
    {
        var schedule = new Schedule();
        // A finalHours of 0 becomes default, so Repeat writes 0 for the final time.
        var rule = Repeat(mode, repeats, TimeSpan.FromMinutes(intervalMinutes), finalHours == 0 ? default : Begin.AddHours(finalHours));

        // The event comes before its channel in the tree, yet the channel link is still expected,
        // so linking does not depend on record order.
        schedule.ReadExpress(Tree(
            EventRecord(0xE1, "News", TimeSpan.FromMinutes(5), rule, new ulong[] { 0xC1 }),
            ChannelRecord(0xC1, "Studio 1")), new Collector());

        var scheduledEvent = schedule.Events[0xE1];
        // Take(10) caps the enumeration. No rule here yields more than three occurrences.
        var nodes = scheduledEvent.OccurrencesAfter(Begin.AddDays(-1)).Take(10).ToList();
        Assert.Equal(expectedHours.Select(h => Begin.AddHours(h)), nodes.Select(n => n.Begin));
        // Each occurrence is one hour from Begin to End, even though the wire start was five
        // minutes earlier.
        Assert.All(nodes, n => Assert.Equal(TimeSpan.FromHours(1), n.End - n.Begin));
        // PrerollBegin matches the wire start of Begin minus the preroll, and Begin itself is five
        // minutes later.
        Assert.Equal(Begin.AddMinutes(-5), nodes[0].PrerollBegin);
        Assert.Same(scheduledEvent, Assert.Single(schedule.Channels[0xC1].Events));
        Assert.Equal("Studio 1", Assert.Single(scheduledEvent.Channels).Name);
    }

    [Fact]
    public void Schedule_rereads_an_event_onto_its_new_channels_and_removes_it_locally()
    {
        var schedule = new Schedule();
        var collector = new Collector();
        schedule.ReadExpress(Tree(ChannelRecord(0xC1, "Studio 1"), ChannelRecord(0xC2, "Studio 2"),
            EventRecord(0xE1, "News", TimeSpan.Zero, Repeat(RepeatMode.Once, 0), new ulong[] { 0xC1 })), collector);

        // The second tree holds only the event. Channel 0xC2 is known from the first read, and the
        // event must leave 0xC1 and join 0xC2.
        schedule.ReadExpress(Tree(EventRecord(0xE1, "News late", TimeSpan.Zero, Repeat(RepeatMode.Once, 0), new ulong[] { 0xC2 })), collector);

        var scheduledEvent = schedule.Events[0xE1];
        Assert.Equal("News late", scheduledEvent.Name);
        Assert.Empty(schedule.Channels[0xC1].Events);
        Assert.Same(scheduledEvent, Assert.Single(schedule.Channels[0xC2].Events));

        var removed = new List<ScheduledEvent>();
        // The handler is attached before RemoveLocal so that the removal event is observed.
        schedule.EventRemoved += (_, e) => removed.Add(e.Event);
        schedule.RemoveLocal(new ulong[] { 0xE1 });

        Assert.Same(scheduledEvent, Assert.Single(removed));
        // FindEvent is used here, and it returns null for an unknown rsn.
        Assert.Null(schedule.FindEvent(0xE1));
        Assert.Empty(schedule.Channels[0xC2].Events);
    }

    [Fact]
    public void An_event_reread_with_its_channel_as_an_attribute_lists_the_channel_once()
    {
        var schedule = new Schedule();
        // The channel is a direct evt_channel attribute rather than an entry in an evt_channels
        // list. Reading this same record twice must not list the channel twice.
        var record = Obj(EExpress.Event, 0xE1, Str(EExpress.evt_name, "News"), Rsn(EExpress.evt_channel, 0xC1));

        schedule.ReadExpress(Tree(ChannelRecord(0xC1, "Studio 1"), record), new Collector());
        schedule.ReadExpress(Tree(record), new Collector());

        Assert.Equal(new[] { 0xC1UL }, schedule.Events[0xE1].ChannelRsns);
    }

    [Fact]
    public void A_copy_of_one_occurrence_has_its_own_channels()
    {
        var schedule = new Schedule();
        schedule.ReadExpress(Tree(ChannelRecord(0xC1, "Studio 1"), ChannelRecord(0xC2, "Studio 2"),
            EventRecord(0xE1, "News", TimeSpan.Zero, Repeat(RepeatMode.Once, 0), new ulong[] { 0xC1 })), new Collector());

        // Adding a channel to the clone must leave the original event's channel list unchanged.
        schedule.Events[0xE1].CloneOccurrence(Begin, Begin.AddHours(1)).AddChannel(0xC2);

        Assert.Equal(new[] { 0xC1UL }, schedule.Events[0xE1].ChannelRsns);
    }

    [Fact]
    public void An_action_without_a_state_runs_at_begin_and_end()
    {
        var schedule = new Schedule();
        schedule.ReadExpress(Tree(ChannelRecord(0xC1, "Studio 1"),
            EventRecord(0xE1, "News", TimeSpan.Zero, Repeat(RepeatMode.Once, 0), new ulong[] { 0xC1 }, List(EExpress.evt_actions,
                List(EExpress.evt_action, Str(EExpress.Text, "Mic on")),
                List(EExpress.evt_action, Str(EExpress.Text, "Roll"), Str(EExpress.State, "pr;e"))))), new Collector());

        // The action without a State expects Begin and End stages with every stage allowed. The
        // action with "pr;e" expects Preroll and Release, with every stage but Begin allowed.
        Assert.Equal(new[] { (EventStage.Begin | EventStage.End, EventStage.All), (EventStage.Preroll | EventStage.Release, EventStage.All & ~EventStage.Begin) },
            schedule.Events[0xE1].Actions.Select(a => (a.EventStage, a.AllowedStage)));
    }

    /// <summary>
    /// For example, 700 seconds in SSS shows as 11:40 (11 minutes 40 seconds), and 3723 seconds in
    /// MMSS shows as 01:02:03 (1 h 2 min 3 s). A null format yields the hh:mm:ss form.
    /// </summary>
    [Theory]
    [InlineData("MMSS", 75, "01:15")]
    [InlineData("MMSS", -75, "-01:15")]
    [InlineData("SSS", 75, "075")]
    [InlineData("SSS", 700, "11:40")]
    [InlineData("MMSS", 3723, "01:02:03")]
    [InlineData(null, 75, "00:01:15")]
    public void A_stopped_timer_shows_its_base_in_its_format(string format, int timerBase, string expected)
    {
        var timers = new TimerHolder();
        timers.ReadExpress(Tree(Obj(EExpress.TIMER_TIMER, 0x71, new[] { Int(EExpress.TIMER_BASE, timerBase) }
            .Concat(format == null ? Array.Empty<byte[]>() : new[] { Str(EExpress.TIMER_FORMAT, format) }).ToArray())), new Collector());
        // `shown` starts at 0. The first Update reports a change and sets it to the base, and the
        // second Update with the same value reports none and yields null text.
        long shown = 0;

        Assert.True(timers[0x71].Update(ref shown, out var text, out var span, out _));
        Assert.Equal((expected, (long)timerBase, TimeSpan.FromSeconds(timerBase)), (text, shown, span));
        Assert.False(timers[0x71].Update(ref shown, out text, out _, out _));
        Assert.Null(text);
    }

    [Fact]
    public void TimerHolder_replaces_its_timers_on_each_read()
    {
        var timers = new TimerHolder();
        var collector = new Collector();

        // Timer 0x71 sets every attribute, while 0x72 is an empty object.
        timers.ReadExpress(Tree(
            Obj(EExpress.TIMER_TIMER, 0x71, Rsn(EExpress.BUTTON_RSN, 0x900), Str(EExpress.TIMER_FORMAT, "MMSS"),
                Int(EExpress.TIMER_BASE, -30), Bool(EExpress.TIMER_IS_DOWN_COUNTER, true),
                Long(EExpress.TIMER_REFERENCE, 90 * TimeSpan.TicksPerSecond), Int(EExpress.ALM_FONT_SIZE, 24)),
            Obj(EExpress.TIMER_TIMER, 0x72)), collector);

        var timer = timers[0x71];
        // The reference was written as 90 seconds in ticks (900,000,000) and is read back as 90.
        Assert.Equal((0x900UL, "MMSS", -30L, true, 90L, 24), (timer.ButtonRsn, timer.Format, timer.TimerBase, timer.IsDownCounter, timer.TimerReference, timer.FontSize));
        Assert.Equal(2, timers.EntryCount);

        // This read names only 0x72, so 0x71 is dropped, and the indexer returns null for it.
        timers.ReadExpress(Tree(Obj(EExpress.TIMER_TIMER, 0x72)), collector);

        Assert.Equal(0x72UL, Assert.Single(timers).Rsn);
        Assert.Null(timers[0x71]);
    }
}
