/*
 * Makes this object follow position_obj every frame while its children are shifted once to suit
 * that anchor.
 */
using UnityEngine;

public class Train_Link_Position : MonoBehaviour
{

    public Transform position_obj;
    
    void Awake()
    {
        // Each child is offset by position_obj's local position before the parent is moved onto
        // it.
        for (int i = 0; i < transform.childCount; i++)
            transform.GetChild(i).GetComponent<Transform>().localPosition -= position_obj.localPosition;

        transform.position = position_obj.position;
    }

    void Update()
    {
        transform.position = position_obj.position;
    }
}
