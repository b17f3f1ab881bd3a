namespace FenleNex.Win.Canister.Interfaces
{
    /// <summary>
    /// Hands messages between parts that do not know each other: each subscriber of a message type
    /// gets every message of that type that is sent.
    /// </summary>
    public interface IMessenger
    {
        void Send<TMessage>(TMessage message);

        void Subscribe<TMessage>(object subscriber, System.Action<object> action, bool resendLatest = false);

        void Unsubscribe<TMessage>(object subscriber);
    }
}
