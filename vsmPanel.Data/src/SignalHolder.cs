/*
 * Keeps every Signal by rsn together with the SignalFamily objects that signals share, and batches
 * change notifications. ReadSignal creates or refreshes a signal from a SIGNAL node and records it
 * as new or refreshed. EndUpdate then raises one EntriesUpdate event with both lists and starts a
 * fresh batch. RemoveLocal raises its removal event immediately instead of batching it.
 */
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Validation;
using vsmPanel.Lib.Collections;
using vsmPanel.Transport;

namespace vsmPanel.Data
{
    public class SignalHolder : ObservableEntryHolder<Signal>
    {
        private readonly IDictionary<ulong, Signal> _signals = new ReferenceHash<ulong, Signal>(1024);
        private readonly IDictionary<ulong,SignalFamily> _families = new ReferenceHash<ulong, SignalFamily>(16);

        /// <summary>
        /// Both lists are null between batches. They are created on the first signal read after the
        /// last EndUpdate.
        /// </summary>
        private List<Signal> _newEntries;
        private List<Signal> _refreshedEntries;

        public IEnumerable<SignalFamily> SignalFamilies => _families.Values;

        /// <summary>
        /// Signal treats a null result from this lookup as an unknown family.
        /// </summary>
        public SignalFamily GetSignalFamily(ulong rsn)
        {
            return _families[rsn];
        }

        /// <summary>
        /// The family must be non-null with a nonzero Rsn. A family already stored under the same
        /// rsn is replaced.
        /// </summary>
        public void SetSignalFamily(SignalFamily family)
        {
            Contract.ArgumentNotNull(family, "family");
            Contract.Argument(family.Rsn != default, "family rsn must not be zero");
            _families[family.Rsn] = family;
        }

        /// <summary>
        /// The node must be a SIGNAL node. The signal is registered, and sorted into the new or
        /// refreshed batch, before its content is read.
        /// </summary>
        public void ReadSignal(ExpressNode node, IRefreshableCollector collector)
        {
            Contract.Argument(node.Id == EExpress.SIGNAL, "Id");
            var rsn = node.Rsn;
            var signal = _signals[rsn];
            if (signal == null)
            {
                signal = new Signal(this);
                _signals[rsn] = signal;

                if (_newEntries == null) _newEntries = new List<Signal>();
                _newEntries.Add(signal);
            }
            else
            {
                if (_refreshedEntries == null) _refreshedEntries = new List<Signal>();
                _refreshedEntries.Add(signal);
            }

            signal.ReadExpress(node, collector);
        }

        #region Base member overrides
        public override int EntryCount => _signals.Count;

        public override Signal this[ulong rsn] => _signals[rsn];

        /// <summary>
        /// Drops the families together with the signals.
        /// </summary>
        public override void Clear()
        {
            _signals.Clear();
            _families.Clear();
        }

        /// <summary>
        /// Rsns that are not present are skipped, but the event is still raised, possibly with an
        /// empty removed list.
        /// </summary>
        public override void RemoveLocal(IEnumerable<ulong> rsns)
        {
            var removedEntries = new List<Signal>();
            foreach (var rsn in rsns)
            {
                var entry = _signals[rsn];
                if (entry != null)
                    removedEntries.Add(entry);
                _signals.Remove(rsn);
            }

            OnEntriesUpdate(new EntriesUpdateEventArgs<Signal>(null, null, removedEntries));
        }

        /// <summary>
        /// Raises nothing when both lists are empty or null. Either way both lists are reset, so
        /// each EndUpdate closes exactly one batch.
        /// </summary>
        public override void EndUpdate()
        {
            if ((_newEntries != null && _newEntries.Any()) || (_refreshedEntries != null && _refreshedEntries.Any()))
                OnEntriesUpdate(new EntriesUpdateEventArgs<Signal>(_newEntries, _refreshedEntries, null));
            _newEntries = null;
            _refreshedEntries = null;
        }

        public override IEnumerator<Signal> GetEnumerator()
        {
            return _signals.Values.GetEnumerator();
        }
        #endregion
    }
}
