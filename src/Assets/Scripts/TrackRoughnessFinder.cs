/*
 * Marks points of pooled track-roughness objects as found while a measuring wagon passes over
 * them. Awake registers the component with the parent TrainCollisionMain and picks one of two
 * per-step routines, depending on whether a DummyTrain is a parent. FixedUpdate calls that routine
 * through a delegate. Both routines look up the strip under the wagon only when its path point
 * changes, and both disable the component once the wagon has collided or its conditions no longer
 * hold.
 */
using UnityEngine;

public class TrackRoughnessFinder : MonoBehaviour
{
    TrainCollisionMain wagon_tc;

    delegate void delegate_Update_Type();
    delegate_Update_Type delegate_Update;

    int objNum = -1;
    /// <summary>
    /// The main train scans only while its speed is below this value.
    /// </summary>
    int speedLimit = 70;

    float lastPlayedSoundTime = 0;

    int pathPointLast = -1;

    bool somethingFound = false;

    private void Awake()
    {
        wagon_tc = GetComponentInParent<TrainCollisionMain>();
        wagon_tc.track_measure_wagon = true;
        wagon_tc.trackRoughnessFinder = this;

        var dt = GetComponentInParent<DummyTrain>();

        // On a DummyTrain the finder starts disabled, so FixedUpdate does nothing until it is
        // enabled elsewhere.
        if (dt)
        {
            delegate_Update = Update_Dummytrain;
            enabled = false;
            dt.trackRoughnessFinderTrain = true;
            transform.parent = wagon_tc.transform;
        }
        else
        {
            delegate_Update = Update_Maintrain;
        }
    }

    private void OnDisable()
    {
        // Resetting the time lets the found sound play on the first hit after the component is
        // re-enabled.
        lastPlayedSoundTime = 0;
    }

    void Update_Maintrain()
    {
        if (!wagon_tc.collided)
        {
            if (wagon_tc.collision_type != 0)
            {
                enabled = false;
                return;
            }

            if (wagon_tc.mtcur.speed > 0.001f && wagon_tc.mtcur.speed < speedLimit)
            {
                // The lookup scans all ten slots, so its result is cached for each path point.
                if (pathPointLast != wagon_tc.pathPoint)
                {
                    objNum = TrackRoughness.TR.IsPointInsideTracRoughnessObj(wagon_tc.pathPoint);
                    pathPointLast = wagon_tc.pathPoint;
                }

                if (objNum != -1)
                {
                    somethingFound = TrackRoughness.TR.trackRoughnessPool[objNum].SetPointsToFound(transform.position, 50, wagon_tc.collision_type);
                    // The sound plays at most once every 2 timer units.
                    if (somethingFound && controls.CTRL.timer > lastPlayedSoundTime + 2)
                    {
                        AudioManager.AM.Play_Positional_Sound_Parented(AudioManager.AM.roughness_founded, gameObject, 800, 1);
                        lastPlayedSoundTime = controls.CTRL.timer;
                    }
                }
            }
        }
        else
        {
            enabled = false;
        }
    }

    void Update_Dummytrain()
    {
        if (!wagon_tc.collided)
        {
            // Stops unless collision_type is 2, the dummy has not collided and track damage mode
            // is on. Each stop path also clears not_turn_to_station.
            if (wagon_tc.collision_type != 2 || wagon_tc.dt.train_collided || controls.CTRL.track_damage_mode == false)
            {
                enabled = false;
                wagon_tc.dt.not_turn_to_station = false;
                return;
            }

            if (wagon_tc.dt.speed > 1)
            {
                if (pathPointLast != wagon_tc.pathPoint)
                {
                    objNum = TrackRoughness.TR.IsPointInsideTracRoughnessObj(wagon_tc.pathPoint);
                    pathPointLast = wagon_tc.pathPoint;
                }

                if (objNum != -1)
                {
                    // Near the main train, points are marked as the wagon passes them; otherwise
                    // the whole strip is marked at once and the finder stops.
                    if (wagon_tc.dt.near_main_status)
                    {
                        somethingFound = TrackRoughness.TR.trackRoughnessPool[objNum].SetPointsToFound(transform.position, 50, wagon_tc.collision_type);
                    }
                    else
                    {
                        TrackRoughness.TR.trackRoughnessPool[objNum].SetToFound(wagon_tc.collision_type);
                        enabled = false;
                        wagon_tc.dt.not_turn_to_station = false;
                    }
                }
            }
        }
        else
        {
            wagon_tc.dt.not_turn_to_station = false;
            enabled = false;
        }
    }

    private void FixedUpdate()
    {
        delegate_Update();
    }
}
