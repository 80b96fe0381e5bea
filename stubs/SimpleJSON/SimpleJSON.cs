// Small working replacement for the SimpleJSON library (its old API with JSONClass and JSONData),
// with the game's own additions AsString and AddGSerge. Values are kept as text, as SimpleJSON does;
// the compressed Base64 form is the JSON text, gzip-compressed by the framework.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SimpleJSON
{
    public abstract class JSONNode : IEnumerable
    {
        public virtual JSONNode this[string aKey] { get { return null; } set { } }
        public virtual JSONNode this[int aIndex] { get { return null; } set { } }
        public virtual string Value { get { return string.Empty; } set { } }
        public virtual int Count { get { return 0; } }

        public virtual void Add(string aKey, JSONNode aItem) { }
        public void Add(JSONNode aItem) { Add(null, aItem); }
        public virtual JSONNode Remove(string aKey) { return null; }
        /// <summary>Adds the key only where it is absent, so an existing value stays.</summary>
        public virtual void AddGSerge(string aKey, JSONNode aItem) { }
        public virtual IEnumerator GetEnumerator() { yield break; }

        public virtual string AsString { get { return Value; } }
        public virtual int AsInt
        {
            get { int v; return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0; }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }
        public virtual float AsFloat
        {
            get { float v; return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0f; }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }
        public virtual double AsDouble
        {
            get { double v; return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0d; }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }
        public virtual bool AsBool
        {
            get { bool v; return bool.TryParse(Value, out v) ? v : !string.IsNullOrEmpty(Value); }
            set { Value = value ? "true" : "false"; }
        }
        public virtual JSONArray AsArray { get { return this as JSONArray; } }

        public static implicit operator JSONNode(string s) { return new JSONData(s); }
        public static bool operator ==(JSONNode a, object b)
        {
            if (b == null && (ReferenceEquals(a, null) || a is JSONLazyCreator)) return true;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(JSONNode a, object b) { return !(a == b); }
        public override bool Equals(object obj) { return this == obj; }
        public override int GetHashCode() { return base.GetHashCode(); }

        internal abstract void Write(StringBuilder sb);
        public override string ToString() { StringBuilder sb = new StringBuilder(); Write(sb); return sb.ToString(); }

        internal static void Quote(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        public static JSONNode Parse(string aJSON) { return new Parser(aJSON).Document(); }

        public string SaveToCompressedBase64()
        {
            byte[] raw = Encoding.UTF8.GetBytes(ToString());
            using (MemoryStream ms = new MemoryStream())
            {
                using (GZipStream gz = new GZipStream(ms, CompressionLevel.Optimal, true)) gz.Write(raw, 0, raw.Length);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static JSONNode LoadFromCompressedBase64(string aBase64)
        {
            using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(aBase64)))
            using (GZipStream gz = new GZipStream(ms, CompressionMode.Decompress))
            using (StreamReader r = new StreamReader(gz, Encoding.UTF8))
                return Parse(r.ReadToEnd());
        }
    }

    public class JSONClass : JSONNode
    {
        readonly List<KeyValuePair<string, JSONNode>> items = new List<KeyValuePair<string, JSONNode>>();

        int IndexOf(string key)
        {
            for (int i = 0; i < items.Count; i++) if (items[i].Key == key) return i;
            return -1;
        }

        public override JSONNode this[string aKey]
        {
            get { int i = IndexOf(aKey); return i >= 0 ? items[i].Value : new JSONLazyCreator(this, aKey); }
            set
            {
                int i = IndexOf(aKey);
                if (i >= 0) items[i] = new KeyValuePair<string, JSONNode>(aKey, value);
                else items.Add(new KeyValuePair<string, JSONNode>(aKey, value));
            }
        }
        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < items.Count ? items[aIndex].Value : null; }
            set { if (aIndex >= 0 && aIndex < items.Count) items[aIndex] = new KeyValuePair<string, JSONNode>(items[aIndex].Key, value); }
        }
        public override int Count { get { return items.Count; } }
        public IEnumerable<string> Keys { get { foreach (var kv in items) yield return kv.Key; } }

        public override void Add(string aKey, JSONNode aItem)
        {
            if (string.IsNullOrEmpty(aKey)) aKey = Guid.NewGuid().ToString();
            this[aKey] = aItem;
        }
        public override void AddGSerge(string aKey, JSONNode aItem)
        {
            if (IndexOf(aKey) < 0) items.Add(new KeyValuePair<string, JSONNode>(aKey, aItem));
        }
        public override JSONNode Remove(string aKey)
        {
            int i = IndexOf(aKey);
            if (i < 0) return null;
            JSONNode n = items[i].Value;
            items.RemoveAt(i);
            return n;
        }
        public override IEnumerator GetEnumerator() { foreach (var kv in items) yield return kv; }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0) sb.Append(", ");
                Quote(sb, items[i].Key);
                sb.Append(':');
                items[i].Value.Write(sb);
            }
            sb.Append('}');
        }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> list = new List<JSONNode>();
        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < list.Count ? list[aIndex] : new JSONLazyCreator(this, null); }
            set { if (aIndex >= 0 && aIndex < list.Count) list[aIndex] = value; else list.Add(value); }
        }
        public override JSONNode this[string aKey] { get { return new JSONLazyCreator(this, null); } set { list.Add(value); } }
        public override int Count { get { return list.Count; } }
        public override void Add(string aKey, JSONNode aItem) { list.Add(aItem); }
        public override IEnumerator GetEnumerator() { foreach (JSONNode n in list) yield return n; }
        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0) sb.Append(", ");
                list[i].Write(sb);
            }
            sb.Append(']');
        }
    }

    public class JSONData : JSONNode
    {
        string data;
        public JSONData(string aData) { data = aData ?? string.Empty; }
        public override string Value { get { return data; } set { data = value ?? string.Empty; } }
        internal override void Write(StringBuilder sb) { Quote(sb, data); }
    }

    /// <summary>What a missing key gives: equal to null, empty, and made real when written to.</summary>
    internal class JSONLazyCreator : JSONNode
    {
        JSONNode node, made;
        readonly string key;
        internal JSONLazyCreator(JSONNode node, string key) { this.node = node; this.key = key; }

        void Set(JSONNode val)
        {
            if (key == null) node.Add(val); else node.Add(key, val);
            made = val;
        }
        JSONNode Make()
        {
            if (made != null) return made;
            JSONClass c = new JSONClass();
            Set(c);
            return c;
        }

        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this, aKey); }
            set { Make()[aKey] = value; }
        }
        public override JSONNode this[int aIndex]
        {
            get { return new JSONLazyCreator(this, null); }
            set { JSONArray a = new JSONArray(); a.Add(value); Set(a); }
        }
        public override void Add(string aKey, JSONNode aItem)
        {
            if (aKey == null) { JSONArray a = new JSONArray(); a.Add(aItem); Set(a); }
            else Make().Add(aKey, aItem);
        }
        public override void AddGSerge(string aKey, JSONNode aItem) { Make().AddGSerge(aKey, aItem); }
        /// <summary>
        /// AsInt, AsFloat, AsDouble and AsBool are not overridden here, so reading one on a missing
        /// key adds nothing and setting one is lost, since the base Value setter is empty;
        /// SimpleJSON's lazy creator adds the key with that value in both cases.
        /// </summary>
        public override string AsString { get { return string.Empty; } }
        public override JSONArray AsArray { get { JSONArray a = new JSONArray(); Set(a); return a; } }
        internal override void Write(StringBuilder sb) { }
        public override string ToString() { return string.Empty; }
    }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON) { return JSONNode.Parse(aJSON); }
    }

    class Parser
    {
        readonly string s;
        int p;
        public Parser(string s) { this.s = s ?? string.Empty; }

        public JSONNode Document()
        {
            JSONNode n = Value();
            Skip();
            if (p < s.Length) throw new FormatException("JSON: unexpected '" + s[p] + "' at " + p);
            return n;
        }

        void Skip() { while (p < s.Length && char.IsWhiteSpace(s[p])) p++; }
        void Expect(char c)
        {
            Skip();
            if (p >= s.Length || s[p] != c) throw new FormatException("JSON: expected '" + c + "' at " + p);
            p++;
        }

        JSONNode Value()
        {
            Skip();
            if (p >= s.Length) throw new FormatException("JSON: unexpected end");
            char c = s[p];
            if (c == '{')
            {
                p++;
                JSONClass o = new JSONClass();
                Skip();
                if (p < s.Length && s[p] == '}') { p++; return o; }
                while (true)
                {
                    Skip();
                    string k = String();
                    Expect(':');
                    o.Add(k, Value());
                    Skip();
                    if (p < s.Length && s[p] == ',') { p++; continue; }
                    Expect('}');
                    return o;
                }
            }
            if (c == '[')
            {
                p++;
                JSONArray a = new JSONArray();
                Skip();
                if (p < s.Length && s[p] == ']') { p++; return a; }
                while (true)
                {
                    a.Add(Value());
                    Skip();
                    if (p < s.Length && s[p] == ',') { p++; continue; }
                    Expect(']');
                    return a;
                }
            }
            if (c == '"') return new JSONData(String());
            int start = p;
            while (p < s.Length && ",]} \t\r\n".IndexOf(s[p]) < 0) p++;
            string tok = s.Substring(start, p - start);
            if (tok.Length == 0) throw new FormatException("JSON: unexpected '" + c + "' at " + p);
            return new JSONData(tok == "null" ? string.Empty : tok);
        }

        string String()
        {
            if (p >= s.Length || s[p] != '"') throw new FormatException("JSON: expected a string at " + p);
            p++;
            StringBuilder sb = new StringBuilder();
            while (p < s.Length && s[p] != '"')
            {
                char c = s[p++];
                if (c != '\\') { sb.Append(c); continue; }
                char e = s[p++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u': sb.Append((char)Convert.ToInt32(s.Substring(p, 4), 16)); p += 4; break;
                    default: sb.Append(e); break;
                }
            }
            p++;
            return sb.ToString();
        }
    }
}
