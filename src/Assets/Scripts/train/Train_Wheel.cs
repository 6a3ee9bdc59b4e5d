/*
 * Spins the wheel about its local x axis by the distance that the parent Train_Wheel_Controller
 * reports each frame.
 */
using UnityEngine;

public class Train_Wheel : MonoBehaviour
{
    public float diameter = 1.8547f;

    Train_Wheel_Controller twc;
    Transform control_object;

    float len;
    
    void Start()
    {
        twc = GetComponentInParent<Train_Wheel_Controller>();
        control_object = transform.parent.transform.parent.transform;

        len = diameter * Mathf.PI;
    }

    void Update()
    {
        // Degrees = distance / circumference * 360. With the default diameter the circumference is
        // about 5.83, so a shift of 0.5 turns the wheel about 30.9 degrees.
        transform.Rotate(Vector3.right, twc.shift / len * 360);
    }
}
