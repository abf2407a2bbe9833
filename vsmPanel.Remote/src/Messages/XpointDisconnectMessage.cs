/*
 * Sends an Xpoint disconnect for one target, under the XpointDisconnect hint, as an empty
 * Disconnect element carrying only the Target RSN.
 */
using System.Xml;

namespace vsmPanel.Remote.Messages
{
    /// <summary>
    /// Creates a <see cref="XmlMessage"/> containing an Xpoint disconnect command
    /// </summary>
    public sealed class XpointDisconnectMessage : XmlMessage
    {
        private readonly ulong _targetRsn;

        public XpointDisconnectMessage(ulong targetRsn)
                : base(RemoteMessageHint.XpointDisconnect)
        {
            _targetRsn = targetRsn;
        }

        protected override void RenderXml(XmlWriter writer)
        {
            writer.WriteStartElement("Disconnect");
            writer.WriteAttributeString("Target", _targetRsn.ToRsnString());
            writer.WriteEndElement();
        }
    }
}
