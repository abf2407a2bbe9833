/*
 * Asks for the reports of one calendar day. It is rendered as Commands/EnquireReports/Date, with
 * the day encoded as a file time in hexadecimal.
 */
using vsmPanel.Base;
using System;
using System.Xml;

namespace vsmPanel.Remote.Messages
{
    public sealed class EnquireReportsMessage : XmlMessage
    {
        /// <summary>
        /// Taking Date drops the time of day, so any timestamp on the same day produces the same
        /// request.
        /// </summary>
        public EnquireReportsMessage(DateTime date) : base(RemoteMessageHint.EnquireReports) => Date = date.Date;

        public DateTime Date { get; }

        protected override void RenderXml(XmlWriter writer)
        {
            writer.WriteStartElement("Commands");
            writer.WriteStartElement("EnquireReports");
            writer.WriteStartElement("Date");
            // X16 pads the value to sixteen uppercase hex digits; for example, 255 would become
            // 00000000000000FF.
            writer.WriteString(Date.ToFileTime().ToString("X16"));
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
