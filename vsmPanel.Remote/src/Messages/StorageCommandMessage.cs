/*
 * Sends one storage action, under the StorageCommand hint, as Commands/StorageAction with the page
 * item and container RSNs as attributes. The constructor fixes the two RSNs. Action, EntryRsn and
 * Name are set afterwards and read when the message renders.
 */
using System.Xml;
using Lanrotor.Common;
using Lanrotor.Common.Extensions;
using vsmPanel.Data;

namespace vsmPanel.Remote.Messages
{
    /// <summary>
    /// Creates a <see cref="XmlMessage"/> containing a command for a <see cref="StorageObject"/>
    /// </summary>
    public sealed class StorageCommandMessage : XmlMessage
    {
        /// <summary>
        /// GetDescription writes each member's Description text into Action; here each text matches
        /// its member name.
        /// </summary>
        public enum Command
        {
            [Description("NewFolder")]
            NewFolder,

            [Description("NewDisc")]
            NewDisc,

            [Description("Remove")]
            Remove,

            [Description("Rename")]
            Rename,

            [Description("Load")]
            Load,

            [Description("Store")]
            Store,
        }

        private readonly ulong _pageItemRsn;
        private readonly ulong _containerRsn;

        public StorageCommandMessage(ulong pageItemRsn, ulong containerRsn)
                : base(RemoteMessageHint.StorageCommand)
        {
            _pageItemRsn = pageItemRsn;
            _containerRsn = containerRsn;
        }

        /// <summary>
        /// Stays NewFolder, the first member, if never set.
        /// </summary>
        public Command Action { get; set; }
        public ulong EntryRsn { get; set; }
        public string Name { get; set; }

        protected override void RenderXml(XmlWriter writer)
        {
            writer.WriteStartElement("Commands");
            writer.WriteStartElement("StorageAction");
            writer.WriteStartAttribute("PageItemRsn");
            writer.WriteString(_pageItemRsn.ToRsnString());
            writer.WriteEndAttribute();

            writer.WriteStartAttribute("ContainerRsn");
            writer.WriteString(_containerRsn.ToRsnString());
            writer.WriteEndAttribute();

            // Written after both attributes, since attributes must precede child elements.
            writer.WriteElementString("Action", Action.GetDescription());

            // An EntryRsn of 0 counts as unset and leaves out the element.
            if (EntryRsn != 0UL)
            {
                writer.WriteElementString("EntryRsn", EntryRsn.ToRsnString());
            }

            // Name is written only when IsVisible accepts it; otherwise the element is left out.
            if (Name.IsVisible())
            {
                writer.WriteElementString("Name", Name);
            }

            // Closes StorageAction, then Commands.
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
