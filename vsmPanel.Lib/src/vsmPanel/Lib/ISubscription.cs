/*
 * Disposable handle pairing a subscriber's action with its event aggregator.
 */
using System;

namespace vsmPanel.Lib;

public interface ISubscription<TEvent> : IDisposable
    where TEvent : IEvent
{
    Action<TEvent> Action { get; }

    IEventAggregator EventAggregator { get; }
}
