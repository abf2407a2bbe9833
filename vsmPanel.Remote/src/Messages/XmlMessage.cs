/*
 * Base for messages whose payload is XML. A subclass supplies its hint and RenderXml, and Render
 * wraps the XML bytes in a frame. The frame starts with the S101 identifier byte and the marker
 * 0xD1, followed by the encoded document with its XML declaration.
 */
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;
using System;
using System.IO;
using System.Xml;
using vsmPanel.Transport;

namespace vsmPanel.Remote.Messages
{
    /// <summary>
    /// Base class of remote messages that send XML data.
    /// </summary>
    public abstract class XmlMessage : Message
    {
        /// <summary>
        /// One settings object per thread, created on first use, so concurrent Render calls never
        /// share an instance.
        /// </summary>
        [ThreadStatic]
        private static XmlWriterSettings t_xmlWriterSettings;

        private static XmlWriterSettings XmlWriterSettings
        {
            get
            {
                if (t_xmlWriterSettings == null)
                {
                    t_xmlWriterSettings = new XmlWriterSettings
                    {
                        Encoding = TransportParameters.DefaultTxEncoding,
                        Indent = true,
                        IndentChars = "  ",
                        OmitXmlDeclaration = false,
                    };
                }

                return t_xmlWriterSettings;
            }
        }

        protected abstract void RenderXml(XmlWriter writer);

        public XmlMessage(RemoteMessageHint hint)
            : base(hint)
        {
        }

        public override byte[] Render(int s101Identifier)
        {
            using (var ms = new MemoryStream())
            {
                var xmlWriterSettings = XmlWriterSettings;

                // The writer is disposed before the stream is read, which flushes its buffered
                // output into ms.
                using (var w = XmlWriter.Create(ms, xmlWriterSettings))
                {
                    RenderXml(w);
                }

                var buf = ms.ToArray();
                // Two header bytes precede the XML, so a 100-byte document gives a 102-byte frame.
                var frame = new byte[buf.Length + 2];

                // The cast keeps only the low 8 bits, so an identifier of 257 is sent as 1.
                frame[0] = (byte)s101Identifier;
                frame[1] = 0xD1; // XML message
                buf.CopyTo(frame, 2);

                return frame;
            }
        }
    }
}
