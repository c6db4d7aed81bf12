// A plain stand-in for the Unity engine: the frame loop the host drives, time, input, logging and the application.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
        internal static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        internal static bool inStep, inEndOfFrame;

        public static string DataPath { get; set; } = Path.Combine(Environment.CurrentDirectory, "data");
        public static string ProductName { get; set; } = "SolneVo";
        public static string Version { get; set; } = "1.0";
        public static event Action<string> Logged;
        // each web answer arrives before its WWW's constructor returns, as on a very fast network
        public static bool WebAnswersAtOnce { get; set; }

        internal static void Log(string message) => Logged?.Invoke(message);
        public static GameObject[] AllObjects() => objects.ToArray();
        public static void PressKey(KeyCode key) => Input.pressed.Add(key);

        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.NextFrame();
            inStep = true;
            try
            {
                // FixedUpdate runs exactly once per Step with the step's deltaTime, whereas Unity
                // calls it zero or more times a frame on its own fixed timestep.
                CallAll("FixedUpdate");
                foreach (MonoBehaviour b in pendingStarts.ToArray())
                {
                    if (b.live && !b.started)
                    {
                        pendingStarts.Remove(b);
                        b.started = true;
                        if (b.Call("Start") is IEnumerator routine)
                        {
                            b.StartCoroutine(routine);
                        }
                    }
                }
                pendingStarts.RemoveAll(b => b.destroyed);
                CallAll("Update");
                Coroutines.Resume(false);
                CallAll("LateUpdate");
                inEndOfFrame = true;
                Coroutines.Resume(true);
                var due = pendingDestroys.FindAll(d => d.Value <= Time.time);
                pendingDestroys.RemoveAll(due.Contains);
                due.ForEach(d => Object.DestroyNow(d.Key));
                Coroutines.Compact();
            }
            finally
            {
                inStep = inEndOfFrame = false;
                Input.EndFrame();
            }
        }

        static void CallAll(string method)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.live && b.started)
                {
                    b.Call(method);
                }
            }
        }

        public static void Reset()
        {
            for (int pass = 0; pass < 10 && objects.Count > 0; pass++)
            {
                objects.FindAll(g => g.transform.parent == null).ForEach(Object.DestroyNow);
            }
            objects.ForEach(g => g.destroyed = true);
            objects.Clear();
            behaviours.Clear();
            pendingStarts.Clear();
            pendingDestroys.Clear();
            Coroutines.Clear();
            Input.pressed.Clear();
            Input.NextFrame();
            Input.EndFrame();
            Time.Reset();
            AudioListener.volume = 1f;
            WebAnswersAtOnce = false;
        }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void Advance(float delta)
        {
            // deltaTime is the step's delta times timeScale with no upper bound, while Unity
            // clamps it to Time.maximumDeltaTime.
            deltaTime = delta * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            time = deltaTime = 0f;
            (frameCount, timeScale) = (0, 1f);
            clock.Restart();
        }
    }

    // As in Unity, the state is larger than a seed: setting seed starts the generator over from that number,
    // reading it gives only a part of the state; state gets and sets all of it.
    public static class Random
    {
        public struct State
        {
            internal ulong bits;
        }

        public static State state { get; set; }

        public static int seed
        {
            get { return (int)(uint)state.bits; }
            set { state = new State { bits = (ulong)((uint)value * 2654435761u + 1) << 32 | (uint)value }; }
        }

        static Random()
        {
            seed = Environment.TickCount;
        }

        static uint Next()
        {
            ulong x = state.bits;
            x ^= x << 13;
            x ^= x >> 7;
            x ^= x << 17;
            state = new State { bits = x };
            return (uint)(x >> 32);
        }

        public static float value => (float)(Next() / (double)uint.MaxValue);
        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max) => max > min ? (int)(min + Next() % ((long)max - min)) : max < min ? (int)(min - Next() % ((long)min - max)) : min;
        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Cbrt(value);
        public static Quaternion rotation => rotationUniform;

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * 2f * Mathf.PI, radius = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), angle = value * 2f * Mathf.PI, r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
            }
        }

        public static Quaternion rotationUniform
        {
            get
            {
                float u = value, a = Mathf.Sqrt(1f - u), b = Mathf.Sqrt(u), v = value * 2f * Mathf.PI, w = value * 2f * Mathf.PI;
                return new Quaternion(a * Mathf.Sin(v), a * Mathf.Cos(v), b * Mathf.Sin(w), b * Mathf.Cos(w));
            }
        }
    }

    public static class Application
    {
        public static string persistentDataPath => Directory.CreateDirectory(Engine.DataPath).FullName;
        public static string productName => Engine.ProductName;
        public static string version => Engine.Version;
        /// <summary>
        /// Only writes the URL to the log, whereas Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) => Engine.Log("Application.OpenURL: " + url);
    }

    public static class SystemInfo
    {
        /// <summary>
        /// The hash covers the machine name and the data path, so it changes whenever
        /// Engine.DataPath does, unlike Unity's per-device identifier.
        /// </summary>
        public static string deviceUniqueIdentifier => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + Application.persistentDataPath))).ToLowerInvariant();
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed sizes, while Unity reports the current screen or window size.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public class TouchScreenKeyboard
    {
        public static bool visible => false;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        internal static void NextFrame()
        {
            down.Clear();
            down.UnionWith(pressed);
            pressed.Clear();
        }

        internal static void EndFrame()
        {
            down.Clear();
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Log(message == null ? "Null" : message.ToString());
        /// <summary>
        /// Goes out exactly as Log does, with no error level, unlike Unity, which logs it as an
        /// error.
        /// </summary>
        public static void LogError(object message) => Log(message);
        public static void LogException(Exception e) => Engine.Log(e.GetType().Name + ": " + e.Message + (e.StackTrace == null ? "" : "\n" + e.StackTrace));
    }

    public class AsyncOperation : YieldInstruction
    {
    }

    public static class Resources
    {
        /// <summary>
        /// Unloads nothing and returns an operation with no isDone or progress, unlike Unity's,
        /// which reports when the unload has finished.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public sealed class SerializeField : Attribute
    {
    }

    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }
}
