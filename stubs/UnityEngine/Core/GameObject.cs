// Stand-in of UnityEngine.GameObject: name, tag, layer, active state, components and Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeOwn = true;
        internal SceneManagement.Scene sceneOwn;
        public Transform transform { get; private set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneOwn = SceneManagement.SceneManager.GetActiveScene();
            transform = (Transform)Engine.Attach(this, components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            Engine.Register(this);
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, bool asRect)
        {
            this.name = name;
            sceneOwn = SceneManagement.SceneManager.GetActiveScene();
            transform = (Transform)Engine.Attach(this, asRect ? new RectTransform() : new Transform());
            Engine.Register(this);
        }

        public GameObject gameObject => this;
        public SceneManagement.Scene scene => sceneOwn;
        public bool activeSelf => activeOwn;
        public bool activeInHierarchy => activeOwn && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (activeOwn == value) return;
            bool was = activeInHierarchy;
            activeOwn = value;
            if (was != activeInHierarchy) Engine.ActiveChanged(this, !was);
        }
        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (!(transform is RectTransform) && type == typeof(RectTransform))
                {
                    var rect = new RectTransform();
                    rect.CopyFrom(transform);
                    components[0] = rect; rect.go = this; transform = rect;
                }
                return transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Engine.InitSerialized(c, 0);
            Engine.Attach(this, c);
            Engine.Added(c);
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed);
        public T GetComponent<T>() { var c = GetComponent(typeof(T)); return c == null ? default : (T)(object)c; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>(GetComponents<T>());   // as in Unity, the object itself is searched even when it is inactive
            foreach (var child in transform.children.ToArray()) Collect(child.gameObject, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject g, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            list.AddRange(g.GetComponents<T>());
            foreach (var child in g.transform.children.ToArray()) Collect(child.gameObject, includeInactive, list);
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var list = new List<T>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }
        public void SendMessage(string methodName)
        {
            foreach (var c in components.ToArray()) if (c is MonoBehaviour) Engine.Call(c, methodName);
        }

        public static GameObject Find(string name) => Engine.Find(name);
                /// <summary>
                /// A tag that is not defined gives an empty array here, unlike Unity, which throws
                /// a UnityException. Only active objects are returned, as in Unity.
                /// </summary>
                public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Live.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            g.AddComponent<MeshFilter>();
            g.AddComponent<MeshRenderer>();
            // Every primitive except Sphere gets a BoxCollider in this stub; Unity gives Capsule
            // and Cylinder a CapsuleCollider, and Plane and Quad a MeshCollider.
            g.AddComponent(type == PrimitiveType.Sphere ? typeof(SphereCollider) : typeof(BoxCollider));
            return g;
        }
    }
}
