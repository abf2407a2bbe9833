using System;
using System.Collections.Generic;
using System.Reflection;

namespace vsmPanel.Lib;

/// <summary>
/// An event whose handlers do not keep their targets alive: each handler's target is held
/// through a WeakReference, and a handler whose target has been collected is dropped instead of
/// called. Static handlers have no target and are held like ordinary ones. A lambda that captures
/// locals has a closure object as its target, which only the event would reference, so such a
/// handler goes away with the next collection.
/// </summary>
public class WeakEvent<T>
{
    private readonly List<Entry> _entries = new List<Entry>();

    public void Add(EventHandler<T> handler)
    {
        if (handler == null) return;

        lock (_entries)
        {
            foreach (Delegate single in handler.GetInvocationList())
            {
                _entries.Add(new Entry(single));
            }
        }
    }

    /// <summary>
    /// Removes the last registration of each delegate in handler, as event removal does.
    /// </summary>
    public void Remove(EventHandler<T> handler)
    {
        if (handler == null) return;

        lock (_entries)
        {
            foreach (Delegate single in handler.GetInvocationList())
            {
                for (int i = _entries.Count - 1; i >= 0; --i)
                {
                    if (_entries[i].Matches(single))
                    {
                        _entries.RemoveAt(i);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Calls the live handlers in the order they were added, outside the lock, and drops the
    /// ones whose target is gone.
    /// </summary>
    public void Raise(object sender, T args)
    {
        List<EventHandler<T>> handlers = new List<EventHandler<T>>();
        lock (_entries)
        {
            for (int i = 0; i < _entries.Count; ++i)
            {
                EventHandler<T> handler = _entries[i].GetHandler();
                if (handler == null)
                {
                    _entries.RemoveAt(i--);
                }
                else
                {
                    handlers.Add(handler);
                }
            }
        }

        foreach (EventHandler<T> handler in handlers)
        {
            handler(sender, args);
        }
    }

    public void Clear()
    {
        lock (_entries)
        {
            _entries.Clear();
        }
    }

    private sealed class Entry
    {
        private readonly WeakReference _target;
        private readonly MethodInfo _method;
        private readonly EventHandler<T> _staticHandler;

        public Entry(Delegate handler)
        {
            _method = handler.Method;
            if (handler.Target == null)
            {
                _staticHandler = (EventHandler<T>)handler;
            }
            else
            {
                _target = new WeakReference(handler.Target);
            }
        }

        public bool Matches(Delegate handler)
        {
            return _method == handler.Method &&
                (_target == null ? handler.Target == null : ReferenceEquals(_target.Target, handler.Target));
        }

        /// <summary>
        /// Null once the target has been collected.
        /// </summary>
        public EventHandler<T> GetHandler()
        {
            if (_staticHandler != null) return _staticHandler;

            object target = _target.Target;
            return target == null ? null : (EventHandler<T>)Delegate.CreateDelegate(typeof(EventHandler<T>), target, _method);
        }
    }
}

/// <summary>
/// A WeakEvent for handlers that take plain EventArgs.
/// </summary>
public class WeakEvent : WeakEvent<EventArgs>
{
}
