/*
 * Builds an alarm selection command. It reuses the report, page item and state fields inherited
 * from ReportSelectionMessage and adds an action, an alarm RSN and an optional entry index. These
 * are written as attributes of a Commands/AlarmSelection element.
 */
using vsmPanel.Base;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace vsmPanel.Remote.Messages
{
    public sealed class AlarmSelectionMessage : ReportSelectionMessage
    {
        public AlarmSelectionMessage()
        {
            // The base constructor sets the EventSelection hint, so this line overwrites it to tag
            // the message as an alarm selection.
            Hint = RemoteMessageHint.AlarmSelection;
        }

        public string Action { get; set; }

        public ulong AlarmRsn { get; set; }

        public int? EntryIndex { get; set; }

        /// <summary>
        /// Action and State must be non-null here, because the XAttribute constructor rejects a
        /// null value.
        /// </summary>
        protected override void RenderXml(XmlWriter writer)
        {
            var xml = new XElement("Commands",
                            new XElement("AlarmSelection",
                                new XAttribute("Action", Action),
                                new XAttribute("Alarm", AlarmRsn.ToRsnString()),
                                new XAttribute("Event", ReportRsn.ToRsnString()),
                                new XAttribute("PageItem", PageItemRsn.ToRsnString()),
                                new XAttribute("State", State)));
            // Entry is added only when an index is set, so a null index produces no Entry
            // attribute at all.
            if (EntryIndex != null)
            {
                xml.Element("AlarmSelection")?.Add(new XAttribute("Entry", EntryIndex.Value.ToString()));
            }
            xml.Save(writer);
        }
    }
}
