// Stand-in of Unity's rendering types: Renderer, MeshRenderer, MeshFilter, Mesh, Material, MaterialPropertyBlock, Shader,
// Texture, Texture2D, RenderTexture, Sprite, SpriteRenderer, LineRenderer, Graphics, GL, UnityEngine.Rendering.ShadowCastingMode
// and UnityEngine.Experimental.Rendering.GraphicsFormat.
// They keep what is set on them and return it when read; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Keeps rendering state in plain fields and dictionaries. Materials and meshes carry an owner:
    /// when a renderer reads material(s), or a filter reads mesh, any shared one it doesn't own is
    /// swapped for a copy marked as its own, so later reads return that copy. Material and
    /// MaterialPropertyBlock store every property by name, and an int id is turned back into its
    /// name through Props, which numbers names from 0 in the order they are first seen.
    /// Renderer.bounds takes the local box of its MeshFilter's mesh vertices and returns the box
    /// around that box's eight corners moved to world space.
    /// </summary>
    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        MaterialPropertyBlock block;
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        // nothing is drawn: seen while in the scene, active and enabled (from the frame that sent OnBecameVisible)
        public bool isVisible => Engine.Seen(this);

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { var m = mats.Length == 0 ? new Material[1] : (Material[])mats.Clone(); m[0] = value; mats = m; }
        }
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = (Material[])value.Clone(); }
        // as in Unity, reading material(s) gives this renderer its own copies of the shared materials
        public Material material
        {
            get { Own(); return sharedMaterial; }
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get { Own(); return sharedMaterials; }
            set => sharedMaterials = value;
        }
        void Own()
        {
            if (mats.All(m => m == null || m.owner == this)) return;
            mats = mats.Select(m => m == null || m.owner == this ? m : new Material(m) { name = m.name + " (Instance)", owner = this }).ToArray();
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties?.Copy();
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(block);

        // the world box of the mesh on the same object (MeshFilter), or an empty box at the object
        public Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null || mesh.vertexCount == 0) return new Bounds(transform.position, Vector3.zero);
                var local = mesh.bounds;
                Vector3 min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
                for (int i = 0; i < 8; i++)
                {
                    var corner = local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    var w = transform.TransformPoint(corner);
                    min = Mesh.Min(min, w); max = Mesh.Max(max, w);
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        Mesh shared;
        public Mesh sharedMesh { get => shared; set => shared = value; }
        // as in Unity, reading mesh gives this filter its own copy of the shared mesh
        public Mesh mesh
        {
            get
            {
                if (shared == null || shared.owner != this) shared = shared == null ? new Mesh { owner = this } : shared.Copy(this);
                return shared;
            }
            set => shared = value;
        }
    }

    public sealed class Mesh : Object
    {
        internal MeshFilter owner;
        Vector3[] verts = new Vector3[0];
        Color[] cols = new Color[0];
        public Mesh() { }
        internal Mesh Copy(MeshFilter newOwner) => new Mesh { name = name + " Instance", owner = newOwner, verts = (Vector3[])verts.Clone(), cols = (Color[])cols.Clone() };
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
        public int vertexCount => verts.Length;
        public Color[] colors { get => (Color[])cols.Clone(); set => cols = (Color[])value.Clone(); }
        public void SetColors(Color[] inColors) => colors = inColors;
        internal static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        internal static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        public Bounds bounds
        {
            get
            {
                if (verts.Length == 0) return default;
                Vector3 min = verts[0], max = verts[0];
                foreach (var v in verts) { min = Min(min, v); max = Max(max, v); }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        internal static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
        internal Shader() { }
        // a shader of any name is there, as in a player that includes them all
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out var s)) found[name] = s = new Shader { name = name };
            return s;
        }
        public static int PropertyToID(string name) => Props.Id(name);
        public static void SetGlobalTexture(string name, Texture value) => globals[name] = value;
    }

    // shader property names and their ids, shared by Shader, Material and MaterialPropertyBlock
    internal static class Props
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly List<string> names = new List<string>();
        internal static int Id(string name)
        {
            if (!ids.TryGetValue(name, out var id)) { id = names.Count; names.Add(name); ids[name] = id; }
            return id;
        }
        internal static string Name(int id) => id >= 0 && id < names.Count ? names[id] : "";
        internal static T Get<T>(Dictionary<string, object> values, string name) => values.TryGetValue(name, out var v) && v is T t ? t : default;
    }

    public class Material : Object
    {
        internal Renderer owner;
        /// <summary>
        /// A property never set reads as the default of its type (0, or a zero color or vector),
        /// not as the shader's own default as in Unity, because shaders here declare none. Only
        /// texture scale falls back to one.
        /// </summary>
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        readonly HashSet<string> disabledPasses = new HashSet<string>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;

        internal Material() { }
        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; renderQueue = source.renderQueue;
            values = new Dictionary<string, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
            disabledPasses = new HashSet<string>(source.disabledPasses);
        }

        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        public void SetColor(string name, Color value) => values[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(Props.Name(nameID), value);
        public Color GetColor(string name) => Props.Get<Color>(values, name);
        public Color GetColor(int nameID) => GetColor(Props.Name(nameID));
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Props.Name(nameID), value);
        public float GetFloat(string name) => Props.Get<float>(values, name);
        public float GetFloat(int nameID) => GetFloat(Props.Name(nameID));
        public void SetVector(string name, Vector4 value) => values[name] = value;
        public void SetVector(int nameID, Vector4 value) => SetVector(Props.Name(nameID), value);
        public Vector4 GetVector(string name) => Props.Get<Vector4>(values, name);
        public Vector4 GetVector(int nameID) => GetVector(Props.Name(nameID));
        public void SetTexture(string name, Texture value) => values[name] = value;
        public Texture GetTexture(string name) => Props.Get<Texture>(values, name);
        public void SetTextureOffset(string name, Vector2 value) => values[name + "_ST.offset"] = value;
        public Vector2 GetTextureOffset(string name) => Props.Get<Vector2>(values, name + "_ST.offset");
        public void SetTextureScale(string name, Vector2 value) => values[name + "_ST.scale"] = value;
        public Vector2 GetTextureScale(string name) => values.TryGetValue(name + "_ST.scale", out var v) ? (Vector2)v : Vector2.one;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public void SetShaderPassEnabled(string passName, bool enabled) { if (enabled) disabledPasses.Remove(passName); else disabledPasses.Add(passName); }
        public bool GetShaderPassEnabled(string passName) => !disabledPasses.Contains(passName);
    }

    public sealed class MaterialPropertyBlock
    {
        Dictionary<string, object> values = new Dictionary<string, object>();
        internal MaterialPropertyBlock Copy() => new MaterialPropertyBlock { values = new Dictionary<string, object>(values) };
        internal void CopyFrom(MaterialPropertyBlock other) => values = other == null ? new Dictionary<string, object>() : new Dictionary<string, object>(other.values);
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(Props.Name(nameID), value);
        public Color GetColor(string name) => Props.Get<Color>(values, name);
        public bool HasColor(string name) => values.TryGetValue(name, out var v) && v is Color;
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetTexture(string name, Texture value) => values[name] = value;
        public void SetTexture(int nameID, Texture value) => SetTexture(Props.Name(nameID), value);
    }

    public class Texture : Object
    {
        internal Texture() { }
        public int width { get; set; }
        public int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        internal Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        // nothing is rendered, so what is read from the screen or a render texture is blank
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public int depth { get; set; }
        public Experimental.Rendering.GraphicsFormat depthStencilFormat { get; set; }
        public int antiAliasing { get; set; } = 1;
        // there is no video memory to take or give back
        public bool Create() => true;
        public void Release() { }
    }

    public sealed class Sprite : Object
    {
        internal Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class LineRenderer : Renderer
    {
        // the array is replaced on every change, never changed in place, because Instantiate copies the field as it is
        Vector3[] points = new Vector3[0];
        public int positionCount { get => points.Length; set { var p = (Vector3[])points.Clone(); Array.Resize(ref p, Math.Max(0, value)); points = p; } }
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public void SetPosition(int index, Vector3 position) { var p = (Vector3[])points.Clone(); p[index] = position; points = p; }
                public void SetPositions(Vector3[] positions)
        {
            var p = new Vector3[points.Length];
            Array.Copy(positions, p, Math.Min(positions.Length, p.Length));
            points = p;
        }
    }

    public static class Graphics
    {
        // nothing is drawn: the destination keeps what it had
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, D16_UNorm = 90 }
}
