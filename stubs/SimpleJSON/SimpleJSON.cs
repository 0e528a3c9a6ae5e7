// Stand-in for the SimpleJSON library: a small JSON tree (JSONNode with JSONClass, JSONArray and
// JSONData) as read by the game's scripts, parsed with System.Text.Json. Only the members the scripts
// use are provided.
//
// Behaviour the scripts rely on:
// - Reading a missing key or an out-of-range index gives a stand-in "missing" node rather than a null
//   reference: it compares equal to null, its Value is "", AsInt/AsLong/AsFloat/AsDouble are 0, AsBool
//   is false, Count is 0, it has no children, and indexing it again gives another missing node.
// - Numbers, booleans and JSON null become JSONData nodes whose Value is their JSON text ("12", "0.5",
//   "true", "null"). A JSON null value is a present node: it does not compare equal to null.
// - JSON.Parse / JSONNode.Parse never throw and never return a null reference: empty, whitespace-only
//   or malformed text gives a missing node, which compares equal to null and reads as empty.
// - Converting a node to string gives its Value (the unquoted text for a value, "" for a missing node or
//   a container), and a null reference gives null. ToString() gives compact JSON ("" for a missing node).

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
    /// <summary>Entry point used by the scripts: JSON.Parse(text).</summary>
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }

    /// <summary>
    /// Base of every node. Reads never throw: absent keys and indices give a missing node (see file
    /// header). Writing through the string indexer is only possible on a JSONClass.
    /// </summary>
    public abstract class JSONNode
    {
        // ---- tree access ----

        public virtual JSONNode this[string aKey]
        {
            get { return JSONMissing.Instance; }
            set { throw new InvalidOperationException("SimpleJSON: only a JSONClass can be assigned by key."); }
        }

        public virtual JSONNode this[int aIndex]
        {
            get { return JSONMissing.Instance; }
        }

        /// <summary>Number of children of an object or array; 0 for values and missing nodes.</summary>
        public virtual int Count
        {
            get { return 0; }
        }

        /// <summary>The values of an object or the elements of an array, in order.</summary>
        public virtual IEnumerable<JSONNode> Childs
        {
            get { yield break; }
        }

        // ---- values ----

        /// <summary>Text of a value node (unquoted for strings, JSON text for numbers, booleans and
        /// null); "" for objects, arrays and missing nodes.</summary>
        public virtual string Value
        {
            get { return ""; }
        }

        /// <summary>Integer value; a fractional or exponent text is read as a number and truncated.
        /// 0 when the text is not a number.</summary>
        public int AsInt
        {
            get
            {
                string v = Value;
                int i;
                if (int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                    return i;
                double d;
                if (TryParseDouble(v, out d))
                    return (int)d;
                return 0;
            }
        }

        /// <summary>Long value, read like AsInt.</summary>
        public long AsLong
        {
            get
            {
                string v = Value;
                long l;
                if (long.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
                    return l;
                double d;
                if (TryParseDouble(v, out d))
                    return (long)d;
                return 0L;
            }
        }

        /// <summary>Float value (invariant culture); 0 when the text is not a number.</summary>
        public float AsFloat
        {
            get
            {
                double d;
                return TryParseDouble(Value, out d) ? (float)d : 0f;
            }
        }

        /// <summary>Double value (invariant culture); 0 when the text is not a number.</summary>
        public double AsDouble
        {
            get
            {
                double d;
                return TryParseDouble(Value, out d) ? d : 0.0;
            }
        }

        /// <summary>true/false texts (any case) give their value; a number gives true when it is not
        /// zero; anything else gives false.</summary>
        public bool AsBool
        {
            get
            {
                string v = Value;
                bool b;
                if (bool.TryParse(v, out b))
                    return b;
                double d;
                if (TryParseDouble(v, out d))
                    return d != 0.0;
                return false;
            }
        }

        private static bool TryParseDouble(string text, out double result)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }

        // ---- conversions and comparison ----

        /// <summary>A string becomes a string value node; a null string becomes a JSON null value.</summary>
        public static implicit operator JSONNode(string s)
        {
            return s == null ? JSONData.CreateNull() : new JSONData(s);
        }

        /// <summary>A node reads as its Value; a null reference reads as null.</summary>
        public static implicit operator string(JSONNode d)
        {
            return ReferenceEquals(d, null) ? null : d.Value;
        }

        /// <summary>
        /// A null reference and a missing node are equal to null and to each other. Otherwise two
        /// nodes are equal only when they are the same node.
        /// </summary>
        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b))
                return true;
            bool aIsNull = ReferenceEquals(a, null) || a is JSONMissing;
            bool bIsNull = ReferenceEquals(b, null) || b is JSONMissing;
            return aIsNull && bIsNull;
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        // ---- text ----

        /// <summary>Compact JSON text of this node.</summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            WriteTo(sb);
            return sb.ToString();
        }

        internal abstract void WriteTo(StringBuilder sb);

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ')
                            sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else
                            sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        // ---- parsing ----

        /// <summary>
        /// Parses JSON text. Never throws and never returns a null reference: null, empty or malformed
        /// text gives a missing node (equal to null, empty when read).
        /// </summary>
        public static JSONNode Parse(string aJSON)
        {
            if (aJSON != null && aJSON.Length > 0 && aJSON[0] == '\uFEFF')
                aJSON = aJSON.Substring(1);
            if (string.IsNullOrWhiteSpace(aJSON))
                return JSONMissing.Instance;
            try
            {
                JsonDocumentOptions options = new JsonDocumentOptions();
                options.AllowTrailingCommas = true;
                options.CommentHandling = JsonCommentHandling.Skip;
                options.MaxDepth = 256;
                using (JsonDocument doc = JsonDocument.Parse(aJSON, options))
                {
                    return FromElement(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                return JSONMissing.Instance;
            }
        }

        private static JSONNode FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONClass obj = new JSONClass();
                    foreach (JsonProperty p in e.EnumerateObject())
                        obj[p.Name] = FromElement(p.Value);
                    return obj;
                case JsonValueKind.Array:
                    JSONArray arr = new JSONArray();
                    foreach (JsonElement item in e.EnumerateArray())
                        arr.AddElement(FromElement(item));
                    return arr;
                case JsonValueKind.String:
                    return new JSONData(e.GetString());
                case JsonValueKind.Number:
                    return new JSONData(e.GetRawText(), JSONData.Kind.Number);
                case JsonValueKind.True:
                    return new JSONData("true", JSONData.Kind.Bool);
                case JsonValueKind.False:
                    return new JSONData("false", JSONData.Kind.Bool);
                default:
                    return JSONData.CreateNull();
            }
        }
    }

    /// <summary>A JSON object: keys in insertion order. Assigning by key adds or replaces; a key
    /// that was never set reads as a missing node.</summary>
    public class JSONClass : JSONNode
    {
        private readonly List<string> keys = new List<string>();
        private readonly Dictionary<string, JSONNode> values = new Dictionary<string, JSONNode>();

        public override JSONNode this[string aKey]
        {
            get
            {
                JSONNode n;
                if (aKey != null && values.TryGetValue(aKey, out n))
                    return n;
                return JSONMissing.Instance;
            }
            set
            {
                if (aKey == null)
                    throw new ArgumentNullException("aKey");
                JSONNode n = ReferenceEquals(value, null) || value is JSONMissing ? JSONData.CreateNull() : value;
                if (!values.ContainsKey(aKey))
                    keys.Add(aKey);
                values[aKey] = n;
            }
        }

        /// <summary>The value at a position in key order; a missing node when out of range.</summary>
        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= keys.Count)
                    return JSONMissing.Instance;
                return values[keys[aIndex]];
            }
        }

        public override int Count
        {
            get { return keys.Count; }
        }

        public override IEnumerable<JSONNode> Childs
        {
            get
            {
                foreach (string k in keys)
                    yield return values[k];
            }
        }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < keys.Count; i++)
            {
                if (i > 0)
                    sb.Append(',');
                WriteString(sb, keys[i]);
                sb.Append(':');
                values[keys[i]].WriteTo(sb);
            }
            sb.Append('}');
        }
    }

    /// <summary>A JSON array. Indices outside the array read as a missing node. foreach gives the
    /// elements in order.</summary>
    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> items = new List<JSONNode>();

        internal void AddElement(JSONNode n)
        {
            items.Add(n);
        }

        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= items.Count)
                    return JSONMissing.Instance;
                return items[aIndex];
            }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override IEnumerable<JSONNode> Childs
        {
            get
            {
                foreach (JSONNode n in items)
                    yield return n;
            }
        }

        /// <summary>Lets callers write foreach (JSONNode n in array).</summary>
        public IEnumerator<JSONNode> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                    sb.Append(',');
                items[i].WriteTo(sb);
            }
            sb.Append(']');
        }
    }

    /// <summary>A JSON value: string, number, boolean or null. Value is the unquoted string or the
    /// JSON text of the number/boolean/null.</summary>
    public class JSONData : JSONNode
    {
        internal enum Kind { String, Number, Bool, Null }

        private readonly string text;
        private readonly Kind kind;

        /// <summary>A string value.</summary>
        internal JSONData(string aData)
        {
            text = aData ?? "";
            kind = Kind.String;
        }

        internal JSONData(string aText, Kind aKind)
        {
            text = aText;
            kind = aKind;
        }

        internal static JSONData CreateNull()
        {
            return new JSONData("null", Kind.Null);
        }

        public override string Value
        {
            get { return text; }
        }

        internal override void WriteTo(StringBuilder sb)
        {
            if (kind == Kind.String)
                WriteString(sb, text);
            else
                sb.Append(text);
        }
    }

    /// <summary>What a missing key, an out-of-range index or unparsable text reads as: equal to null,
    /// empty Value, zero numbers, false, no children; indexing it gives itself.</summary>
    internal sealed class JSONMissing : JSONNode
    {
        internal static readonly JSONMissing Instance = new JSONMissing();

        private JSONMissing()
        {
        }

        /// <summary>A missing node has no JSON text: it writes as "" (it is never stored in a tree;
        /// assigning one to a key stores JSON null).</summary>
        public override string ToString()
        {
            return "";
        }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append("null");
        }
    }
}
