// Stand-in of TextMeshPro (namespace TMPro): TMP_Text with its UI form TextMeshProUGUI and its world form TextMeshPro. Nothing is drawn.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        string textOwn = "";

        public virtual string text { get => textOwn; set => textOwn = value ?? ""; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
