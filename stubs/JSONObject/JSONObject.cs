// Stand-in for JSONObject (the JSON library used by the game), written from its callers. See README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// One node of a JSON tree. An object keeps its keys in <see cref="keys"/> and the values at the same
/// index in <see cref="list"/> (in the order of the text); an array keeps its items in <see cref="list"/>.
/// A number keeps both an integer view (<see cref="i"/>) and a float view (<see cref="f"/>).
/// Text that is not valid JSON gives a NULL node, never an exception.
/// </summary>
public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    /// <summary>Called by GetField(ref x, name, fail) with the name when the field is missing or of the wrong kind.</summary>
    public delegate void FieldNotFound(string name);

    public Type type = Type.NULL;
    public List<string> keys;
    public List<JSONObject> list;
    public string str;
    public float f;
    public long i;
    public bool b;

    // True when the number was written without a fraction or exponent, so it prints as an integer.
    private bool integral;

    public JSONObject(Type t)
    {
        type = t;
        if (t == Type.OBJECT) { keys = new List<string>(); }
        if (t == Type.OBJECT || t == Type.ARRAY) { list = new List<JSONObject>(); }
    }

    public JSONObject(string text) : this(text, -2, false, false)
    {
    }

    /// <summary>
    /// Parses text. The callers pass maxDepth -2 (no limit) and false for the other two, which is how
    /// this stand-in always parses: the whole tree, standard JSON.
    /// </summary>
    public JSONObject(string text, int maxDepth, bool storeExcessLevels, bool strict)
    {
        if (string.IsNullOrEmpty(text)) { return; }
        try
        {
            var p = new Parser(text);
            p.SkipSpace();
            JSONObject root = p.ReadValue(0);
            p.SkipSpace();
            if (p.pos != text.Length) { return; }
            CopyFrom(root);
        }
        catch (FormatException)
        {
            // Stays a NULL node.
        }
    }

    public static JSONObject Create(Type t)
    {
        return new JSONObject(t);
    }

    public bool IsNull { get { return type == Type.NULL; } }
    public bool IsString { get { return type == Type.STRING; } }
    public bool IsNumber { get { return type == Type.NUMBER; } }
    public bool IsObject { get { return type == Type.OBJECT; } }
    public bool IsArray { get { return type == Type.ARRAY; } }
    public bool IsBool { get { return type == Type.BOOL; } }

    /// <summary>The float view of a number.</summary>
    public float n { get { return f; } }

    /// <summary>Number of fields of an object or items of an array; 0 otherwise.</summary>
    public int Count { get { return list == null ? 0 : list.Count; } }

    /// <summary>The value of the named field of an object; null when absent or not an object.</summary>
    public JSONObject this[string name] { get { return GetField(name); } }

    /// <summary>The item at index of an array (or the value at index of an object); null when out of range.</summary>
    public JSONObject this[int index]
    {
        get { return (list != null && index >= 0 && index < list.Count) ? list[index] : null; }
    }

    // A node tests true when it exists, as in `if (json.GetField("x"))` and `if (!json.GetField("x"))`.
    // These operators are used instead of a conversion to bool, so that a node passed to an overloaded
    // method (StringBuilder.Append, Console.WriteLine) is not taken as a bool.
    public static bool operator true(JSONObject o) { return (object)o != null; }
    public static bool operator false(JSONObject o) { return (object)o == null; }
    public static bool operator !(JSONObject o) { return (object)o == null; }

    public bool HasField(string name)
    {
        return type == Type.OBJECT && keys.IndexOf(name) >= 0;
    }

    public JSONObject GetField(string name)
    {
        if (type != Type.OBJECT) { return null; }
        int at = keys.IndexOf(name);
        return at < 0 ? null : list[at];
    }

    /// <summary>Sets the named field of an object to a string (adds it at the end when new). A NULL node becomes an object.</summary>
    public void SetField(string name, string value)
    {
        if (type == Type.NULL) { type = Type.OBJECT; keys = new List<string>(); list = new List<JSONObject>(); }
        if (type != Type.OBJECT) { return; }
        var node = value == null ? new JSONObject(Type.NULL) : new JSONObject(Type.STRING) { str = value };
        int at = keys.IndexOf(name);
        if (at >= 0) { list[at] = node; }
        else { keys.Add(name); list.Add(node); }
    }

    // The GetField(ref x, name) family: true and x set when the field is there and of the right kind;
    // otherwise false, x unchanged and fail called with the name.

    private JSONObject Find(string name, Type want, FieldNotFound fail)
    {
        JSONObject v = GetField(name);
        if (v != null && v.type == want) { return v; }
        if (fail != null) { fail(name); }
        return null;
    }

    public bool GetField(ref string field, string name, FieldNotFound fail = null)
    {
        // A null string field (as the game's own Write methods print an empty string field) reads back as null.
        JSONObject v = GetField(name);
        if (v != null && v.type == Type.NULL) { field = null; return true; }
        v = Find(name, Type.STRING, fail);
        if (v == null) { return false; }
        field = v.str;
        return true;
    }

    public bool GetField(ref bool field, string name, FieldNotFound fail = null)
    {
        JSONObject v = Find(name, Type.BOOL, fail);
        if (v == null) { return false; }
        field = v.b;
        return true;
    }

    public bool GetField(ref int field, string name, FieldNotFound fail = null)
    {
        JSONObject v = Find(name, Type.NUMBER, fail);
        if (v == null) { return false; }
        field = (int)v.i;
        return true;
    }

    public bool GetField(ref long field, string name, FieldNotFound fail = null)
    {
        JSONObject v = Find(name, Type.NUMBER, fail);
        if (v == null) { return false; }
        field = v.i;
        return true;
    }

    public bool GetField(ref float field, string name, FieldNotFound fail = null)
    {
        JSONObject v = Find(name, Type.NUMBER, fail);
        if (v == null) { return false; }
        field = v.f;
        return true;
    }

    /// <summary>String form with a fallback: field gets the string when it is there, else the fallback (and false).</summary>
    public bool GetField(out string field, string name, string fallback = null)
    {
        JSONObject v = Find(name, Type.STRING, null);
        field = v == null ? fallback : v.str;
        return v != null;
    }

    /// <summary>Typed form used as GetField&lt;long&gt;(ref x, name, null): numbers, strings and bools.</summary>
    public bool GetField<T>(ref T field, string name, FieldNotFound fail)
    {
        object value = null;
        if (typeof(T) == typeof(long)) { long x = 0; if (GetField(ref x, name, fail)) { value = x; } }
        else if (typeof(T) == typeof(int)) { int x = 0; if (GetField(ref x, name, fail)) { value = x; } }
        else if (typeof(T) == typeof(float)) { float x = 0; if (GetField(ref x, name, fail)) { value = x; } }
        else if (typeof(T) == typeof(bool)) { bool x = false; if (GetField(ref x, name, fail)) { value = x; } }
        else if (typeof(T) == typeof(string)) { string x = null; if (GetField(ref x, name, fail)) { value = x; } }
        else if (fail != null) { fail(name); }
        if (value == null) { return false; }
        field = (T)value;
        return true;
    }

    /// <summary>Compact JSON text.</summary>
    public override string ToString()
    {
        var sb = new StringBuilder();
        Write(sb);
        return sb.ToString();
    }

    private void Write(StringBuilder sb)
    {
        switch (type)
        {
            case Type.STRING:
                WriteString(sb, str);
                break;
            case Type.NUMBER:
                if (integral) { sb.Append(i.ToString(CultureInfo.InvariantCulture)); }
                else if (float.IsNaN(f) || float.IsInfinity(f)) { sb.Append("null"); }
                else { sb.Append(f.ToString("R", CultureInfo.InvariantCulture)); }
                break;
            case Type.BOOL:
                sb.Append(b ? "true" : "false");
                break;
            case Type.OBJECT:
                sb.Append('{');
                for (int k = 0; k < list.Count; ++k)
                {
                    if (k > 0) { sb.Append(','); }
                    WriteString(sb, keys[k]);
                    sb.Append(':');
                    WriteNode(sb, list[k]);
                }
                sb.Append('}');
                break;
            case Type.ARRAY:
                sb.Append('[');
                for (int k = 0; k < list.Count; ++k)
                {
                    if (k > 0) { sb.Append(','); }
                    WriteNode(sb, list[k]);
                }
                sb.Append(']');
                break;
            default:
                sb.Append("null");
                break;
        }
    }

    private static void WriteNode(StringBuilder sb, JSONObject node)
    {
        if (node == null) { sb.Append("null"); }
        else { node.Write(sb); }
    }

    private static void WriteString(StringBuilder sb, string s)
    {
        sb.Append('"');
        foreach (char c in s ?? string.Empty)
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
                    if (c < 0x20) { sb.Append("\\u").Append(((int)c).ToString("x4")); }
                    else { sb.Append(c); }
                    break;
            }
        }
        sb.Append('"');
    }

    private void CopyFrom(JSONObject o)
    {
        type = o.type; keys = o.keys; list = o.list; str = o.str; f = o.f; i = o.i; b = o.b; integral = o.integral;
    }

    /// <summary>Recursive descent reader over the text; throws FormatException on bad input.</summary>
    private class Parser
    {
        private const int DepthLimit = 512;
        private readonly string s;
        public int pos;

        public Parser(string text)
        {
            s = text;
            // A byte order mark at the start of a file is not part of the JSON.
            if (s.Length > 0 && s[0] == '\uFEFF') { pos = 1; }
        }

        public void SkipSpace()
        {
            while (pos < s.Length && (s[pos] == ' ' || s[pos] == '\t' || s[pos] == '\n' || s[pos] == '\r')) { ++pos; }
        }

        private static FormatException Bad() { return new FormatException("bad json"); }

        private char Peek()
        {
            if (pos >= s.Length) { throw Bad(); }
            return s[pos];
        }

        private void Expect(char c)
        {
            if (Peek() != c) { throw Bad(); }
            ++pos;
        }

        private bool Literal(string word)
        {
            if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0) { return false; }
            pos += word.Length;
            return true;
        }

        public JSONObject ReadValue(int depth)
        {
            if (depth > DepthLimit) { throw Bad(); }
            char c = Peek();
            switch (c)
            {
                case '{': return ReadObject(depth);
                case '[': return ReadArray(depth);
                case '"': return new JSONObject(Type.STRING) { str = ReadString() };
            }
            if (Literal("true")) { return new JSONObject(Type.BOOL) { b = true }; }
            if (Literal("false")) { return new JSONObject(Type.BOOL) { b = false }; }
            if (Literal("null")) { return new JSONObject(Type.NULL); }
            if (c == '-' || (c >= '0' && c <= '9')) { return ReadNumber(); }
            throw Bad();
        }

        private JSONObject ReadObject(int depth)
        {
            var o = new JSONObject(Type.OBJECT);
            Expect('{');
            SkipSpace();
            if (Peek() == '}') { ++pos; return o; }
            while (true)
            {
                SkipSpace();
                if (Peek() != '"') { throw Bad(); }
                string key = ReadString();
                SkipSpace();
                Expect(':');
                SkipSpace();
                o.keys.Add(key);
                o.list.Add(ReadValue(depth + 1));
                SkipSpace();
                char c = Peek();
                ++pos;
                if (c == '}') { return o; }
                if (c != ',') { throw Bad(); }
            }
        }

        private JSONObject ReadArray(int depth)
        {
            var a = new JSONObject(Type.ARRAY);
            Expect('[');
            SkipSpace();
            if (Peek() == ']') { ++pos; return a; }
            while (true)
            {
                SkipSpace();
                a.list.Add(ReadValue(depth + 1));
                SkipSpace();
                char c = Peek();
                ++pos;
                if (c == ']') { return a; }
                if (c != ',') { throw Bad(); }
            }
        }

        private string ReadString()
        {
            Expect('"');
            var sb = new StringBuilder();
            while (true)
            {
                char c = Peek();
                ++pos;
                if (c == '"') { return sb.ToString(); }
                if (c < 0x20) { throw Bad(); }
                if (c != '\\') { sb.Append(c); continue; }
                char e = Peek();
                ++pos;
                switch (e)
                {
                    case '"': sb.Append('"'); break;
                    case '\\': sb.Append('\\'); break;
                    case '/': sb.Append('/'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        int code;
                        if (pos + 4 > s.Length ||
                            !int.TryParse(s.Substring(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                        {
                            throw Bad();
                        }
                        sb.Append((char)code);
                        pos += 4;
                        break;
                    default:
                        throw Bad();
                }
            }
        }

        private JSONObject ReadNumber()
        {
            int start = pos;
            bool frac = false;
            if (s[pos] == '-') { ++pos; }
            int digits = pos;
            while (pos < s.Length && s[pos] >= '0' && s[pos] <= '9') { ++pos; }
            if (pos == digits) { throw Bad(); }
            if (pos < s.Length && s[pos] == '.')
            {
                frac = true;
                int d = ++pos;
                while (pos < s.Length && s[pos] >= '0' && s[pos] <= '9') { ++pos; }
                if (pos == d) { throw Bad(); }
            }
            if (pos < s.Length && (s[pos] == 'e' || s[pos] == 'E'))
            {
                frac = true;
                ++pos;
                if (pos < s.Length && (s[pos] == '+' || s[pos] == '-')) { ++pos; }
                int d = pos;
                while (pos < s.Length && s[pos] >= '0' && s[pos] <= '9') { ++pos; }
                if (pos == d) { throw Bad(); }
            }
            string text = s.Substring(start, pos - start);
            var node = new JSONObject(Type.NUMBER);
            long whole;
            if (!frac && long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out whole))
            {
                node.i = whole;
                node.f = whole;
                node.integral = true;
            }
            else
            {
                double d = double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                node.f = (float)d;
                node.i = d >= 9.2e18 ? long.MaxValue : d <= -9.2e18 ? long.MinValue : (long)d;
            }
            return node;
        }
    }
}
