using Newtonsoft.Json.Linq;
using System.Collections.Generic; // this script includes complex functions for highlighting path, etc.
using TMPro;
using UnityEngine;
using UnityEngine.Assertions.Must;
using UnityEngine.SceneManagement;

// this file is core of whole script. It includes algorithm of setting route, start_of_train_move() function (algorithm which goes next), etc.

[ExecuteInEditMode]
public partial class PathAnalizer : MonoBehaviour
{
    public static PathAnalizer PA;//reference on this script
    string Level_name;//level(map) name

    #region Arrays for points of sections. Each point intersection (where current point index is intersected with another point) is named switch (SWITCH).
    [HideInInspector]
    public Vector3[] points;// element adresses equal index of point. Elements have Vector3 type and contain world position.
    [HideInInspector]
    public int[] ref_points;// contains links on some points from index of switches
    [HideInInspector]
    public int[] prev_point;// which point goes before for any point
    [HideInInspector]
    public int[] next_point;// which point goes next for any point
    [HideInInspector]
    public int[] is_switch;// element adresses equal point index. Elements contain index of switch if it is switch located at this point, and -1 if point is is not switch.
    [HideInInspector]
    public int[] points_path;// which path does take a point if exist.
    [HideInInspector]
    public int[] points_block;// which elenemt does take a point if exist.
    [HideInInspector]
    public int[] station_border;// contains ouside point for stations

    #region Stations
    [HideInInspector]
    public int[][] station_type;
    [HideInInspector]
    public int[][] station_side;
    [HideInInspector]
    public int[][] station_number;
    [HideInInspector]
    public int[][] station_path_number;
    #endregion

    /// <summary>
    /// 255 means the point has no entrance blocker. Any other value indexes stationBlockers.
    /// </summary>
    [HideInInspector]
    public byte[] entrance_blocker;
    [HideInInspector]
    public StationBlocker[] stationBlockers;
    [HideInInspector]
    public float[] underground;//indicates points which are located in underground "state" (what can help to avoid collision between checkers in two elevation levels)

    [HideInInspector]
    public int[] switch_increment;//value, which contains whether switch decreases or increases distance (e.g. switch switches to train in front of it, do EndSwitch -> 1, if in back -> -1. And, if train is in tunnel, so another lane gets dummy train (with depth 1) inside switch, where it oversteps tunnel border (2 blocks)

    private int[] ref_switch;//contatins switches referenced by switch index number
    private bool[] switch_switcheable;//contains information about switchable switches
    private int[,] switch_targets;//contains target_wagon list of switches
    private byte[] switch_state;//stores switch state (end/in/out of switch; 0/1/2)
    private int[] switch_dir;//direction state of switch (0: прямо; 1: направо; 2:налево  - http://computerinsider.ru/img/2011/05/3_167.jpg - но он повёрнут в другую сторону).
    private int[,] switch_next;
    private bool[] switch_in_same_direction;
    [HideInInspector]
    public int[] switch_point_number;//в какую точку пути поставить указатель (Не нужен)
    private int[] switch_pre_semaphore_point;//предсемафорная точка, которая ведёт к этому стрелочному переводу; нужна для условий
    private int[] switch_pre_semaphore_point_increment;//предсамафорный инкремент
    [HideInInspector]
    public int[] switch_side;//нужен
    private int[] switch_next_path;//обратный номер пути
    private int[] switch_point_to_shock;
    private int[][] switch_station_points_start_index;//первое пересечение поездапо данному пути в зависимости от типа станции и входящего пути
    private int[][] switch_station_points;//каждое пересечение поезда по данному пути в зависимости от типа станции и входящего пути
    private byte[][] switch_to_station_type;
    [HideInInspector]
    public int[] switch_block;

    [HideInInspector]
    public int[] switch_info;//формат: 0000 ---0 0 ---0
                             //просто подполя: 0000(число блоков за стрелочным переводом) 000(неиспользуется) 0(стрелочный перевод двойной,даёт след. инфу) 0(2 состояние стрелочного перевода)
    [HideInInspector]
    public byte[]
        switch_to_station_type_3;
    [HideInInspector]
    public int[] switch_last_switcher;

    #endregion

    controls ctrl;

    public bool sidePassengerStations;//определяет, есть ли станции по обеим сторонам путей (разработчикам - пусть в инспекторе галочка стоит, когда пассажирские станции на обоих сторонах)
    public bool metroOnMap;//индикатор, определяющий, обрабатывать данную карту как метро, или нет. Если поезда - метро, есть анимированная схема путей, на остальных картах - к сожалению нет(чтобы было меньше ошибок).
    public bool trainCheckerEnabled;//if true, trainChecker will enable at start and disable if false.

    public MainTrain train;

    GameObject display_target_station;
    GameObject display_target_direction;
    GameObject display_target_arrow;
    Renderer display_target_direction_rend;

    public Transform shock_at_switch_turn;
    public Transform shock_at_switch_turn_2;//сделана для того, чтобы было "объемное табло" - было видно с 2 сторон, когда станция слева

    Transform switch_detect;
    Transform switch_detect_arrows;

    Quaternion arrow_rot;

    Vector3  wagon_0_pos;
    Vector3 cur_switch_point;

    public int cur_switch;
    int next_switch;
    int last_switch;

    #region Arrays for blocks&paths (occupation metric)
    [HideInInspector]
    public int[] blocks;//within a level, each block (mostly straight path without switches) is numbered, and each number contains id of wagon, which occupies this block.
    [HideInInspector]
    public int[] blocks_reserve;//имеется также массив зарезервированных блоков
    [HideInInspector]
    public int[] paths;//stores wagon occupants of paths
    [HideInInspector]
    public int[] paths_reserve;//stores wagon occupants of paths
    bool[] block_simple;//contains information about simple blocks (blocks that does not contain any switches)
    int[][] block_switches;//contains switch indexes of switches, which are located in block
    int[][] block_paths;
    #endregion

