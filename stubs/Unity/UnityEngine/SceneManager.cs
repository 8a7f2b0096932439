// Stand-in for the Unity engine: scenes by name. No scene content exists here: loading a scene (at the start
// of the next frame, as the engine does) destroys the objects not kept with DontDestroyOnLoad, makes the
// scene active and raises the engine's events. LoadSceneAsync waits for allowSceneActivation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public bool IsValid() => name != null && SceneManager.known.Contains(name);
        public override string ToString() => name;
    }

    public static class SceneManager
    {
        internal static readonly HashSet<string> known = new HashSet<string>();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();
        static Scene active = new Scene { name = "" };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() => active;

        public static Scene GetSceneByName(string name) => new Scene { name = known.Contains(name) ? name : null };

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid()) return false;
            Scene previous = active;
            active = scene;
            if (previous.name != scene.name) Raise(() => activeSceneChanged?.Invoke(previous, scene));
            return true;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => pending.Add((sceneName, mode, null));

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            known.Add(sceneName);
            pending.Add((sceneName, mode, op));
            return op;
        }

        // Called by EngineLoop at the start of a frame.
        internal static void LoadPending()
        {
            foreach (var load in pending.ToArray())
            {
                if (load.op != null && !load.op.allowSceneActivation) continue;
                pending.Remove(load);
                var scene = new Scene { name = load.name };
                known.Add(load.name);
                if (load.mode == LoadSceneMode.Single)
                {
                    foreach (GameObject go in GameObject.all.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToArray())
                        go.DestroyNow();
                    Scene previous = active;
                    known.Remove(previous.name);
                    known.Add(load.name);
                    active = scene;
                    Raise(() => sceneUnloaded?.Invoke(previous));
                    Raise(() => activeSceneChanged?.Invoke(previous, scene));
                }
                if (load.op != null) load.op.finished = true;
                Raise(() => sceneLoaded?.Invoke(scene, load.mode));
            }
        }

        // Raises an event; an exception in its handlers is logged, as the engine does, and the frame goes on.
        static void Raise(Action raise)
        {
            try
            {
                raise();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
