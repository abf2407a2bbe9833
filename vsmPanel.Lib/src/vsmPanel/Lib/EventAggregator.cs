using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace vsmPanel.Lib;

/// <summary>
/// Subscription to one event type
/// </summary>
/// <typeparam name="TEvent">Event type subscribed to.</typeparam>
public class Subscription<TEvent>
    : ISubscription<TEvent>, IDisposable where TEvent : IEvent
{
    public Action<TEvent> Action { get; private set; }
    public IEventAggregator EventAggregator { get; private set; }

    /// <summary>
    /// Both arguments are required; Dispose later relies on EventAggregator being set.
    /// </summary>
    public Subscription(
        IEventAggregator eventAggregator,
        Action<TEvent> action)
    {
        if(eventAggregator == null)
        {
            throw new ArgumentNullException("eventAggregator");
        }
        if(action == null)
        {
            throw new ArgumentNullException("action");
        }

        EventAggregator = eventAggregator;
        Action = action;
    }

    #region IDisposable members
    /// <summary>
    /// Disposes of this instance.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Disposes of this instance.
    /// </summary>
    /// <param name="disposing">Indicates if the method is being called
    /// from a Dispose method or a finalizer.</param>
    /// <remarks>
    /// <para>
    /// If this is a Dispose method (disposing = true), then perform
    /// additional Dispose functions.
    /// </para><para>
    /// If this method is being called from a finalizer, then
    /// disposing will be false and no additional Dispose functions
    /// should be performed.
    /// </para>
    /// </remarks>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Unsubscribes only on explicit Dispose; a finalizer pass does nothing, so an
            // undisposed subscription stays registered.
            EventAggregator.UnSubscribe(this);
        }
    }
    #endregion
}

/// <summary>
/// Responsible for publishing an event to all subscribers
/// of the event type.
/// </summary>
public class EventAggregator : IEventAggregator
{
    /// <summary>
    /// One list per event type; each list holds only ISubscription objects of that exact TEvent,
    /// which Publish relies on when casting.
    /// </summary>
    private readonly IDictionary<Type, IList> _subscriptions = new Dictionary<Type, IList>();

    /// <summary>
    /// Publishes an event to the all subscribers of the
    /// given event type.
    /// </summary>
    /// <typeparam name="TEvent">The event type being published.</typeparam>
    /// <param name="message">The event message to send.</param>
    public void Publish<TEvent>(TEvent message) where TEvent : IEvent
    {
        if(message == null)
        {
            throw new ArgumentNullException("message");
        }
        // The key is the static type argument, so publishing a derived event as its base type
        // reaches only subscribers of the base type.
        Type eventType = typeof(TEvent);

        // notify subscribers
        if (_subscriptions.ContainsKey(eventType))
        {
            // Subscribers are copied to a snapshot first so that a handler may subscribe or
            // unsubscribe during delivery without breaking the enumeration.
            List<ISubscription<TEvent>> subscriptionsToNotify = new List<ISubscription<TEvent>>(_subscriptions[eventType].Cast<ISubscription<TEvent>>());
            foreach(ISubscription<TEvent> subscription in subscriptionsToNotify)
            {
                // Handlers run in subscription order on the caller's thread; an exception stops
                // delivery to the remaining handlers and reaches the publisher.
                subscription.Action(message);
            }
        }
    }

    /// <summary>
    /// Subscribes to the given event type.
    /// </summary>
    /// <typeparam name="TEvent">The event type to subscribe to.</typeparam>
    /// <param name="action">The action to invoke when the
    /// event is published.</param>
    /// <returns>A subscription object. This object must be
    /// disposed to unsubscribe to the given event type.</returns>
    public ISubscription<TEvent> Subscribe<TEvent>(Action<TEvent> action) where TEvent : IEvent
    {
        Type eventType = typeof(TEvent);
        // Subscribing the same action twice creates two subscriptions, and the action then runs
        // twice per publish.
        Subscription<TEvent> subscription = new Subscription<TEvent>(this, action);

        // add subscription
        if (_subscriptions.ContainsKey(eventType))
        {
            _subscriptions[eventType].Add(subscription);
        }
        else
        {
            // The list is created with the exact TEvent element type, so later adds to it must be
            // subscriptions for that same type.
            _subscriptions.Add(eventType, new List<ISubscription<TEvent>> { subscription });
        }

        return subscription;
    }

    /// <summary>
    /// Removes a subscription for the given event.
    /// </summary>
    /// <typeparam name="TEvent">The event type being subscribed to.</typeparam>
    /// <param name="subscription">The subscription object.</param>
    public void UnSubscribe<TEvent>(ISubscription<TEvent> subscription) where TEvent : IEvent
    {
        Type eventType = typeof(TEvent);

        // remove subscription
        if (_subscriptions.ContainsKey(eventType))
        {
            // Unknown subscriptions and event types are ignored; the empty list stays in the
            // dictionary.
            _subscriptions[eventType].Remove(subscription);
        }
    }

    /// <summary>
    /// Clears all registered event subscriptions.
    /// </summary>
    public void ClearAllSubscriptions()
    {
        ClearAllSubscriptions(null);
    }

    /// <summary>
    /// Clears all subscriptions except subscriptions to those
    /// events in the provided except array.
    /// </summary>
    /// <param name="exceptEvents">Array of event types which
    /// shall not be unsubscribed.</param>
    public void ClearAllSubscriptions(Type[] exceptEvents)
    {
        // Iterates over a copy because entries are removed from the dictionary inside the loop.
        foreach (KeyValuePair<Type, IList> item in new Dictionary<Type, IList>(_subscriptions))
        {
            bool unSubscribe = true;
            // should we unsubscribe?
            if (exceptEvents != null)
            {
                // A null array clears everything; only exact type matches are kept.
                unSubscribe = !exceptEvents.Contains(item.Key);
            }
            if (unSubscribe)
            {
                _subscriptions.Remove(item);
            }
        }
    }
}
