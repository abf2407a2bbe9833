/*
 * Pairs a reporting entry with an alarm passed in explicitly, so Name and Alarm come from that
 * alarm instead of from a lookup through the report's trigger.
 */
namespace vsmPanel.Data.AlarmBinding
{
  public class AlarmReportingNode : ReportingNode
  {
    #region Constructors
    public AlarmReportingNode(Alarm alarm, ReportingEntry report) : base(report)
    {
      Lanrotor.Common.Validation.Contract.ArgumentNotNull(alarm, "alarm");

      this.Alarm = alarm;
    }
    #endregion

    #region Properties
    public override string Name
    {
      get { return Alarm.Name; } 
    }

    public override Alarm Alarm
    {
      get;
    }
    #endregion
  }
}
