/*
 * Publish/subscribe contract keyed by event type. Subscribe returns a handle that UnSubscribe
 * takes back, and one clearing overload takes an array of types to except.
 */
using System;

namespace vsmPanel.Lib;

public interface IEventAggregator
{
    void Publish<TEvent>(TEvent message) where TEvent : IEvent;

    ISubscription<TEvent> Subscribe<TEvent>(Action<TEvent> action) where TEvent : IEvent;

    void UnSubscribe<TEvent>(ISubscription<TEvent> subscription) where TEvent : IEvent;

    void ClearAllSubscriptions();

    void ClearAllSubscriptions(Type[] exceptMessages);
}
