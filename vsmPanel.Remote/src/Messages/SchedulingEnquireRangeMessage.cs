/*
 * Requests the scheduled events in a time range, sent with the SchedulingEnquireRange hint as
 * Commands/EnquireScheduledEvents/Range with Begin and End attributes.
 */
using System;
using System.Xml;
using Lanrotor.Common.Validation;

namespace vsmPanel.Remote.Messages
{
    /// <summary>
    /// Creates a <see cref="XmlMessage"/> describing the range of events we want to dowload
    /// </summary>
    public sealed class SchedulingEnquireRangeMessage : XmlMessage
    {
        private readonly DateTime _begin;
        private readonly DateTime _end;

        public SchedulingEnquireRangeMessage(DateTime begin, DateTime end)
            : base(RemoteMessageHint.SchedulingEnquireRange)
        {
            // Rejects empty and reversed ranges; begin equal to end already throws
            // ArgumentException.
            Contract.IsTrue<ArgumentException>(begin < end, () =>
                new ArgumentException("invalid range"));

            _begin = begin;
            _end = end;
        }

        protected override void RenderXml(XmlWriter writer)
        {
            writer.WriteStartElement("Commands");
            writer.WriteStartElement("EnquireScheduledEvents");
            writer.WriteStartElement("Range");
            // Both bounds are Windows file times in 16-digit hex; ToFileTime converts to UTC first
            // and throws for dates before 1601.
            writer.WriteAttributeString("Begin", _begin.ToFileTime().ToString("X16"));
            writer.WriteAttributeString("End", _end.ToFileTime().ToString("X16"));
            writer.WriteEndElement(); // Range
            writer.WriteEndElement(); // EnquireScheduledEvents
            writer.WriteEndElement(); // Commands
        }
    }
}