    #region Semaphore system arrays
    [HideInInspector]
    public int[] semaphore;//array of semaphores (each element equals point, in which they are located), where each point (normally semaphores located only in particular ones) connects with semaphore array sequence index
    [HideInInspector]
    public int[][] speed_limit_in_block;
    [HideInInspector]
    public int[][] speed_limit_in_block_init;
    [HideInInspector]
    public float[] electricity;
    [HideInInspector]
    public byte[] electricity_type;
    //массивы до и после:
    int[][] semaphore_next;
    int[][] semaphore_prev;
    int[][] semaphore_next_block_point;
    int[][] semaphore_prev_block_point;
    bool[][] semaphore_increment_change_next;
    bool[][] semaphore_increment_change_prev;
    int[][] semaphore_switches_next;
    int[][] semaphore_switches_prev;
    #endregion

    #region stations
    [HideInInspector]
    public int[][] stations;// contains semaphore indexes of stations
    [HideInInspector]
    public int[] station_usage;//нужен, чтобы знать, используется станция уже или нет (0-свободна, 1-занята)
    [HideInInspector]
    public float station_length;
    [HideInInspector]
    public int[] stationPoints;// список номеров назначений в точках пути (для того, чтобы можно было отобразить следующую станцию)
    [HideInInspector]
    public int[] stationPointsNum;// аналогично
    #endregion

    Signal_Line signalline;
    Signal_Arrow signalarrow;
    Sorting_Hill_Arrow sorting_hill_arrow;

    int last_type;//holds type of last active signal
    public int switch_side_last;//записывает, в какую сторону был повёрнут последний стрелочный перевод.

    public Vector3 target_pos_for_signal_arrow;// закрытая стрелочка хранит здесь точку, в которую она должна вернуться после того, как откроется

    ElectricShock elec_shock_at_turn;//стрелочный перевод, который устанавливается в случае, если при открытии поезда стрелочный перевод оказывается не на своём месте
    ElectricShock elec_shock_at_turn_2;

    path_highlight path_highlight_helper;
    path_highlight path_of_target_highlight_helper;
    path_highlight path_of_repair_highlight_helper;
    public path_highlight path_route_complex_helper;//на время подумать, как можно от него избавиться в будущем

    public bool set_route_on_map_running;
    Camera camera;
    private bool realistic_mode_value;
    private bool displaytarget_by_num_running;
    Ray ray;
    RaycastHit hit;

    LayerMask mask;

    TrainCollisionMain hit_wagon;
    [System.NonSerialized]
    public Target_wagons_indicator_full target_wagons_indicator_full;

    /// <summary>
    /// This is the cursor for switch_switches_to_default, and it wraps to 0 after the last block.
    /// </summary>
    int curblock=0;// индикатор текущего переключаемого в данный момент блока
    /// <summary>
    /// PA is cleared only if it still refers to this instance, so another instance that has
    /// registered keeps its reference.
    /// </summary>
    private void OnDestroy()
    {

        if (PA == this)
        {
            PA = null;
        }

    }
    #region Interface (to make green btn and others, which are attached to objects)
    public void Debug_Target()
    {
        displaytarget_by_num_queue(ctrl.targets[target_to_debug].type, target_to_debug, 1);
    }
    public int point_to_debug;//для отладки; записать сюда номер точки, для которой узнать, какие стрелочные переводы и какие указатели обрабатывают
    public int point_to_debug_semaphore;//для отладки; записать сюда номер точки, для которой узнать, какие стрелочные переводы и какие указатели обрабатывают
    public bool calculateDist;
    public int calculateStartPoint;
    public void Debug_Info()
    {
        if (semaphore[point_to_debug] == -1)
        {
            for (int i = 0; i < block_switches[points_block[point_to_debug]].Length; i++)
            {
            }
        }
        else
        {
            for (int i = 0; i < semaphore_next[semaphore[point_to_debug]].Length; i++)
            {
            }
            for (int i = 0; i < semaphore_prev[semaphore[point_to_debug]].Length; i++)
            {
            }
        }
    }
    #endregion

    #region Targets (stations, servicing locomotives, wagons, ets...)
    public int target_to_debug;
    #endregion

    #region Pathfinding system methods and arrays
    private bool pathfind_running;
    int[] pathfind_point_num;
    float[,] pathfind_point_weight;
    bool[,] pathfind_point_visited;
    bool[] pathfind_point_added;
    int[,] pathfind_point_came_from;
    int[,] pathfind_point_came_from_layer;
    int[,] pathfind_point_to_reserve;
    int[,] pathfind_block_point_number;
    bool[,] pathfind_forward_direction;
    bool[,] pathfind_change_direction;
    bool[,] pathfind_increment_change;
    int[,] pathfind_train_direction;
    #endregion

    public void LoadData(ref GameData data)
    {

        last_type = data.PA_last_type; 
        target_number_cur = data.PA_target_number_cur; 
        target_number_last_added = data.PA_target_number_last_added; 
        targets_queue = data.PA_targets_queue;
        last_type = 0;
        target_number_last_added = -1;
        target_number_cur = -1;
        // In this branch, saved switch indexes are mapped through ref_switch, and negative results
        // are skipped. Block and path occupancy is not restored.
        if (DataPersistenceManager.DPM.loadPointsReferenceRequired)
        {
            for (int i = 0; i < data.switch_state.Count; i++)
            {
                int switch_num_temp = ref_switch[data.switch_state[i]];
                if (switch_num_temp >= 0)
                    switch_switch_to_state(switch_num_temp, 1, data.switch_last_switcher[i]);
            }
        }
        else
        {
            foreach (var pair in data.blocks)
            {
                blocks[pair.Key] = pair.Value;
            }
            foreach (var pair in data.blocks_reserve)
            {
                blocks_reserve[pair.Key] = pair.Value;
            }
            foreach (var pair in data.paths)
            {
                paths[pair.Key] = pair.Value;
            }
            foreach (var pair in data.paths_reserve)
            {
                paths_reserve[pair.Key] = pair.Value;
            }
            // switch_state and switch_last_switcher are read as pairs by index, so both lists must
            // have the same length.
            for (int i = 0; i < data.switch_state.Count; i++)
            {
                switch_switch_to_state(data.switch_state[i], 1, data.switch_last_switcher[i]);
            }
        }
        // The highlight is redrawn only after every saved switch has been set.
        highlight_path();

    }

