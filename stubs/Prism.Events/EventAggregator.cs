// Stand-in for the Prism.Events part of Prism.Core (not served by any registry here):
// the event aggregator a caller creates and hands to the library through the service locator.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
    }

    /// <summary>
    /// Keeps one event object per event type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEvent), out var existing))
                {
                    existing = new TEvent();
                    _events[typeof(TEvent)] = existing;
                }
                return (TEvent)existing;
            }
        }
    }
}
