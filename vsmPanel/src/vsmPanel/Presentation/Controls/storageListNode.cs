/*
 * Mirrors a tree of storage objects as observable nodes for a list view. Each node copies display
 * properties from its source and builds child nodes for a folder's entries in Comparer order. The
 * source's Refresh and EntriesUpdate events keep the nodes in step. Visibility comes from the
 * ancestors' expansion: changing IsExpanded raises IsVisible on every descendant, and each such
 * notification is written into one dictionary shared by the whole tree and keyed by source object.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using vsmPanel.Data;
using vsmPanel.Lib;
using vsmPanel.Lib.Collections.Extensions;
using vsmPanel.Transport;

namespace vsmPanel.Presentation.Controls
{
    internal partial class StorageListNode : ObservableObject
    {
        /// <summary>
        /// Created on first use by Comparer and shared by all nodes.
        /// </summary>
        private static IComparer<StorageListNode>? s_comparer;
        
        private readonly ObservableCollection<StorageListNode> _children = new();

        /// <summary>
        /// The toolkit's source generator turns this field into an observable IsSelected property.
        /// Source_EntriesUpdate reads it when new entries arrive.
        /// </summary>
        [ObservableProperty]
        private bool _isSelected;
        private bool _isExpanded;
        private StorageObjectKind _kind;
        private string _name;
        private bool _isEmpty;
        private DateTime? _storedAt;
        private bool _isLoadable;

        /// <summary>
        /// Initializes a new instance of the <see cref="StorageListNode"/> class.
        /// </summary>
        /// <param name="source">
        /// The source or <see langword="null"/>.
        /// </param>
        public StorageListNode(StorageObject? source, StorageListNode? parent, Dictionary<StorageObject, bool>? storageObjectsVisibility)
        {
            // The same dictionary instance is handed to every child, so the whole tree writes
            // visibility into one map.
            StorageObjectsVisibility = storageObjectsVisibility;
            Source = source;
            Parent = parent;
            // A node without a parent is the root. It starts expanded so that its children count
            // as visible.
            if (Parent == null)
                _isExpanded = true; // Root node
            
            if (source != null)
            {
                // Refresh is subscribed only for a non-null source, which lets CopyProperties and
                // Source_Refresh use Source without a null check.
                CopyProperties();
                source.Refresh += Source_Refresh;
            }

            if (source is StorageFolder storageObject)
            {
                // Child nodes are built recursively, so constructing the root builds the whole
                // subtree and subscribes every folder to its events.
                foreach (var node in storageObject.Select(child => new StorageListNode(child, this, StorageObjectsVisibility)).OrderBy(node => node, Comparer))
                {
                    _children.Add(node);
                }

                storageObject.EntriesUpdate += Source_EntriesUpdate;
            }
        }

        public Dictionary<StorageObject, bool>? StorageObjectsVisibility
        {
            get;
        }

        public StorageObject? Source
        {
            get;
        }

        public StorageListNode? Parent
        {
            get;
        }

        public StorageObjectKind Kind
        {
            get { return _kind; }
            // WARNING: Setters should not be called directly. They are available for
            // deserialization. Source properties and change events are read only.
            private set { SetProperty(ref _kind, value); }
        }

        public string Name
        {
            get { return _name; }
            // WARNING: Setters should not be called directly. They are available for
            // deserialization. Source properties and change events are read only.
            private set { SetProperty(ref _name, value); }
        }

        public bool IsEmpty
        {
            get { return _isEmpty; }
            // WARNING: Setters should not be called directly. They are available for
            // deserialization. Source properties and change events are read only.
            private set { SetProperty(ref _isEmpty, value); }
        }

        public DateTime? StoredAt
        {
            get { return _storedAt; }
            // WARNING: Setters should not be called directly. They are available for
            // deserialization. Source properties and change events are read only.
            private set { SetProperty(ref _storedAt, value); }
        }

        public bool IsLoadable
        {
            get { return _isLoadable; }
            // WARNING: Setters should not be called directly. They are available for
            // deserialization. Source properties and change events are read only.
            private set { SetProperty(ref _isLoadable, value); }
        }

        public bool IsFolder
        {
            get
            {
                switch (Kind)
                {
                    case StorageObjectKind.Folder:
                    case StorageObjectKind.StorageLoadedFolder:
                        return true;
                    case StorageObjectKind.StorageMessage:
                        return false;
                }

                return false;
            }
        }

        public IList<StorageListNode> Children
        {
            get { return _children; }
        }

        public bool IsVisible
        {
            // A node is visible when every ancestor is expanded, and the root always is. If the
            // root is expanded and folder A is collapsed, A is visible but A's children are not.
            get { return Parent == null || (Parent.IsVisible && Parent.IsExpanded); }
        }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                // SetProperty returns false when the value is unchanged, so descendants are
                // notified only on a real change.
                if (SetProperty(ref _isExpanded, value))
                {
                    foreach (var child in WalkDescendants())
                    {
                        child.OnPropertyChanged(nameof(IsVisible));
                    }
                }
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs? e)
        {
            base.OnPropertyChanged(e);
            // Each IsVisible notification stores the new value under this node's Source. Any node
            // that raises it therefore needs a non-null Source and dictionary.
            if (e?.PropertyName == nameof(IsVisible))
                StorageObjectsVisibility![Source!] = IsVisible;
        }

        public void ExpandPath()
        {
            // Walks upward from the parent to the root and expands each ancestor, so this node
            // becomes visible. The node's own expansion is left as it is.
            for (var node = this; node != null; node = node.Parent)
            {
                if (node == this)
                    continue;

                node.IsExpanded = true;
            }
        }

        public IEnumerable<StorageListNode> WalkDescendants()
        {
            // A list serves as a stack, seeded with a copy of the direct children. Each pop pushes
            // that node's children, so the walk is depth-first with the last child first, and it
            // runs lazily as the caller enumerates.
            var nodesToWalk = new List<StorageListNode>(Children);

            while (nodesToWalk.Count > 0)
            {
                var node = nodesToWalk[nodesToWalk.Count - 1];
                nodesToWalk.RemoveAt(nodesToWalk.Count - 1);
                nodesToWalk.AddRange(node.Children);
                yield return node;
            }
        }

        public bool IsStorable()
        {
            // A message is storable when its parent is a loaded storage folder, or when some node
            // below that parent is one. Nodes of other kinds, and nodes without a parent, are not
            // storable.
            if (Kind == StorageObjectKind.StorageMessage && Parent != null)
            {
                if (Parent.Kind != StorageObjectKind.StorageLoadedFolder)
                {
                    return Parent.WalkDescendants().Any(child => child.Kind == StorageObjectKind.StorageLoadedFolder);
                }

                return true;
            }

            return false;
        }

        public override string ToString()
        {
            return $"{Kind} '{Name}'";
        }

        private void Source_EntriesUpdate(object? sender, EntriesUpdateEventArgs<StorageObject> e)
        {
            if (e.NewEntries != null)
            {
                foreach (var node in e.NewEntries.Select(child => new StorageListNode(child, this, StorageObjectsVisibility)))
                {
                    // Each new node goes into its sorted position rather than at the end, keeping
                    // the order the constructor set up.
                    _children.SortedInsert(node, Comparer);
                }

                // When this folder is selected, its ancestors are expanded so the folder stays
                // visible as it gains entries.
                if (IsSelected)
                    ExpandPath();
            }

            if (e.RemovedEntries != null)
            {
                // ToArray takes a snapshot first, because removing from the collection while the
                // Where query enumerates it would throw.
                foreach (var node in _children.Where(node => e.RemovedEntries.Contains(node.Source)).ToArray())
                {
                    _children.Remove(node);
                }
            }
        }

        private void Source_Refresh(object? sender, EventArgs e)
        {
            var oldName = Name;
            CopyProperties();
            // Only a rename can change the sort position, so only a rename makes the parent
            // reorder this child.
            if (Name != oldName)
                Parent?.NotifyChildNameChanged(this);
        }

        private void CopyProperties()
        {
            Name = Source!.Name;
            IsEmpty = Source!.IsEmpty;
            StoredAt = Source.StoredAt;
            IsLoadable = Source.IsLoadable;
            Kind = Source.Kind;
        }

        private void NotifyChildNameChanged(StorageListNode childNode)
        {
            // With zero or one child there is nothing to reorder.
            if (_children.Count <= 1)
                return;

            var oldIndex = _children.IndexOf(childNode);
            if (oldIndex < 0)
                return;

            // newIndex counts the other children that sort before the renamed one, which is its
            // target index once Move takes it out. With children b, c, x and x renamed to a, the
            // first comparison, against b, is <= 0, so x moves from index 2 to 0.
            var newIndex = 0;
            var found = false;
            foreach (var node in _children)
            {
                if (childNode == node)
                    continue;

                if (Comparer.Compare(childNode, node) <= 0)
                {
                    if (newIndex != oldIndex)
                        _children.Move(oldIndex, newIndex);

                    found = true;
                    break;
                }

                newIndex++;
            }

            // When no other child sorts at or after the new name, the child moves to the end. If a
            // in a, c, d is renamed to e, it ends at index 2.
            if (!found)
            {
                _children.Move(oldIndex, _children.Count - 1);
            }
        }

        private static IComparer<StorageListNode> Comparer
        {
            get
            {
                if (s_comparer == null)
                {
                    var stringComparer = new LogicalStringComparer();
                    s_comparer = new CallbackComparer<StorageListNode>((x, y) =>
                    {
                        // Messages sort before every other kind. Nodes of the same kind, or of two
                        // different non-message kinds, are ordered by Name with
                        // LogicalStringComparer.
                        if (x.Kind != y.Kind)
                        {
                            if (x.Kind == StorageObjectKind.StorageMessage)
                                return -1;
                            if (y.Kind == StorageObjectKind.StorageMessage)
                                return 1;
                        }
                        return stringComparer.Compare(x.Name, y.Name);
                    });
                }

                return s_comparer;
            }
        }
    }
}
