/*
 * Places up to ten pooled track-roughness objects along the level's path, answers queries about
 * them, and tightens the signal-block speed limits around them. Awake reads candidate spots from a
 * colon-separated text resource, shares the path arrays of PathAnalizer.PA, and builds ten
 * inactive TrackRoughnessObj instances. In free hunt mode a looping coroutine waits a random
 * delay, and GenerateRandomTrackRoughness then picks a free slot and a cluster spot. The
 * SetTrackRoughness coroutine samples the path from that spot through GetPos and activates the
 * slot. The setTrackRoughness_running flag makes the loop wait until a build finishes, and save
 * and load cover only active slots.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.IO;
using System.Globalization;

/// <summary>
/// Reached through the static TR. Awake needs PathAnalizer.PA and a GameObject named "objects" to
/// exist already.
/// </summary>
public class TrackRoughness : MonoBehaviour, IDataPersistence
{
    public static TrackRoughness TR;

    /// <summary>
    /// Holds one entry per line of the cluster file. Entries are picked by random index, so every
    /// line must hold at least one point group.
    /// </summary>
    public List<Clusters> clusters;

    Vector3[] points;
    /// <summary>
    /// Default limit that this class hands to each strip it places; SetTrackRoughness also derives
    /// sqrSpeedLimit from it.
    /// </summary>
    int speedLimit = 56;
    float distToSetLimit = 500;

    /// <summary>
    /// These arrays are the same objects PathAnalizer.PA holds, not copies, so
    /// SetSpeedLimitsCoroutine's writes to speed_limit_in_block change the path data that other
    /// code reads.
    /// </summary>
    int[] semaphore;
    int[][] speed_limit_in_block;
    int[][] speed_limit_in_block_init;
    int[] station_border;

    /// <summary>
    /// Fixed pool of ten slots. A slot is in use exactly when its GameObject is active, and its
    /// index equals its objNum.
    /// </summary>
    public TrackRoughnessObj[] trackRoughnessPool;

    /// <summary>
    /// True while SetTrackRoughness is building a strip; the spawn loop waits on it before starting
    /// another.
    /// </summary>
    bool setTrackRoughness_running = false;

    WaitForSeconds delay = new WaitForSeconds(2);

    public bool enabledTrackRoughness = true;

    /// <summary>
    /// One line of the cluster file: parallel arrays of path point index, walking direction and a
    /// float for each group, plus a distance that caps the random offset from the chosen point.
    /// </summary>
    public class Clusters
    {
        public int[] points;
        public int[] increment;
        public float[] between;
        public float distance;
        public Clusters(int[] _points, int[] _increment, float[] _between, float _distance)
        {
            points = _points;
            increment = _increment;
            between = _between;
            distance = _distance;
        }
    }

    private void Awake()
    {
        // A second instance destroys the previous component, not its GameObject, and takes over
        // TR.
        if (TR != null)
        {
            Destroy(TR);
            TR = this;
        }
        else
        {
            TR = this;
        }

        clusters = new List<Clusters>();
        string[] levels;

        // The resource path is terrain/<level name>_snow_clusters, where the level name comes from
        // the ObjectsGenerator on the "objects" GameObject.
        string file_name = GameObject.Find("objects").GetComponent<ObjectsGenerator>().Level_name + "_snow_clusters";

        var byteArray = System.Text.Encoding.UTF8.GetBytes(Resources.Load<TextAsset>("terrain/" + file_name).text);
        MemoryStream stream = new MemoryStream(byteArray);
        StreamReader reader_r = new StreamReader(stream);

        char[] delimiterChars = { ':' };
        string line = reader_r.ReadLine();

        while (line != null)
        {
            // Each line is groups of three fields (point, increment, between) followed by one
            // distance field, so the group count is (fields - 1) / 3. Example:
            // "10:1:2.5:40:-1:3.0:120" has 7 fields, giving points {10, 40}, increments {1, -1},
            // between {2.5, 3.0} and distance 120. A trailing partial group is dropped by the
            // integer division.
            levels = line.Split(delimiterChars);

            int[] points = new int[(levels.Length - 1) / 3];
            int[] increment = new int[(levels.Length - 1) / 3];
            float[] between = new float[(levels.Length - 1) / 3];

            for (int i = 0; i < points.Length; i++)
            {
                points[i] = int.Parse(levels[i * 3]);
                increment[i] = int.Parse(levels[i * 3 + 1]);
                // Floats are parsed with the invariant culture so a decimal point reads the same
                // under every system locale.
                between[i] = float.Parse(levels[i * 3 + 2], CultureInfo.InvariantCulture);
            }

            float distance = float.Parse(levels[levels.Length - 1], CultureInfo.InvariantCulture);

            clusters.Add(new Clusters(points, increment, between, distance));

            line = reader_r.ReadLine();
        }

        stream.Dispose();
        reader_r.Close();

        // PathAnalizer.PA must have built its arrays before this Awake runs.
        points = PathAnalizer.PA.points;
        semaphore = PathAnalizer.PA.semaphore;
        speed_limit_in_block = PathAnalizer.PA.speed_limit_in_block;
        speed_limit_in_block_init = PathAnalizer.PA.speed_limit_in_block_init;
        station_border = PathAnalizer.PA.station_border;

        GameObject objInstance = new GameObject();
        objInstance.name = "TrackRoughnessPool";

        trackRoughnessPool = new TrackRoughnessObj[10];
        // Slot 0 is loaded from Resources and the other slots are cloned from it while it is still
        // active, so each clone is deactivated in turn. Slot 0 gets its "_0" suffix only after
        // cloning, so clone names don't end up as "_0_1".
        trackRoughnessPool[0] = (Instantiate(Resources.Load("TrackRoughnessObj")) as GameObject).GetComponent<TrackRoughnessObj>();
        trackRoughnessPool[0].transform.parent = objInstance.transform;
        trackRoughnessPool[0].name = trackRoughnessPool[0].name.Replace("(Clone)", "");
        trackRoughnessPool[0].objNum = 0;
        for (int i = 1; i < trackRoughnessPool.Length; i++)
        {
            trackRoughnessPool[i] = Instantiate(trackRoughnessPool[0]);
            trackRoughnessPool[i].transform.parent = objInstance.transform;
            trackRoughnessPool[i].gameObject.name = trackRoughnessPool[0].gameObject.name;
            trackRoughnessPool[i].gameObject.name += "_" + i;
            trackRoughnessPool[i].gameObject.SetActive(false);
            trackRoughnessPool[i].objNum = i;
        }
        trackRoughnessPool[0].gameObject.name += "_0";
        trackRoughnessPool[0].gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        // Clears TR only when this is the registered instance, so destroying an older duplicate
        // leaves the newer one in place.
        if (TR == this) TR = null;
    }

    /// <summary>
    /// Reactivates each saved slot by its stored objNum and lets that object restore its own
    /// fields. Slots absent from the save keep their current state, so a fresh pool stays inactive
    /// there.
    /// </summary>
    public void LoadData(ref GameData data)
    {
        if (data.trackRoughnessObjs != null)
        {
            for (int i = 0; i < data.trackRoughnessObjs.Length; i++)
            {
                trackRoughnessPool[data.trackRoughnessObjs[i].objNum].gameObject.SetActive(true);
                trackRoughnessPool[data.trackRoughnessObjs[i].objNum].LoadData(ref data.trackRoughnessObjs[i]);
            }
        }
    }

    /// <summary>
    /// Uses two passes: the first counts active slots so the array is sized exactly, and the second
    /// saves them in pool order. Inactive slots are not written, and LoadData relies on that to
    /// leave them off.
    /// </summary>
    public void SaveData(ref GameData data)
    {
        int count = 0;
        for (int i = 0; i < trackRoughnessPool.Length; i++)
        {
            if (trackRoughnessPool[i].gameObject.activeSelf)
            {
                count++;
            }
        }

        data.trackRoughnessObjs = new TrackRoughnessObjData[count];

        int index = 0;
        for (int i = 0; i < trackRoughnessPool.Length; i++)
        {
            if (trackRoughnessPool[i].gameObject.activeSelf)
            {
                data.trackRoughnessObjs[index] = new TrackRoughnessObjData();
                trackRoughnessPool[i].SaveData(ref data.trackRoughnessObjs[index]);
                index++;
            }
        }
    }

    private void Start()
    {
        // Seeds Unity's random generator from the current millisecond, which allows only 1000
        // distinct seeds.
        Random.InitState(System.DateTime.Now.Millisecond);

        if (controls.CTRL.free_hunt_mode)
        {
            StartCoroutine(TrackRoughnessInit());
        }
    }

    /// <summary>
    /// Runs as an endless spawn loop. After a random wait of 15 to 44 seconds (the integer maximum
    /// of Random.Range is exclusive), it waits in 2-second steps for any build to finish. It ends
    /// for good once enabledTrackRoughness is false, and it spawns only while track damage mode is
    /// on.
    /// </summary>
    IEnumerator TrackRoughnessInit()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(15, 45));

            while (setTrackRoughness_running)
            {
                yield return delay;
            }

            if (!enabledTrackRoughness) yield break;

            if (controls.CTRL.track_damage_mode)
            {
                // Started as a separate coroutine, so the loop's next random wait begins while the
                // spot is still being chosen.
                StartCoroutine(GenerateRandomTrackRoughness());
            }

            yield return null;
        }
    }

    /// <summary>
    /// StopAllCoroutines can interrupt SetTrackRoughness before it clears the busy flag, so the
    /// flag is reset here; otherwise the restarted loop would wait forever. All slots are then
    /// freed.
    /// </summary>
    public void Restart()
    {
        StopAllCoroutines();
        setTrackRoughness_running = false;
        for (int i = 0; i < trackRoughnessPool.Length; i++)
        {
            trackRoughnessPool[i].gameObject.SetActive(false);
        }

        if (controls.CTRL.free_hunt_mode)
        {
            StartCoroutine(TrackRoughnessInit());
        }
    }

    /// <summary>
    /// Walks distToNewPos along the path from pos, first toward points[cur] and then from point to
    /// point in direction increment, and returns the position reached. The out value point is the
    /// path point at the end of the final segment. Example: pos is 3 units from points[cur],
    /// distToNewPos is 5 and the next segment is 4 long. The loop runs once, distBetweenPoints = 5
    /// - 3 = 2, dist becomes 7, and the result lies 2 units past the old cur toward the new one.
    /// </summary>
    Vector3 GetPos(int cur, int increment, float distToNewPos, Vector3 pos, out int point, out bool notUsePoint)
    {
        float dist = Vector3.Magnitude(points[cur] - pos);
        float distBetweenPoints = 0;

        notUsePoint = false;

        // The target lies before points[cur], so the result is interpolated on the first segment
        // and cur is kept.
        if (dist >= distToNewPos)
        {
            point = cur;
            return pos + Vector3.Normalize(points[cur] - pos) * distToNewPos;
        }

        int prevPoint = cur;
        int nextPoint;
        nextPoint = PathAnalizer.PA.get_next_point_without_switches_state(cur, increment);

        while (dist < distToNewPos)
        {
            prevPoint = cur;
            cur = nextPoint;
            nextPoint = PathAnalizer.PA.get_next_point_without_switches_state(cur, increment);

            // An index jump greater than one, or a station_border of -10 at this point or the
            // next, sets notUsePoint so that SetTrackRoughness ends the strip there.
            if (Mathf.Abs(cur - prevPoint) > 1 || station_border[cur] == -10 || station_border[nextPoint] == -10)
            {
                notUsePoint = true;
            }
            // Holds the remaining distance measured from the start of the segment just entered. It
            // is taken before dist grows, so its final value belongs to the segment that
            // overshoots.
            distBetweenPoints = distToNewPos - dist;
            dist += Vector3.Magnitude(points[cur] - points[prevPoint]);
        }

        point = cur;
        return points[prevPoint] + Vector3.Normalize(points[cur] - points[prevPoint]) * distBetweenPoints;
    }

    /// <summary>
    /// Returns a squared distance, so callers must compare it with squared thresholds.
    /// </summary>
    float DistFromSelectedPointToTrain(int cluster, int clusterPoint, float offset, out int point, out Vector3 pos)
    {
        pos = points[clusters[cluster].points[clusterPoint]];

        bool notUsePoint;
        pos = GetPos(clusters[cluster].points[clusterPoint], clusters[cluster].increment[clusterPoint], offset, pos, out point, out notUsePoint);

        return Vector3.SqrMagnitude(pos - controls.CTRL.train.pos);
    }

    /// <summary>
    /// Starts at the cluster point itself, so dist is zero inside GetPos. An offset of 0 returns
    /// that point's position, and a positive offset walks along the cluster's increment.
    /// </summary>
    void GetPoint(int cluster, int clusterPoint, float offset, out int point, out Vector3 pos)
    {
        pos = points[clusters[cluster].points[clusterPoint]];

        bool notUsePoint;
        pos = GetPos(clusters[cluster].points[clusterPoint], clusters[cluster].increment[clusterPoint], offset, pos, out point, out notUsePoint);
    }

    /// <summary>
    /// A free slot is one whose GameObject is inactive; returns -1 when all ten are in use.
    /// </summary>
    int GetFreeTracRoughnessObj()
    {
        for (int i = 0; i < trackRoughnessPool.Length; i++)
        {
            if (!trackRoughnessPool[i].gameObject.activeSelf)
            {
                return i;
            }
        }

        return -1;
    }

    public int CheckIfSomeRougnessObjIsFound()
    {
        for (int i = 0; i < trackRoughnessPool.Length; i++)
        {
            if (trackRoughnessPool[i].gameObject.activeSelf && trackRoughnessPool[i].showOnMap)
            {
                return i;
            }
        }

        return -1;
    }

    public int GetNumberOfRougnessObjFound()
    {
        int count = 0;

        for (int i = 0; i < trackRoughnessPool.Length; i++)
        {
            if (trackRoughnessPool[i].gameObject.activeSelf && trackRoughnessPool[i].showOnMap)
            {
                count++;
            }
        }

        return count;
    }

    public Vector3 GetRoughnessPosition(int objNum)
    {
        return trackRoughnessPool[objNum].GetCenterPosition();
    }

    /// <summary>
    /// Ranges are inclusive and assume pointStart &lt;= pointEnd, which SetTrackRoughness keeps. If
    /// ranges overlap, the lowest slot index wins.
    /// </summary>
    public int IsPointInsideTracRoughnessObj(int point)
    {
        for (int i = 0; i < trackRoughnessPool.Length; i++)
        {
            if (trackRoughnessPool[i].gameObject.activeSelf && point >= trackRoughnessPool[i].pointStart && point <= trackRoughnessPool[i].pointEnd)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Unlike IsPointInsideTracRoughnessObj, this does not check whether the slot is active.
    /// </summary>
    public bool IsPointInsideCurrentTracRoughnessObj(int objNum, int point)
    {
        if (point >= trackRoughnessPool[objNum].pointStart && point <= trackRoughnessPool[objNum].pointEnd)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Stops two active strips from starting at the same cluster entry; the offset is not compared.
    /// </summary>
    bool CheckIfClusterPointIsBusy(int cluster, int clusterPoint)
    {
        for (int i = 0; i < trackRoughnessPool.Length; i++)
        {
            if (trackRoughnessPool[i].gameObject.activeSelf && trackRoughnessPool[i].cluster == cluster && trackRoughnessPool[i].clusterPoint == clusterPoint)
            {
                return true;
            }
        }

        return false;
    }

    public bool CheckTrackRoughnessShowedOnMap(int objNum)
    {
        return trackRoughnessPool[objNum].showOnMap;
    }

    /// <summary>
    /// Hides the icon of slot objNum and shows the icon of every other active slot. The default -1
    /// matches no slot, so all active icons show. Inactive slots are left untouched, whereas
    /// HideIcons hides every slot.
    /// </summary>
    public void ShowIcons(int objNum = -1)
    {
        for (int i = 0; i < trackRoughnessPool.Length; i++)
        {
            if (trackRoughnessPool[i].gameObject.activeSelf)
            {
                if (i == objNum)
                {
                    trackRoughnessPool[i].ShowIcon(false);
                }
                else
                {
                    trackRoughnessPool[i].ShowIcon(true);
                }

            }
        }
    }

    public void HideIcons()
    {
        for (int i = 0; i < trackRoughnessPool.Length; i++)
        {
            trackRoughnessPool[i].ShowIcon(false);
        }
    }

    /// <summary>
    /// Places a strip in a given slot at a given cluster entry and offset, using this class's
    /// default limit of 56 and distance of 500.
    /// </summary>
    public void SetTrackRoughness(int objNum, int cluster, int clusterPoint, float offset, bool setToFound, int numLevels)
    {
        int point;
        Vector3 pos;

        GetPoint(cluster, clusterPoint, offset, out point, out pos);
        StartCoroutine(SetTrackRoughness(objNum, point, clusters[cluster].increment[clusterPoint], pos, speedLimit, distToSetLimit, cluster, clusterPoint, setToFound, numLevels));
    }

    /// <summary>
    /// Takes the first free slot, then draws a cluster, an entry, an offset and a level count of 1
    /// to 3. It redraws once per frame until the entry's point fails the station check (argument 4)
    /// and no active strip uses the same entry. The slot counts as busy only once SetTrackRoughness
    /// activates it.
    /// </summary>
    IEnumerator GenerateRandomTrackRoughness()
    {
        int objNum = GetFreeTracRoughnessObj();
        yield return null;

        if (objNum != -1)
        {
            bool nearMainTrain = true;

            int cluster = Random.Range(0, clusters.Count);
            int clusterPoint = Random.Range(0, clusters[cluster].points.Length);
            // Random.value lies in [0, 1], so the offset never exceeds the cluster's distance.
            float offset = Random.value * clusters[cluster].distance;
            int numLevels = Random.Range(1, 4);

            Vector3 pos = Vector3.zero;
            int point;
            GetPoint(cluster, clusterPoint, offset, out point, out pos);

            while (nearMainTrain)
            {
                // The station test uses the cluster entry's own point, not the offset point that
                // GetPoint computed.
                if (!PathAnalizer.PA.check_point_is_on_station(clusters[cluster].points[clusterPoint], 4) && !CheckIfClusterPointIsBusy(cluster, clusterPoint))
                {
                    nearMainTrain = false;
                }
                else
                {
                    cluster = Random.Range(0, clusters.Count);
                    clusterPoint = Random.Range(0, clusters[cluster].points.Length);
                    offset = Random.value * clusters[cluster].distance;
                    numLevels = Random.Range(1, 4);
                    GetPoint(cluster, clusterPoint, offset, out point, out pos);
                }

                yield return null;
            }

            yield return null;

            StartCoroutine(SetTrackRoughness(objNum, point, clusters[cluster].increment[clusterPoint], pos, speedLimit, distToSetLimit, cluster, clusterPoint, false, numLevels));
        }
    }

    /// <summary>
    /// Counts showOnMap on every slot, active or not, whereas GetNumberOfRougnessObjFound counts
    /// only active ones.
    /// </summary>
    public int CheckFoundTrackRoughnessCount()
    {
        int count = 0;
        for (int i = 0; i < trackRoughnessPool.Length; i++)
        {
            if (trackRoughnessPool[i].showOnMap)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// True when pos is within 20 units of either end (400 is 20 squared) and the path index is
    /// within 10 of either end's index. The two tests need not match the same end.
    /// </summary>
    public bool CheckIfPosIsNearTrackRoughnes(int objNum, Vector3 pos, int point)
    {
        if (Vector3.SqrMagnitude(trackRoughnessPool[objNum].posStart - pos) < 400 || Vector3.SqrMagnitude(trackRoughnessPool[objNum].posEnd - pos) < 400)
        {
            if (Mathf.Abs(point - trackRoughnessPool[objNum].pointStart) < 10 || Mathf.Abs(point - trackRoughnessPool[objNum].pointEnd) < 10)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Maps roughnessLevel to a pass count. SetTrackRoughness sets levels of 0, 0.3 and 0.6, which
    /// give 0 (or 1 once shown on the map), 2 and 3. A level of 0.6f fails the &lt; 0.6f test, so
    /// it lands in the last branch.
    /// </summary>
    public int GetNumberOfGrindingPassesRequired(int objNum)
    {
        if (trackRoughnessPool[objNum].roughnessLevel < 0.01f)
        {
            if (trackRoughnessPool[objNum].showOnMap)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
        else if (trackRoughnessPool[objNum].roughnessLevel < 0.6f)
        {
            return 2;
        }
        else
        {
            return 3;
        }
    }

    public float GetMinDistToTrackRoughness(int objNum, Vector3 pos)
    {
        return Mathf.Min(Vector3.Distance(trackRoughnessPool[objNum].posStart, pos), Vector3.Distance(trackRoughnessPool[objNum].posEnd, pos));
    }

    /// <summary>
    /// Picks the nearer end and steps outward along the direction from the neighbouring sample
    /// (index 1 or pointsCountInLine - 2) to that end. fromPos sits 11 units out and posLookAt 10
    /// units out, so a view from fromPos faces back toward the strip. Both points are raised 1.5
    /// units.
    /// </summary>
    public void GetMinDistPositionsToTrackRoughness(int objNum, Vector3 pos, out Vector3 fromPos, out Vector3 posLookAt)
    {
        if (Vector3.Distance(trackRoughnessPool[objNum].posStart, pos) < Vector3.Distance(trackRoughnessPool[objNum].posEnd, pos))
        {
            posLookAt = trackRoughnessPool[objNum].posStart;
            fromPos = posLookAt + Vector3.Normalize(posLookAt - trackRoughnessPool[objNum].GetPointPosition(1)) * 11;
            posLookAt += Vector3.Normalize(posLookAt - trackRoughnessPool[objNum].GetPointPosition(1)) * 10;
        }
        else
        {
            posLookAt = trackRoughnessPool[objNum].posEnd;
            fromPos = posLookAt + Vector3.Normalize(posLookAt - trackRoughnessPool[objNum].GetPointPosition(trackRoughnessPool[objNum].pointsCountInLine - 2)) * 11;
            posLookAt += Vector3.Normalize(posLookAt - trackRoughnessPool[objNum].GetPointPosition(trackRoughnessPool[objNum].pointsCountInLine - 2)) * 10;
        }

        fromPos += Vector3.up * 1.5f;
        posLookAt += Vector3.up * 1.5f;
    }

    /// <summary>
    /// Builds one strip over several frames and keeps the busy flag set while it does; both normal
    /// exits clear the flag. A speedLimit of -1 only deactivates the slot. Otherwise it fills the
    /// slot's fields and samples the path. The slot is activated only after the samples and end
    /// indices are in place, so lookups such as IsPointInsideTracRoughnessObj never see a
    /// half-built strip.
    /// </summary>
    IEnumerator SetTrackRoughness(int objNum, int point, int increment, Vector3 pos, int speedLimit, float maxDist, int cluster, int clusterPoint, bool setToFound, int numLevels)
    {
        setTrackRoughness_running = true;

        int point_prev;
        if (speedLimit == -1)
        {
            trackRoughnessPool[objNum].gameObject.SetActive(false);
        }
        else
        {
            trackRoughnessPool[objNum].cluster = cluster;
            trackRoughnessPool[objNum].clusterPoint = clusterPoint;
            trackRoughnessPool[objNum].transform.position = pos;
            trackRoughnessPool[objNum].objNum = objNum;

            // pointStart is one point behind the start in the walking direction, so the strip's
            // index range also covers the point before pos.
            trackRoughnessPool[objNum].pointStart = PathAnalizer.PA.get_next_point_without_switches_state(point, -increment);
            trackRoughnessPool[objNum].pos = pos;
            trackRoughnessPool[objNum].distToSetLimit = maxDist;
            trackRoughnessPool[objNum].timer = controls.CTRL.timer;
            trackRoughnessPool[objNum].speedLimit = speedLimit;
            // Example: the default limit 56 gives (56 + 5)^2 = 3721.
            trackRoughnessPool[objNum].sqrSpeedLimit = Mathf.Pow(speedLimit + 5, 2);

            // A numLevels of 1, or any value outside 1 to 3, gives level 0.
            switch (numLevels)
            {
                case 1:
                default: trackRoughnessPool[objNum].roughnessLevel = 0;
                    break;
                case 2: trackRoughnessPool[objNum].roughnessLevel = 0.3f;
                    break;
                case 3: trackRoughnessPool[objNum].roughnessLevel = 0.6f;
                    break;
            }

            yield return null;

            int pointsCount = 0;
            // Allows at most 100 samples 5 units apart, so a strip spans up to 99 * 5 = 495 units.
            Vector3[] trackRoughnessPoints = new Vector3[100];
            float distBetweenPoints = 5;
            Vector3 vectorUp = Vector3.up;

            bool notUsePoint = false;
            for (int i = 0; i < trackRoughnessPoints.Length; i++)
            {
                point_prev = point;

                // The current position is stored before stepping, 0.8 units below the path, so
                // sample 0 is the start position itself.
                trackRoughnessPoints[i] = pos - vectorUp * 0.8f;
                
                pos = GetPos(point, increment, distBetweenPoints, pos, out point, out notUsePoint);
                // A flagged step drops the sample just written, since pointsCount is not raised,
                // and backs point up to the last valid path point.
                if (notUsePoint)
                {
                    point = point_prev;
                    break;
                }
                pointsCount++;

                yield return null;
            }

            // A run of fewer than 30 samples (30 samples span 145 units) abandons the strip. The
            // slot stays inactive and free, although some of its fields were already overwritten.
            if (pointsCount < 30)
            {
                setTrackRoughness_running = false;
                yield break;
            }

            trackRoughnessPool[objNum].pointsCountInLine = pointsCount;
            trackRoughnessPool[objNum].setPosition(trackRoughnessPoints, pointsCount);
            yield return null;

            // When the walk ended at a lower index than pointStart, the two values are swapped so
            // the range checks can rely on pointStart <= pointEnd.
            if (point > trackRoughnessPool[objNum].pointStart)
            {
                trackRoughnessPool[objNum].pointEnd = point;
            }
            else
            {
                int tmp = trackRoughnessPool[objNum].pointStart;
                trackRoughnessPool[objNum].pointStart = point;
                trackRoughnessPool[objNum].pointEnd = tmp;
            }
            
            trackRoughnessPool[objNum].posStart = trackRoughnessPoints[0];
            trackRoughnessPool[objNum].posEnd = trackRoughnessPoints[pointsCount - 1];
            trackRoughnessPool[objNum].sqrDist = Vector3.SqrMagnitude(trackRoughnessPool[objNum].posEnd - trackRoughnessPool[objNum].posStart);

            trackRoughnessPool[objNum].gameObject.SetActive(true);
        }
        yield return null;

        if (setToFound)
        {
            trackRoughnessPool[objNum].SetToFound(-1);
            yield return null;
        }

        setTrackRoughness_running = false;
    }

    /// <summary>
    /// Starts the limit walk as a coroutine. Passing -1 as speedLimitToSet restores each block's
    /// initial limit instead of setting one.
    /// </summary>
    public void SetSpeedLimits(int point1, int point2, float maxDist, int speedLimitToSet)
    {
        StartCoroutine(SetSpeedLimitsCoroutine(point1, point2, maxDist, speedLimitToSet));
    }

    /// <summary>
    /// Makes four walks along the path: forward and backward from point1, then forward and backward
    /// from point2. At each semaphore point a walk sets that block's limit, and it yields every
    /// fifth step to spread long walks over frames. A walk stops only at a semaphore, once it has
    /// passed maxDist and counted at least two semaphores.
    /// </summary>
    IEnumerator SetSpeedLimitsCoroutine(int point1, int point2, float maxDist, int speedLimitToSet)
    {
        yield return null;

        int counter = 0;
        float dist = 0;
        int curPoint = point1, newPoint;
        bool exitCondition = true;
        int semaphoreCount = 0;

        while (exitCondition)
        {
            newPoint = PathAnalizer.PA.get_next_point_without_switches_state(curPoint, 1);
            dist += Vector3.Distance(points[curPoint], points[newPoint]);

            if (semaphore[newPoint] != -1)
            {
                if (speedLimitToSet != -1)
                {
                    // -1 means no limit is set, so any limit replaces it; otherwise only a lower
                    // limit does, so the strictest one is kept.
                    if (speed_limit_in_block[newPoint][0] == -1 || speed_limit_in_block[newPoint][0] > speedLimitToSet)
                    {
                        speed_limit_in_block[newPoint][0] = speedLimitToSet;
                    }
                }
                else
                {
                    speed_limit_in_block[newPoint][0] = speed_limit_in_block_init[newPoint][0];
                }

                semaphoreCount++;
                // Example: with maxDist 500 and semaphores at 200, 450 and 620 units, 450 is the
                // second semaphore but still under 500, so the walk ends at 620.
                if (dist > maxDist && semaphoreCount >= 2)
                {
                    exitCondition = false;
                }
            }

            curPoint = newPoint;
            counter++;
            if (counter % 5 == 0) yield return null;
        }

        yield return null;

        counter = 0;
        dist = 0;
        curPoint = point1;
        exitCondition = true;
        semaphoreCount = 0;

        while (exitCondition)
        {
            // Same walk as above, backward from point1.
            newPoint = PathAnalizer.PA.get_next_point_without_switches_state(curPoint, -1);
            dist += Vector3.Distance(points[curPoint], points[newPoint]);

            if (semaphore[newPoint] != -1)
            {
                if (speedLimitToSet != -1)
                {
                    if (speed_limit_in_block[newPoint][0] == -1 || speed_limit_in_block[newPoint][0] > speedLimitToSet)
                    {
                        speed_limit_in_block[newPoint][0] = speedLimitToSet;
                    }
                }
                else
                {
                    speed_limit_in_block[newPoint][0] = speed_limit_in_block_init[newPoint][0];
                }

                semaphoreCount++;
                if (dist > maxDist && semaphoreCount >= 2)
                {
                    exitCondition = false;
                }
            }

            curPoint = newPoint;
            counter++;
            if (counter % 5 == 0) yield return null;
        }

        counter = 0;
        dist = 0;
        curPoint = point2;
        exitCondition = true;
        semaphoreCount = 0;

        while (exitCondition)
        {
            // Same walk again, forward from point2.
            newPoint = PathAnalizer.PA.get_next_point_without_switches_state(curPoint, 1);
            dist += Vector3.Distance(points[curPoint], points[newPoint]);

            if (semaphore[newPoint] != -1)
            {
                if (speedLimitToSet != -1)
                {
                    if (speed_limit_in_block[newPoint][0] == -1 || speed_limit_in_block[newPoint][0] > speedLimitToSet)
                    {
                        speed_limit_in_block[newPoint][0] = speedLimitToSet;
                    }
                }
                else
                {
                    speed_limit_in_block[newPoint][0] = speed_limit_in_block_init[newPoint][0];
                }

                semaphoreCount++;
                if (dist > maxDist && semaphoreCount >= 2)
                {
                    exitCondition = false;
                }
            }

            curPoint = newPoint;
            counter++;
            if (counter % 5 == 0) yield return null;
        }

        yield return null;

        counter = 0;
        dist = 0;
        curPoint = point2;
        exitCondition = true;
        semaphoreCount = 0;

        while (exitCondition)
        {
            // Last walk, backward from point2, which completes the limits on both sides of both
            // points.
            newPoint = PathAnalizer.PA.get_next_point_without_switches_state(curPoint, -1);
            dist += Vector3.Distance(points[curPoint], points[newPoint]);

            if (semaphore[newPoint] != -1)
            {
                if (speedLimitToSet != -1)
                {
                    if (speed_limit_in_block[newPoint][0] == -1 || speed_limit_in_block[newPoint][0] > speedLimitToSet)
                    {
                        speed_limit_in_block[newPoint][0] = speedLimitToSet;
                    }
                }
                else
                {
                    speed_limit_in_block[newPoint][0] = speed_limit_in_block_init[newPoint][0];
                }

                semaphoreCount++;
                if (dist > maxDist && semaphoreCount >= 2)
                {
                    exitCondition = false;
                }
            }

            curPoint = newPoint;
            counter++;
            if (counter % 5 == 0) yield return null;
        }
    }
}
