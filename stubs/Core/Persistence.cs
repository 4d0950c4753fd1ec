// Stand-in for Unity's PlayerPrefs and JsonUtility (not Unity's code): a JSON file and System.Text.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static readonly JsonSerializerOptions s_options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
        static string s_path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NocturneArcher", "playerprefs.json");
        static Store s_store;

        // Setting the path drops what was loaded; the new file is read on the next access.
        public static string FilePath { get => s_path; set { s_path = value; s_store = null; } }

        static Store S
        {
            get
            {
                if (s_store != null) return s_store;
                try { s_store = File.Exists(s_path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(s_path), s_options) : null; }
                catch (Exception e) { Debug.LogWarning($"PlayerPrefs: cannot read {s_path}: {e.Message}"); }
                return s_store ??= new Store();
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => S.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => S.floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => S.strings.TryGetValue(key, out var v) ? v : defaultValue;
        /// <summary>
        /// Each setter writes the whole store to the file at once. Unity keeps changes in memory
        /// and writes them on quit or on Save, so a crash there can lose them.
        /// </summary>
        public static void SetInt(string key, int value) { Remove(key); S.ints[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Remove(key); S.floats[key] = value; Save(); }
        public static void SetString(string key, string value) { Remove(key); S.strings[key] = value; Save(); }
        public static void DeleteKey(string key) { Remove(key); Save(); }
        static void Remove(string key) { S.ints.Remove(key); S.floats.Remove(key); S.strings.Remove(key); }

        public static void Save()
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(s_path));
            Directory.CreateDirectory(dir);
            File.WriteAllText(s_path, JsonSerializer.Serialize(S, s_options));
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// With IncludeFields, System.Text.Json writes public fields and public properties but no
        /// private fields. Unity's JsonUtility writes no properties, but it does write private
        /// fields marked SerializeField.
        /// </summary>
        static readonly JsonSerializerOptions s_plain = new JsonSerializerOptions { IncludeFields = true };
        static readonly JsonSerializerOptions s_pretty = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

        public static string ToJson(object obj, bool prettyPrint = false) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? s_pretty : s_plain);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, s_plain);
    }
}
