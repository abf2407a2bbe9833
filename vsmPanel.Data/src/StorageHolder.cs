/*
 * Keeps a flat registry of every storage object by rsn, at any depth, and builds the tree through
 * ReadStorageObject. That method creates a disc or folder from the node id, or reuses the known
 * object, and then lets it read its node. A folder read calls back into this method for each child
 * container, so one call can build a whole subtree. New and refreshed objects are gathered until
 * EndUpdate raises one event, and RemoveLocal also detaches entries from their parent folder.
 */
using System.Collections.Generic;
using System.Linq;
using vsmPanel.Lib.Collections;
using vsmPanel.Lib.Extensions;
using vsmPanel.Services;
using vsmPanel.Transport;

namespace vsmPanel.Data
{
    public sealed class StorageHolder : ObservableEntryHolder<StorageObject>
    {
        private readonly IDictionary<ulong, StorageObject> _entries = new ReferenceHash<ulong, StorageObject>();

        private List<StorageObject> _newEntries;
        private List<StorageObject> _refreshedEntries;

        /// <summary>
        /// Returns the object for the node's rsn, or null for an unknown id. The parent argument is
        /// used only when the object is created; for a known object, re-parenting is left to the
        /// calling StorageFolder.
        /// </summary>
        public StorageObject ReadStorageObject(ExpressNode node, IRefreshableCollector collector, StorageObject parent)
        {
            var entry = _entries[node.Rsn];
            if (entry == null)
            {
                // A missing parent is only logged, and the object is still created.
                if (parent == null) Log.Write("WARNING: StorageObject without parent found at top level!");
                switch (node.Id)
                {
                    case EExpress.SET_STORAGE_DISC_TREE:
                        entry = new StorageDisc(parent, this);
                        break;
                    case EExpress.SET_STORAGE_ROOT:
                        entry = new StorageFolder(parent, this, true);
                        break;
                    case EExpress.SET_STORAGE_FOLDER_TREE:
                        entry = new StorageFolder(parent, this, false);
                        break;
                    // An unknown id leaves entry null, so nothing is read and null is returned.
                    default:
                        Log.Write("WARNING: unknown storage object {0}", node.Id);
                        break;
                }

                if (entry != null)
                {
                    _entries[node.Rsn] = entry;

                    if (_newEntries == null) _newEntries = new List<StorageObject>();
                    _newEntries.Add(entry);
                }
            }
            else
            {
                if (_refreshedEntries == null) _refreshedEntries = new List<StorageObject>();
                _refreshedEntries.Add(entry);
            }

            StorageFolder folder = entry as StorageFolder;
            if (folder != null)
            {
                // The kind is reset from the node id on each read, so a known folder follows the
                // latest node's id. SET_STORAGE_ROOT makes it a bin.
                folder.IsBin = node.Id == EExpress.SET_STORAGE_ROOT;
                // suppress multiple updates
                folder.BeginUpdate();
                // The folder's BeginUpdate and EndUpdate calls wrap this read, so all children
                // added while it reads its child containers are reported in a single event.
                entry.ReadExpress(node, collector);
                folder.EndUpdate();
            }
            else if (entry != null)
                entry.ReadExpress(node, collector);

            return entry;
        }

        #region Base member overrides
        public override int EntryCount => _entries.Count;

        public override StorageObject this[ulong rsn]
            => _entries[rsn];

        /// <summary>
        /// Raises nothing when both lists are empty. Both lists are then reset, which starts the
        /// next batch.
        /// </summary>
        public override void EndUpdate()
        {
            if ((_newEntries != null && _newEntries.Any()) || (_refreshedEntries != null && _refreshedEntries.Any()))
                OnEntriesUpdate(new EntriesUpdateEventArgs<StorageObject>(_newEntries, _refreshedEntries, null));
            _newEntries = null;
            _refreshedEntries = null;
        }

        /// <summary>
        /// Only the registry is emptied; the folders keep their child lists.
        /// </summary>
        public override void Clear()
        {
            _entries.Clear();
        }

        /// <summary>
        /// Each removed object is also taken out of its parent folder, which raises that folder's
        /// own removal event before the holder raises its event. Missing rsns are skipped.
        /// </summary>
        public override void RemoveLocal(IEnumerable<ulong> rsns)
        {
            var removedEntries = new List<StorageObject>();
            foreach (var rsn in rsns)
            {
                var entry = _entries[rsn];
                if (entry != null)
                {
                    (entry.Parent as StorageFolder)?.RemoveLocal(rsn.ToEnumerable());
                    removedEntries.Add(entry);
                }

                _entries.Remove(rsn);
            }

            OnEntriesUpdate(new EntriesUpdateEventArgs<StorageObject>(null, null, removedEntries));
        }

        public override IEnumerator<StorageObject> GetEnumerator()
        {
            return _entries.Values.GetEnumerator();
        }
        #endregion
    }
}