    /// <summary>
    /// Only entries other than -1 are written, so a load leaves unsaved entries at whatever they
    /// held before. blocks_reserve is indexed with the blocks count, and paths_reserve with the
    /// paths count.
    /// </summary>
    public void SaveData(ref GameData data)
    {
        data.PA_last_type = last_type; 
        data.PA_target_number_cur = target_number_cur; 
        data.PA_target_number_last_added = target_number_last_added; 
        data.PA_targets_queue = targets_queue;
        for (int i = 0; i < blocks.Length; i++)
        {
            if (blocks[i] != -1)
            {
                data.blocks.Add(i, blocks[i]);
            }
            if (blocks_reserve[i] != -1)
            {
                data.blocks_reserve.Add(i, blocks_reserve[i]);
            }
        }
        for (int i = 0; i < paths.Length; i++)
        {
            if (paths[i] != -1)
            {
                data.paths.Add(i, paths[i]);
            }
            if (paths_reserve[i] != -1)
            {
                data.paths_reserve.Add(i, paths_reserve[i]);
            }
        }
        for (int i = 0; i < switch_increment.Length; i++)
        {
            // Only switchable switches in a non-zero state are saved. The index and the last
            // switcher are appended together, so they stay paired.
            if (switch_switcheable[i] && switch_state[i] != 0)
            {
                data.switch_state.Add(i);
                data.switch_last_switcher.Add(switch_last_switcher[i]);
            }
        }
    }

    public bool CheckIfSwitchedSwitchesAreFree(int cur)
    {
        return false;
    }

    public void set_interface_objects_opacity(float opacity)
    {
        path_highlight_helper.set_opacity(opacity);
        path_of_target_highlight_helper.set_opacity(opacity);
        sorting_hill_arrow.Set_Opacity();
    }

    /// <summary>
    /// Each station row holds pairs of point indexes, one pair per path, and an odd last element is
    /// ignored. Both the lower point plus 1 and the station number are 1-based. For example,
    /// stations[0] = {40, 12, 50, 60} gives stationPoints {13, 51} and stationPointsNum {1, 1}.
    /// </summary>
    public void SetStationPointsArray()
    {
        int size = 0;
        for (int i = 0; i < stations.Length; i++)
        {
            size += stations[i].Length / 2;
        }
        stationPoints = new int[size];
        stationPointsNum = new int[size];
        size = 0;
        for (int i = 0; i < stations.Length; i++)
        {
            for (int j = 0; j < stations[i].Length / 2; j++)
            {
                int path_start = stations[i][j * 2];
                int path_end = stations[i][j * 2 + 1];
                if (path_start > path_end)
                {
                    int tmp = path_start;
                    path_start = path_end;
                    path_end = tmp;
                }
                stationPoints[size] = path_start + 1;
                stationPointsNum[size] = i + 1;
                size++;
            }
        }
    }

    /// <summary>
    /// station and path are 1-based. Only -1 is caught, and 0 would index -1.
    /// </summary>
    public int get_station_path_block(int station, int path)//-1 -автоматически станция ночего не возвращает
    {
        if (path == -1)
        {
            return -1;
        }
        if (station == -1)
        {
            return -1;
        }

        // Path p of a station uses elements 2(p-1) and 2(p-1)+1. For example, path 2 reads
        // elements 2 and 3.
        int path_start = stations[station - 1][(path - 1) * 2];
        int path_end = stations[station - 1][(path - 1) * 2 + 1];

        //получаю предсамафорную точку (итак идёт от начала пути)
        if (path_start > path_end)
        {
            int tmp = path_start;
            path_start = path_end;
            path_end = tmp;
        }
        // The point after the lower end of the path is the one the station methods reserve, check
        // and test.
        int pre_semaphore_point = path_start + 1;// нужно для переключения стрелок той, с которой (въезжаешь) на определённый путь


        int path_block = points_block[pre_semaphore_point];
        return path_block;
    }

    /// <summary>
    /// Unlike get_station_path_block, this method has no -1 guards.
    /// </summary>
    public bool check_reserve_station_path(int station, int path, int train_id)
    {
        int path_start = stations[station - 1][(path - 1) * 2];
        int path_end = stations[station - 1][(path - 1) * 2 + 1];

        //получаю предсамафорную точку (итак идёт от начала пути)
        if (path_start > path_end)
        {
            int tmp = path_start;
            path_start = path_end;
            path_end = tmp;
        }
        int pre_semaphore_point = path_start + 1;// нужно для переключения стрелок той, с которой поезд (въезжаешь) на определённый путь

        return check_reservation_by_train(pre_semaphore_point, train_id);
    }

    /// <summary>
    /// Nothing is reserved when the point is blocked, occupied or reserved by another train, and
    /// false is returned. A reservation already held by train_id still counts as free.
    /// </summary>
    public bool reserve_station_path(int station, int path, int train_id)
    {
        int path_start = stations[station - 1][(path - 1) * 2];
        int path_end = stations[station - 1][(path - 1) * 2 + 1];

        //получаю предсамафорную точку (итак идёт от начала пути)
        if (path_start > path_end)
        {
            int tmp = path_start;
            path_start = path_end;
            path_end = tmp;
        }
        int pre_semaphore_point = path_start + 1;// нужно для переключения стрелок той, с которой (въезжаешь) на определённый путь

        if (checkoccupation_and_reservation(pre_semaphore_point, train_id))
        {
            return false;
        }
        else
        {
            reserve(pre_semaphore_point, train_id);
            return true;
        }

    }

    public void dereserve_station_path(int station, int path, int train_id)
    {
        int path_start = stations[station - 1][(path - 1) * 2];
        int path_end = stations[station - 1][(path - 1) * 2 + 1];

        //получаю предсамафорную точку (итак идёт от начала пути)
        if (path_start > path_end)
        {
            int tmp = path_start;
            path_start = path_end;
            path_end = tmp;
        }
        int pre_semaphore_point = path_start + 1;// нужно для переключения стрелок той, с которой (въезжаешь) на определённый путь

        dereserve(pre_semaphore_point, train_id);
    }

