// Stand-in for UnityEngine.PlayerPrefs (Unity engine): key/values kept in persistentDataPath/PlayerPrefs.json, written on Save.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class PlayerPrefsException : Exception { public PlayerPrefsException(string m) : base(m) { } }

    public static class PlayerPrefs
    {
        static readonly object s_Lock = new object();
        static Dictionary<string, object> s_Values;
        static string s_File;

        static Dictionary<string, object> Values
        {
            get
            {
                var file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                // The path is rebuilt on every access, so a change of
                // Application.persistentDataPath drops unsaved in-memory values and reads the
                // other file.
                if (s_Values == null || file != s_File)
                {
                    s_File = file;
                    s_Values = new Dictionary<string, object>();
                    if (File.Exists(file))
                    {
                        try
                        {
                            var loaded = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file));
                            if (loaded != null)
                                foreach (var kv in loaded)
                                    s_Values[kv.Key] = kv.Value is long l ? (object)(int)l : kv.Value is double d ? (object)(float)d : kv.Value?.ToString();
                        }
                        catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + file + ": " + e.Message); }
                    }
                }
                return s_Values;
            }
        }

        public static void SetString(string key, string value) { lock (s_Lock) Values[key] = value ?? ""; }
        public static void SetInt(string key, int value) { lock (s_Lock) Values[key] = value; }
        public static void SetFloat(string key, float value) { lock (s_Lock) Values[key] = value; }

        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) { lock (s_Lock) return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) { lock (s_Lock) return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) { lock (s_Lock) return Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }

        public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) Values.Remove(key); }
        public static void DeleteAll() { lock (s_Lock) Values.Clear(); }

        public static void Save()
        {
            lock (s_Lock)
            {
                var v = Values;
                File.WriteAllText(s_File, JsonConvert.SerializeObject(v, Formatting.Indented));
            }
        }

        /// Stand-in-only: forget the in-memory values (they are reloaded from the file on next use).
        public static void Reload() { lock (s_Lock) s_Values = null; }
    }
}
