// Stand-in of Unity's physics: Rigidbody, Collider, BoxCollider, SphereCollider, Collision, ContactPoint, RaycastHit,
// Physics and LayerMask. They keep what is set on them and return it when read; nothing is simulated: bodies don't
// move by themselves, and no collision or trigger message is sent unless the host sends it (Host.Touch, Host.Trigger). A
// cast hits nothing, except a ray that a camera casts through the pointer: it hits what the host says lies under the pointer.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        // with no physics step between, the body's pose is its transform's
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public LayerMask excludeLayers { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    // made by the physics step only, which never runs here
    public class Collision
    {
        internal Collision() { }
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider?.gameObject;
        public Transform transform => collider?.transform;
        public Vector3 impulse { get; internal set; }
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Rigidbody rigidbody => collider?.attachedRigidbody;
        public Transform transform => collider?.transform;
    }

    public struct LayerMask
    {
        // the built-in layers of a Unity project; a user layer is given the next free number the first time it is named
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        int mask;
        public int value { get => mask; set => mask = value; }
        public static implicit operator int(LayerMask mask) => mask.mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { mask = intVal };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int i = names.IndexOf(layerName);
            if (i >= 0) return i;
            if (names.Count >= 32) return -1;
            names.Add(layerName);
            return names.Count - 1;
        }
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }

    public static class Physics
    {
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        public static void IgnoreCollision(Collider collider1, Collider collider2) { ignored.Add((collider1, collider2)); ignored.Add((collider2, collider1)); }

        // what lies under the pointer, the nearest first (Host.Tap)
        internal static readonly List<GameObject> underPointer = new List<GameObject>();

        // there is no physics scene: only a ray through the pointer hits, the first object under it whose layer the mask takes
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity, ~(1 << 2));
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, ~(1 << 2));
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            var collider = !ray.throughPointer ? null : underPointer.Select(g => g != null && g.activeInHierarchy && (layerMask & 1 << g.layer) != 0 ? g.GetComponent<Collider>() : null)
                .FirstOrDefault(c => c != null && c.enabled);
            if (collider == null) return false;
            // the hit lies on the ray as far out as the collider: it follows the pointer (controls.Update's drags)
            float distance = Vector3.Distance(ray.origin, collider.transform.position);
            hitInfo = new RaycastHit { collider = collider, point = ray.origin + ray.direction * distance, distance = distance };
            return true;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = default; return false; }
    }
}
