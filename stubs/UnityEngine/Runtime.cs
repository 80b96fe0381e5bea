// Stand-in for the Unity engine's services: Debug, PlayerPrefs (a file under persistentDataPath),
// Application, Resources (src/Resources and host-registered prefabs), Time, Screen, Input,
// QualitySettings, attributes and the system language. The host and tests set what a device would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Where log lines go; standard output by default.</summary>
        public static Action<string> Output = s => Console.WriteLine(s);
        public static void Log(object message) { Output(message == null ? "Null" : message.ToString()); }
        public static void LogWarning(object message) { Output("Warning: " + message); }
        public static void LogError(object message) { Output("Error: " + message); }
        public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawRay(Vector3 a, Vector3 b) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawSphere(Vector3 c, float r) { }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string File { get { return Path.Combine(Application.persistentDataPath, "prefs.txt"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (System.IO.File.Exists(File))
                    foreach (string line in System.IO.File.ReadAllLines(File))
                    {
                        int i = line.IndexOf('\t');
                        if (i > 0) values[Unescape(line.Substring(0, i))] = Unescape(line.Substring(i + 1));
                    }
                return values;
            }
        }
        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
        static string Unescape(string s)
        {
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else b.Append(s[i]);
            }
            return b.ToString();
        }

        /// <summary>Forgets the in-memory copy so the next read comes from the file (a new process).</summary>
        public static void Reload() { values = null; }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> kv in Values) lines.Add(Escape(kv.Key) + "\t" + Escape(kv.Value));
            System.IO.File.WriteAllLines(File, lines);
        }

        /// <summary>
        /// Every write is saved to disk at once; Unity writes PlayerPrefs only on Save or on
        /// quitting.
        /// </summary>
        static void Set(string k, string v) { Values[k] = v; Save(); }
        public static bool HasKey(string k) { return Values.ContainsKey(k); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void SetString(string k, string v) { Set(k, "s" + v); }
        public static void SetInt(string k, int v) { Set(k, "i" + v.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        public static void SetFloat(string k, float v) { Set(k, "f" + v.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
        public static string GetString(string k) { return GetString(k, string.Empty); }
        public static string GetString(string k, string d)
        {
            string v;
            return Values.TryGetValue(k, out v) && v[0] == 's' ? v.Substring(1) : d;
        }
        public static int GetInt(string k) { return GetInt(k, 0); }
        public static int GetInt(string k, int d)
        {
            string v;
            return Values.TryGetValue(k, out v) && v[0] == 'i' ? int.Parse(v.Substring(1), System.Globalization.CultureInfo.InvariantCulture) : d;
        }
        public static float GetFloat(string k) { return GetFloat(k, 0); }
        public static float GetFloat(string k, float d)
        {
            string v;
            return Values.TryGetValue(k, out v) && v[0] == 'f' ? float.Parse(v.Substring(1), System.Globalization.CultureInfo.InvariantCulture) : d;
        }
    }

    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }

    public static class Application
    {
        static string dataPath;
        /// <summary>The folder for prefs and saved files; the host and tests set it.</summary>
        public static string persistentDataPath
        {
            // Unlike Unity, where this path is read-only, here it can be set, and setting it also
            // drops the cached prefs.
            get { return dataPath ?? (dataPath = Path.Combine(Path.GetTempPath(), "game-data")); }
            set { dataPath = value; PlayerPrefs.Reload(); }
        }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        public static string version = "1.0";
        public static string identifier = "com.example.trafficracer";
        public static SystemLanguage systemLanguage = SystemLanguage.English;
        /// <summary>True once the game asked to quit; the host stops then.</summary>
        public static bool QuitRequested;
        public static readonly List<string> OpenedURLs = new List<string>();
        public static void Quit() { QuitRequested = true; Debug.Log("Application.Quit"); }
        public static void OpenURL(string url) { OpenedURLs.Add(url); Debug.Log("OpenURL " + url); }
        internal static void Reset() { QuitRequested = false; OpenedURLs.Clear(); systemLanguage = SystemLanguage.English; }
    }

    public static class Time
    {
        public static float deltaTime { get { return PlayerLoop.deltaTime; } }
        public static float fixedDeltaTime { get { return PlayerLoop.fixedDeltaTime; } set { PlayerLoop.fixedDeltaTime = value; } }
        public static float time { get { return PlayerLoop.time; } }
        /// <summary>
        /// This is the same clock as time in this stub; in Unity it is real elapsed time,
        /// independent of timeScale and of frames.
        /// </summary>
        public static float realtimeSinceStartup { get { return PlayerLoop.time; } }
        public static int frameCount { get { return PlayerLoop.frameCount; } }
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
        /// <summary>
        /// The full-screen flag is ignored in this stub.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; }
    }

    public enum KeyCode { None, Escape, Q, E, W, A, S, D, Space, LeftArrow, RightArrow, UpArrow, DownArrow }

    /// <summary>Input as the host and tests set it: keys released this frame, mouse and tilt.</summary>
    public static class Input
    {
        public static Vector3 acceleration;
        public static Vector3 mousePosition;
        internal static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        public static bool GetKeyUp(KeyCode k) { return up.Contains(k); }
        /// <summary>Releases a key for the next frame.</summary>
        public static void Release(KeyCode k) { up.Add(k); }
        internal static void EndFrame() { up.Clear(); }
        internal static void Reset() { up.Clear(); acceleration = Vector3.zero; mousePosition = Vector3.zero; }
    }

    public static class QualitySettings
    {
        public static int level;
        /// <summary>
        /// The flag for applying expensive changes is ignored; only the level index is kept.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
        public static Color fogColor { get; set; }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
        public TextAsset(string text) { this.text = text; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        /// <summary>The folder that holds the game's resources (src/Resources, copied beside the build).</summary>
        public static string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Registers an asset the host made (a prefab) under a resource path.</summary>
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject) PlayerLoop.MakeAsset((GameObject)asset);
            registered[path] = asset;
        }
        internal static void Reset() { registered.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type t)
        {
            Object o;
            if (registered.TryGetValue(path, out o)) return t.IsInstanceOfType(o) ? o : null;
            string dir = Path.GetDirectoryName(Path.Combine(Folder, path));
            if (!Directory.Exists(dir)) return null;
            foreach (string f in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
            {
                string ext = Path.GetExtension(f).ToLowerInvariant();
                if ((t == typeof(TextAsset) || t == typeof(Object)) && (ext == ".txt" || ext == ".json" || ext == ".bytes"))
                    return new TextAsset(File.ReadAllText(f)) { name = Path.GetFileName(path) };
                if ((t == typeof(Sprite) || t == typeof(Object)) && (ext == ".png" || ext == ".jpg"))
                    return Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            }
            return null;
        }
        public static Object[] LoadAll(string path)
        {
            List<Object> l = new List<Object>();
            // Only assets registered by the host are returned, never files under Folder; Unity's
            // LoadAll also loads the assets in the Resources folder.
            foreach (KeyValuePair<string, Object> kv in registered) if (kv.Key.StartsWith(path + "/")) l.Add(kv.Value);
            return l.ToArray();
        }
        /// <summary>
        /// This does nothing here; in Unity it unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object o) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class HideInInspector : Attribute { }
}

namespace UnityEngine.SocialPlatforms { internal class Unused { } }
namespace UnityEngine.Networking { internal class Unused { } }

namespace UnityEngine
{
    public static class SystemInfo
    {
        /// <summary>This device's id: one per device folder (persistentDataPath), kept there from its first read.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "device-id.txt");
                if (!File.Exists(file))
                {
                    Directory.CreateDirectory(Application.persistentDataPath);
                    // Unlike Unity, which takes this from the device, the id here is a random GUID
                    // kept in the data folder, so a new persistentDataPath gives a new id.
                    File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                }
                return File.ReadAllText(file).Trim();
            }
        }
    }
}
