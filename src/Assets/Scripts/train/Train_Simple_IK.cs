/*
 * Solves a two-link joint. Pivots sit at this object and at position_2_obj, and the lengths from
 * each pivot to position_3_obj are measured once in Start. Each frame position_3_obj is placed
 * where both lengths hold, and then both arms are pointed at it. Start runs LateUpdate once before
 * reparenting the controlled objects, so they follow the solved arms.
 */
using UnityEngine;


public class Train_Simple_IK : MonoBehaviour
{
    public Transform position_2_obj;
    public Transform position_3_obj;

    float real_dist;
    float local_x, local_y;
    float len_1_3;
    float len_2_3;

    public Transform obj_to_control_1;
    public Transform obj_to_control_2;

    Vector3 real_dir;

    void Start()
    {
        len_1_3 = Vector3.Distance(transform.position, position_3_obj.position);
        len_2_3 = Vector3.Distance(position_2_obj.position, position_3_obj.position);

        LateUpdate();

        obj_to_control_1.SetParent(transform, true);
        obj_to_control_2.SetParent(position_2_obj.transform, true);
    }

    void LateUpdate()
    {

        real_dist = Vector3.Distance(transform.position, position_2_obj.position);

        // This is a circle intersection. local_y is the distance from position_2_obj toward this
        // object to the foot of the joint, and local_x is the perpendicular offset. Example:
        // len_2_3 = 3, len_1_3 = 4 and real_dist = 5 give local_y = 18/10 = 1.8 and local_x = 2.4.
        local_y = (len_2_3 * len_2_3 - len_1_3 * len_1_3 + real_dist * real_dist) / 2 / real_dist;
        // The result is real only while real_dist lies between |len_1_3 - len_2_3| and len_1_3 +
        // len_2_3.
        local_x = Mathf.Sqrt(len_2_3 * len_2_3 - local_y * local_y);

        real_dir = (transform.position - position_2_obj.position).normalized;

        // The perpendicular comes from crossing the joint's own right axis with the pivot
        // direction, so the side the joint bends toward follows position_3_obj's orientation.
        position_3_obj.position = position_2_obj.position + real_dir * local_y + Vector3.Cross(position_3_obj.right, real_dir) * local_x;
        
        

        transform.LookAt(position_3_obj.position, position_3_obj.forward);
        position_2_obj.transform.LookAt(position_3_obj.position, position_3_obj.forward);
    }
}
