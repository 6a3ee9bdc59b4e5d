 /*
  * Sets the BoxCollider's x and y to the canvas pixel size divided by its scale factor, giving the
  * canvas size in canvas units; z is kept.
  */
 using UnityEngine;

public class SetInterfaceBoxCollider : MonoBehaviour
{
	void Start()
	{
        Vector3 curSize = GetComponent<BoxCollider>().size;
		curSize.x = GameObject.Find("Canvas").GetComponent<Canvas>().pixelRect.width / GameObject.Find("Canvas").GetComponent<Canvas>().scaleFactor;
		curSize.y = GameObject.Find("Canvas").GetComponent<Canvas>().pixelRect.height / GameObject.Find("Canvas").GetComponent<Canvas>().scaleFactor;
		GetComponent<BoxCollider>().size = curSize;
	}
}
