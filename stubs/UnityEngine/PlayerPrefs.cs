// Stand-in for UnityEngine.PlayerPrefs: values read on first use from a text file in the persistent data folder (one
// "key=value" a line) and written back by Save, which the player calls when it quits.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();
        static bool read;

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        // Callers hold the lock.
        static Dictionary<string, string> Values
        {
            get
            {
                if (!read && File.Exists(FilePath))
                {
                    foreach (var pair in File.ReadAllLines(FilePath).Select(line => line.Split('=', 2))) values[pair[0]] = pair[1];
                }
                read = true;
                return values;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            lock (values) return Values.TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            lock (values) Values[key] = value;
        }

        public static void Save()
        {
            lock (values)
            {
                if (read) File.WriteAllLines(FilePath, values.Select(p => p.Key + "=" + p.Value));
            }
        }

        /// <summary>Host: forgets the values, as a new player process; the next use reads the file again.</summary>
        internal static void Reset()
        {
            lock (values)
            {
                values.Clear();
                read = false;
            }
        }
    }
}
