// Stand-in of UnityEngine.Camera, Light, QualitySettings, RenderSettings and their enums
// (ShadowQuality, ShadowResolution, DepthTextureMode, RenderingPath, CameraClearFlags, LightType, LightShadows, FogMode).
// They keep what is set on them and return it when read; nothing is rendered or lit.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    [Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }

    public sealed class Camera : Behaviour
    {
        // Camera.main: the first enabled camera tagged "MainCamera"
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public static Camera current => null;
        public static Camera[] allCameras => Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();

        float? ownAspect;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public bool allowMSAA { get; set; } = true;
        public bool allowHDR { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;
        public float[] layerCullDistances { get; set; } = new float[32];
        public bool layerCullSpherical { get; set; }

        public int pixelWidth => (int)((targetTexture != null ? targetTexture.width : Screen.width) * rect.width);
        public int pixelHeight => (int)((targetTexture != null ? targetTexture.height : Screen.height) * rect.height);
        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight);
        public float aspect { get => ownAspect ?? (pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight); set => ownAspect = value; }
        public void ResetAspect() => ownAspect = null;

        Shader replacement; string replacementTag;
        public void SetReplacementShader(Shader shader, string replacementTag) { replacement = shader; this.replacementTag = replacementTag; }
        public void ResetReplacementShader() { replacement = null; replacementTag = null; }
        // nothing is drawn
        public void Render() { }

        public Vector3 WorldToScreenPoint(Vector3 position) => Project(position, true);
        public Vector3 WorldToViewportPoint(Vector3 position) => Project(position, false);
        public Vector3 ScreenToWorldPoint(Vector3 position) => Unproject(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        public Vector3 ViewportToWorldPoint(Vector3 position) => Unproject(position);
        public Ray ScreenPointToRay(Vector3 position)
        {
            var far = ScreenToWorldPoint(new Vector3(position.x, position.y, orthographic ? nearClipPlane : 1f));
            var near = orthographic ? ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)) : transform.position;
            var dir = orthographic ? transform.forward : far - near;
            return new Ray(orthographic ? far : transform.position, dir);
        }

        // a pin-hole camera at the transform, looking along its forward axis
        Vector3 Project(Vector3 world, bool pixels)
        {
            var local = transform.InverseTransformPoint(world);
            Vector2 half = HalfExtent(local.z);
            float vx = half.x == 0 ? 0.5f : 0.5f + local.x / (2f * half.x);
            float vy = half.y == 0 ? 0.5f : 0.5f + local.y / (2f * half.y);
            return pixels ? new Vector3(vx * pixelWidth, vy * pixelHeight, local.z) : new Vector3(vx, vy, local.z);
        }

        Vector3 Unproject(Vector3 viewport)
        {
            Vector2 half = HalfExtent(viewport.z);
            return transform.TransformPoint(new Vector3((viewport.x - 0.5f) * 2f * half.x, (viewport.y - 0.5f) * 2f * half.y, viewport.z));
        }

        Vector2 HalfExtent(float distance)
        {
            float h = orthographic ? orthographicSize : Mathf.Abs(distance) * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }
    }

    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }
    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public float bounceIntensity { get; set; } = 1f;
        public LightRenderMode renderMode { get; set; }
        public int cullingMask { get; set; } = -1;
    }

    public enum ShadowQuality { Disable, HardOnly, All }
    public enum ShadowResolution { Low, Medium, High, VeryHigh }
    public enum ShadowProjection { CloseFit, StableFit }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
        public static float shadowDistance { get; set; } = 150f;
        public static int shadowCascades { get; set; } = 4;
        public static int vSyncCount { get; set; } = 1;
        public static float lodBias { get; set; } = 1f;
        public static int pixelLightCount { get; set; } = 4;
        public static int masterTextureLimit { get; set; }
        static int level = 5;
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => level = index;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
    }

    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Color ambientSkyColor { get => ambientLight; set => ambientLight = value; }
        public static Rendering.AmbientMode ambientMode { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.grey;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
        public static float reflectionIntensity { get; set; } = 1f;
    }
}
