using System;

namespace CanisterUI.Helpers
{
    /// <summary>
    /// A subscriber of a message type and what it does with each message.
    /// </summary>
    public class Subscription
    {
        public object Subscriber { get; }

        public Action<object> Action { get; }

        public Subscription(object subscriber, Action<object> action)
        {
            Subscriber = subscriber;
            Action = action;
        }
    }
}
