using System;
using System.Collections.Generic;
using vsmPanel.Lib.Collections.Extensions;
using System.Linq;

namespace vsmPanel.Services
{
    /// <summary>
    /// Keeps up to MaxCount objects in most-recently-used order in a linked list, newest at the
    /// front. Get moves a match to the front, Add inserts at the front and evicts from the back,
    /// and objects that are removed or evicted are disposed when they implement IDisposable.
    /// </summary>
    public class ObjectCache<T> where T : class
    {
        private LinkedList<T> _objects = new LinkedList<T>();


        public ObjectCache(int maxCount)
        {
            if (maxCount <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            MaxCount = maxCount;
        }


        public int MaxCount
        {
            get;
            private set;
        }


        /// <summary>
        /// Returns the first object matching predicate, or null, and makes it the most recently
        /// used.
        /// </summary>
        public T Get(Func<T, bool> predicate)
        {
            var rval = _objects.FirstOrDefault(predicate);
            if (rval != null)
            {
                var node = _objects.Find(rval);
                _objects.Remove(node);
                _objects.AddFirst(node);
            }

            return rval;
        }

        /// <remarks>
        /// We auto-expire items as we add beyond the size limit.
        /// Items with "IDisposable" Interfaces are also Disposed()
        ///   and the  Clear() method does the same.
        /// </remarks>
        public void Add(T value)
        {
            // There is no check for an existing copy, so the same object added twice takes two
            // slots. E.g. with MaxCount 2 holding [B, A], Add(C) gives [C, B, A], then A is
            // evicted and disposed.
            _objects.AddFirst(value);
            while (_objects.Count > MaxCount)
            {
                DebugOut.TraceLine("ERROR: object cache exceeded maximum size!");
                InternalRemove(_objects.Last);
            }
        }


        public void Clear()
        {
            // The test is on T rather than on each item, so items are disposed here only when T
            // itself implements IDisposable.
            if (typeof(T).GetInterface("IDisposable") != null)
            {
                _objects.ForEach(
                    value =>
                    {
                        var disp = (IDisposable) value;
                        disp.Dispose();
                    });
            }

            _objects.Clear();
        }


        public void Remove(Func<T, bool> predicate)
        {
            // Matches are copied first because the list cannot be changed while it is being
            // enumerated.
            foreach (var value in _objects.Where(predicate).ToArray())
            {
                InternalRemove(value);
            }
        }

        void InternalRemove(T value)
        {
            if (value != null)
            {
                if (value is IDisposable)
                {
                    var disp = value as IDisposable;
                    disp.Dispose();
                }
            }

            _objects.Remove(value);
        }

        void InternalRemove(LinkedListNode<T> node)
        {
            if (node.Value != null)
            {
                if (node.Value is IDisposable)
                {
                    var disp = node.Value as IDisposable;
                    disp.Dispose();
                }
            }

            _objects.Remove(node);
        }
    }
}
