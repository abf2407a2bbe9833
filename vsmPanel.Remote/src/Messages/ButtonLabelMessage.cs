/*
 * Carries a new text label for one panel button. It is rendered as a ButtonLabel element whose rsn
 * attribute names the button and whose text content is the label.
 */
using System.Xml;
using vsmPanel.Base;

namespace vsmPanel.Remote.Messages
{
    public sealed class ButtonLabelMessage : XmlMessage
    {
        private readonly ulong _buttonRsn;
        private readonly string _label;

        public ButtonLabelMessage(ulong buttonRsn, string label) : base(RemoteMessageHint.ButtonLabel)
        {
            _buttonRsn = buttonRsn;
            _label = label;
        }

        protected override void RenderXml(XmlWriter writer)
        {
            writer.WriteStartElement("ButtonLabel");
            writer.WriteAttributeString("rsn", _buttonRsn.ToRsnString());
            // WriteString escapes markup characters, so a label such as "A<B" is still valid
            // element text.
            writer.WriteString(_label);
            writer.WriteEndElement();
        }
    }
}
