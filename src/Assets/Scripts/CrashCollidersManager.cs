using System.Collections.Generic;
using UnityEngine;

//a crashed train leaves its mark on the track: SetCollider lays a thin trigger box along the track at the train's path position,
//at the height at which PathAnalizer raycasts along the track (1.7), as long as the crashed wagon. One per train, moved to its last crash.
//The track checks then find the track taken, also when the wrecked wagons have fallen off it; being a trigger, the box stops no train.
//Restart takes them all away.
public class CrashCollidersManager : MonoBehaviour
{
    public static CrashCollidersManager CCM;

    Dictionary<int, BoxCollider> crash_colliders = new Dictionary<int, BoxCollider>();

    void Awake()
    {
        CCM = this;
    }

    void OnDestroy()
    {
        if (CCM == this) CCM = null;
    }

    public void SetCollider(Vector3 pos, int train_id, TrainCollisionMain tc)
    {
        BoxCollider col;
        if (!crash_colliders.TryGetValue(train_id, out col) || col == null)
        {
            col = new GameObject("CrashCollider_" + train_id.ToString()).AddComponent<BoxCollider>();
            col.isTrigger = true;
            crash_colliders[train_id] = col;
        }
        col.transform.position = pos;
        col.transform.rotation = Quaternion.Euler(0f, tc.transform.eulerAngles.y, 0f);
        col.size = new Vector3(0.4f, 0.4f, tc.first_axis + tc.second_axis + tc.third_axis + 0.4f);
        col.center = new Vector3(0f, 1.7f, 0f);
        col.gameObject.SetActive(true);
    }

    public void Restart()
    {
        foreach (BoxCollider col in crash_colliders.Values)
        {
            if (col != null) col.gameObject.SetActive(false);
        }
    }
}
