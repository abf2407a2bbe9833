/*
 * Wraps a browser command for a page item together with the URI it came from. It is rendered as
 * Commands/BrowserMessage, with PageItemRsn and Uri attributes and the command as the element
 * text.
 */
using vsmPanel.Base;
using System;
using System.Xml;

namespace vsmPanel.Remote.Messages
{
    public sealed class DispatchBrowserCommandMessage : XmlMessage
    {
        private readonly string _command;
        private readonly ulong _pageItemRsn;
        private readonly Uri _uri;

        public DispatchBrowserCommandMessage(string command, ulong pageItemRsn, Uri fromUri) : base(RemoteMessageHint.DispatchBrowserCommand)
        {
            _command = command;
            _pageItemRsn = pageItemRsn;
            // The URI is only stored here and is not converted until RenderXml calls ToString, so
            // a null fromUri fails at render time rather than at construction.
            _uri = fromUri;
        }

        protected override void RenderXml(XmlWriter writer)
        {
            writer.WriteStartElement("Commands");
            writer.WriteStartElement("BrowserMessage");
            writer.WriteStartAttribute("PageItemRsn");
            writer.WriteString(_pageItemRsn.ToRsnString());
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("Uri");
            writer.WriteString(_uri.ToString());
            writer.WriteEndAttribute();
            writer.WriteString(_command);
            // These two calls close BrowserMessage and then Commands, the reverse of the order in
            // which they were opened.
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
