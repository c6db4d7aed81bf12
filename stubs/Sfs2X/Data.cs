// Stands in for the SmartFoxServer 2X client API: SFSObject (Sfs2X.Entities.Data), plus the typed wire form of values.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities.Data
{
    public interface ISFSObject
    {
        void PutInt(string key, int value);
        void PutUtfString(string key, string value);
        int GetInt(string key);
        string GetUtfString(string key);
        bool ContainsKey(string key);
    }

    public class SFSObject : ISFSObject
    {
        internal readonly Dictionary<string, object> data = new Dictionary<string, object>();

        public void PutInt(string key, int value) => data[key] = value;
        public void PutUtfString(string key, string value) => data[key] = value;
        public int GetInt(string key) => data.TryGetValue(key, out object v) ? (int)v : 0;
        public string GetUtfString(string key) => data.TryGetValue(key, out object v) ? (string)v : null;
        public bool ContainsKey(string key) => data.ContainsKey(key);
    }

    // A value travels as a one-key object naming its type: {"i":1}, {"b":true}, {"s":"x"}, {"d":1.5}, {"o":{...}}.
    internal static class Wire
    {
        internal static JsonNode Encode(object value)
        {
            switch (value)
            {
                case int i:
                    return new JsonObject { ["i"] = i };
                case bool b:
                    return new JsonObject { ["b"] = b };
                case null:
                case string _:
                    return new JsonObject { ["s"] = (string)value };
                case double d:
                    return new JsonObject { ["d"] = d };
                case SFSObject o:
                    return new JsonObject { ["o"] = EncodeObject(o) };
                default:
                    throw new ArgumentException("Unsupported value type: " + value.GetType());
            }
        }

        internal static JsonObject EncodeObject(ISFSObject obj)
        {
            JsonObject json = new JsonObject();
            if (obj != null)
            {
                foreach (KeyValuePair<string, object> kv in ((SFSObject)obj).data)
                {
                    json[kv.Key] = Encode(kv.Value);
                }
            }
            return json;
        }

        internal static JsonObject EncodeVariables(IEnumerable<UserVariable> vars)
        {
            JsonObject json = new JsonObject();
            foreach (UserVariable v in vars)
            {
                json[v.Name] = Encode(((SFSUserVariable)v).value);
            }
            return json;
        }

        internal static object Decode(JsonNode node)
        {
            KeyValuePair<string, JsonNode> kv = node.AsObject().First();
            switch (kv.Key)
            {
                case "i":
                    return (int)kv.Value;
                case "b":
                    return (bool)kv.Value;
                case "d":
                    return (double)kv.Value;
                case "o":
                    return DecodeObject(kv.Value);
                default:
                    return (string)kv.Value;
            }
        }

        internal static SFSObject DecodeObject(JsonNode node)
        {
            SFSObject obj = new SFSObject();
            foreach (KeyValuePair<string, JsonNode> kv in node.AsObject())
            {
                obj.data[kv.Key] = Decode(kv.Value);
            }
            return obj;
        }
    }
}
