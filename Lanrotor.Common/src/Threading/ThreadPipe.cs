using System;
using System.Collections.Generic;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Threading
{
    /// <summary>
    /// A queue from any number of sending threads to one receiver. Elements are stored in chunks;
    /// the receiver takes all queued chunks at once and hands them back with Recycle for reuse.
    /// </summary>
    public sealed class ThreadPipe<T>
    {
        private readonly object _sync = new object();
        private readonly int _chunkSize;
        private ThreadPipeChunk<T> _first;
        private ThreadPipeChunk<T> _last;
        private ThreadPipeChunk<T> _free;

        /// <param name="chunkSize">Elements per chunk.</param>
        /// <param name="chunks">Chunks allocated up front.</param>
        public ThreadPipe(int chunkSize, int chunks)
        {
            Contract.Argument(chunkSize > 0, nameof(chunkSize));

            _chunkSize = chunkSize;

            for (var i = 0; i < chunks; i++)
            {
                _free = new ThreadPipeChunk<T>(chunkSize) { _next = _free };
            }
        }

        public bool HasElements
        {
            get
            {
                lock (_sync)
                {
                    return _first != null;
                }
            }
        }

        public void Send(T element)
        {
            lock (_sync)
            {
                var last = _last;

                if (last == null || last._length == _chunkSize)
                {
                    var chunk = _free;

                    if (chunk == null)
                    {
                        chunk = new ThreadPipeChunk<T>(_chunkSize);
                    }
                    else
                    {
                        _free = chunk._next;
                        chunk._next = null;
                        chunk._length = 0;
                    }

                    if (last == null)
                    {
                        _first = chunk;
                    }
                    else
                    {
                        last._next = chunk;
                    }

                    _last = last = chunk;
                }

                last._buffer[last._length++] = element;
            }
        }

        /// <summary>
        /// Takes every chunk queued so far, linked from <paramref name="first"/> to
        /// <paramref name="last"/>; false (and null chunks) when nothing is queued.
        /// </summary>
        public bool ReceiveOrDefault(out ThreadPipeChunk<T> first, out ThreadPipeChunk<T> last)
        {
            lock (_sync)
            {
                first = _first;
                last = _last;
                _first = null;
                _last = null;
            }

            return first != null;
        }

        /// <summary>
        /// Gives received chunks back for reuse by Send.
        /// </summary>
        public void Recycle(ThreadPipeChunk<T> first, ThreadPipeChunk<T> last)
        {
            lock (_sync)
            {
                last._next = _free;
                _free = first;
            }
        }

        /// <summary>
        /// Takes every queued element in the order sent.
        /// </summary>
        public T[] Receive()
        {
            if (!ReceiveOrDefault(out var first, out var last))
            {
                return Array.Empty<T>();
            }

            var elements = new List<T>();

            for (var chunk = first; chunk != null; chunk = chunk._next)
            {
                for (var i = 0; i < chunk._length; i++)
                {
                    elements.Add(chunk._buffer[i]);
                    chunk._buffer[i] = default;
                }
            }

            Recycle(first, last);

            return elements.ToArray();
        }
    }
}
