using UnityEngine;

//Parent this node to the first wagon of the player train whenever the train is reversed or replaced.
//ParentToWorld detaches it to the scene root.
//It is used to position the train audio for the main train, and can exist independently of the balance bar mirror.

public class Main_train_sound_position : MonoBehaviour
{
    ObjectsGenerator objgen;
    int ID = -1;
    bool reversed;
    // Start is called just before any of the Update methods is called the first time.
    void Start()
    {
        objgen = GameObject.Find("objects").GetComponent<ObjectsGenerator>();
    }
    public void ForceUpdate()
    {
        Update();
    }
    public void ParentToWorld()
    {
        transform.parent = null;
        ID = -1;
    }
    // Update is called once per frame
    void Update()
    {
        // Re-parents only when the direction flag or the mirrored train id changes. ParentToWorld
        // sets ID to -1, so the next Update attaches again unless the train id is also -1.
        if (reversed != objgen.maintrain.reversed || ID != objgen.maintrain.freetrainMirror.train_id)
        {
            int wagonindex = objgen.maintrain.GetFirstMainTrainWagon();
            // -1 means no wagon was found. The state is left unchanged so the check retries next
            // frame.
            if (wagonindex != -1)
            {
                // Moving before parenting puts the node on the wagon origin, and from then on it
                // follows the wagon.
                transform.position = objgen.maintrain.wagon[wagonindex].position;
                transform.parent = objgen.maintrain.wagon[wagonindex].transform;
                reversed = objgen.maintrain.reversed;
                ID = objgen.maintrain.freetrainMirror.train_id;
            }
        }
    }
}
