// Stand-in of UnityEngine.SceneManagement and AsyncOperation: scenes are built by builders that the host registers (Host.RegisterScene).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal Action onDone;
        bool done;
        public bool isDone => done;
        public float progress => done ? 1f : allowSceneActivation ? 0f : 0.9f;
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;
        internal void Complete() { if (done) return; done = true; completed?.Invoke(this); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal string sceneName;
        internal int index;
        public string name => sceneName;
        public int buildIndex => index;
        public bool IsValid() => sceneName != null;
        /// <summary>
        /// The handle here is the build index, so scenes outside the build share -1 with
        /// DontDestroyOnLoad; in Unity a handle is its own identifier and does not follow the build
        /// index.
        /// </summary>
        public int handle => index;
        public static bool operator ==(Scene a, Scene b) => a.sceneName == b.sceneName && a.index == b.index;
        public static bool operator !=(Scene a, Scene b) => !(a == b);
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => index;
    }

    public static class SceneUtility
    {
        /// <summary>
        /// Every scene path here is made up as Assets/Scenes/&lt;name&gt;.unity, while Unity
        /// returns the path where the scene really lies in the project.
        /// </summary>
        public static string GetScenePathByBuildIndex(int buildIndex) =>
            buildIndex >= 0 && buildIndex < SceneManager.buildScenes.Count ? "Assets/Scenes/" + SceneManager.buildScenes[buildIndex] + ".unity" : "";
    }

    public static class SceneManager
    {
        internal static readonly List<string> buildScenes = new List<string>();
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
        internal static Scene active;
        internal static readonly Scene DontDestroyScene = new Scene { sceneName = "DontDestroyOnLoad", index = -1 };
        static readonly List<(Scene scene, LoadSceneMode mode, AsyncOperation op)> pending = new List<(Scene, LoadSceneMode, AsyncOperation)>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static int sceneCountInBuildSettings => buildScenes.Count;
        public static Scene GetActiveScene() => active;
        public static Scene GetSceneByBuildIndex(int index) => Named(index >= 0 && index < buildScenes.Count ? buildScenes[index] : null);

        static Scene Named(string name)
        {
            int i = name == null ? -1 : buildScenes.FindIndex(s => string.Equals(s, name, StringComparison.OrdinalIgnoreCase));
            return new Scene { sceneName = i >= 0 ? buildScenes[i] : name, index = i };
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(GetSceneByBuildIndex(sceneBuildIndex).name, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => Queue(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Queue(GetSceneByBuildIndex(sceneBuildIndex).name, LoadSceneMode.Single);

        static AsyncOperation Queue(string name, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            var scene = Named(name);
            if (scene.index < 0 && !builders.ContainsKey(name ?? ""))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            pending.Add((scene, mode, op));
            return op;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            var root = go.transform.root.gameObject;
            root.sceneOwn = scene;
            // An object that is not a root moves its whole root here; Unity throws an
            // ArgumentException unless the object is a root.
            if (scene != DontDestroyScene) Engine.Kept.Remove(root);   // it leaves DontDestroyOnLoad and goes with its new scene
        }

        // runs the loads asked for since the last frame
        internal static void RunPending()
        {
            foreach (var p in pending.ToArray())
            {
                if (!p.op.allowSceneActivation) continue;
                // A queued load that may activate always finishes at the start of the next frame
                // here, while a Unity asynchronous load can take several frames.
                pending.Remove(p);
                Load(p.scene, p.mode);
                p.op.Complete();
            }
        }

        internal static void Load(Scene scene, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var g in Engine.Live.ToArray())
                    if (g.transform.parent == null && !Engine.Kept.Contains(g)) Engine.DestroyNow(g);
                active = scene;
            }
            var previous = active;
            active = scene;
            if (builders.TryGetValue(scene.name, out var build)) Engine.RunDeferred(build);
            else Debug.Log("Scene '" + scene.name + "' is not part of the project: it is loaded empty.");
            if (mode == LoadSceneMode.Additive) active = previous;
            sceneLoaded?.Invoke(scene, mode);
        }

        internal static void Reset() { pending.Clear(); builders.Clear(); buildScenes.Clear(); active = default; sceneLoaded = null; }
    }
}
