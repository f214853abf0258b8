// Stand-in for SimpleJSON (namespace SimpleJSON): JSON parsing and writing as the scripts call it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
    /// <summary>Entry point: <c>JSON.Parse(text)</c>. Empty or malformed text throws.</summary>
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            return JSONParser.ParseDocument(text);
        }
    }

    /// <summary>
    /// A JSON value. Reading a key or index that is not there gives a node that equals null, whose
    /// Value is empty, whose numbers are 0, whose Count is 0 and whose own keys are missing too.
    /// A JSON <c>null</c> reads the same way.
    /// </summary>
    public abstract class JSONNode
    {
        public virtual JSONNode this[string key]
        {
            get { return new JSONMissing(); }
        }

        public virtual JSONNode this[int index]
        {
            get { return new JSONMissing(); }
        }

        public virtual string Value
        {
            get { return string.Empty; }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public virtual bool IsNumber { get { return false; } }
        public virtual bool IsString { get { return false; } }
        public virtual bool IsObject { get { return false; } }

        /// <summary>True for a missing key or a JSON null: such a node equals null.</summary>
        internal virtual bool IsAbsent { get { return false; } }

        public int AsInt
        {
            get
            {
                double d = AsDouble();
                if (double.IsNaN(d) || d >= int.MaxValue || d <= int.MinValue)
                {
                    return d >= int.MaxValue ? int.MaxValue : d <= int.MinValue ? int.MinValue : 0;
                }
                return (int)d;
            }
        }

        public float AsFloat
        {
            get { return (float)AsDouble(); }
        }

        public long AsLong
        {
            get
            {
                long l;
                if (long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
                {
                    return l;
                }
                return (long)AsDouble();
            }
        }

        private double AsDouble()
        {
            double d;
            if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                return d;
            }
            return 0;
        }

        /// <summary>The node as compact JSON text.</summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            WriteTo(sb);
            return sb.ToString();
        }

        internal abstract void WriteTo(StringBuilder sb);

        public static implicit operator JSONNode(string s)
        {
            return s == null ? (JSONNode)new JSONNullValue() : new JSONString(s);
        }

        public static bool operator ==(JSONNode a, object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.IsAbsent;
            JSONNode bn = b as JSONNode;
            bool bNull = ReferenceEquals(b, null) || (!ReferenceEquals(bn, null) && bn.IsAbsent);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append(JsonSerializer.Serialize(s));
        }
    }

    /// <summary>A JSON object; keys keep their order.</summary>
    public class JSONObject : JSONNode
    {
        private readonly List<KeyValuePair<string, JSONNode>> m_Items = new List<KeyValuePair<string, JSONNode>>();

        public override bool IsObject { get { return true; } }

        public override int Count { get { return m_Items.Count; } }

        public override JSONNode this[string key]
        {
            get
            {
                for (int i = 0; i < m_Items.Count; i++)
                {
                    if (m_Items[i].Key == key)
                    {
                        return m_Items[i].Value;
                    }
                }
                return new JSONMissing();
            }
        }

        public override JSONNode this[int index]
        {
            get
            {
                if (index < 0 || index >= m_Items.Count)
                {
                    return new JSONMissing();
                }
                return m_Items[index].Value;
            }
        }

        /// <summary>Sets the key (replacing an earlier value of the same key).</summary>
        public void Add(string key, JSONNode value)
        {
            if (ReferenceEquals(value, null))
            {
                value = new JSONNullValue();
            }
            for (int i = 0; i < m_Items.Count; i++)
            {
                if (m_Items[i].Key == key)
                {
                    m_Items[i] = new KeyValuePair<string, JSONNode>(key, value);
                    return;
                }
            }
            m_Items.Add(new KeyValuePair<string, JSONNode>(key, value));
        }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < m_Items.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                WriteString(sb, m_Items[i].Key);
                sb.Append(':');
                m_Items[i].Value.WriteTo(sb);
            }
            sb.Append('}');
        }
    }

    /// <summary>A JSON array.</summary>
    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> m_Items = new List<JSONNode>();

        public override int Count { get { return m_Items.Count; } }

        public override JSONNode this[int index]
        {
            get
            {
                if (index < 0 || index >= m_Items.Count)
                {
                    return new JSONMissing();
                }
                return m_Items[index];
            }
        }

        public void Add(JSONNode value)
        {
            m_Items.Add(ReferenceEquals(value, null) ? new JSONNullValue() : value);
        }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < m_Items.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                m_Items[i].WriteTo(sb);
            }
            sb.Append(']');
        }
    }

    internal sealed class JSONString : JSONNode
    {
        private readonly string m_Value;

        public JSONString(string value) { m_Value = value; }

        public override string Value { get { return m_Value; } }
        public override bool IsString { get { return true; } }

        internal override void WriteTo(StringBuilder sb) { WriteString(sb, m_Value); }
    }

    /// <summary>A number, kept as the text it was written with.</summary>
    internal sealed class JSONNumber : JSONNode
    {
        private readonly string m_Text;

        public JSONNumber(string text) { m_Text = text; }

        public override string Value { get { return m_Text; } }
        public override bool IsNumber { get { return true; } }

        internal override void WriteTo(StringBuilder sb) { sb.Append(m_Text); }
    }

    internal sealed class JSONBool : JSONNode
    {
        private readonly bool m_Value;

        public JSONBool(bool value) { m_Value = value; }

        public override string Value { get { return m_Value ? "true" : "false"; } }

        internal override void WriteTo(StringBuilder sb) { sb.Append(Value); }
    }

    /// <summary>A JSON null literal: equals null, reads as empty.</summary>
    internal sealed class JSONNullValue : JSONNode
    {
        internal override bool IsAbsent { get { return true; } }

        internal override void WriteTo(StringBuilder sb) { sb.Append("null"); }
    }

    /// <summary>What a missing key or index reads as.</summary>
    internal sealed class JSONMissing : JSONNode
    {
        internal override bool IsAbsent { get { return true; } }

        internal override void WriteTo(StringBuilder sb) { sb.Append("null"); }
    }

    /// <summary>Reads the text with System.Text.Json and builds the nodes.</summary>
    internal static class JSONParser
    {
        public static JSONNode ParseDocument(string text)
        {
            if (text == null)
            {
                throw new FormatException("JSON: no text to parse");
            }
            using (JsonDocument doc = JsonDocument.Parse(text))
            {
                return Build(doc.RootElement);
            }
        }

        private static JSONNode Build(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONObject obj = new JSONObject();
                    foreach (JsonProperty p in e.EnumerateObject()) obj.Add(p.Name, Build(p.Value));
                    return obj;
                case JsonValueKind.Array:
                    JSONArray arr = new JSONArray();
                    foreach (JsonElement item in e.EnumerateArray()) arr.Add(Build(item));
                    return arr;
                case JsonValueKind.String: return new JSONString(e.GetString());
                case JsonValueKind.Number: return new JSONNumber(e.GetRawText());
                case JsonValueKind.True: return new JSONBool(true);
                case JsonValueKind.False: return new JSONBool(false);
                default: return new JSONNullValue();
            }
        }
    }
}
