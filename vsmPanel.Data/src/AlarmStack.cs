/*
 * Represents an alarm stack: a list of member alarm Rsns that presents itself as whichever member
 * is in front. IdentifyState walks the members in stored order, resolving each Rsn through the
 * owning holder. The first member whose report exists and passes IsStackPopup becomes the front.
 * The virtual properties, state colours and AlarmRsn then follow that front member and fall back
 * to the stack's own values when there is none. Only IdentifyState recomputes the front, so
 * forwarded values reflect its last call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using vsmPanel.Lib.Collections.Extensions;
using vsmPanel.Lib.Extensions;
using vsmPanel.Transport;

namespace vsmPanel.Data
{
    public class AlarmStack : Alarm
    {
        public IEnumerable<ulong> ContainedAlarmRsns { get => _alarms; }
        public string StackName { get; private set; }
        public bool ShowAlarmName { get; private set; }

        internal override void NotifyReportsUpdate(EntriesUpdateEventArgs<ReportingEntry> e)
        {
            // AlarmStackに直接関係しない
        }

        internal AlarmStack(AlarmHolder owner) : base(owner)
        {
        }

        /// <summary>
        /// Each forwarded property uses the front member's value, and the stack's own attribute
        /// only when no member is in front.
        /// </summary>
        public override bool IsAcknowledgeRequired => Front?.IsAcknowledgeRequired ?? base.IsAcknowledgeRequired;
        public override string LogIdle => Front?.LogIdle ?? base.LogIdle;
        public override string LogInstructions => Front?.LogInstructions ?? base.LogInstructions;
        public override string LogSignaled => Front?.LogSignaled ?? base.LogSignaled;

        public override string Name
        {
            get
            {
                var alarm = Front;

                string StackNameWithAlarmName(string stackName, string alarmName) => alarmName.IsVisible() ? stackName + System.Environment.NewLine + alarmName : stackName;

                if (alarm != null)
                {
                    return ShowAlarmName ? StackNameWithAlarmName(StackName, alarm.Name) : StackNameWithAlarmName(StackName, alarm.NickName);
                }

                return StackName;
            }
        }

        public override ulong AlarmRsn => Front?.AlarmRsn ?? base.Rsn;
        public override int Priority => Front?.Priority ?? base.Priority;
        public override int ViewType => Front?.ViewType ?? base.ViewType;
        public override bool ShowAcknowledged => Front?.ShowAcknowledged ?? base.ShowAcknowledged;
        public override string NickName => Front?.NickName ?? base.NickName;

        public override AlarmStateInfo GetStateInfo(AlarmState eState)
        {
            var alarm = Front;
            if (alarm != null)
            {
                return alarm.GetStateInfo(eState);
            }

            return base.GetStateInfo(eState);
        }

        public override AlarmState IdentifyState(out ReportingEntry report)
        {
            // Clears the front first, so a call where no member qualifies leaves no front and
            // returns Idle with a null report. Members without a report are skipped, and nuisance
            // members never qualify because IsStackPopup rejects them.
            report = null;

            _frontIndex = -1;
            var alarms = ContainedAlarms;
            for (var index = 0; index < alarms.Length; index++)
            {
                var containedAlarm = alarms[index];
                var state = containedAlarm.IdentifyState(out var containedReport);

                // 判定
                if (containedReport is not null && IsStackPopup(containedAlarm, state, containedReport))
                {
                    _frontIndex = index;
                    report = containedReport;
                    return state;
                }
            }

            return AlarmState.Idle;
        }

        public override string ToString()
        {
            var buffer = new StringBuilder();

            var alarms = ContainedAlarms;

            buffer.AppendFormat("AlarmStack : (Name={0}, Label={1}, Rsn={2:X8}, IsNuisance={3}, IsNuisanceEnabled={4}\r\n",
                Name, AlarmLabel, Rsn, IsNuisance, IsNuisanceEnabled);

            buffer.AppendFormat("  FrontIndex={0}\r\n", _frontIndex);
            if (_frontIndex >= 0 && _frontIndex < alarms.Length)
            {
                buffer.AppendFormat("  FrontAlarm={0}\r\n", alarms[_frontIndex]);
            }

            buffer.AppendLine("  All Alarms:");
            alarms.ForEach(alarm => buffer.AppendLine(alarm.ToString()));

            buffer.Append(")");

            return buffer.ToString();
        }

        #region Read

        protected override bool ReadExpressAttribute(ExpressNode node)
        {
            switch (node.Id)
            {
                // The NAME attribute fills StackName instead of the inherited Name, which this
                // class computes.
                case EExpress.NAME:
                    StackName = node.GetValue<string>();
                    break;
                case EExpress.ALARM_STACK_SHOW_ALARM_NAME:
                    ShowAlarmName = node.GetValue<bool>();
                    break;
                default:
                    return base.ReadExpressAttribute(node);
            }

            return true;
        }

        protected override bool ReadExpressContainer(ExpressNode node, IRefreshableCollector collector)
        {
            switch (node.Id)
            {
                case EExpress.ALARM_STACK_ALARMS:
                    ReadAlarms(node, collector);
                    break;
                default:
                    return base.ReadExpressContainer(node, collector);
            }

            return true;
        }

        /// <summary>
        /// Recomputed on every access from the holder; Rsns the holder does not contain are
        /// dropped, so positions count only present members.
        /// </summary>
        private Alarm[] ContainedAlarms => _alarms
            .Select(rsn => new { rsn, alarm = Owner[rsn] })
            .Where(a => a.alarm is not null)
            .Select(a => a.alarm)
            .ToArray();

        private Alarm Front
        {
            get
            {
                var alarms = ContainedAlarms;
                if (_frontIndex >= 0 && _frontIndex < alarms.Length)
                {
                    return alarms[_frontIndex];
                }

                return null;
            }
        }

        /// <summary>
        /// Index into ContainedAlarms, set by IdentifyState and -1 when no member qualified. As a
        /// field it starts at 0, so before the first IdentifyState call Front is the first present
        /// member.
        /// </summary>
        private int _frontIndex;
        private readonly List<ulong> _alarms = new List<ulong>();

        private void ReadAlarms(ExpressNode node, IRefreshableCollector collector)
        {
            var alarms = node
                .Where(childNode => childNode.Id == EExpress.ALARM)
                .Select(childNode => childNode.GetValue<ulong>());
            // Replaces rather than appends, so reading the same stack again does not accumulate Rsns.
            _alarms.Clear();
            // Member order follows the child nodes, and IdentifyState checks members in that
            // order.
            _alarms.AddRange(alarms);
        }

        #endregion
    }
}
