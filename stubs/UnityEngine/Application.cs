// Stand-in for Unity's UnityEngine.Application, PlayerPrefs, Screen, SystemInfo and Input. Settings come from
// environment variables: GAME_DATA_PATH (persistentDataPath), GAME_VERSION (Application.version). See README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Only two of Unity's platforms are declared, with the same numbers as in Unity.
    /// </summary>
    public enum RuntimePlatform
    {
        IPhonePlayer = 8, Android = 11
    }

    /// <summary>
    /// Unity also has ReachableViaCarrierDataNetwork, numbered 1.
    /// </summary>
    public enum NetworkReachability { NotReachable = 0, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        // Raised for every Debug.Log* call (tests can watch for logged exceptions).
        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback cb = logMessageReceived;
            if (cb != null) cb(condition, stackTrace, type);
        }

        // The folder of GAME_DATA_PATH, else <system temp>/game-data; created when asked for.
        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "game-data");
                p = Path.GetFullPath(p);
                Directory.CreateDirectory(p);
                return p;
            }
        }

        // GAME_VERSION, else "1.0.0".
        public static string version
        {
            get
            {
                string v = Environment.GetEnvironmentVariable("GAME_VERSION");
                return string.IsNullOrEmpty(v) ? "1.0.0" : v;
            }
        }

        // The game is the Android build (platform "googleplay").
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        /// <summary>
        /// Always a local network connection; Unity reports the device's actual state.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        /// <summary>
        /// Only stored: nothing here runs at a frame rate, while Unity applies the value to its
        /// player.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;

        // Records of what the program asked for (stand-in only): the URLs passed to OpenURL, and Quit.
        public static readonly List<string> openedURLs = new List<string>();
        public static bool quitRequested;

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
            openedURLs.Add(url);
        }

        /// <summary>
        /// The process goes on after Quit here, whereas a Unity player exits.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            quitRequested = true;
        }
    }

    // Kept in <persistentDataPath>/PlayerPrefs.txt, written at every change and on Save().
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;
        static string s_LoadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (s_Values != null && s_LoadedFrom == path) return s_Values;
                s_Values = new Dictionary<string, object>();
                s_LoadedFrom = path;
                if (File.Exists(path))
                {
                    foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                    {
                        string[] f = line.Split('\t');
                        if (f.Length != 3) continue;
                        string key = Uri.UnescapeDataString(f[1]);
                        string val = Uri.UnescapeDataString(f[2]);
                        switch (f[0])
                        {
                            case "i": s_Values[key] = int.Parse(val, CultureInfo.InvariantCulture); break;
                            case "f": s_Values[key] = float.Parse(val, CultureInfo.InvariantCulture); break;
                            default: s_Values[key] = val; break;
                        }
                    }
                }
                return s_Values;
            }
        }

        static void Write()
        {
            var sb = new StringBuilder();
            foreach (var kv in Values)
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string val = kv.Value is float ? ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                sb.Append(type).Append('\t').Append(Uri.EscapeDataString(kv.Key)).Append('\t').Append(Uri.EscapeDataString(val)).Append('\n');
            }
            File.WriteAllText(FilePath, sb.ToString(), Encoding.UTF8);
        }

        public static void SetInt(string key, int value) { Values[key] = value; Write(); }
        public static void SetFloat(string key, float value) { Values[key] = value; Write(); }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; Write(); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }
        public static float GetFloat(string key, float defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
        }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Write(); }
        public static void Save() { Write(); }
    }

    // A landscape phone screen of 1920x1080.
    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Unity formats this string itself; here it is the .NET description of the host system.
        /// </summary>
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        /// <summary>
        /// A fixed name, where Unity reports the device's model.
        /// </summary>
        public static string deviceModel { get { return "Headless"; } }
    }

    /// <summary>
    /// Unity also has Moved and Stationary, numbered 1 and 2.
    /// </summary>
    public enum TouchPhase { Began = 0, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    // No pointer is attached to a headless run: no button is down and there are no touches.
    public static class Input
    {
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
    }
}
