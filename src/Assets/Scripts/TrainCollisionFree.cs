/*
 * Decides whether a train wagon is knocked off its track by a collision. Each contact compares the
 * impulse magnitude against a threshold picked from the angle between the contact normal and the
 * wagon's direction. Above the threshold, gravity is turned on and both the wagon and its train
 * are flagged as collided. The flags go to the parent FreeTrain while it is enabled, otherwise to
 * the MainTrain found by name. After a wagon is flagged, further contacts only slow it down.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TrainCollisionFree : MonoBehaviour
{
    Rigidbody rb;
    FreeTrain dt;
    MainTrain mt;
    /// <summary>
    /// Slot in the FreeTrain per-wagon arrays, taken from this wagon's position among its siblings.
    /// </summary>
    int index;
    /// <summary>
    /// Slot in the MainTrain per-wagon arrays; set from outside, since Start does not assign it.
    /// </summary>
    public int mt_index;
    float imp;
    float angle;
    Vector3 wagon_dir;
    float low_imp = 100; //low impulse at angle > 20 degre
    float hi_imp = 1000; //hi impulse
    float cur_imp;
    // Start is called before the first frame update
    void Start()
    {
        rb = GetComponent<Rigidbody>();
        dt = GetComponentInParent<FreeTrain>();
        index = transform.GetSiblingIndex();
        // Needs an object named "train" carrying MainTrain, or the lookup throws.
        mt = GameObject.Find("train").GetComponent<MainTrain>();
    }

    // Update is called once per frame
    void LateUpdate()
    {
    
    }

    private void OnTriggerEnter(Collider other)
    {
       
    }

    private void OnCollisionEnter(Collision col)
    {
        if (dt.enabled)
        {
            if (!dt.wagon_collided[index])
            {
                imp = col.impulse.magnitude;
                wagon_dir = dt.wagon_dir[index];
                // Folds Vector3.Angle (0 to 180) into 0 to 90 regardless of the normal's sign,
                // e.g. 150 gives 90 - 60 = 30 and 170 gives 10.
                angle = 90 - Mathf.Abs(Vector3.Angle(col.contacts[0].normal, wagon_dir) - 90);
                // A normal nearly along the wagon direction (angle up to 20) needs impulse over
                // 1000; a more sideways one needs only over 100.
                cur_imp = angle > 20 ? low_imp : hi_imp;
                if (imp > cur_imp)
                {
                    rb.useGravity = true;
                    dt.wagon_collided[index] = true;
                    dt.train_collided = true;
                }
            } else
            {
                // Speed above 5 (squared 25) is cut by 3% on every contact callback until it drops
                // below.
                if (rb.velocity.sqrMagnitude > 25)
                {
                    rb.velocity = rb.velocity * 0.97f;
                }
            }
        }
        else
        {
            // Same rule as above, but keyed by mt_index into the MainTrain arrays.
            if (!mt.wagon_collided[mt_index])
            {
                imp = col.impulse.magnitude;
                wagon_dir = mt.wagon_dir[mt_index];
                angle = 90 - Mathf.Abs(Vector3.Angle(col.contacts[0].normal, wagon_dir) - 90);
                cur_imp = angle > 20 ? low_imp : hi_imp;
                if (imp > cur_imp)
                {
                    rb.useGravity = true;
                    mt.wagon_collided[mt_index] = true;
                    mt.train_collided = true;
                }
            }
            else
            {
                if (rb.velocity.sqrMagnitude > 25)
                {
                    rb.velocity = rb.velocity * 0.97f;
                }
            }
        }
    }

    /// <summary>
    /// Repeats the enter logic each physics step of contact, so a push that grows past the
    /// threshold still counts.
    /// </summary>
    private void OnCollisionStay(Collision col)
    {
        if (dt.enabled)
        {
            if (!dt.wagon_collided[index])
            {
                imp = col.impulse.magnitude;
                wagon_dir = dt.wagon_dir[index];
                angle = 90 - Mathf.Abs(Vector3.Angle(col.contacts[0].normal, wagon_dir) - 90);
                cur_imp = angle > 20 ? low_imp : hi_imp;
                if (imp > cur_imp)
                {
                    rb.useGravity = true;
                    dt.wagon_collided[index] = true;
                    dt.train_collided = true;
                }
            }
            else
            {
                if (rb.velocity.sqrMagnitude > 25)
                {
                    rb.velocity = rb.velocity * 0.97f;
                }
            }
        }
        else
        {
            if (!mt.wagon_collided[mt_index])
            {
                imp = col.impulse.magnitude;
                wagon_dir = mt.wagon_dir[mt_index];
                angle = 90 - Mathf.Abs(Vector3.Angle(col.contacts[0].normal, wagon_dir) - 90);
                cur_imp = angle > 20 ? low_imp : hi_imp;
                if (imp > cur_imp)
                {
                    rb.useGravity = true;
                    mt.wagon_collided[mt_index] = true;
                    mt.train_collided = true;
                }
            }
            else
            {
                if (rb.velocity.sqrMagnitude > 25)
                {
                    rb.velocity = rb.velocity * 0.97f;
                }
            }
        }
    }
}
