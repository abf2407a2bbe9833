/*
 * Wraps an IDictionary and runs most single operations on it under one private lock, so calls made
 * through this wrapper from several threads do not interleave inside the dictionary. Its indexer
 * getter returns null for a missing key instead of throwing, which is why values must be reference
 * types. The constructors either build a Dictionary, optionally with a capacity or comparer, or
 * adopt a dictionary the caller supplies.
 */
using System.Collections;
using System.Collections.Generic;


namespace vsmPanel.Lib.Collections
{
    public class ReferenceHash<TKey, TValue> : IDictionary<TKey, TValue>
                where TValue : class
    {
        #region Fields
        /// <summary>
        /// All dictionary members forward to this store; subclasses can reach it directly without
        /// taking the lock.
        /// </summary>
        protected IDictionary<TKey, TValue> m_dicHash;
        #endregion

        #region Construction and Destruction
        public ReferenceHash()
        {
            m_dicHash = new Dictionary<TKey, TValue> ();
        }

        public ReferenceHash(IEqualityComparer<TKey> comparer)
        {
            m_dicHash = new Dictionary<TKey, TValue> (comparer);
        }

        public ReferenceHash(int capacity)
        {
            m_dicHash = new Dictionary<TKey, TValue> (capacity);
        }

        public ReferenceHash(int capacity, IEqualityComparer<TKey> comparer)
        {
            m_dicHash = new Dictionary<TKey, TValue> (capacity, comparer);
        }

        /// <summary>
        /// Stores dicHash itself rather than a copy, so changes made through other references to it
        /// are seen here and do not take this lock; a null argument makes later calls throw.
        /// </summary>
        public ReferenceHash(IDictionary<TKey, TValue> dicHash)
        {
            m_dicHash = dicHash;
        }
        #endregion

        #region SyncRoot

        /// <summary>
        /// Returns m_oOuterSyncRoot, which none of the members here lock; they lock m_oSyncRoot
        /// instead, so holding SyncRoot does not block them.
        /// </summary>
        public object SyncRoot
        {
            get { return m_oOuterSyncRoot; }
        }

        protected object m_oOuterSyncRoot = new ();
        private object m_oSyncRoot = new ();

        #endregion

        #region IDictionary<TKey,TValue> Members

        public virtual void Add(TKey key, TValue value)
        {
            lock (m_oSyncRoot)
                m_dicHash.Add (key, value);
        }

        public virtual bool ContainsKey(TKey key)
        {
            lock (m_oSyncRoot)
                return m_dicHash.ContainsKey (key);
        }

        /// <summary>
        /// Keys, Values and IsReadOnly read the inner dictionary without taking the lock.
        /// </summary>
        public virtual ICollection<TKey> Keys
        {
            get
            {
                return m_dicHash.Keys;
            }
        }

        public virtual bool Remove(TKey key)
        {
            lock (m_oSyncRoot)
                return m_dicHash.Remove (key);
        }

        public virtual bool TryGetValue(TKey key, out TValue value)
        {
            lock (m_oSyncRoot)
                return m_dicHash.TryGetValue (key, out value);
        }

        public virtual ICollection<TValue> Values
        {
            get
            {
                return m_dicHash.Values;
            }
        }

        public virtual TValue this[TKey key]
        {
            get
            {
                // The check and the read share one lock, so no other call through this wrapper can
                // remove the key in between; a missing key yields null, e.g. this[k] on an empty
                // hash returns null.
                lock (m_oSyncRoot)
                {
                    if (m_dicHash.ContainsKey (key))
                        return m_dicHash[key];
                    else
                        return null;
                }
            }
            set
            {
                lock (m_oSyncRoot)
                    m_dicHash[key] = value;
            }
        }

        #endregion

        #region ICollection<KeyValuePair<TKey,TValue>> Members

        public virtual void Add(KeyValuePair<TKey, TValue> item)
        {
            lock (m_oSyncRoot)
                m_dicHash.Add (item);
        }

        public virtual void Clear()
        {
            lock (m_oSyncRoot)
                m_dicHash.Clear ();
        }

        public virtual bool Contains(KeyValuePair<TKey, TValue> item)
        {
            lock (m_oSyncRoot)
                return m_dicHash.Contains (item);
        }

        public virtual void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            lock (m_oSyncRoot)
                m_dicHash.CopyTo (array, arrayIndex);
        }

        public virtual int Count
        {
            get
            {
                lock (m_oSyncRoot)
                    return m_dicHash.Count;
            }
        }

        public virtual bool IsReadOnly
        {
            get
            {
                return m_dicHash.IsReadOnly;
            }
        }

        public virtual bool Remove(KeyValuePair<TKey, TValue> item)
        {
            lock (m_oSyncRoot)
                return m_dicHash.Remove (item);
        }

        #endregion

        #region IEnumerable<KeyValuePair<TKey,TValue>> Members

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // The lock covers only creating the enumerator; iterating it happens after the lock is
            // released.
            lock (m_oSyncRoot)
                return m_dicHash.GetEnumerator ();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            lock (m_oSyncRoot)
                return m_dicHash.GetEnumerator ();
        }

        #endregion
    }
}
