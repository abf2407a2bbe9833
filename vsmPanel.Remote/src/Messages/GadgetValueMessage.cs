/*
 * Sets the value of a button gadget. It is rendered as a Set element with the button RSN in id, a
 * type flag in t, and the value's text as content.
 */
using vsmPanel.Base;
using Lanrotor.Common.Validation;
using System.Xml;

namespace vsmPanel.Remote.Messages
{
    public sealed class GadgetValueMessage : XmlMessage
    {
        /// <summary>
        /// By default the value is sent with t="abs"; set IsStringValue to send t="string" instead.
        /// </summary>
        public GadgetValueMessage() : base(RemoteMessageHint.SetButtonGadgetValue) => IsStringValue = false;

        public object Value { get; set; }

        public ulong ButtonRsn { get; set; }

        public bool IsStringValue { get; set; }

        protected override void RenderXml(XmlWriter writer)
        {
            // Value is checked for null before anything is written to the writer.
            Contract.ArgumentNotNull(Value, nameof(Value));

            writer.WriteStartElement("Set");
            writer.WriteAttributeString("id", ButtonRsn.ToRsnString());
            writer.WriteAttributeString("t", IsStringValue ? "string" : "abs");
            // The text comes from Value.ToString, so numeric values follow that type's own
            // formatting.
            writer.WriteString(Value.ToString());
            writer.WriteEndElement();
        }
    }
}
