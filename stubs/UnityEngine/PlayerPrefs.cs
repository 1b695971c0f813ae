// Plain stand-in for the Unity engine's PlayerPrefs: held in memory, kept in PlayerPrefs.txt in the
// current folder, one key a line, so progress stays between runs.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.txt";

        private static Dictionary<string, string> _values;

        /// <summary>
        /// Read from the file at first use; a missing file means no keys.
        /// </summary>
        private static Dictionary<string, string> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = File.Exists(FileName)
                        ? File.ReadAllLines(FileName).Select(line => line.Split('\t', 2)).ToDictionary(pair => pair[0], pair => pair[1])
                        : new Dictionary<string, string>();
                }
                return _values;
            }
        }

        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return int.TryParse(GetString(key, null), out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void Save()
        {
            File.WriteAllLines(FileName, Values.Select(pair => pair.Key + "\t" + pair.Value));
        }

        public static void DeleteAll()
        {
            _values = new Dictionary<string, string>();
        }
    }
}
