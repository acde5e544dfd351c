// Stand-in for Prism's event aggregator (Prism.Events, not served here): events looked up by type,
// with and without a payload; a subscriber is called on the publishing thread.
namespace Prism.Events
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
                if (!events.TryGetValue(typeof(TEventType), out var found))
                {
                    found = new TEventType();
                    events[typeof(TEventType)] = found;
                }

                return (TEventType)found;
            }
        }
    }

    public abstract class EventBase
    {
        /// <summary>
        /// Holds subscribers strongly and offers no unsubscribe; Prism keeps them by weak reference
        /// unless asked to keep them alive.
        /// </summary>
        private readonly List<Delegate> subscribers = new List<Delegate>();

        protected void Add(Delegate subscriber)
        {
            lock (subscribers)
            {
                subscribers.Add(subscriber);
            }
        }

        protected List<Delegate> Subscribers()
        {
            lock (subscribers)
            {
                return subscribers.ToList();
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        public void Subscribe(Action action)
        {
            Add(action);
        }

        public void Publish()
        {
            Subscribers().ForEach(x => ((Action)x)());
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action)
        {
            Add(action);
        }

        public void Publish(TPayload payload)
        {
            Subscribers().ForEach(x => ((Action<TPayload>)x)(payload));
        }
    }
}
