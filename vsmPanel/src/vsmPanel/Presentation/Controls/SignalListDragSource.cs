/*
 * View-model types for a signal list whose rows carry editable labels, plus accessibility peers
 * for the list. A label's user edit is not stored. It is raised as an event that the owning row
 * item re-raises, tagged with the row's primary signal, so a listener can decide whether to write
 * the text back through ApplicationLabelText. Row items can take over another item's labels and
 * subscribers through AssignFrom. Headers hold sort state and compare by text and label index. The
 * automation peers name each item by its ToString.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using vsmPanel.Data;

namespace vsmPanel.Presentation.Controls
{
    /// <summary>
    /// Row item that keeps its labels keyed by LabelIndex and subscribes to each one, so every
    /// label edit surfaces as this item's LabelEntered.
    /// </summary>
    internal sealed class DragSourceSignalListItem : SignalListItem
    {
        public DragSourceSignalListItem(Signal primary, bool isPrimaryTarget, IEnumerable<DragSourceSignalListLabel> labels) :
            base(primary, isPrimaryTarget, null)
        {
            _labels = new  Dictionary<int, DragSourceSignalListLabel>();
            // If two labels share a LabelIndex, only the last one stays in the dictionary,
            // although the constructor subscribes to both.
            foreach (DragSourceSignalListLabel label in labels)
            {
                _labels[label.LabelIndex] = label;
                label.LabelEntered += Label_LabelEntered;
            }
        }

        public SignalFamily PrimaryFamily => Primary.Family;

        public IDictionary<int, DragSourceSignalListLabel> Labels
        {
            get => _labels;
            private set => SetProperty(ref _labels, value);
        }
        private IDictionary<int, DragSourceSignalListLabel> _labels;

        /// <summary>
        /// Primary change also raises PrimaryFamily, because PrimaryFamily is derived from Primary
        /// and has no setter of its own.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.PropertyName == nameof(Primary))
            {
                OnPropertyChanged(nameof(PrimaryFamily));
            }
        }

        public event EventHandler<LabelEnteredArgs> LabelEntered;
        public class LabelEnteredArgs : EventArgs
        {
            public LabelEnteredArgs(Signal signal, int labelIndex, string labelText)
            {
                Signal = signal;
                LabelIndex = labelIndex;
                LabelText = labelText;
            }

            public Signal Signal { get; }
            public int LabelIndex { get; }
            public string LabelText { get; }
        }

        /// <summary>
        /// The base state is always copied; labels and subscribers are taken over only when the
        /// other item is also a drag-source item.
        /// </summary>
        internal override void AssignFrom(SignalListItem other)
        {
            base.AssignFrom(other);
            if (other is DragSourceSignalListItem otherDragSource)
            {
                // The other item's dictionary is reused as is, so both items hold the same label
                // objects.
                Labels = otherDragSource.Labels;
                foreach (KeyValuePair<int, DragSourceSignalListLabel> kvp in Labels)
                {
                    // Removes every subscriber of the label, including the other item's forwarding
                    // handler, so edits on a shared label now reach only this item.
                    kvp.Value.ClearHandlers();
                    kvp.Value.LabelEntered += Label_LabelEntered;
                }
                // Drops this item's own subscribers first, so after the copy only the other item's
                // listeners remain.
                ClearHandlers();
                // Copies the other item's subscribers onto this one, so listeners of the replaced
                // item keep receiving label edits. An item with no subscribers adds none.
                foreach (Delegate hdlr in otherDragSource.LabelEntered?.GetInvocationList() ?? Array.Empty<Delegate>())
                {
                    LabelEntered += (EventHandler<LabelEnteredArgs>)hdlr;
                }
           }
        }

        private void ClearHandlers() => LabelEntered = null;

        /// <summary>
        /// Uses Primary as it is at the moment of the edit, so an AssignFrom that changes Primary
        /// also changes which signal later edits report.
        /// </summary>
        private void Label_LabelEntered(object sender, DragSourceSignalListLabel.LabelEnteredArgs e) =>
            LabelEntered?.Invoke(this, new LabelEnteredArgs(Primary, e.LabelIndex, e.LabelText));
    }

    /// <summary>
    /// Label cell whose text has two faces over one field: a user-facing setter that only reports,
    /// and an application setter that stores.
    /// </summary>
    internal sealed class DragSourceSignalListLabel : ObservableObject
    {
        public DragSourceSignalListLabel(int labelIndex)
        {
            LabelIndex = labelIndex;
        }

        public event EventHandler<LabelEnteredArgs> LabelEntered;
        public class LabelEnteredArgs : EventArgs
        {
            public LabelEnteredArgs(int labelIndex, string labelText) 
            {
                LabelIndex = labelIndex;
                LabelText = labelText;
            }
            
            public int LabelIndex { get; }
            public string LabelText { get; }
        }

        public int LabelIndex { get; }
        
        public string UserLabelText
        {
            get => _labelText;
            // Raises LabelEntered with the new text even when it equals the current text, and
            // stores nothing, so the bound value stays until ApplicationLabelText is set.
            set
            {
                LabelEntered?.Invoke(this, new LabelEnteredArgs(LabelIndex, value));
            }
        }

        public string ApplicationLabelText
        {
            get => _labelText;
            // Setting "A" over null stores it and raises change notifications for
            // ApplicationLabelText and UserLabelText. Setting "A" again raises nothing.
            set
            {
                if (_labelText != value)
                {
                    if (SetProperty(ref _labelText, value))
                    {
                        OnPropertyChanged(nameof(UserLabelText));
                    }
                }
            }
        }
        private string _labelText = null;

        internal void ClearHandlers() => LabelEntered = null;
        /// <summary>
        /// Returns the stored text, which is null until ApplicationLabelText is first set.
        /// </summary>
        public override string ToString() => _labelText;
    }

    internal sealed partial class DragSourceSignalListHeader : ObservableObject, IEquatable<DragSourceSignalListHeader>
    {
        /// <summary>
        /// Set to true by the SortDirection setter; this class does not clear it.
        /// </summary>
        [ObservableProperty]
        private bool _hasSortDirection;

        public DragSourceSignalListHeader(string headerText, int labelIndex = -1)
        {
            HeaderText = headerText;
            LabelIndex = labelIndex;
            // Assigns the field directly, so a new header reports Ascending while HasSortDirection
            // stays false.
            _sortDirection = ListSortDirection.Ascending;
        }

        public string HeaderText { get; }
        public int LabelIndex { get; }

        public ListSortDirection SortDirection
        {
            get => _sortDirection;
            set
            {
                // HasSortDirection becomes true even when the value is unchanged, for example when
                // Ascending is assigned to a new header.
                SetProperty(ref _sortDirection, value);
                HasSortDirection = true;
            }
        }
        private ListSortDirection _sortDirection;

        /// <summary>
        /// Sort state plays no part: two headers with equal HeaderText and LabelIndex are equal.
        /// </summary>
        public bool Equals(DragSourceSignalListHeader other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return HeaderText == other.HeaderText && LabelIndex == other.LabelIndex;
        }
        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj) || obj is DragSourceSignalListHeader other && Equals(other);

        }
        /// <summary>
        /// Hashes the same two values Equals compares, keeping equal headers in the same hash
        /// bucket.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(HeaderText, LabelIndex);
        /// <summary>
        /// Calls the static object.Equals, which treats two nulls as equal and one null as unequal
        /// before reaching the override.
        /// </summary>
        public static bool operator ==(DragSourceSignalListHeader left, DragSourceSignalListHeader right) => Equals(left, right);
        public static bool operator !=(DragSourceSignalListHeader left, DragSourceSignalListHeader right) => !Equals(left, right);
    }

    public class SignalListDragSourceViewAutomationPeer : ItemsControlAutomationPeer
    {
        public SignalListDragSourceViewAutomationPeer(ItemsControl owner) : base(owner) { }

        /// <summary>
        /// Gives the list the same fixed name whatever its contents.
        /// </summary>
        protected override string GetNameCore() => "Empty";

        protected override ItemAutomationPeer CreateItemAutomationPeer(object item) => new DummyItemAutomationPeer(item, this);
    }

    public class DummyItemAutomationPeer : ItemAutomationPeer
    {
        public DummyItemAutomationPeer(object item, ItemsControlAutomationPeer itemsControlAutomationPeer) : base(item, itemsControlAutomationPeer) { }

        /// <summary>
        /// An item whose ToString returns null, such as a label with no text, gets an empty name.
        /// </summary>
        protected override string GetNameCore() => Item?.ToString() ?? "";

        protected override System.Windows.Automation.Peers.AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Text;

        protected override string GetClassNameCore() => nameof(DummyItemAutomationPeer);
    }
}
