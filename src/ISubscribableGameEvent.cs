using System;

/// <summary>
/// A game event that listeners can subscribe to and unsubscribe from
/// </summary>
public interface ISubscribableGameEvent<T>
{
    /// <summary>
    /// Subscribers are plain Action&lt;T&gt; delegates receiving the event payload.
    /// </summary>
    void Subscribe(Action<T> subscriber);

    void Unsubscribe(Action<T> subscriber);
}
