using vsmPanel;
using vsmPanel.Data;
using vsmPanel.Lib.Drawing;
using Xunit;
using static vsmPanel.Tests.Data.Ex;

namespace vsmPanel.Tests.Data;

public class AlarmTests
{
    const ulong AlarmRsn = 0xA1, ReportRsn = 0xB1;
    static readonly DateTime Raised = DateTime.Now.AddMinutes(-10);

    readonly ReportingHolder _reports = new(deleteHistoryReports: false);
    readonly AlarmHolder _alarms;
    readonly Collector _collector = new();

    public AlarmTests()
    {
        _alarms = new AlarmHolder(_reports);
        _alarms.ReadAlarm(Node(Obj(EExpress.ALARM, AlarmRsn,
            Str(EExpress.NAME, "Fire"), Str(EExpress.NICKNAME, "FIRE"), Bool(EExpress.IS_ACKNOWLEDGE_REQUIRED, true),
            Indexed(EExpress.ALARM_STATE_INFO, (uint)AlarmState.Signaled, Rgb(EExpress.ALARM_BG_COLOR, 255, 0, 0)))), _collector);
        _alarms.EndUpdate();
    }

    void Report(params byte[][] attributes)
    {
        _reports.BeginUpdate();
        _reports.ReadReport(Node(Obj(EExpress.eeExpress_ReportingEntry, ReportRsn, attributes)), _collector);
        _reports.EndUpdate();
    }

    AlarmState State(out ReportingEntry report) => _alarms[AlarmRsn].IdentifyState(out report);

    [Fact]
    public void Alarm_state_follows_its_report_from_raised_through_acknowledged_and_processing()
    {
        var alarm = _alarms[AlarmRsn];
        Assert.Equal("FIRE", alarm.AlarmLabel);
        Assert.Equal(ColorArgb.FromRgb(255, 0, 0), alarm.GetStateInfo(AlarmState.Signaled).BackgroundColor);
        Assert.Equal(AlarmState.Idle, State(out _));

        Report(Time(EExpress.wdBegin, Raised), Long(EExpress.wdEnd, 0), Rsn(EExpress.wdObjGuid, AlarmRsn), Str(EExpress.wdName, "Fire"),
            Rsn(EExpress.wdLayTarRegPQN, 0x55));
        Assert.Equal(AlarmState.Signaled, State(out var report));
        Assert.Equal(ReportRsn, report.Rsn);
        Assert.True(Alarm.IsOn(alarm, AlarmState.Signaled, report));

        Report(Time(EExpress.wdAcknowledged, Raised.AddMinutes(1)), Str(EExpress.wdAcknowledgedBy, "op"));
        Assert.Equal(AlarmState.Signaled, State(out report));
        Assert.Equal("op", report.AcknowledgedBy);
        Assert.False(Alarm.IsOn(alarm, AlarmState.Signaled, report));

        Report(Time(EExpress.wdInProcess, Raised.AddMinutes(2)));
        Assert.Equal(AlarmState.Processing, State(out _));
        Assert.True(_reports.IsTargetInProcess(0x55));
    }

    [Theory]
    [InlineData(true, AlarmState.Idle, true)]
    [InlineData(false, AlarmState.Signaled, false)]
    public void An_ended_report_leaves_the_alarm_only_once_acknowledged(bool acknowledged, AlarmState expected, bool inHistory)
    {
        Assert.Equal(AlarmState.Idle, State(out _));
        Report(Time(EExpress.wdBegin, Raised), Rsn(EExpress.wdObjGuid, AlarmRsn));

        Report(Time(EExpress.wdEnd, Raised.AddMinutes(5)), Long(EExpress.wdAcknowledged, acknowledged ? Raised.AddMinutes(6).ToFileTime() : 0));

        Assert.Equal(expected, State(out _));
        Assert.Equal(inHistory, _reports.History[ReportRsn] != null);
        Assert.Equal(!inHistory, _reports[ReportRsn] != null);
    }
}
