/*
 * Sends an action on a shuffle view as a ShuffleViewAction element, under the UserInfo hint. One
 * constructor can add an RSN after which a new source goes; the other adds a map from each target
 * signal to its source signals, rendered as Connections. Optional parts are written only when set,
 * so a message built with neither holds just Action and ShuffleViewRsn.
 */
using System.Collections.Generic;
using System.Xml;

namespace vsmPanel.Remote.Messages
{
    /// <summary>
    /// Values are rendered by name, so Take is sent as the text Take.
    /// </summary>
    public enum ShuffleViewAction
    {
        Exit,
        EnterSourceSelectionMode,
        Take
    }

    public sealed class ShuffleViewMessage : XmlMessage
    {
        /// <summary>
        /// A null rsn, the default, leaves out InsertAfterRsn.
        /// </summary>
        public ShuffleViewMessage(ulong shuffleViewRsn, ShuffleViewAction action, ulong? rsn = null)
            : base(RemoteMessageHint.UserInfo)
        {
            Action = action;
            ShuffleViewRsn = shuffleViewRsn;
            InsertNewSourceAfterRsn = rsn;
        }

        /// <summary>
        /// Chains without an rsn, so a message carrying State never has InsertAfterRsn.
        /// </summary>
        public ShuffleViewMessage(ulong shuffleViewRsn, ShuffleViewAction action, IReadOnlyDictionary<Signal, Signal[]> state)
            : this(shuffleViewRsn, action)
        {
            State = state;
        }

        public ulong ShuffleViewRsn { get; private set; }

        public ShuffleViewAction Action { get; private set; }

        public IReadOnlyDictionary<Signal, Signal[]> State { get; private set; }

        public ulong? InsertNewSourceAfterRsn { get; private set; }

        protected override void RenderXml(XmlWriter writer)
        {
            writer.WriteStartElement("ShuffleViewAction");

            writer.WriteStartElement("Action");
            writer.WriteValue(Action.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("ShuffleViewRsn");
            writer.WriteValue(ShuffleViewRsn.ToRsnString());
            writer.WriteEndElement();

            if (InsertNewSourceAfterRsn != null)
            {
                writer.WriteStartElement("InsertAfterRsn");
                writer.WriteValue(InsertNewSourceAfterRsn.Value.ToRsnString());
                writer.WriteEndElement();
            }

            var state = State;

            // A null State omits Connections, while an empty map writes an empty Connections
            // element.
            if (state != null)
            {
                writer.WriteStartElement("Connections");

                foreach (var connection in state)
                {
                    writer.WriteStartElement("Connection");

                    writer.WriteStartElement("TargetRsn");
                    writer.WriteValue(connection.Key.Rsn.ToRsnString());
                    writer.WriteEndElement();

                    writer.WriteStartElement("TargetId");
                    // Identifier is written as a plain decimal number, while the RSNs go through
                    // ToRsnString.
                    writer.WriteValue(connection.Key.Identifier);
                    writer.WriteEndElement();

                    // A null source array omits Source; an empty array writes an empty Source
                    // element.
                    if (connection.Value != null)
                    {
                        writer.WriteStartElement("Source");

                        // All sources share one Source element as SourceRsn/SourceId pairs in
                        // array order.
                        foreach (var signal in connection.Value)
                        {
                            writer.WriteStartElement("SourceRsn");
                            writer.WriteValue(signal.Rsn.ToRsnString());
                            writer.WriteEndElement();

                            writer.WriteStartElement("SourceId");
                            writer.WriteValue(signal.Identifier);
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Immutable RSN and identifier pair, used both as a map key and as a source entry; it does
        /// not override equality, so dictionary keys compare by reference.
        /// </summary>
        public sealed class Signal
        {
            public Signal(ulong rsn, long identifier)
            {
                Rsn = rsn;
                Identifier = identifier;
            }

            public ulong Rsn { get; private set; }

            public long Identifier { get; private set; }
        }
    }
}
