/*
 * Makes the attached Image a square. Its side is twice the canvas's larger pixel dimension divided
 * by the scale factor, in canvas units.
 */
using UnityEngine;
using UnityEngine.UI;

public class FocusImageSize : MonoBehaviour {
    private void Start()
    {
        float size = Mathf.Max(GameObject.Find("Canvas").GetComponent<Canvas>().pixelRect.width, GameObject.Find("Canvas").GetComponent<Canvas>().pixelRect.height) / GameObject.Find("Canvas").GetComponent<Canvas>().scaleFactor*2;
        GetComponent<Image>().rectTransform.sizeDelta = new Vector2(size, size);
    }
}
