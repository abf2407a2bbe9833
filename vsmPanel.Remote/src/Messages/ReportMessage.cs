/*
 * Sends one reporting entry as XML. XmlGenerator builds a ReportingEvent element holding the
 * creation disposition as a number, the RSN and, except for reset reports, the comment.
 */
using System.Xml;
using vsmPanel.Base;
using vsmPanel.Data;
using vsmPanel.Lib.Xml;

namespace vsmPanel.Remote.Messages
{
    public sealed class ReportMessage : XmlMessage
    {
        private readonly ReportingEntry _report;

        public ReportMessage(ReportingEntry report) : base(RemoteMessageHint.ReportingEntry) => _report = report;

        protected override void RenderXml(XmlWriter writer) => ReportingEntryToXml(_report).WriteTo(writer);

        private static XmlNode ReportingEntryToXml(ReportingEntry report)
        {
            var disposition = report.CreationDisposition;

            var gen = new XmlGenerator("ReportingEvent");
            // The enum is cast to int so that the disposition is sent as its numeric value, not
            // its name.
            gen.NewElement("CreationDisposition", ((int) disposition).ToString());
            gen.NewElement("RSN", report.Rsn.ToRsnString());

            // A ResetReport carries no comment, so the Comment element is left out for it.
            if (disposition != CreationDisposition.ResetReport)
            {
                gen.NewElement("Comment", report.Comment);
            }

            return gen.Finish();
        }
    }
}
