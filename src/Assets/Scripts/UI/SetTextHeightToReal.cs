using UnityEngine;
using UnityEngine.UI; 
 
// The very simple script that sets the RectTransform's height to the Text's preferred height
public class SetTextHeightToReal : MonoBehaviour
{
    void Start()
    {
        RectTransform tempRect = GetComponent<RectTransform>();
        // This runs only at Start, so later text changes do not resize the rect.
        tempRect.sizeDelta = new Vector2(tempRect.sizeDelta.x, GetComponent<Text>().preferredHeight);
    }
}
