/*
 * Represents a disc in the storage tree: a loadable leaf that adds only a storable flag to the
 * StorageObject attributes. Containers, including the actions container, are handled by the base
 * class.
 */
using vsmPanel.Transport;

namespace vsmPanel.Data
{
    public sealed class StorageDisc : StorageObject
    {
        public StorageDisc(StorageObject parent, StorageHolder holder) : base(parent, holder)
        {
        }

        public bool IsStorable { get; private set; }

        #region Base member overrides
        public override StorageObjectKind Kind => StorageObjectKind.Disc;
        public override bool IsLoadable => true;
        public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        /// <summary>
        /// Only the storable flag is read here; the name, empty flag and store time fall through to
        /// StorageObject.
        /// </summary>
        protected override bool ReadExpressAttribute(ExpressNode node)
        {
            switch (node.Id)
            {
                case EExpress.SET_STORAGE_DISC_STORABLE:
                    IsStorable = node.GetValue<bool>();
                    break;
                default:
                    return base.ReadExpressAttribute(node);
            }
            return true;
        }
        #endregion
    }
}
