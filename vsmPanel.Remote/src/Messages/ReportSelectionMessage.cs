/*
 * Selects a report on a page item with a given state. It is rendered as a Commands/EventSelection
 * element with Event, PageItem and State attributes; AlarmSelectionMessage extends it.
 */
using vsmPanel.Base;
using System.Xml;
using System.Xml.Linq;

namespace vsmPanel.Remote.Messages
{
    public class ReportSelectionMessage : XmlMessage
    {
        public ReportSelectionMessage() : base(RemoteMessageHint.EventSelection)
        {
        }

        public ulong ReportRsn { get; set; }

        public ulong PageItemRsn { get; set; }

        /// <summary>
        /// State must be non-null when the message is rendered, because XAttribute does not accept
        /// a null value.
        /// </summary>
        public string State { get; set; }

        protected override void RenderXml(XmlWriter writer)
        {
            var xml = new XElement("Commands",
                new XElement("EventSelection",
                    new XAttribute("Event", ReportRsn.ToRsnString()),
                    new XAttribute("PageItem", PageItemRsn.ToRsnString()),
                    new XAttribute("State", State)));
            xml.Save(writer);
        }
    }
}