    public void occupy(int cur, int train_id)
    {
        if (points_block[cur] != -1)
        {
            if (block_simple[points_block[cur]])
            {
                blocks[points_block[cur]] = train_id;
                blocks_reserve[points_block[cur]] = -1;
            }
            else
            {
                blocks_reserve[points_block[cur]] = -1;
                paths_reserve[points_path[cur]] = -1;
                // The block's switch states are only tested for zero. The sum is held in a byte,
                // so it wraps at 256.
                byte switch_state_all = 0;
                for (int i = 0; i < block_switches[points_block[cur]].Length; i++)
                {
                    switch_state_all += switch_state[block_switches[points_block[cur]][i]];
                }
                // When any switch in the block is turned, the whole block is taken and the
                // per-path entry is cleared. When all switches are in state 0, only this point's
                // path is taken.
                if (switch_state_all != 0)
                {
                    blocks[points_block[cur]] = train_id;
                    paths[points_path[cur]] = -1;
                }
                else
                {
                    blocks[points_block[cur]] = -1;
                    // A blocker_id mark on the path is kept, so a train passing does not lift a
                    // blocker.
                    paths[points_path[cur]] = paths[points_path[cur]] == blocker_id ? blocker_id : train_id;
                }
            }
        }
    }

    /// <summary>
    /// The split between block and path follows the same switch-state rule as occupy, but occupancy
    /// entries are left as they are.
    /// </summary>
    public void reserve(int cur, int train_id)
    {
        if (points_block[cur] != -1)
        {
            if (block_simple[points_block[cur]])
            {
                blocks_reserve[points_block[cur]] = train_id;
            }
            else
            {
                byte switch_state_all = 0;
                for (int i = 0; i < block_switches[points_block[cur]].Length; i++)
                {
                    switch_state_all += switch_state[block_switches[points_block[cur]][i]];
                }
                if (switch_state_all != 0)
                {
                    blocks_reserve[points_block[cur]] = train_id;
                    paths_reserve[points_path[cur]] = -1;
                }
                else
                {
                    blocks_reserve[points_block[cur]] = -1;
                    paths_reserve[points_path[cur]] = train_id;
                }
            }

        }
    }

    /// <summary>
    /// Only entries held by train_id are cleared. In a block with switches, every path of the block
    /// is checked, not only the path of cur.
    /// </summary>
    public void dereserve(int cur, int train_id)
    {
        if (points_block[cur] != -1)
        {
            if (blocks_reserve[points_block[cur]] == train_id)
                blocks_reserve[points_block[cur]] = -1;
            if (!block_simple[points_block[cur]])
            {
                for (int i = 0; i < block_paths[points_block[cur]].Length; i++)
                    if (paths_reserve[block_paths[points_block[cur]][i]] == train_id)
                        paths_reserve[block_paths[points_block[cur]][i]] = -1;
            }
        }
    }

    /// <summary>
    /// Reservations are cleared whatever train holds them.
    /// </summary>
    public void dereserve_full(int cur)
    {
        if (points_block[cur] != -1)
        {
            blocks_reserve[points_block[cur]] = -1;
            if (!block_simple[points_block[cur]])
            {
                for (int i = 0; i < block_paths[points_block[cur]].Length; i++)
                    paths_reserve[block_paths[points_block[cur]][i]] = -1;
            }
        }
    }

    /// <summary>
    /// Occupancy is cleared without checking who holds it. In a block with switches, only the path
    /// of cur is cleared, and other paths of the block keep their occupant.
    /// </summary>
    public void deoccupy(int cur)
    {
        if (points_block[cur] != -1)
        {
            if (block_simple[points_block[cur]])
            {
                blocks[points_block[cur]] = -1;
            }
            else
            {
                blocks[points_block[cur]] = -1;
                paths[points_path[cur]] = -1;
            }
        }
    }

    public void deoccupy(int cur, int train_id)
    {
        if (points_block[cur] != -1)
        {
            if (block_simple[points_block[cur]])
            {
                if (blocks[points_block[cur]] == train_id) blocks[points_block[cur]] = -1;
            }
            else
            {
                if (blocks[points_block[cur]] == train_id) blocks[points_block[cur]] = -1;
                if (paths[points_path[cur]] == train_id) paths[points_path[cur]] = -1;
            }
        }
    }
    /// <summary>
    /// Occupancy and reservations of the block and of cur's path are cleared whatever train holds
    /// them. Switches are only reset when a block with switches had a block-level occupant above -1
    /// before the clear.
    /// </summary>
    public void deoccupy_and_switch(int cur, int train_id, bool not_switch_switches)
    {
        if (points_block[cur] != -1)
        {
            bool ever_blocked_by_train_occ = false;

            if (block_simple[points_block[cur]])
            {
                blocks[points_block[cur]] = -1;
                blocks_reserve[points_block[cur]] = -1;
            }
            else
            {
                if (blocks[points_block[cur]] > -1/*(только те, кем не заняты поезда*/)
                    ever_blocked_by_train_occ = true;

                blocks[points_block[cur]] = -1;
                paths[points_path[cur]] = -1;
                blocks_reserve[points_block[cur]] = -1;
                paths_reserve[points_path[cur]] = -1;
            }

            if (ever_blocked_by_train_occ)
            {
                // With not_switch_switches set, the state is still cleared, but the switches keep
                // their position.
                if (not_switch_switches)
                    return;

                for (int i = 0; i < block_switches[points_block[cur]].Length; i++)
                {
                    //cur-тот стрелочный перевод, в котором стоит (посреди стп)
                    //номер стрелочного перевода проверяет на то, не является ли переключаемый стрелочный перевод тем, в котором находится поезд сейчас (чтобы предотвратить бесконечную регенерацию стп)
                    //в этом случае отматывает стрелочный перевод в начальное положение в блоке: ставит его так, чтобы блок со стрелочным переводом не был занят
                    if (switch_last_switcher[block_switches[points_block[cur]][i]] == train_id && block_switches[points_block[cur]][i] != switch_num)
                    {
                        switch_switch_to_state(block_switches[points_block[cur]][i], 0, -1);


                    }
                }
            }
        }
    }

