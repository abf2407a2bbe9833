/*
 * Defines the command data objects read from express nodes. CommandHolder owns one
 * DialogOpenCommand, created with the holder. When a DIALOG_OPEN_CMD container arrives, it rereads
 * that same instance in place, so references to DialogOpen stay valid across reads.
 * DialogOpenCommand keeps the ID and BIN_RSN attributes and leaves other ids to the base reader.
 */
using vsmPanel.Lib.Collections.Extensions;
using vsmPanel.Transport;

namespace vsmPanel.Data
{
    public abstract class Command : DataObject
    {
        protected Command()
        {
        }
    }

    public sealed class DialogOpenCommand : Command
    {
        /// <summary>
        /// Falls back to the ID attribute when the node carried Rsn 0; e.g. Rsn 0 with ID 0x15
        /// gives 0x15, while any nonzero Rsn wins.
        /// </summary>
        public ulong ObjectRsn => Rsn != 0 ? Rsn : CreationIdentifier;

        public ulong BinRsn { get; private set; }
        public ulong CreationIdentifier { get; private set; }

        public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        protected override bool ReadExpressAttribute(ExpressNode node)
        {
            switch (node.Id)
            {
                case EExpress.ID:
                    CreationIdentifier = node.GetValue<ulong>();
                    break;
                case EExpress.BIN_RSN:
                    BinRsn = node.GetValue<ulong>();
                    break;
                default:
                    return base.ReadExpressAttribute(node);
            }

            return true;
        }
    }

    public sealed class CommandHolder : DataObject
    {
        public readonly DialogOpenCommand DialogOpen = new DialogOpenCommand();

        public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        protected override bool ReadExpressContainer(ExpressNode node, IRefreshableCollector collector)
        {
            switch (node.Id)
            {
                case EExpress.DIALOG_OPEN_CMD:
                    DialogOpen.ReadExpress(node, collector);
                    break;
                default:
                    return base.ReadExpressContainer(node, collector);
            }
            return true;
        }
    }
}
