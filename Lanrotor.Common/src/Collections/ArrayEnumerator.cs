/*
 * Walks an array by an index that starts at -1. The first MoveNext moves it to element 0, and
 * Current is only valid after a MoveNext that returned true.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Lanrotor.Common.Collections
{
    /// <summary>
    /// Enumerates an array from its first element to its last.
    /// </summary>
    public struct ArrayEnumerator<T> : IEnumerator<T>
    {
        private readonly T[] _array;
        private int _index;

        public ArrayEnumerator(T[] array)
        {
            _array = array;
            _index = -1;
        }

        public T Current => _array[_index];

        object IEnumerator.Current => Current;

        /// <summary>
        /// On an empty array the first call tests 0 &lt; 0 and gives false.
        /// </summary>
        public bool MoveNext() => ++_index < _array.Length;

        public void Reset() => _index = -1;

        public void Dispose()
        {
        }
    }
}
