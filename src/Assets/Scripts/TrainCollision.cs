/*
 * Per-wagon collision handler that uses impact strength and angle to decide whether a wagon
 * derails or just reports a softer hit to its DummyTrain; the wagon's sibling index selects its
 * slot in the train's arrays.
 */
using UnityEngine;

public class TrainCollision : MonoBehaviour
{
    Rigidbody rb;
    DummyTrain dt;
    int index;
    float imp;

    float angle;

    Vector3 wagon_dir;

    float cur_imp;

    /// <summary>
    /// Impulse thresholds: side-on hits derail above 100, end-on hits above 1000.
    /// </summary>
    float low_imp = 100;
    float hi_imp = 1000;
    void Start()
    {
        rb = GetComponent<Rigidbody>();
        dt = GetComponentInParent<DummyTrain>();
        index = transform.GetSiblingIndex();
    }

    void LateUpdate()
    {
    }

    private void OnTriggerEnter(Collider other)
    {
    }


    void OnCollisionEnter(Collision col)
    {
        if (!dt.wagon_collided[index])
        {
            imp = col.impulse.magnitude;
            wagon_dir = dt.wagon_dir[index];
            // Folds the angle between contact normal and wagon direction into 0..90, where 0 is
            // end-on and 90 side-on. A 30° angle gives 90 − |30 − 90| = 30, which is above 20, so
            // the 100 threshold applies.
            angle = 90 - Mathf.Abs(Vector3.Angle(col.contacts[0].normal, wagon_dir) - 90);
            cur_imp = (angle > 20) ? low_imp : hi_imp;
            if (imp > cur_imp)
            {
                // Turning gravity on and setting both flags marks this wagon and the whole train
                // as crashed.
                rb.useGravity = true;
                dt.wagon_collided[index] = true;
                dt.train_collided = true;
            }
            else
            {

                if (!dt.wagon_collided[index])
                    dt.collision(index);
            }
        }
        else
        {
            // A crashed wagon moving faster than 5 units/s loses 3% of its velocity per contact
            // callback.
            if (rb.velocity.sqrMagnitude > 25)
            {
                rb.velocity *= 0.97f;
            }
        }
    }

    /// <summary>
    /// Repeats the same test for every physics step of continued contact, so a sustained push can
    /// still derail a wagon.
    /// </summary>
    void OnCollisionStay(Collision col)
    {
        if (!dt.wagon_collided[index])
        {
            imp = col.impulse.magnitude;
            wagon_dir = dt.wagon_dir[index];
            angle = 90 - Mathf.Abs(Vector3.Angle(col.contacts[0].normal, wagon_dir) - 90);
            cur_imp = (angle > 20) ? low_imp : hi_imp;
            if (imp > cur_imp)
            {
                rb.useGravity = true;
                dt.wagon_collided[index] = true;
                dt.train_collided = true;
            }
            else
            {

                if (!dt.wagon_collided[index])
                    dt.collision(index);
            }
        }
        else
        {
            if (rb.velocity.sqrMagnitude > 25)
            {
                rb.velocity *= 0.97f;
            }
        }
    }
}
