// Part of the stand-in for the Unity engine: coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Running coroutines are kept in one list that the frame loop polls. Start adds a routine and
    /// runs it to its first yield, and Step records what that yield returned. Resume, called after
    /// Update and again after LateUpdate, advances each routine whose wait Ready finds over. A
    /// routine whose owner tests false or whose object is not live is finished, and finishing one
    /// also finishes the nested coroutine it waits on.
    /// </summary>
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        internal object waitingOn;     // what the last yield returned
        internal int yieldFrame;
        internal double resumeAt;
        internal Coroutine child;      // a yielded IEnumerator runs as a nested coroutine
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done = true;
        public bool isDone => done;
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();
        internal static bool inEndOfFrame;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner || !owner.gameObject.live)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + (owner ? owner.name : "null") + "' is inactive!");
                return new Coroutine { done = true };
            }
            var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            running.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(Predicate<Coroutine> which)
        {
            foreach (var c in running.ToArray())
                if (which(c)) Finish(c);
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            running.Remove(c);
            if (c.child != null && !c.child.done) Finish(c.child);
        }

        // Runs the routine to its next yield and records what it waits for.
        static void Step(Coroutine c)
        {
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (c.done) return;
            if (!more)
            {
                Finish(c);
                return;
            }
            var y = c.routine.Current;
            c.waitingOn = y;
            c.yieldFrame = Time.frameCount;
            c.child = null;
            if (y is WaitForSeconds w) c.resumeAt = Time.timeD + w.seconds;
            else if (y is WaitForEndOfFrame) c.yieldFrame = inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
            else if (y is IEnumerator e) c.child = Start(c.owner, e, null);
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            var y = c.waitingOn;
            if (y is WaitForEndOfFrame) return endOfFrame && Time.frameCount >= c.yieldFrame;
            if (endOfFrame || Time.frameCount <= c.yieldFrame) return false;
            switch (y)
            {
                case WaitForSeconds _: return Time.timeD >= c.resumeAt - 1e-6;
                case Coroutine n: return n.done;
                case IEnumerator _: return c.child == null || c.child.done;
                case WWW w: return w.isDone;
                case AsyncOperation a: return a.isDone;
                default: return true;
            }
        }

        // Called by the frame loop after Update (endOfFrame false) and after LateUpdate (true).
        internal static void Resume(bool endOfFrame)
        {
            inEndOfFrame = endOfFrame;
            foreach (var c in running.ToArray())
            {
                if (c.done) continue;
                if (!c.owner || !c.owner.gameObject.live)
                {
                    Finish(c);
                    continue;
                }
                if (Ready(c, endOfFrame)) Step(c);
            }
            inEndOfFrame = false;
        }
    }
}
