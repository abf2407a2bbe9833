/*
 * Applies one action to several report/alarm pairs on a page item at once. It is rendered as
 * Commands/AlarmSelectionMulti with Action and PageItem attributes and a Reports list of Entry
 * elements.
 */
using vsmPanel.Base;
using System;
using System.Collections.Generic;
using System.Xml;

namespace vsmPanel.Remote.Messages
{
    public sealed class MultiReportSelectionMessage : XmlMessage
    {
        public MultiReportSelectionMessage() : base(RemoteMessageHint.MultiReportSelection)
        {
        }

        public string Action { get; set; }

        public ulong PageItemRsn { get; set; }

        /// <summary>
        /// In each tuple, Item1 is the report RSN and Item2 is the alarm RSN; they are written to
        /// the Report and Alarm attributes.
        /// </summary>
        public IEnumerable<Tuple<ulong, ulong>> AlarmReports { get; set; }

        protected override void RenderXml(XmlWriter writer)
        {
            writer.WriteStartElement("Commands");
            writer.WriteStartElement("AlarmSelectionMulti");
            writer.WriteAttributeString("Action", Action);
            writer.WriteAttributeString("PageItem", PageItemRsn.ToRsnString());
            // A null sequence leaves out Reports entirely, while an empty sequence still writes an
            // empty Reports element.
            if (AlarmReports != null)
            {
                writer.WriteStartElement("Reports");
                foreach (var alarmReport in AlarmReports)
                {
                    writer.WriteStartElement("Entry");
                    writer.WriteAttributeString("Report", alarmReport.Item1.ToRsnString());
                    writer.WriteAttributeString("Alarm", alarmReport.Item2.ToRsnString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            // These two calls close AlarmSelectionMulti and then Commands.
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
