// Stands in for the community "Advanced C# Messenger": named broadcasts delivered to the listeners of that name.
using System;
using System.Collections.Generic;

public static class Messenger<T>
{
    static readonly Dictionary<string, Action<T>> listeners = new Dictionary<string, Action<T>>();

    public static void AddListener(string eventType, Action<T> handler)
    {
        Action<T> current;
        listeners.TryGetValue(eventType, out current);
        listeners[eventType] = current + handler;
    }

    // A broadcast nobody listens to is dropped.
    public static void Broadcast(string eventType, T arg1)
    {
        Action<T> handler;
        if (listeners.TryGetValue(eventType, out handler) && handler != null) handler(arg1);
    }
}
