/*
 * Owns a fixed pool of 300 Snowdrift objects, lays runs of them along track points, and saves and
 * restores their state. Start reads the level's cluster file and builds the pool.
 * RandomSnowdriftsGenerator then hides far drifts, waits, picks a cluster far from the train and
 * runs GenerateSnowdrifts once per cluster start point, walking the track with GetPos.
 * randomSnowdriftsGeneratorState records the generator's phase from 0 to 3 and is saved with the
 * game, while generateSnowdrifts_running is the handshake between the generator and each
 * GenerateSnowdrifts run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

public class Snowdrifts : MonoBehaviour, IDataPersistence {
  public static Snowdrifts SD;

  private Snowdrift[] snowdriftPool;
  private Vector3[] points;
  public List<Clusters> clusters;
  /// <summary>
  /// Upper bound of the random spacing between neighbouring drifts; also used to reserve room for a
  /// full run when the offset is chosen.
  /// </summary>
  public static float maxDriftsDistance = 6.0f;

  private int randomSnowdriftsGeneratorState;

  private WaitForSeconds delay = new WaitForSeconds(1.0f);

  public bool generateSnowdrifts_running;

  /// <summary>
  /// Expects the pool to exist, so Start must have run, and data.snowdrifts to hold at least one
  /// entry per pool slot. A one-element flag array is the compact form written by SaveData: true
  /// means fully cleaned, and false leaves the drift as it is.
  /// </summary>
  public void LoadData(ref GameData data) {
    if (data.snowdrifts == null) {
      return;
    }

    for (int i = 0; i < snowdriftPool.Length; i++) {
      snowdriftPool[i].gameObject.SetActive(data.snowdrifts[i].enabled);

      if (data.snowdrifts[i].enabled) {
        if (data.snowdrifts[i].vertexCleaned.Length == 1) {
          if (data.snowdrifts[i].vertexCleaned[0]) {
            snowdriftPool[i].CleanAllVertex();
          }
        }
        else {
          snowdriftPool[i].CleanSomeVertex(data.snowdrifts[i].vertexCleaned);
        }

        snowdriftPool[i].transform.position = data.snowdrifts[i].position;
        snowdriftPool[i].transform.rotation = data.snowdrifts[i].rotation;
        snowdriftPool[i].SetOpacity(data.snowdrifts[i].opacity);
        // SetPos comes last so the cached vertex world positions match the restored position and
        // rotation.
        snowdriftPool[i].SetPos();
      }
    }

    // State 2 means the save happened while drifts were still being laid, so every drift is hidden
    // instead of restoring a half-built run.
    if (data.randomSnowdriftsGeneratorState == 2) {
      for (int i = 0; i < snowdriftPool.Length; i++) {
        snowdriftPool[i].gameObject.SetActive(false);
      }
    }
  }

  public void SaveData(ref GameData data) {
    data.snowdrifts = new SnowdriftsData[snowdriftPool.Length];
    data.randomSnowdriftsGeneratorState = randomSnowdriftsGeneratorState;

    for (int i = 0; i < snowdriftPool.Length; i++) {
      data.snowdrifts[i] = new SnowdriftsData();
      data.snowdrifts[i].enabled = snowdriftPool[i].gameObject.activeSelf;

      if (snowdriftPool[i].gameObject.activeSelf) {
        int result = snowdriftPool[i].IsSnowDriftFullyClearOrFullyNotClear();

        if (result != 0) {
          // Result 1 (nothing cleaned) is stored as false and -1 (all cleaned) as true, matching
          // the one-element case in LoadData.
          data.snowdrifts[i].vertexCleaned = new bool[1] { result == 1 ? false : true };
        } else {
          // Stores the drift's own array, not a copy.
          data.snowdrifts[i].vertexCleaned = snowdriftPool[i].GetCleanedVertex();
        }

        data.snowdrifts[i].position = snowdriftPool[i].transform.position;
        data.snowdrifts[i].rotation = snowdriftPool[i].transform.rotation;
        data.snowdrifts[i].opacity = snowdriftPool[i].GetOpacity();
      }
    }
  }

  void Awake() {
    if (SD != null) {
      GameObject.Destroy(SD);
      SD = this;
    } else {
      SD = this;
    }
  }

  void OnDestroy() {
    if (SD == this) {
      SD = null;
    }
  }

  /// <summary>
  /// Stops any running generator, resets and hides every drift, and in free hunt mode starts a
  /// fresh generator run.
  /// </summary>
  public void Restart() {
    StopAllCoroutines();
    generateSnowdrifts_running = false;
    for (int i = 0; i < snowdriftPool.Length; i++) {
      snowdriftPool[i].ReInit();
      snowdriftPool[i].gameObject.SetActive(false);
    }

    if (controls.CTRL.free_hunt_mode) {
      StartCoroutine(RandomSnowdriftsGenerator());
    }
  }

  /// <summary>
  /// After a one-second wait, starts the random generator only if every drift is clear; any
  /// uncleared drift ends the coroutine.
  /// </summary>
  public IEnumerator StartAfterLoad() {
    yield return delay;

    for (int i = 0; i < snowdriftPool.Length; i++) {
      if (SD.GetSnowdriftIsClear(i) == false) {
        yield break;
      }
    }

    yield return delay;

    RunRandomSnowdriftsGenerator();
  }

  public int GetSnowdriftsCount() {
    return snowdriftPool.Length;
  }

  public bool GetSnowdriftIsClear(int index) {
    if (!snowdriftPool[index].gameObject.activeSelf) {
      return true;
    }

    return snowdriftPool[index].IsClear();
  }

  /// <summary>
  /// With no arguments, scans the whole pool. With a start index, the end index is inclusive, so
  /// (10, 14) checks slots 10 to 14. Returns -1 when every checked drift is clear.
  /// </summary>
  public int GetFirstSnowdriftNotClear(int indexStart = -1, int indexEnd = -1) {
    if (indexStart == -1) {
      indexStart = 0;
      indexEnd = snowdriftPool.Length;
    }
    else {
      indexEnd++;
    }

    int index = -1;

    for (int i = indexStart; i < indexEnd; i++) {
      if (snowdriftPool[i].IsClear() == false) {
        index = i;
        break;
      }
    }

    return index;
  }

  public Vector3 GetSnowdriftPosition(int index) {
    return snowdriftPool[index].transform.position;
  }

  private GameObject snowdriftsicon;
  public void ShowMinimapIcon(bool show, int index) {
    snowdriftsicon.SetActive(show);

    if (show) {
      snowdriftsicon.transform.position = snowdriftPool[index].transform.position;
    }
  }

  /// <summary>
  /// Uses the same range rule as GetFirstSnowdriftNotClear.
  /// </summary>
  public void SetDriftsToSelected(int indexStart = -1, int indexEnd = -1) {
    if (indexStart == -1) {
      indexStart = 0;
      indexEnd = snowdriftPool.Length;
    } else {
      indexEnd++;
    }

    for (int i = indexStart; i < indexEnd; i++) {
      snowdriftPool[i].SetToSelected();
    }
  }

  public void SetDriftsToUnselected() {
    for (int i = 0; i < snowdriftPool.Length; i++) {
      snowdriftPool[i].SetToUnselected();
    }
  }

  void Start() {
    clusters = new List<Clusters>();

    // Each line of the cluster file holds colon-separated triples of start point, increment and
    // between value, followed by one distance. For example, "12:1:0.5:40:-1:-1:120" gives (7 - 1)
    // / 3 = 2 triples and a distance of 120.
    TextAsset text = Resources.Load<TextAsset>("terrain/" + GameObject.Find("objects").GetComponent<ObjectsGenerator>().Level_name + "_snow_clusters");
    MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(text.text));
    StreamReader reader = new StreamReader(stream);

    char[] charSeparatorsCheckPoints = new char[] { ':' };

    string line = reader.ReadLine();
    string[] ar;

    while (line != null) {
      ar = line.Split(charSeparatorsCheckPoints);

      int[] points = new int[(ar.Length - 1) / 3];
      int[] increments = new int[(ar.Length - 1) / 3];
      float[] betweens = new float[(ar.Length - 1) / 3];

      for (int i = 0; i < points.Length; i++) {
        points[i] = int.Parse(ar[i * 3]);
        increments[i] = int.Parse(ar[i * 3 + 1]);
        betweens[i] = float.Parse(ar[i * 3 + 2], CultureInfo.InvariantCulture);
      }

      float distance = float.Parse(ar[ar.Length - 1], CultureInfo.InvariantCulture);

      clusters.Add(new Clusters(points, increments, betweens, distance));

      line = reader.ReadLine();
    }

    stream.Dispose();
    reader.Close();

    points = PathAnalizer.PA.points;

    GameObject parent = new GameObject();
    parent.name = "Snowdrifts";
    // Slot 0 is loaded from resources and the other slots are cloned from it before it is
    // initialised. The "_0" suffix is added after the loop so the clones do not inherit it.
    snowdriftPool = new Snowdrift[300];
    snowdriftPool[0] = (Instantiate(Resources.Load("sugrob")) as GameObject).GetComponent<Snowdrift>();
    snowdriftPool[0].transform.parent = parent.transform;
    snowdriftPool[0].name = snowdriftPool[0].name.Replace("(Clone)", "");

    for (int i = 1; i < snowdriftPool.Length; i++) {
      snowdriftPool[i] = Instantiate(snowdriftPool[0]);
      snowdriftPool[i].transform.parent = parent.transform;
      snowdriftPool[i].gameObject.name = snowdriftPool[0].gameObject.name;
      snowdriftPool[i].gameObject.name += "_" + i;
      snowdriftPool[i].Init();

      snowdriftPool[i].gameObject.SetActive(false);
    }

    snowdriftPool[0].gameObject.name += "_0";
    snowdriftPool[0].Init();
    snowdriftPool[0].gameObject.SetActive(false);

    snowdriftsicon = Instantiate(Resources.Load("Snowdrifts_Icon", typeof(GameObject))) as GameObject;
    snowdriftsicon.SetActive(false);

    // Seeds Unity's random generator with the current millisecond, a value from 0 to 999.
    UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);
  }

  public void RunRandomSnowdriftsGenerator() {
    // The generator starts only once mission_complete_value has reached 17.
    if (controls.CTRL.mission_complete_value >= 17) {
      StartCoroutine(RandomSnowdriftsGenerator());
    }
  }

  /// <summary>
  /// Phase 0: once a second, deactivates active drifts whose squared distance to the train exceeds
  /// 2,500,000 (about 1581 units). Repeats until none stay active, yielding one frame per active
  /// drift.
  /// </summary>
  public IEnumerator RandomSnowdriftsGenerator() {
    randomSnowdriftsGeneratorState = 0;

    bool allDisabled = false;

    while (allDisabled == false) {
      yield return delay;

      allDisabled = true;

      for (int i = 0; i < snowdriftPool.Length; i++) {
        if (snowdriftPool[i].gameObject.activeSelf) {
          if ((controls.CTRL.train.pos - snowdriftPool[i].transform.position).sqrMagnitude > 2500000) {
            snowdriftPool[i].gameObject.SetActive(false);
          } else {
            allDisabled = false;
          }

          yield return null;
        }
      }
    }

    // Phase 1: a random pause of 90 to 365 seconds before the new run.
    randomSnowdriftsGeneratorState = 1;

    WaitForSeconds startDelay = new WaitForSeconds(UnityEngine.Random.Range(90f, 365f));
    yield return startDelay;

    bool nearMainTrain = true;
    int cluster = UnityEngine.Random.Range(0, clusters.Count);
    // Drifts per start point share the pool equally. The offset is random within whatever cluster
    // distance is left after lineCount * 6 units, with a negative remainder clamped to 0; e.g. 3
    // points and a distance of 800 give lineCount 100 and an offset of up to 200.
    int lineCount = snowdriftPool.Length / clusters[cluster].points.Length;
    float offset = UnityEngine.Random.value * Mathf.Clamp(clusters[cluster].distance - lineCount * maxDriftsDistance, 0, float.MaxValue);

    // Re-picks a cluster and offset, one try per frame, until the run would start more than about
    // 1581 units from the train.
    while (nearMainTrain) {
      if (DistFromSelectedPointToTrain(cluster, offset) > 2500000) {
        nearMainTrain = false;
      } else {
        cluster = UnityEngine.Random.Range(0, clusters.Count);
        lineCount = snowdriftPool.Length / clusters[cluster].points.Length;
        offset = UnityEngine.Random.value * Mathf.Clamp(clusters[cluster].distance - lineCount * maxDriftsDistance, 0, float.MaxValue);
      }

      yield return null;
    }

    randomSnowdriftsGeneratorState = 2;

    for (int i = 0; i < clusters[cluster].points.Length; i++) {
      // StartCoroutine runs GenerateSnowdrifts up to its first yield at once, so the flag is
      // already true when the wait loop checks it; runs for different start points therefore never
      // overlap.
      StartCoroutine(GenerateSnowdrifts(clusters[cluster].points[i], clusters[cluster].increment[i], clusters[cluster].between[i], lineCount, offset));

      while (generateSnowdrifts_running) {
        yield return delay;
      }
    }

    if (controls.CTRL.free_hunt_mode) {
      controls.CTRL.generate_snow_clean_task();
      ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["needs_to_clean_snow"], 0);
      Messages.MES.add_message(LocalDictionary.dictionary["needs_to_clean_snow"], 3);
    }

    randomSnowdriftsGeneratorState = 3;
  }

  /// <summary>
  /// Lays driftsNumber drifts along the track from startPoint in the direction set by increment,
  /// using the first inactive pool slots. The first drift sits at fraction betweenValue of the
  /// first segment (random when negative), and each one after that lies 2.5 to 6 units further on,
  /// with the first also pushed by offset. Stops early when the pool runs out.
  /// </summary>
  public IEnumerator GenerateSnowdrifts(int startPoint, int increment, float betweenValue, int driftsNumber, float offset = 0f) {
    generateSnowdrifts_running = true;

    int point = startPoint;
    point = PathAnalizer.PA.get_next_point_without_switches_state(startPoint, increment);
    Vector3 pos;

    if (betweenValue < 0) {
      pos = points[startPoint] + Vector3.Normalize(points[point] - points[startPoint]) * UnityEngine.Random.value * Vector3.Magnitude(points[point] - points[startPoint]);
    } else {
      pos = points[startPoint] + Vector3.Normalize(points[point] - points[startPoint]) * betweenValue * Vector3.Magnitude(points[point] - points[startPoint]);
    }

    float rndAmp = 0.2f;
    int startIndex = 0;

    // Takes the first inactive slot and fills onward from it, so the slots after it are treated as
    // free.
    for (int i = 0; i < snowdriftPool.Length; i++) {
      if (!snowdriftPool[i].gameObject.activeSelf) {
        startIndex = i;
        break;
      }
    }

    for (int i = startIndex; i < driftsNumber + startIndex; i++) {
      if (i >= snowdriftPool.Length) {
        generateSnowdrifts_running = false;
        yield break;
      }

      // Fades both ends of the run: opacity is Lerp(0.4, 1, k / 7) * Lerp(0.4, 1, (n - k) / 7) for
      // drift k of n. With n = 20, the first drift gets 0.4, the eighth 1.0 and the last about
      // 0.49.
      snowdriftPool[i].SetOpacity(Mathf.Lerp(0.4f, 1.0f, (i - startIndex) / 7.0f) * Mathf.Lerp(0.4f, 1.0f, ((driftsNumber + startIndex) - i) / 7.0f));

      float dist = UnityEngine.Random.Range(2.5f, maxDriftsDistance);

      if (i == startIndex) {
        dist += offset;
      }

      pos = GetPos(point, increment, dist, pos, out point);
      Vector3 newPos = pos + new Vector3(UnityEngine.Random.Range(-rndAmp, rndAmp), UnityEngine.Random.Range(-0.05f, 0), UnityEngine.Random.Range(-rndAmp, rndAmp));
      snowdriftPool[i].transform.position = newPos;
      // Rotate adds a random yaw to whatever rotation the pooled drift already had.
      snowdriftPool[i].transform.Rotate(Vector3.up, UnityEngine.Random.Range(-360f, 360f));

      snowdriftPool[i].gameObject.SetActive(true);
      // ReInit comes after the move so the cached vertex world positions follow the new placement.
      snowdriftPool[i].ReInit();

      yield return null;
    }

    generateSnowdrifts_running = false;
  }

  /// <summary>
  /// Squared distance from the train to the point reached by walking offset units from the
  /// cluster's first start point.
  /// </summary>
  private float DistFromSelectedPointToTrain(int cluster, float offset) {
    int point;
    Vector3 pos = points[clusters[cluster].points[0]];
    pos = GetPos(clusters[cluster].points[0], clusters[cluster].increment[0], offset, pos, out point);
    return (pos - controls.CTRL.train.pos).sqrMagnitude;
  }

  /// <summary>
  /// Moves distToNewPos along the track from pos, which lies on the way to points[cur]. If the
  /// current segment is long enough, it moves along it. Otherwise it steps through the following
  /// points, adding segment lengths until the total passes the target, and places the result on the
  /// last segment at the remaining distance. Example: pos is 2 units from cur and the next segment
  /// is 4 long, so a request of 5 yields a point 3 units past cur. point returns the point being
  /// headed toward, for use in the next call.
  /// </summary>
  private Vector3 GetPos(int cur, int increment, float distToNewPos, Vector3 pos, out int point) {
    float distToSdriftFromLastPos = Vector3.Magnitude(points[cur] - pos);
    float betweenValue = 0;

    if (distToSdriftFromLastPos >= distToNewPos) {
      point = cur;
      return pos + Vector3.Normalize(points[cur] - pos) * distToNewPos;
    } else {
      int lastPoint = cur;

      while (distToSdriftFromLastPos < distToNewPos) {
        lastPoint = cur;
        cur = PathAnalizer.PA.get_next_point_without_switches_state(cur, increment);
        betweenValue = distToNewPos - distToSdriftFromLastPos;
        distToSdriftFromLastPos += Vector3.Magnitude(points[cur] - points[lastPoint]);
      }

      point = cur;
      return points[lastPoint] + Vector3.Normalize(points[cur] - points[lastPoint]) * betweenValue;
    }
  }

  public class Clusters {
    public int[] points;
    public int[] increment;
    public float[] between;
    public float distance;

    public Clusters(int[] _points, int[] _increment, float[] _between, float _distance) {
      points = _points;
      increment = _increment;
      between = _between;
      distance = _distance;
    }
  }
}
