namespace Lanrotor.Common.Threading
{
    /// <summary>
    /// One block of a <see cref="ThreadPipe{T}"/>: the first <c>_length</c> slots of
    /// <c>_buffer</c> hold elements, <c>_next</c> links the following block.
    /// </summary>
    public sealed class ThreadPipeChunk<T>
    {
        internal readonly T[] _buffer;
        internal int _length;
        internal ThreadPipeChunk<T> _next;

        internal ThreadPipeChunk(int size)
        {
            _buffer = new T[size];
        }
    }
}
