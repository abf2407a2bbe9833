/*
 * Keeps the state of one signal, filled from Express node trees: ReadExpressAttribute sets scalar
 * properties from attribute nodes, and ReadExpressContainer handles the nested family, labels,
 * tieline link, source layer and bound signal containers. Any other id goes to the DataObject
 * base. Labels are stored per index in three fixed slots and read back through the private
 * GetLabel and its public wrappers. The family object lives in the owning SignalHolder under
 * FamilyRsn, so a signal keeps only the key and looks the family up when asked.
 * ReadExpressOverride resets the label flag before each read, so the first labels container of a
 * read replaces older labels and later ones in the same read add to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Validation;
using vsmPanel.Lib;
using vsmPanel.Transport;

namespace vsmPanel.Data
{
    /// <summary>
    /// CompareTo orders signals by Name using the culture-sensitive string.CompareTo, so sorting a
    /// signal collection sorts it by name.
    /// </summary>
    public sealed class Signal : DataObject, IComparable
    {
        /// <summary>
        /// Keyed by label index. Each value holds three strings in fixed slots: 0 is the label, 1
        /// the user label and 2 the default label. A slot stays null when its child node was
        /// missing from the container.
        /// </summary>
        private readonly SortedList<int, string[]> _labels = new();
        private readonly List<ulong> _sourceLayers = new();
        private readonly List<ulong> _tielineLinks = new();
        /// <summary>
        /// False until a labels container has been read in the current pass. While false, the next
        /// labels container first clears every stored index.
        /// </summary>
        private bool _hasLabelsRead;

        public Signal(SignalHolder owner)
        {
            Owner = owner;
        }


        public SignalHolder Owner { get; }

        public IEnumerable<ulong> SourceLayers => _sourceLayers;
        public IEnumerable<ulong> TielineLinks => _tielineLinks;

        /// <summary>
        /// A zero (default) FamilyRsn means the signal has no family.
        /// </summary>
        public bool HasFamily => FamilyRsn != default;
        /// <summary>
        /// Resolved through Owner on each access rather than cached, so it follows a family later
        /// replaced with SetSignalFamily. It is null when FamilyRsn is zero.
        /// </summary>
        public SignalFamily Family => HasFamily ? Owner.GetSignalFamily(FamilyRsn) : null;

        public string Name { get; private set; }
        public ulong SourceEffective { get; private set; }
        public ulong SourceVirtual { get; set; }
        public ulong SourcePrimary { get; private set; }
        public ulong SourcePhysical { get; private set; }
        public ulong SourcePrimaryWithInternal { get; private set; }
        public ulong SourceLayer { get; set; }
        public ulong TargetLayer { get; private set; }
        public uint TallyOnSource { get; private set; }
        public uint TallyOnTarget { get; private set; }
        public ulong TargetLayerMask { get; private set; }
        public ulong SourceLayerMask { get; private set; }
        public ulong TielineMask { get; private set; }
        public bool IsVirtual { get; private set; }
        public bool IsTieline { get; private set; }
        public bool IsReverted1x1 { get; private set; }
        public bool IsReverted1x1_Target { get; private set; }
        public bool IsReverted1x1_Source { get; private set; }
        public bool IsBlindSource { get; private set; }
        public bool IsLockedTarget { get; private set; }
        public ulong FamilyRsn { get; private set; }
        public ulong DefaultBlindSource { get; private set; }
        public bool NoLoopback { get; private set; }
        public int InternalSignalType { get; private set; }
        public ulong PoolRsn { get; private set; }
        public BoundSignalEntry[] BoundTargets { get; private set; }
        public BoundSignalEntry[] BoundSources { get; private set; }

        public string GetLabel(int index)
        {
            return GetLabel(index, EExpress.SET_LABEL);
        }

        public string GetUserLabel(int index)
        {
            return GetLabel(index, EExpress.SET_USER_LABEL);
        }

        /// <summary>
        /// A label beginning with '&amp;' is shown as the signal name with the rest of the label in
        /// parentheses. For example, Name "CAM 1" with label "&amp;A" gives "CAM 1 (A)". TrimStart
        /// drops every leading '&amp;', so "&amp;&amp;A" also gives "(A)". Other labels are
        /// returned unchanged, and null is returned when the index has no labels.
        /// </summary>
        public string GetVisualLabel(int index)
        {
            var label = GetLabel(index, EExpress.SET_LABEL);
            return label == null
                ? null
                : label.StartsWith("&")
                    ? string.Format("{0} ({1})", Name, label.TrimStart('&'))
                    : label;
        }

        public string GetDefaultLabel(int index)
        {
            return GetLabel(index, EExpress.SET_DEFAULT_LABEL);
        }

        /// <summary>
        /// A null argument sorts this signal after it. An argument that is not a Signal makes the
        /// cast throw InvalidCastException.
        /// </summary>
        public int CompareTo(object obj)
        {
            return obj == null ? 1 : Name.CompareTo(((Signal)obj).Name);
        }

        public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        /// <summary>
        /// The flag must be cleared before the base read runs, because the base read is what
        /// dispatches the labels containers that test it.
        /// </summary>
        protected override void ReadExpressOverride(ExpressNode node, IRefreshableCollector collector)
        {
            _hasLabelsRead = false;
            base.ReadExpressOverride(node, collector);
        }

        /// <summary>
        /// Returns true when the id is handled here; otherwise it returns whatever the base class
        /// decides.
        /// </summary>
        protected override bool ReadExpressAttribute(ExpressNode node)
        {
            // read supported attributes
            switch (node.Id)
            {
                case EExpress.SET_NAME:
                    Name = node.GetValue<string>();
                    break;
                case EExpress.SET_SOURCE_EFFECTIVE:
                    SourceEffective = node.GetValue<ulong>();
                    break;
                case EExpress.SET_SOURCE_PRIMARY:
                    SourcePrimary = node.GetValue<ulong>();
                    break;
                case EExpress.SET_SOURCE_PHYSICAL:
                    SourcePhysical = node.GetValue<ulong>();
                    break;
                case EExpress.SET_SOURCE_VIRTUAL:
                    SourceVirtual = node.GetValue<ulong>();
                    break;
                case EExpress.SET_TALLY_ON_SOURCE:
                    TallyOnSource = node.GetValue<uint>();
                    break;
                case EExpress.SET_TALLY_ON_TARGET:
                    TallyOnTarget = node.GetValue<uint>();
                    break;
                case EExpress.SET_TIELINE:
                    IsTieline = node.GetValue<bool>();
                    break;
                case EExpress.SET_VIRTUAL:
                    IsVirtual = node.GetValue<bool>();
                    break;
                case EExpress.SET_SWITCH_1X1_REVERTED:
                    IsReverted1x1 = node.GetValue<bool>();
                    break;
                case EExpress.SET_SOURCE_LAYER:
                    SourceLayer = node.GetValue<ulong>();
                    break;
                case EExpress.SET_TARGET_LAYER:
                    TargetLayer = node.GetValue<ulong>();
                    break;
                case EExpress.SET_SWITCH_1X1_REVERTED_SOURCE:
                    IsReverted1x1_Source = node.GetValue<bool>();
                    break;
                case EExpress.SET_SWITCH_1X1_REVERTED_TARGET:
                    IsReverted1x1_Target = node.GetValue<bool>();
                    break;
                case EExpress.SET_BLIND_SOURCE:
                    IsBlindSource = node.GetValue<bool>();
                    break;
                case EExpress.SET_DEFAULT_BLIND_SOURCE:
                    DefaultBlindSource = node.GetValue<ulong>();
                    break;
                case EExpress.SET_TARGET_LOCKED:
                    IsLockedTarget = node.GetValue<bool>();
                    break;
                case EExpress.SET_INTERNAL_SIGNAL_TYPE:
                    InternalSignalType = node.GetValue<int>();
                    break;
                case EExpress.SET_POOL:
                    PoolRsn = node.GetValue<ulong>();
                    break;
                case EExpress.SET_NO_LOOPBACK:
                    NoLoopback = node.GetValue<bool>();
                    break;
                case EExpress.SET_SOURCE_PRIMARY_WITH_INTERNAL:
                    SourcePrimaryWithInternal = node.GetValue<ulong>();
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
                case EExpress.SIGNAL_FAMILY:
                    // The family key is the container node's Rsn. A family is created and read
                    // only when the owner does not know that key yet, so a family that is already
                    // known is not re-read from later signals' nodes.
                    FamilyRsn = node.Rsn;
                    if (FamilyRsn != default && Owner.GetSignalFamily(FamilyRsn) == null)
                    {
                        var signalFamily = new SignalFamily();
                        signalFamily.ReadExpress(node, collector);
                        Owner.SetSignalFamily(signalFamily);
                    }

                    break;
                case EExpress.SIGNAL_ATTRIBUTE_LABELS:
                    // Only the first labels container of a read clears the old labels. Later
                    // containers in the same read add to or overwrite single indexes, so several
                    // indexed label sets can arrive in one pass.
                    if (!_hasLabelsRead) _labels.Clear();
                    ReadLabels(node, collector);
                    _hasLabelsRead = true;
                    break;
                case EExpress.SIGNAL_ATTRIBUTE_TIELINE_LINKS:
                    ReadTielineLinks(node, collector);
                    break;
                // As a container, SET_SOURCE_LAYER fills the SourceLayers list; as an attribute,
                // the same id sets the single SourceLayer value.
                case EExpress.SET_SOURCE_LAYER:
                    ReadSourceLayers(node, collector);
                    break;
                case EExpress.SIGNAL_ATTRIBUTE_BOUND_TARGET:
                    BoundTargets = ReadBoundSignals(node, collector);
                    break;
                case EExpress.SIGNAL_ATTRIBUTE_BOUND_SOURCE:
                    BoundSources = ReadBoundSignals(node, collector);
                    break;
                default:
                    return base.ReadExpressContainer(node, collector);
            }

            return true;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Replaces the whole list with the values of the LINKED_TIELINE children, in node order,
        /// and ignores other child ids. A container with no such children leaves the list empty.
        /// </summary>
        private void ReadTielineLinks(ExpressNode node, IRefreshableCollector collector)
        {
            var links =
                node.Where(childNode => childNode.Id == EExpress.LINKED_TIELINE)
                    .Select(childNode => childNode.GetValue<ulong>());
            _tielineLinks.Clear();
            _tielineLinks.AddRange(links);
        }

        /// <summary>
        /// Fills a fresh three-slot array from the child ids. For example, children SET_LABEL "A"
        /// and SET_DEFAULT_LABEL "D" give ["A", null, "D"], and a repeated id keeps its last value.
        /// </summary>
        private void ReadLabels(ExpressNode node, IRefreshableCollector collector)
        {
            var labels = new string[3];
            foreach (var childNode in node)
                switch (childNode.Id)
                {
                    case EExpress.SET_LABEL:
                        labels[0] = childNode.GetValue<string>();
                        break;
                    case EExpress.SET_USER_LABEL:
                        labels[1] = childNode.GetValue<string>();
                        break;
                    case EExpress.SET_DEFAULT_LABEL:
                        labels[2] = childNode.GetValue<string>();
                        break;
                }
            // A container without an index (-1) is stored under index 1, so it shares a slot with
            // an explicit index 1 and the later of the two wins.
            var index = node.Index == -1 ? 1 : node.Index;
            // Stored as a copy, so the array built above is not shared with the list.
            _labels[index] = labels.ToArray();
        }

        /// <summary>
        /// Like ReadTielineLinks, this replaces the list wholesale with the matching children's
        /// values.
        /// </summary>
        private void ReadSourceLayers(ExpressNode node, IRefreshableCollector collector)
        {
            var layers =
                node.Where(childNode => childNode.Id == EExpress.SET_SOURCE_LAYER)
                    .Select(childNode => childNode.GetValue<ulong>());
            _sourceLayers.Clear();
            _sourceLayers.AddRange(layers);
        }

        /// <summary>
        /// Returns null when the container has no BOUND_SIGNAL_ENTRY children at all. It returns an
        /// empty array when such children exist but none of them yields an entry.
        /// </summary>
        private BoundSignalEntry[] ReadBoundSignals(ExpressNode node, IRefreshableCollector collector)
        {
            var childNodes = node.Where(childNode => childNode.Id == EExpress.BOUND_SIGNAL_ENTRY);
            List<BoundSignalEntry> entries = null;
            foreach (var childNode in childNodes)
            {
                if (entries == null) entries = new List<BoundSignalEntry>();
                var entry = ReadBoundSignalEntry(childNode);
                if (entry != null) entries.Add(entry);
            }

            return entries == null ? null : entries.ToArray();
        }

        /// <summary>
        /// The first child carrying a target or source rsn decides the entry, and later children
        /// are not read. The entry's index comes from the entry node, not from the child. With
        /// neither child present, null is returned.
        /// </summary>
        private BoundSignalEntry ReadBoundSignalEntry(ExpressNode node)
        {
            foreach (var child in node)
                switch (child.Id)
                {
                    case EExpress.BOUND_SIGNAL_ENTRY_TARGET_RSN:
                        return new BoundSignalEntry(child.GetValue<ulong>(), BoundSignalType.Target, node.Index);
                    case EExpress.BOUND_SIGNAL_ENTRY_SOURCE_RSN:
                        return new BoundSignalEntry(child.GetValue<ulong>(), BoundSignalType.Source, node.Index);
                }

            return null;
        }

        /// <summary>
        /// An index with no stored labels, or a type other than the three label ids, gives null.
        /// </summary>
        private string GetLabel(int index, EExpress type)
        {
            var labels = _labels.TryGetValue(index);
            string value = null;
            if (labels.HasValue)
                switch (type)
                {
                    case EExpress.SET_LABEL:
                        value = labels.Value[0];
                        break;
                    case EExpress.SET_USER_LABEL:
                        value = labels.Value[1];
                        break;
                    case EExpress.SET_DEFAULT_LABEL:
                        value = labels.Value[2];
                        break;
                }

            return value;
        }
    }
}
