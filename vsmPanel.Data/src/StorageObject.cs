/*
 * Base class for storage tree entries. It keeps the parent, holder, name, empty flag and store
 * time, and builds the list of scheduled actions lazily. A SET_STORAGE_ACTIONS container is only
 * remembered together with its collector and announced through a property change. The actions are
 * built on the first read of Actions, after which the node reference is dropped until the next
 * actions container arrives.
 */
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Validation;
using vsmPanel.Transport;

namespace vsmPanel.Data
{
    public abstract class StorageObject : DataObject
    {
        /// <summary>
        /// Reused across loads: ReadActions clears it and refills it, and Actions returns this same
        /// list.
        /// </summary>
        private readonly List<ScheduledAction> _actions = new List<ScheduledAction>();
        /// <summary>
        /// Holds the pending actions node and collector until Actions is first read; both are null
        /// once loaded or when no container has arrived.
        /// </summary>
        private ExpressNode _actionNodeContainer;
        private IRefreshableCollector _actionCollector;

        public StorageObject(StorageObject parent, StorageHolder holder)
        {
            // A holder is required, but a null parent is allowed for top-level objects.
            Contract.ArgumentNotNull(holder, "holder");

            Parent = parent;
            Holder = holder;
            ActionsLoaded = false;
        }

        public StorageHolder Holder { get; }

        public StorageObject Parent { get; internal set; }

        public string Name { get; private set; }

        public bool IsEmpty { get; private set; }
        public System.DateTime? StoredAt { get; private set; }
        public abstract StorageObjectKind Kind { get; }

        public abstract bool IsLoadable { get; }

        public bool ActionsLoaded { get; private set; }

        public IEnumerable<ScheduledAction> Actions
        {
            get
            {
                // Building on demand, then dropping the node and collector references, means each
                // received actions container is parsed at most once. If no container ever arrived,
                // the first read yields an empty list.
                if (!ActionsLoaded)
                {
                    ReadActions(_actionNodeContainer, _actionCollector);
                    ActionsLoaded = true;
                    _actionNodeContainer = null;
                    _actionCollector = null;
                }

                return _actions;
            }
        }

        #region Base member overrides
        protected override bool ReadExpressAttribute(ExpressNode node)
        {
            // read supported attributes
            switch (node.Id)
            {
                case EExpress.SET_NAME:
                    Name = node.GetValue<string>();
                    break;
                case EExpress.SET_STORAGE_EMPTY:
                    IsEmpty = node.GetValue<bool>();
                    break;
                case EExpress.SET_STORAGE_STORE_TIME:
                    var ts = node.GetValue<long>();
                    // A zero timestamp means no store time. Any other value is a Windows file time
                    // (100 ns ticks since 1601 UTC) converted to local time.
                    StoredAt = ts == 0 ? null : System.DateTime.FromFileTime(ts);
                    break;
                default:
                    return base.ReadExpressAttribute(node);
            }

            return true;
        }

        protected override bool ReadExpressContainer(ExpressNode node, IRefreshableCollector collector)
        {
            // read supported containers
            switch (node.Id)
            {
                // The node is only stored here, and the parse is deferred. Resetting ActionsLoaded
                // makes the next read of Actions rebuild the list, and the property change tells
                // listeners to read it again.
                case EExpress.SET_STORAGE_ACTIONS:
                    ActionsLoaded = false;
                    _actionNodeContainer = node;
                    _actionCollector = collector;
                    OnPropertyChanged(nameof(Actions));
                    break;
                default:
                    return base.ReadExpressContainer(node, collector);
            }

            return true;
        }
        #endregion

        #region Utility
        /// <summary>
        /// Clears first, so a null node, meaning no container was received, leaves an empty list.
        /// </summary>
        private void ReadActions(ExpressNode node, IRefreshableCollector collector)
        {
            _actions.Clear();
            if (node == null) return;
            var actionNo = 0;
            foreach (var actionNode in
                node.Where(childNode => childNode.Id == EExpress.SET_STORAGE_ACTION))
            {
                var action = new ScheduledAction();
                // Actions are numbered from 1 in node order among the SET_STORAGE_ACTION children;
                // other child ids are skipped and do not use up a number.
                ++actionNo;
                action.Number = actionNo;
                action.ReadExpress(actionNode, collector);
                _actions.Add(action);
            }
        }
        #endregion
    }
}
