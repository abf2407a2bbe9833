/*
 * Base for objects filled from an express node tree. ReadExpress copies the node's Rsn and Index,
 * then lets ReadExpressOverride walk the direct children. Containers go to ReadExpressContainer
 * and plain values to ReadExpressAttribute, and the object is then handed to the collector.
 * Subclasses override the two hooks and pass unknown ids to these base versions, which return
 * false. Refresh handlers are held by a WeakEvent and raised through RaiseRefresh.
 */
using vsmPanel.Base;
using vsmPanel.Lib;
using vsmPanel.Transport;

namespace vsmPanel.Data
{
    public abstract class DataObject : BaseObject, IRefreshable
    {
        public readonly WeakEvent RefreshWeakEvent = new WeakEvent();

        public event System.EventHandler<System.EventArgs> Refresh
        {
            add
            {
                RefreshWeakEvent.Add(value);
            }
            remove
            {
                RefreshWeakEvent.Remove(value);
            }
        }

        public abstract TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state);

        protected virtual void OnRefresh()
        {
            RefreshWeakEvent.Raise(this, System.EventArgs.Empty);
        }

        public void ReadExpress(ExpressNode node, IRefreshableCollector collector)
        {
            Rsn = node.Rsn;
            Index = node.Index;

            ReadExpressOverride(node, collector);

            // Registration follows the child walk, so the collector receives a fully populated
            // object.
            collector.AddRefreshable(this);
        }

        protected virtual bool ReadExpressContainer(ExpressNode node, IRefreshableCollector collector)
        {
            return false;
        }

        protected virtual bool ReadExpressAttribute(ExpressNode node)
        {
            return false;
        }

        protected virtual void ReadExpressOverride(ExpressNode node, IRefreshableCollector collector)
        {
            foreach (var childNode in node)
            {
                if (childNode.IsContainer)
                {
                    ReadExpressContainer(childNode, collector);
                }
                else
                {
                    ReadExpressAttribute(childNode);
                }
            }
        }

        public void RaiseRefresh()
        {
            OnRefresh();
        }
    }
}
