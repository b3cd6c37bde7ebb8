// Stands in for NGUI's EventDelegate, RealTime and AnimationOrTween.Direction: callback lists run in order.
using System.Collections.Generic;
using UnityEngine;

namespace AnimationOrTween
{
    public enum Direction { Reverse = -1, Toggle = 0, Forward = 1 }
}

public class EventDelegate
{
    public delegate void Callback();

    readonly Callback mCallback;
    public bool oneShot;
    // As a scene or prefab wires it: a method of a component, called by name.
    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;

    public EventDelegate() { }
    public EventDelegate(Callback call) { mCallback = call; }

    // A callback whose target object was destroyed is skipped.
    public bool isValid
    {
        get
        {
            if (mCallback == null) return mTarget != null && !string.IsNullOrEmpty(mMethodName);
            Object target = mCallback.Target as Object;
            return ReferenceEquals(target, null) || target != null;
        }
    }

    public bool Execute()
    {
        if (!isValid) return false;
        if (mCallback != null) mCallback();
        else mTarget.GetType().GetMethod(mMethodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, System.Type.EmptyTypes, null).Invoke(mTarget, null);
        return true;
    }

    // Runs a copy of the list, so callbacks may change the list meanwhile.
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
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
        EventDelegate del = list.Find(d => d != null && d.mCallback == callback);
        if (del == null) list.Add(del = new EventDelegate(callback));
        return del;
    }

    public static void Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return;
        list.Clear();
        list.Add(new EventDelegate(callback));
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        return list != null && list.RemoveAll(d => d != null && d.mCallback == callback) > 0;
    }
}

// The UI's clock ignores the time scale: a paused game (timeScale 0) still animates its UI.
public static class RealTime
{
    public static float deltaTime => Time.timeScale > 0f ? Time.deltaTime / Time.timeScale : EngineHost.FrameDelta;
}
