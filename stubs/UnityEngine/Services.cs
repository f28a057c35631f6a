// Stand-in for the Unity engine's services: Time, Input (+Touch), PlayerPrefs (a JSON file in the save
// folder), Screen, SleepTimeout, Application, QualitySettings, Resources,
// TextAsset, RenderSettings, GUI, Debug, WWW, yield instructions, AndroidJavaObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Time
    {
        internal static float s_Delta = 1f / 60f, s_Time, s_Realtime, s_FixedTime;
        internal static bool s_InFixed;
        static float s_TimeScale = 1f, s_Fixed = 1f / 60f;
        internal static int s_FrameCount;
        public static float time { get { return s_InFixed ? s_FixedTime : s_Time; } }
        public static float deltaTime { get { return s_InFixed ? s_Fixed : s_Delta; } }
        /// <summary>
        /// Always 1/60 here, whatever timeScale is, while Unity reports the real unscaled time the
        /// last frame took.
        /// </summary>
        public static float unscaledDeltaTime { get { return 1f / 60f; } }
        public static float fixedDeltaTime { get { return s_Fixed; } set { s_Fixed = value; } }
        public static float realtimeSinceStartup { get { return s_Realtime; } }
        public static float timeScale { get { return s_TimeScale; } set { s_TimeScale = value < 0f ? 0f : value; } }
        public static int frameCount { get { return s_FrameCount; } }
        internal static void Reset()
        {
            s_Time = s_Realtime = s_FixedTime = 0f;
            s_TimeScale = 1f; s_Fixed = s_Delta = 1f / 60f; s_FrameCount = 0; s_InFixed = false;
        }
        internal static void Advance()
        {
            s_FrameCount++;
            s_Delta = 1f / 60f * s_TimeScale;
            s_Time += s_Delta;
            // Real time moves on by a fixed 1/60 per Advance call, not by the wall clock as
            // Unity's realtimeSinceStartup does.
            s_Realtime += 1f / 60f;
        }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    // Fed by the host through Engine.SetKey/SetTouches; edges are per frame. Mouse and axes (but
    // the arrow keys' Horizontal/Vertical) are read at rest.
    public sealed class Input
    {
        static readonly HashSet<KeyCode> s_Fed = new HashSet<KeyCode>(), s_PendDown = new HashSet<KeyCode>(), s_PendUp = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        internal static Touch[] s_FedTouches, s_Touches = new Touch[0];

        internal static void Reset()
        {
            s_Fed.Clear(); s_PendDown.Clear(); s_PendUp.Clear(); s_Held.Clear(); s_Down.Clear(); s_Up.Clear();
            s_FedTouches = null; s_Touches = new Touch[0];
        }
        internal static void SetKey(KeyCode key, bool held)
        {
            if (held) { if (s_Fed.Add(key)) s_PendDown.Add(key); }
            else if (s_Fed.Remove(key)) s_PendUp.Add(key);
        }
        internal static void BeginFrame()
        {
            s_Down.Clear(); s_Up.Clear();
            foreach (var k in s_PendDown) s_Down.Add(k);
            var later = new List<KeyCode>();
            foreach (var k in s_PendUp) if (s_Down.Contains(k)) later.Add(k); else s_Up.Add(k);
            s_PendDown.Clear(); s_PendUp.Clear();
            foreach (var k in later) s_PendUp.Add(k);
            s_Held.Clear();
            foreach (var k in s_Fed) s_Held.Add(k);
            foreach (var k in s_Down) s_Held.Add(k);
            if (s_FedTouches != null) { s_Touches = s_FedTouches; s_FedTouches = null; }
        }
        // After a frame, Began/Moved touches stay as Stationary and Ended/Canceled ones go.
        internal static void EndFrame()
        {
            var l = new List<Touch>();
            foreach (var t in s_Touches)
            {
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) continue;
                var s = t;
                s.phase = TouchPhase.Stationary;
                l.Add(s);
            }
            s_Touches = l.ToArray();
        }

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        /// <summary>
        /// Always the origin in this stub; Unity returns the pointer's current pixel position.
        /// </summary>
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static Vector3 acceleration { get { return Engine.Acceleration; } }
        public static bool touchSupported { get { return Environment.GetEnvironmentVariable("GAME_PLATFORM") != "tv"; } }
        public static int touchCount { get { return s_Touches.Length; } }
        public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }
        public static Touch GetTouch(int index) { return s_Touches[index]; }
        public static float GetAxis(string axisName)
        {
            if (axisName == "Horizontal")
                return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
            if (axisName == "Vertical")
                return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
            // Any other axis name gives 0 here, where Unity throws an ArgumentException for an
            // axis that is not set up; the two axes above also jump straight to -1, 0 or 1 with
            // none of Unity's smoothing.
            return 0f;
        }

        // Unity's key names: "a", "1", "up", "space", "return", "escape", "left shift", ...
        internal static KeyCode KeyFromName(string name)
        {
            string n = name.ToLowerInvariant();
            if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z') return KeyCode.A + (n[0] - 'a');
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
            switch (n)
            {
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "enter": return KeyCode.KeypadEnter;
            }
            KeyCode k;
            if (Enum.TryParse(n.Replace(" ", ""), true, out k)) return k;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }

    // Kept in <save folder>/PlayerPrefs.json; written by Save(), on pause and on quit.
    public sealed class PlayerPrefs
    {
        static Dictionary<string, string> s_Data;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
        static Dictionary<string, string> Data
        {
            get
            {
                if (s_Data == null)
                {
                    s_Data = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                        s_Data = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath));
                }
                return s_Data;
            }
        }
        internal static void Reload() { s_Data = null; }
        static string Get(string key, char type)
        {
            string v;
            return Data.TryGetValue(key, out v) && v.Length > 0 && v[0] == type ? v.Substring(2) : null;
        }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { string v = Get(key, 'i'); return v != null ? int.Parse(v) : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            string v = Get(key, 'f');
            return v != null ? float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
        }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, 's') ?? defaultValue; }
        public static void SetInt(string key, int value) { Data[key] = "i:" + value; }
        public static void SetString(string key, string value) { Data[key] = "s:" + value; }
        public static void DeleteKey(string key) { Data.Remove(key); }
        public static void Save()
        {
            if (s_Data == null) return;
            File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(s_Data));
        }
    }

    public sealed class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720 here; Unity reports the current screen resolution.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
        public static int sleepTimeout { get; set; }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public sealed class Application
    {
        internal static int s_Level = -1;
        internal static string s_LevelName = "";
        public static bool isEditor { get { return false; } }
        public static string persistentDataPath
        {
            get
            {
                // Read from GAME_SAVE_DIR, or a .game-save folder in the user profile, and created
                // on every read; Unity uses its own folder for each application.
                string dir = Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-save");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public static int loadedLevel { get { return s_Level; } }
        public static string loadedLevelName { get { return s_LevelName; } }
        public static void LoadLevel(int index) { Engine.LoadScene(index); }
        public static void LoadLevel(string name) { Engine.LoadScene(name); }
        public static void Quit() { Engine.QuitRequested = true; }
    }

    public sealed class QualitySettings : Object
    {
        static int s_Level = 2;
        /// <summary>
        /// A fixed list here, starting at level 2; Unity returns the levels set up in the project's
        /// quality settings.
        /// </summary>
        public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
        public static int GetQualityLevel() { return s_Level; }
        public static void SetQualityLevel(int index) { s_Level = Mathf.Clamp(index, 0, 5); }
        public static void IncreaseLevel() { SetQualityLevel(s_Level + 1); }
        public static void DecreaseLevel() { SetQualityLevel(s_Level - 1); }
    }

    public sealed class RenderSettings : Object
    {
        public static bool fog { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
    }

    public class TextAsset : Object
    {
        internal string m_Text = "";
        internal byte[] m_Bytes = new byte[0];
        public string text { get { return m_Text; } }
        public byte[] bytes { get { return m_Bytes; } }
    }

    // TextAssets from <app folder>/Resources/<path>.txt|.json|.bytes; art types are blank placeholders.
    public sealed class Resources
    {
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type type)
        {
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                foreach (var ext in new[] { ".txt", ".json", ".bytes", ".xml" })
                {
                    string f = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                    if (!File.Exists(f)) continue;
                    var ta = new TextAsset();
                    ta.m_Bytes = File.ReadAllBytes(f);
                    ta.m_Text = File.ReadAllText(f);
                    ta.m_Name = Path.GetFileName(path);
                    return ta;
                }
                return null;
            }
            // Art types give a blank placeholder whether or not any file exists, and GameObject
            // always gives null, while Unity returns null only when no asset is found at the path.
            if (type == typeof(GameObject)) return null;
            return Placeholder(type, Path.GetFileName(path));
        }
        /// <summary>
        /// Does nothing here; Unity frees the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        // A blank object of an art type (its field initialisers run when it has a parameterless constructor).
        internal static Object Placeholder(Type type, string name)
        {
            Object o;
            try { o = (Object)Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { o = (Object)RuntimeHelpers.GetUninitializedObject(type); }
            o.m_Name = name;
            return o;
        }
    }

    public class GUI
    {
        /// <summary>
        /// Only records the text in Engine.GuiLabels; Unity draws the label on screen.
        /// </summary>
        public static void Label(Rect position, string text) { Engine.GuiLabels.Add(text); }
    }

    public sealed class Debug
    {
        /// <summary>
        /// Messages reach standard error only when GAME_LOG is set; Unity always writes them to its
        /// log.
        /// </summary>
        internal static bool s_Verbose = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_LOG"));
        static void Write(string kind, object message) { if (s_Verbose) Console.Error.WriteLine(kind + message); }
        public static void Log(object message) { Write("", message); }
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
        /// <summary>
        /// These DrawLine overloads do nothing here; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal object m_Wait;
        internal int m_Frame;
        internal float m_Until;
        internal bool m_Done;
        internal Coroutine() { }
    }

    // No network here: every request completes at once with an error.
    public sealed class WWW
    {
        readonly string m_Url;
        public WWW(string url) { m_Url = url; }
        public string url { get { return m_Url; } }
        public float progress { get { return 1f; } }
        public string error { get { return "Cannot connect to destination host"; } }
        public string text { get { return ""; } }
        public byte[] bytes { get { return new byte[0]; } }
        public Texture2D texture { get { return (Texture2D)Resources.Placeholder(typeof(Texture2D), "WWW"); } }
    }


    public class AndroidJavaObject { }
    public class UnassignedReferenceException : Exception { public UnassignedReferenceException(string message) : base(message) { } }
}
