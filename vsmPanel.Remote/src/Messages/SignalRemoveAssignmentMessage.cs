/*
 * Clears a target's assignment by sending a Connect element whose Source attribute is the literal
 * text null, under the XpointConnect hint.
 */
using System.Xml;

namespace vsmPanel.Remote.Messages
{
    public sealed class SignalRemoveAssignmentMessage : XmlMessage
    {
        private readonly ulong _targetRsn;
        private readonly ulong _viewRsn;

        public SignalRemoveAssignmentMessage(ulong targetRsn, ulong viewRsn)
                : base(RemoteMessageHint.XpointConnect)
        {
            _targetRsn = targetRsn;
            _viewRsn = viewRsn;
        }

        protected override void RenderXml(XmlWriter writer)
        {
            writer.WriteStartElement("Connect");
            writer.WriteAttributeString("Target", _targetRsn.ToRsnString());
            // View is written even when 0, unlike in XpointConnectMessage.
            writer.WriteAttributeString("Source", "null");
            writer.WriteAttributeString("View", _viewRsn.ToRsnString());
            writer.WriteEndElement();
        }
    }
}
