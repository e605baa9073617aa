// Stand-in for Prism.Events (Prism.Core, not served by any registry here): the publish/subscribe event.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        BackgroundThread
    }

    public abstract class EventBase
    {
    }

    /// <summary>
    /// Calls every subscriber with the published payload; a BackgroundThread subscriber runs off the publishing thread.
    /// </summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<KeyValuePair<Action<TPayload>, ThreadOption>> _subscribers =
            new List<KeyValuePair<Action<TPayload>, ThreadOption>>();

        public void Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            lock (_subscribers)
            {
                _subscribers.Add(new KeyValuePair<Action<TPayload>, ThreadOption>(action, threadOption));
            }
        }

        public void Publish(TPayload payload)
        {
            KeyValuePair<Action<TPayload>, ThreadOption>[] subscribers;
            lock (_subscribers)
            {
                subscribers = _subscribers.ToArray();
            }
            foreach (var subscriber in subscribers)
            {
                var action = subscriber.Key;
                if (subscriber.Value == ThreadOption.BackgroundThread)
                {
                    Task.Run(() => action(payload));
                }
                else
                {
                    action(payload);
                }
            }
        }
    }
}
