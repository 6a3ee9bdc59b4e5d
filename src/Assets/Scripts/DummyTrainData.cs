using UnityEngine;

[System.Serializable]
//Класс, хранящий состояния поездов-статиков(ускорения, скорости, кол-во пройденных точек, угол поворота стрелки и т.д.)
public class DummyTrainData //состояние рельсовой цепи
{

    //----------
    //спец атрибуты для свободного поезда(холостого), в данном случае - конкретный поезд

    public string sourceName;

    public bool enabled;
    public int train_id; //номер поезда
    public int seed;
    public int start_cur, start_increment; //начальные точки
    public int Real_wagon_count; 
    public bool reversed = false;
    public bool need_early_reserve = false;
    /// <summary>
    /// Both start at -1, below any point index, until a point is reserved.
    /// </summary>
    public int reserved_point = -1, early_reserved_point = -1; //номер зарезервированной и ранее зарезервированных точек
    public bool train_collided;
    public bool train_hidden;
    public float speed;
    public int speed_sign; // вычисл., вверх или вниз по text идем
    public float crash_brake_force = 0; //тормозное усилие
    public int speed_limit_in_block_cur = -1; //лимит скорости на данном промежутке


    public int station_side_cur;
    public int station_type_cur;
    public int station_type_to_use = -1;

    public float reloadAnim = 1; //сбор вагонов
    //-----------


    /// <summary>
    /// Cодержит вагоны с коллайдерами
    /// </summary>
    public bool[] wagon_collided;

    public bool doors_status; //разъединение

    public bool doors_moving; //если дверь в процессе движения(либо открывается, либо закрывается)

    public float door_anim = 0; // анимация двери 0 - закрыто, 1 - открыто
    //сбор вагонов
    public float dist_to_semaphore = 4;
    public bool hide_train_running;
    public bool check_collision_running;
    public bool ask_reverse_action_running; //для двойного взаимодействия с перевернутым поездом
    public bool emergency_stop_running;
    public bool reverse_and_go_away_running;
    public bool repair_train_running;
    /// <summary>
    /// These state ints sit beside their *_running flags, start at 0 and are saved with them. A
    /// load gets both the flag and its value as a pair.
    /// </summary>
    public int repair_train_start_state=0;
    public bool service_stop_running;
    public bool convert_to_freetrain_running;
    public int convert_to_freetrain_start_state = 0;
    public bool reverse_not_double_sided_train_running;
    public bool force_crash_train_running;
    public int reverse_and_go_away_state_start;

    public bool dummy_go_to_line_running;
    public bool dummy_go_to_line_with_raycast_running;

    public bool brakedown_train_running;


    public int cur, increment; //ближайшая from text, направление
    public Vector3 pos, pos_for_reverse; //координаты на сцene

    /// <summary>
    /// Going by the note above, entries run from index 0 to points_passed_count+1. The array
    /// therefore needs at least points_passed_count+2 slots: with 3 passed points that is 5.
    /// </summary>
    public int[] points_passed;//массив пройденных точек из PathAnalizer        points_passed[0] - внутренний край начала которого нужно змерить положение, а [points_passed_count+1] - внешний
    /// <summary>
    /// Read with the same index as points_passed, so both arrays must keep the same length.
    /// </summary>
    public int[] points_passed_increment; //массив направлений для пройденных точек из PathAnalizer, -1 - в начале пути, 1 - в конце
    
    public int points_passed_cur; //индекс текущей точки в массиве из PathAnalizer
    public int next_block_point, //будущая точка из PathAnalizer
               last_next_block_point, //точка предыдущего блока
               last_reserved_next_block_point,
               next_next_block_point,
               next_block_semaphore, //состояние семафоров
               lastblock, lastpoint; //для мигания светофора //точки отсчета движения для "мигания" светофор
    public bool station;
    public int station_path_cur, station_num_cur; //для определения номера пути станции, номер блока 
    public bool station_loading;
    public int Station_Stop_state = 0; //для отслеживания ожиданий на станции

    public bool reserved; //зарезервированы точки         из PathAnalizer
    public int point_to_check, block_to_check;
    public bool curoccupation; //применение блокировки
    public bool headlight_status;
    public bool insidelight_status; //света фар и салона

    /// <summary>
    /// One entry per wagon, like wagon_collided and the other per-wagon arrays. Keep their lengths
    /// equal to the wagon count.
    /// </summary>
    public byte[] collision_type; //отдельно взятый тип столкновения для вагонов
    public int[] wagon_train_id_current; //во избежание неправильной работы некоторых методов, используется индекс прототипа и необходимо проверить в дальнейшем поезд
                                         // в PathAnalizator по какому пути он едет
    public byte[] userType;
    public bool[] need_to_station;
    public bool[] has_broken_wheels; //для замера прогресса по рихтовке вагонов
    //сбор вагонов
    public int target_obj_num = -1; 
    public int need_to_lower_speed_on_route = -1;
    public int reverse_stop_state = -1; 
    public int reverse_stop_points_to_skip = 1;
    public bool reverse_by_reverse_stop;
    public bool repair_track_running;
    public bool reserve_stop_running;

    // для сериализации данных
    // переменные вагонов
    /// <summary>
    /// 0 - Ложь, 1 - Истина
    /// </summary>
    public int[] wagon_reversed_int;
    /// <summary>
    /// Per-wagon rigidbody position, rotation, velocity and angular velocity are saved so physics
    /// can resume from the same state. Index i in each of these arrays is the same wagon.
    /// </summary>
    public bool[] wagonGameObjectActive;
    public Vector3[] wagonRBPosition;
    public Quaternion[] wagonRBRotation;
    public Vector3[] wagonRBVelocity;
    public Vector3[] wagonRBAngularVelocity;
    // переменные поезда
    public float strelaAnim; // анимация тахометра
    public bool measure_wagon_status;
    public Route route;
    public bool going_by_route;

}
