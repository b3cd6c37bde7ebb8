// Stands in for the SmartFox 2X client API: SFSObject and SFSArray, the typed data containers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Sfs2X.Entities.Data
{
    /// <summary>
    /// This enum has fewer types than the SmartFox one, which also has byte, short, text, class and
    /// more array types, so its members are numbered differently: INT is 2 here but not in the real
    /// enum.
    /// </summary>
    public enum SFSDataType
    {
        NULL, BOOL, INT, LONG, FLOAT, DOUBLE, UTF_STRING, INT_ARRAY, UTF_STRING_ARRAY, SFS_ARRAY, SFS_OBJECT
    }

    public class SFSDataWrapper
    {
        public SFSDataWrapper(SFSDataType type, object data)
        {
            Type = type;
            Data = data;
        }

        public SFSDataType Type { get; }
        public object Data { get; }

        /// <summary>Wraps a plain value, choosing the type from its runtime class.</summary>
        public static SFSDataWrapper Of(object val)
        {
            switch (val)
            {
                case null: return new SFSDataWrapper(SFSDataType.NULL, null);
                case bool b: return new SFSDataWrapper(SFSDataType.BOOL, b);
                case int i: return new SFSDataWrapper(SFSDataType.INT, i);
                case long l: return new SFSDataWrapper(SFSDataType.LONG, l);
                case float f: return new SFSDataWrapper(SFSDataType.FLOAT, f);
                case double d: return new SFSDataWrapper(SFSDataType.DOUBLE, d);
                case string s: return new SFSDataWrapper(SFSDataType.UTF_STRING, s);
                case int[] a: return new SFSDataWrapper(SFSDataType.INT_ARRAY, a);
                case string[] a: return new SFSDataWrapper(SFSDataType.UTF_STRING_ARRAY, a);
                case ISFSArray a: return new SFSDataWrapper(SFSDataType.SFS_ARRAY, a);
                case ISFSObject o: return new SFSDataWrapper(SFSDataType.SFS_OBJECT, o);
                case SFSDataWrapper w: return w;
            }
            throw new ArgumentException("Unsupported SFS data type: " + val.GetType().Name);
        }

        /// <summary>A copy that shares nothing mutable with this one (what crossing the wire gives).</summary>
        public SFSDataWrapper DeepCopy()
        {
            switch (Data)
            {
                case Array a: return new SFSDataWrapper(Type, a.Clone());
                case SFSObject o: return new SFSDataWrapper(Type, o.DeepCopy());
                case SFSArray a: return new SFSDataWrapper(Type, a.DeepCopy());
                default: return this;
            }
        }

        internal static T As<T>(SFSDataWrapper w, SFSDataType type)
        {
            if (w == null || w.Data == null)
            {
                return default(T);
            }
            if (w.Type == type)
            {
                return (T)w.Data;
            }
            // Numbers convert between widths, as the typed getters of the real API accept.
            if (w.Data is IConvertible && !(w.Data is string) && typeof(IConvertible).IsAssignableFrom(typeof(T)) && typeof(T) != typeof(string))
            {
                return (T)Convert.ChangeType(w.Data, typeof(T), CultureInfo.InvariantCulture);
            }
            throw new InvalidCastException("SFS data is " + w.Type + ", not " + type);
        }

        internal static string ToJson(object data)
        {
            switch (data)
            {
                case null: return "null";
                case bool b: return b ? "true" : "false";
                case string s: return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
                case SFSObject o: return o.ToJson();
                case SFSArray a: return a.ToJson();
                case IEnumerable e: return "[" + string.Join(",", e.Cast<object>().Select(ToJson)) + "]";
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return ToJson(data.ToString());
            }
        }
    }

    /// <summary>
    /// This is a subset of the SmartFox ISFSObject: the real interface also has getters and putters
    /// for bytes, shorts, text and arrays of bool, byte, short, long, float and double, which are
    /// absent here.
    /// </summary>
    public interface ISFSObject
    {
        bool ContainsKey(string key);
        bool IsNull(string key);
        string[] GetKeys();
        int Size();
        bool RemoveElement(string key);
        SFSDataWrapper GetData(string key);
        void Put(string key, SFSDataWrapper val);
        bool GetBool(string key);
        int GetInt(string key);
        long GetLong(string key);
        float GetFloat(string key);
        double GetDouble(string key);
        string GetUtfString(string key);
        int[] GetIntArray(string key);
        string[] GetUtfStringArray(string key);
        ISFSArray GetSFSArray(string key);
        ISFSObject GetSFSObject(string key);
        void PutNull(string key);
        void PutBool(string key, bool val);
        void PutInt(string key, int val);
        void PutLong(string key, long val);
        void PutFloat(string key, float val);
        void PutDouble(string key, double val);
        void PutUtfString(string key, string val);
        void PutIntArray(string key, int[] val);
        void PutUtfStringArray(string key, string[] val);
        void PutSFSArray(string key, ISFSArray val);
        void PutSFSObject(string key, ISFSObject val);
        string ToJson();
    }

    public class SFSObject : ISFSObject
    {
        // Insertion order is kept, so dumps list the keys as they were put.
        private readonly List<string> order = new List<string>();
        private readonly Dictionary<string, SFSDataWrapper> data = new Dictionary<string, SFSDataWrapper>();


        public bool ContainsKey(string key) => data.ContainsKey(key);
        public bool IsNull(string key) => !data.TryGetValue(key, out var w) || w.Data == null;
        public string[] GetKeys() => order.ToArray();
        public int Size() => data.Count;

        public bool RemoveElement(string key)
        {
            order.Remove(key);
            return data.Remove(key);
        }

        public SFSDataWrapper GetData(string key) => data.TryGetValue(key, out var w) ? w : null;

        public void Put(string key, SFSDataWrapper val)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            if (!data.ContainsKey(key))
            {
                order.Add(key);
            }
            data[key] = val ?? new SFSDataWrapper(SFSDataType.NULL, null);
        }

        private T Get<T>(string key, SFSDataType type) => SFSDataWrapper.As<T>(GetData(key), type);

        public bool GetBool(string key) => Get<bool>(key, SFSDataType.BOOL);
        public int GetInt(string key) => Get<int>(key, SFSDataType.INT);
        public long GetLong(string key) => Get<long>(key, SFSDataType.LONG);
        public float GetFloat(string key) => Get<float>(key, SFSDataType.FLOAT);
        public double GetDouble(string key) => Get<double>(key, SFSDataType.DOUBLE);
        public string GetUtfString(string key) => Get<string>(key, SFSDataType.UTF_STRING);
        public int[] GetIntArray(string key) => Get<int[]>(key, SFSDataType.INT_ARRAY);
        public string[] GetUtfStringArray(string key) => Get<string[]>(key, SFSDataType.UTF_STRING_ARRAY);
        public ISFSArray GetSFSArray(string key) => Get<ISFSArray>(key, SFSDataType.SFS_ARRAY);
        public ISFSObject GetSFSObject(string key) => Get<ISFSObject>(key, SFSDataType.SFS_OBJECT);

        public void PutNull(string key) => Put(key, new SFSDataWrapper(SFSDataType.NULL, null));
        public void PutBool(string key, bool val) => Put(key, new SFSDataWrapper(SFSDataType.BOOL, val));
        public void PutInt(string key, int val) => Put(key, new SFSDataWrapper(SFSDataType.INT, val));
        public void PutLong(string key, long val) => Put(key, new SFSDataWrapper(SFSDataType.LONG, val));
        public void PutFloat(string key, float val) => Put(key, new SFSDataWrapper(SFSDataType.FLOAT, val));
        public void PutDouble(string key, double val) => Put(key, new SFSDataWrapper(SFSDataType.DOUBLE, val));
        public void PutUtfString(string key, string val) => Put(key, new SFSDataWrapper(SFSDataType.UTF_STRING, val));
        public void PutIntArray(string key, int[] val) => Put(key, new SFSDataWrapper(SFSDataType.INT_ARRAY, val));
        public void PutUtfStringArray(string key, string[] val) => Put(key, new SFSDataWrapper(SFSDataType.UTF_STRING_ARRAY, val));
        public void PutSFSArray(string key, ISFSArray val) => Put(key, new SFSDataWrapper(SFSDataType.SFS_ARRAY, val));
        public void PutSFSObject(string key, ISFSObject val) => Put(key, new SFSDataWrapper(SFSDataType.SFS_OBJECT, val));

        public SFSObject DeepCopy()
        {
            var copy = new SFSObject();
            foreach (string key in order)
            {
                copy.Put(key, data[key].DeepCopy());
            }
            return copy;
        }

        public string ToJson() => "{" + string.Join(",", order.Select(k => SFSDataWrapper.ToJson(k) + ":" + SFSDataWrapper.ToJson(data[k].Data))) + "}";


        public override string ToString() => ToJson();
    }

    /// <summary>
    /// This is a subset of the SmartFox ISFSArray: the real interface has typed adders and getters
    /// for every data type, while this one offers only int, string, array and object, plus the
    /// wrapper-based Add.
    /// </summary>
    public interface ISFSArray : ICollection, IEnumerable
    {
        int Size();
        object RemoveElementAt(int index);
        void Add(SFSDataWrapper val);
        void AddInt(int val);
        void AddUtfString(string val);
        void AddSFSArray(ISFSArray val);
        void AddSFSObject(ISFSObject val);
        int GetInt(int index);
        string GetUtfString(int index);
        ISFSObject GetSFSObject(int index);
        string ToJson();
    }

    public class SFSArray : ISFSArray
    {
        private readonly List<SFSDataWrapper> items = new List<SFSDataWrapper>();


        public int Size() => items.Count;
        public int Count => items.Count;
        public bool IsSynchronized => false;
        public object SyncRoot => this;


        public object RemoveElementAt(int index)
        {
            if (index < 0 || index >= items.Count)
            {
                return null;
            }
            object removed = items[index].Data;
            items.RemoveAt(index);
            return removed;
        }

        public void CopyTo(Array array, int index)
        {
            foreach (SFSDataWrapper w in items)
            {
                array.SetValue(w.Data, index++);
            }
        }

        /// <summary>Enumerates the plain elements, not their wrappers.</summary>
        public IEnumerator GetEnumerator()
        {
            return items.Select(w => w.Data).ToList().GetEnumerator();
        }

        public void Add(SFSDataWrapper val) => items.Add(val ?? new SFSDataWrapper(SFSDataType.NULL, null));
        public void AddInt(int val) => Add(new SFSDataWrapper(SFSDataType.INT, val));
        public void AddUtfString(string val) => Add(new SFSDataWrapper(SFSDataType.UTF_STRING, val));
        public void AddSFSArray(ISFSArray val) => Add(new SFSDataWrapper(SFSDataType.SFS_ARRAY, val));
        public void AddSFSObject(ISFSObject val) => Add(new SFSDataWrapper(SFSDataType.SFS_OBJECT, val));

        public int GetInt(int index) => SFSDataWrapper.As<int>(items[index], SFSDataType.INT);
        public string GetUtfString(int index) => SFSDataWrapper.As<string>(items[index], SFSDataType.UTF_STRING);
        public ISFSObject GetSFSObject(int index) => SFSDataWrapper.As<ISFSObject>(items[index], SFSDataType.SFS_OBJECT);

        public SFSArray DeepCopy()
        {
            var copy = new SFSArray();
            foreach (SFSDataWrapper w in items)
            {
                copy.Add(w.DeepCopy());
            }
            return copy;
        }

        public string ToJson() => "[" + string.Join(",", items.Select(w => SFSDataWrapper.ToJson(w.Data))) + "]";

        public override string ToString() => ToJson();
    }
}
