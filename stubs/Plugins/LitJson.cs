// Stands in for the LitJson library (JsonMapper, JsonData): a small replacement written for this project,
// handing the parsing to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace LitJson
{
    public enum JsonType
    {
        None,
        Object,
        Array,
        String,
        Int,
        Long,
        Double,
        Boolean
    }

    public class JsonData : IDictionary
    {
        private readonly JsonElement element;
        private readonly JsonType type;
        private readonly List<JsonData> items = new List<JsonData>();
        private readonly Dictionary<string, JsonData> members = new Dictionary<string, JsonData>();

        private JsonData(JsonElement element)
        {
            this.element = element;
            type = element.ValueKind switch
            {
                JsonValueKind.Object => JsonType.Object,
                JsonValueKind.Array => JsonType.Array,
                JsonValueKind.String => JsonType.String,
                JsonValueKind.Number => element.TryGetInt32(out _) ? JsonType.Int : element.TryGetInt64(out _) ? JsonType.Long : JsonType.Double,
                _ => JsonType.Boolean
            };
            if (IsObject)
            {
                foreach (JsonProperty member in element.EnumerateObject())
                {
                    members[member.Name] = Wrap(member.Value);
                }
            }
            if (IsArray)
            {
                foreach (JsonElement item in element.EnumerateArray())
                {
                    items.Add(Wrap(item));
                }
            }
        }

        internal static JsonData Wrap(JsonElement element) => element.ValueKind == JsonValueKind.Null ? null : new JsonData(element);

        public bool IsObject => type == JsonType.Object;

        public bool IsArray => type == JsonType.Array;

        public int Count => IsArray ? items.Count : Dict.Count;

        public JsonData this[string key] => IsObject ? members[key] : throw new InvalidOperationException("Instance of JsonData is not a dictionary");

        public JsonData this[int index] => IsArray ? items[index] : throw new InvalidOperationException("Instance of JsonData is not a list");

        public JsonType GetJsonType() => type;

        /// <summary>
        /// Returns the element's source text exactly as it was parsed, spacing included, whereas
        /// LitJson writes the value out afresh in its own compact form.
        /// </summary>
        public string ToJson() => element.GetRawText();

        public override string ToString() => type switch
        {
            JsonType.Object => "JsonData object",
            JsonType.Array => "JsonData array",
            JsonType.String => element.GetString(),
            JsonType.Boolean => element.GetBoolean().ToString(),
            JsonType.Double => element.GetDouble().ToString(),
            _ => element.GetInt64().ToString()
        };

        private static JsonElement Holding(JsonData data, string what, params JsonType[] types)
        {
            if (data == null || Array.IndexOf(types, data.type) < 0)
            {
                throw new InvalidCastException("Instance of JsonData doesn't hold " + what);
            }
            return data.element;
        }

        public static explicit operator string(JsonData data) => data == null ? null : Holding(data, "a string", JsonType.String).GetString();
        public static explicit operator int(JsonData data) => Holding(data, "an int", JsonType.Int).GetInt32();
        public static explicit operator long(JsonData data) => Holding(data, "a long", JsonType.Int, JsonType.Long).GetInt64();
        public static explicit operator double(JsonData data) => Holding(data, "a double", JsonType.Int, JsonType.Long, JsonType.Double).GetDouble();
        public static explicit operator bool(JsonData data) => Holding(data, "a boolean", JsonType.Boolean).GetBoolean();

        private IDictionary Dict => IsObject ? members : throw new InvalidOperationException("Instance of JsonData is not a dictionary");

        /// <summary>
        /// Every mutator below throws NotSupportedException and neither indexer has a setter, so
        /// JsonData in this stub is read-only, unlike LitJson's, whose members and items can be
        /// added and changed.
        /// </summary>
        bool IDictionary.IsFixedSize => true;
        bool IDictionary.IsReadOnly => true;
        ICollection IDictionary.Keys => Dict.Keys;
        ICollection IDictionary.Values => Dict.Values;
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;

        object IDictionary.this[object key]
        {
            get => Dict[key];
            set => throw new NotSupportedException();
        }

        void IDictionary.Add(object key, object value) => throw new NotSupportedException();
        void IDictionary.Clear() => throw new NotSupportedException();
        void IDictionary.Remove(object key) => throw new NotSupportedException();
        bool IDictionary.Contains(object key) => Dict.Contains(key);
        IDictionaryEnumerator IDictionary.GetEnumerator() => Dict.GetEnumerator();
        void ICollection.CopyTo(Array array, int index) => Dict.CopyTo(array, index);
        IEnumerator IEnumerable.GetEnumerator() => IsArray ? items.GetEnumerator() : Dict.GetEnumerator();
    }

    public static class JsonMapper
    {
        public static JsonData ToObject(string json)
        {
            JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            using (JsonDocument document = JsonDocument.Parse(json, options))
            {
                return JsonData.Wrap(document.RootElement.Clone());
            }
        }

        public static T ToObject<T>(string json) => (T)Map(ToObject(json), typeof(T));

        /// <summary>
        /// Only public non-readonly fields are filled, never properties as in LitJson, and a value
        /// whose kind does not fit the target gives null, the type's default or a loose conversion
        /// (the JSON string "12" read as int gives 12) where LitJson throws.
        /// </summary>
        private static object Map(JsonData data, Type type)
        {
            bool isRecord = type.IsClass && type != typeof(string) && !type.IsArray;
            if (data == null || isRecord != data.IsObject)
            {
                return data != null && type == typeof(string) ? data.ToJson() : type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsArray)
            {
                Array array = Array.CreateInstance(type.GetElementType(), data.IsArray ? data.Count : 0);
                for (int i = 0; i < array.Length; i++)
                {
                    array.SetValue(Map(data[i], type.GetElementType()), i);
                }
                return array;
            }
            if (isRecord)
            {
                object result = Activator.CreateInstance(type);
                foreach (DictionaryEntry member in (IDictionary)data)
                {
                    FieldInfo field = type.GetField((string)member.Key, BindingFlags.Public | BindingFlags.Instance);
                    if (field != null && !field.IsInitOnly)
                    {
                        field.SetValue(result, Map((JsonData)member.Value, field.FieldType));
                    }
                }
                return result;
            }
            bool isString = data.GetJsonType() == JsonType.String;
            if (type == typeof(string))
            {
                return isString ? (string)data : data.ToJson();
            }
            string text = isString ? ((string)data).Trim() : data.ToJson();
            try
            {
                if (type == typeof(bool))
                {
                    return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double flag) ? flag != 0 : bool.Parse(text);
                }
                text = text == "true" ? "1" : text == "false" ? "0" : text;
                // Integer targets round a fractional number instead of rejecting it: 2.5 read as
                // int is rounded half to even by Math.Round to "2" and converted to 2, while 3.5
                // gives 4.
                if (type != typeof(float) && type != typeof(double) && type != typeof(decimal) && text.IndexOfAny(new[] { '.', 'e', 'E' }) >= 0)
                {
                    text = Math.Round(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture)).ToString("R", CultureInfo.InvariantCulture);
                }
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                return Activator.CreateInstance(type);
            }
        }
    }
}
