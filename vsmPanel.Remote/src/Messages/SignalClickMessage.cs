/*
 * Reports a click on a signal, under the SignalClick hint, as a SignalClicked element holding the
 * signal, page item and view RSNs.
 */
using System.Xml;

namespace vsmPanel.Remote.Messages
{
    public sealed class SignalClickMessage : XmlMessage
    {
        private readonly ulong _signalRsn;
        private readonly ulong _pageItemRsn;
        private readonly ulong _viewRsn;
        /// <summary>
        /// Decides whether the as attribute reads Target or Source.
        /// </summary>
        private readonly bool _isTarget;

        public SignalClickMessage(ulong signalRsn, ulong pageItemRsn, ulong viewRsn, bool isTarget)
            : base(RemoteMessageHint.SignalClick)
        {
            _signalRsn = signalRsn;
            _pageItemRsn = pageItemRsn;
            _viewRsn = viewRsn;
            _isTarget = isTarget;
        }

        protected override void RenderXml(XmlWriter writer)
        {
            writer.WriteStartElement("SignalClicked");
            writer.WriteStartElement("SignalRsn");
            // The attribute must come before the text, because XmlWriter allows attributes only
            // ahead of element content.
            writer.WriteAttributeString("as", _isTarget ? "Target" : "Source");
            writer.WriteString(_signalRsn.ToRsnString());
            writer.WriteEndElement();

            writer.WriteStartElement("PageItemRsn");
            writer.WriteString(_pageItemRsn.ToRsnString());
            writer.WriteEndElement();

            writer.WriteStartElement("ViewRsn");
            writer.WriteString(_viewRsn.ToRsnString());
            writer.WriteEndElement();
            // Closes SignalClicked.
            writer.WriteEndElement();
        }
    }
}