    /// <summary>
    /// Unlike the overload above, the block occupant is cleared only if it is train_id. A simple
    /// block returns early and never resets switches. The path and the reservations are cleared
    /// whatever train holds them.
    /// </summary>
    public void deoccupy_and_switch(int cur, int train_id)
    {
        if (points_block[cur] != -1)
        {
            bool ever_blocked_by_train_occ = false;

            if (block_simple[points_block[cur]])
            {
                if (blocks[points_block[cur]] == train_id)
                    blocks[points_block[cur]] = -1;

                blocks_reserve[points_block[cur]] = -1;


                return;
            }
            else
            {
                if (blocks[points_block[cur]] > -1/*(только те, кем не заняты поезда*/)
                {
                    ever_blocked_by_train_occ = true;
                    if (blocks[points_block[cur]] == train_id)
                        blocks[points_block[cur]] = -1;
                }

                paths[points_path[cur]] = -1;
                blocks_reserve[points_block[cur]] = -1;
                paths_reserve[points_path[cur]] = -1;


            }

            if (ever_blocked_by_train_occ)
            {

                for (int i = 0; i < block_switches[points_block[cur]].Length; i++)
                {
                    //cur-тот стрелочный перевод, в котором стоит (посреди стп)
                    //номер стрелочного перевода проверяет на то, не является ли переключаемый стрелочный перевод тем, в котором находится поезд сейчас (чтобы предотвратить бесконечную регенерацию стп)
                    //в этом случае отматывает стрелочный перевод в начальное положение в блоке: ставит его так, чтобы блок со стрелочным переводом не был занят
                    if (switch_last_switcher[block_switches[points_block[cur]][i]] == train_id && block_switches[points_block[cur]][i] != switch_num)
                    {
                        switch_switch_to_state(block_switches[points_block[cur]][i], 0, -1);

                    }
                }
            }
        }
    }

    /// <summary>
    /// One block is handled per call, as a round-robin cursor. With 200 blocks, a full sweep takes
    /// 200 calls. The cursor moves before use, so block 0 is reached after the wrap.
    /// </summary>
    public void switch_switches_to_default()//вызывается в Update каждый кадр
    {
        curblock++;
        if (curblock >= block_simple.Length)
            curblock = 0;

        if (block_simple[curblock]/*блок префаба (обычный) - не нуждается в настройке*/)
            return;

        // A block that is occupied or reserved keeps its switch positions, so a route that is set
        // is not undone under a train.
        if (blocks[curblock] != -1 || blocks_reserve[curblock] != -1)
            return;

        for (int i = 0; i < block_switches[curblock].Length; i++)
        {
            //cur-тот стрелочный перевод, в котором стоит (посреди стп)
            //номер стрелочного перевода проверяет на то, не является ли переключаемый стрелочный перевод тем, в котором находится поезд сейчас (чтобы предотвратить бесконечную регенерацию стп)
            //в этом случае отматывает стрелочный перевод в начальное положение в блоке: ставит его так, чтобы блок со стрелочным переводом не был занят
            if ((block_switches[curblock][i] != switch_num) && switch_state[block_switches[curblock][i]] != 0)
            {
                switch_switch_to_state(block_switches[curblock][i], 0, -1);
            }
        }
    }

    /// <summary>
    /// The blocker test runs last, so 2 overrides 1. points_block[cur] must not be -1, and
    /// checkoccupation_with_pointcheck is the guarded form.
    /// </summary>
    public int checkoccupation_2(int cur)
    {
        int retns = 0;
        if (blocks[points_block[cur]] > -1 || paths[points_path[cur]] > -1)
        {
            retns = 1;
        }

        if (paths[points_path[cur]] == blocker_id)
        {
            retns = 2;
        }
        return retns;// возвращает 0, если путь не занят, и 1, если занят, и 2, если путь закрыт к пополнению составов.
    }
    public bool checkoccupation(int cur)
    {
        if (blocks[points_block[cur]] > -1 || paths[points_path[cur]] > -1)
        {
            return true;// otherwise return false -- not occupied
        }
        return false;// возвращает 0, если путь не занят, и 1, если занят.
    }

    public void occupy_by_blocker(int cur)
    {
        paths[points_path[cur]] = blocker_id;
    }

    public bool checkoccupation_by_blocker(int cur)
    {
        if (paths[points_path[cur]] == blocker_id)
        {
            return true;// путь занят пополнением или блокирующим предметом
        }
        return false;
    }
    /// <summary>
    /// A point with no path returns false instead of indexing paths with -1.
    /// </summary>
    public bool checkoccupation_by_blocker_safe(int cur)
    {
        if (points_path[cur] == -1)
        {
            return false;
        }
        if (paths[points_path[cur]] == blocker_id)
        {
            return true;// путь занят пополнением или блокирующим предметом
        }
        return false;
    }

    /// <summary>
    /// A point with no block is reported as not simple.
    /// </summary>
    public bool check_if_block_is_simple(int cur)
    {
        bool ret = false;
        if ((points_block[cur] != -1) && block_simple[points_block[cur]] == true)//если точки не имеет блока, то не говорим, что просто
        {
            ret = true;
        }
        return ret;
    }

