// Stand-in for the Unity engine: Application (paths, quitting), Resources and TextAsset (files under
// Application.dataPath/Resources, named without their extension), AssetBundle (no bundle holds anything
// here), PlayerPrefs (kept in memory for the run) and the small static settings classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Resources.Load searches under dataPath, so setting dataPath changes what loads; every
    /// asynchronous operation made here comes back already finished.
    /// </summary>
    public static class Application
    {
        static string data, persistent;

        // The client's Assets folder. By default the first "Assets" (or "BradeVik/Assets") found in the
        // current directory or above it, or above the program's own directory; the host may set it.
        public static string dataPath
        {
            get => data ??= FindAssets(Environment.CurrentDirectory) ?? FindAssets(AppContext.BaseDirectory) ?? Path.GetFullPath("Assets");
            set => data = value;
        }

        static string FindAssets(string start)
        {
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                foreach (string candidate in new[] { Path.Combine(dir.FullName, "Assets"), Path.Combine(dir.FullName, "BradeVik", "Assets") })
                    if (Directory.Exists(Path.Combine(candidate, "Resources"))) return candidate;
            return null;
        }

        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        // Where the client keeps its files between runs; by default a folder in the user's local data.
        public static string persistentDataPath
        {
            get => persistent ??= Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "UnityPlayer")).FullName;
            set => persistent = value;
        }

        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        // Tells every script (OnApplicationQuit) and asks the host to stop stepping (EngineLoop.quitRequested).
        public static void Quit()
        {
            if (EngineLoop.quitRequested) return;
            EngineLoop.quitRequested = true;
            EngineLoop.SendAll("OnApplicationQuit");
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(byte[] bytes) { this.bytes = bytes; }

        public byte[] bytes { get; }

        public string text
        {
            get
            {
                using (var reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true)) return reader.ReadToEnd();
            }
        }
    }

    public static class Resources
    {
        // Only text assets exist here: a file Resources/<path>.<any extension> loads as a TextAsset.
        public static Object Load(string path) => Load<Object>(path);

        public static T Load<T>(string path) where T : Object
        {
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
            string full = Path.Combine(Application.dataPath, "Resources", path);
            string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            string file = Directory.EnumerateFiles(dir, name + ".*").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta"));
            return file == null ? null : (T)(Object)new TextAsset(File.ReadAllBytes(file)) { name = name };
        }

        /// <summary>
        /// Nothing is released; the operation is finished as soon as it is returned.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { finished = true };
    }

    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset => null;
    }

    // A bundle read from bytes or a file. Prefabs, sprites and sounds cannot be had here, so a bundle is
    // empty: LoadAsset finds nothing.
    public class AssetBundle : Object
    {
        /// <summary>
        /// Any file that exists gives an empty bundle, even if it is not a bundle; Unity returns
        /// null for a file it cannot read as one. LoadFromMemoryAsync does the same for any
        /// non-null bytes.
        /// </summary>
        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? new AssetBundle { name = Path.GetFileName(path) } : null;

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
            => new AssetBundleCreateRequest { assetBundle = binary == null ? null : new AssetBundle(), finished = true };

        public T LoadAsset<T>(string name) where T : Object => null;

        public AssetBundleRequest LoadAssetAsync<T>(string name) => new AssetBundleRequest { finished = true };

        public void Unload(bool unloadAllLoadedObjects) => destroyed = true;
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteKey(string key) => values.Remove(key);
        public static void DeleteAll() => values.Clear();
        public static void Save() { }
        public static void SetInt(string key, int value) => values[key] = value;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static void SetString(string key, string value) => values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>
        /// maxInclusive is never returned, because NextDouble stays below 1; Unity's float Range
        /// can return it.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive > minInclusive ? random.Next(minInclusive, maxExclusive) : minInclusive;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public static class SystemInfo
    {
        public static string deviceName => Environment.MachineName;
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
    }

    public static class GUILayout
    {
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void Label(string text, params GUILayoutOption[] options) { }
        /// <summary>
        /// The window function is never called, so nothing is drawn, and the rect comes back
        /// unchanged; Unity calls the function to lay out the window's contents.
        /// </summary>
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) => screenRect;
    }
}
