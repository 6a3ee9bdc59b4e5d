/*
 * Points this lever at lookAt_obj, or directly away from it, each LateUpdate, using the up axis of
 * an ancestor named "parent".
 */
using UnityEngine;

public class Train_Richag_LookAt : MonoBehaviour
{
    public Transform lookAt_obj;
    public bool invert_lookat = true;

    public Transform parent;

    void Start()
    {
        // Searches up to three levels for an ancestor named "parent". If none matches, the
        // third-level ancestor is used anyway.
        parent = transform.parent;
        if (parent.name != "parent")
        {
            parent = transform.parent.transform.parent;
            if (parent.name != "parent")
            {
                parent = transform.parent.transform.parent.transform.parent;
            }
        }
    }

    void LateUpdate()
    {
        if (invert_lookat)
        {
            // Reflecting the target through this position (2p - t) makes the forward axis point
            // away from it.
            transform.LookAt(2 * transform.position - lookAt_obj.position, parent.up);
        }
        else
        {
            transform.LookAt(lookAt_obj.position, parent.up);
        }
    }
}
