/*
 * Represents a folder or bin in the storage tree and holds its direct children by rsn. Child
 * containers met while reading go to StorageHolder.ReadStorageObject, which keeps the single
 * registry of all storage objects. The folder then links the result to itself, taking it out of
 * any previous parent folder. New children are gathered until EndUpdate raises one EntriesUpdate
 * event, while removals and Clear raise their event at once. AllChildren walks the whole subtree
 * breadth first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using vsmPanel.Lib;
using vsmPanel.Lib.Collections;
using vsmPanel.Lib.Collections.Extensions;
using vsmPanel.Lib.Extensions;
using vsmPanel.Transport;

namespace vsmPanel.Data
{
    public sealed class StorageFolder : StorageObject, IEntryHolder<StorageObject>, IEntriesUpdate<StorageObject>
    {
        /// <summary>
        /// Holds direct children only. Deeper objects live in their own folders and in the holder's
        /// flat registry.
        /// </summary>
        private IDictionary<ulong, StorageObject> _entries = new ReferenceHash<ulong, StorageObject>();
        private List<StorageObject> _newEntries;

        public StorageFolder(StorageObject parent, StorageHolder holder, bool isBin) : base(parent, holder)
        {
            IsBin = isBin;
        }

        public bool IsBin { get; internal set; }

        /// <summary>
        /// Walks the subtree lazily and breadth first, using the linked list as a queue. For
        /// example, children A (a folder holding C) and B yield A, B, C. A folder's children are
        /// queued only when the caller asks for the item after that folder.
        /// </summary>
        public IEnumerable<StorageObject> AllChildren()
        {
            var list = new LinkedList<StorageObject>();
            this.ForEach(child => list.AddLast(child));
            while (list.Count > 0)
            {
                var child = list.First();
                yield return child;
                if (child is StorageFolder childFolder)
                    childFolder.ForEach(grandChild => list.AddLast(grandChild));
                list.RemoveFirst();
            }
        }

        #region Base member overrides
        public override StorageObjectKind Kind => IsBin ? StorageObjectKind.Bin : StorageObjectKind.Folder;
        public override bool IsLoadable => false;

        public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        /// <summary>
        /// Unknown ids go to the base class, where the actions container is handled. The three tree
        /// ids always return true, even when the holder returns null for them.
        /// </summary>
        protected override bool ReadExpressContainer(ExpressNode node, IRefreshableCollector collector)
        {
            StorageObject obj = null;
            switch (node.Id)
            {
                case EExpress.SET_STORAGE_ROOT:
                case EExpress.SET_STORAGE_DISC_TREE:
                case EExpress.SET_STORAGE_FOLDER_TREE:
                    obj = Holder.ReadStorageObject(node, collector, this);
                    break;
                default:
                    return base.ReadExpressContainer(node, collector);
            }

            if (obj != null)
            {
                // Looked up before the object is linked, so it tells whether this folder already
                // listed the rsn.
                var existingObj = _entries[node.Rsn];
                // An object that now arrives under this folder is removed from its old parent
                // folder first, which raises that folder's removal event, and is then re-parented
                // here.
                if (!ReferenceEquals(obj.Parent, this))
                {
                    (obj.Parent as StorageFolder)?.RemoveLocal(obj.Rsn.ToEnumerable());
                    obj.Parent = this;
                }

                // Only a child not yet listed is added and queued for EndUpdate; a known child is
                // not reported again.
                if (existingObj == null)
                {
                    _entries[node.Rsn] = obj;
                    if (_newEntries == null) _newEntries = new List<StorageObject>();
                    _newEntries.Add(obj);
                }
            }

            return true;
        }
        #endregion

        #region IEntryHolder<StorageObject> Members
        public int EntryCount => _entries.Count;

        public StorageObject this[ulong rsn] => _entries[rsn];

        /// <summary>
        /// The removal event is raised with a snapshot of all children before they are cleared, so
        /// handlers still see every removed object.
        /// </summary>
        public void Clear()
        {
            OnEntriesUpdate(
                new EntriesUpdateEventArgs<StorageObject>(null, null,
                    _entries.Values.ToList()));

            _entries.Clear();
        }

        /// <summary>
        /// Missing rsns are skipped, but the event is raised even when nothing was removed.
        /// </summary>
        public void RemoveLocal(IEnumerable<ulong> rsns)
        {
            var removedEntries = new List<StorageObject>();
            foreach (var rsn in rsns)
            {
                var entry = _entries[rsn];
                if (entry != null)
                    removedEntries.Add(entry);
                _entries.Remove(rsn);
            }

            OnEntriesUpdate(new EntriesUpdateEventArgs<StorageObject>(null, null, removedEntries));
        }
        #endregion

        #region IEnumerable<StorageObject> Members
        public IEnumerator<StorageObject> GetEnumerator()
        {
            return _entries.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region IEntriesUpdate<StorageObject> Members
        /// <summary>
        /// The subscription is stored in EntriesUpdateWeakEvent, so adding and removing handlers
        /// goes through that weak event.
        /// </summary>
        public event EventHandler<EntriesUpdateEventArgs<StorageObject>> EntriesUpdate
        {
            add { EntriesUpdateWeakEvent.Add(value); }
            remove { EntriesUpdateWeakEvent.Remove(value); }
        }

        public readonly WeakEvent<EntriesUpdateEventArgs<StorageObject>> EntriesUpdateWeakEvent =
            new WeakEvent<EntriesUpdateEventArgs<StorageObject>>();

        /// <summary>
        /// Does nothing, because new entries are collected anyway; EndUpdate alone decides when the
        /// batch is raised.
        /// </summary>
        public void BeginUpdate()
        {
        }

        /// <summary>
        /// Reports only new children, with no refreshed list, and then resets the batch.
        /// </summary>
        public void EndUpdate()
        {
            if (_newEntries != null && _newEntries.Any())
                OnEntriesUpdate(new EntriesUpdateEventArgs<StorageObject>(_newEntries, null, null));
            _newEntries = null;
        }
        #endregion

        #region Utility
        private void OnEntriesUpdate(EntriesUpdateEventArgs<StorageObject> args)
        {
            EntriesUpdateWeakEvent?.Raise(this, args);
        }
        #endregion
    }
}
