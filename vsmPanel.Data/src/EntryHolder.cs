/*
 * Abstract base for keyed collections of data objects looked up by Rsn; the non-generic enumerator
 * forwards to the generic GetEnumerator that subclasses supply.
 */
using System.Collections;
using System.Collections.Generic;

namespace vsmPanel.Data
{
    public abstract class EntryHolder<TEntry> : IEntryHolder<TEntry>
        where TEntry : DataObject
    {
        public abstract int EntryCount { get; }
        public abstract TEntry this[ulong rsn] { get; }

        public abstract void Clear();
        public abstract void RemoveLocal(IEnumerable<ulong> rsns);
        public abstract IEnumerator<TEntry> GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
