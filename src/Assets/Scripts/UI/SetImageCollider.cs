/*
 * Resizes the attached BoxCollider to the Image's rect size and moves its centre by half that
 * size, with z at -5. It runs once through Invoke rather than directly in Start, then disables
 * this component.
 */
using UnityEngine;
using UnityEngine.UI; 
 
// The very simple script that resized Box Collider according to Image's size
public class SetImageCollider : MonoBehaviour 
{
    void Start()
    {
        Invoke("set_size", 0.0f);
    }

    void set_size()
    {
        Vector3 curSize = GetComponent<BoxCollider>().size;
        curSize.x = GetComponent<Image>().rectTransform.rect.width;
        curSize.y = GetComponent<Image>().rectTransform.rect.height;
        GetComponent<BoxCollider>().size = curSize;
        curSize.x /= 2;
        curSize.y /= 2;
        curSize.z = -5;
        GetComponent<BoxCollider>().center = curSize;
        enabled = false;
    }
}
