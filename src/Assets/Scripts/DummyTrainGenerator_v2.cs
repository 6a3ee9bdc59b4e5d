/*
 * Spawns background trains on the main line, and on the metro too when the path reports one. Awake
 * first enlarges the slot count until the path's electrified and non-electrified sample points can
 * hold the electric and non-electric train types. It then gives slots to types, preferring
 * matching electrification. Unless LoadTrainsFromSave restores a save, each filled slot is rolled
 * against a difficulty chance. The train goes either at the slot point or, with born ranges, at
 * the next point past claimed blocks and at least 400 units from the previous spawn. Remaining
 * service trains can go to fixed points, and metro trains repeat the placement with their own
 * list, continuing the id count.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class DummyTrainGenerator_v2 : MonoBehaviour
{
    //объекты поездов которые надо создать
    [System.Serializable]
    public class TrainToGen
    {
        public GameObject obj;
        public int quantity;
        /// <summary>
        /// -1 keeps the prefab's station_type_to_use. Any other value is written into the spawned
        /// train.
        /// </summary>
        public int station_type_override = -1;
        public int mission_complete = -1;
    }

    /// <summary>
    /// Main-line train types. Each quantity is how many slots that type fills.
    /// </summary>
    public TrainToGen[] trains;

    /// <summary>
    /// Extra trains that are either mixed in at random or, when points_to_born_service_trains has
    /// entries, all placed at those points.
    /// </summary>
    public TrainToGen[] service_trains;

    /// <summary>
    /// Used only when the path reports metroOnMap.
    /// </summary>
    public TrainToGen[] trainsMetro;
    private GameObject newobj;

    private PathAnalizer pathanalizer;
    /// <summary>
    /// Share of non-electric trains counted against electrified slots when sizing. The rest of them
    /// need non-electrified slots.
    /// </summary>
    public float not_electric_on_electric_path = 0.3f;
    /// <summary>
    /// Scales each growth step of the slot count.
    /// </summary>
    public float quantity_mult = 1f;
    public float propability = 1f;
    //список id поездов, которые не должны быть созданы случайно
    public int[] ids_black_list = new int[0];
    private int quantity;
    //количество на участках
    private int quantity_of_electric;
    private int quantity_of_not_electric;
    private int quantity_of_electric_on_path;
    private int quantity_of_not_electric_on_path;
    public int seed;
    //долевое распределение поездов
    public int points_in_main_line;
    private int step;
    public bool generate_objects_in_editor;
    public bool delete_objects_in_editor;

    [System.Serializable]
    public class Range
    {
        public int start;
        public int end;
    }

    /// <summary>
    /// Slots whose point falls in any of these ranges, both ends inclusive, spawn nothing on the
    /// main line.
    /// </summary>
    public Range[] black_points_range; // не спавнить в диапазоне
    /// <summary>
    /// Pairs written as start:end:start:end. When set, they replace born_points_range and limit
    /// main-line spawns to those ranges. An odd trailing value is ignored.
    /// </summary>
    public string bornRangeString = "";
    public string bornRangeMetroString = "";
    public Range[] born_points_range; //только тут

    /// <summary>
    /// One start point per remaining service train, used in order.
    /// </summary>
    public int[] points_to_born_service_trains;

    /// <summary>
    /// Returns true when point lies in any black range, both ends inclusive. A null array gives
    /// false.
    /// </summary>
    bool check_if_in_black_range(int point)
    {
        var c = false;

        if (black_points_range == null)
            return c;

        for (var j = 0; j < black_points_range.Length; j++)
        {
            if (point >= black_points_range[j].start && point <= black_points_range[j].end)
            {
                c = true;
                break;
            }
        }

        return c;
    }

    /// <summary>
    /// Scans only the first currentIndex entries. Slot i writes its two blocks at i*2 and i*2+1, so
    /// passing i*2 checks exactly the blocks claimed by earlier slots.
    /// </summary>
    bool check_block_occupation(ref int[] blocksUsed, int currentBlock, int currentIndex)
    {
        var b = false;   
        for (var j = 0; j < currentIndex; j++)
        {
            if (blocksUsed[j] == currentBlock)
            {
                b = true;
                break;
            }
        }
        return b;
    }

    /// <summary>
    /// Treats the born ranges as one run laid end to end and maps the offset num into it. Example
    /// with 100:200 and 500:600: num 150 exceeds the first length of 100, leaves 50, and gives 550.
    /// An offset past the total returns 0.
    /// </summary>
    int get_point_from_born_range(int num)
    {
        var nn = 0;

        for (var j = 0; j < born_points_range.Length; j++)
        {
            var dl = (born_points_range[j].end - born_points_range[j].start);
            if (num <= dl)
            {
                nn = born_points_range[j].start + num;
                break;
            }
            else
            {
                num -= dl;
            }
        }

        return nn;
    }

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
        // Fetched before the play-mode check, so edit-mode code such as CreateObjsEditor can read
        // its electricity.
        pathanalizer = GameObject.Find("path").GetComponent<PathAnalizer>();
        if (!Application.isPlaying)
            return;
        quantity = 0;
        // Splits the train count by the is_electric flag on each prefab, so every obj needs a
        // DummyTrain.
        for (var i = 0; i < trains.Length; i++)
        {
            quantity += trains[i].quantity;
            if (trains[i].obj.GetComponent<DummyTrain>().is_electric)
            {
                quantity_of_electric += trains[i].quantity;
            }
            else
            {
                quantity_of_not_electric += trains[i].quantity;
            }
        }
        // Makes the type-to-slot shuffle repeatable. The later reseed from the tick count makes
        // the spawn rolls vary per run.
        Random.seed = seed;
        bool quantityLow = true;
        // Samples electrification at each slot point and enlarges quantity until both supplies are
        // enough. Example: 6 electric and 4 non-electric trains with share 0.3 need at least 7.2
        // electric and 2.8 non-electric slots. If 10 slots give 8 and 2, quantity grows by
        // (int)(2.8-2)+1 = 1 to 11, and step is recomputed on the next pass. Surplus slots stay
        // empty and spawn nothing.
        while (quantityLow)
        {
            step = points_in_main_line / quantity;
            quantity_of_electric_on_path = 0;
            quantity_of_not_electric_on_path = 0;
            for (var i = 0; i < quantity; i++)
            {
                if (pathanalizer.electricity[i * step] > 0.5f)
                {
                    quantity_of_electric_on_path++;
                }
                else
                {
                    quantity_of_not_electric_on_path++;
                }
            }
            quantityLow = false;
            if (quantity_of_electric_on_path < (quantity_of_electric + quantity_of_not_electric * not_electric_on_electric_path))
            {
                // The deficit is positive here, so with quantity_mult 1 this adds at least one
                // slot.
                quantity += (int)(((float)(quantity_of_electric + quantity_of_not_electric * not_electric_on_electric_path) * quantity_mult) - (float)quantity_of_electric_on_path) + 1;
                quantityLow = true;
            }
            if (quantity_of_not_electric_on_path < (quantity_of_not_electric * (1-not_electric_on_electric_path)))
            {
                quantity += (int)(((float)(quantity_of_not_electric * (1 - not_electric_on_electric_path)) * quantity_mult) - (float)quantity_of_not_electric_on_path) + 1;
                quantityLow = true;
            }
        }

        var isbornrange = false;
        // With a born range string, step comes from the total range length instead. Example:
        // "100:200:500:600" with 4 slots gives length 200 and step 50. Slot types below are still
        // checked against electricity at slot*step on the main line.
        if (bornRangeString != "")
        {
            isbornrange = true;
            var zzz = 0;
            var split = bornRangeString.Split(':');
            born_points_range = new Range[split.Length / 2];
            for (var i = 0; i < born_points_range.Length; i++)
            {

                born_points_range[i] = new Range();
                born_points_range[i].start = int.Parse(split[i * 2]);
                born_points_range[i].end = int.Parse(split[i * 2 + 1]);
                zzz += born_points_range[i].end - born_points_range[i].start;
            }
            step = zzz / quantity;
        }

        // zoc maps a slot to a train type index. Surplus slots keep -1.
        var zoc = new int[quantity];
        for (var i = 0; i < quantity; i++)
        {
            zoc[i] = -1;
        }

        // Set once a non-electric train fails to find a free non-electrified slot within quantity
        // probes. From then on, later non-electric trains take any free slot directly.
        var zqw = false;

        for (var i = 0; i < trains.Length; i++)
        {
            var elect = trains[i].obj.GetComponent<DummyTrain>().is_electric;
            for (var j = 0; j < trains[i].quantity; j++)
            {
                // The start is 0..quantity-2, because the int Range excludes its max. Probing
                // wraps to 0.
                var pn = Random.Range(0, quantity - 1);
                if (elect)
                {
                    // No probe limit: this keeps going until it finds a free electrified slot, so
                    // one must exist for every electric train.
                    while (zoc[pn] != -1 || pathanalizer.electricity[pn * step] < 0.5f)
                    {
                        pn++;
                        if (pn > quantity - 1)
                        {
                            pn = 0;
                        }
                    }
                    zoc[pn] = i;
                }
                else
                {
                    var fgh = 0;
                    if (!zqw)
                    {
                        while (zoc[pn] != -1 || pathanalizer.electricity[pn * step] > 0.5f)
                        {
                            fgh++;
                            if (fgh > quantity)
                            {
                                zqw = true;
                                break;
                            }
                            pn++;
                            if (pn > quantity - 1)
                            {
                                pn = 0;
                            }
                        }
                    }

                    // Always ends, since quantity is at least the total train count.
                    while (zoc[pn] != -1)
                    {
                        pn++;
                        if (pn > quantity - 1)
                        {
                            pn = 0;
                        }
                    }

                    zoc[pn] = i;
                }

            }
        }

        // A saved layout replaces everything below, metro included.
        if (LoadTrainsFromSave())
        {
            return;
        }

        float easy = 0.1f, medium = 0.5f, hard = 1;

        // The Freeplay difficulty wins over PlayerPrefs, which gives 0 (easy) when the key is
        // missing. Difficulty 0, 1 and 2 map to 0.1, 0.5 and 1, and other values keep the
        // inspector propability.
        var df = 2;
        if (GameObject.Find("Freeplay_link"))
        {
            df = GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().difficulty;
        }
        else
        {
            df = PlayerPrefs.GetInt("Mission_Difficulty");
        }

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
        // Running id counter over filled slots. Fixed service trains and metro trains continue it,
        // so ids do not repeat within one Awake.
        var numT = 0;

        var qtyrange = -1;

        var qw = false;

        // qw true means service trains are mixed in at random. False means they wait for their
        // fixed points after the main loop.
        if (points_to_born_service_trains == null || points_to_born_service_trains.Length == 0) { qw = true; }

        // Two block entries per slot, as read by check_block_occupation.
        var blocksUsed = new int[quantity * 2];
        // Starts far above the path, so the first spawn meets the 400-unit gap at once.
        var lastSpawnPos = new Vector3(0f, 100000f, 0f);

        for (var i = 0; i < quantity; i++)
        {
            if(zoc[i]!= -1) 
            {
                // Counted before the chance roll, so skipped slots still use up their id and ids
                // keep matching ids_black_list.
                numT += 1;
               
                qtyrange = -1;
                if (Random.value <= propability && !dont_create_by_id(numT) && !check_if_in_black_range(i * step))
                {
                    var gt = true;
                    // About a 20% chance to try a random service entry. If that entry is used up
                    // or locked by MissionComplete, the slot's own type spawns instead.
                    if (service_trains != null & qw && service_trains.Length != 0 && Random.Range(0f, 100f) < 20f)
                    {
                        var fg = Random.Range(0, service_trains.Length);
                        if (service_trains[fg].quantity > 0 && mis >= service_trains[fg].mission_complete)
                        {
                            newobj = (GameObject)Instantiate(service_trains[fg].obj, new Vector3(0f, 0f, 0f), Quaternion.identity);
                            newobj.GetComponent<DummyTrain>().sourceName = service_trains[fg].obj.name;
                            service_trains[fg].quantity -= 1;
                            qtyrange = service_trains[fg].station_type_override;
                            gt = false;
                        }
                    }

                    if (gt)
                    {
                        newobj = (GameObject)Instantiate(trains[zoc[i]].obj, new Vector3(0f, 0f, 0f), Quaternion.identity);
                        newobj.GetComponent<DummyTrain>().sourceName = trains[zoc[i]].obj.name;
                        qtyrange = trains[zoc[i]].station_type_override;
                    }



                    // Walks forward from the mapped point until four conditions hold: its block is
                    // unclaimed by earlier slots, the block given by
                    // get_next_block_point(newpoint, -1) is unclaimed, the block is not -1, and
                    // the distance built up from the last spawn reaches 400. Example: a candidate
                    // 150 from the last spawn adds each walked segment's length until the total is
                    // 400 or more. Such a point must lie ahead.
                    if (isbornrange)
                    {
                        var newpoint = get_point_from_born_range(i * step);
                        var md = Vector3.Distance(pathanalizer.points[newpoint], lastSpawnPos);
                        while (check_block_occupation(ref blocksUsed, pathanalizer.points_block[newpoint],i*2) || check_block_occupation(ref blocksUsed, pathanalizer.points_block[pathanalizer.get_next_block_point(newpoint, -1)],i*2) || pathanalizer.points_block[newpoint] == -1 || md < 400f)
                        {
                            var imd = newpoint;
                            newpoint = pathanalizer.get_next_point(newpoint, 1);
                            md += Vector3.Distance(pathanalizer.points[newpoint],pathanalizer.points[imd]);
                        }
                        // Claims both blocks, so later slots move past them.
                        blocksUsed[i * 2] = pathanalizer.points_block[newpoint];
                        blocksUsed[i * 2 + 1] = pathanalizer.points_block[pathanalizer.get_next_block_point(newpoint, -1)];
                        lastSpawnPos = pathanalizer.points[newpoint];
                        newobj.GetComponent<DummyTrain>().start_cur = newpoint;
                    }
                    else
                    {
                        newobj.GetComponent<DummyTrain>().start_cur = i * step;
                    }
                    newobj.GetComponent<DummyTrain>().train_id = numT;
                    newobj.name = newobj.name + "_" + numT.ToString();

                    if (qtyrange != -1)
                    {
                        newobj.GetComponent<DummyTrain>().station_type_to_use = qtyrange;
                    }


                }
            }
        }
        var rq = 0;
        // Fixed service trains skip propability, the blacklist, black ranges and the mission
        // check. points_to_born_service_trains needs at least as many entries as the summed
        // quantities, which the random mix did not reduce because qw was false.
        if (!qw)
        {
            for(var i = 0; i<service_trains.Length;i++)
            {
                for (var j = 0; j < service_trains[i].quantity; j++)
                {
                    numT += 1;
                    newobj = (GameObject)Instantiate(service_trains[i].obj, new Vector3(0f, 0f, 0f), Quaternion.identity);
                    newobj.GetComponent<DummyTrain>().sourceName = service_trains[i].obj.name;
                    qtyrange = service_trains[i].station_type_override;
                    newobj.GetComponent<DummyTrain>().start_cur = points_to_born_service_trains[rq];
                    newobj.GetComponent<DummyTrain>().train_id = numT;
                    newobj.name = newobj.name + "_" + numT.ToString();
                    if (qtyrange != -1)
                    {
                        newobj.GetComponent<DummyTrain>().station_type_to_use = qtyrange;
                    }
                    rq += 1;
                }
            }

        }

        // Metro reuses step, born_points_range and lastSpawnPos from the main line unless
        // bornRangeMetroString is set. Metro placement always goes through
        // get_point_from_born_range.
        if (pathanalizer.metroOnMap)
        {
            // quantity now equals the metro train count, so every slot gets a type and none are
            // skipped.
            quantity = 0;
            for (var i = 0; i < trainsMetro.Length; i++)
            {
                quantity += trainsMetro[i].quantity;
            }
            blocksUsed = new int[quantity * 2];

            if (bornRangeMetroString != "")
            {
                isbornrange = true;
                var zzz = 0;
                var split = bornRangeMetroString.Split(':');
                born_points_range = new Range[split.Length / 2];
                for (var i = 0; i < born_points_range.Length; i++)
                {

                    born_points_range[i] = new Range();
                    born_points_range[i].start = int.Parse(split[i * 2]);
                    born_points_range[i].end = int.Parse(split[i * 2 + 1]);
                    zzz += born_points_range[i].end - born_points_range[i].start;
                }
                step = zzz / quantity;
            }

            zoc = new int[quantity];
            for (var i = 0; i < quantity; i++)
            {
                zoc[i] = -1;
            }
            for (var i = 0; i < trainsMetro.Length; i++)
            {
                for (var j = 0; j < trainsMetro[i].quantity; j++)
                {
                    var pn = Random.Range(0, quantity - 1);
                    while (zoc[pn] != -1)
                    {
                        pn++;
                        if (pn > quantity - 1)
                        {
                            pn = 0;
                        }
                    }
                    zoc[pn] = i;
                }
            }
            for (var i = 0; i < quantity; i++)
            {
                numT += 1;
                qtyrange = -1;
                // Unlike the main line there is no black range check. Ids continue after the
                // main-line and service ids.
                if (Random.value <= propability && !dont_create_by_id(numT))
                {
                    
                    
                        newobj = (GameObject)Instantiate(trainsMetro[zoc[i]].obj, new Vector3(0f, 0f, 0f), Quaternion.identity);
                        newobj.GetComponent<DummyTrain>().sourceName = trainsMetro[zoc[i]].obj.name;
                        qtyrange = trainsMetro[zoc[i]].station_type_override;
                    
                    var newpoint = get_point_from_born_range(i * step);
                    var md = Vector3.Distance(pathanalizer.points[newpoint], lastSpawnPos);
                    while (check_block_occupation(ref blocksUsed, pathanalizer.points_block[newpoint], i * 2) || check_block_occupation(ref blocksUsed, pathanalizer.points_block[pathanalizer.get_next_block_point(newpoint, -1)], i * 2) || pathanalizer.points_block[newpoint] == -1 || md < 400f)
                    {
                        var imd = newpoint;
                        newpoint = pathanalizer.get_next_point(newpoint, 1);
                        md += Vector3.Distance(pathanalizer.points[newpoint], pathanalizer.points[imd]);
                    }
                    blocksUsed[i * 2] = pathanalizer.points_block[newpoint];
                    blocksUsed[i * 2 + 1] = pathanalizer.points_block[pathanalizer.get_next_block_point(newpoint, -1)];
                    lastSpawnPos = pathanalizer.points[newpoint];
                    newobj.GetComponent<DummyTrain>().start_cur = newpoint;
                    
                    newobj.GetComponent<DummyTrain>().train_id = numT;
                    newobj.name = newobj.name + "_" + numT.ToString();

                    if (qtyrange != -1)
                    {
                        newobj.GetComponent<DummyTrain>().station_type_to_use = qtyrange;
                    }


                }
            }
        }
    }

    /// <summary>
    /// Works only when a Freeplay_link exists with a non-empty loadFromFile. Each saved entry is
    /// instantiated from Resources at "prefab/" plus its sourceName, and it takes its saved name,
    /// start, id and seed. Its station type is restored unless it is -1. Returns true even for an
    /// empty save.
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
                if (item.Value.station_type_to_use != -1)
                {
                    newobj.GetComponent<DummyTrain>().station_type_to_use = item.Value.station_type_to_use;
                }
            }
            return true;

        }
        return false;
    }

    /// <summary>
    /// Repeats Awake's slot growth without born ranges. It then puts a 5-unit sphere child at each
    /// slot point, so the spacing can be checked in the scene.
    /// </summary>
    void CreateObjsEditor()
    {
        quantity = 0;
        for (var i = 0; i < trains.Length; i++)
        {
            quantity += trains[i].quantity;
            if (trains[i].obj.GetComponent<DummyTrain>().is_electric)
            {
                quantity_of_electric += trains[i].quantity;
            }
            else
            {
                quantity_of_not_electric += trains[i].quantity;
            }
        }
        bool quantityLow = true;
        while (quantityLow)
        {
            step = points_in_main_line / quantity;
            quantity_of_electric_on_path = 0;
            quantity_of_not_electric_on_path = 0;
            for (var i = 0; i < quantity; i++)
            {
                if (pathanalizer.electricity[i * step] > 0.5f)
                {
                    quantity_of_electric_on_path++;
                }
                else
                {
                    quantity_of_not_electric_on_path++;
                }
            }
            quantityLow = false;
            if (quantity_of_electric_on_path < (quantity_of_electric + quantity_of_not_electric * not_electric_on_electric_path))
            {
                quantity += (int)(((float)(quantity_of_electric + quantity_of_not_electric * not_electric_on_electric_path) * quantity_mult) - (float)quantity_of_electric_on_path) + 1;
                quantityLow = true;
            }
            if (quantity_of_not_electric_on_path < (quantity_of_not_electric * (1 - not_electric_on_electric_path)))
            {
                quantity += (int)(((float)(quantity_of_not_electric * (1 - not_electric_on_electric_path)) * quantity_mult) - (float)quantity_of_not_electric_on_path) + 1;
                quantityLow = true;
            }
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
