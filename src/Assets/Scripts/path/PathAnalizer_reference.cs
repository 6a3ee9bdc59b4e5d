/*
 * Editor-only helper that loads a reference track layout from terrain/<level>_path_ref and
 * terrain/<level>_stations_ref and maps its data onto the live layout held by the PathAnalizer on
 * the "path" object. Awake reads the level name from the ObjectsGenerator on "objects" and parses
 * points, switches, blocks, paths, semaphores and station point lists in one pass; in play mode it
 * disables the component instead. The conversion methods match reference points to live points by
 * Euclidean distance, preferring a near-exact hit and otherwise the nearest point. They write
 * their results into station_old_new, FreeTrain start indices or output_string, and each clears
 * its own request flag when it finishes.
 */
using System.Linq;
using System.Globalization;


using System;

#pragma warning disable 649
#pragma warning disable 114

using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.IO.Compression;

using System.Security.Cryptography;
using TMPro;
using UnityEngine.SceneManagement;



using Random = System.Random;



#region Typedefs

#endregion

[ExecuteInEditMode]
public class PathAnalizer_reference : MonoBehaviour
{
    /// <summary>
    /// Request flags, one per conversion method; each method sets its flag back to false at the
    /// end.
    /// </summary>
    public bool find_and_set_freetrains_pos_by_ref= false;
    public bool update_freetrains_pos = false;
    public bool find_new_statiom_num = false;
    public bool convert_points_string = false;

    public int old_point;
    public int new_point;
    public bool find_closest_point_inside_station_if_fail = true;

    private int old_point_last = -1;
    string Level_name;

    #region Variables
    [HideInInspector]
    public Vector3[] points;


    /// <summary>
    /// Arrays with the _of_real_path suffix are taken from the live PathAnalizer at call time, not
    /// from the reference file.
    /// </summary>
    [HideInInspector]
    public Vector3[] points_of_real_path;

    [HideInInspector]
    public int[] prev_point;


    [HideInInspector]
    public int[] next_point;


    [HideInInspector]
    public int[] is_switch;


    [HideInInspector]
    public int[] points_path;


    [HideInInspector]
    public int[] points_block;


    [HideInInspector]
    public int[] station_border;
    [HideInInspector]
    public int[] station_border_of_real_path;

    [HideInInspector]
    public int[][] station_type;


    [HideInInspector]
    public int[][] station_side;


    [HideInInspector]
    public int[][] station_number;

    [HideInInspector]
    public int[][] station_number_of_real_path;


    [HideInInspector]
    public int[][] station_path_number;

    [HideInInspector]
    public int[] blocks;

    [HideInInspector]
    public int[] blocks_reserve;

    [HideInInspector]
    public int[] paths;

    [HideInInspector]
    public int[] paths_reserve;

    private bool[] block_simple;

    [HideInInspector]
    public int[] semaphore;

    [HideInInspector]
    public int[] semaphore_of_real_path;

    [HideInInspector]
    public float[] electricity;

    /// <summary>
    /// stations[i] lists the reference point indices of station i, read from the stations file.
    /// </summary>
    private int[][] stations;
    private int[][] stations_of_real_path;
    #endregion

    #region Variables
    [HideInInspector]
    public int[] switch_increment;

    private bool[] switch_switcheable;

    private int[,] switch_targets;

    private byte[] switch_state;

    private int[] switch_dir;

    private int[,] switch_next;

    private bool[] switch_in_same_direction;

    [HideInInspector]
    public int[] switch_point_number;

    private int[] switch_pre_semaphore_point;
    private int[] switch_pre_semaphore_point_increment;

    [HideInInspector]
    public int[] switch_side;

    private int[] switch_next_path;

    private int[] switch_point_to_shock;

    [HideInInspector]
    public int[] switch_block;

    [HideInInspector]
    public int[] switch_info;

    [HideInInspector]
    public byte[] switch_to_station_type_3;

    [HideInInspector]
    public int[] switch_last_switcher;
    #endregion

