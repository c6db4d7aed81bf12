// Stands in for MiniJSON (Json.Serialize / Json.Deserialize): a small replacement written for this project,
// reading through System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            try
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    return Read(document.RootElement);
                }
            }
            catch (Exception e) when (e is JsonException || e is ArgumentNullException)
            {
                return null;
            }
        }

        private static object Read(JsonElement e)
        {
            if (e.ValueKind == JsonValueKind.Object)
            {
                Dictionary<string, object> table = new Dictionary<string, object>();
                foreach (JsonProperty member in e.EnumerateObject())
                {
                    table[member.Name] = Read(member.Value);
                }
                return table;
            }
            if (e.ValueKind == JsonValueKind.Array)
            {
                List<object> list = new List<object>();
                foreach (JsonElement item in e.EnumerateArray())
                {
                    list.Add(Read(item));
                }
                return list;
            }
            return e.ValueKind switch
            {
                JsonValueKind.String => e.GetString(),
                JsonValueKind.Number => e.TryGetInt64(out long l) ? (object)l : e.GetDouble(),
                JsonValueKind.Null => null,
                _ => e.GetBoolean()
            };
        }

        public static string Serialize(object obj)
        {
            StringBuilder builder = new StringBuilder();
            Write(builder, obj);
            return builder.ToString();
        }

        private static void Write(StringBuilder builder, object value)
        {
            if (value == null || value is bool)
            {
                builder.Append(value == null ? "null" : (bool)value ? "true" : "false");
            }
            else if (value is IDictionary dictionary)
            {
                string separator = "{";
                foreach (DictionaryEntry entry in dictionary)
                {
                    WriteString(builder.Append(separator), entry.Key.ToString());
                    Write(builder.Append(':'), entry.Value);
                    separator = ",";
                }
                builder.Append(separator == "{" ? "{}" : "}");
            }
            else if (value is IList list)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    Write(builder.Append(i == 0 ? "[" : ","), list[i]);
                }
                builder.Append(list.Count == 0 ? "[]" : "]");
            }
            else if (value is float || value is double || value is decimal)
            {
                builder.Append(value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value.GetType().IsPrimitive && !(value is char))
            {
                builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else
            {
                WriteString(builder, value.ToString());
            }
        }

        private static void WriteString(StringBuilder builder, string text)
        {
            builder.Append('"');
            foreach (char c in text)
            {
                int escape = "\"\\\b\f\n\r\t".IndexOf(c);
                if (escape >= 0)
                {
                    builder.Append('\\').Append("\"\\bfnrt"[escape]);
                }
                else if (c < 32 || c > 126)
                {
                    builder.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    builder.Append(c);
                }
            }
            builder.Append('"');
        }
    }
}
