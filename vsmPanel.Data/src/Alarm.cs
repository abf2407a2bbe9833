/*
 * Models an alarm read from an express node. It decides, from the reporting entries tied to it,
 * which AlarmState the alarm is in and whether it is on or should pop up. On the first
 * IdentifyState(out) call the alarm caches the owner's reports whose Trigger equals its Rsn, and
 * the AlarmHolder then relays each report update to NotifyReportsUpdate to keep that cache
 * current. IdentifyState(report) classifies one report, IsOn and IsPopup combine that state with
 * acknowledgement and the alarm's settings, and GetStateInfo returns the per-state colours that
 * ReadState stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Lanrotor.Common.Validation;

using vsmPanel.Lib;
using vsmPanel.Lib.Collections;
using vsmPanel.Lib.Collections.Extensions;
using vsmPanel.Lib.Drawing;
using vsmPanel.Lib.Extensions;
using vsmPanel.Transport;

namespace vsmPanel.Data
{
    public class Alarm : DataObject
    {
        /// <summary>
        /// Priority levels spaced ten apart around zero; Priority itself holds whatever integer the
        /// PRIORITY attribute supplies and is not limited to these.
        /// </summary>
        public const int PriorityLowest = -20;
        public const int PriorityLow = -10;
        public const int PriorityNormal = 0;
        public const int PriorityHigh = 10;
        public const int PriorityCritical = 20;

        /// <summary>
        /// True while ViewType is 1, which is also the value the constructor sets, so an alarm read
        /// without a VIEW_TYPE attribute shows signalled only.
        /// </summary>
        public bool ShowSignaledOnly { get => ViewType == 1; }
        /// <summary>
        /// Uses NickName when IsVisible accepts it, otherwise Name.
        /// </summary>
        public string AlarmLabel { get => NickName.IsVisible() ? NickName : Name; }
        /// <summary>
        /// Plain alarms report their own Rsn; AlarmStack overrides this to report its front
        /// member's.
        /// </summary>
        public virtual ulong AlarmRsn => Rsn;

        public virtual string Name { get; private set; }
        public virtual string LogSignaled { get; private set; }
        public virtual string LogIdle { get; private set; }
        public virtual string LogInstructions { get; private set; }
        public virtual bool IsAcknowledgeRequired { get; private set; }
        public virtual int Priority { get; private set; }
        public virtual int ViewType { get; private set; }
        public virtual bool ShowAcknowledged { get; private set; }
        public virtual string NickName { get; private set; }
        public bool IsNuisance { get; private set; }
        public bool IsNuisanceEnabled { get; private set; }
        public string VoiceMessage { get; private set; }
        /// <summary>
        /// Holder that created this alarm; it supplies the report list and, for stacks, the lookup
        /// of member alarms by Rsn.
        /// </summary>
        internal AlarmHolder Owner { get; }

        internal Alarm(AlarmHolder owner)
        {
            Contract.ArgumentNotNull(owner, nameof(owner));

            Owner = owner;
            ViewType = 1; // Signalled
        }

        /// <summary>
        /// An alarm is on while Signaled or Processing and the report is not acknowledged, or while
        /// Idle if acknowledgement is required and a report exists but is still unacknowledged. A
        /// null report counts as unacknowledged, so Signaled with no report is on, while Idle with
        /// no report is off. Any other state is off.
        /// </summary>
        public static bool IsOn(Alarm alarm, AlarmState state, ReportingEntry report)
        {
            Contract.ArgumentNotNull(alarm, nameof(alarm));

            var acknowledged = (report != null && report.IsAcknowledged);
            var waitForAck = alarm.IsAcknowledgeRequired && report != null;

            switch (state)
            {
                case AlarmState.Idle:
                    return (waitForAck && !acknowledged);
                case AlarmState.Signaled:
                case AlarmState.Processing:
                    return !acknowledged;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Stacks use the stack rules. For a signalled-only alarm, only an infinite, unacknowledged
        /// report pops up, whatever the state; otherwise popup follows IsOn.
        /// </summary>
        public static bool IsPopup(Alarm alarm, AlarmState state, ReportingEntry report)
        {
            if (alarm is AlarmStack)
            {
                return IsStackPopup(alarm, state, report);
            }

            if (alarm.ShowSignaledOnly)
            {
                return report != null && report.IsInfinite && !report.IsAcknowledged;
            }

            return IsOn(alarm, state, report);
        }

        /// <summary>
        /// Popup rule for stacks and their members. Nuisance alarms never pop up, and a
        /// signalled-only alarm also pops up with an acknowledged infinite report when
        /// ShowAcknowledged is set.
        /// </summary>
        protected static bool IsStackPopup(Alarm alarm, AlarmState state, ReportingEntry report)
        {
            if (alarm.IsNuisance)
            {
                return false;
            }

            if (alarm.ShowSignaledOnly) // show only signalled
            {
                return report != null && report.IsInfinite && (!report.IsAcknowledged || alarm.ShowAcknowledged);
            }

            var on = IsOn(alarm, state, report);
            // Example: Signaled with an acknowledged report gives on = false, so the result is
            // ShowAcknowledged; Idle with the same report skips this branch and returns false.
            if (!on && state != AlarmState.Idle && report.IsAcknowledged)
            {
                return alarm.ShowAcknowledged;
            }

            return on;
        }

        /// <summary>
        /// Classifies a single report. It is active when infinite, or when acknowledgement is
        /// required but not yet given, and an active report is Processing if IsInProcess, otherwise
        /// Signaled. Example: a non-infinite, unacknowledged report on an alarm that requires
        /// acknowledgement and is not in process gives Signaled; once acknowledged it drops to
        /// Idle.
        /// </summary>
        public AlarmState IdentifyState(ReportingEntry report)
        {
            Contract.ArgumentNotNull(report, nameof(report));

            var acknowledged = report.IsAcknowledged;

            if (report.IsInfinite || (!acknowledged && IsAcknowledgeRequired))
            {
                if (!report.IsInProcess)
                {
                    return AlarmState.Signaled;
                }

                return AlarmState.Processing;
            }

            return AlarmState.Idle;
        }

        /// <summary>
        /// Returns the colours ReadState stored for that state; only states that appeared as
        /// ALARM_STATE_INFO containers were stored.
        /// </summary>
        public virtual AlarmStateInfo GetStateInfo(AlarmState state)
        {
            return _states[state];
        }

        /// <summary>
        /// Returns the first cached report that is not Idle, together with its state. When every
        /// cached report is Idle, it returns the first cached report, or null if there are none,
        /// with Idle. The cache is scanned in order, so earlier entries win when several are
        /// active.
        /// </summary>
        public virtual AlarmState IdentifyState(out ReportingEntry report)
        {
            // Built once from the holder's full report list; afterwards it changes only through
            // NotifyReportsUpdate.
            if (_reportCache == null)
            {
                _reportCache = Owner.Reports
                    .Where(walk => walk.Trigger == Rsn)
                    .ToList();
            }

            // Signalに戻ってないが、他に対象がある場合IdleになってもSignaledを返す

            var result = _reportCache
                .Select(walk => new { walk, state = IdentifyState(walk) })
                .Where(a => a.state != AlarmState.Idle)
                .Select(a => new { a.walk, a.state })
                .FirstOrDefault();
            if (result != null)
            {
                report = result.walk;
                return result.state;
            }

            // Idle
            report = _reportCache.FirstOrDefault();
            return AlarmState.Idle;
        }

        /// <summary>
        /// Keeps the report cache in step with a report update, considering only entries whose
        /// Trigger equals this alarm's Rsn and applying removals before additions. Nothing is done
        /// while the cache is null, because building it later reads the current list anyway.
        /// </summary>
        internal virtual void NotifyReportsUpdate(EntriesUpdateEventArgs<ReportingEntry> args)
        {
            if (_reportCache != null)
            {
                if (args.RemovedEntries != null)
                {
                    // Reports に含まれる対象
                    var entries = args.RemovedEntries
                        .Where(entry => entry.Trigger == Rsn);
                    if (entries.Any())
                    {
                        // With more than one match, the filtered query is materialised so that
                        // RemoveAll's Contains does not rerun the Where filter for every cached
                        // entry.
                        if (entries.HasMultiple())
                        {
                            entries = entries.ToArray();
                        }

                        _reportCache.RemoveAll(walk => entries.Contains(walk));
                    }
                }

                if (args.NewEntries != null)
                {
                    // Reports に含まれる対象
                    var entries = args.NewEntries
                        .Where(entry => entry.Trigger == Rsn);
                    if (entries.Any())
                    {
                        // Insert Reports
                        var comparer = new CallbackComparer<ReportingEntry>((x, y) => y.Begin.CompareTo(x.Begin));
                        foreach (var entry in entries)
                        {
                            _reportCache.SortedInsert(entry, comparer);
                        }
                    }
                }
            }
        }

        public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        public override string ToString()
        {
            // Rsn prints as eight uppercase hex digits, e.g. 255 becomes 000000FF.
            return $"Alarm : (Name={Name}, Label={AlarmLabel}, Rsn={Rsn:X8}, IsNuisance={IsNuisance}, IsNuisanceEnabled={IsNuisanceEnabled})";
        }

        private readonly IDictionary<AlarmState, AlarmStateInfo> _states = new ReferenceHash<AlarmState, AlarmStateInfo>();
        /// <summary>
        /// Reports triggered by this alarm; null until the first IdentifyState(out) call.
        /// </summary>
        private List<ReportingEntry> _reportCache;

        #region Read

        /// <summary>
        /// Handles the alarm's own attributes and returns true for them; any other id goes to the
        /// base reader. A later node with the same id overwrites the earlier value.
        /// </summary>
        protected override bool ReadExpressAttribute(ExpressNode node)
        {
            switch (node.Id)
            {
                case EExpress.NAME:
                    Name = node.GetValue<string>();
                    break;
                case EExpress.LOG_SIGNALED:
                    LogSignaled = node.GetValue<string>();
                    break;
                case EExpress.LOG_IDLE:
                    LogIdle = node.GetValue<string>();
                    break;
                case EExpress.LOG_INSTRUCTIONS:
                    LogInstructions = node.GetValue<string>();
                    break;
                case EExpress.IS_ACKNOWLEDGE_REQUIRED:
                    IsAcknowledgeRequired = node.GetValue<bool>();
                    break;
                case EExpress.PRIORITY:
                    Priority = node.GetValue<int>();
                    break;
                case EExpress.VIEW_TYPE:
                    ViewType = node.GetValue<int>();
                    break;
                case EExpress.SHOW_ACKNOWLEDGED:
                    ShowAcknowledged = node.GetValue<bool>();
                    break;
                case EExpress.NICKNAME:
                    NickName = node.GetValue<string>();
                    break;
                case EExpress.ALARM_IS_NUISANCE:
                    IsNuisance = node.GetValue<bool>();
                    break;
                case EExpress.ALARM_IS_NUISANCE_ENABLED:
                    IsNuisanceEnabled = node.GetValue<bool>();
                    break;
                case EExpress.VOICE_MESSAGE:
                    VoiceMessage = node.GetValue<string>();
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
                case EExpress.ALARM_STATE_INFO:
                    ReadState(node, collector);
                    break;
                default:
                    return base.ReadExpressContainer(node, collector);
            }

            return true;
        }

        void ReadState(ExpressNode node, IRefreshableCollector collector)
        {
            // The container's Index is taken as the AlarmState it describes.
            var state = (AlarmState)node.Index;

            var info = new AlarmStateInfo();
            foreach (var childNode in node)
            {
                switch (childNode.Id)
                {
                    case EExpress.ALARM_FG_COLOR:
                        // Black and White are passed to GetValue as the defaults for the plain
                        // colours; the blink colours stay null when their child node is absent.
                        info.ForegroundColor = childNode.GetValue<ColorArgb>(ColorArgb.Black);
                        break;
                    case EExpress.ALARM_BG_COLOR:
                        info.BackgroundColor = childNode.GetValue<ColorArgb>(ColorArgb.White);
                        break;
                    case EExpress.ALARM_BLINK_FG_COLOR:
                        info.ForegroundColorBlink = childNode.GetValue<ColorArgb>(ColorArgb.Black);
                        break;
                    case EExpress.ALARM_BLINK_BG_COLOR:
                        info.BackgroundColorBlink = childNode.GetValue<ColorArgb>(ColorArgb.White);
                        break;
                }
            }

            // A second container for the same state replaces the earlier colour set.
            _states[state] = info;
        }

        #endregion
    }

    /// <summary>
    /// Colours for one alarm state; a null blink colour means none was read.
    /// </summary>
    public class AlarmStateInfo
    {
        public ColorArgb ForegroundColor { get; set; }
        public ColorArgb BackgroundColor { get; set; }
        public ColorArgb? ForegroundColorBlink { get; set; }
        public ColorArgb? BackgroundColorBlink { get; set; }
    }
}