    Vector3 cur_switch_point;
    int next_switch;
    int last_switch;

    /// <summary>
    /// Block and semaphore tables have a fixed outer size, so the counts in the reference file must
    /// fit inside them; Awake fills only the first entries.
    /// </summary>
    int[][] block_switches = new int[5000][];
    int[][] block_paths = new int[5000][];

    int[][] semaphore_next = new int[5000][];
    int[][] semaphore_prev = new int[5000][];
    int[][] semaphore_next_block_point = new int[5000][];
    int[][] semaphore_prev_block_point = new int[5000][];
    bool[][] semaphore_increment_change_next = new bool[5000][];
    bool[][] semaphore_increment_change_prev = new bool[3000][];
    int[][] semaphore_switches_next = new int[5000][];
    int[][] semaphore_switches_prev = new int[5000][];
    
    /// <summary>
    /// Plain neighbour step without switch handling: increment 1 follows next_point, and any other
    /// value follows prev_point.
    /// </summary>
    public int get_next_point(int cur, int increment)
    {
        if (increment == 1)
        {
            return next_point[cur];
        }
        else
        {
            return prev_point[cur];
        }

    }
    /// <summary>
    /// Steps to the neighbour and also returns the direction to continue in. The neighbour itself
    /// is always next_point or prev_point; a switch on cur changes only the outgoing increment.
    /// With switch_state 0 the direction is kept. Otherwise, when the move runs in the switch's
    /// switch_dir, the increment is multiplied by switch_increment: for example, increment 1 and
    /// switch_increment -1 give -1, so the next step runs along prev_point.
    /// </summary>
    public void get_next_point(int cur, int increment, out int outcur, out int outincrement)
    {
        if (increment == 1)
        {
            outcur = next_point[cur];
        }
        else
        {
            outcur = prev_point[cur];
        }
        // -10 in is_switch marks a point without a switch; any other value indexes the switch
        // arrays.
        if (is_switch[cur] != -10)
        {
            if (switch_state[is_switch[cur]] == 0)// состояние плюсовое
            {
                outincrement = increment;
                return;
            }
            if (switch_dir[is_switch[cur]] == increment)
            {
                outincrement = increment * switch_increment[is_switch[cur]];
                return;
            }
            else
            {
                outincrement = increment;
                return;
            }
        }
        else
        {
            outincrement = increment;
            return;
        }
    }
    /// <summary>
    /// Same stepping as the four-argument overload, plus the electricity value of the point reached
    /// (outcur, not cur).
    /// </summary>
    public void get_next_point(int cur, int increment, out int outcur, out int outincrement, out float curelectricity)
    {
        if (increment == 1)
        {
            outcur = next_point[cur];

            curelectricity = electricity[outcur];
        }
        else
        {
            outcur = prev_point[cur];
            curelectricity = electricity[outcur];
        }
        if (is_switch[cur] != -10)
        {
            if (switch_state[is_switch[cur]] == 0)// состояние плюсовое
            {
                outincrement = increment;
                return;
            }
            if (switch_dir[is_switch[cur]] == increment)
            {
                outincrement = increment * switch_increment[is_switch[cur]];
                return;
            }
            else
            {
                outincrement = increment;
                return;
            }
        }
        else
        {
            outincrement = increment;
            return;
        }
    }
    /// <summary>
    /// Inverse step: increment 1 returns prev_point and any other value next_point; switches are
    /// ignored.
    /// </summary>
    public int get_prev_point(int cur, int increment)
    {
        if (increment == 1)
        {
            return prev_point[cur];
        }
        else
        {
            return next_point[cur];
        }

    }
    public float get_current_point_electricity(int cur)
    {
        return electricity[cur];
    }

