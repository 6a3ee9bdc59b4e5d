// The engine stand-in's own machinery (not a Unity API): live objects, the script lifecycle, the renderers seen, coroutines, Invoke,
// Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal static readonly HashSet<GameObject> Kept = new HashSet<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float at, float repeat)> invokes = new List<(MonoBehaviour, string, float, float)>();
        static readonly List<(Object obj, float at)> toDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static List<Component> deferred;   // while a scene or a clone is built, Awake waits for the whole of it

        internal static void Register(GameObject g) => Live.Add(g);
        internal static Component Attach(GameObject g, Component c) { c.go = g; g.components.Add(c); return c; }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .Where(x => x.Name == name).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return methods[(type, name)] = m;
        }

        internal static void Call(Component c, string name)
        {
            if (!(c is MonoBehaviour mb)) return;
            var m = FindMethod(c.GetType(), name);
            if (m == null || m.GetParameters().Length > 0) return;
            try
            {
                var result = m.Invoke(c, null);
                // Any parameterless message that returns an IEnumerator runs as a coroutine here,
                // Awake included. Unity accepts this only for messages allowed to be coroutines,
                // such as Start, and reports a script error for Awake.
                if (result is IEnumerator routine) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        static void Wake(Component c)
        {
            if (!(c is Behaviour b) || b.awoken || c.destroyed) return;
            b.awoken = true;
            Call(c, "Awake");
            if (b.enabled && !c.destroyed && c.go.activeInHierarchy) Call(c, "OnEnable");
        }

        // as Unity's serializer does for a new component: serialized arrays, lists and [Serializable] objects are never null
        internal static void InitSerialized(object o, int depth)
        {
            if (depth > 7 || o.GetType().Assembly == typeof(Engine).Assembly) return;
            for (var t = o.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(f) || !UnitySerializable(f.FieldType) || f.GetValue(o) != null) continue;
                    var ft = f.FieldType;
                    if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType) f.SetValue(o, Activator.CreateInstance(ft));
                    else if (ft.IsClass && ft != typeof(string) && !typeof(Object).IsAssignableFrom(ft))
                    {
                        var n = Activator.CreateInstance(ft, true);
                        f.SetValue(o, n);
                        InitSerialized(n, depth + 1);
                    }
                }
        }

        internal static void Added(Component c)
        {
            if (!c.go.activeInHierarchy) return;
            if (deferred != null) deferred.Add(c); else Wake(c);
        }

        internal static void RunDeferred(Action build)
        {
            var outer = deferred;
            var list = deferred = new List<Component>();
            try { build(); }
            finally { deferred = outer; }
            foreach (var c in list) if (c.go.activeInHierarchy) Wake(c);
        }

        static IEnumerable<GameObject> Tree(GameObject g) => new[] { g }.Concat(g.transform.children.ToArray().SelectMany(t => Tree(t.gameObject)));

        internal static void ActiveChanged(GameObject g, bool nowActive)
        {
            foreach (var x in Tree(g))
            {
                if (x != g && !x.activeOwn) continue;
                foreach (var c in x.components.ToArray())
                {
                    if (!(c is Behaviour b)) continue;
                    if (nowActive) { if (!b.awoken) Wake(c); else if (b.enabled) Call(c, "OnEnable"); }
                    else if (b.awoken)
                    {
                        if (b.enabled) Call(c, "OnDisable");
                        if (c is MonoBehaviour mb) StopCoroutines(mb, _ => true);
                    }
                }
                if (!nowActive) foreach (var r in x.components.OfType<Renderer>().ToArray()) Unsee(r);
            }
        }

        // ---- frame ----
        internal static void RunStarts()
        {
            var started = new List<Component>();
            foreach (var g in Live.ToArray())
                foreach (var c in g.components.ToArray())
                    if (c is Behaviour b && b.awoken && !b.started && b.enabled && !c.destroyed && !c.doomed && !g.doomed && g.activeInHierarchy)
                    {
                        b.started = true;
                        Call(c, "Start");
                        started.Add(c);
                    }
            // as in Unity (MonoBehaviour.Invoke): an Invoke of time 0 made before the first frame update runs before Update
            if (started.Count > 0) RunInvokes(inv => started.Contains(inv.owner));
        }

        // ---- rendering: nothing is drawn, so a renderer in the scene, active and enabled counts as seen by the camera
        static readonly HashSet<Renderer> seen = new HashSet<Renderer>();
        internal static bool Seen(Renderer r) => seen.Contains(r);

        // as the camera's culling after LateUpdate: OnBecameVisible to the scripts of an object whose renderer has come into
        // sight (once its scripts have started), OnBecameInvisible when the renderer was disabled
        internal static void RunVisibility()
        {
            seen.RemoveWhere(r => r.destroyed || r.go.doomed);
            foreach (var g in Live.ToArray())
                foreach (var c in g.components.ToArray())
                {
                    if (!(c is Renderer r) || r.destroyed || r.doomed || g.doomed) continue;
                    if (!r.enabled || !g.activeInHierarchy) { Unsee(r); continue; }
                    if (seen.Contains(r) || g.components.Any(x => x is Behaviour b && b.enabled && !b.started)) continue;
                    seen.Add(r);
                    foreach (var s in g.components.ToArray()) Call(s, "OnBecameVisible");
                }
        }

        // at once when its object goes inactive, so that it is seen again at the next frame's end
        static void Unsee(Renderer r)
        {
            if (seen.Remove(r)) foreach (var s in r.go.components.ToArray()) Call(s, "OnBecameInvisible");
        }

        internal static void Broadcast(string message)
        {
            foreach (var g in Live.ToArray())
                foreach (var c in g.components.ToArray())
                    if (c is Behaviour b && b.started && b.enabled && !c.destroyed && !c.doomed && !g.doomed && g.activeInHierarchy) Call(c, message);
        }

        internal static void RunInvokes(Func<(MonoBehaviour owner, string method, float at, float repeat), bool> only = null)
        {
            foreach (var inv in invokes.ToArray())
            {
                if (!invokes.Contains(inv) || inv.at > Time.time || (only != null && !only(inv))) continue;
                invokes.Remove(inv);
                if (inv.owner.destroyed) continue;
                if (inv.repeat >= 0) invokes.Add((inv.owner, inv.method, inv.at + Math.Max(inv.repeat, 0.0001f), inv.repeat));
                var m = FindMethod(inv.owner.GetType(), inv.method);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called."); continue; }
                try { m.Invoke(inv.owner, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) => invokes.Add((owner, method, Time.time + time, repeat));
        internal static void CancelInvoke(MonoBehaviour owner, string method) => invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method) => invokes.Any(i => i.owner == (object)owner && (method == null || i.method == method));

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName = null)
        {
            var c = new Coroutine(owner, routine, methodName);
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return c;
            }
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.Where(c => c.Owner == (object)owner && which(c)).ToArray()) { c.Done = true; coroutines.Remove(c); }
        }

        static void Step(Coroutine c)
        {
            while (!c.Done)
            {
                var top = c.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (!moved)
                {
                    c.Stack.Pop();
                    if (c.Stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.Stack.Push(nested); continue; }
                c.Wait = y;
                c.WaitStart = Time.time;
                c.WaitStartReal = Time.realtimeSinceStartup;
                c.WaitFrame = Time.frameCount;
                return;
            }
        }

        static void Finish(Coroutine c) { c.Done = true; coroutines.Remove(c); }

        internal enum Phase { Fixed, Update, EndOfFrame }

        internal static void RunCoroutines(Phase phase)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.Done || !coroutines.Contains(c)) continue;
                if (c.Owner.destroyed) { Finish(c); continue; }
                if (Ready(c, phase)) { c.Wait = null; Step(c); }
            }
        }

        static bool Ready(Coroutine c, Phase phase)
        {
            switch (c.Wait)
            {
                case WaitForFixedUpdate _: return phase == Phase.Fixed;
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                case WaitForSeconds w: return phase == Phase.Update && Time.time - c.WaitStart >= w.seconds;
                case WaitForSecondsRealtime w: return phase == Phase.Update && Time.realtimeSinceStartup - c.WaitStartReal >= w.waitTime;
                case CustomYieldInstruction w: return phase == Phase.Update && !w.keepWaiting;
                case Coroutine other: return phase == Phase.Update && other.Done;
                case AsyncOperation op: return phase == Phase.Update && op.isDone;
                default: return phase == Phase.Update && Time.frameCount > c.WaitFrame;
            }
        }

        // ---- destroy ----
        internal static void Destroy(Object obj, float t)
        {
            if (obj is null) return;
            if (t <= 0f) obj.doomed = true;
            toDestroy.Add((obj, Time.time + t));
        }

        internal static void RunDestroys(bool all)
        {
            foreach (var d in toDestroy.ToArray())
                if (all || d.at <= Time.time) { toDestroy.Remove(d); DestroyNow(d.obj); }
        }

        /// <summary>
        /// Destroying a Transform here destroys its whole GameObject. Unity refuses to destroy a
        /// Transform and logs an error instead.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject g)
            {
                foreach (var child in g.transform.children.ToArray()) DestroyNow(child.gameObject);
                bool active = g.activeInHierarchy;
                foreach (var c in g.components.ToArray()) Dispose(c, active);
                g.transform.parent?.children.Remove(g.transform);
                g.destroyed = true;
                Live.Remove(g);
                Kept.Remove(g);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c) { Dispose(c, c.go.activeInHierarchy); c.go.components.Remove(c); }
            else obj.destroyed = true;
        }

        static void Dispose(Component c, bool active)
        {
            if (c is Behaviour b && b.awoken)
            {
                if (active && b.enabled) Call(c, "OnDisable");
                Call(c, "OnDestroy");
            }
            if (c is MonoBehaviour mb) { StopCoroutines(mb, _ => true); CancelInvoke(mb, null); }
            c.destroyed = true;
        }

        internal static void KeepOnLoad(Object target)
        {
            var g = target is Component c ? c.gameObject : target as GameObject;
            if (g == null) return;
            g = g.transform.root.gameObject;
            Kept.Add(g);
            foreach (var x in Tree(g)) x.sceneOwn = SceneManagement.SceneManager.DontDestroyScene;
        }

        // ---- find ----
        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var g in Live.ToArray())
            {
                if (!includeInactive && !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.components.ToArray()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var path = name.TrimStart('/');
                int i = path.IndexOf('/');
                foreach (var g in Live.Where(g => g.transform.parent == null && g.name == path.Substring(0, i)))
                {
                    var t = g.transform.Find(path.Substring(i + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Live.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, bool worldStays, (Vector3, Quaternion)? place)
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original is Component oc ? oc.gameObject : original as GameObject;
            if (source == null) return (Object)CopyObject(original, new Dictionary<object, object>());
            var map = new Dictionary<object, object>();
            GameObject copy = null;
            RunDeferred(() =>
            {
                copy = CopyTree(source, map);
                copy.name = source.name + "(Clone)";
                foreach (var pair in map.ToArray()) if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
                if (parent != null) copy.transform.SetParent(parent, worldStays);
                if (place.HasValue) { copy.transform.position = place.Value.Item1; copy.transform.rotation = place.Value.Item2; }
                else if (parent == null) { copy.transform.position = source.transform.position; copy.transform.rotation = source.transform.rotation; }
                foreach (var g in Tree(copy)) foreach (var c in g.components) if (!(c is Transform)) deferred.Add(c);
            });
            return original is Component ? (Object)map[original] : copy;
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var g = new GameObject(source.name, source.transform is RectTransform) { tag = source.tag, layer = source.layer };
            g.activeOwn = source.activeOwn;
            map[source] = g;
            map[source.transform] = g.transform;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                Attach(g, n);
                map[c] = n;
            }
            foreach (var child in source.transform.children) CopyTree(child.gameObject, map).transform.SetParent(g.transform, false);
            return g;
        }

        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            bool engineType = from.GetType().Assembly == typeof(Engine).Assembly;
            for (var t = from.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && !engineType) continue;
                    if (!engineType && (!Serialized(f) || !UnitySerializable(f.FieldType))) continue;
                    if (t == typeof(Transform) && f.Name == "parentOwn") continue;   // CopyTree made the hierarchy: the clone's root has no parent, as in Unity
                    f.SetValue(to, CopyValue(f.GetValue(from), map, engineType));
                }
            if (from is Behaviour fb) ((Behaviour)to).enabled = fb.enabled;
        }

        internal static bool Serialized(FieldInfo f) =>
            !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsStatic;

        static bool UnitySerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && UnitySerializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && UnitySerializable(t.GetGenericArguments()[0]);
            if (t.Assembly == typeof(Engine).Assembly) return t.IsValueType || typeof(Events.UnityEventBase).IsAssignableFrom(t);   // UnityEvent is [Serializable]
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && t.Namespace?.StartsWith("System") != true;
        }

        static object CopyValue(object v, Dictionary<object, object> map, bool shallow)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Events.UnityEventBase) return Activator.CreateInstance(v.GetType());   // listeners added at run time are not copied
            if (shallow && !(v is IList) || v.GetType().IsValueType) return v;
            return CopyObject(v, map);
        }

        static object CopyObject(object v, Dictionary<object, object> map)
        {
            var type = v.GetType();
            if (v is Array a)
            {
                var copy = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, false), i);
                return copy;
            }
            if (v is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var x in list) copy.Add(CopyValue(x, map, false));
                return copy;
            }
            if (!type.IsSerializable && !(v is Object)) return v;
            var n = Activator.CreateInstance(type, true);
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                f.SetValue(n, CopyValue(f.GetValue(v), map, false));
            return n;
        }

        internal static void MakeAsset(GameObject g)
        {
            foreach (var x in Tree(g)) Live.Remove(x);
            g.activeOwn = true;
        }

        internal static void Reset()
        {
            foreach (var g in Live.ToArray()) if (g.transform.parent == null) DestroyNow(g);
            Live.Clear(); Kept.Clear(); seen.Clear(); coroutines.Clear(); invokes.Clear(); toDestroy.Clear();
        }
    }
}
