/*
 * Reads one alarm into an AlarmHolder backed by a ReportingHolder, then gives it reports at
 * different stages and checks the alarm's state, whether it is lit and whether the report goes to
 * history. The theory reads each report on its own and hands it straight to the alarm. The last
 * test sends reports through the ReportingHolder in batches, so the holder passes them on to the
 * alarm.
 */
using vsmPanel;
using vsmPanel.Data;
using vsmPanel.Lib.Drawing;
using Xunit;
using static vsmPanel.Tests.Data.Ex;

namespace vsmPanel.Tests.Data;

public class AlarmTests
{
    const ulong AlarmRsn = 0xA1, ReportRsn = 0xB1;
    /// <summary>
    /// Ten minutes in the past, so every offset used below, up to At(4), still lies before the
    /// DateTime.Now that IsHistoryReport is given.
    /// </summary>
    static readonly DateTime Raised = DateTime.Now.AddMinutes(-10);

    /// <summary>
    /// History is kept, so the last test can find the finished report in History.
    /// </summary>
    readonly ReportingHolder _reports = new(deleteHistoryReports: false);
    readonly AlarmHolder _alarms;
    readonly Collector _collector = new();

    public AlarmTests()
    {
        _alarms = new AlarmHolder(_reports);
        // The state info container is indexed by the AlarmState value, here Signaled with a red
        // background.
        _alarms.ReadAlarm(Node(Obj(EExpress.ALARM, AlarmRsn,
            Str(EExpress.NAME, "Fire"), Str(EExpress.NICKNAME, "FIRE"), Bool(EExpress.IS_ACKNOWLEDGE_REQUIRED, true),
            Indexed(EExpress.ALARM_STATE_INFO, (uint)AlarmState.Signaled, Rgb(EExpress.ALARM_BG_COLOR, 255, 0, 0)))), _collector);
        _alarms.EndUpdate();
    }

    /// <summary>
    /// Every report uses ReportRsn, so successive reads in the last test update one entry instead
    /// of adding new ones.
    /// </summary>
    static byte[] ReportRecord(params byte[][] attributes) => Obj(EExpress.eeExpress_ReportingEntry, ReportRsn, attributes);

    /// <summary>
    /// File time a number of minutes after Raised; At(3), for example, is seven minutes before the
    /// test runs.
    /// </summary>
    static long At(int minutes) => Raised.AddMinutes(minutes).ToFileTime();

    /// <summary>
    /// Only the row with both an end and an acknowledgement reaches Idle and history. Acknowledging
    /// alone unlights the alarm, and ending alone leaves it lit.
    /// </summary>
    public static TheoryData<string, long, long, long, AlarmState, bool, bool> Stages => new()
    {
        // stage, end, acknowledged, in process (file times, 0: not yet), state, lit, moves to history
        { "raised", 0, 0, 0, AlarmState.Signaled, true, false },
        { "acknowledged", 0, At(1), 0, AlarmState.Signaled, false, false },
        { "in process", 0, At(1), At(2), AlarmState.Processing, false, false },
        { "ended unacknowledged", At(3), 0, 0, AlarmState.Signaled, true, false },
        { "ended and acknowledged", At(3), At(4), 0, AlarmState.Idle, false, true },
    };

    [Theory]
    [MemberData(nameof(Stages))]
    public void Alarm_state_follows_its_report(string stage, long end, long acknowledged, long inProcess, AlarmState state, bool lit, bool history)
    {
        var alarm = _alarms[AlarmRsn];
        var report = new ReportingEntry();
        report.ReadExpress(Node(ReportRecord(Time(EExpress.wdBegin, Raised), Rsn(EExpress.wdObjGuid, AlarmRsn),
            Long(EExpress.wdEnd, end), Long(EExpress.wdAcknowledged, acknowledged), Long(EExpress.wdInProcess, inProcess))), _collector);

        Assert.Equal((ReportRsn, AlarmRsn, CreationDisposition.Existing), (report.Rsn, report.Trigger, report.CreationDisposition));
        // Assert.True with the stage as its message names the failing row.
        Assert.True(state == alarm.IdentifyState(report), stage);
        Assert.Equal(lit, Alarm.IsOn(alarm, state, report));
        Assert.Equal(history, _reports.History.IsHistoryReport(report, DateTime.Now));
    }

    [Fact]
    public void Alarm_reads_its_names_and_state_colours()
    {
        var alarm = _alarms[AlarmRsn];

        Assert.Equal(("Fire", "FIRE", true), (alarm.Name, alarm.AlarmLabel, alarm.IsAcknowledgeRequired));
        Assert.Equal(ColorArgb.FromRgb(255, 0, 0), alarm.GetStateInfo(AlarmState.Signaled).BackgroundColor);
        Assert.True(alarm.ShowSignaledOnly);
    }

    [Fact]
    public void AlarmStack_read_again_lists_each_member_once()
    {
        var stack = Node(Obj(EExpress.ALARM_STACK, 0xA2, Str(EExpress.NAME, "Fires"), List(EExpress.ALARM_STACK_ALARMS, Rsn(EExpress.ALARM, AlarmRsn))));

        _alarms.ReadAlarm(stack, _collector);
        _alarms.ReadAlarm(stack, _collector);
        _alarms.EndUpdate();

        // Reading the same stack twice must not list the contained alarm twice.
        Assert.Equal(new[] { AlarmRsn }, ((AlarmStack)_alarms[0xA2]).ContainedAlarmRsns);
    }

    [Fact]
    public void ReportingHolder_feeds_the_alarm_and_moves_an_ended_acknowledged_report_to_history()
    {
        // Each call is one batch; later calls carry only the attributes that change, under the
        // same rsn.
        void Report(params byte[][] attributes)
        {
            _reports.BeginUpdate();
            _reports.ReadReport(Node(ReportRecord(attributes)), _collector);
            _reports.EndUpdate();
        }

        Assert.Equal(AlarmState.Idle, _alarms[AlarmRsn].IdentifyState(out _));

        Report(Time(EExpress.wdBegin, Raised), Rsn(EExpress.wdObjGuid, AlarmRsn), Rsn(EExpress.wdLayTarRegPQN, 0x55));
        Assert.Equal(AlarmState.Signaled, _alarms[AlarmRsn].IdentifyState(out var report));
        Assert.Equal(ReportRsn, report.Rsn);

        Report(Long(EExpress.wdInProcess, At(1)));
        Assert.Equal(AlarmState.Processing, _alarms[AlarmRsn].IdentifyState(out _));
        Assert.True(_reports.IsTargetInProcess(0x55));

        // Clearing wdInProcess to 0 together with the end and the acknowledgement moves the report
        // out of the live holder and into History as the same instance.
        Report(Long(EExpress.wdEnd, At(2)), Long(EExpress.wdAcknowledged, At(3)), Long(EExpress.wdInProcess, 0));
        Assert.Equal(AlarmState.Idle, _alarms[AlarmRsn].IdentifyState(out _));
        Assert.Null(_reports[ReportRsn]);
        Assert.Same(report, _reports.History[ReportRsn]);
    }
}