    private void Awake()
    {
        // In play mode the component turns itself off before loading, so its arrays stay null
        // there.
        if (Application.isPlaying)
        {
            enabled = false;
            return;
        }
        // Requires an "objects" GameObject with an ObjectsGenerator, whose Level_name selects the
        // files to load.
        Level_name = GameObject.Find("objects").GetComponent<ObjectsGenerator>().Level_name;
        switch_info = new int[7];
        string[] strs;
        string name = Level_name + "_path_ref";
        MemoryStream mymemory = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Resources.Load<TextAsset>("terrain/" + name).text));
        StreamReader sr = new StreamReader(mymemory);
        string t = "";
        // Point section: a header line N, then N point lines with the same colon layout as the
        // live path file, where fields 1-15 are read and field 0 is skipped.
        t = sr.ReadLine();
        points = new Vector3[int.Parse(t)];
        prev_point = new int[int.Parse(t)];
        next_point = new int[int.Parse(t)];
        is_switch = new int[int.Parse(t)];
        points_path = new int[int.Parse(t)];
        points_block = new int[int.Parse(t)];
        this.semaphore = new int[int.Parse(t)];
        electricity = new float[int.Parse(t)];
        station_border = new int[int.Parse(t)];

        station_type = new int[int.Parse(t)][];
        station_side = new int[int.Parse(t)][];
        station_number = new int[int.Parse(t)][];
        station_path_number = new int[int.Parse(t)][];

        char[] delim = { ':' };
        for (int i = 0; i < points.Length; i++)
        {
            t = sr.ReadLine();
            strs = t.Split(delim);
            points[i].Set(float.Parse(strs[1], CultureInfo.InvariantCulture), float.Parse(strs[2], CultureInfo.InvariantCulture), float.Parse(strs[3], CultureInfo.InvariantCulture));
            prev_point[i] = int.Parse(strs[4]);
            next_point[i] = int.Parse(strs[5]);
            is_switch[i] = int.Parse(strs[6]);
            points_path[i] = int.Parse(strs[7]);
            points_block[i] = int.Parse(strs[8]);
            this.semaphore[i] = int.Parse(strs[9]);
            // Parsed as an integer although stored as float.
            electricity[i] = int.Parse(strs[10]);
            station_border[i] = int.Parse(strs[11]);
            if (station_border[i] != 0)
            {
                station_type[i] = new int[1];
                station_side[i] = new int[1];
                station_number[i] = new int[1];
                station_path_number[i] = new int[1];


                station_type[i][0] = int.Parse(strs[12]);
                station_side[i][0] = int.Parse(strs[13]);
                station_number[i][0] = int.Parse(strs[14]);
                station_path_number[i][0] = int.Parse(strs[15]);
            }
            else
            {
                station_type[i] = new int[0];
                station_side[i] = new int[0];
                station_number[i] = new int[0];
                station_path_number[i] = new int[0];
            }
        }

        t = sr.ReadLine();// Считывание информации о стрелках
        // Each switch line fills fields 1-17 of one entry in every switch array, and all these
        // arrays are sized by the same header count. The order of the lines gives the switch index
        // that is_switch values refer to.
        switch_increment = new int[int.Parse(t)];

        switch_switcheable = new bool[int.Parse(t)];
        switch_state = new byte[int.Parse(t)];
        switch_targets = new int[int.Parse(t), 2];
        switch_dir = new int[int.Parse(t)];

        switch_next = new int[int.Parse(t), 2];
        switch_in_same_direction = new bool[int.Parse(t)];

        switch_point_number = new int[int.Parse(t)];
        switch_pre_semaphore_point = new int[int.Parse(t)];
        switch_pre_semaphore_point_increment = new int[int.Parse(t)];
        switch_side = new int[int.Parse(t)];
        switch_next_path = new int[int.Parse(t)];
        switch_point_to_shock = new int[int.Parse(t)];
        switch_block = new int[int.Parse(t)];
        switch_to_station_type_3 = new byte[int.Parse(t)];
        switch_last_switcher = new int[int.Parse(t)];
        for (int i = 0; i < switch_increment.Length; i++)
        {
            t = sr.ReadLine();
            strs = t.Split(delim);
            switch_point_number[i] = int.Parse(strs[1]);
            switch_increment[i] = int.Parse(strs[2]);

            // bool.Parse accepts only the words True or False (any case), so the file must spell
            // these fields that way.
            switch_switcheable[i] = bool.Parse(strs[3]);
            switch_state[i] = byte.Parse(strs[4]);
            switch_in_same_direction[i] = bool.Parse(strs[5]);
            switch_side[i] = int.Parse(strs[6]);
            switch_targets[i, 0] = int.Parse(strs[7]);
            switch_targets[i, 1] = int.Parse(strs[8]);
            switch_dir[i] = int.Parse(strs[9]);
            switch_next[i, 0] = int.Parse(strs[10]);
            switch_next[i, 1] = int.Parse(strs[11]);
            switch_pre_semaphore_point[i] = int.Parse(strs[12]);
            switch_pre_semaphore_point_increment[i] = int.Parse(strs[13]);
            switch_next_path[i] = int.Parse(strs[14]);
            switch_point_to_shock[i] = int.Parse(strs[15]);
            switch_block[i] = int.Parse(strs[16]);
            switch_to_station_type_3[i] = byte.Parse(strs[17]);
            // Not read from the file; every switch starts with -1 here.
            switch_last_switcher[i] = (-1);
        }

        t = sr.ReadLine();// Считывание информации о блоках
        blocks = new int[int.Parse(t)];
        block_simple = new bool[int.Parse(t)];
        blocks_reserve = new int[int.Parse(t)];

        // The path count line comes directly after the block count line, and the block records
        // follow only after both.
        t = sr.ReadLine();//Считывание информации о путях
        paths = new int[int.Parse(t)];
        paths_reserve = new int[int.Parse(t)];
        // All path and block entries start at -1, and the file gives no initial values for them.
        for (int i = 0; i < paths.Length; i++)
        {
            paths[i] = -1;
            paths_reserve[i] = -1;
        }

        for (int i = 0; i < blocks.Length; i++)
        {
            t = sr.ReadLine();
            strs = t.Split(delim);

            blocks_reserve[i] = -1;
            blocks[i] = -1;
            block_simple[i] = bool.Parse(strs[1]);
            // Non-simple block record: field 2 is the switch count k, followed by k switch ids, a
            // path count m and m path ids. Example: "x:False:2:7:9:1:4" gives block_switches {7,
            // 9} and block_paths {4}.
            if (block_simple[i] == false)
            {
                int s = 2;
                block_switches[i] = new int[int.Parse(strs[s])];// Кол-во стрелок в каждом блоке
                for (int j = 0; j < block_switches[i].Length; j++)
                {
                    s++;
                    block_switches[i][j] = int.Parse(strs[s]);
                }
                s++;
                block_paths[i] = new int[int.Parse(strs[s])];// Кол-во участков пути в каждом блоке
                for (int j = 0; j < block_paths[i].Length; j++)
                {
                    s++;
                    block_paths[i][j] = int.Parse(strs[s]);
                }
            }
            else
            {
                // Simple blocks store only a switch count: the array has that length but stays all
                // zeros, and the block has no paths.
                block_switches[i] = new int[int.Parse(strs[2])];// Кол-во стрелок в каждом блоке
                block_paths[i] = new int[0];
            }
        }

        t = sr.ReadLine();// Считывание информации о светофорах
        // Semaphore record: field 1 is the prev count p and field 2 the next count n. Then come p
        // triples (semaphore, increment-change flag, block point), p-1 switch ids, n triples and
        // n-1 switch ids. Example with p=2, n=1: prev triples at fields 3-8, one prev switch at 9,
        // next triple at 10-12, no next switches.
        int semaphore_num = int.Parse(t);


        for (int i = 0; i < semaphore_num; i++)
        {
            t = sr.ReadLine();
            strs = t.Split(delim);

            semaphore_prev[i] = new int[int.Parse(strs[1])];
            semaphore_prev_block_point[i] = new int[int.Parse(strs[1])];
            semaphore_increment_change_prev[i] = new bool[int.Parse(strs[1])];
            // p and n must each be at least 1; a count of 0 gives a size of -1, and the allocation
            // throws.
            semaphore_switches_prev[i] = new int[int.Parse(strs[1]) - 1];

            semaphore_next[i] = new int[int.Parse(strs[2])];
            semaphore_next_block_point[i] = new int[int.Parse(strs[2])];
            semaphore_increment_change_next[i] = new bool[int.Parse(strs[2])];

            semaphore_switches_next[i] = new int[int.Parse(strs[2]) - 1];

            int s = 3;
            for (int j = 0; j < semaphore_prev[i].Length; j++)
            {
                semaphore_prev[i][j] = int.Parse(strs[s + j * 3]);
                semaphore_increment_change_prev[i][j] = bool.Parse(strs[s + j * 3 + 1]);
                semaphore_prev_block_point[i][j] = int.Parse(strs[s + j * 3 + 2]);
            }
            s += semaphore_prev[i].Length * 3;
            for (int j = 0; j < semaphore_switches_prev[i].Length; j++)
            {
                semaphore_switches_prev[i][j] = int.Parse(strs[s + j]);
            }
            s += semaphore_switches_prev[i].Length;

            for (int j = 0; j < semaphore_next[i].Length; j++)
            {
                semaphore_next[i][j] = int.Parse(strs[s + j * 3]);
                semaphore_increment_change_next[i][j] = bool.Parse(strs[s + j * 3 + 1]);
                semaphore_next_block_point[i][j] = int.Parse(strs[s + j * 3 + 2]);
            }
            s += semaphore_next[i].Length * 3;
            for (int j = 0; j < semaphore_switches_next[i].Length; j++)
            {
                semaphore_switches_next[i][j] = int.Parse(strs[s + j]);
            }
        }


        mymemory.Dispose();
        sr.Close();

        // Генерация данных о станциях-----------------------------------------------------------
        name = Level_name + "_stations_ref";
        mymemory = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Resources.Load<TextAsset>("terrain/" + name).text));
        sr = new StreamReader(mymemory);
        // The stations file has a header line with the station count, then one line per station
        // until end of stream; more lines than the header count make indexing throw.
        t = sr.ReadLine();
        stations = new int[int.Parse(t)][];
        int counter_of_revise_stations = 0;
        t = sr.ReadLine();
        int j_1;// число записанных в файл пар: номер станции - знак поворота
        char[] delim_2 = { '!' };
        while (t != null)
        {
            // Anything after '!' on a line is dropped before the colon fields are read.
            if (t.Contains("!"))
            {
                strs = t.Split(delim_2);
                t = strs[0];
            }
            strs = t.Split(delim);
            j_1 = int.Parse(strs[1]);
            stations[counter_of_revise_stations] = new int[j_1];// создание массива с размером = числу записанных пар для станции
            for (int i = 0; i < j_1; i++)
            {
                // Values start at field 2, right after the count in field 1.
                stations[counter_of_revise_stations][i] = int.Parse(strs[i + 2]);
            }
            counter_of_revise_stations++;
            t = sr.ReadLine();
        }
        mymemory.Dispose();
        sr.Close();
    }
    /// <summary>
    /// Replaces this component's own station_number with the live PathAnalizer's array, so after
    /// the call station_number no longer holds reference data. Returns the first station number at
    /// cur, and throws when cur is not a station point (empty inner array).
    /// </summary>
    public int station_num_by_point(int cur)
    {
        station_number = GameObject.Find("path").GetComponent<PathAnalizer>().station_number;
        return station_number[cur][0];
    }

    /// <summary>
    /// One entry per reference station: x is the station's index in stations plus 1, and y is the
    /// matched live station number. y is positive for a hit within 0.02 and negative when only the
    /// nearest match was found; stations with no candidate stay (0, 0).
    /// </summary>
    public Vector2[] station_old_new;



    public void find_new_statiom_numbers()
    {
        
        points_of_real_path = GameObject.Find("path").GetComponent<PathAnalizer>().points;
        semaphore_of_real_path = GameObject.Find("path").GetComponent<PathAnalizer>().semaphore;
        station_number_of_real_path = GameObject.Find("path").GetComponent<PathAnalizer>().station_number;
        stations_of_real_path = GameObject.Find("path").GetComponent<PathAnalizer>().stations;
        station_border_of_real_path = GameObject.Find("path").GetComponent<PathAnalizer>().station_border;
        station_old_new = new Vector2[stations.Length];
        // Конвертирование станционных точек
        for (int i = 0; i < stations.Length; i++)// проходим по всем станция
        {
            int rel_point_in_station=0;
            for (int j = 0; j < stations[i].Length; j++)// по всем точкам в станции
            {
                // Takes the first point of the station whose border value is neither 0 nor -10 as
                // its anchor; if none qualifies, the first point (j = 0) is used.
                if (station_border[stations[i][j]] != 0 && station_border[stations[i][j]] != -10)
                {
                    rel_point_in_station = j;
                    break;
                }
            }
            // Nearest-match pass: only live border points that have a station number compete, and
            // each improvement records the number negated. Example: a closest live station 7 at
            // distance 3 gives (1, -7) for station 0.
            float dist_ = 1000000;
            for (int j=0; j < points_of_real_path.Length; j++)
            {
                
                if (station_border_of_real_path[j]!=0)
                {
                    if ((Vector3.Magnitude(points_of_real_path[j] - points[stations[i][rel_point_in_station]]) < dist_) && station_number_of_real_path[j].Length!=0)
                    {
                        dist_ = Vector3.Magnitude(points_of_real_path[j] - points[stations[i][rel_point_in_station]]);
                        station_old_new[i].x = i+1;
                        station_old_new[i].y = -station_number_of_real_path[j][0];
                    }
                }
                // A live point within 0.02 that has any station number wins at once, whether or
                // not it is a border point, and stops the scan with a positive number.
                if (Vector3.Magnitude(points_of_real_path[j] - points[stations[i][rel_point_in_station]]) < 0.02f && station_number_of_real_path[j].Length != 0)
                {
                    station_old_new[i].x = i + 1;
                    station_old_new[i].y = station_number_of_real_path[j][0];
                    break;
                }

            }
        }
        find_new_statiom_num = false;
    }
    /// <summary>
    /// Подбор ближайших точек для свободных поездов после смены положения поездов
    /// </summary>
    private void find_and_set_freetrains_position_by_reference()
    {
        // Each FreeTrain's start_cur is read as a reference point index and rewritten as a live
        // index.
        points_of_real_path = GameObject.Find("path").GetComponent<PathAnalizer>().points;

        FreeTrain[] free_trains= FindObjectsOfType<FreeTrain>();
        for (int j = 0; j < free_trains.Length; j++)
        {
            bool found = false;
            for (int i = 0; i < points_of_real_path.Length; i++)
            {
                
                if (Vector3.Magnitude(points[free_trains[j].start_cur] - points_of_real_path[i]) < 0.05f)//есть полное совпадение точек
                {
                    free_trains[j].start_cur = i;
                    free_trains[j].set_pos_for_editor();
                    found = true;
                    break;
                }
            }
            if (!found)// Теперь надо подобрать ближайшую точку, не находящуюся на станции
            {
                float dist = float.MaxValue;
                int ind = -1;
                for (int i = 0; i < points_of_real_path.Length; i++)
                {
                    // Fallback: the nearest live point by distance, where ties keep the earlier
                    // index.
                    if (Vector3.Magnitude(points[free_trains[j].start_cur] - points_of_real_path[i]) < dist)
                    {
                        ind = i;
                        dist = Vector3.Magnitude(points[free_trains[j].start_cur] - points_of_real_path[i]);
                    }
                }
                if(ind!=-1)
                {
                    bool found_forward = false;
                    bool found_backward = false;
                    // From the nearest point, walks up to 30 steps each way on the live layout,
                    // looking for a border value of 1 forward or -1 backward. On a hit the walk
                    // moves one point past that border, so the result is the point beyond it.
                    int max_search = 30;
                    int ind_for = ind;
                    int ind_back = ind;
                    for (int i = 0; i < max_search; i++)
                    {
                        if (PathAnalizer.PA.station_border[ind_for] == 1)
	                    {
                            ind_for = PathAnalizer.PA.get_next_point(ind_for, 1);
                            found_forward = true;
                            break;
	                    }
                        ind_for = PathAnalizer.PA.get_next_point(ind_for, 1);
                    }
                    for (int i = 0; i < max_search; i++)
                    {
                        if (PathAnalizer.PA.station_border[ind_back] == -1)
	                    {
                            ind_back = PathAnalizer.PA.get_next_point(ind_back, -1);
                            found_backward = true;
                            break;
	                    }
                        ind_back = PathAnalizer.PA.get_next_point(ind_back, -1);
                    }

                    // If neither walk finds a border, the train keeps its old reference index and
                    // is not repositioned.
                    if (found_forward || found_backward)
	                {
		                if (found_forward && found_backward)
	                    {
                            // With both found, picks the candidate whose index is closer to ind,
                            // comparing point numbers rather than track distance; ties go
                            // backward. Example: ind 100, forward 112, backward 95 gives 95.
                            if (Mathf.Abs(ind - ind_back) > Mathf.Abs(ind - ind_for))
                            {
                                ind = ind_for;
                            }
                            else
                            {
                                ind = ind_back;
                            }
	                    }
                        else if (found_forward)
	                    {
		                    ind = ind_for;
	                    }
                        else 
	                    {
		                    ind = ind_back;
	                    }
                        free_trains[j].start_cur = ind;
                        free_trains[j].set_pos_for_editor();
                        found = true;
	                }
                }
            }
        }
        find_and_set_freetrains_pos_by_ref = false;
    }
    private void update_freetrains_position()
    {
        // Repositions every FreeTrain in the scene from its current start_cur without changing
        // that index.
        FreeTrain[] free_trains = FindObjectsOfType<FreeTrain>();
        for (int i = 0; i < free_trains.Length; i++)
        {
            free_trains[i].set_pos_for_editor();
        }
        update_freetrains_pos = false;
    }

    /// <summary>
    /// Converts input_string, a colon-separated list of reference point indices, into live indices
    /// in output_string, keeping the separator. A live point within 0.02 yields its index j;
    /// otherwise the nearest point is written as -j. An empty input_string splits into one empty
    /// word, and int.Parse then throws.
    /// </summary>
    private void convert_string()
    {
        string[] words;  
        char[] delim = { ':' };
        words = input_string.Split(delim);
        points_of_real_path = GameObject.Find("path").GetComponent<PathAnalizer>().points;
        output_string = "";
        for (int i = 0; i < words.Length; i++)
        {
            int p_num = int.Parse(words[i]);
            int num_ref = -1;
            float dist = 100000000f;
            for (int j = 0; j < points_of_real_path.Length; j++)
            {
                if (Vector3.Magnitude(points[p_num] - points_of_real_path[j]) < dist)
                {
                    dist = Vector3.Magnitude(points[p_num] - points_of_real_path[j]);
                    num_ref = -j;
                }
                // The exact check runs after the nearest update, so an exact hit overrides the
                // negative value and ends the scan.
                if (Vector3.Magnitude(points[p_num] - points_of_real_path[j]) < 0.02f)
                {
                    num_ref = j;
                    break;
                }
            }
            
            output_string += num_ref.ToString();
            if (i < words.Length - 1)
            {
                output_string += ":";
            }
        }
        convert_points_string = false;
    }  


    private void Start()
    {


    }


    public string input_string = "";
    public string output_string;
    private void Update()
    {
    }
}
