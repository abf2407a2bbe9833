/*
 * Holds all alarms by Rsn and turns express nodes into Alarm or AlarmStack objects. During an
 * update, ReadAlarm records which alarms were created and which already existed. EndUpdate then
 * raises one EntriesUpdate with both lists and resets them for the next batch. The holder also
 * links itself to the ReportingHolder and relays each report update to every alarm it holds.
 */
using System.Collections.Generic;
using System.Linq;

using Lanrotor.Common.Validation;

using vsmPanel.Lib;
using vsmPanel.Lib.Collections;
using vsmPanel.Lib.Collections.Extensions;
using vsmPanel.Transport;

namespace vsmPanel.Data
{
    public sealed class AlarmHolder : ObservableEntryHolder<Alarm>
    {
        internal ReportingHolder Reports { get; }

        public AlarmHolder(ReportingHolder reports)
        {
            Contract.ArgumentNotNull(reports, nameof(reports));
            Reports = reports;

            // Set up in the constructor so report updates reach alarms from the start; alarms read
            // their reports through this Reports property.
            Reports.Alarms = this;
            Reports.EntriesUpdate += Reports_EntriesUpdate;
        }

        public void ReadAlarm(ExpressNode node, IRefreshableCollector collector)
        {
            var rsn = node.Rsn;
            var alarm = _alarms[rsn];

            if (alarm == null)
            {
                if (_newEntries == null)
                {
                    _newEntries = new List<Alarm>();
                }

                switch (node.Id)
                {
                    case EExpress.ALARM: // alarm
                        alarm = new Alarm(this);
                        break;
                    case EExpress.ALARM_STACK: // alarm stack
                        alarm = new AlarmStack(this);
                        break;
                    default:
                        // Unknown node ids create and read nothing; the new-entries list may
                        // already exist, and EndUpdate checks it for contents.
                        return;
                }

                _alarms[rsn] = alarm;
                _newEntries.Add(alarm);
            }
            else
            {
                if (_refreshedEntries == null)
                {
                    _refreshedEntries = new List<Alarm>();
                }
                _refreshedEntries.Add(alarm);
            }

            // The alarm is stored before it reads its node, and an existing alarm is reread in
            // place whatever the node id.
            alarm.ReadExpress(node, collector);
        }

        public override int EntryCount { get => _alarms.Count; }
        public override Alarm this[ulong rsn] => _alarms[rsn];

        public override void Clear()
        {
            // Clear and RemoveLocal change the map without raising EntriesUpdate.
            _alarms.Clear();
        }

        public override void RemoveLocal(IEnumerable<ulong> rsns)
        {
            foreach (var rsn in rsns)
            {
                _alarms.Remove(rsn);
            }
        }

        public override void EndUpdate()
        {
            // No event is raised when nothing was read since the last EndUpdate; the third
            // argument is always null here.
            if ((_newEntries != null && _newEntries.Any())
                || (_refreshedEntries != null && _refreshedEntries.Any()))
            {
                OnEntriesUpdate(new EntriesUpdateEventArgs<Alarm>(_newEntries, _refreshedEntries, null));
            }

            _newEntries = null;
            _refreshedEntries = null;
        }

        public override IEnumerator<Alarm> GetEnumerator()
        {
            return _alarms.Values.GetEnumerator();
        }

        private readonly IDictionary<ulong, Alarm> _alarms = new ReferenceHash<ulong, Alarm>(64);
        private List<Alarm> _newEntries = null;
        private List<Alarm> _refreshedEntries = null;

        private void Reports_EntriesUpdate(object sender, EntriesUpdateEventArgs<ReportingEntry> e)
        {
            _alarms.Values.ForEach(alarm => alarm.NotifyReportsUpdate(e));
        }
    }
}
