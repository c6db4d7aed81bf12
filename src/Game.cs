/*
 * Shared helpers for all the request components. They read the server name and game ID from
 * SDK_Manager settings, look up keys and read typed values from LitJson data, and turn an
 * "a=1&b=2" string into a form POST. The request classes build such strings, call Post, yield on
 * the returned WWW, and then read the reply through GetValue.
 */
using LitJson;
using UnityEngine;

namespace SolneVo
{
    public static class Game
    {
        /// <summary>
        /// The value is read from settings on every access, so a change to settings takes effect on
        /// the next request.
        /// </summary>
        public static string ServerName
        {
            get
            {
                return SDK_Manager.Instance.settings.serverName;
            }
        }

        public static string GameID
        {
            get
            {
                return SDK_Manager.Instance.settings.gameID;
            }
        }

 
        /// <summary>
        /// Returns false rather than throwing for null data, arrays and scalars. Only a JSON object
        /// that contains the key gives true.
        /// </summary>
        public static bool JsonDataContainsKey(JsonData data, string key) {
            bool result = false;
            if (data == null) return result;
            if (!data.IsObject) return result;
            System.Collections.IDictionary dict = (System.Collections.IDictionary)data;
            if (dict == null) return result;
            if (dict.Contains(key)) result = true;
            return result;
        }

        /// <summary>
        /// Converts any scalar to text: an int 500 becomes "500" and a boolean true becomes "True".
        /// A string replaces the default only when it is non-empty, so "" keeps defaultValue, and
        /// arrays and None keep the default too.
        /// </summary>
        public static string GetValue(JsonData jData, string varName, string defaultValue) {
            string value = defaultValue;
            if (!Game.JsonDataContainsKey(jData, varName)) {
                return value;
            }
            JsonData d = jData[varName];
            if (d == null) {
                return value;
            }
            switch (d.GetJsonType()) {
                case JsonType.None:
                    break;
                case JsonType.Object:
                    if (jData[varName] != null) {
                        value = jData[varName].ToString();
                    }
                    break;
                case JsonType.Array:
                    break;
                case JsonType.String:
                    if (!string.IsNullOrEmpty((string)d)) {
                        value = (string)jData[varName];
                    }
                    break;
                case JsonType.Int: 
                    value = ((int)jData[varName]).ToString();
                    break;
                case JsonType.Long: 
                    value = ((long)jData[varName]).ToString();
                    break;
                case JsonType.Double: 
                    // double.ToString uses the current culture, so 1.5 can become "1,5" on some
                    // system locales.
                    value = ((double)jData[varName]).ToString();
                    break;
                case JsonType.Boolean:
                    value = ((bool)jData[varName]).ToString();
                    break;
            }
            return value;
        }

        /// <summary>
        /// Only a JSON integer replaces the default. A quoted "5", a long or a double keeps
        /// defaultValue.
        /// </summary>
        public static int GetValue(JsonData jData, string varName, int defaultValue) {
            int value = defaultValue;
            if (!Game.JsonDataContainsKey(jData, varName)) {
                return value;
            }
            JsonData d = jData[varName];
            if (d != null && d.GetJsonType().Equals(JsonType.Int)) {
                value = (int)jData[varName];
            }
            return value;
        }

        /// <summary>
        /// Only a real JSON boolean is read. A quoted "true" keeps defaultValue.
        /// </summary>
        public static bool GetValue(JsonData jData, string varName, bool defaultValue) {
            bool value = defaultValue;
            if (!Game.JsonDataContainsKey(jData, varName)) {
                return value;
            }
            JsonData d = jData[varName];
            if (d != null && d.GetJsonType().Equals(JsonType.Boolean)) {
                value = (bool)jData[varName];
            }
            return value;
        }

       

        /// <summary>
        /// Each &amp;-separated pair is split on '=' and added as a form field, so
        /// "sid=x&amp;GameID=1000" becomes the fields sid and GameID. The form is posted to
        /// ServerName. The request starts when the WWW is constructed, and callers yield on it to
        /// wait.
        /// </summary>
        public static WWW Post(string data)  {
            string[] pairs = data.Split('&');
            WWWForm form = new WWWForm();
            foreach (string pair in pairs) {
                string[] parts = pair.Split('=');
                form.AddField(parts[0], parts[1]);
            }
            WWW req = new WWW(ServerName, form.data);
            return req;
        }

        /// <summary>
        /// Works like Post(data), but posts to the given server URL instead of ServerName.
        /// </summary>
        public static WWW Post(string server, string data) {
            string[] pairs = data.Split('&');
            WWWForm form = new WWWForm();
            foreach (string pair in pairs) {
                string[] parts = pair.Split('=');
                form.AddField(parts[0], parts[1]);
            }
            WWW req = new WWW(server, form.data);
            return req;
        }
    }
}
