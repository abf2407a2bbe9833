/*
 * Represents one row of the pseudo-device signal list. It adds several things to the base signal
 * item: a parent link, a trigger flag, the child items bound to it, a column position, drag-over
 * and mixed-mode state, and editable labels. A child registers itself with its parent at
 * construction, so the parent's BoundItems fills as its children are created. The displayed Label
 * comes from the trigger flag and the connected signal. Its change notification is raised again
 * whenever either input changes, whether through a setter, through AssignFrom or through a
 * Connected change reported by the base class.
 */
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using vsmPanel.Data;

namespace vsmPanel.Presentation.Controls
{
    internal sealed partial class PseudoDeviceSignalListItem : SignalListItem
    {
        /// <summary>
        /// Set only by the constructor and by AssignFrom; the constructor also appends this item to
        /// the parent's collection.
        /// </summary>
        private PseudoDeviceSignalListItem _parent;
        private bool _isTrigger;
        [ObservableProperty]
        private ObservableCollection<PseudoDeviceSignalListItem> _boundItems = [];
        [ObservableProperty]
        private int _columnIndex;
        [ObservableProperty]
        private bool _isDraggingOver;
        [ObservableProperty]
        private PseudoDeviceSignalListLabel[] _editableLabels;
        [ObservableProperty]
        private MixedMode _mixedMode;
        public PseudoDeviceSignalListItem(Signal signal, bool isTarget, Signal connected, PseudoDeviceSignalListItem parent, bool isTrigger) : base(signal, isTarget, connected)
        {
            _parent = parent;
            _isTrigger = isTrigger;
            _mixedMode = MixedMode.None;

            if (parent != null)
            {
                // Adds through the field rather than the generated property; the collection raises
                // its own CollectionChanged, but no property-changed notification for BoundItems
                // is raised.
                parent._boundItems.Add(this);
            }
        }

        public PseudoDeviceSignalListItem Parent
        {
            get => _parent;
            private set => SetProperty(ref _parent, value);
        }

        public bool IsTrigger
        {
            get => _isTrigger;
            private set
            {
                SetProperty(ref _isTrigger, value);
                OnPropertyChanged(nameof(Label));
            }
        }

        /// <summary>
        /// Non-trigger items with a connected signal show the connected signal's name. Trigger
        /// items, and items with no connection, show the primary signal's name.
        /// </summary>
        public string Label => !IsTrigger && Connected != null ? Connected.Name : Primary.Name;

        internal int BoundItemsCount => BoundItems.Count;

        /// <summary>
        /// A trigger item's Label depends only on Primary.Name, so this lets a caller refresh that
        /// text; for other items it does nothing.
        /// </summary>
        internal void UpdateTriggerItemLabel()
        {
            if (IsTrigger)
            {
                OnPropertyChanged(nameof(Label));
            }
        }

        internal override void AssignFrom(SignalListItem other)
        {
            base.AssignFrom(other);

            PseudoDeviceSignalListItem item = other as PseudoDeviceSignalListItem;

            if (item is not null)
            {
                Parent = item.Parent;
                IsTrigger = item.IsTrigger;
                // Assigns the reference, so afterwards both items share one collection and
                // additions through either appear in both.
                BoundItems = item.BoundItems;
                ColumnIndex = item.ColumnIndex;
                IsDraggingOver = item.IsDraggingOver;
                EditableLabels = item.EditableLabels;
                MixedMode = item.MixedMode;
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.PropertyName == nameof(Connected))
            {
                OnPropertyChanged(nameof(Label));
            }
        }
    }
}
