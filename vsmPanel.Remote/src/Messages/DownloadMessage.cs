/*
 * Requests one resource by numeric identifier. It is rendered as an empty Download element whose
 * Identifier attribute holds the number in decimal.
 */
using System.Xml;

namespace vsmPanel.Remote.Messages
{
    public sealed class DownloadMessage : XmlMessage
    {
        private readonly int _resourceId;

        public DownloadMessage(int resourceId) : base(RemoteMessageHint.Download)
        {
            _resourceId = resourceId;
        }

        protected override void RenderXml(XmlWriter writer)
        {
            writer.WriteStartElement("Download");
            writer.WriteAttributeString("Identifier", _resourceId.ToString());
            writer.WriteEndElement();
        }
    }
}
