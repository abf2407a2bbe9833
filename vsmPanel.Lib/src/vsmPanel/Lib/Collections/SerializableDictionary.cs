/*
 * Keeps key-value pairs as a public list of entry objects, so they serialize as a plain list, and
 * does dictionary-style lookup by scanning that list. Every lookup, update and removal goes
 * through FindEntry, which first creates the list if it is null, so an instance whose Entries was
 * never set still works.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace vsmPanel.Lib.Collections
{
    [Serializable]
    public class SerializableDictionary<TKey, TValue>
    {
        /// <summary>
        /// Public and settable, so entries added directly can repeat a key; each lookup, update and
        /// removal then acts only on the first match.
        /// </summary>
        public List<SerializableDictionaryEntry<TKey, TValue>> Entries { get; set; }

        public TValue this[TKey key]
        {
            get
            {
                SerializableDictionaryEntry<TKey, TValue> entry = FindEntry(key);
                if (entry != null)
                    return entry.Value;
                throw new KeyNotFoundException();
            }
            set
            {
                // FindEntry has already made sure Entries is not null, so the Add below cannot hit
                // a null list; an absent key is appended at the end.
                SerializableDictionaryEntry<TKey, TValue> entry = FindEntry(key);
                if (entry != null)
                    entry.Value = value;
                else
                    Entries.Add(new SerializableDictionaryEntry<TKey, TValue>
                    {
                        Key = key,
                        Value = value,
                    });
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            SerializableDictionaryEntry<TKey, TValue> entry = FindEntry(key);
            if (entry != null)
            {
                value = entry.Value;
                return true;
            }
            value = default(TValue);
            return false;
        }

        public bool ContainsKey(TKey key)
        {
            return FindEntry(key) != null;
        }

        public bool RemoveKey(TKey key)
        {
            SerializableDictionaryEntry<TKey, TValue> entry = FindEntry(key);
            if (entry != null)
            {
                Entries.Remove(entry);
                return true;
            }
            return false;
        }

        private List<SerializableDictionaryEntry<TKey, TValue>> EnsureEntries()
        {
            if (Entries == null)
                Entries = new List<SerializableDictionaryEntry<TKey, TValue>>();
            return Entries;
        }

        private SerializableDictionaryEntry<TKey, TValue> FindEntry(TKey key)
        {
            // Linear scan using the stored key's own Equals, so cost grows with the number of
            // entries.
            return EnsureEntries()
                .Where(entry => entry.Key.Equals(key))
                .FirstOrDefault();
        }
    }

    [Serializable]
    public class SerializableDictionaryEntry<TKey, TValue>
    {
        public TKey Key { get; set; }

        public TValue Value { get; set; }
    }
}