    /// <summary>
    /// Every path of the block counts here, not just the path of cur. Any occupant counts,
    /// including train_id itself, while reservations by train_id are ignored.
    /// </summary>
    public bool checkoccupation_and_reservation_full_block(int cur, int train_id)
    {
        if (blocks[points_block[cur]] > -1 || (blocks_reserve[points_block[cur]] != train_id && blocks_reserve[points_block[cur]] != -1))
        {
            return true;
        }
        for (int i = 0; i < block_paths[points_block[cur]].Length; i++)
        {
            if (paths[block_paths[points_block[cur]][i]] > -1)
            {
                return true;
            }
            if (paths_reserve[block_paths[points_block[cur]][i]] != train_id && paths_reserve[block_paths[points_block[cur]][i]] != -1)
            {
                return true;
            }
        }
        return false;
    }
    public bool checkoccupation_with_pointcheck(int cur)
    {
        if (points_block[cur] == -1)
        {
            return false;
        }

        if (blocks[points_block[cur]] > -1 || paths[points_path[cur]] > -1)
        {
            return true;// otherwise return false -- not occupied
        }
        return false;// возвращает 0, если путь не занят, и 1, если занят.
    }
    /// <summary>
    /// The order of the tests sets precedence. The return is 0 at once for train_id -1, then 2 for
    /// a blocker on the block or path, then 1 for an entrance blocker, then 1 for any occupant,
    /// then reservations. A reservation by this train on either the block or the path gives 0, even
    /// when the other one is reserved by another train.
    /// </summary>
    public int checkoccupation_and_reservation_2(int cur, int train_id)
    {
        if (train_id == -1) return 0;
        if (blocks[points_block[cur]] == blocker_id || paths[points_path[cur]] == blocker_id)
        {
            return 2;
        }
        if (entrance_blocker[cur] != 255)
        {
            if (stationBlockers[(int)entrance_blocker[cur]].CheckBlockerState(train_id))
                return 1;
        }
        if (blocks[points_block[cur]] > -1 || paths[points_path[cur]] > -1)
            return 1;

        if (blocks_reserve[points_block[cur]] > -1 || paths_reserve[points_path[cur]] > -1)
        {
            if (blocks_reserve[points_block[cur]] == train_id || paths_reserve[points_path[cur]] == train_id)
                return 0;
            return 1;
        }

        return 0;// возвращает 0, если путь не занят и не зарезервирован, 1 - зарезервирован наполовину другим поездом, 2 - занят
    }
    public bool check_reservation_by_train(int cur, int train_id)
    {
        if (blocks_reserve[points_block[cur]] == train_id || paths_reserve[points_path[cur]] == train_id)
            return true;
        return false;// возвращает true, если путь зарезервирован данным поездом train_id
    }
    /// <summary>
    /// This runs the same checks as checkoccupation_and_reservation_2, in the same order, but
    /// without the blocker_id test, and it returns a bool. train_id -1 is never reported as
    /// blocked.
    /// </summary>
    public bool checkoccupation_and_reservation(int cur, int train_id)
    {
        if (train_id == -1) return false;
        if (entrance_blocker[cur] != 255)
        {
            if (stationBlockers[(int)entrance_blocker[cur]].CheckBlockerState(train_id))
                return true;
        }

        if (blocks[points_block[cur]] > -1 || paths[points_path[cur]] > -1)
            return true;

        if (blocks_reserve[points_block[cur]] > -1 || paths_reserve[points_path[cur]] > -1)
        {
            if (blocks_reserve[points_block[cur]] == train_id || paths_reserve[points_path[cur]] == train_id)
                return false;
            return true;
        }

        return false;// возвращает 0, если путь не занят и не зарезервирован, 1 - зарезервирован наполовину другим поездом, 2 - занят
    }

    /// <summary>
    /// check, if train with higher speed is just behind current train
    /// </summary>
    /// <param name="cur">start point</param>
    /// <param name="train_id">current train id</param>
    /// <param name="steps">range to check</param>
    /// <param name="max_speed">maximum speed the train</param>
    /// <returns></returns>
    public bool check_train_behind_has_higher_speed(int cur, int train_id, int steps, float max_speed, int station_num)
    {
        int cur_temp = cur;
        int next_block_point;
        int train_id_behind = -1;
        for (int i = 0; i < steps; i++)
        {
            next_block_point = semaphore_prev_block_point[semaphore[cur_temp]][0];
            cur_temp = semaphore_prev[semaphore[cur_temp]][0];

            train_id_behind = checkoccupator_and_reservator(next_block_point, out _);// checks occupator and reservator of the block, if returns more than 0, it means, that train is behind
            if (train_id_behind >= 0 && train_id_behind != train_id)
            {
                // An id of 0 is the main train, and ids from 1 to 999 are dummy trains. Any other
                // foreign id gives false.
                if (train_id_behind == 0)//it means, that behind is main train
                {
                    if (train.train_collided)//if there will be collision between main train and current, no need to inform
                        return false;

                    //проверка на то, находится ли на станции, когда поезд приближается (в радиусе вокруг этой же станции)
                    if (controls.CTRL.CheckStationInMainTrainTarget(station_num))//если поезд приближается к станции, которая находится в заданных целях
                        return false;
                    if (train.max_speed > max_speed)
                    {
                        return true;
                    }
                    return false;
                }
                else if (train_id_behind > 0 && train_id_behind < 1000)//->it means, that behind is dummy train
                {
                    if (TrainChecker.TC.ReturnDummyTrainMaxSpeed(train_id_behind) > max_speed)
                    {
                        return true;
                    }
                    return false;
                }
                return false;//if existing train has lower speed than current (or equal), no need to slow down 
            }
        }
        return false;
    }

