/*
 * Wraps one named command and its value for a scheduled event in a Commands element, sent with the
 * SchedulingCommand hint. The constructor fixes which event is addressed. Command and Value are
 * set afterwards and are read only at render time.
 */
using Lanrotor.Common.Validation;
using System.Xml;
using System.Xml.Linq;
using vsmPanel.Data;

namespace vsmPanel.Remote.Messages
{
    /// <summary>
    /// Creates a <see cref="XmlMessage"/> containing a command for a ScheduledEvent
    /// </summary>
    public sealed class SchedulingCommandMessage : XmlMessage
    {
        private readonly bool _isNewEvent;
        private readonly ulong _eventRsn;

        public SchedulingCommandMessage(ScheduledEvent scheduledEvent)
            : base(RemoteMessageHint.SchedulingCommand)
        {
            Contract.ArgumentNotNull(scheduledEvent, nameof(scheduledEvent));

            // A new event is addressed by CreationId in a CreationID attribute; any other event is
            // addressed by Rsn in an rsn attribute.
            _isNewEvent = scheduledEvent.CreationDisposition == CreationDisposition.Create;
            _eventRsn = _isNewEvent ? scheduledEvent.CreationId : scheduledEvent.Rsn;
        }

        public string Command { get; set; }
        public string Value { get; set; }

        protected override void RenderXml(XmlWriter writer)
        {
            // Command becomes the child element's name, so it must hold a valid XML name before
            // rendering; Value becomes that element's text.
            var x = new XElement("Commands",
                          new XElement(Command,
                              new XAttribute(_isNewEvent ? "CreationID" : "rsn", _eventRsn.ToRsnString()), Value));
            x.Save(writer);
        }
    }
}
