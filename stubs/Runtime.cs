// Stand-in for Unity: Time, Debug, Application, scenes, PlayerPrefs, Screen and Camera.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD;
        internal static double unscaledTimeD;
        internal static bool inFixedStep;
        private static float frameDelta;

        public static float time => (float)timeD;
        public static float unscaledTime => (float)unscaledTimeD;
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        // Inside FixedUpdate Unity reports the fixed step.
        public static float deltaTime
        {
            get => inFixedStep ? fixedDeltaTime : frameDelta;
            internal set => frameDelta = value;
        }

        internal static void Reset()
        {
            timeD = 0;
            unscaledTimeD = 0;
            inFixedStep = false;
            frameDelta = 0f;
            unscaledDeltaTime = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public static class Debug
    {
        private static void Write(string level, object message) =>
            Console.Error.WriteLine(level + (message?.ToString() ?? "Null").Replace("\r", "").Replace("\n", " | "));

        public static void Log(object message, Object context) => Write("Log: ", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
    }

    public static class Application
    {
        public static void Quit() => Engine.RequestQuit();
        public static bool CanStreamedLevelBeLoaded(string levelName) => Engine.HasScene(levelName);
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed, whereas Unity reports the actual window or display size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class PlayerPrefs
    {
        // Each entry keeps its kind (i, f or s), as Unity does not read an int back as a float.
        private static Dictionary<string, (char kind, string value)> entries;

        private static string FilePath =>
            Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") is string p && p.Length > 0 ? p : "playerprefs.txt";

        internal static void Forget() => entries = null;

        private static Dictionary<string, (char kind, string value)> Entries
        {
            get
            {
                if (entries != null)
                {
                    return entries;
                }
                entries = new Dictionary<string, (char, string)>();
                string path = FilePath;
                if (File.Exists(path))
                {
                    foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                    {
                        string[] parts = line.Split('|');
                        if (parts.Length == 3 && parts[0].Length == 1)
                        {
                            entries[Unescape(parts[1])] = (parts[0][0], Unescape(parts[2]));
                        }
                    }
                }
                return entries;
            }
        }

        private static string Escape(string s) =>
            s.Replace("\\", "\\\\").Replace("|", "\\p").Replace("\n", "\\n").Replace("\r", "\\r");

        private static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 'p' ? '|' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }

        private static string Get(string key, char kind) =>
            key != null && Entries.TryGetValue(key, out var e) && e.kind == kind ? e.value : null;

        public static int GetInt(string key, int defaultValue = 0) =>
            Get(key, 'i') is string v ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            Get(key, 'f') is string v ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;

        public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;

        public static void SetInt(string key, int value) => Entries[key] = ('i', value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Entries[key] = ('f', value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Entries[key] = ('s', value ?? "");

        public static void Save()
        {
            var lines = new List<string>();
            foreach (var pair in Entries)
            {
                lines.Add(pair.Value.kind + "|" + Escape(pair.Key) + "|" + Escape(pair.Value.value));
            }
            File.WriteAllLines(FilePath, lines, new UTF8Encoding(false));
        }
    }

    public class Camera : Behaviour
    {
        private float? fixedAspect;

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;

        public float aspect
        {
            get => fixedAspect ?? (float)Screen.width / Screen.height;
            set => fixedAspect = value;
        }

        public static Camera main
        {
            get
            {
                // This returns the first active, enabled camera in object order whatever its tag,
                // whereas Unity picks the first enabled camera tagged MainCamera.
                foreach (GameObject go in Engine.objects)
                {
                    Camera cam = go.activeInHierarchy ? go.GetComponent<Camera>() : null;
                    if (cam != null && cam.enabled)
                    {
                        return cam;
                    }
                }
                return null;
            }
        }

        // Orthographic: viewport (0..1, 0..1) spans the view box; z is the distance along the camera's forward.
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            // The orthographic flag is never read, so a perspective camera gets this same box
            // mapping. In Unity, a perspective camera's view widens with distance.
            float halfHeight = orthographicSize;
            float halfWidth = halfHeight * aspect;
            var local = new Vector3((position.x * 2f - 1f) * halfWidth, (position.y * 2f - 1f) * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }

        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            foreach (GameObject go in Engine.objects)
            {
                if (go.transform.parent == null)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.RequestLoad(sceneName);
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
    }
}
