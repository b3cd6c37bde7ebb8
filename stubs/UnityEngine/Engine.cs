// Part of the stand-in for the Unity engine: the scene registry, message dispatch, destruction and the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public double due;
            public float repeat;
        }

        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<(Object obj, double time)> pendingDestroy = new List<(Object, double)>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static string pendingLevel;

        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();

        // A method of that name (any access, declared on the type or a base) taking paramCount parameters.
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            if (methodCache.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(Flags).FirstOrDefault(x => x.Name == name && !x.IsGenericMethodDefinition
                    && x.GetParameters().Length == paramCount);
            return methodCache[key] = m;
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        // Calls a message with no parameters; Start may be a coroutine.
        internal static void Call(MonoBehaviour mb, string message)
        {
            var m = FindMethod(mb.GetType(), message, 0);
            if (m == null) return;
            if (Invoke(mb, m, null) is System.Collections.IEnumerator e && !mb.destroyed) mb.StartCoroutine(e);
        }

        // SendMessage to every script of an active object, enabled or not; true when one had the method.
        // With a value, a one-parameter method that takes it is preferred; otherwise one without parameters.
        internal static bool Send(GameObject go, string name, object value)
        {
            bool any = false;
            if (!go.live) return false;
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (mb.destroyed) continue;
                var one = FindMethod(mb.GetType(), name, 1);
                var none = FindMethod(mb.GetType(), name, 0);
                var pt = one?.GetParameters()[0].ParameterType;
                if (one != null && !(value == null ? none == null : pt.IsInstanceOfType(value))) one = null;
                if (one == null && none == null) continue;
                any = true;
                if (one != null) Invoke(mb, one, new[] { value ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) });
                else Invoke(mb, none, null);
            }
            return any;
        }

        // Awake on first activation, then OnEnable when enabled.
        internal static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
                if (mb.destroyed || !mb.gameObject.live) return;
            }
            if (mb.isEnabled) Call(mb, "OnEnable");
        }

        // The root changed between live and not live; so did each descendant reached through active children.
        internal static void ActivationChanged(GameObject root, bool nowLive)
        {
            var affected = new List<GameObject>();
            void Collect(GameObject g)
            {
                affected.Add(g);
                foreach (var c in g.transform.children)
                    if (c.gameObject.activeSelf) Collect(c.gameObject);
            }
            Collect(root);
            foreach (var go in affected)
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
                {
                    if (mb.destroyed) continue;
                    if (!nowLive) Deactivate(mb);
                    else if (go.live) Activate(mb);
                }
        }

        static void Deactivate(MonoBehaviour mb)
        {
            if (mb.awoken && mb.isEnabled) Call(mb, "OnDisable");
            mb.StopAllCoroutines();
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                if (go.live) ActivationChanged(go, false);
                var all = go.transform.Descendants(true);
                foreach (var t in all)
                    foreach (var mb in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                        if (mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
                go.transform.parent?.children.Remove(go.transform);
                foreach (var t in all)
                {
                    t.gameObject.destroyed = true;
                    foreach (var c in t.gameObject.components) c.destroyed = true;
                }
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed; destroy the game object instead.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.gameObject.live) Deactivate(mb);
                    if (mb.awoken) Call(mb, "OnDestroy");
                }
                c.gameObject.components.RemoveAll(x => ReferenceEquals(x, c));
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        // Active scene objects of a type: GameObjects, or components of active GameObjects.
        internal static IEnumerable<Object> FindLive(Type type)
        {
            if (typeof(GameObject).IsAssignableFrom(type))
                return gameObjects.Where(g => g.live).ToList();
            return gameObjects.Where(g => g.live).SelectMany(g => g.components).Where(c => !c.destroyed && type.IsInstanceOfType(c)).Cast<Object>().ToList();
        }

        static void EachBehaviour(Func<MonoBehaviour, bool> when, Action<MonoBehaviour> act)
        {
            foreach (var mb in behaviours.ToArray())
                if (!mb.destroyed && mb.isEnabled && mb.gameObject.live && when(mb)) act(mb);
        }

        static void RunInvokes()
        {
            foreach (var inv in invokes.ToArray())
            {
                if (!invokes.Contains(inv) || Time.timeD < inv.due - 1e-6) continue;
                if (inv.repeat > 0f) inv.due += inv.repeat;
                else invokes.Remove(inv);
                if (!inv.target) { invokes.Remove(inv); continue; }
                var m = FindMethod(inv.target.GetType(), inv.method, 0);
                if (m == null) Debug.LogError("Trying to Invoke method: " + inv.target.GetType().Name + "." + inv.method + " couldn't be called.");
                else Invoke(inv.target, m, null);
            }
        }

        internal static void ProcessDestroys()
        {
            while (true)
            {
                var due = pendingDestroy.Where(p => p.time <= Time.timeD + 1e-6).ToList();
                if (due.Count == 0) break;
                pendingDestroy.RemoveAll(p => p.time <= Time.timeD + 1e-6);
                foreach (var p in due) DestroyNow(p.obj);
            }
            gameObjects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        // One frame in Unity's order.
        internal static void Frame(float dt)
        {
            ProcessDestroys();      // what the host destroyed between frames
            Time.Advance(dt);
            Input.NextFrame();
            EachBehaviour(mb => mb.awoken && !mb.started, mb => { mb.started = true; Call(mb, "Start"); });
            // FixedUpdate runs exactly once per frame here, whatever dt is. Unity runs it zero or
            // more times per frame on its fixed timestep, so code that counts physics steps sees
            // different numbers.
            EachBehaviour(mb => mb.started, mb => Call(mb, "FixedUpdate"));
            Physics.Step();
            EachBehaviour(mb => mb.started, mb => Call(mb, "Update"));
            RunInvokes();
            WWW.WaitPending(dt);
            Coroutines.Resume(false);
            Animator.Step();
            EachBehaviour(mb => mb.started, mb => Call(mb, "LateUpdate"));
            // OnGUI is called once per frame here. Unity calls it at least twice per frame, once
            // for the layout event and once for repaint, and again for each input event.
            EachBehaviour(mb => mb.started, mb => Call(mb, "OnGUI"));
            ProcessDestroys();
            Coroutines.Resume(true);
            ProcessDestroys();
            if (pendingLevel != null) LoadLevelNow();
        }

        static void LoadLevelNow()
        {
            var level = pendingLevel;
            pendingLevel = null;
            foreach (var go in gameObjects.Where(g => g.transform.parent is null && !g.transform.Descendants(true).Any(t => t.gameObject.dontDestroy)).ToList())
                DestroyNow(go);
            ProcessDestroys();
            EngineHost.LevelLoader?.Invoke(level);
        }

        internal static void Reset()
        {
            foreach (var go in gameObjects.Where(g => g.transform.parent is null).ToList())
                DestroyNow(go);
            gameObjects.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
            invokes.Clear();
            Coroutines.running.Clear();
            pendingLevel = null;
            Physics.touching.Clear();
            Animator.Reset();
            Input.Reset();
            Time.Reset();
        }
    }
}
