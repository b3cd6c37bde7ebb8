using System;
using System.Collections.Generic;

/// <summary>
/// An event that its owner fires and others subscribe to. Subscribers run in subscription order;
/// one that subscribes or unsubscribes during Fire takes effect from the next Fire.
/// </summary>
public class GameEvent<T> : ISubscribableGameEvent<T>
{
	private readonly List<Action<T>> subscribers = new List<Action<T>>();

	public void Subscribe(Action<T> subscriber)
	{
		if (subscriber != null && !subscribers.Contains(subscriber))
		{
			subscribers.Add(subscriber);
		}
	}

	public void Unsubscribe(Action<T> subscriber)
	{
		subscribers.Remove(subscriber);
	}

	public void Clear()
	{
		subscribers.Clear();
	}

	public void Fire(T arg)
	{
		foreach (Action<T> subscriber in subscribers.ToArray())
		{
			subscriber(arg);
		}
	}
}
