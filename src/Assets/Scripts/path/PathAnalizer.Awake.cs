/*
 * Loads one level's track layout from text assets under the Resources folder "terrain/" and
 * answers geometric questions about stations and track. Awake reads three colon-separated files in
 * a fixed order: the path file (points, switches, blocks and paths, semaphores, then optional
 * station blockers), the stations file, and, when a save requires it, a points reference file.
 * Each record fills parallel arrays that share one index per point, switch, block or semaphore. In
 * play mode Awake then finds the interface objects, so every later method depends on its data. The
 * raycast helpers reuse the shared ray, hit and hit_wagon fields and cast 1.7 units above the
 * track to find wagons.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public partial class PathAnalizer : MonoBehaviour { 
    /// <summary>
    /// Parsing is strictly positional, so a field added to or removed from any record shifts every
    /// later index. For points, switches and blocks the first field (tmp[0]) of each line is never
    /// read.
    /// </summary>
    void Awake() 
    {
        // When an instance is already registered, the earlier component is destroyed and this one
        // takes the static PA reference, so PA refers to the latest Awake either way.
        if (PA != null) 
        { 
            UnityEngine.Object.Destroy(PA); 
            PA = this;
        } 
        else 
        { 
            PA = this;
        }       
        // Level_name comes from the ObjectsGenerator on the object named "objects", which must
        // already exist; the three resource names below are built from it.
        Level_name = GameObject.Find("objects").GetComponent<ObjectsGenerator>().Level_name;
        switch_info = new int[7];
        string[] tmp;       
        string level_path = Level_name + "_path";
        // The asset text is turned back into UTF-8 bytes and wrapped in a MemoryStream so that
        // StreamReader can read it line by line.
        var bytes = Encoding.UTF8.GetBytes(Resources.Load<TextAsset>("terrain/" + level_path).text);
        Stream afile = new MemoryStream(bytes);

        StreamReader reader = new StreamReader(afile);
        // The first line is the point count. Every per-point array below is sized from it, so
        // index i means the same point in all of them.
        string str = reader.ReadLine();
        
        points = new Vector3[int.Parse(str)];
        prev_point = new int[int.Parse(str)];
        next_point = new int[int.Parse(str)];
        is_switch = new int[int.Parse(str)];
        points_path = new int[int.Parse(str)];
        points_block = new int[int.Parse(str)];        
        semaphore = new int[int.Parse(str)];
        speed_limit_in_block = new int[int.Parse(str)][];
        speed_limit_in_block_init = new int[int.Parse(str)][];
        electricity = new float[int.Parse(str)];
        electricity_type = new byte[int.Parse(str)];
        station_border = new int[int.Parse(str)];
        station_type = new int[int.Parse(str)][];
        station_side = new int[int.Parse(str)][];
        station_number= new int[int.Parse(str)][];
        station_path_number = new int[int.Parse(str)][];
        entrance_blocker = new byte[int.Parse(str)];
        underground = new float[int.Parse(str)];
        char[] split1 = { ':' };
        //Массив point        
        for (int i = 0; i < points.Length; i++)
        {
            str = reader.ReadLine();
            tmp = str.Split(split1);
            // Coordinates use the invariant culture, so '.' is the decimal separator whatever the
            // machine's locale.
            points[i].Set(float.Parse(tmp[1], CultureInfo.InvariantCulture), float.Parse(tmp[2], CultureInfo.InvariantCulture), float.Parse(tmp[3], CultureInfo.InvariantCulture)); //точка ветки
            prev_point[i] = int.Parse(tmp[4]);      //предыдущая точка
            next_point[i] = int.Parse(tmp[5]);      // следующая точка
            is_switch[i] = int.Parse(tmp[6]);       //флаг стрелки
            points_path[i] = int.Parse(tmp[7]);     //номер локации            
            points_block[i] = int.Parse(tmp[8]);    //номер блока 
            // 255 marks a point with no station blocker; the blocker loop further down replaces it
            // with the blocker's index.
            entrance_blocker[i] = 255;
            semaphore[i] = int.Parse(tmp[9]);       //номор семафора

            // A point with a semaphore gets one-element speed limit arrays holding -1, and any
            // other point gets empty arrays, so the array length shows whether the point has a
            // limit slot.
            if (semaphore[i] != -1)
            {
                speed_limit_in_block[i] = new int[1];
                speed_limit_in_block[i][0] = -1;

                speed_limit_in_block_init[i] = new int[1];
                speed_limit_in_block_init[i][0] = -1;
            }
            else
            {
                speed_limit_in_block[i] = new int[0];
                speed_limit_in_block_init[i] = new int[0];
            }

            // Field 10 is read twice: as an on/off flag where any positive value gives 1, and as
            // the raw type. For example "3" gives electricity 1 and electricity_type 3, and "0"
            // gives 0 and 0.
            electricity[i] = (int.Parse(tmp[10]) > 0) ? 1 : 0; //подключение к электричеству   0 - выкл, 1 - вкл 
            electricity_type[i] = (byte)int.Parse(tmp[10]);

            station_border[i] = int.Parse(tmp[11]);         //а находится ли этот путь около платформы
            // When the border value is +1 or -1, fields 12 to 15 carry station data and the
            // underground value moves to field 16. Otherwise the underground value sits in field
            // 12. It is only read when metroOnMap is set and otherwise stays 0.
            if (Mathf.Abs(station_border[i]) == 1)
            {
                station_type[i] = new int[1];
                station_side[i] = new int[1];
                station_number[i] = new int[1];
                station_path_number[i] = new int[1];
                station_type[i][0] = int.Parse(tmp[12]);        // это ли тупик
                station_side[i][0] = int.Parse(tmp[13]);        //с какой стороны тупика (+1/-1)
                station_number[i][0] = int.Parse(tmp[14]);      //какой номер тупика
                station_path_number[i][0] = int.Parse(tmp[15]); //какой путь идёт вдоль платформы
                if (metroOnMap)
                {
                    underground[i] = float.Parse(tmp[16], CultureInfo.InvariantCulture);
                }
                    

            }
            else
            {
                station_type[i] = new int[0];
                station_side[i] = new int[0];
                station_number[i] = new int[0];
                station_path_number[i] = new int[0];
                if (metroOnMap)
                {
                    underground[i] = float.Parse(tmp[12], CultureInfo.InvariantCulture);
                }
            }
            
            
        }

        //Массив switch
        str = reader.ReadLine();
        // The switch section opens with its own count line, and all switch arrays are indexed by
        // switch number.
        switch_increment = new int[int.Parse(str)];
        switch_switcheable = new bool[int.Parse(str)];
        switch_state = new byte[int.Parse(str)];
        switch_targets = new int[int.Parse(str), 2];
        switch_dir = new int[int.Parse(str)];                   //direction of points 
        switch_next = new int[int.Parse(str),2];              //next switches                                              
        switch_in_same_direction = new bool[int.Parse(str)];
        switch_point_number = new int[int.Parse(str)];
        switch_pre_semaphore_point = new int[int.Parse(str)];
        switch_pre_semaphore_point_increment = new int[int.Parse(str)];
        switch_side = new int[int.Parse(str)];                 //do we switch switch by switcher FROM the side of straight direction or don't
        switch_next_path = new int[int.Parse(str)];
        switch_point_to_shock = new int[int.Parse(str)];
        switch_block = new int[int.Parse(str)];
        switch_to_station_type_3 = new byte[int.Parse(str)];
        switch_last_switcher = new int[int.Parse(str)];
        // These three jagged arrays exist only when sidePassengerStations is set. The blocker loop
        // that indexes switch_to_station_type is guarded by the same flag.
        if (sidePassengerStations)
        {
            switch_station_points = new int[int.Parse(str)][];
            switch_station_points_start_index = new int[int.Parse(str)][];
            switch_to_station_type = new byte[int.Parse(str)][];
        }
        for (int i = 0; i < switch_increment.Length; i++)
        {
            str = reader.ReadLine();
            tmp = str.Split(split1);
            switch_point_number[i] = int.Parse(tmp[1]);         // point that is switched by the switch
            switch_increment[i] = int.Parse(tmp[2]);            // in what side are the switch switchable
            switch_switcheable[i] = bool.Parse(tmp[3]);         // is the switch switchable in general
            switch_state[i] = byte.Parse(tmp[4]);               //switch's current state
            switch_in_same_direction[i] = bool.Parse(tmp[5]);   //is switch target in same direction as previous switch target
            switch_side[i] = int.Parse(tmp[6]);                 //do we switch switch by switcher FROM the side of straight direction or don't
            switch_targets[i, 0] = int.Parse(tmp[7]);           // true target of switch
            switch_targets[i, 1] = int.Parse(tmp[8]);           // not true target of switch
            switch_dir[i] = int.Parse(tmp[9]);                  //direction of points   
            switch_next[i, 0] = int.Parse(tmp[10]);             // 0 next switch
            switch_next[i, 1] = int.Parse(tmp[11]);             // 1 next switch
            switch_pre_semaphore_point[i] = int.Parse(tmp[12]);
            switch_pre_semaphore_point_increment[i] = int.Parse(tmp[13]);
            switch_next_path[i] = int.Parse(tmp[14]);
            switch_point_to_shock[i] = int.Parse(tmp[15]);
            switch_block[i] = int.Parse(tmp[16]);
            switch_to_station_type_3[i] = byte.Parse(tmp[17]);
            // -1 means no switcher has been recorded for this switch yet.
            switch_last_switcher[i] = -1;

            if (sidePassengerStations)
            {
                if (switch_to_station_type_3[i] == 7)
                {
                    // Only for value 7 does the line carry a variable tail: station points start
                    // at field 18, and the last two fields hold the start index and the type. For
                    // example, a 23-field line gives count 3, with points in fields 18 to 20, the
                    // start index in field 21 and the type in field 22.
                    int count = tmp.Length - 18 - 2;
                    switch_station_points[i] = new int[count];
                    switch_station_points_start_index[i] = new int[1];
                    switch_to_station_type[i] = new byte[1];

                    for (int j = 0; j < count; j++)
                    {
                        switch_station_points[i][j] = int.Parse(tmp[18 + j]);
                    }

                    switch_station_points_start_index[i][0] = int.Parse(tmp[tmp.Length - 2]);
                    switch_to_station_type[i][0] = byte.Parse(tmp[tmp.Length - 1]);
                }
                else
                {
                    // Empty arrays keep every switch entry non-null, so later code can check
                    // Length before reading element 0.
                    switch_station_points[i] = new int[0];
                    switch_station_points_start_index[i] = new int[0];
                    switch_to_station_type[i] = new byte[0];
                }
            }
        }

        //Массив блоков
        str = reader.ReadLine();
        // The block count line is followed directly by the path count line, and only then come the
        // block records.
        blocks = new int[int.Parse(str)];       //количество занятости блоков
        block_simple = new bool[int.Parse(str)];      
        blocks_reserve = new int[int.Parse(str)];       //количество блоков в резерве
        block_switches = new int[int.Parse(str)][];   //массивы стрелок в блоках
        block_paths = new int[int.Parse(str)][];
        str = reader.ReadLine();
        paths = new int[int.Parse(str)];        
        paths_reserve = new int[int.Parse(str)];
        for (int i = 0; i < paths.Length; i++)
        {
            // -1 means a path is neither occupied nor reserved; blocks are set the same way inside
            // the record loop.
            paths[i] = -1;                                          //заполняем массив блоков -1 - блок свободен
            paths_reserve[i] = -1;                                  //резервируемый блок -1 - не резервируется
        }        
        for (int i = 0; i < blocks.Length; i++)
        {
            str = reader.ReadLine();
            tmp = str.Split(split1);
            blocks_reserve[i] = -1;                                 //не резервируется
            blocks[i] = -1;                                         //поезда нет
            block_simple[i] = bool.Parse(tmp[1]);   
            if (!block_simple[i])
            {
                // A non-simple record is read with a moving cursor k: tmp[2] holds the switch
                // count, then come the switches, then a path count, then the paths. For example
                // "x:false:2:5:9:1:4" gives switches [5, 9] and paths [4].
                var k = 2;
                block_switches[i] = new int[int.Parse(tmp[k])];
                for (int j = 0; j < block_switches[i].Length; j++)
                {
                    k++;
                    block_switches[i][j] = int.Parse(tmp[k]);       //номера точек на которые блок может реагировать   
                }
                k++;
                block_paths[i] = new int[int.Parse(tmp[k])];
                for (int j = 0; j < block_paths[i].Length; j++)
                {
                    k++;
                    block_paths[i][j] = int.Parse(tmp[k]);          //номера путей которым принадлежит точка
                }
            }
            else
            {
                // A simple block sizes its switch array from tmp[2] but fills no entries, so they
                // stay 0, and it gets no paths.
                block_switches[i] = new int[int.Parse(tmp[2])];
                block_paths[i] = new int[0];
            }          
        }

        //массив semaphores
        str = reader.ReadLine();
        // Each semaphore line gives the previous point count in tmp[1] and the next point count in
        // tmp[2].
        var semaphores_count = int.Parse(str);                                  //count of semaphores
        int n;
        semaphore_next = new int[semaphores_count][];
        semaphore_prev = new int[semaphores_count][];
        semaphore_next_block_point = new int[semaphores_count][];
        semaphore_prev_block_point = new int[semaphores_count][];
        semaphore_increment_change_next = new bool[semaphores_count][];
        semaphore_increment_change_prev = new bool[semaphores_count][];
        semaphore_switches_next = new int[semaphores_count][];
        semaphore_switches_prev = new int[semaphores_count][];
        for (int i = 0; i < semaphores_count; i++)
        {
            str = reader.ReadLine();
            tmp = str.Split(split1);
            // Each switch array is one shorter than its point array, so both counts must be at
            // least 1; a count of 0 would give a negative array size.
            semaphore_prev[i] = new int[int.Parse(tmp[1])];                                 //semaphore previous points with path block point bool(is block in increment of possible train's direction) IMPORTANT AND REQUIRED                                                                                         
            semaphore_prev_block_point[i] = new int[int.Parse(tmp[1])];                  
            semaphore_increment_change_prev[i] = new bool[int.Parse(tmp[1])];

            semaphore_switches_prev[i] = new int[int.Parse(tmp[1]) - 1];                    //number of switches from semaphore to semaphore, semaphore_prev.Length - 1

            semaphore_next[i] = new int[int.Parse(tmp[2])];                                 //semaphore next points with path block point and bool(is block in increment of train's direction)
            semaphore_next_block_point[i] = new int[int.Parse(tmp[2])];
            semaphore_increment_change_next[i] = new bool[int.Parse(tmp[2])];

            semaphore_switches_next[i] = new int[int.Parse(tmp[2]) - 1];                    //number of switches from semaphore to semaphore

            // From field 3 the line holds the previous triples (point, increment flag, block
            // point), then the previous switches, then the next triples, then the next switches.
            // With counts 2 and 1, the previous triples fill fields 3 to 8, the previous switch is
            // field 9, the next triple fills fields 10 to 12, and there are no next switches.
            n = 3;
            for (int j = 0; j < semaphore_prev[i].Length; j++)
            {
                semaphore_prev[i][j] = int.Parse(tmp[n + j * 3]);                                   //set semaphore previous points
                semaphore_increment_change_prev[i][j] = bool.Parse(tmp[n + j * 3 + 1]);
                semaphore_prev_block_point[i][j] = int.Parse(tmp[n + j * 3 + 2]);
            }
            n += semaphore_prev[i].Length * 3;
           
            for (int j = 0; j < semaphore_switches_prev[i].Length; j++)
            {
                semaphore_switches_prev[i][j] = int.Parse(tmp[n + j]);
            }
            n += semaphore_switches_prev[i].Length;

            for (int j = 0; j < semaphore_next[i].Length; j++)
            {
                semaphore_next[i][j] = int.Parse(tmp[n + j * 3]);                                   //set semaphore next points
                semaphore_increment_change_next[i][j] = bool.Parse(tmp[n + j * 3 + 1]);
                semaphore_next_block_point[i][j] = int.Parse(tmp[n + j * 3 + 2]);
            }
            n += semaphore_next[i].Length * 3;
           
            for (int j = 0; j < semaphore_switches_next[i].Length; j++)
            {
                semaphore_switches_next[i][j] = int.Parse(tmp[n + j]);
            }
            
                     
        }

        //array of stationBlockers
        if (sidePassengerStations)
        {
            // The blocker section exists only when sidePassengerStations is set, and it reuses n
            // for its count.
            str = reader.ReadLine();
            n = int.Parse(str);
            stationBlockers = new StationBlocker[n];
            for (int i = 0; i < n; i++)
            {
                str = reader.ReadLine(); 
                tmp = str.Split(split1);
                // count is a cursor into tmp. tmp[0] is the block, tmp[1] is the point count, the
                // points start at field 2, then come an entrance count and the entrances, and
                // every remaining field is a station point.
                int count = 2;
                //2, blocks_count, blocks[], pointsCount, points[], entrancesCount, entrance[], stationPoints(tail)[]: half points at the end of path and 3 before it
                stationBlockers[i] = new StationBlocker();
                stationBlockers[i].block = int.Parse(tmp[0]);                               //block number
                stationBlockers[i].points = new int[int.Parse(tmp[1])];                     //integer count of points array
                for (int j = 0; j < stationBlockers[i].points.Length; j++)
                {
                    stationBlockers[i].points[j] = int.Parse(tmp[j + count]);
                    // Records the blocker index on each of its points. The index is stored as a
                    // byte, next to the 255 default.
                    entrance_blocker[stationBlockers[i].points[j]] = (byte)i;               //indicate blocker id for points in array
                }
                count += stationBlockers[i].points.Length;
                stationBlockers[i].entrancePoints = new int[int.Parse(tmp[count])];
                count++;
                for (int j = 0; j < stationBlockers[i].entrancePoints.Length; j++)
                {
                    stationBlockers[i].entrancePoints[j] = int.Parse(tmp[j + count]);
                }
                count += stationBlockers[i].entrancePoints.Length;
                stationBlockers[i].stationPoints = new int[tmp.Length - count];
                for (int j = 0; j < stationBlockers[i].stationPoints.Length; j++)
                {
                    stationBlockers[i].stationPoints[j] = int.Parse(tmp[j + count]);
                }
                // The blocker receives references to the same arrays, not copies, so occupation
                // and reservation changes made here or in the blocker are seen by both.
                stationBlockers[i].blocks = blocks;
                stationBlockers[i].blocks_reserve = blocks_reserve;
                stationBlockers[i].paths = paths;
                stationBlockers[i].paths_reserve = paths_reserve;
                stationBlockers[i].points_block = points_block;
                stationBlockers[i].points_path = points_path;
                // Init runs only after all arrays and references are assigned.
                stationBlockers[i].Init();

                

                for (int j = 0; j < stationBlockers[i].points.Length; j++)
                {
                    // For each blocker point, the point returned by get_prev_point with argument 1
                    // is checked. If it has a semaphore whose next route crosses exactly one
                    // switch, that switch is not in the same direction, and its station type is 2,
                    // that value is stored in needEarlyReserve. The && order makes the semaphore
                    // test and the Length test run before the indexing that depends on them.
                    var prev = get_prev_point(stationBlockers[i].points[j], 1);
                    if (semaphore[prev] != -1 && 
                        semaphore_switches_next[semaphore[prev]].Length == 1 && 
                        !switch_in_same_direction[semaphore_switches_next[semaphore[prev]][0]] && 
                        switch_to_station_type[semaphore_switches_next[semaphore[prev]][0]].Length > 0 &&
                        switch_to_station_type[semaphore_switches_next[semaphore[prev]][0]][0] == 2)
                    {
                        stationBlockers[i].needEarlyReserve = switch_to_station_type[semaphore_switches_next[semaphore[prev]][0]][0];
                    }
                }
            }                   
        }
        afile.Dispose();
        reader.Close();

        //массив станций
        level_path = Level_name + "_stations";
        bytes = Encoding.UTF8.GetBytes(Resources.Load<TextAsset>("terrain/" + level_path).text);
        afile = new MemoryStream(bytes);

        reader = new StreamReader(afile);
        // In the stations file, the first line is the station count. Each following line is
        // "name:count:points", optionally followed by "!usage". Reading continues to the end of
        // the file, so the number of lines must match that count.
        str = reader.ReadLine();
        stations = new int[int.Parse(str)][];
        station_usage = new int[int.Parse(str)];
        str = reader.ReadLine();
        int station_index = 0; 
        char[] split2 = { '!' };
        while (str != null)
        {
            // For example "a:4:10:11:20:21!2" sets usage to 2, and the text before '!' then yields
            // points [10, 11, 20, 21]. Lines without '!' get usage 0.
            if (str.Contains("!"))
            {
                tmp = str.Split(split2);
                station_usage[station_index] = int.Parse(tmp[1]);
                str = tmp[0];
            }
            else
            {
                station_usage[station_index] = 0;
            }

            tmp = str.Split(split1);
            var count = int.Parse(tmp[1]);
            stations[station_index] = new int[count];
            for (int i = 0; i < count; i++)
            {
                // Endpoints are stored in pairs: path p of a station uses entries 2p and 2p+1,
                // which every query method below relies on.
                stations[station_index][i] = int.Parse(tmp[i + 2]);
            }
            station_index++;
            str = reader.ReadLine();
        }
        afile.Dispose();
        reader.Close();

        // The reference file is loaded only when a persistence manager exists, the game was loaded
        // from a file, and the manager asks for point references.
        if (DataPersistenceManager.DPM && DataPersistenceManager.DPM.CheckIfLoadedFromFile() && DataPersistenceManager.DPM.loadPointsReferenceRequired)
        {
            level_path = Level_name + "_points_ref";
            bytes = Encoding.UTF8.GetBytes(Resources.Load<TextAsset>("terrain/" + level_path).text);
            afile = new MemoryStream(bytes);

            reader = new StreamReader(afile);
            str = reader.ReadLine();
            // The file has two sections, points then switches. Each opens with a count line, and
            // each entry takes its value from field 1.
            ref_points = new int[int.Parse(str)];
            for (int i = 0; i<ref_points.Length; i++)
            {
                str = reader.ReadLine();
                tmp = str.Split(split1);
                ref_points[i] = int.Parse(tmp[1]);
            }
            str = reader.ReadLine();
            ref_switch = new int[int.Parse(str)];
            for (int i = 0; i < ref_switch.Length; i++)
            {
                str = reader.ReadLine();
                tmp = str.Split(split1);
                ref_switch[i] = int.Parse(tmp[1]);
            }
            afile.Dispose();
            reader.Close();
        }

        // semaphore was sized by the point count, so these buffers also have one row per point,
        // with four columns each.
        pathfind_point_num = new int[points.Length];
        pathfind_point_weight = new float[semaphore.Length, 4];
        pathfind_point_visited = new bool[semaphore.Length, 4];
        pathfind_point_added = new bool[semaphore.Length];
        pathfind_point_came_from = new int[semaphore.Length, 4];
        pathfind_point_came_from_layer = new int[semaphore.Length, 4];
        pathfind_point_to_reserve = new int[semaphore.Length, 4];
        pathfind_block_point_number = new int[semaphore.Length, 4];
        pathfind_forward_direction = new bool[semaphore.Length, 4];
        pathfind_change_direction = new bool[semaphore.Length, 4];
        pathfind_increment_change = new bool[semaphore.Length, 4];
        pathfind_train_direction = new int[semaphore.Length, 4];

        // Outside play mode only the track data is loaded, and the interface lookups below are
        // skipped.
        if (!Application.isPlaying)
            return;
        // The interface prefab is instantiated first, so the Find calls below can locate its
        // objects.
        Instantiate(Resources.Load("interface")); //create interface objects
        ctrl = GameObject.Find("Interface Camera").GetComponent<controls>(); // ссылка на класс контроля       
        display_target_station =  GameObject.Find("display_target_station");
        display_target_direction = GameObject.Find("display_target_direction");
        display_target_direction_rend = display_target_direction.GetComponent<Renderer>();
        display_target_direction.SetActive(false);
        display_target_arrow = GameObject.Find("display_target_arrow");
        // The arrow waits at (0, 500, 0) until displaytargetArrow moves it.
        display_target_arrow.transform.position = Vector3.up * 500;
        switch_detect = GameObject.Find("switch_detect").transform;
        shock_at_switch_turn = GameObject.Find("ElectricShockAtSwitchTurn").transform;
        shock_at_switch_turn_2 = GameObject.Find("ElectricShockAtSwitchTurn_2").transform;
        sorting_hill_arrow = GameObject.Find("sorting_hill_arrow").GetComponent<Sorting_Hill_Arrow>();
        realistic_mode_value = GameObject.Find("Interface Camera").GetComponent<controls>().realistic_mode_value;
        // In realistic mode the first child of both shock objects is turned off.
        if (realistic_mode_value)
        {
            shock_at_switch_turn.GetChild(0).gameObject.SetActive(false);
            shock_at_switch_turn_2.GetChild(0).gameObject.SetActive(false);
        }
            
        elec_shock_at_turn = GameObject.Find("ElectricShockAtSwitchTurn").GetComponentInChildren<ElectricShock>();
        elec_shock_at_turn_2 = GameObject.Find("ElectricShockAtSwitchTurn_2").GetComponentInChildren<ElectricShock>();
        signalline = display_target_station.GetComponentInChildren<Signal_Line>();
        signalarrow = display_target_arrow.GetComponentInChildren<Signal_Arrow>();
        switch_detect_arrows = switch_detect.GetChild(0);
        // Runs last, after stations and points are filled.
        SetStationPointsArray();
    }

    /// <summary>
    /// First lowers signalarrow.opacity from FadeTime1 to 0, setting it to the remaining time, so
    /// it starts at FadeTime1 and not at 1. A negative FadeTime2 then forces 0 and stops. Otherwise
    /// the arrow moves to pos and quat, waits one frame, and raises opacity from 0 up to FadeTime2.
    /// For example, FadeTime1 = 0.5 fades out over about half a second.
    /// </summary>
    public IEnumerator displaytargetArrow(Vector3 pos, Quaternion quat, float FadeTime1, float FadeTime2)
    {
        float fade = FadeTime1;
        while (fade > 0)
        {
            fade -= Time.deltaTime;
            signalarrow.opacity = fade;                
            yield return null;
        }
        if (FadeTime2 < 0)
        {
            signalarrow.opacity = 0;
            yield break;
        }
        display_target_arrow.transform.position = pos;
        display_target_arrow.transform.rotation = quat;
        yield return null;
        fade = 0;
        while (fade < FadeTime2)
        {
            fade += Time.deltaTime;
            signalarrow.opacity = fade;
            yield return null;
        }
    }  

    /// <summary>
    /// The station and path numbers in a target are 1-based. The method compares the squared
    /// distances from the first wagon to the path's two endpoints and returns true only when the
    /// first endpoint is strictly closer, so a tie returns false.
    /// </summary>
    public bool IsTargetStartIsCloserToStationStart(int target_number)
    {
        var i = stations[ctrl.targets[target_number].station - 1][(ctrl.targets[target_number].path - 1) * 2];
        var j = stations[ctrl.targets[target_number].station - 1][(ctrl.targets[target_number].path - 1) * 2 + 1];

        var m = (ctrl.targets[target_number].wagons_tc[0].transform.position - points[i]).sqrMagnitude;
        var n = (ctrl.targets[target_number].wagons_tc[0].transform.position - points[j]).sqrMagnitude;

        if (m < n)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Takes a 1-based station and path. start and end are percentages measured from endpoint i, so
    /// the result lies at their average percentage; for length 100, start 10 and end 90 give the
    /// point 50 along the path. With path -1 it averages the first two and last two endpoints.
    /// </summary>
    public Vector3 targetpos(int station, int path, float start,  float end)       //получить центр цели между точек
    {
        if (path == -1)                                                            //цель по всей станции
        {                        
            var i = stations[station - 1][0];
            var j = stations[station - 1][stations[station - 1].Length - 1];     
            var k = stations[station - 1][1];
            var m = stations[station - 1][stations[station - 1].Length - 2];
            return (points[i] + points[j] + points[k] + points[m]) / 4;
        }
        else
        {                                                                       //цель по пути
            var i = stations[station - 1][(path - 1) * 2];
            var j = stations[station - 1][(path - 1) * 2 + 1];
            var length = Vector3.Magnitude(points[j] - points[i]);
            Vector3 final_start = points[i] + Vector3.Normalize(points[j] - points[i]) * length * start * 0.01f;
            Vector3 final_end = points[j] - Vector3.Normalize(points[j] - points[i]) * length * (100 - end) * 0.01f;
            return (final_start + final_end) / 2;
        }
    }   

    /// <summary>
    /// Takes a zero-based station and path, unlike targetpos, and returns the straight-line
    /// distance between the path's two endpoints.
    /// </summary>
    public float calculate_station_legth(int station, int path = 0)                     //получить длину пути
    {
        var i = stations[station][path * 2];
        var j = stations[station][path * 2 + 1];
        return Vector3.Distance(points[i], points[j]);
    }

    /// <summary>
    /// Adds up, for each wagon, its three axis values plus train.between_wagon_distance.
    /// </summary>
    private float calculate_target_length(int target_number)                        //получить длину цели
    {
        float res = 0;
        for (int i = 0; i < ctrl.targets[target_number].wagons_tc.Length; i++)
        {
            res += ctrl.targets[target_number].wagons_tc[i].first_axis + ctrl.targets[target_number].wagons_tc[i].second_axis + ctrl.targets[target_number].wagons_tc[i].third_axis + train.between_wagon_distance;
        }
        return res;
    }

    /// <summary>
    /// Debug drawing between two percentage positions measured from endpoint i. The int overload of
    /// Random.Range gives a lift of 1 to 4, applied equally to both ends, and each line lasts 100
    /// seconds.
    /// </summary>
    public void draw_station_between_two_points(int station, int path, float start, float end)
    {
        var i = stations[station][path * 2];
        var j = stations[station][path * 2 + 1];
        var length = Vector3.Distance(points[i], points[j]);
        start = start * 0.01f * length;
        end = end * 0.01f * length;
        float random = UnityEngine.Random.Range(1, 5);
        Vector3 final_start = points[i] + Vector3.Normalize(points[j] - points[i]) * start;
        Vector3 final_end = points[i] + Vector3.Normalize(points[j] - points[i]) * end;
        final_end.y += random;
        final_start.y += random;
        Debug.DrawLine(final_start, final_end, Color.white, 100, false);
        Debug.DrawRay(final_start, Vector3.up * 20f, Color.red, 100, false);
        Debug.DrawRay(final_end, Vector3.up * 20f, Color.cyan, 100, false);
    }
    /// <summary>
    /// Only the first collider hit counts. If it belongs to a wagon with collision_type 1 whose
    /// train has not collided, that train is marked with occupy.
    /// </summary>
    public void ReoccupyPathByFreeTrain(Vector3 from_pos, Vector3 to_pos)
    {
        Vector3 begin = from_pos;
        Vector3 end = to_pos;
        begin.y += 1.7f;
        end.y += 1.7f;
        ray = new Ray(begin, Vector3.Normalize(end - begin));
        if (Physics.Raycast(ray, out hit, Vector3.Magnitude(end - begin), ~mask))
        {
            if (hit.collider.attachedRigidbody != null)
            {
                if (hit.collider.attachedRigidbody.CompareTag("wagon"))//if collider is a wagon
                {
                    hit_wagon = hit.collider.attachedRigidbody.GetComponent<TrainCollisionMain>();
                    if (hit_wagon.collision_type == 1 && !hit_wagon.ftcur.train_collided)
                    {
                        occupy(hit_wagon.ftcur.cur, hit_wagon.ftcur.train_id);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Ray normalizes the direction, so dist is in world units. Unlike the other helpers, this one
    /// tests the tag of the hit collider itself and not of its rigidbody.
    /// </summary>
    public bool check_path_is_free_ahead_raycast(Vector3 from_pos, Vector3 direction, float dist)
    {
        from_pos.y += 1.7f;
        bool free = true;
        ray = new Ray(from_pos, direction);
        if (Physics.Raycast(ray, out hit, dist, ~mask))
        {
            if (hit.collider.CompareTag("wagon"))
                free = false;
        }
        return free;
    }
    /// <summary>
    /// Takes a zero-based station and path. The percentages become positions measured from endpoint
    /// i, and the result comes from the two-way raycast check.
    /// </summary>
    public bool check_station_is_free_between_two_points(int station, int path, float start, float end)
    {
        var i = stations[station][path * 2];
        var j = stations[station][path * 2 + 1];
        var length = Vector3.Distance(points[i], points[j]);
        start = start * 0.01f * length;
        end = end * 0.01f * length;
        Vector3 final_start = points[i] + Vector3.Normalize(points[j] - points[i]) * start;
        Vector3 final_end = points[i] + Vector3.Normalize(points[j] - points[i]) * end;
        return check_path_is_free_between_two_points(final_start, final_end);
    }

    /// <summary>
    /// A path counts as blocked when the first hit has a rigidbody that is either not a wagon, or
    /// is a wagon that has not collided (type 1 is checked through ftcur, type 2 through dt). A hit
    /// on a collider without a rigidbody leaves the path free.
    /// </summary>
    public bool check_path_is_free_between_two_points(Vector3 from_pos, Vector3 to_pos)
    {
        Vector3 begin = from_pos;
        Vector3 end = to_pos;
        begin.y += 1.7f;
        end.y += 1.7f;
        bool free = true;
        ray = new Ray(begin, Vector3.Normalize(end - begin));
        if (Physics.Raycast(ray, out hit, Vector3.Magnitude(end - begin), ~mask))
        {
            if (hit.collider.attachedRigidbody != null)
            {
                if (hit.collider.attachedRigidbody.CompareTag("wagon"))//if collider is a wagon
                {
                    hit_wagon = hit.collider.attachedRigidbody.GetComponent<TrainCollisionMain>();
                    if (hit_wagon.collision_type == 1 && !hit_wagon.ftcur.train_collided)
                        free = false;
                    if (hit_wagon.collision_type == 2 && !hit_wagon.dt.train_collided)
                        free = false;
                }
                else
                {
                    free = false;
                }
            }
        }
        if (free)
        {
            // Because a raycast reports only its first hit, a second cast from the other end is
            // made only when the first found the path free.
            ray = new Ray(end, Vector3.Normalize(begin - end));
            if (Physics.Raycast(ray, out hit, Vector3.Magnitude(end - begin), ~mask))
            {
                if (hit.collider.attachedRigidbody != null)
                {
                    if (hit.collider.attachedRigidbody.CompareTag("wagon"))//if collider is a wagon
                    {
                        hit_wagon = hit.collider.attachedRigidbody.GetComponent<TrainCollisionMain>();
                        if (hit_wagon.collision_type == 1 && !hit_wagon.ftcur.train_collided)
                            free = false;
                        if (hit_wagon.collision_type == 2 && !hit_wagon.dt.train_collided)
                            free = false;
                    }
                    else
                    {
                        free = false;
                    }
                }
            }
        }
        return free;
    }

    /// <summary>
    /// A path counts as a hump yard only on levels with a sorting hill, and only when its two
    /// endpoints differ in height by more than 0.01.
    /// </summary>
    public bool isHumpYard(int station, int path)
    {
        if (!ctrl.level_with_sorting_hill)
        {
            return false;
        }

        int i = stations[station][path * 2];
        int j = stations[station][path * 2 + 1];
        Vector3 pointa = points[i];
        Vector3 pointb = points[j];

        if (Mathf.Abs(pointa.y - pointb.y) > 0.01f)
        {
            return true;
        }
        return false;

    }

    public int find_near_parallel_station(int station, Vector3 direction, int station_type_to_check)
    {
        for (int i = 0; i < stations.Length; i++)
        {
            if (station != i)
            {
                var j = stations[i][0];
                var k = stations[i][1];                
                // && binds tighter than ||, so each side pairs a border test with a type test. A
                // border of +1 or -1 means station_type holds one element, which keeps the [0]
                // read in range.
                if (Mathf.Abs(station_border[j]) == 1 && station_type[j][0] == station_type_to_check || Mathf.Abs(station_border[k]) == 1 && station_type[k][0] == station_type_to_check)
                {
                    // The direction must be nearly parallel in either sense (|dot| > 0.95), and
                    // either endpoint must lie within about 173 units (sqrt 30000) of the given
                    // station's first point. The first match is returned, or -1 if none.
                    if (Mathf.Abs(Vector3.Dot(Vector3.Normalize(points[k] - points[j]), direction)) > 0.95f)
                    {
                        if ((points[j] - points[stations[station][0]]).sqrMagnitude < 30000 || (points[k] - points[stations[station][0]]).sqrMagnitude < 30000)
                            return i;
                    }
                }
            }
        }
        return -1;
    }

    public bool is_freetrain_ahead_on_station(Vector3 startPos, Vector3 direction, int station, int path, out FreeTrain ft)
    {
        ft = null;
        var p1 = stations[station][path * 2];
        var p2 = stations[station][path * 2 + 1];
        // p becomes the endpoint ahead: p2 when direction runs along p1 to p2 (dot > 0.9),
        // otherwise p1. A zero startPos is replaced by the other endpoint.
        var p = p1;
        if (Vector3.Dot(Vector3.Normalize(points[p2] - points[p1]), direction) > 0.9f)
        {
            p = p2;
        }
        if (startPos == Vector3.zero)
        {
            startPos = p == p2 ? points[p1] : points[p2];
        }
        int other_point = p == p2 ? p1 : p2;
        // When the other endpoint's border value is -10, the method returns false before any
        // raycast.
        if (station_border[other_point] == -10)
        {
            return false;
        }
        startPos.y += 1.7f;
        ray = new Ray(startPos, direction);
        // The ray stops at endpoint p lifted by 1.7. Only a first hit on a wagon collider with
        // collision_type 1 sets ft and returns true.
        if (Physics.Raycast(ray, out hit, Vector3.Distance(startPos, points[p] + Vector3.up * 1.7f), ~mask))
        {
            if (hit.collider.CompareTag("wagon"))
            {
                hit_wagon = hit.collider.GetComponent<TrainCollisionMain>();
                if (hit_wagon.collision_type == 1)
                {
                    ft = hit_wagon.ftcur;
                    return true;
                }
                else return false;
            }
            else return false;
        }
        else return false;
    }
}