    /// <summary>
    /// Searching occupator and reservator in all block points, with increment, specified in param
    /// </summary>
    /// <param name="cur">start point</param>
    /// <param name="increment">increment to check</param>
    /// <param name="train_id">trains id</param>
    /// <param name="steps">range in semaphore point to check</param>
    /// <param name="on_parallel_path">returns true, if occupator(-s) is/are located on parallel path</param>
    /// <returns></returns>
    public int checkoccupator_and_reservator_in_several_blocks(int cur, int increment, int train_id, int steps, int next_block_point, out bool on_parallel_path)
    {
        int occupator_temp = -1;
        int cur_temp = cur;
        on_parallel_path = false;
        int next_block_point_temp;
        for (int i = 0; i < steps; i++)
        {
            if (increment == 1)
            {
                next_block_point_temp = semaphore_next_block_point[semaphore[cur_temp]][0];
                cur_temp = semaphore_next[semaphore[cur_temp]][0];
            }
            else
            {
                next_block_point_temp = semaphore_prev_block_point[semaphore[cur_temp]][0];
                cur_temp = semaphore_prev[semaphore[cur_temp]][0];
            }

            occupator_temp = checkoccupator_and_reservator(next_block_point_temp, out _);
            if (occupator_temp >= 0 && occupator_temp != train_id)
            {
                return occupator_temp;
            }
        }

        occupator_temp = checkoccupator_and_reservator(next_block_point, out _);
        if (occupator_temp >= 0 && occupator_temp != train_id)
        {
            on_parallel_path = true;
            return occupator_temp;
        }

        occupator_temp = -1;//если параллельный путь был свободен для расчёта, тогда можно пройтись по параллельному пути

        if (increment == 1)
        {
            cur_temp = semaphore_prev[semaphore[cur]][0];//первый семафор на следующем пути (предыдущем параллельном)
        }
        else
        {
            cur_temp = semaphore_next[semaphore[cur]][0];//первый семафор на следующем пути (предыдущем параллельном)
        }
        // The count is fixed at 3 and does not depend on steps.
        for (int i = 0; i < 3; i++)
        {
            if (increment == 1)
            {
                next_block_point_temp = semaphore_next_block_point[semaphore[cur_temp]][0];
                cur_temp = semaphore_next[semaphore[cur_temp]][0];
            }
            else
            {
                next_block_point_temp = semaphore_prev_block_point[semaphore[cur_temp]][0];
                cur_temp = semaphore_prev[semaphore[cur_temp]][0];
            }

            occupator_temp = checkoccupator_and_reservator(next_block_point_temp, out _);
            if (occupator_temp >= 0 && occupator_temp != train_id)
            {
                on_parallel_path = true;
                return occupator_temp;
            }
            occupator_temp = -1;
        }
        return occupator_temp;
    }
    /// <summary>
    /// First the given block point is checked, then branch 1 behind the previous semaphore, then up
    /// to steps blocks along branch 0. near stays true only for hits before the second loop step.
    /// </summary>
    public int checkoccupator_and_reservator_in_several_blocks_on_parallel_path_negative_increment(int cur, int train_id, int steps, int next_block_point, out bool near)
    {
        near = true;
        int occupator_temp;
        int next_block_point_temp;
        occupator_temp = checkoccupator_and_reservator(next_block_point, out _);
        if (occupator_temp >= 0 && occupator_temp != train_id)
        {
            return occupator_temp;
        }
        occupator_temp = -1;
        next_block_point_temp = semaphore_prev[semaphore[cur]][0];//второмй семафор на чётном пути
        // With fewer than two block points behind that semaphore there is no second branch, so the
        // search ends with -1 and near still true.
        if (semaphore_prev_block_point[semaphore[next_block_point_temp]].Length < 2) return -1;//если первый семафор - "Z" - или конечный семафор, это выход из метода, чтобы нью-тайп не выдавал ошибку
        next_block_point = semaphore_prev_block_point[semaphore[next_block_point_temp]][1];
        next_block_point_temp = semaphore_prev[semaphore[next_block_point_temp]][1];
        occupator_temp = checkoccupator_and_reservator(next_block_point, out _);


        if (occupator_temp >= 0 && occupator_temp != train_id)
        {
            return occupator_temp;
        }
        occupator_temp = -1;

        for (int i = 0; i < steps; i++)
        {
            if (i > 0) near = false;
            next_block_point = semaphore_prev_block_point[semaphore[next_block_point_temp]][0];
            next_block_point_temp = semaphore_prev[semaphore[next_block_point_temp]][0];
            occupator_temp = checkoccupator_and_reservator(next_block_point, out _);


            if (occupator_temp >= 0 && occupator_temp != train_id)
            {
                return occupator_temp;
            }
            occupator_temp = -1;
        }
        return occupator_temp;
    }

    /// <summary>
    /// Block occupancy takes priority over path occupancy, and reservations are not looked at. A
    /// point with no block gives -1.
    /// </summary>
    public int checkoccupator(int cur)
    {
        if (points_block[cur] != -1)
        {
            if (blocks[points_block[cur]] > -1)
            {
                return blocks[points_block[cur]];
            }
            if (paths[points_path[cur]] > -1)
            {
                return paths[points_path[cur]];
            }
        }
        return -1;// otherwise return false -- not occupied
    }
    /// <summary>
    /// The entrance blocker is asked first, and only its answer sets retpoint. Otherwise the
    /// priority is block occupant, then path occupant, then block reservation, then path
    /// reservation, with -1 if none of them is set. points_block[cur] must not be -1.
    /// </summary>
    public int checkoccupator_and_reservator(int cur, out int retpoint)
    {
        //Stations blockers
        if (entrance_blocker[cur] != 255)
        {
            int retint = 0;//retint по идее не нужен вообще, потому что всё равно первое, что происходит - это извлечение - во временную переменную и содержимое retint при старте будет равно 0
            int retpoint_temp = 0;
            //recieving having placed values to retint, retpoint
            retint = stationBlockers[(int)entrance_blocker[cur]].CheckBlockerOccupatorAndReservator(out retpoint_temp);
            if (retint > -1)
            {
                retpoint = retpoint_temp;
                return retint;
            }
        }

        retpoint = -1;
        if (blocks[points_block[cur]] > -1)
        {
            return blocks[points_block[cur]];
        }
        if (paths[points_path[cur]] > -1)
        {
            return paths[points_path[cur]];
        }
        if (blocks_reserve[points_block[cur]] > -1)
        {
            return blocks_reserve[points_block[cur]];
        }
        if (paths_reserve[points_path[cur]] > -1)
        {
            return paths_reserve[points_path[cur]];
        }
        return -1;// otherwise return false -- not occupied

    }

    /// <summary>
    /// Only the leading switches in the list that are not in state 0 are counted, and that count
    /// picks the block point to test. For example, switch states [1, 1, 0] give index 2, so
    /// semaphore_next_block_point needs at least one more entry than there are switches.
    /// </summary>
    public bool checkoccupationnext(int cur, int increment)
    {
        int non_switched = 0;
        if (increment > 0)
        {
            for (int i = 0; i < semaphore_switches_next[semaphore[cur]].Length; i++)
            {
                if (switch_state[semaphore_switches_next[semaphore[cur]][i]] == 0)//если стрелочный перевод не переведён, выходим из цикла
                {
                    break;
                }
                non_switched += 1;
            }
            return checkoccupation(semaphore_next_block_point[semaphore[cur]][non_switched]);
        }
        else
        {
            for (int i = 0; i < semaphore_switches_prev[semaphore[cur]].Length; i++)
            {
                if (switch_state[semaphore_switches_prev[semaphore[cur]][i]] == 0)
                {
                    break;
                }
                non_switched += 1;
            }
            return checkoccupation(semaphore_prev_block_point[semaphore[cur]][non_switched]);
        }
    }

