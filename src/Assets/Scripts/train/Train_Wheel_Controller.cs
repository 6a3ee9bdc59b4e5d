/*
 * Measures how far a reference grandchild moved along this object's forward axis since the
 * previous frame, signs it by tc.reversed_int, and publishes it as shift for the wheels.
 */
using UnityEngine;

public class Train_Wheel_Controller : MonoBehaviour
{
    
    Transform ref_obj;
    TrainCollisionMain tc;
    public float shift;
    Vector3 last_pos;
    
    void Awake()
    {
        tc = GetComponent<TrainCollisionMain>();
        ref_obj = transform.GetChild(0).transform.GetChild(0).transform;
        last_pos = transform.position;
    }

    void Update()
    {
        shift = Vector3.Dot(ref_obj.transform.position - last_pos, transform.forward) * tc.reversed_int;
        // Stored after use, so shift is the displacement over one frame.
        last_pos = ref_obj.transform.position;
    }
}
