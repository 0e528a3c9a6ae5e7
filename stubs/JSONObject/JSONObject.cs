// Stand-in for the JSONObject library (global-namespace class JSONObject): a mutable JSON value used by
// the game's scripts to build small arrays/objects for server requests and to read simple replies,
// parsed with System.Text.Json. Only the members the scripts use are provided.
//
// Behaviour the scripts rely on:
// - new JSONObject(text) never throws: null, empty or malformed text gives a NULL-typed object.
// - nullJO is a fresh NULL-typed object each time it is read. == / != treat two NULL-typed objects as
//   equal (so `new JSONObject("not json") == JSONObject.nullJO` holds); otherwise objects are equal
//   only when they are the same object. A null reference equals only a null reference.
// - Count is the number of elements of an ARRAY or fields of an OBJECT, 0 for anything else.
// - str is the text of a STRING value and null for every other type.
// - ToString() gives compact JSON; a NUMBER read from text keeps its original text.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

public class JSONObject
{
    public enum Type
    {
        NULL,
        STRING,
        NUMBER,
        OBJECT,
        ARRAY,
        BOOL
    }

    private Type type;
    // Elements of an ARRAY, or field values of an OBJECT (parallel to keys).
    private readonly List<JSONObject> list = new List<JSONObject>();
    // Field names of an OBJECT.
    private readonly List<string> keys = new List<string>();
    // JSON text of a NUMBER or BOOL.
    private string raw;

    /// <summary>Text of a STRING value; null for every other type.</summary>
    public string str;

    /// <summary>An empty value of the given type: [] for ARRAY, {} for OBJECT, "" for STRING, 0 for
    /// NUMBER, false for BOOL, null for NULL.</summary>
    public JSONObject(Type t)
    {
        type = t;
        switch (t)
        {
            case Type.STRING: str = ""; break;
            case Type.NUMBER: raw = "0"; break;
            case Type.BOOL: raw = "false"; break;
        }
    }

    /// <summary>Parses JSON text; null, empty or malformed text gives a NULL-typed object.</summary>
    public JSONObject(string json)
    {
        type = Type.NULL;
        if (string.IsNullOrWhiteSpace(json))
            return;
        try
        {
            JsonDocumentOptions options = new JsonDocumentOptions();
            options.AllowTrailingCommas = true;
            options.CommentHandling = JsonCommentHandling.Skip;
            options.MaxDepth = 256;
            using (JsonDocument doc = JsonDocument.Parse(json.TrimStart('\uFEFF'), options))
            {
                Load(doc.RootElement);
            }
        }
        catch (JsonException)
        {
            type = Type.NULL;
            list.Clear();
            keys.Clear();
            str = null;
            raw = null;
        }
    }

    private JSONObject()
    {
    }

