/*
 * Page item that holds alarm-list settings and the set of alarm entries read from an express node
 * tree. Attribute nodes set the column count and three flags, and the AlarmEntries container is
 * turned into a fresh list of AlarmEntry values. Every other node falls through to the PageItem
 * readers. Both readers are reached through the DomObject reading loop, which sends container
 * children to ReadExpressContainer and the rest to ReadExpressAttribute.
 */
using System.Collections.Generic;
using System.Linq;
using vsmPanel.Data;
using vsmPanel.Lib.Collections;
using vsmPanel.Transport;

namespace vsmPanel.Dom
{
    public class AlarmsPageItem : PageItem
    {
        private int _columns;

        /// <summary>
        /// Null until an AlarmEntries container has been read. After that, each read replaces it as
        /// a whole and never edits it in place.
        /// </summary>
        private IEnumerable<AlarmEntry> _entries;

        private bool _isExpandingAlarmsEnabled;

        private bool _isAlarmButtonLeftClickEnabled;

        private bool _isUserInfoOnButtonsVisible;

        protected internal AlarmsPageItem(DomObjectFactory factory, Panel panel)
            : base(factory, panel)
        {
        }

        public override int ZIndex => GetSmartPageItemZIndex(this);

        public int Columns
        {
            get => _columns;
            private set => SetProperty(ref _columns, value);
        }

        public IEnumerable<AlarmEntry> Entries
        {
            get => _entries;
            private set => SetProperty(ref _entries, value);
        }

        public bool IsExpandingAlarmsEnabled
        {
            get => _isExpandingAlarmsEnabled;
            private set => SetProperty(ref _isExpandingAlarmsEnabled, value);
        }

        public bool IsAlarmButtonLeftClickEnabled
        {
            get => _isAlarmButtonLeftClickEnabled;
            private set => SetProperty(ref _isAlarmButtonLeftClickEnabled, value);
        }

        public bool IsUserInfoOnButtonsVisible
        {
            get => _isUserInfoOnButtonsVisible;
            private set => SetProperty(ref _isUserInfoOnButtonsVisible, value);
        }

        protected override bool ReadExpressAttribute(ExpressNode node, DomReadingContext context)
        {
            switch (node.Id)
            {
                case EExpress.AlarmColumn:
                    Columns = node.GetValue<int>();
                    break;

                case EExpress.IsExpandable:
                    IsExpandingAlarmsEnabled = node.GetValue<bool>();
                    break;

                case EExpress.AlarmButtonLeftClick:
                    IsAlarmButtonLeftClickEnabled = node.GetValue<bool>();
                    break;

                case EExpress.UserInfoOnButtons:
                    IsUserInfoOnButtonsVisible = node.GetValue<bool>();
                    break;

                default:
                    return base.ReadExpressAttribute(node, context);
            }

            return true;
        }

        protected override bool ReadExpressContainer(ExpressNode node, DomReadingContext context)
        {
            if (node.Id == EExpress.AlarmEntries)
            {
                ReadAlarms(node);
            }
            else
            {
                return base.ReadExpressContainer(node, context);
            }

            return true;
        }

        /// <summary>
        /// Builds a new list from the container's children. Only child containers whose Id is
        /// AlarmEntry and which carry an AlarmId node are kept. For example, entry nodes with Index
        /// 0, 1 and 2, where the middle one lacks AlarmId, give two entries with Position 0 and 2,
        /// so positions can have gaps. An empty container yields an empty list rather than null.
        /// </summary>
        private void ReadAlarms(ExpressNode node)
        {
            var entries = new CloneableValueList<AlarmEntry>();

            foreach (var alarmEntryNode in node.Where(childNode => childNode.IsContainer && childNode.Id == EExpress.AlarmEntry))
            {
                var alarmEntryId = alarmEntryNode[EExpress.AlarmId];

                if (alarmEntryId != null)
                {
                    var alarmEntry = new AlarmEntry
                    {
                        AlarmRsn = alarmEntryId.GetValue<ulong>(),
                        Position = alarmEntryNode.Index
                    };

                    entries.Add(alarmEntry);
                }
            }

            // Assigned only after the loop, so Entries goes from the old list to the complete new
            // one in a single assignment.
            Entries = entries;
        }
    }

    /// <summary>
    /// Pairs the alarm's Rsn with the Index of the node it came from.
    /// </summary>
    public struct AlarmEntry
    {
        public ulong AlarmRsn { get; set; }

        public int Position { get; set; }
    }
}
