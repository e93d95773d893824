// Part of the stand-in of the Unity engine (stubs/Unity): PlayerPrefs, kept in one JSON file
// (PlayerPrefs.json under Application.persistentDataPath) that is written on each change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly object gate = new object();
        static Dictionary<string, object> values;
        static string file;

        static Dictionary<string, object> Values
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (values != null && path == file) return values;
                file = path;
                values = new Dictionary<string, object>();
                if (File.Exists(path))
                    foreach (KeyValuePair<string, JToken> entry in JObject.Parse(File.ReadAllText(path)))
                        values[entry.Key] = entry.Value.Type == JTokenType.Integer ? (int)entry.Value
                            : entry.Value.Type == JTokenType.Float ? (float)entry.Value : (object)(string)entry.Value;
                return values;
            }
        }

        static object Get(string key) { lock (gate) return Values.TryGetValue(key, out object value) ? value : null; }

        static void Set(string key, object value)
        {
            lock (gate)
            {
                if (value == null) Values.Remove(key);
                else Values[key] = value;
                // Every change is written to disk at once, while Unity writes its prefs only on
                // Save or when the application quits.
                Save();
            }
        }

        public static string GetString(string key) { return GetString(key, ""); }

        public static string GetString(string key, string defaultValue) { return Get(key) is string s ? s : defaultValue; }

        public static int GetInt(string key) { return GetInt(key, 0); }

        public static int GetInt(string key, int defaultValue) { return Get(key) is int i ? i : defaultValue; }

        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static void SetInt(string key, int value) { Set(key, value); }

        public static void DeleteKey(string key) { Set(key, null); }

        public static void Save()
        {
            lock (gate)
            {
                Dictionary<string, object> current = Values;
                File.WriteAllText(file, JsonConvert.SerializeObject(current, Formatting.Indented));
            }
        }

        internal static void Reset()
        {
            lock (gate) values = null;
        }
    }
}