    /// <summary>
    /// This is the same leading-switch count as in checkoccupationnext, but the chosen block point
    /// goes through checkoccupation_and_reservation, so this train's own reservation does not count
    /// as busy.
    /// </summary>
    public bool checkoccupation_and_reservationnext(int cur, int increment, int train_id)
    {
        int non_switched = 0;
        if (increment > 0)
        {
            for (int i = 0; i < semaphore_switches_next[semaphore[cur]].Length; i++)
            {
                if (switch_state[semaphore_switches_next[semaphore[cur]][i]] == 0)//если стрелочный перевод не переведён, выходим из цикла
                {
                    break;
                }
                non_switched += 1;
            }
            return checkoccupation_and_reservation(semaphore_next_block_point[semaphore[cur]][non_switched], train_id);
        }
        else
        {
            for (int i = 0; i < semaphore_switches_prev[semaphore[cur]].Length; i++)
            {
                if (switch_state[semaphore_switches_prev[semaphore[cur]][i]] == 0)
                {
                    break;
                }
                non_switched += 1;
            }
            return checkoccupation_and_reservation(semaphore_prev_block_point[semaphore[cur]][non_switched], train_id);
        }
    }

    /// <summary>
    /// method for reseving whole block (all switches in block) / does not set switches
    /// </summary>
    /// <param name="cur">start point (should NOT be semaphore!!!!! )</param>
    /// <param name="increment"></param>
    /// <param name="train_id"></param>
    /// <returns></returns>
    public int init_block_point(int cur, int increment, int train_id, out int block_point_increment)//метод начинается с номера точки в очереди(по графику), инкремента, который текущей точке присвоить, и номера поезда. После этих вычислений возвращает номер следующей точки (чтобы продолжать самому идти вперёд, назад или устанавливать маршрут). Также присваивает по ссылке даляе значения текущей точки и инкремента (чтобы в дальнейшем установить их)
    {
        int increment_cur = increment;
        int cur_last = cur;
        if (semaphore[cur] != -1)
            get_next_point(cur, increment, out cur, out increment);
        while (semaphore[cur] == -1)
        {
            get_next_point(cur, increment, out cur, out increment);//использую функцию, чтобы сработал необходимый стрелочный перевод.
        }

        int cur_last_semaphore = cur;

        // The backward walk starts against the original increment, not against the one
        // get_next_point left after the forward walk.
        increment = -increment_cur;

        cur = cur_last;//и тут показал, как установить поезду начальное положение.

        while (semaphore[cur] == -1)
        {
            get_next_point(cur, increment, out cur, out increment);

        }


        // This negation turns the direction left by the backward walk so that it points from the
        // back semaphore toward the forward one. block_point_increment reports that direction.
        increment = -increment;

        block_point_increment = increment;

        // Each branch before the one leading to cur_last_semaphore is set to state 1, and the
        // matching branch is set to 0, which ends the loop. If no branch matches, every switch in
        // the list ends in state 1. The switches are recorded under train_id as last switcher.
        if (increment == 1)
        {
            for (int i = 0; i < semaphore_switches_next[semaphore[cur]].Length; i++)
            {
                if (semaphore_next[semaphore[cur]][i]/*или в одной функции, или (strange)*/ == cur_last_semaphore)
                {
                    switch_switch_to_state(semaphore_switches_next[semaphore[cur]][i], 0, train_id);
                    break;
                }
                else
                {
                    switch_switch_to_state(semaphore_switches_next[semaphore[cur]][i], 1, train_id);
                }
            }
        }
        else
        {
            for (int i = 0; i < semaphore_switches_prev[semaphore[cur]].Length; i++)
            {
                if (semaphore_prev[semaphore[cur]][i]/*или в одной функции, или (strange)*/ == cur_last_semaphore)
                {
                    switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][i], 0, train_id);
                    break;
                }
                else
                {
                    switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][i], 1, train_id);
                }
            }
        }
        return cur;
    }
    /// <summary>
    /// method for reseving whole block (all switches in block) / does not set switches / reserves the point with the same number as you entered in block_point
    /// </summary>
    /// <param name="cur">start point (should NOT be semaphore!!!!! )</param>
    /// <param name="increment"></param>
    /// <returns></returns>
    public int init_block_point_free(int cur, int increment)//метод начинается с номера точки в очереди(по графику), инкремента, который текущей точке присвоить, и номера поезда. После этих вычислений возвращает номер следующей точки (чтобы продолжать самому идти вперёд, назад или устанавливать маршрут). Также присваивает по ссылке даляе значения текущей точки и инкремента (чтобы в дальнейшем установить их)
    {
        get_next_point(cur, increment, out cur, out increment);
        while (semaphore[cur] == -1)
        {
            get_next_point(cur, increment, out cur, out increment);//использую функцию, чтобы сработал необходимый стрелочный перевод.
        }
        get_next_point(cur, increment, out cur, out increment);
        return cur;
    }

    /// <summary>
    /// method for reseving whole block without first steps (all switches in block) / does not set switches / reserves the point with the same number as you entered in block_point
    /// </summary>
    /// <param name="cur">start point (should NOT be semaphore!!!!! )</param>
    /// <param name="increment"></param>
    /// <returns></returns>
    public int init_block_point_dummy(int cur, int increment, out int next_semaphore, out int next_next_block_point)
    {
        get_next_point(cur, increment, out cur, out increment);
        while ((semaphore[cur] == -1))
        {
            get_next_point(cur, increment, out cur, out increment);//использую функцию, чтобы сработал необходимый стрелочный перевод.
        }
        next_semaphore = cur;
        get_next_point(cur, increment, out cur, out increment);
        // The next block point is read with the increment left after the extra step past
        // next_semaphore, and always from branch 0.
        if (increment == 1)
        {
            next_next_block_point = semaphore_next_block_point[semaphore[next_semaphore]][0];
        }
        else
        {
            next_next_block_point = semaphore_prev_block_point[semaphore[next_semaphore]][0];
        }
        return cur;
    }
}
