// Stand-in for UnityEngine.PlayerPrefs: values kept for the run of the program.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static string GetString(string key, string defaultValue = "")
        {
            lock (values) return values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            lock (values) values[key] = value;
        }

        public static void DeleteAll()
        {
            lock (values) values.Clear();
        }
    }
}
