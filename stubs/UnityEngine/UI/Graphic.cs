// Stand-in of UnityEngine.UI.Graphic, MaskableGraphic, Image and Text, and of UnityEngine.TextAnchor. They keep their values; nothing is drawn.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }

        /// <summary>A graphic lives on a RectTransform: a plain Transform is turned into one, as Unity's RequireComponent does.</summary>
        public RectTransform rectTransform => transform as RectTransform ?? gameObject.AddComponent<RectTransform>();

        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.FadeAlpha(alpha, duration, ignoreTimeScale);
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        float fillAmountOwn = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get => fillAmountOwn; set => fillAmountOwn = Mathf.Clamp01(value); }
    }

    public class Text : MaskableGraphic
    {
        string textOwn = "";

        public virtual string text { get => textOwn; set => textOwn = value ?? ""; }
        public int fontSize { get; set; } = 14;
        public float lineSpacing { get; set; } = 1f;

        // There are no font metrics: a character is taken as half the font size wide and a line as 1.15 font sizes high.
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (var line in textOwn.Split('\n')) longest = Math.Max(longest, line.Length);
                return longest * fontSize * 0.5f;
            }
        }

        public float preferredHeight => textOwn.Length == 0 ? 0f : textOwn.Split('\n').Length * fontSize * 1.15f * lineSpacing;
    }
}
