/*
 * Keeps a fixed pool of 100 RailDirt objects, lays a run of them along the track path at a
 * randomly chosen spot, and saves or restores their state through GameData. Start reads cluster
 * entries from a per-level text resource, takes the path points from PathAnalizer and builds the
 * pool. RandomRaildirtGenerator clears the pool, waits 180–480 seconds and picks a cluster line
 * far from the train and off a station. It then runs GenerateRaildirt, which walks the path with
 * GetPos to place each dirt 4–7 units after the previous one. randomRaildirtGeneratorState (0
 * clearing, 1 waiting, 2 placing, 3 done) is saved so that a placement cut off mid-run is
 * discarded on load.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static controls;
using System.IO;
using System.Text;
using System.Globalization;

public class RailDirtGenerator : MonoBehaviour, IDataPersistence
{
    //Public static
    public static RailDirtGenerator RDG = null;

    //Public values
    public static float minDirtDistance = 4f;
    public static float maxDirtDistance = 7f;

    //Public lists
    public List<Clusters> clusters;
    /// <summary>
    /// One parsed line of the clusters resource: points, increment and between are parallel arrays
    /// indexed by the same line number, and distance is shared by all lines of the cluster.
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

    //Waits
    WaitForSeconds delay = new WaitForSeconds(1f);

    //Private arrays
    RailDirt[] raildirtPool;
    Vector3[] points;

    //Private vars
    int randomRaildirtGeneratorState = 0;
    /// <summary>
    /// Increment of the last generated run; GetFirstRailDirtNotClear scans the pool forwards when
    /// it is 1 and backwards otherwise.
    /// </summary>
    public int generationIncrement = 1;
    public bool generateRaildirt_running = false;

    //Objects
    private GameObject raildirticon;

    /// <summary>
    /// Expects data.raildirts to hold at least one entry per pool slot. Only enabled entries get
    /// their transform and opacity restored, and an opacity under 0.02 also turns off the collider
    /// and minimap render. posOnPath is restored for every slot.
    /// </summary>
    public void LoadData(ref GameData data)
    {
        if (data.raildirts == null) return;
        for(int i = 0; i < raildirtPool.Length; i++)
        {
            if (data.raildirts[i].enabled)
            {
                raildirtPool[i].gameObject.SetActive(data.raildirts[i].enabled);
                if(data.raildirts[i].opacity < 0.02f) raildirtPool[i].DisableColliderAndMinimapRender();
                raildirtPool[i].transform.position = data.raildirts[i].position;
                raildirtPool[i].transform.rotation = data.raildirts[i].rotation;
                raildirtPool[i].SetOpacity(data.raildirts[i].opacity);
            }
            else raildirtPool[i].gameObject.SetActive(false);
            raildirtPool[i].posOnPath = data.raildirts[i].posOnPath;
        }
        generationIncrement = data.generationIncrement;
        //If raildirt generator state == 2 - place was chosen but generation was not finished, so disable all raildirts
        if(data.randomRaildirtGeneratorState == 2) for(int i = 0; i < raildirtPool.Length; i++) raildirtPool[i].gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Position, rotation and opacity are written only for active dirts, so inactive entries keep
    /// the defaults of a new RailDirtData.
    /// </summary>
    public void SaveData(ref GameData data)
    {
        data.generationIncrement = generationIncrement;
        data.raildirts = new RailDirtData[raildirtPool.Length];
        data.randomRaildirtGeneratorState = randomRaildirtGeneratorState;
        for (int i = 0; i < raildirtPool.Length; i++)
        {
            data.raildirts[i] = new RailDirtData();
            data.raildirts[i].enabled = raildirtPool[i].gameObject.activeSelf;
            if (raildirtPool[i].gameObject.activeSelf)
            {
                data.raildirts[i].position = raildirtPool[i].transform.position;
                data.raildirts[i].rotation = raildirtPool[i].transform.rotation;
                data.raildirts[i].opacity = raildirtPool[i].GetOpacity();
            }
            data.raildirts[i].posOnPath = raildirtPool[i].posOnPath;
        }
    }

    //Singleton
    void Awake()
    {
        //If RDG is already exist - delete
        if (RDG != null)
        {
            // Destroy on the old component removes only that component, not its GameObject; the
            // new instance then takes the slot.
            Destroy(RDG);
            RDG = this;
        }
        else RDG = this;
    }

    void OnDestroy()
    {
        // Compared first so that destroying a replaced instance does not clear the reference to
        // its replacement.
        if(RDG == this) RDG = null;
    }

    /// <summary>
    /// StopAllCoroutines also halts a GenerateRaildirt that is running, so its running flag has to
    /// be reset by hand here.
    /// </summary>
    public void Restart()
    {
        //Stop all, disable raildirts
        StopAllCoroutines();
        generateRaildirt_running = false;
        for (int i = 0; i < raildirtPool.Length; i++) raildirtPool[i].gameObject.SetActive(false);
        if (CTRL.free_hunt_mode) StartCoroutine(RandomRaildirtGenerator());
    }

    public IEnumerator StartAfterLoad()
    {
        //Wait for save loading
        yield return delay;
        //If some raildirt is not clear - raildirt generator not needed for now
        for (int i = 0; i < raildirtPool.Length; i++) if (!GetRailDirtIsClear(i)) yield break;
        //If all raildirts are clear - run raildirt generator after small delay. Fast run not needed because other managers are loading for that time
        yield return delay;
        RunRandomRaildirtGenerator();
    }

    //Determines if raildirt is clear or needs to be cleaned
    public bool GetRailDirtIsClear(int index)
    {
        if (!raildirtPool[index].gameObject.activeSelf) return true;
        return raildirtPool[index].IsClear();
    }

    public void RunRandomRaildirtGenerator()
    {
        // Random generation only starts once mission_complete_value has reached 28.
        if (CTRL.mission_complete_value >= 28f) StartCoroutine(RandomRaildirtGenerator());
    }

    /// <summary>
    /// Coroutine driving one full generation cycle; the state value it sets at each stage is what
    /// SaveData records.
    /// </summary>
    public IEnumerator RandomRaildirtGenerator()
    {
        randomRaildirtGeneratorState = 0;
        yield return delay;
        //Disable all railDirts if there are enabled
        for (int i = 0; i < raildirtPool.Length; i++)
        {
            if (raildirtPool[i].gameObject.activeSelf)
            {
                raildirtPool[i].gameObject.SetActive(false);
                // Yields once per disabled dirt to spread the work over frames.
                yield return null;
            }
        }
        randomRaildirtGeneratorState = 1;

        //Random delay time will separate raildirt generation from others
        yield return new WaitForSeconds(Random.Range(180f, 480f));
        //Wait for a good place: not on station and far enough from the train
        bool nearMainTrain = true;
        // First candidate; the loop below replaces it until it passes both checks.
        int cluster = Random.Range(0, clusters.Count);
        int line = Random.Range(0, clusters[cluster].points.Length);
        //Random start offset within the part of cluster distance that is not covered by raildirts
        float offset = Random.value * Mathf.Clamp(clusters[cluster].distance - raildirtPool.Length * maxDirtDistance, 0f, float.MaxValue);
        while (nearMainTrain)
        {
            //Far enough from the train and not on a station
            if (DistFromSelectedPointToTrain(cluster, offset) > 2500000 && !PathAnalizer.PA.check_point_is_on_station(clusters[cluster].points[line], 4)) nearMainTrain = false;
            else
            {
                //Pick another cluster, line and offset
                cluster = Random.Range(0, clusters.Count);
                line = Random.Range(0, clusters[cluster].points.Length);
                // Example: cluster distance 1000 minus 100 × 7 = 700 leaves an offset in [0, 300);
                // a cluster shorter than 700 is clamped to offset 0.
                offset = Random.value * Mathf.Clamp(clusters[cluster].distance - raildirtPool.Length * maxDirtDistance, 0f, float.MaxValue);
            }
            yield return null;
        }

        // A save taken from here until generation ends makes LoadData disable every dirt.
        randomRaildirtGeneratorState = 2;

        // Stored before generation starts so that saves and GetFirstRailDirtNotClear see the new
        // direction.
        generationIncrement = clusters[cluster].increment[line];
        // Requests one dirt per pool slot, starting from the first inactive slot.
        StartCoroutine(GenerateRaildirt(clusters[cluster].points[line], clusters[cluster].increment[line], clusters[cluster].between[line], raildirtPool.Length, offset));
        while (generateRaildirt_running) yield return delay;

        //If free hunt mode - generate raildirt cleaning task
        if (CTRL.free_hunt_mode)
        {
            // A cleaning task and its on-screen and message notices are raised only in free hunt
            // mode, after placement has finished.
            CTRL.generate_raildirt_clean_task();
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["needs_to_clean_dirt"], 0, 3.0f, false);
            //Add new messages and sms
            Messages.MES.add_message(LocalDictionary.dictionary["needs_to_clean_dirt"], 4);
        }
        randomRaildirtGeneratorState = 3;
    }

    /// <summary>
    /// Places up to driftsNumber dirts along the path from startPoint in direction increment,
    /// filling the pool from its first inactive slot. A value of -1 means the whole pool. Placement
    /// stops early at the end of the pool, and generateRaildirt_running stays true until the
    /// coroutine finishes.
    /// </summary>
    public IEnumerator GenerateRaildirt(int startPoint, int increment, float betweenValue, int driftsNumber, float offset)
    {
        //Start at the start point, go along the path and place raildirts at random distances
        generateRaildirt_running = true;
        int point = startPoint;
        // point is the far end of the first segment, and GetPos moves towards it.
        point = PathAnalizer.PA.get_next_point_without_switches_state(startPoint, increment);
        //Начальная позиция между стартовой и следующей точкой пути
        Vector3 pos;
        // A negative betweenValue picks a random fraction of the first segment. Otherwise
        // betweenValue is the fraction: with a 10-unit segment, 0.3 starts 3 units past
        // startPoint.
        if (betweenValue < 0) pos = points[startPoint] + Vector3.Normalize(points[point] - points[startPoint]) * Random.value * Vector3.Magnitude(points[point] - points[startPoint]);
        else pos = points[startPoint] + Vector3.Normalize(points[point] - points[startPoint]) * betweenValue * Vector3.Magnitude(points[point] - points[startPoint]);
        float rndAmp = 0.2f;
        Vector3 tmp;
        //If driftsNumber == -1 - generate ALL raildirts
        if (driftsNumber == -1)
        {
            driftsNumber = raildirtPool.Length;
        }
        
        // Stays 0 when every slot is active, so generation then overwrites from the first slot.
        int startIndex = 0;
        //Find index to start
        for (int i = 0; i < raildirtPool.Length; i++)
        {
            if (!raildirtPool[i].gameObject.activeSelf)
            {
                startIndex = i;
                break;
            }
        }

        // Example: with startIndex 40 and driftsNumber 100, i would run to 139, but the check
        // below ends the run at 100, so only 60 dirts are placed.
        for (int i = startIndex; i < driftsNumber + startIndex; i++)
        {
            if (i >= raildirtPool.Length)
            {
                generateRaildirt_running = false;
                yield break;
            }

            float distToNewPos = Random.Range(minDirtDistance, maxDirtDistance);
            //Add offset only for first new raildirt
            if(i == startIndex) distToNewPos += offset;
            // GetPos returns the segment end it stopped on through point, so the next dirt
            // continues from there.
            pos = GetPos(point, increment, distToNewPos, pos, out point);
            // Visible position is jittered ±0.2 horizontally and up to 0.05 downwards, while
            // posOnPath keeps the exact path position.
            tmp = pos + new Vector3(Random.Range(-rndAmp, rndAmp), Random.Range(-0.05f, 0f), Random.Range(-rndAmp, rndAmp));
            raildirtPool[i].transform.position = tmp;
            raildirtPool[i].posOnPath = pos;
            // Rotate adds to the slot's current rotation instead of setting a fresh one.
            raildirtPool[i].transform.Rotate(Vector3.up, Random.Range(-360f, 360f));
            raildirtPool[i].gameObject.SetActive(true);
            raildirtPool[i].ReInit();
            // Opacity is set after ReInit, to a random value from 0.75 to 0.9.
            raildirtPool[i].SetOpacity(Random.Range(0.75f, 0.9f));
            yield return null;
        }
        generateRaildirt_running = false;
    }

    private float DistFromSelectedPointToTrain(int cluster, float offset)
    {
        int tmp;
        Vector3 pos = points[clusters[cluster].points[0]];
        //Get pos offset to needed distance
        pos = GetPos(clusters[cluster].points[0], clusters[cluster].increment[0], offset, pos, out tmp);
        return Vector3.SqrMagnitude(pos - CTRL.train.pos);
    }

    /// <summary>
    /// Moves distToNewPos along the path from pos towards points[cur], stepping to further points
    /// while the remaining distance runs short. Example: pos 2 units before cur, 5 wanted, next
    /// segment 10 long: remainingDist 2 &lt; 5, step on with offset 3, remainingDist becomes 12,
    /// and the result lies 3 units past the old cur.
    /// </summary>
    private Vector3 GetPos(int cur, int increment, float distToNewPos, Vector3 pos, out int point)
    {
        //Start with remaining distance from current position to the next path point
        float remainingDist = Vector3.Magnitude(points[cur] - pos);
        //Additional begin point offset
        float offset = 0;
        
        //If remainingDist >= needed dist, just generate new possition by offseting in current direction line
        if (remainingDist >= distToNewPos)
        {
            point = cur;
            return pos + Vector3.Normalize(points[cur] - pos) * distToNewPos;
        }
        else
        {
            int prev = cur;
            while(remainingDist < distToNewPos)
            {
                prev = cur;
                cur = PathAnalizer.PA.get_next_point_without_switches_state(cur, increment);
                // Taken before the segment length is added, so it is the distance still needed
                // past prev.
                offset = distToNewPos - remainingDist;
                remainingDist += Vector3.Magnitude(points[cur] - points[prev]);
            }

            //Find position with new offset between cur and prev points
            //Then return point = cur and new pos
            point = cur;
            return points[prev] + Vector3.Normalize(points[cur] - points[prev]) * offset;
        }
    }

    // Use this for initialization
    void Start()
    {
        
        clusters = new List<Clusters>();
        string[] st;
        string fullname = GameObject.Find("objects").GetComponent<ObjectsGenerator>().Level_name + "_snow_clusters";
        
        // Each line of the resource is parsed as one Clusters entry.
        MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(Resources.Load<TextAsset>("terrain/" + fullname).text));
        StreamReader file = new StreamReader(stream);

        char[] a = ":".ToCharArray();
        string s = file.ReadLine();
        while (s != null)
        {
            st = s.Split(a);
            // Fields come in triples of point, increment and between, plus one final distance.
            // Example: 7 fields give (7 − 1) / 3 = 2 lines, and field 6 is the distance.
            int[] pnts = new int[(st.Length - 1) / 3];
            int[] incr = new int[(st.Length - 1) / 3];
            float[] btw = new float[(st.Length - 1) / 3];
            for (int i = 0; i < pnts.Length; i++)
            {
                pnts[i] = int.Parse(st[i * 3 + 0]);
                incr[i] = int.Parse(st[i * 3 + 1]);
                btw[i] = float.Parse(st[i * 3 + 2], CultureInfo.InvariantCulture);

            }
            float dist = float.Parse(st[st.Length - 1], CultureInfo.InvariantCulture);
            clusters.Add(new Clusters(pnts, incr, btw, dist));
            s = file.ReadLine();
        }

        stream.Dispose();
        file.Close();
        points = PathAnalizer.PA.points;

        GameObject raildirtParent = new GameObject();
        raildirtParent.name = "RailDirtPool";
        // Pool size also fixes the save array length and the path length reserved for the start
        // offset.
        raildirtPool = new RailDirt[100];
        raildirtPool[0] = (Instantiate(Resources.Load("RailDirt")) as GameObject).GetComponent<RailDirt>();
        raildirtPool[0].transform.parent = raildirtParent.transform;
        raildirtPool[0].name = raildirtPool[0].name.Replace("(Clone)", "");
        for (int i = 1; i < raildirtPool.Length; i++)
        {
            // Clones copy slot 0, which is renamed and initialised only after this loop, so the
            // clones do not inherit its "_0" suffix.
            raildirtPool[i] = Instantiate(raildirtPool[0]);
            raildirtPool[i].transform.parent = raildirtParent.transform;
            raildirtPool[i].gameObject.name = raildirtPool[0].gameObject.name;
            raildirtPool[i].gameObject.name += "_" + i.ToString();
            raildirtPool[i].Init();
            raildirtPool[i].gameObject.SetActive(false);
        }

        raildirtPool[0].gameObject.name += "_0";
        raildirtPool[0].Init();
        raildirtPool[0].gameObject.SetActive(false);

        // One icon is shared by all dirts and moved by ShowMinimapIcon.
        raildirticon = Instantiate(Resources.Load("RailDirt_Icon")) as GameObject;
        raildirticon.SetActive(false);
        // Reseeds Unity's random generator from the current millisecond.
        Random.InitState(System.DateTime.Now.Millisecond);;
    }

    public int GetRailDirtsCount() { return raildirtPool.Length; }

    /// <summary>
    /// Returns -1 when no dirt is unclear; unlike GetRailDirtIsClear, it does not check whether a
    /// slot is active.
    /// </summary>
    public int GetFirstRailDirtNotClear()
    {
        if (generationIncrement == 1)
        {
            for (int i = 0; i < raildirtPool.Length; i++)
            {
                if (!raildirtPool[i].IsClear()) return i;
            }
        }
        else {
            for (int i = raildirtPool.Length - 1; i >= 0; i--)
            {
                if (!raildirtPool[i].IsClear()) return i;
            }
        }
        return -1;
    }

    public Vector3 GetRailDirtPositionOnPath(int index) { return raildirtPool[index].posOnPath; }
    public Vector3 GetRailDirtPosition(int index) { return raildirtPool[index].transform.position; }

    public void ShowMinimapIcon(bool show, int index)
    {
        raildirticon.SetActive(show);
        if (show) raildirticon.transform.position = raildirtPool[index].transform.position;
    }

    public void SetDriftsToSelected()
    {
        for (int i = 0; i < raildirtPool.Length; i++) raildirtPool[i].SetToSelected();
    }

    public void SetDriftsToUnselected()
    {
        for (int i = 0; i < raildirtPool.Length; i++) raildirtPool[i].SetToUnselected();
    }
}
