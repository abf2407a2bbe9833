/*
 * Asks for one signal to be inserted into another. It is rendered as an empty Insert element with
 * the target RSN in Target and the inserted signal's RSN in Source.
 */
using vsmPanel.Base;
using System.Xml;

namespace vsmPanel.Remote.Messages
{
    /// <summary>
    /// The class is not sealed so that RemoveInsertedSignalMessage can reuse both RSNs while
    /// replacing the hint and the element name.
    /// </summary>
    public class InsertSignalMessage : XmlMessage
    {
        public InsertSignalMessage(ulong targetRsn, ulong insertRsn) : base(RemoteMessageHint.InsertSignal)
        {
            TargetRsn = targetRsn;
            InsertRsn = insertRsn;
        }

        public ulong TargetRsn { get; }

        public ulong InsertRsn { get; }

        protected override void RenderXml(XmlWriter writer)
        {
            writer.WriteStartElement("Insert");
            writer.WriteAttributeString("Target", TargetRsn.ToRsnString());
            writer.WriteAttributeString("Source", InsertRsn.ToRsnString());
            writer.WriteEndElement();
        }
    }
}
