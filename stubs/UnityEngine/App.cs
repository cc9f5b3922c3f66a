// Stand-in for the Unity engine: Application, Time (simulated), Debug (console) and PlayerPrefs (a file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        static string _dataPath;
        public static bool isEditor { get; set; }
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static string persistentDataPath
        {
            get
            {
                var p = _dataPath ?? Env("THB_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "thbattle-data");
                Directory.CreateDirectory(p);
                return p;
            }
            // Unity's persistentDataPath is read-only. This one can be set, and its getter creates
            // the folder each time.
            set { _dataPath = value; }
        }
        internal static string Env(string name) { var v = Environment.GetEnvironmentVariable(name); return string.IsNullOrEmpty(v) ? null : v; }
        public static int loadedLevel { get; internal set; } = -1;
        public static string loadedLevelName { get; internal set; } = "";
        public static void LoadLevel(string name) { Engine.LoadLevel(name); }
        public static void Quit() { EngineHost.QuitRequested = true; Debug.Log("Application.Quit()"); }
        /// <summary>
        /// This only logs here; Unity opens the URL.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL(" + url + ")"); }
    }

    public static class Time
    {
        const double Step = 0.05;
        internal static double now;
        public static float time { get { return (float)now; } }
        /// <summary>
        /// Every frame counts as one fixed Step here, so deltaTime never varies, unlike Unity's
        /// measured frame time.
        /// </summary>
        public static float deltaTime { get { return (float)Step; } }
        /// <summary>
        /// This is simulated time, always equal to time, whereas Unity reports real elapsed time
        /// since startup.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)now; } }
        public static int frameCount { get; private set; }
        internal static void Advance() { frameCount++; now += Step; }
        internal static void Reset() { frameCount = 0; now = 0; }
    }

    // One line per message on standard output: "[log] ", "[warn] " or "[error] " and the text.
    public static class Debug
    {
        static void Write(string prefix, object m)
        {
            var s = m is Exception e ? Describe(e) : m == null ? "Null" : m.ToString();
            Console.Out.WriteLine(prefix + s.Replace("\r", "").Replace("\n", " | "));
        }
        static string Describe(Exception e)
        {
            var at = (e.StackTrace ?? "").Split('\n').FirstOrDefault(l => l.Trim().Length > 0);
            return e.GetType().FullName + ": " + e.Message + (at == null ? "" : " (" + at.Trim() + ")");
        }
        public static void Log(object message) { Write("[log] ", message); }
        public static void LogWarning(object message) { Write("[warn] ", message); }
        public static void LogError(object message) { Write("[error] ", message); }
        public static void LogException(Exception exception) { Write("[error] ", exception); }
        /// <summary>
        /// The context object is ignored here; Unity uses it to link the message to that object.
        /// </summary>
        public static void LogException(Exception exception, Object context) { Write("[error] ", exception); }
    }

    // Kept in <persistentDataPath>/playerprefs.txt ("key<TAB>value" lines, escaped); written on every change.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> _d;
        static string _file;

        static Dictionary<string, string> D
        {
            get
            {
                var f = Path.Combine(Application.persistentDataPath, "playerprefs.txt");
                if (_d != null && f == _file) return _d;
                _file = f;
                _d = new Dictionary<string, string>();
                if (File.Exists(f))
                    foreach (var l in File.ReadAllLines(f))
                    {
                        int i = l.IndexOf('\t');
                        if (i > 0) _d[Unesc(l.Substring(0, i))] = Unesc(l.Substring(i + 1));
                    }
                return _d;
            }
        }
        static string Esc(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
        static string Unesc(string s)
        {
            var b = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
                b.Append(s[i] == '\\' && i + 1 < s.Length ? (s[++i] == 'n' ? '\n' : s[i] == 't' ? '\t' : s[i] == 'r' ? '\r' : s[i]) : s[i]);
            return b.ToString();
        }
        internal static void Unload() { _d = null; }
        static void Set(string key, string v) { D[key] = v; Save(); }
        static string Get(string key) { D.TryGetValue(key, out var v); return v; }

        public static void Save() { File.WriteAllLines(Path.Combine(Application.persistentDataPath, "playerprefs.txt"), D.Select(kv => Esc(kv.Key) + "\t" + Esc(kv.Value))); }
        public static void SetInt(string key, int value) { Set(key, value.ToString()); }
        public static int GetInt(string key, int defaultValue = 0) { return int.TryParse(Get(key), out var v) ? v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Get(key) ?? defaultValue; }
    }
}
