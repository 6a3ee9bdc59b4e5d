/*
 * Spawns track damage spots at random along the path, each lowering the speed limit of signal
 * blocks around it, and removes them again when repaired. Awake reads the level's cluster table,
 * takes path arrays from PathAnalizer and builds a pool of ten TrackDamageObj slots; a slot is in
 * use exactly when its GameObject is active. TrackDamageInit periodically runs
 * GenerateRandomTrackDamage, which picks a free slot and a spot, then SetTrackDamage places it and
 * walks the path both ways writing limits. Removal walks with limit -1 to restore initial limits,
 * then reapplies nearby damages. The setTrackDamage_running flag keeps these walks from starting
 * while another runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

public class TrackDamage : MonoBehaviour, IDataPersistence
{
    #region COMMON
    /// <summary>
    /// Single instance used by other scripts; when a second Awake runs, the reference moves to the
    /// newest component.
    /// </summary>
    public static TrackDamage TD;
    private void Awake()
    {
        if (TD != null)
        {
            Destroy(TD);
            TD = this;
        }
        else
        {
            TD = this;
        }

        clusters = new List<Clusters>();
        // The cluster file is chosen by level name, e.g. a level named X loads
        // Resources/terrain/X_snow_clusters.
        string Level_name = GameObject.Find("objects").GetComponent<ObjectsGenerator>().Level_name;
        string fileName = Level_name + "_snow_clusters";
        TextAsset textAsset = Resources.Load<TextAsset>("terrain/" + fileName);
        var stream = new MemoryStream(Encoding.UTF8.GetBytes(textAsset.text));
        StreamReader myFile = new StreamReader(stream);
        string line;
        string[] text;
        char[] splitter = new char[] { ':' };

        // Each line is colon separated: triples of path point, walk direction and a fraction, then
        // one trailing distance. For 12:1:0.5:40:-1:0.2:300 the split gives 7 parts, (7 - 1) / 3 =
        // 2 triples and distance 300. Floats are parsed with the invariant culture, so a dot is
        // the decimal mark whatever the system locale.
        while ((line = myFile.ReadLine()) != null)
        {
            text = line.Split(splitter);
            int[] points = new int[(text.Length - 1) / 3];
            int[] increment = new int[(text.Length - 1) / 3];
            float[] between = new float[(text.Length - 1) / 3];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = int.Parse(text[i * 3]);
                increment[i] = int.Parse(text[i * 3 + 1]);
                between[i] = float.Parse(text[i * 3 + 2], CultureInfo.InvariantCulture);
            }
            float distance = float.Parse(text[text.Length - 1], CultureInfo.InvariantCulture);
            clusters.Add(new Clusters(points, increment, between, distance));
        }
        stream.Dispose();
        myFile.Close();

        // Path data is taken once here; SetTrackDamage writes block limits into
        // speed_limit_in_block and reads speed_limit_in_block_init to restore them.
        // PathAnalizer.PA must already exist when this Awake runs.
        points = PathAnalizer.PA.points;
        points_path = PathAnalizer.PA.points_path;
        semaphore = PathAnalizer.PA.semaphore;
        speed_limit_in_block = PathAnalizer.PA.speed_limit_in_block;
        speed_limit_in_block_init = PathAnalizer.PA.speed_limit_in_block_init;

        GameObject pool = new GameObject();
        pool.name = "TrackDamagePool";
        // Ten slots cap how many damages can exist at once. Slot 0 comes from the TrackDamageSign
        // prefab and the rest are cloned from it; every slot starts inactive and its name ends
        // with its index, e.g. TrackDamageSign_3.
        trackDamagePool = new TrackDamageObj[10];
        trackDamagePool[0] = (Instantiate(Resources.Load("TrackDamageSign")) as GameObject).GetComponent<TrackDamageObj>();
        trackDamagePool[0].transform.parent = pool.transform;
        trackDamagePool[0].name = trackDamagePool[0].name.Replace("(Clone)", "");
        for (int i = 1; i < trackDamagePool.Length; i++)
        {
            trackDamagePool[i] = Instantiate(trackDamagePool[0]);
            trackDamagePool[i].transform.parent = pool.transform;
            trackDamagePool[i].gameObject.name = trackDamagePool[0].gameObject.name;
            trackDamagePool[i].gameObject.name += "_" + i;
            trackDamagePool[i].gameObject.SetActive(false);
        }
        // Slot 0 is suffixed and hidden only after cloning, so the clones take the base name
        // without _0.
        trackDamagePool[0].gameObject.name += "_0";
        trackDamagePool[0].gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // Cleared only if still pointing at this instance, so destroying a replaced instance
        // leaves the newer one registered.
        if (ReferenceEquals(TD, this))
        {
            TD = null;
        }
    }

    /// <summary>
    /// One parsed line of the cluster file: parallel arrays indexed by cluster point, plus the
    /// largest random offset along the path used when spawning from this cluster.
    /// </summary>
    [System.Serializable]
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
    public List<Clusters> clusters;

    Vector3[] points;
    int[] points_path;
    int[] semaphore;
    int[][] speed_limit_in_block;
    int[][] speed_limit_in_block_init;
    #endregion

    #region OBJECTS
    private TrackDamageObj[] trackDamagePool;
    /// <summary>
    /// Default limit applied around each generated damage; SetTrackDamage treats -1 as removal.
    /// With 28, a wagon counts as too fast above 33.
    /// </summary>
    private int speedLimit = 28;
    /// <summary>
    /// Path length each side of a damage over which block limits are written before the walk may
    /// stop.
    /// </summary>
    private float distToSetLimit = 1000;
    /// <summary>
    /// Cached 2 second wait reused while polling setTrackDamage_running.
    /// </summary>
    private WaitForSeconds delay = new WaitForSeconds(2);

    /// <summary>
    /// True while a SetTrackDamage walk runs; generation and removal poll it so their walks do not
    /// overlap.
    /// </summary>
    private bool setTrackDamage_running;
    /// <summary>
    /// Set by RemoveTrackDamage; when the last removal came from a bot, the on-screen message for
    /// the next spawn is skipped.
    /// </summary>
    private bool last_damage_removed_by_dummy;
    #endregion

    #region COMMON
    /// <summary>
    /// Загружает данные трек дефекта.
    /// </summary>
    public void LoadData(ref GameData data)
    {
        if (data.trackDamageObjs != null)
        {
            // Saved entries map to pool slots by index, so the saved array must not be longer than
            // the pool of ten. Inactive entries are just hidden.
            for (int i = 0; i < data.trackDamageObjs.Length; i++)
            {
                trackDamagePool[i].gameObject.SetActive(data.trackDamageObjs[i].enabled);
                if (data.trackDamageObjs[i].enabled)
                {
                    int point = data.trackDamageObjs[i].point;
                    // When the persistence manager requires it, the saved point index is mapped
                    // through ref_points to a current path point.
                    if (DataPersistenceManager.DPM.loadPointsReferenceRequired)
                    {
                        point = PathAnalizer.PA.ref_points[point];
                    }
                    // Placing again rewrites the block limits from the saved limit and spread.
                    StartCoroutine(SetTrackDamage(i, point, data.trackDamageObjs[i].pos, data.trackDamageObjs[i].speedLimit, data.trackDamageObjs[i].distToSetLimit));
                }
                // StartCoroutine runs SetTrackDamage synchronously up to its first yield, where it
                // sets train_id_Target to -1; this assignment comes after, so the saved target is
                // kept.
                trackDamagePool[i].train_id_Target = data.trackDamageObjs[i].train_id_Target;
            }
        }
    }

    /// <summary>
    /// Сохраняет данные трек дефекта.
    /// </summary>
    public void SaveData(ref GameData data)
    {
        // Every slot is saved, active or not, so LoadData can restore the same indices.
        data.trackDamageObjs = new TrackDamageData[trackDamagePool.Length];
        for (int i = 0; i < trackDamagePool.Length; i++)
        {
            data.trackDamageObjs[i] = new TrackDamageData();
            data.trackDamageObjs[i].enabled = trackDamagePool[i].gameObject.activeSelf;
            data.trackDamageObjs[i].point = trackDamagePool[i].point;
            data.trackDamageObjs[i].pos = trackDamagePool[i].pos;
            data.trackDamageObjs[i].distToSetLimit = trackDamagePool[i].distToSetLimit;
            data.trackDamageObjs[i].timer = trackDamagePool[i].timer;
            data.trackDamageObjs[i].speedLimit = trackDamagePool[i].speedLimit;
            data.trackDamageObjs[i].sqrSpeedLimit = trackDamagePool[i].sqrSpeedLimit;
            data.trackDamageObjs[i].train_id_Target = trackDamagePool[i].train_id_Target;
        }
    }

    /// <summary>
    /// Переинициализация трек дефектов.
    /// </summary>
    public void Restart()
    {
        // Stopping all coroutines can cut a SetTrackDamage walk short before it clears the running
        // flag, so the flag is reset here; otherwise the new generator would wait on it forever.
        StopAllCoroutines();
        setTrackDamage_running = false;
        last_damage_removed_by_dummy = false;
        for (int i = 0; i < trackDamagePool.Length; i++)
        {
            trackDamagePool[i].gameObject.SetActive(false);
            trackDamagePool[i].train_id_Target = -1;
        }
        StartCoroutine(TrackDamageInit());
    }
    #endregion

    #region INIT
    void Start()
    {
        // The seed is the millisecond part of the current time, one of 1000 values.
        UnityEngine.Random.InitState(DateTime.Now.Millisecond);
        StartCoroutine(TrackDamageInit());
    }
    #endregion

    #region TARGET
    public void UnsetTarget(int objNum, int train_id)
    {
        // Cleared only if this train holds the claim, so a late call cannot release another
        // train's claim.
        if (trackDamagePool[objNum].train_id_Target == train_id)
        {
            trackDamagePool[objNum].train_id_Target = -1;
        }
    }
    /// <summary>
    /// Проверяет, выбран ли трек дефект ботом другого поезда до прибытия текущего бота.
    /// </summary>
    public bool CheckIfBotAlreadyRepairingThisObj(int objNum)
    {
        // A target id at or below zero counts as no claim; otherwise TrainChecker decides whether
        // that train's bot is already working on this slot.
        return (trackDamagePool[objNum].train_id_Target > 0) && TrainChecker.TC.CheckIfBotAlreadyRepairing(trackDamagePool[objNum].train_id_Target, objNum);
    }
    public void RemoveBotFromTarget(int objNum)
    {
        // Sends the claiming dummy train back to normal movement; the slot's target id itself is
        // not changed here.
        if (trackDamagePool[objNum].train_id_Target > 0)
        {
            TrainChecker.TC.ReturnDummyTrainToSimpleMovement(trackDamagePool[objNum].train_id_Target);
        }
    }
    /// <summary>
    /// Выбирается трек дефект.
    /// </summary>
    /// <param name="objNum">Номер трек дефекта для выбора</param>
    /// <param name="train_id">Номер поезда</param>
    public void SetAsTarget(int objNum, int train_id)
    {
        // One pass both claims objNum and drops this train's claim on every other slot, so a train
        // holds at most one target. A holder with a positive id is returned to simple movement
        // before being replaced.
        for (int i = 0; i < trackDamagePool.Length; i++)
        {
            if (i == objNum)
            {
                if (trackDamagePool[i].train_id_Target > 0)
                {
                    TrainChecker.TC.ReturnDummyTrainToSimpleMovement(trackDamagePool[i].train_id_Target);
                }
                trackDamagePool[i].train_id_Target = train_id;
            }
            else
            {
                if (trackDamagePool[i].train_id_Target == train_id)
                {
                    trackDamagePool[i].train_id_Target = -1;
                }
            }
        }
    }
    /// <summary>
    /// Выбирается трек дефект.
    /// </summary>
    /// <param name="objNum">Номер трек дефекта для выбора</param>
    /// <param name="train_id">Номер поезда</param>
    /// <param name="point">Возвращает точку пути трек дефекта</param>
    /// <param name="pos">Возвращает позицию трек дефекта</param>
    public void SetAsTarget(int objNum, int train_id, out int point, out Vector3 pos)
    {
        // Unlike the other overload, an existing holder is overwritten without being sent back. If
        // objNum matches no slot, point stays 0 and pos stays zero.
        point = 0;
        pos = Vector3.zero;
        for (int i = 0; i < trackDamagePool.Length; i++)
        {
            if (i == objNum)
            {
                trackDamagePool[i].train_id_Target = train_id;
                point = trackDamagePool[i].point;
                pos = trackDamagePool[i].pos;
            }
            else
            {
                if (trackDamagePool[i].train_id_Target == train_id)
                {
                    trackDamagePool[i].train_id_Target = -1;
                }
            }
        }
    }
    #endregion

    #region UI
    /// <summary>
    /// Получение позиции трек дефекта для карты.
    /// </summary>
    public Vector3 GetTrackDamagePos(int objNum)
    {
        return trackDamagePool[objNum].transform.position;
    }
    /// <summary>
    /// Управление иконками трек дефектов, показать/спрятать.
    /// </summary>
    /// <param name="objNum">Номер трека</param>
    public void ShowIcons(int objNum = -1)
    {
        // Shows every icon except objNum's; the default -1 matches no slot, so all icons are
        // shown, inactive slots included.
        for (int i = 0; i < trackDamagePool.Length; i++)
        {
            if (i == objNum)
            {
                trackDamagePool[i].ShowIcon(false);
            }
            else
            {
                trackDamagePool[i].ShowIcon(true);
            }
        }
    }
    public void HideIcons()
    {
        for (int i = 0; i < trackDamagePool.Length; i++)
        {
            trackDamagePool[i].ShowIcon(false);
        }
    }
    #endregion

    #region GENERATOR
    /// <summary>
    /// Генерирует трек дефект для тестов.
    /// </summary>
    /// <param name="point">Точка пути трек дефекта</param>
    /// <param name="inbetween">Относительное положение трек дефекта между точками</param>
    public void GenerateTrackDamage(int point, float inbetween)
    {
        // Nothing happens when all ten slots are in use.
        int objNum = GetFreeTrackDamageObj();
        if (objNum != -1)
        {
            // pos is linearly interpolated on the segment from point to its next point: inbetween
            // 0 gives points[point], 0.5 the midpoint, 1 the next point.
            Vector3 pos = points[point] + (points[PathAnalizer.PA.get_next_point(point, 1)] - points[point]) * inbetween;
            StartCoroutine(SetTrackDamage(objNum, point, pos, speedLimit, distToSetLimit));
        }
    }
    #endregion

    #region GENERATOR
    /// <summary>
    /// Процесс генерации трек дефектов.
    /// </summary>
    IEnumerator TrackDamageInit()
    {
        bool first_time = true;
        while (true)
        {
            if (first_time)
            {
                first_time = false;
                // Random.Range with ints excludes the upper bound, so the first spawn comes 200 to
                // 499 seconds after start.
                yield return new WaitForSeconds(UnityEngine.Random.Range(200, 500));
            }
            else
            {
                // With more than three active damages the wait is longer, and longer still when a
                // metro is on the map; with three or fewer it is 100 to 599 seconds.
                if (GetTrackDamageObjOnMapCount() > 3)
                {
                    if (PathAnalizer.PA.metroOnMap)
                    {
                        yield return new WaitForSeconds(UnityEngine.Random.Range(600, 1600));
                    }
                    else
                    {
                        yield return new WaitForSeconds(UnityEngine.Random.Range(300, 800));
                    }
                }
                else
                {
                    yield return new WaitForSeconds(UnityEngine.Random.Range(100, 600));
                }
            }


            // Waits out any running SetTrackDamage, checking every 2 seconds.
            while (setTrackDamage_running)
            {
                yield return delay;
            }

            // The timer keeps cycling while the mode is off; only the spawn itself is skipped.
            if (controls.CTRL.track_damage_mode)
            {
                StartCoroutine(GenerateRandomTrackDamage());
            }

            yield return null;
        }
    }
    /// <summary>
    /// Генерирует трек дефект.
    /// </summary>
    /// <returns></returns>
    IEnumerator GenerateRandomTrackDamage()
    {
        // The slot is chosen before the search; if none is free, nothing is generated.
        int objNum = GetFreeTrackDamageObj();
        yield return null;
        if (objNum != -1)
        {
            bool nearMainTrain = true;
            // A candidate is a random cluster, one of its points and an offset from 0 up to that
            // cluster's distance along the path from the point.
            int cluster = UnityEngine.Random.Range(0, clusters.Count);
            int clusterPoint = UnityEngine.Random.Range(0, clusters[cluster].points.Length);
            float offset = (float)UnityEngine.Random.value * clusters[cluster].distance;
            int point = 0;
            Vector3 pos = new Vector3();
            // nearMainTrain stays true while any check fails, and each failing pass draws a new
            // candidate until every check passes.
            while (nearMainTrain)
            {
                // A squared distance over 2,500,000 puts the spot more than about 1581 units from
                // the main train; the cluster's own point must also not be on a station.
                if (DistFromSelectedPointToTrain(cluster, clusterPoint, offset, out point, out pos) > 2500000f && !PathAnalizer.PA.check_point_is_on_station(clusters[cluster].points[clusterPoint], 3))
                {
                    //защита от семафора
                    int prevPoint = PathAnalizer.PA.get_next_point(point, -clusters[cluster].increment[clusterPoint]);
                    // 225 is 15 squared: the spot must lie more than 15 units from its point and
                    // from the point one step back against the walk direction.
                    if (Vector3.SqrMagnitude(pos - points[point]) > 225 && Vector3.SqrMagnitude(pos - points[prevPoint]) > 225)
                    {
                        //защита от блокиратора
                        if (!PathAnalizer.PA.checkoccupation_by_blocker_safe(point))
                        {
                            //защита от близкого расположения иных трек дефектов
                            nearMainTrain = false;
                            for (int i = 0; i < trackDamagePool.Length; i++)
                            {
                                if (i != objNum)
                                {
                                    // 10000 is 100 squared, so no other active damage may be
                                    // within 100 units. A frame is yielded after each slot checked
                                    // to spread the search over frames.
                                    if (trackDamagePool[i].gameObject.activeSelf && Vector3.SqrMagnitude(pos - trackDamagePool[i].pos) < 10000)
                                    {
                                        nearMainTrain = true;
                                        break;
                                    }
                                    yield return null;
                                }
                            }
                        }
                    }
                }

                if (nearMainTrain)
                {
                    cluster = UnityEngine.Random.Range(0, clusters.Count);
                    clusterPoint = UnityEngine.Random.Range(0, clusters[cluster].points.Length);
                    offset = (float)UnityEngine.Random.value * clusters[cluster].distance;
                }

                yield return null;
            }
            yield return null;
            // SetTrackDamage activates the slot before its first yield, so the count below already
            // includes the new damage.
            StartCoroutine(SetTrackDamage(objNum, point, pos, speedLimit, distToSetLimit));
            yield return null;
            // A count below two means the new damage is the only active one; the message is
            // skipped when the previous damage was repaired by a bot.
            if (GetTrackDamageObjOnMapCount() < 2 && !last_damage_removed_by_dummy)
            {
                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_trackdamage"], 1, 5, true);
            }
        }
    }
    /// <summary>
    /// Расстояние от выбранной точки до головного поезда.
    /// </summary>
    /// <param name="cluster">Кластер точек снегопада</param>
    /// <param name="clusterPoint">Номер точки снегопада</param>
    /// <param name="offset">Расстояние от заданной точки пути</param>
    /// <param name="point">Возвращает точку пути, после которой создается трек дефект</param>
    /// <param name="pos">>Возвращает Позиция трек дефекта</param>
    /// <returns></returns>
    private float DistFromSelectedPointToTrain(int cluster, int clusterPoint, float offset, out int point, out Vector3 pos)
    {
        // Starts at the cluster point's own position, so GetPos walks offset units along the
        // cluster's direction from there; the result is the squared distance to
        // controls.CTRL.train.pos.
        pos = points[clusters[cluster].points[clusterPoint]];
        pos = GetPos(clusters[cluster].points[clusterPoint], clusters[cluster].increment[clusterPoint], offset, pos, out point);
        return Vector3.SqrMagnitude(pos - controls.CTRL.train.pos);
    }
    /// <summary>
    /// Получает позицию и точку пути в указанном расстоянии.
    /// </summary>
    /// <param name="cur">Текущая точка пути trackpoints</param>
    /// <param name="increment">Направление движения (-1 или +1)</param>
    /// <param name="distToNewPos">Желаемое расстояние</param>
    /// <param name="pos">Текущая позиция</param>
    /// <param name="point">Найденная точка пути trackpoints</param>
    /// <returns></returns>
    Vector3 GetPos(int cur, int increment, float distToNewPos, Vector3 pos, out int point)
    {
        // If the first target point is at least the wanted distance away, the result lies on the
        // straight line from pos toward it.
        float dist = Vector3.Magnitude(points[cur] - pos);
        float remainDist = 0;
        if (dist >= distToNewPos)
        {
            point = cur;
            return pos + Vector3.Normalize(points[cur] - pos) * distToNewPos;
        }
        else
        {
            int prev_cur = cur;
            // Otherwise path points are walked, ignoring switch states, summing segment lengths;
            // remainDist keeps what was still needed before the last segment was added, so the
            // result lies on segment prev_cur to cur. Example: pos at points[cur], segments of 10
            // and 20, distToNewPos 25: first pass remainDist 25, dist 10; second pass remainDist
            // 15, dist 30; the result is 15 units past the first point reached, and point is the
            // second.
            while (dist < distToNewPos)
            {
                prev_cur = cur;
                cur = PathAnalizer.PA.get_next_point_without_switches_state(cur, increment);
                remainDist = distToNewPos - dist;
                dist += Vector3.Magnitude(points[cur] - points[prev_cur]);
            }
            point = cur;
            return points[prev_cur] + Vector3.Normalize(points[cur] - points[prev_cur]) * remainDist;
        }
    }
    #endregion

    #region GETTERS
    public int GetTrackDamageObjOnMapCount()
    {
        int count = 0;
        for (int i = 0; i < trackDamagePool.Length; i++)
        {
            if (trackDamagePool[i].gameObject.activeSelf)
            {
                count++;
            }
        }

        return count;
    }

    public int GetTrackDamageObjForRepair()
    {
        // Returns the first active slot that no train has claimed, or -1 if there is none.
        for (int i = 0; i < trackDamagePool.Length; i++)
        {
            if (trackDamagePool[i].gameObject.activeSelf && trackDamagePool[i].train_id_Target == -1)
            {
                return i;
            }
        }

        return -1;
    }
    public int GetClosestTrackDamageObjForRepair(Vector3 pos, int cur)
    {
        float distMin = float.MaxValue;
        float dist;
        int val = -1;
        for (int i = 0; i < trackDamagePool.Length; i++)
        {
            // Slots whose point has the same points_path value as cur are skipped; among the rest,
            // the nearest by squared distance wins.
            if (trackDamagePool[i].gameObject.activeSelf && trackDamagePool[i].train_id_Target == -1 && points_path[cur] != points_path[trackDamagePool[i].point])
            {
                dist = Vector3.SqrMagnitude(pos - trackDamagePool[i].pos);
                if (dist < distMin)
                {
                    distMin = dist;
                    val = i;
                }
            }
        }

        return val;
    }

    /// <summary>
    /// Получает номер трека, который выбран поездом.
    /// </summary>
    public int GetTargetTrainID(int objNum)
    {
        return trackDamagePool[objNum].train_id_Target;
    }
    /// <summary>
    /// Получает доступный трек дефект.
    /// </summary>
    private int GetFreeTrackDamageObj()
    {
        for (int i = 0; i < trackDamagePool.Length; i++)
        {
            if (!trackDamagePool[i].gameObject.activeSelf)
            {
                return i;
            }
        }

        return -1;
    }
    /// <summary>
    /// Получает трек дефект вблизи указанной позиции и точки пути.
    /// </summary>
    public int FindNearTrackDamageObj(Vector3 pos, int point)
    {
        for (int i = 0; i < trackDamagePool.Length; i++)
        {
            // A match needs an index within 4 points and a world distance under 15 units; the
            // first match in slot order is returned.
            if (trackDamagePool[i].gameObject.activeSelf && Mathf.Abs(trackDamagePool[i].point - point) < 5 && Vector3.Distance(pos, trackDamagePool[i].transform.position) < 15)
            {
                return i;
            }
        }

        return -1;
    }
    #endregion

    #region OBJECT
    /// <summary>
    /// Удаляет трек дефект.
    /// </summary>
    /// <param name="objNum">Номер трек дефекта</param>
    /// <param name="byDummy">Индикатор исправления трек дефекта ботом</param>
    public void RemoveTrackDamage(int objNum, bool byDummy)
    {
        // The removal runs synchronously up to its first yield, so the slot is already inactive
        // when this returns.
        StartCoroutine(RemoveTrackDamageCoroutine(objNum));
        last_damage_removed_by_dummy = byDummy;
    }
    /// <summary>
    /// Получает состояние трек дефекта.
    /// </summary>
    /// <param name="objNum">Номер трек дефекта</param>
    /// <returns></returns>
    public bool GetTrackDamageState(int objNum)
    {
        // Out-of-range indices give false instead of throwing.
        return objNum >= 0 && objNum < trackDamagePool.Length && trackDamagePool[objNum].gameObject.activeSelf;
    }
    private IEnumerator RemoveTrackDamageCoroutine(int objNum)
    {
        // Limit -1 hides the slot and restores initial limits in the blocks around it, which also
        // clears limits that nearby damages had written into the same blocks.
        StartCoroutine(SetTrackDamage(objNum, trackDamagePool[objNum].point, trackDamagePool[objNum].pos, -1, trackDamagePool[objNum].distToSetLimit));
        Vector3 pos = trackDamagePool[objNum].pos;
        for (int i = 0; i < trackDamagePool.Length; i++)
        {
            if (i != objNum)
            {
                if (trackDamagePool[i].gameObject.activeSelf)
                {
                    // Active damages within distToSetLimit + 500 (1500 units with the default,
                    // compared squared) get their limits written again with the default
                    // speedLimit, each after the current walk finishes.
                    if (Vector3.SqrMagnitude(pos - trackDamagePool[i].pos) < Mathf.Pow(distToSetLimit + 500, 2))
                    {
                        while (setTrackDamage_running)
                        {
                            yield return delay;
                        }

                        StartCoroutine(SetTrackDamage(i, trackDamagePool[i].point, trackDamagePool[i].pos, speedLimit, trackDamagePool[i].distToSetLimit));
                    }
                    yield return null;
                }
            }
        }
    }
    #endregion

    #region SETTERS
    /// <summary>
    /// Устанавливает прозрачность трек дефекта. Используется для анимации.
    /// </summary>
    public void SetOpacity(int objNum, float opacity)
    {
        trackDamagePool[objNum].SetOpacity(opacity);
    }
    #endregion

    #region TRACK DAMAGE OPERATION
    /// <summary>
    /// Устанавливает параметры трек дефекта.
    /// </summary>
    /// <param name="objNum">Номер объекта трека</param>
    /// <param name="point">Точка пути</param>
    /// <param name="pos">Позиция</param>
    /// <param name="speedLimit">Ограничение скорости</param>
    /// <param name="maxDist">Расстояние распространения ограничения скорости вдоль пути</param>
    IEnumerator SetTrackDamage(int objNum, int point, Vector3 pos, int speedLimit, float maxDist)
    {
        // Set for the whole walk and cleared only at its end.
        setTrackDamage_running = true;

        int next_point = PathAnalizer.PA.get_next_point(point, 1);
        // Removal only hides the object; its stored data stays in place.
        if (speedLimit == -1)
        {
            trackDamagePool[objNum].gameObject.SetActive(false);
        }
        else
        {
            trackDamagePool[objNum].transform.position = pos;
            // Turns the sign toward the next path point so it lines up with the track.
            trackDamagePool[objNum].transform.LookAt(points[next_point]);
            trackDamagePool[objNum].objNum = objNum;
            trackDamagePool[objNum].point = point;
            trackDamagePool[objNum].pos = pos;
            trackDamagePool[objNum].distToSetLimit = maxDist;
            trackDamagePool[objNum].timer = controls.CTRL.timer;
            trackDamagePool[objNum].speedLimit = speedLimit;
            // Padded by 5 and squared so TrackDamageObj can compare it with velocity sqrMagnitude
            // without a square root; 28 gives 33 squared, 1089.
            trackDamagePool[objNum].sqrSpeedLimit = Mathf.Pow(speedLimit + 5, 2);
            trackDamagePool[objNum].train_id_Target = -1;
            trackDamagePool[objNum].SetOpacity(1);
            trackDamagePool[objNum].ShowIcon(false);
            trackDamagePool[objNum].gameObject.SetActive(true);
        }
        yield return null;
        //Далее
        int counter = 0;
        float dist = 0;
        int curPoint = point;
        bool exitCondition = true;
        int semaphoreCount = 0;
        // Forward walk: at each semaphore point the block limit is lowered to speedLimit when it
        // is higher or -1, so the strictest limit wins; on removal it is reset to its initial
        // value. The walk stops at the first semaphore past maxDist once at least two semaphores
        // have been passed.
        while (exitCondition)
        {
            next_point = PathAnalizer.PA.get_next_point_without_switches_state(curPoint, 1);
            dist += Vector3.Distance(points[curPoint], points[next_point]);

            if (semaphore[next_point] != -1)
            {
                if (speedLimit != -1)
                {
                    if (speed_limit_in_block[next_point][0] > speedLimit || speed_limit_in_block[next_point][0] == -1)
                    {
                        speed_limit_in_block[next_point][0] = speedLimit;
                    }
                }
                else
                {
                    speed_limit_in_block[next_point][0] = speed_limit_in_block_init[next_point][0];
                }

                semaphoreCount++;
                if (dist > maxDist && semaphoreCount >= 2)
                {
                    exitCondition = false;
                }
            }
            curPoint = next_point;
            counter++;
            // Yields every 5 points so long walks are spread over frames.
            if (counter % 5 == 0)
            {
                yield return null;
            }
        }
        //Назад
        yield return null;
        counter = 0;
        dist = 0;
        curPoint = point;
        exitCondition = true;
        semaphoreCount = 0;
        // The same walk backwards along the path, with its counters reset.
        while (exitCondition)
        {
            next_point = PathAnalizer.PA.get_next_point_without_switches_state(curPoint, -1);
            dist += Vector3.Distance(points[curPoint], points[next_point]);

            if (semaphore[next_point] != -1)
            {
                if (speedLimit != -1)
                {
                    if (speed_limit_in_block[next_point][0] > speedLimit || speed_limit_in_block[next_point][0] == -1)
                    {
                        speed_limit_in_block[next_point][0] = speedLimit;
                    }
                }
                else
                {
                    speed_limit_in_block[next_point][0] = speed_limit_in_block_init[next_point][0];
                }

                semaphoreCount++;
                if (dist > maxDist && semaphoreCount >= 2)
                {
                    exitCondition = false;
                }
            }
            curPoint = next_point;
            counter++;
            if (counter % 5 == 0)
            {
                yield return null;
            }
        }

        setTrackDamage_running = false;
    }
    #endregion

    #region TEST
    private void Update()
    {
    }
    #endregion
}
