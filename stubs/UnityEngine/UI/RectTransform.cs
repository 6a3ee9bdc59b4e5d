// Stand-in of UnityEngine.RectTransform (a Transform with a rectangle placed by anchors, pivot and size) and RectTransformUtility.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        Vector2 anchorMinOwn = new Vector2(0.5f, 0.5f);
        Vector2 anchorMaxOwn = new Vector2(0.5f, 0.5f);
        Vector2 pivotOwn = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        // anchoredPosition is kept, as in Unity, when anchors or pivot change.
        public Vector2 anchorMin { get => anchorMinOwn; set { var p = anchoredPosition; anchorMinOwn = value; anchoredPosition = p; } }
        public Vector2 anchorMax { get => anchorMaxOwn; set { var p = anchoredPosition; anchorMaxOwn = value; anchoredPosition = p; } }
        public Vector2 pivot { get => pivotOwn; set { var p = anchoredPosition; pivotOwn = value; anchoredPosition = p; } }

        /// <summary>The rectangle in local space: the size comes from sizeDelta and the part of the parent's rectangle between the anchors.</summary>
        public Rect rect
        {
            get
            {
                Rect p = parent is RectTransform r ? r.rect : new Rect();
                float w = sizeDelta.x + p.width * (anchorMaxOwn.x - anchorMinOwn.x);
                float h = sizeDelta.y + p.height * (anchorMaxOwn.y - anchorMinOwn.y);
                return new Rect(-pivotOwn.x * w, -pivotOwn.y * h, w, h);
            }
        }

        // Point of the parent's rectangle (in the parent's local space) from which anchoredPosition counts.
        Vector2 AnchorReference()
        {
            Rect p = parent is RectTransform r ? r.rect : new Rect();
            return new Vector2(p.x + p.width * Mathf.Lerp(anchorMinOwn.x, anchorMaxOwn.x, pivotOwn.x),
                               p.y + p.height * Mathf.Lerp(anchorMinOwn.y, anchorMaxOwn.y, pivotOwn.y));
        }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference();
            set { var a = AnchorReference(); localPosition = new Vector3(value.x + a.x, value.y + a.y, localPosition.z); }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - new Vector2(sizeDelta.x * pivotOwn.x, sizeDelta.y * pivotOwn.y);
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += new Vector2(d.x * (1f - pivotOwn.x), d.y * (1f - pivotOwn.y));
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + new Vector2(sizeDelta.x * (1f - pivotOwn.x), sizeDelta.y * (1f - pivotOwn.y));
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += new Vector2(d.x * pivotOwn.x, d.y * pivotOwn.y);
            }
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }
}
