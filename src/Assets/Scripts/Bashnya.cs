/*
 * Turns this object each physics step to face a point offset from LookTo. In repair mode the
 * sideways offset comes from the first TrainCollisionMain's repair state. The rotation is
 * recomputed only when the target or offset changed and none of the watched TrainCollisionMain
 * objects reports a collision, so the object holds still while any of them collides.
 */
using UnityEngine;

public class Bashnya : MonoBehaviour
{
    public Transform LookTo;
    public Vector3 LookTo_shift;

    public bool repair_train = true;


    Vector3 last_pos;
    Vector3 LookTo_shift_last;

    public TrainCollisionMain[] tc_to_check;

    bool collision_check = false;

    public void ForceSetRotation()
    {
        transform.localRotation = Quaternion.identity;
    }

    void FixedUpdate()
    {
        if (repair_train)
        {
            if (tc_to_check[0].repair_type == 0)//RepairDepo
            {
                // For example, repair_mode 2 with sign -1 gives an offset of -6 on the target's
                // local x axis.
                LookTo_shift.x =  tc_to_check[0].repair_mode * 3 * tc_to_check[0].repair_mode_sign;
            }
            else
            { //RepairCarsDepo
                LookTo_shift.x = tc_to_check[0].repair_mode * .4f * tc_to_check[0].repair_mode_sign;
            }
        }

             

        // last_pos and LookTo_shift_last update only on a successful turn, so a turn blocked by a
        // collision is retried on later steps.
        if (last_pos != LookTo.position || LookTo_shift_last != LookTo_shift)
        {

            collision_check = false;
            for (int i = 0; i < tc_to_check.Length; i++)
            {
                if (tc_to_check[i].collided)
                {
                    collision_check = true;
                    break;
                }
            }

            if (!collision_check)
            {
                last_pos = LookTo.position;
                LookTo_shift_last = LookTo_shift;
                // The direction runs from the target to this object, so the forward axis points
                // away from the target point.
                transform.rotation = Quaternion.LookRotation(transform.position - LookTo.TransformPoint(LookTo_shift));
            }
        }
    }
}
