// Part of the stand-in for the Unity engine: Instantiate as a deep clone of hierarchy, components and serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly engineAssembly = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is Component || original is GameObject)
            {
                var map = new Dictionary<Object, Object>();
                var srcRoot = original as GameObject ?? ((Component)original).gameObject;
                var root = CloneTree(srcRoot, map, position, rotation);
                return original is GameObject ? root : map[original];
            }
            Object copy;
            if (original is Material m) copy = new Material(m);
            else if (original.GetType().Assembly == engineAssembly) copy = original.Copy();
            else
            {
                copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
            }
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, Vector3? position, Quaternion? rotation)
        {
            var pairs = new List<(GameObject src, GameObject dst)>();
            var root = CloneObject(src, null, map, pairs);
            foreach (var kv in map.ToList())
                if (kv.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, kv.Value, map, 0);
                    if (c is Behaviour b) ((Behaviour)kv.Value).isEnabled = b.isEnabled;
                }
            foreach (var p in pairs) p.dst.SetActiveRaw(p.src.activeSelf);
            root.name = src.name + "(Clone)";
            root.transform.position = position ?? src.transform.position;
            root.transform.rotation = rotation ?? src.transform.rotation;
            if (root.live) Engine.ActivationChanged(root, true);
            return root;
        }

        static GameObject CloneObject(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(GameObject, GameObject)> pairs)
        {
            var dst = new GameObject(src.name, false) { layer = src.layer, tag = src.tag };
            dst.SetActiveRaw(false);
            pairs.Add((src, dst));
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.transform.SetParent(parent, false);
            dst.transform.localPosition = src.transform.localPosition;
            dst.transform.localRotation = src.transform.localRotation;
            dst.transform.localScale = src.transform.localScale;
            foreach (var c in src.components.ToList())
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.Attach(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.children.ToList())
                CloneObject(child.gameObject, dst.transform, map, pairs);
            return dst;
        }

        // Unity's serialization rules: public or [SerializeField] fields, not static, readonly or [NonSerialized],
        // of a serializable type. The engine's own state holders copy all their fields.
        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                 && t != typeof(Component) && t != typeof(Object) && t != typeof(ScriptableObject); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (t.Assembly == engineAssembly) { if (!f.IsDefined(typeof(NonSerializedAttribute), false) && Serializable(f.FieldType, true)) list.Add(f); }
                    else if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType, true))
                        list.Add(f);
                }
            return fieldCache[type] = list.ToArray();
        }

        internal static bool Serializable(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && Serializable(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollection && Serializable(t.GetGenericArguments()[0], false);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsGenericType) return false;
            if (t.Assembly == engineAssembly) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(src.GetType()))
                // A script's serialized array or list is never null in Unity: a clone gets an empty one.
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth) ?? (f.DeclaringType.Assembly != engineAssembly ? EmptyCollection(f.FieldType) : null));
        }

        static object EmptyCollection(Type t) => t.IsArray ? Array.CreateInstance(t.GetElementType(), 0)
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? Activator.CreateInstance(t) : null;

        // A serialized value, copied; references to objects inside the cloned hierarchy point into the clone.
        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            // A null value stays null, so a null field of a [Serializable] class type stays null
            // in the clone. Unity's serializer has no null for such fields and gives the clone a
            // fresh instance.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return n;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var item in list) n.Add(CopyValue(item, map, depth));
                return n;
            }
            if (t.IsValueType && t.Assembly == engineAssembly) return v;
            if (depth >= 7 || typeof(Delegate).IsAssignableFrom(t)) return t.IsValueType ? v : null;
            var copy = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null
                ? RuntimeHelpers.GetUninitializedObject(t)
                : Activator.CreateInstance(t, true);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }
    }
}
