/*
 * Requests an Xpoint connection from a source to a target, under the XpointConnect hint, as an
 * empty Connect element.
 */
using System.Xml;

namespace vsmPanel.Remote.Messages
{
    public sealed class XpointConnectMessage : XmlMessage
    {
        private readonly ulong _targetRsn;
        private readonly ulong _sourceRsn;
        private readonly ulong _viewRsn;

        public XpointConnectMessage(ulong targetRsn, ulong sourceRsn, ulong viewRsn)
                : base(RemoteMessageHint.XpointConnect)
        {
            _targetRsn = targetRsn;
            _sourceRsn = sourceRsn;
            _viewRsn = viewRsn;
        }

        /// <summary>
        /// Passes view 0, which leaves out the View attribute.
        /// </summary>
        public XpointConnectMessage(ulong targetRsn, ulong sourceRsn)
                : this(targetRsn, sourceRsn, 0)
        {
        }

        protected override void RenderXml(XmlWriter writer)
        {
            writer.WriteStartElement("Connect");
            writer.WriteAttributeString("Target", _targetRsn.ToRsnString());
            writer.WriteAttributeString("Source", _sourceRsn.ToRsnString());

            // 0 means no view; any other view RSN is added as a View attribute.
            if (_viewRsn != 0L)
            {
                writer.WriteAttributeString("View", _viewRsn.ToRsnString());
            }

            writer.WriteEndElement();
        }
    }
}
