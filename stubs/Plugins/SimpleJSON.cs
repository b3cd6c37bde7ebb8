// Stands in for SimpleJSON: nodes built in code and written out as JSON text by System.Text.Json.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONNode
    {
        // A plain value has no members to add to.
        public virtual void Add(string aKey, JSONNode aItem)
        {
        }

        public static implicit operator JSONNode(string s) => new JSONData(s);

        internal virtual void Write(Utf8JsonWriter writer) { writer.WriteNullValue(); }

        public override string ToString()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                    Write(writer);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }

    public class JSONData : JSONNode
    {
        public string Value { get; }

        public JSONData(string value) { Value = value; }

        internal override void Write(Utf8JsonWriter writer)
        {
            if (Value == null) writer.WriteNullValue();
            else writer.WriteStringValue(Value);
        }
    }

    // An object: keys in the order added; adding a key again replaces its value.
    public class JSONClass : JSONNode
    {
        readonly List<KeyValuePair<string, JSONNode>> mItems = new List<KeyValuePair<string, JSONNode>>();

        public override void Add(string aKey, JSONNode aItem)
        {
            // A null or empty key is stored as the empty key and replaced by a later add under it,
            // unlike SimpleJSON, which files such an item under a newly generated unique key.
            int i = mItems.FindIndex(p => p.Key == (aKey ?? ""));
            KeyValuePair<string, JSONNode> pair = new KeyValuePair<string, JSONNode>(aKey ?? "", aItem);
            if (i >= 0) mItems[i] = pair;
            else mItems.Add(pair);
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartObject();
            foreach (KeyValuePair<string, JSONNode> pair in mItems)
            {
                writer.WritePropertyName(pair.Key);
                (pair.Value ?? new JSONNode()).Write(writer);
            }
            writer.WriteEndObject();
        }
    }
}