    private void Load(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                type = Type.OBJECT;
                foreach (JsonProperty p in e.EnumerateObject())
                {
                    JSONObject child = new JSONObject();
                    child.Load(p.Value);
                    SetField(p.Name, child);
                }
                break;
            case JsonValueKind.Array:
                type = Type.ARRAY;
                foreach (JsonElement item in e.EnumerateArray())
                {
                    JSONObject child = new JSONObject();
                    child.Load(item);
                    list.Add(child);
                }
                break;
            case JsonValueKind.String:
                type = Type.STRING;
                str = e.GetString();
                break;
            case JsonValueKind.Number:
                type = Type.NUMBER;
                raw = e.GetRawText();
                break;
            case JsonValueKind.True:
                type = Type.BOOL;
                raw = "true";
                break;
            case JsonValueKind.False:
                type = Type.BOOL;
                raw = "false";
                break;
            default:
                type = Type.NULL;
                break;
        }
    }

    /// <summary>A new NULL-typed object (equal to any other NULL-typed object under ==).</summary>
    public static JSONObject nullJO
    {
        get { return new JSONObject(Type.NULL); }
    }

    public int Count
    {
        get { return type == Type.ARRAY || type == Type.OBJECT ? list.Count : 0; }
    }

    /// <summary>Element of an ARRAY, or field value of an OBJECT, by position.</summary>
    public JSONObject this[int index]
    {
        get
        {
            if (type != Type.ARRAY && type != Type.OBJECT)
                throw new InvalidOperationException("JSONObject: a " + type + " value has no elements.");
            return list[index];
        }
    }

    public bool HasField(string name)
    {
        return type == Type.OBJECT && keys.IndexOf(name) >= 0;
    }

    /// <summary>The value of a field of an OBJECT; null when absent or when this is not an OBJECT.</summary>
    public JSONObject GetField(string name)
    {
        if (type != Type.OBJECT)
            return null;
        int i = keys.IndexOf(name);
        return i >= 0 ? list[i] : null;
    }

    /// <summary>Appends an element to an ARRAY (a NULL-typed object becomes an empty ARRAY first).
    /// A null reference is added as JSON null.</summary>
    public void Add(JSONObject obj)
    {
        MakeArray();
        list.Add(obj ?? new JSONObject(Type.NULL));
    }

    /// <summary>Appends a string element to an ARRAY (a NULL-typed object becomes an ARRAY first).</summary>
    public void Add(string val)
    {
        Add(StringValue(val));
    }

    /// <summary>Sets a field of an OBJECT (a NULL-typed object becomes an empty OBJECT first); an
    /// existing field of that name is replaced. A null string is stored as JSON null.</summary>
    public void AddField(string name, string val)
    {
        SetFieldChecked(name, StringValue(val));
    }

    public void AddField(string name, int val)
    {
        SetFieldChecked(name, NumberValue(val.ToString(CultureInfo.InvariantCulture)));
    }

    public void AddField(string name, long val)
    {
        SetFieldChecked(name, NumberValue(val.ToString(CultureInfo.InvariantCulture)));
    }

    /// <summary>Sets a field to a nested value; a null reference is stored as JSON null.</summary>
    public void AddField(string name, JSONObject obj)
    {
        SetFieldChecked(name, obj ?? new JSONObject(Type.NULL));
    }

    /// <summary>Non-finite floats (NaN, infinities) have no JSON form and are stored as JSON null.</summary>
    public void AddField(string name, float val)
    {
        if (float.IsNaN(val) || float.IsInfinity(val))
            SetFieldChecked(name, new JSONObject(Type.NULL));
        else
            SetFieldChecked(name, NumberValue(val.ToString("R", CultureInfo.InvariantCulture)));
    }

    private static JSONObject StringValue(string val)
    {
        if (val == null)
            return new JSONObject(Type.NULL);
        JSONObject o = new JSONObject(Type.STRING);
        o.str = val;
        return o;
    }

    private static JSONObject NumberValue(string text)
    {
        JSONObject o = new JSONObject(Type.NUMBER);
        o.raw = text;
        return o;
    }

    private void MakeArray()
    {
        if (type == Type.NULL)
            type = Type.ARRAY;
        else if (type != Type.ARRAY)
            throw new InvalidOperationException("JSONObject: Add needs an ARRAY, this is " + type + ".");
    }

    private void SetFieldChecked(string name, JSONObject val)
    {
        if (name == null)
            throw new ArgumentNullException("name");
        if (type == Type.NULL)
            type = Type.OBJECT;
        else if (type != Type.OBJECT)
            throw new InvalidOperationException("JSONObject: AddField needs an OBJECT, this is " + type + ".");
        SetField(name, val);
    }

    private void SetField(string name, JSONObject val)
    {
        int i = keys.IndexOf(name);
        if (i >= 0)
        {
            list[i] = val;
        }
        else
        {
            keys.Add(name);
            list.Add(val);
        }
    }

    public static bool operator ==(JSONObject a, JSONObject b)
    {
        if (ReferenceEquals(a, b))
            return true;
        if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            return false;
        return a.type == Type.NULL && b.type == Type.NULL;
    }

    public static bool operator !=(JSONObject a, JSONObject b)
    {
        return !(a == b);
    }

    /// <summary>Compact JSON text.</summary>
    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        WriteTo(sb);
        return sb.ToString();
    }

    private void WriteTo(StringBuilder sb)
    {
        switch (type)
        {
            case Type.OBJECT:
                sb.Append('{');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0)
                        sb.Append(',');
                    SimpleJSON.JSONNode.WriteString(sb, keys[i]);
                    sb.Append(':');
                    list[i].WriteTo(sb);
                }
                sb.Append('}');
                break;
            case Type.ARRAY:
                sb.Append('[');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0)
                        sb.Append(',');
                    list[i].WriteTo(sb);
                }
                sb.Append(']');
                break;
            case Type.STRING:
                SimpleJSON.JSONNode.WriteString(sb, str ?? "");
                break;
            case Type.NUMBER:
            case Type.BOOL:
                sb.Append(raw);
                break;
            default:
                sb.Append("null");
                break;
        }
    }
}
