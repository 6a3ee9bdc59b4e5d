/*
 * Swings a lever about its local x axis so it follows lookAt_obj's height above position_obj while
 * staying pinned to position_obj. Start finds the reference ancestor, turns the first child once
 * by the initial elevation angle and fixes the lever length. Update converts the measured height
 * into a pitch angle.
 */
using UnityEngine;

public class Train_Richag_LookAt_saveY : MonoBehaviour
{
    public Transform lookAt_obj;
    public Transform position_obj;

    private float height;
    private float hipotenuse;
    private float angle;

    public Transform parent;

    void Start()
    {
        
        parent = transform.parent;
        if (parent.name != "parent")
        {
            parent = transform.parent.transform.parent;
            if (parent.name != "parent")
            {
                parent = transform.parent.transform.parent.transform.parent;
            }
        }

        // The child is turned once by the starting angle between the target offset's up and
        // backward components, measured along the parent's axes.
        transform.GetChild(0).GetComponent<Transform>().RotateAround(transform.position, -transform.right, 
            Mathf.Rad2Deg *
            Mathf.Atan2(Vector3.Dot(lookAt_obj.position - position_obj.position, parent.up),
                        Vector3.Dot(lookAt_obj.position - position_obj.position, -parent.forward)));

        
        
        // Measured only once, so the lever length stays fixed afterwards.
        hipotenuse = Vector3.Distance(lookAt_obj.position, transform.position);

    }

    void Update()
    {
        
        height = Vector3.Dot(lookAt_obj.position - position_obj.position, parent.up);
        // Example: height 0.5 with hipotenuse 1 gives 30 degrees. Height must stay within
        // ±hipotenuse for Asin to return a number.
        angle = Mathf.Rad2Deg * Mathf.Asin(height / hipotenuse);
        transform.localRotation = Quaternion.Euler(angle, 0, 0);
        transform.position = position_obj.position;
    }

}
