// Stand-in for UnityEngine's static services: Time, Debug, Input, Screen, Application, SystemInfo,
// PlayerPrefs (in memory, optionally saved to a file) and Resources (text assets from the build's
// Resources folder, prefabs from a table the Player registers).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float smoothDeltaTime { get { return deltaTime; } }
        /// <summary>
        /// Equals deltaTime, so Time.timeScale has no effect on either here.
        /// </summary>
        public static float unscaledDeltaTime { get { return deltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>Game time stands for real time here, so runs are repeatable.</summary>
        public static float realtimeSinceStartup { get { return time; } }
        /// <summary>
        /// Never reset on a scene load, while Unity restarts it from zero there.
        /// </summary>
        public static float timeSinceLevelLoad { get { return time; } }
        public static int frameCount { get { return EngineLoop.frameCount; } }
        /// <summary>The fixed length of one frame of the stand-in's loop.</summary>
        public static float frameStep = 1f / 60f;

        internal static void Advance()
        {
            deltaTime = frameStep;
            time += frameStep;
        }

        internal static void Reset() { time = 0f; deltaTime = 0f; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>
        /// Always false, while Unity is true in the Editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }
        /// <summary>Every message logged, for the Player's log and for tests.</summary>
        public static event Action<LogType, string> LogMessage;
        public static bool quiet;

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            LogMessage?.Invoke(type, text);
            if (!quiet) Console.Error.WriteLine("[" + type + "] " + text);
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        /// <summary>
        /// The context object is ignored, as in each overload with one here: nothing links the
        /// message to an object.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogException(Exception e) { Write(LogType.Exception, e); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
        public int fingerId;
    }

    public enum KeyCode
    {
        None = 0, Escape = 27, Comma = 44, Period = 46,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Mouse0 = 323
    }

    /// <summary>Input as the Player or a test sets it: keys pressed for one frame, touches, the mouse.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly List<Touch> touches = new List<Touch>();
        static bool mouseDown, mouseHeld;
        public static Vector3 mousePosition { get; set; }
        public static int touchCount { get { return touches.Count; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        /// <summary>
        /// Only the left button (0) is seen; buttons 1 and 2 always read false here, unlike Unity.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }

        /// <summary>Presses and releases a key within the next frame (both Down and Up read true).</summary>
        public static void PressKey(KeyCode key) { down.Add(key); up.Add(key); }

        /// <summary>A click at a screen position during the next frame.</summary>
        public static void Click(Vector2 position) { mousePosition = position; mouseDown = mouseHeld = true; }

        /// <summary>A touch at a screen position during the next frame.</summary>
        public static void SetTouch(Vector2 position, TouchPhase phase = TouchPhase.Began) { touches.Clear(); touches.Add(new Touch { position = position, phase = phase }); }

        internal static void EndFrame()
        {
            down.Clear(); up.Clear(); touches.Clear();
            mouseDown = mouseHeld = false;
        }

        internal static void Reset() { EndFrame(); mousePosition = Vector3.zero; }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public static class Screen
    {
        public static int width = 1080;
        public static int height = 1920;
        public static float dpi = 420f;
        public static ScreenOrientation orientation = ScreenOrientation.Portrait;
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian = 18, Icelandic, Indonesian, Italian, Japanese,
        Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak,
        Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional,
        Unknown
    }

    public static class Application
    {
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage = SystemLanguage.English;
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static string unityVersion { get { return "5.6.0f3"; } }
        public static string version = "1.0";
        /// <summary>
        /// Always false, even when platform is set to an editor value, while Unity reports the
        /// editor it runs in.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }
        public static string persistentDataPath = Path.GetTempPath();
        public static int targetFrameRate = -1;
        /// <summary>Every URL the scripts opened.</summary>
        public static readonly List<string> openedUrls = new List<string>();
        public static bool quitRequested;

        /// <summary>
        /// Only records the URL and logs it, while Unity opens it in the browser.
        /// </summary>
        public static void OpenURL(string url) { openedUrls.Add(url); Debug.Log("OpenURL " + url); }
        /// <summary>
        /// Only sets quitRequested, while Unity ends the player.
        /// </summary>
        public static void Quit() { quitRequested = true; }
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {
        public static string deviceName = "stand-in";
        public static string deviceModel = "stand-in device";
        public static string operatingSystem = Environment.OSVersion.ToString();
        public static string deviceUniqueIdentifier = "0000";
        public static DeviceType deviceType = DeviceType.Handheld;
    }

    /// <summary>PlayerPrefs in memory; when File is set they are read from it and Save writes it.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string file;

        public static string File
        {
            get { return file; }
            set
            {
                file = value;
                values.Clear();
                if (file == null || !System.IO.File.Exists(file)) return;
                foreach (var line in System.IO.File.ReadAllLines(file))
                {
                    var parts = line.Split('\t');
                    if (parts.Length != 3) continue;
                    string v = Uri.UnescapeDataString(parts[2]);
                    if (parts[1] == "int") values[parts[0]] = int.Parse(v, CultureInfo.InvariantCulture);
                    else if (parts[1] == "float") values[parts[0]] = float.Parse(v, CultureInfo.InvariantCulture);
                    else values[parts[0]] = v;
                }
            }
        }

        public static IEnumerable<KeyValuePair<string, object>> All { get { return values.OrderBy(p => p.Key, StringComparer.Ordinal); } }

        /// <summary>
        /// Without File, prefs live only in memory and are lost when the process ends, while Unity
        /// keeps them between runs.
        /// </summary>
        public static void Clear() { values.Clear(); }
        public static bool HasKey(string key) { return values.ContainsKey(key); }
        public static void DeleteKey(string key) { values.Remove(key); }
        public static void DeleteAll() { values.Clear(); }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static void SetFloat(string key, float value) { values[key] = value; }
        public static void SetString(string key, string value) { values[key] = value; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }

        /// <summary>
        /// Writes only when called, while Unity also saves on quit.
        /// </summary>
        public static void Save()
        {
            if (file == null) return;
            System.IO.File.WriteAllLines(file, All.Select(p =>
                p.Key + "\t" + (p.Value is int ? "int" : p.Value is float ? "float" : "string") + "\t" +
                Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset(byte[] data) { this.data = data; }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text); }
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Func<GameObject>> prefabFactories = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        /// <summary>The folder text assets are read from: the build's copy of src/Resources.</summary>
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Registers a prefab: built once, on its first load, as an asset outside the scene.</summary>
        public static void RegisterPrefab(string path, Func<GameObject> build)
        {
            prefabFactories[path] = build;
            prefabs.Remove(path);
        }

        /// <summary>
        /// Registered prefabs come first and text files second, while Unity loads any asset type
        /// from every Resources folder in the build.
        /// </summary>
        public static Object Load(string path)
        {
            if (prefabs.TryGetValue(path, out var prefab)) return prefab;
            if (prefabFactories.TryGetValue(path, out var build))
            {
                prefab = EngineLoop.BuildAsset(build);
                prefab.name = path.Substring(path.LastIndexOf('/') + 1);
                prefabs[path] = prefab;
                return prefab;
            }
            foreach (var ext in new[] { ".txt", ".json", ".bytes", ".xml", ".csv" })
            {
                var file = Path.Combine(Root, path + ext);
                if (System.IO.File.Exists(file))
                    return new TextAsset(System.IO.File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }

        /// <summary>Forgets the prefabs built so far (a fresh start builds them again).</summary>
        internal static void ResetCache() { prefabs.Clear(); }

        /// <summary>
        /// Finishes at once and unloads nothing.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
    }
}
