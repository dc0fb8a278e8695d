// Stand-in for MiniJSON: the JSON parser and writer the scripts call, handed on to System.Text.Json.
// Deserialize gives MiniJSON's shapes: Dictionary<string, object>, List<object>, string, long,
// double, bool or null.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>The parsed value, or null when the text is not JSON.</summary>
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (var document = JsonDocument.Parse(json))
                    return Convert(document.RootElement);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in e.EnumerateObject()) dict[p.Name] = Convert(p.Value);
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var item in e.EnumerateArray()) list.Add(Convert(item));
                    return list;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        public static string Serialize(object value)
        {
            var builder = new StringBuilder();
            Write(builder, value);
            return builder.ToString();
        }

        static void Write(StringBuilder b, object value)
        {
            switch (value)
            {
                case null: b.Append("null"); break;
                case string s: b.Append(JsonSerializer.Serialize(s)); break;
                case bool flag: b.Append(flag ? "true" : "false"); break;
                case char c: b.Append(JsonSerializer.Serialize(c.ToString())); break;
                case IDictionary dict:
                    b.Append('{');
                    bool first = true;
                    foreach (DictionaryEntry entry in dict)
                    {
                        if (!first) b.Append(',');
                        first = false;
                        b.Append(JsonSerializer.Serialize(entry.Key.ToString())).Append(':');
                        Write(b, entry.Value);
                    }
                    b.Append('}');
                    break;
                case IEnumerable items:
                    b.Append('[');
                    bool firstItem = true;
                    foreach (var item in items)
                    {
                        if (!firstItem) b.Append(',');
                        firstItem = false;
                        Write(b, item);
                    }
                    b.Append(']');
                    break;
                case float f: b.Append(f.ToString("R", CultureInfo.InvariantCulture)); break;
                case double d: b.Append(d.ToString("R", CultureInfo.InvariantCulture)); break;
                // Any other value, such as an enum or a decimal, is written unquoted from its
                // invariant-culture ToString. MiniJSON writes a decimal as a number and anything
                // it does not know as the quoted text of its ToString.
                default: b.Append(System.Convert.ToString(value, CultureInfo.InvariantCulture)); break;
            }
        }
    }
}
