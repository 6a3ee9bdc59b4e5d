// The stand-in's own entry for the host program (stubs/Player) and the tests; not part of Unity's API.
// It sets the paths of the player, registers the scene builders and runs frames.
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        // unscaled length of one frame, in seconds
        const float FrameTime = 0.02f;
        public static string ResourcesPath { get; private set; }
        public static bool QuitRequested { get; internal set; }

        public static void Configure(string persistentDataPath, string resourcesPath, string streamingAssetsPath)
        {
            Directory.CreateDirectory(persistentDataPath);
            Application.persistentDataPathOwn = persistentDataPath;
            Application.streamingAssetsPathOwn = streamingAssetsPath;
            ResourcesPath = resourcesPath;
        }

        /// <summary>The scenes of the build, in build order.</summary>
        public static void SetScenes(params string[] names) { SceneManager.buildScenes.Clear(); SceneManager.buildScenes.AddRange(names); }

        public static void RegisterScene(string name, Action build) => SceneManager.builders[name] = build;

        /// <summary>Gives Resources.Load an object that is not a file of the project, such as a prefab that a test makes.
        /// A GameObject made inactive (so that no Awake runs) becomes an active prefab outside the scene.</summary>
        public static void AddResource(string path, Object asset)
        {
            if (asset is GameObject g) Engine.MakeAsset(g);
            Resources.given[path] = asset;
        }

        /// <summary>Loads a scene at once, as the player does with the first scene of the build.</summary>
        public static void StartScene(string name) => SceneManager.Load(SceneManager.GetSceneByBuildIndex(SceneManager.buildScenes.FindIndex(s => string.Equals(s, name, StringComparison.OrdinalIgnoreCase))), LoadSceneMode.Single);

        /// <summary>Builds objects as one piece: Awake and OnEnable run when all of them exist, as in a scene.</summary>
        public static void Build(Action build) => Engine.RunDeferred(build);

        /// <summary>One frame; <paramref name="physicsStep"/>, if given, runs in each of its physics steps after FixedUpdate, where the
        /// physics engine sends its messages (e.g. <see cref="Stay"/> for colliders that overlap).</summary>
        public static void RunFrame(Action physicsStep = null)
        {
            SceneManager.RunPending();
            Time.Advance(FrameTime);
            Engine.RunStarts();
            Time.inFixedStep = true;
            try
            {
                while (Time.NextFixedStep())
                {
                    Engine.Broadcast("FixedUpdate");
                    physicsStep?.Invoke();
                    Engine.RunCoroutines(Engine.Phase.Fixed);
                }
            }
            finally { Time.inFixedStep = false; }
            Engine.Broadcast("Update");
            Engine.RunInvokes();
            Engine.RunCoroutines(Engine.Phase.Update);
            Engine.Broadcast("LateUpdate");
            Engine.RunVisibility();
            Engine.RunCoroutines(Engine.Phase.EndOfFrame);
            Engine.RunDestroys(false);
            Time.frameCount++;
            Input.EndFrame();
        }

        /// <summary>A touch of the screen: mouse button 0 held for <paramref name="frames"/> frames, then let go, over what lies
        /// under the pointer, the nearest first. A ray that a camera casts through Input.mousePosition meanwhile hits the first of
        /// them whose layer its mask takes (an object of the interface on the "UI" layer, then the world behind it).</summary>
        public static void Tap(int frames, params GameObject[] under)
        {
            Physics.underPointer.AddRange(under);
            try
            {
                for (int i = 0; i < frames; i++) { Input.Press("Mouse0"); RunFrame(); }
                RunFrame();
            }
            finally { Physics.underPointer.Clear(); }
        }

        /// <summary>A drag of the mouse: <paramref name="button"/> (0 the left, 1 the right) held over <paramref name="under"/> while the
        /// pointer moves by <paramref name="by"/> pixels in <paramref name="frames"/> equal steps, then let go where it ends.</summary>
        public static void Drag(GameObject under, Vector2 by, int frames, int button = 0)
        {
            Physics.underPointer.Add(under);
            var start = Input.mousePosition;
            try
            {
                for (int i = 0; i <= frames; i++)
                {
                    Input.mousePosition = start + (Vector3)(by * ((float)i / frames));
                    Input.Press("Mouse" + button);
                    RunFrame();
                }
                RunFrame();
            }
            finally { Physics.underPointer.Clear(); }
        }

        /// <summary>The contact that the physics engine sends when the colliders of a and b meet: OnCollisionEnter to each, with the
        /// other's collider, the contact point between them, the normal towards the receiver and the impulse.</summary>
        public static void Touch(GameObject a, GameObject b, float impulse = 50f)
        {
            var point = (a.transform.position + b.transform.position) / 2;
            foreach (var (to, other) in new[] { (a, b), (b, a) })
            {
                var normal = (to.transform.position - other.transform.position).normalized;
                var contact = new ContactPoint { point = point, normal = normal };
                Send(to, "OnCollisionEnter", new Collision { collider = other.GetComponent<Collider>(), impulse = normal * impulse, contacts = new[] { contact } });
            }
        }

        /// <summary>A trigger message ("OnTriggerEnter", "OnTriggerStay", "OnTriggerExit") to each of a and b with the other's collider.</summary>
        public static void Trigger(string message, GameObject a, GameObject b)
        {
            Send(a, message, b.GetComponent<Collider>());
            Send(b, message, a.GetComponent<Collider>());
        }

        /// <summary>The physics step's "OnTriggerStay" to each of a and b, whose colliders overlap: sent while both objects are
        /// active and their colliders on, as the physics engine reports no other.</summary>
        public static void Stay(GameObject a, GameObject b)
        {
            if (Meets(a) && Meets(b)) Trigger("OnTriggerStay", a, b);
        }

        static bool Meets(GameObject g) => g.activeInHierarchy && g.GetComponent<Collider>() is Collider c && c.enabled;

        static void Send(GameObject to, string message, object argument)
        {
            foreach (var c in to.GetComponents<MonoBehaviour>())
            {
                var m = Engine.FindMethod(c.GetType(), message);
                try { m?.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { argument }); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }

        /// <summary>Destroys every object and sets time and scenes back to the start (between tests).</summary>
        public static void Reset()
        {
            Engine.Reset();
            Resources.given.Clear();
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            Physics.underPointer.Clear();
            QuitRequested = false;
        }
    }
}
