/*
 * Reports a label entered for a signal, under the SignalLabel hint, as a LabelEntered element with
 * the signal RSN, label text, index, page item RSN and view RSN, in that order.
 */
using System.Xml;

namespace vsmPanel.Remote.Messages
{
    public sealed class SignalLabelMessage : XmlMessage
    {
        private readonly ulong _signalRsn;
        private readonly string _label;
        private readonly int _index;
        private readonly ulong _pageItemRsn;
        private readonly ulong _viewRsn;

        public SignalLabelMessage(ulong signalRsn, string label, int index, ulong pageItemRsn, ulong viewRsn)
            : base(RemoteMessageHint.SignalLabel)
        {
            _signalRsn = signalRsn;
            _label = label;
            _index = index;
            _pageItemRsn = pageItemRsn;
            _viewRsn = viewRsn;
        }

        protected override void RenderXml(XmlWriter writer)
        {
            writer.WriteStartElement("LabelEntered");
            writer.WriteStartElement("SignalRsn");
            writer.WriteString(_signalRsn.ToRsnString());
            writer.WriteEndElement();

            writer.WriteStartElement("Label");
            // WriteString escapes markup characters in the label; a null label leaves the Label
            // element empty.
            writer.WriteString(_label);
            writer.WriteEndElement();

            writer.WriteStartElement("Index");
            // XmlConvert formats the index without regard to culture, so -3 is always written as
            // -3.
            writer.WriteString(XmlConvert.ToString(_index));
            writer.WriteEndElement();

            writer.WriteStartElement("PageItemRsn");
            writer.WriteString(_pageItemRsn.ToRsnString());
            writer.WriteEndElement();

            writer.WriteStartElement("ViewRsn");
            writer.WriteString(_viewRsn.ToRsnString());
            writer.WriteEndElement();

            // Closes LabelEntered.
            writer.WriteEndElement();
        }
    }
}
