/*
 * Sends a lock command for one target, under the TargetLock hint, as an empty TargetState element
 * with rsn and lock attributes.
 */
using System.Xml;

namespace vsmPanel.Remote.Messages
{
    /// <summary>
    /// Creates a <see cref="XmlMessage"/> describing the current state for one Target
    /// </summary>
    public sealed class TargetLockMessage : XmlMessage
    {
        private readonly ulong _targetRsn;
        private readonly string _lockCommand;

        public TargetLockMessage(ulong targetRsn, string lockCommand)
                : base(RemoteMessageHint.TargetLock)
        {
            _targetRsn = targetRsn;
            _lockCommand = lockCommand;
        }

        protected override void RenderXml(XmlWriter writer)
        {
            writer.WriteStartElement("TargetState");
            writer.WriteAttributeString("rsn", _targetRsn.ToRsnString());
            // The command text is passed through as given; WriteAttributeString escapes quotes and
            // markup.
            writer.WriteAttributeString("lock", _lockCommand);
            writer.WriteEndElement();
        }
    }
}
