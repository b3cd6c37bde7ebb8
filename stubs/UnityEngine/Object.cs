// Part of the stand-in for the Unity engine: Object lifetime, null semantics, Destroy, Instantiate and the object finders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextId = 1;
        internal int instanceId = nextId++;
        internal bool destroyed;
        string objName = "";

        public string name
        {
            get => this is Component c && c.go is not null ? c.go.name : objName;
            set
            {
                if (this is Component c && c.go is not null) c.go.name = value;
                else objName = value ?? "";
            }
        }
        public HideFlags hideFlags { get; set; }

        // Destroyed or missing objects count as null (Unity's overloaded operators).
        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool (Object exists) => !IsNull(exists);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => instanceId;
        public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";

        internal Object Copy()
        {
            var o = (Object)MemberwiseClone();
            o.instanceId = nextId++;
            return o;
        }

        // Destroy happens at the end of the frame (or t seconds of game time later).
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.pendingDestroy.Add((obj, Time.timeD + Math.Max(0f, t)));
        }
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Engine.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            if (target is GameObject go) go.dontDestroy = true;
            else if (target is Component c && !IsNull(c)) c.gameObject.dontDestroy = true;
        }

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, position, rotation);
        public static T Instantiate<T>(T original)
            where T : Object => (T)Cloner.Clone(original, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation)
            where T : Object => (T)Cloner.Clone(original, position, rotation);

        // Finders see the active objects of the scene (not assets, not inactive objects).
        public static T FindObjectOfType<T>()
            where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => Engine.FindLive(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>()
            where T : Object => Engine.FindLive(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => Engine.FindLive(type).ToArray();
    }

    public class ScriptableObject : Object { }

    public enum HideFlags
    {
        NotEditable = 8
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
