// Stand-in for the event aggregator of Prism 2 (Microsoft.Practices.Composite and
// Microsoft.Practices.Composite.Presentation), which no registry serves. Only the members the
// product calls: one event instance per event type, Publish hands the payload to every subscriber.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.Composite.Presentation.Events;

namespace Microsoft.Practices.Composite.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType();
                    events.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }

    public abstract class EventBase
    {
    }
}

namespace Microsoft.Practices.Composite.Presentation.Events
{
    using Microsoft.Practices.Composite.Events;

    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<(Action<TPayload> action, ThreadOption option, SynchronizationContext context)> subscribers =
            new List<(Action<TPayload>, ThreadOption, SynchronizationContext)>();

        public void Subscribe(Action<TPayload> action)
        {
            Subscribe(action, ThreadOption.PublisherThread);
        }

        /// <summary>
        /// UIThread delivers through the synchronization context of the subscribing thread, when it has one.
        /// </summary>
        public void Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            lock (subscribers)
            {
                subscribers.Add((action, threadOption, SynchronizationContext.Current));
            }
        }

        public void Publish(TPayload payload)
        {
            List<(Action<TPayload> action, ThreadOption option, SynchronizationContext context)> current;
            lock (subscribers)
            {
                current = new List<(Action<TPayload>, ThreadOption, SynchronizationContext)>(subscribers);
            }
            foreach (var subscriber in current)
            {
                if (subscriber.option == ThreadOption.BackgroundThread)
                    Task.Run(() => subscriber.action(payload));
                else if (subscriber.option == ThreadOption.UIThread && subscriber.context != null)
                    subscriber.context.Post(_ => subscriber.action(payload), null);
                else
                    subscriber.action(payload);
            }
        }
    }
}
