/*
 * Spawns background trains along one path when play starts. Awake first shuffles train types into
 * evenly spaced slots using the inspector seed. It then either rebuilds trains from a save through
 * LoadTrainsFromSave, or rolls each slot against a chance set by difficulty, sometimes putting a
 * service train there instead. Each spawned train gets its start point, a 1-based id and a name
 * suffix from its slot. CreateObjsEditor puts sphere markers at the same slot points.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class DummyTrainGenerator : MonoBehaviour
{
    //объекты поездов которые надо создать
    public GameObject[] objs;
    [System.Serializable]
    public class TrainToGen
    {
        public GameObject obj;
        /// <summary>
        /// Copies still available. Each random spawn takes one off this array's own count.
        /// </summary>
        public int quantity;
        /// <summary>
        /// The entry is used only when the saved MissionComplete count is at least this value. The
        /// default -1 passes any count of zero or more.
        /// </summary>
        public int mission_complete = -1;
    }
    public TrainToGen[] service_trains;
    private GameObject newobj;
    //количество каждого вида поездов
    public int[] quantitys;
    private int quantity;
    public int seed;
    //долевое распределение поездов
    public int points_in_main_line;
    private int step;
    public float propability = 1f;
    //список id поездов, которые не должны быть созданы случайно
    public int[] ids_black_list = new int[0];
    public bool generate_objects_in_editor;
    public bool delete_objects_in_editor;

    /// <summary>
    /// Linear scan that returns true when train_id appears in the list. Duplicate entries make no
    /// difference.
    /// </summary>
    bool dont_create_by_id(int train_id)
    {
        
        for (var i = 0; i < ids_black_list.Length; i++)
        {
            if (train_id == ids_black_list[i])
                return true;
        }
        
        return false;
    }

    void Awake()
    {
        // ExecuteInEditMode makes Awake run in the editor too, so this return keeps it from
        // spawning there.
        if (!Application.isPlaying)
        {
            return;
        }
        quantity = 0;
        for (var i = 0; i < quantitys.Length; i++)
        {
            quantity += quantitys[i];
        }
        // The type shuffle below follows this seed, so the slot order repeats between runs. The
        // later reseed from the tick count makes the spawn rolls vary.
        Random.seed = seed;
        // The summed quantitys must be above zero. Example: 1200 points and 3 trains give step
        // 400, so the starts are 0, 400 and 800.
        step = points_in_main_line / quantity;
        // zoc maps a slot index to a type index, and -1 marks a free slot.
        var zoc = new int[quantity];
        for (var i = 0; i < quantity; i++)
        {
            zoc[i] = -1;
        }
        for (var i = 0; i < quantitys.Length; i++)
        {
            for (var j = 0; j < quantitys[i]; j++)
            {
                // The start index is 0..quantity-2, because the int Range excludes its max. A
                // collision probes forward and wraps to 0. Exactly quantity types go into quantity
                // slots, so a free slot always exists and every slot ends filled. Example:
                // quantitys {2,1} fills the slots with two 0s and one 1, in an order set by the
                // seed.
                var pn = Random.Range(0, quantity - 1);
                if (zoc[pn] == -1)
                {
                    zoc[pn] = i;
                }
                else {
                    var nn = pn;
                    while (zoc[nn] != -1)
                    {
                        nn++;
                        if (nn > quantity - 1)
                        {
                            nn = 0;
                        }
                    }
                    zoc[nn] = i;
                }
            }
        }
        
        // A saved layout replaces the random spawn, and Awake ends here.
        if (LoadTrainsFromSave())
        {
            return;
        }

        float easy = 0.1f, medium = 0.5f, hard = 1;

        var df = 2;
        // The Freeplay_link difficulty wins. Otherwise PlayerPrefs is read, and it gives 0 (easy)
        // when the key is missing.
        if (GameObject.Find("Freeplay_link"))
        {
            df = GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().difficulty;
        }
        else
        {
            df = PlayerPrefs.GetInt("Mission_Difficulty");
        }
        
        // Difficulty 0, 1 and 2 map to 0.1, 0.5 and 1. Any other value keeps the inspector
        // propability.
        switch (df)
        {
            case 0:
                propability = easy;
                break;
            case 1:
                propability = medium;
                break;
            case 2:
                propability = hard;
                break;
        }

        var mis = PlayerPrefs.GetInt("MissionComplete");
        
        Random.InitState(System.Environment.TickCount);
        
        for (var i = 0; i < quantity; i++)
        {
            if (Random.value <= propability && !dont_create_by_id(i+1))
            {
                var gt = true;
                // About a 15% chance per spawning slot to try a random service entry. If that
                // entry is used up or locked by mission progress, gt stays true and the slot's own
                // type spawns.
                if (service_trains != null && service_trains.Length != 0 && Random.Range(0f,100f)<15f)
                {
                    var fg = Random.Range(0, service_trains.Length);
                    if (service_trains[fg].quantity > 0 && mis >= service_trains[fg].mission_complete)
                    {
                        newobj = (GameObject)Instantiate(service_trains[fg].obj, new Vector3(0f, 0f, 0f), Quaternion.identity);
                        newobj.GetComponent<DummyTrain>().sourceName = service_trains[fg].obj.name;
                        service_trains[fg].quantity -= 1;
                        gt = false;
                    }
                }

                if (gt)
                {
                    newobj = (GameObject)Instantiate(objs[zoc[i]], new Vector3(0f, 0f, 0f), Quaternion.identity);
                    newobj.GetComponent<DummyTrain>().sourceName = objs[zoc[i]].name;
                }

                // start_cur is the slot's point along the path. The id is the slot number plus
                // one, matching the blacklist numbering.
                newobj.GetComponent<DummyTrain>().start_cur = i * step;
                newobj.GetComponent<DummyTrain>().train_id = i + 1;
                newobj.name = newobj.name + "_" + (i + 1).ToString();
            }
        }
    }

    /// <summary>
    /// Works only when a Freeplay_link exists with a non-empty loadFromFile. Each saved entry is
    /// instantiated from Resources at "prefab/" plus its sourceName, and it gets its saved key as
    /// name plus its saved start, id and seed. Returns true even for an empty save, so no random
    /// trains follow.
    /// </summary>
    bool LoadTrainsFromSave()
    {
        if (GameObject.Find("Freeplay_link") && GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().loadFromFile != "")
        {
            foreach (KeyValuePair<string, DummyTrainData> item in DataPersistenceManager.DPM.GetData().DummyTrains)
            {
                newobj = (GameObject)Instantiate(Resources.Load("prefab/" + item.Value.sourceName) as GameObject, new Vector3(0f, 0f, 0f), Quaternion.identity);
                newobj.GetComponent<DummyTrain>().start_cur = item.Value.start_cur;
                newobj.GetComponent<DummyTrain>().train_id = item.Value.train_id;
                newobj.GetComponent<DummyTrain>().seed = item.Value.seed;
                newobj.GetComponent<DummyTrain>().sourceName = item.Value.sourceName;
                newobj.name = item.Key;
            }
            return true;

        }
        return false;
    }

    /// <summary>
    /// Puts a 5-unit sphere, parented here, at each slot point of the path's points array, so the
    /// slot spacing can be seen in the scene.
    /// </summary>
    void CreateObjsEditor()
    {
        quantity = 0;
        for (var i = 0; i < quantitys.Length; i++)
        {
            quantity += quantitys[i];
        }
        Random.seed = seed;
        step = points_in_main_line / quantity;
        for (var i = 0; i < quantity; i++)
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.transform.SetParent(this.transform);
            go.transform.position = GameObject.Find("path").GetComponent<PathAnalizer>().points[i * step];
            go.transform.localScale = new Vector3(5, 5, 5);
        }
    }

    void Update()
    {
        
    }
}
