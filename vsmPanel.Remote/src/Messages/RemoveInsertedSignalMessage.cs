/*
 * Undoes a signal insertion. It reuses the target and source RSNs from InsertSignalMessage but
 * renders a Remove element instead of Insert.
 */
using vsmPanel.Base;
using System.Xml;

namespace vsmPanel.Remote.Messages
{
    public sealed class RemoveInsertedSignalMessage : InsertSignalMessage
    {
        /// <summary>
        /// Replaces the InsertSignal hint that the base constructor set.
        /// </summary>
        public RemoveInsertedSignalMessage(ulong targetRsn, ulong insertRsn) : base(targetRsn, insertRsn) => Hint = RemoteMessageHint.RemoveInsertedSignal;

        protected override void RenderXml(XmlWriter writer)
        {
            writer.WriteStartElement("Remove");
            writer.WriteAttributeString("Target", TargetRsn.ToRsnString());
            writer.WriteAttributeString("Source", InsertRsn.ToRsnString());
            writer.WriteEndElement();
        }
    }
}
