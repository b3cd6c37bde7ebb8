// Stands in for NGUI's EventDelegate, RealTime and AnimationOrTween.Direction: callback lists run in order.
using System.Collections.Generic;
using UnityEngine;

namespace AnimationOrTween
{
    public enum Direction
    {
        Reverse = -1,
        Toggle = 0,
        Forward = 1
    }
}

public class EventDelegate
{
    public delegate void Callback();

    Callback mCallback;
    public bool oneShot;

    public EventDelegate(Callback call)
    {
        mCallback = call;
    }

    // A callback whose target object was destroyed is skipped, as NGUI does.
    public bool isValid
    {
        get
        {
            if (mCallback == null) return false;
            Object target = mCallback.Target as Object;
            return ReferenceEquals(target, null) || target != null;
        }
    }

    public bool Execute()
    {
        if (!isValid) return false;
        mCallback();
        return true;
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        // A copy, so callbacks may add to or remove from the list while it runs.
        foreach (EventDelegate del in list.ToArray())
        {
            if (del == null) continue;
            del.Execute();
            if (del.oneShot) list.Remove(del);
        }
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        foreach (EventDelegate del in list)
            if (del != null && del.mCallback == callback) return del;
        EventDelegate added = new EventDelegate(callback);
        list.Add(added);
        return added;
    }

    public static void Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return;
        list.Clear();
        list.Add(new EventDelegate(callback));
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return false;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] != null && list[i].mCallback == callback)
            {
                list.RemoveAt(i);
                return true;
            }
        }
        return false;
    }
}

// The UI's clock ignores the time scale: a paused game (timeScale 0) still animates its UI.
public static class RealTime
{
    public static float deltaTime => Time.timeScale > 0f ? Time.deltaTime / Time.timeScale : EngineHost.FrameDelta;
}
