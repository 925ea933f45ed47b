/*
 * Routes each published event to the handlers registered under the generic type it is published
 * as, through one shared instance. The handler map is only touched under a lock, and handlers run
 * after the lock is released, on the publishing thread.
 */
using System;
using System.Collections.Generic;

namespace ProcessCodeTranslator
{
    /// <summary>
    /// An event the translator publishes through the <see cref="EventAggregator"/>.
    /// </summary>
    public class SumoEvent
    {
    }

    /// <summary>
    /// Hands each published event to the handlers subscribed to its exact type.
    /// </summary>
    public sealed class EventAggregator
    {
        private readonly Dictionary<Type, List<Delegate>> handlers = new Dictionary<Type, List<Delegate>>();

        public static EventAggregator Instance { get; } = new EventAggregator();

        public void Subscribe<T>(Action<T> handler) where T : SumoEvent
        {
            lock (handlers)
            {
                // The first subscription to a type creates its list, and subscribing the same
                // delegate twice makes it run twice.
                if (!handlers.TryGetValue(typeof(T), out var list))
                    handlers[typeof(T)] = list = new List<Delegate>();
                list.Add(handler);
            }
        }

        public void Unsubscribe<T>(Action<T> handler) where T : SumoEvent
        {
            lock (handlers)
            {
                if (handlers.TryGetValue(typeof(T), out var list))
                    list.Remove(handler);
            }
        }

        public void Publish<T>(T sumoEvent) where T : SumoEvent
        {
            Delegate[] subscribed;
            lock (handlers)
            {
                // A copy taken under the lock lets handlers subscribe or unsubscribe while they
                // are being called.
                subscribed = handlers.TryGetValue(typeof(T), out var list) ? list.ToArray() : new Delegate[0];
            }
            foreach (Action<T> handler in subscribed)
                handler(sumoEvent);
        }
    }
}
