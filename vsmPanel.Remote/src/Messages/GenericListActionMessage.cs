/*
 * Reports an action on one cell of a generic list, identified by list RSN, column ID and row ID,
 * with an optional value. It is rendered as a GenericListAction element that holds one child
 * element per field.
 */
using vsmPanel.Base;
using System.Xml;

namespace vsmPanel.Remote.Messages
{
    public sealed class GenericListActionMessage : XmlMessage
    {
        /// <summary>
        /// Tags the message with the UserInfo hint. The value parameter is optional and defaults to
        /// null.
        /// </summary>
        public GenericListActionMessage(ulong genericListRsn, long columnId, long rowId, GenericListAction action, string value = null) : base(RemoteMessageHint.UserInfo)
        {
            GenericListRsn = genericListRsn;
            ColumnId = columnId;
            RowId = rowId;
            Action = action;
            ValueOrNull = value;
        }

        public ulong GenericListRsn { get; private set; }

        public long ColumnId { get; private set; }

        public long RowId { get; private set; }

        public GenericListAction Action { get; private set; }

        public string ValueOrNull { get; private set; }

        protected override void RenderXml(XmlWriter writer)
        {
            writer.WriteStartElement("GenericListAction");

            writer.WriteStartElement("GenericListRsn");
            writer.WriteString(GenericListRsn.ToRsnString());
            writer.WriteEndElement();

            writer.WriteStartElement("ColumnId");
            // WriteValue writes the long in invariant XML form, so a large ID such as 9000000000
            // keeps all its digits and has no grouping separators.
            writer.WriteValue(ColumnId);
            writer.WriteEndElement();

            writer.WriteStartElement("RowId");
            writer.WriteValue(RowId);
            writer.WriteEndElement();

            writer.WriteStartElement("Action");
            // The action is written by its enum member name, not by its numeric value.
            writer.WriteString(Action.ToString());
            writer.WriteEndElement();

            // A null value leaves out the Value element entirely, while an empty string still
            // writes an empty Value element.
            if (ValueOrNull != null)
            {
                writer.WriteStartElement("Value");
                writer.WriteString(ValueOrNull);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
    }
}
