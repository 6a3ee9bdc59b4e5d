/*
 * A singleton debug tool driven by inspector flags: each frame Update looks at the public bools,
 * clears any that are set and runs the matching action. check_path hides the other trains, then
 * restarts the controlled train at every path point from start_point on, once with increment 1 and
 * once with -1, pausing 0.05 s between restarts. check_terrain_by_train makes the train's
 * colliders triggers, raises its derail limits, holds its speed at 200 and jumps it to the lowest
 * unmarked point whenever its current point is already marked. The coroutine never marks points
 * itself; it ends only when every entry of visited_points is true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PathChecker : MonoBehaviour
{
    /// <summary>
    /// Set in Start to the latest instance to run Start.
    /// </summary>
    [System.NonSerialized]
    public static PathChecker PC;
    public bool delete_all_trains;
    public bool check_path;
    public bool check_terrain_by_train;
    public bool restart_train;
    /// <summary>
    /// First path index swept by check_path; lower points are skipped.
    /// </summary>
    public int start_point;

    int last_cur;
    /// <summary>
    /// One flag per path point, sized in Start from PathAnalizer.PA.points, so that array must
    /// exist when Start runs.
    /// </summary>
    [HideInInspector]
    public bool[] visited_points;

    // Start is called before the first frame update
    void Start()
    {
        // An older instance has its component destroyed; in both branches PC ends up as this.
        if (PC != null)
        {
            Destroy(PC);
            PC = this;
        }
        else
        {
            PC = this;
        }
        
        delete_all_trains = false;
        check_path = false;
        restart_train = false;
        visited_points = new bool[PathAnalizer.PA.points.Length];
    }

    void delete_trains()
    {
        // Objects are deactivated, not destroyed, and the controlled train is spared;
        // FindObjectsOfType returns only active objects.
        DummyTrain[] dummytrains = GameObject.FindObjectsOfType<DummyTrain>();
        FreeTrain[] freetrains = GameObject.FindObjectsOfType<FreeTrain>();
        for (int i = 0; i < dummytrains.Length; i++)
        {
            dummytrains[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < freetrains.Length; i++)
        {
            if (freetrains[i].gameObject != controls.CTRL.train.gameObject) freetrains[i].gameObject.SetActive(false);
        }
    }

    IEnumerator check_path_coroutine()
    {
        delete_trains();

        WaitForSeconds period = new WaitForSeconds(0.05f);
        CameraControl cc = Camera.main.GetComponent<CameraControl>();

        // Waits one frame after hiding the trains before restarting.
        yield return null;

        // A new one-element array holds only the default value 0.
        controls.CTRL.train.start_points = new int[1];
        // Stops the train's running coroutines so they do not keep going next to the restarted
        // ones.
        controls.CTRL.train.StopAllCoroutines();
        controls.CTRL.train.Start();
        yield return period;

        // With start_point 3 and 10 points there are 7 passes, 14 restarts and at least 0.7 s of
        // waiting.
        for (int i = start_point; i < PathAnalizer.PA.points.Length; i++)
        {
            cc.SetSmoothZero();
            controls.CTRL.train.start_cur = i;
            controls.CTRL.train.start_increment = 1;
            controls.CTRL.train.StopAllCoroutines();
            controls.CTRL.train.Start();
            yield return period;

            cc.SetSmoothZero();
            controls.CTRL.train.start_cur = i;
            controls.CTRL.train.start_increment = -1;
            controls.CTRL.train.StopAllCoroutines();
            controls.CTRL.train.Start();
            yield return period;
            
        }
    }

    /// <summary>
    /// cur must lie in 0..points.Length-1, or the index throws.
    /// </summary>
    public void set_visited_point(int cur)
    {
        visited_points[cur] = true;
    }

    IEnumerator check_terrain_by_train_coroutine()
    {
        Collider[] cls = controls.CTRL.train.gameObject.GetComponentsInChildren<Collider>();

        for (int i = 0; i < cls.Length; i++)
        {
            cls[i].isTrigger = true;
            cls[i].gameObject.AddComponent(typeof(PathCheckerCollider));
        }
        
        // Each run multiplies again; a limit of 5 becomes 5,000,000.
        controls.CTRL.train.max_derail_accel *= 1000000;
        controls.CTRL.train.min_derail_accel *= 1000000;

        
        controls.CTRL.train.start_points = new int[1];
        controls.CTRL.train.StopAllCoroutines();
        controls.CTRL.train.start_cur = 0;
        controls.CTRL.train.Start();
        last_cur = 0;

        while (true)
        {
            controls.CTRL.train.speed = 200;
            // The scan takes the lowest unmarked index, so flags {T,T,F,T} restart the train at
            // point 2.
            if (visited_points[controls.CTRL.train.cur])
            {
                bool b = false;
                for (int i = 0; i < visited_points.Length; i++)
                {
                    if (!visited_points[i])
                    {
                        last_cur = i;
                        controls.CTRL.train.start_cur = i;
                        controls.CTRL.train.Start();
                        b = true;
                        break;
                    }
                }
                if (!b)
                {
                    // No unmarked point is left, so the coroutine ends and the train keeps
                    // running.
                    yield break;
                }
            }
            yield return null;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Each flag fires once, and flags set together run in this order within one frame.
        if (check_path)
        {
            check_path = false;
            StartCoroutine(check_path_coroutine());
        }
        if (restart_train)
        {
            restart_train = false;
            controls.CTRL.train.StopAllCoroutines();
            controls.CTRL.train.Start();
        }
        if (delete_all_trains)
        {
            delete_trains();
            delete_all_trains = false;
        }
        if (check_terrain_by_train)
        {
            check_terrain_by_train = false;
            delete_trains();
            StartCoroutine(check_terrain_by_train_coroutine());  
        }
    }
}
