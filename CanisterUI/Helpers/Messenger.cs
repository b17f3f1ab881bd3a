/*
 * In-process publish/subscribe hub keyed by message type. It also keeps the last message sent per
 * type, so a late subscriber can ask to receive it at once.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using FenleNex.Win.Canister.Interfaces;

namespace CanisterUI.Helpers
{
    public class Messenger : IMessenger
    {
        private static Messenger _messengerService;

        private readonly ConcurrentDictionary<Type, System.Collections.Generic.SynchronizedCollection<Subscription>>
            _subscriptions =
                new ConcurrentDictionary<Type, System.Collections.Generic.SynchronizedCollection<Subscription>>();

        /// <summary>
        /// Holds the latest message of each type, replayed by Subscribe when resendLatest is set.
        /// </summary>
        private readonly ConcurrentDictionary<Type, object> _currentState = new();
   
        public void Send<TMessage>(TMessage message)
        {
            if (null == message)
                throw new ArgumentNullException(nameof(message));
          
            // If another thread adds the key first, TryAdd simply does nothing, so the indexer
            // below still finds a collection.
            if (!_subscriptions.ContainsKey(typeof(TMessage)))
                _subscriptions.TryAdd(typeof(TMessage), new System.Collections.Generic.SynchronizedCollection<Subscription>());
           
            _currentState.AddOrUpdate(typeof(TMessage), o => message, (o, old) => message);
     
            // The snapshot from ToArray lets handlers subscribe or unsubscribe during dispatch
            // without breaking the loop. Handlers run synchronously on the sender's thread.
            foreach (var subscription in _subscriptions[typeof(TMessage)].ToArray())
                subscription.Action(message);
        }


        public void Subscribe<TMessage>(object subscriber, Action<object> action, bool resendLatest = false)
        {
            if (!_subscriptions.ContainsKey(typeof(TMessage)))
                _subscriptions.TryAdd(typeof(TMessage), new System.Collections.Generic.SynchronizedCollection<Subscription>());

            var subscription = new Subscription(subscriber, action);

            _subscriptions[typeof(TMessage)].Add(subscription);

            if (resendLatest && _currentState.ContainsKey(typeof(TMessage)))
                subscription.Action(_currentState[typeof(TMessage)]);
        }

        public void Unsubscribe<TMessage>(object subscriber)
        {
            if (!_subscriptions.ContainsKey(typeof(TMessage)))
                return;

            // Subscribers are matched by reference, and only the first match is removed, so a
            // subscriber registered twice stays subscribed once.
            var subscription = _subscriptions[typeof(TMessage)].FirstOrDefault(s => s.Subscriber == subscriber);

            if (subscription != null)
                _subscriptions[typeof(TMessage)].Remove(subscription);
        }

        public static Messenger Instance => _messengerService ??= new Messenger();
    }
}
