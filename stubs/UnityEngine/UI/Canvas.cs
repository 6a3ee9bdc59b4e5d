// Stand-in of UnityEngine.Canvas, CanvasGroup and CanvasRenderer, and of UnityEngine.UI.CanvasScaler. Nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
        /// <summary>The screen area the canvas covers (a screen-space canvas covers the whole screen).</summary>
        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    /// <summary>Holds the alpha that Graphic.CrossFadeAlpha fades over time.</summary>
    public sealed class CanvasRenderer : Component
    {
        float from = 1f, to = 1f, start, duration;
        bool unscaled;

        float Now => unscaled ? Time.unscaledTime : Time.time;

        public float GetAlpha() => duration <= 0f ? to : Mathf.Lerp(from, to, (Now - start) / duration);
        
        internal void FadeAlpha(float alpha, float seconds, bool ignoreTimeScale)
        {
            from = GetAlpha();
            to = alpha;
            unscaled = ignoreTimeScale;
            start = Now;
            duration = seconds;
        }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public float matchWidthOrHeight { get; set; }
    }
}
