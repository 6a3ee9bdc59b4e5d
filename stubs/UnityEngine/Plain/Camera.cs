// Stand-in of UnityEngine.Camera, Light, QualitySettings, RenderSettings and the enums ShadowQuality, ShadowResolution,
// DepthTextureMode and RenderingPath. They keep what is set on them and return it when read; nothing is rendered or lit.
// A camera projects points as a pin-hole camera at its transform would.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Maps points between world, viewport and screen space from the camera's transform, field of
    /// view or orthographic size, and its target's pixel size; unlike Unity, a set aspect stays
    /// until set again, as there is no ResetAspect, and QualitySettings has no quality levels to
    /// switch.
    /// </summary>
    [Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }

    public sealed class Camera : Behaviour
    {
        // the first enabled camera tagged "MainCamera"
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        float? ownAspect;
        Shader replacementShader;
        string replacementTag;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public bool allowMSAA { get; set; } = true;

        int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public int pixelWidth => (int)(TargetWidth * rect.width);
        public int pixelHeight => (int)(TargetHeight * rect.height);
        public Rect pixelRect => new Rect(rect.x * TargetWidth, rect.y * TargetHeight, pixelWidth, pixelHeight);
        public float aspect { get => ownAspect ?? (pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight); set => ownAspect = value; }

        public void SetReplacementShader(Shader shader, string replacementTag) { replacementShader = shader; this.replacementTag = replacementTag; }
        // nothing is drawn
        public void Render() { }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfY = HalfHeight(local.z), halfX = halfY * aspect;
            return new Vector3(halfX == 0 ? 0.5f : 0.5f + local.x / (2f * halfX), halfY == 0 ? 0.5f : 0.5f + local.y / (2f * halfY), local.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(pixelRect.x + v.x * pixelWidth, pixelRect.y + v.y * pixelHeight, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float vx = pixelWidth == 0 ? 0.5f : (position.x - pixelRect.x) / pixelWidth, vy = pixelHeight == 0 ? 0.5f : (position.y - pixelRect.y) / pixelHeight;
            float halfY = HalfHeight(position.z), halfX = halfY * aspect;
            return transform.position + transform.rotation * new Vector3((vx - 0.5f) * 2f * halfX, (vy - 0.5f) * 2f * halfY, position.z);
        }
        // from the near plane, away from the camera through the screen point
        public Ray ScreenPointToRay(Vector3 position)
        {
            var near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(near, orthographic ? transform.forward : near - transform.position) { throughPointer = position == Input.mousePosition };
        }

        // half the height of the view at a distance along the view axis (signed, so that points behind the camera mirror, as in Unity)
        float HalfHeight(float distance) => orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
    }

    /// <summary>
    /// Keeps only colour and intensity; unlike Unity's Light, it has no type, range or shadows to
    /// set.
    /// </summary>
    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public enum ShadowQuality { Disable, HardOnly, All }
    public enum ShadowResolution { Low, Medium, High, VeryHigh }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Color fogColor { get; set; } = Color.grey;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }
}
