/*
 * Turns this object to face the main camera each frame while its renderer, found on the object
 * itself or on a child, is visible to any camera.
 */
using UnityEngine;

public class LookToCamera : MonoBehaviour {

    private Renderer rend;
    private Transform mainCamera;

    void Awake () {
        mainCamera = GameObject.Find("Main Camera").transform;     
        rend = GetComponent<Renderer>();
        if (!rend)
        {
            rend = GetComponentInChildren<Renderer>();
        }
    }
	
	void Update () {
        if(rend.isVisible)
        transform.LookAt(mainCamera.position, mainCamera.up);
    }


}
