// Stands in for the Anti-Cheat Toolkit (ObscuredString, ObscuredPrefs, SpeedHackDetector):
// a small replacement written for this project.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using MiniJSON;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public sealed class ObscuredString
    {
        /// <summary>
        /// This stub keeps the value as a plain string, while Anti-Cheat Toolkit's ObscuredString
        /// keeps its value encrypted in memory.
        /// </summary>
        private readonly string value;

        private ObscuredString(string value)
        {
            this.value = value;
        }

        public static implicit operator ObscuredString(string value) => value == null ? null : new ObscuredString(value);

        public static implicit operator string(ObscuredString value) => value?.value;
    }

    public static class ObscuredPrefs
    {
        private const string FileName = "ObscuredPrefs.json";
        private static readonly object sync = new object();
        private static Dictionary<string, object> values;
        private static string folder;

        /// <summary>
        /// This stub keeps the values as plain JSON in a file under Application.persistentDataPath,
        /// unlike Anti-Cheat Toolkit, which stores them encrypted in PlayerPrefs.
        /// </summary>
        private static Dictionary<string, object> Values
        {
            get
            {
                string current = Application.persistentDataPath;
                if (values == null || current != folder)
                {
                    folder = current;
                    string path = Path.Combine(folder, FileName);
                    values = (File.Exists(path) ? Json.Deserialize(File.ReadAllText(path)) : null) as Dictionary<string, object> ?? new Dictionary<string, object>();
                }
                return values;
            }
        }

        private static void Change(string key, object value)
        {
            lock (sync)
            {
                Dictionary<string, object> current = Values;
                if (value == null ? !current.Remove(key) : Equals(current.GetValueOrDefault(key), value))
                {
                    return;
                }
                if (value != null)
                {
                    current[key] = value;
                }
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, FileName), Json.Serialize(current));
            }
        }

        private static object Get(string key)
        {
            lock (sync)
            {
                return Values.GetValueOrDefault(key);
            }
        }

        public static void SetInt(string key, int value) => Change(key, (long)value);

        public static int GetInt(string key, int defaultValue) => Get(key) is long value ? (int)value : defaultValue;

        public static void SetString(string key, string value) => Change(key, value ?? "");

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue) => Get(key) is string value ? value : defaultValue;

        public static bool HasKey(string key) => Get(key) != null;

        public static void DeleteKey(string key) => Change(key, null);
    }
}

namespace CodeStage.AntiCheat.Detectors
{
    public class SpeedHackDetector : MonoBehaviour
    {
        private static SpeedHackDetector instance;
        private Action callback;
        private float interval;
        private byte maxFalsePositives;
        private int coolDown;
        private int falsePositives;
        private int cleanChecks;
        private readonly Stopwatch watch = new Stopwatch();
        private DateTime clock;

        public static void StartDetection(Action callback, float interval, byte maxFalsePositives, int coolDown)
        {
            if (instance == null)
            {
                GameObject holder = new GameObject("Anti-Cheat Toolkit Detectors");
                DontDestroyOnLoad(holder);
                instance = holder.AddComponent<SpeedHackDetector>();
            }
            instance.callback = callback;
            instance.interval = interval;
            instance.maxFalsePositives = maxFalsePositives;
            instance.coolDown = coolDown;
            instance.falsePositives = 0;
            instance.cleanChecks = 0;
            instance.clock = DateTime.UtcNow;
            instance.watch.Restart();
        }

        private void Update()
        {
            if (callback == null || watch.Elapsed.TotalSeconds < interval)
            {
                return;
            }
            DateTime now = DateTime.UtcNow;
            double drift = Math.Abs((now - clock).TotalSeconds - watch.Elapsed.TotalSeconds);
            clock = now;
            watch.Restart();
            if (drift <= 1)
            {
                if (falsePositives > 0 && ++cleanChecks >= coolDown)
                {
                    falsePositives = 0;
                    cleanChecks = 0;
                }
                return;
            }
            cleanChecks = 0;
            if (++falsePositives > maxFalsePositives)
            {
                Action detected = callback;
                callback = null;
                detected();
            }
        }
    }
}
