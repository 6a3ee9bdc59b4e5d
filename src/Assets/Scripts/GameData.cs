using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
/// <summary>
/// Класс для хранения игровых данных, которые сохраняются в файл.
/// </summary>
public class GameData
{
    // Значения, которые хранятся в Json.
    /// <summary>версия игры</summary>
    public float version;
    /// <summary>уровень</summary>
    public string level;
    /// <summary>задача</summary>
    public string task;
    /// <summary>Трейн</summary>
    public string train;
    /// <summary>Версия текстуры</summary>
    public int train_color_version;
    /// <summary>Тип мощности трена</summary>
    public int train_power_type;
    /// <summary>Тип сложности трена</summary>
    public int difficulty;
    /// <summary>Время года</summary>
    public int season;
    /// <summary>Время дня</summary>
    public int time_of_day;
    /// <summary>Индекс для проверки метода установки снега</summary>
    public int sediment;
    /// <summary>Реалистимчный режим</summary>
    public bool realistic_mode_value;
    /// <summary>Открытие дверей по порогам</summary>
    public bool open_door_progress_enabled;
    /// <summary>Метод проверки для сиквенторов без результата</summary>
    public bool check_not_fully_complete_sorting_targets_running;
    /// <summary>Общее кол-во действий для проверки сиквенторов</summary>
    public int check_not_fully_complete_sorting_targets_count;
    /// <summary>Массив с именами поездов-статиков</summary>
    public string[] addedTrainsGameobjectNames;
    /// <summary>
    /// Some of these fields start at 0 explicitly and others rely on the int default, which is also
    /// 0. A new GameData starts with every one of them at 0.
    /// </summary>
    public int exeed_length_value = 0;
    public int day_length_value;
    public int speeding_fines_value = 0;
    public int station_passenger_speed_value = 0;
    public int station_cargo_speed_value;
    public int metro_speed_value = 0;
    public int metro_station_speed_value;
    //спец атрибуты для окончательной задачи
    /// <summary>Маршруты</summary>
    public Route route;
    /// <summary>Маршруты для тяжелой нагрузки</summary>
    public Route routeComplexTask;
    /// <summary>Включен ли режим крана</summary>
    public bool crane_mode;

    /// <summary>Тип сортировки</summary>
    public int sortType;

    /// <summary>Режим работы грейфера</summary>
    public bool grinder_status;

    /// <summary>Режим измерения длины состава</summary>
    public bool measure_wagon_status;

    /// <summary>Включен ли режим с сообщениями?</summary>
    public bool crane_mode_messages;

    /// <summary>Включен ли режим поломки поезда игрока?</summary>
    public bool train_breakdown;

    /// <summary>Режим поломок С ИИ?</summary>
    public bool AI_trains_breakdown;

    /// <summary>Режим повреждений на путях</summary>
    public bool track_damage_mode;

    /// <summary>Время дня</summary>
    public float timeOfDay;

    /// <summary>Смещение по X - необходимо для активации режима с состоянием погоды</summary>
    public float offsetX;

    /// <summary>Смещение по Y - необходимо для активации режима с состоянием погоды</summary>
    public float offsetY;

    /// <summary>Смещение по X с дождем - необходимо для активации режима с состоянием погоды</summary>
    public float offsetXRain;

    /// <summary>Смещение по Y с дождем - необходимо для активации режима с состоянием погоды</summary>
    public float offsetYRain;


    /// <summary> Включен ли круиз-контроль. </summary>
    public bool cruise_control_enabled;

    /// <summary> Скорость круиз-контроля. </summary>
    public float cruise_control_speed;

    /// <summary>
    /// Включен ли режим свободного отсоединеиня
    /// </summary>
    public bool allowFreeDisconnect;

    /// <summary>таймер текущей игры, не может быть отрицательным</summary>
    public float timer;
    /// <summary>общее кол-во очков игрока</summary>
    public float score;
    /// <summary>очков за предыдущую задачу, может быть отрицательным</summary>
    public int score_add;
    /// <summary>Выбранный тип сложности</summary>
    public int mission_help_state;
    
    /// <summary>Положение трейна по осям X Y Z</summary>
    public Vector3 train_averagePos_save;
    // поворот трейна по осям 
    public Quaternion train_averageQuat_save;
    /// <summary>Положение передних вагонов трена</summary>
    public Vector3 train_first_wagon_pos_save;
    /// <summary>Положение задних вагонов трена</summary>
    public Vector3 train_last_wagon_pos_save;
    // положения у камеры
    public Vector3[] camera_transform_save_position;
    /// <summary>
    /// Position, rotation and scale of the saved camera transforms are split across three arrays.
    /// Entry i in each belongs to the same transform, so all three must be the same length.
    /// </summary>
    public Quaternion[] camera_transform_save_rotation;
    public Vector3[] camera_transform_save_scale;
    // Данные

    /// <summary>Трейны-статики</summary>
    public Dictionary<string, DummyTrainData> DummyTrains;
    /// <summary>Свободные поезда</summary>
    public Dictionary<string, FreeTrainData> FreevreRa;
    /// <summary>Поезд игрока</summary>
    public Dictionary<string, MainTrainData> MainTrains;
    /// <summary>Вагоны трены</summary>
    public List<TrainConfigurationData> trainConfigurationData;
    /// <summary>Свободные вагоны</summary>
    public Dictionary<string, CarData> Cars;
    /// <summary>Данные семофора переезда</summary>
    public Dictionary<string, PereezdData> Pereezd;
    /// <summary>Тип определения цвета семофора</summary>
    public int PA_last_type;
    /// <summary>Текущий сиквентор</summary>
    public int PA_target_number_cur;
    /// <summary>Кол-во добавленных сиквенторов</summary>
    public int PA_target_number_last_added;
    /// <summary>Очередь сиквенторов</summary>
    public Targets_Queue[] PA_targets_queue;
    /// <summary>Стрелки</summary>
    public List<int> switch_state;
    /// <summary>
    /// Parallel to switch_state: the same index refers to the same switch in both lists, so add and
    /// remove entries in both.
    /// </summary>
    public List<int> switch_last_switcher;
    /// <summary>Словарь с блоками</summary>
    public Dictionary<int, int> blocks;
    /// <summary>Словарь нового положения блоков после изменения положения стрелок</summary>
    public Dictionary<int, int> blocks_reserve;
    /// <summary>Словарь с путями</summary>
    public Dictionary<int, int> paths;
    /// <summary>Словарь нового положения путей после изменения положения стрелок</summary>
    public Dictionary<int, int> paths_reserve;
    /// <summary>Словарь с манекенами на путях</summary>
    public Dictionary<int, int> RP_blocks;
    public List<string> blockersState;
    /// <summary>Метод для вызова поворота объекта по горизонтали</summary>
    public bool RS_Rotate_To_Next_Line_running;
    /// <summary>Текущий номер угла</summary>
    public int RS_curAngleIndex;
    /// <summary>Номер угла пройденного решателем</summary>
    public int RS_lastAngleIndex;
    /// <summary>Текущий угол</summary>
    public float RS_angle;
    /// <summary>Угол до которого необходимо совершить поворот</summary>
    public float RS_curAngle;
    /// <summary>Последнее соединение</summary>
    public int RS_last_connection;
    /// <summary>Текущее соединение</summary>
    public int RS_cur_connection;
    /// <summary>Инкремент для поворота объекта объекта</summary>
    public float RS_rotation_increment;
    /// <summary>Текущее сообщение</summary>
    public int cur_message;
    /// <summary>Последнее добавленное сообщение от решателя</summary>
    public int last_added_message;
    /// <summary>Массив сообщений</summary>
    public Message[] messages;
    /// <summary>Список с сообщениями из решателя</summary>
    public List<Message_with_actions_Data> Messages_list;
    /// <summary>Последняя поломка на путях </summary>
    public float TC_last_crash_time;
    /// <summary>Последний сломанный поезд</summary>
    public int TC_last_crashed_train;
    /// <summary>Метод для очистки путей</summary>
    public bool clean_path_coroutine_running;
    /// <summary>Элементы для очистки путей</summary>
    public int num_of_trains_to_clean;
    /// <summary>Кол-во пройденных точек</summary>
    public int points_passed_count;

    /// <summary>
    /// The cleaning arrays from here to id_to_clean describe one member each and are meant to be
    /// indexed together. num_of_trains_to_clean counts the members in use, so the arrays need at
    /// least that many entries.
    /// </summary>
    public bool[] member_require_cleaning;
    public int[,] points_passed_to_clean;
    public Vector3[] pos_of_member_to_clean;
    // Главный ли поезд
    public bool[] clean_main_id;
    // номер вагона или байбаса, который нужно очистить
    public int[] id_to_clean;
    /// <summary>Сид генерации сугробов</summary>
    public int randomSnowdriftsGeneratorState;
    /// <summary>Данные сугробов</summary>
    public SnowdriftsData[] snowdrifts;
    /// <summary>Инкремент для генерации</summary>
    public int generationIncrement;
    /// <summary>Сид генерации облака прошедшего состава</summary>
    public int randomRaildirtGeneratorState;
    /// <summary>Данные облаков</summary>
    public RailDirtData[] raildirts;

    // данные скрытых объектов на путях
    public TrackDamageData[] trackDamageObjs;
    //Номера объектов повреждения пути
    public TrackRoughnessObjData[] trackRoughnessObjs;

    //по какому указателю включили данный указатель в последний раз, т.е. показан ли данный указатель
    public Dictionary<string, int> ukazatel_enabled;

    //Номер текущей задачи
    public int currentTarget;
    //Необходимые данные всех задач
    public TargetsData[] targets;
    /// <summary>
    /// Максимум вагон в поезде
    /// </summary>
    public int Max_wagon_count = 60;
    /// <summary>
    /// Starts at -1, outside the range of array indices, until a target is recorded.
    /// </summary>
    public int lastActivePassenderTarget = -1;
    /// <summary>
    /// Длина массива с id последних слоев в вободной охоте
    /// </summary>
    public int freehunt_target_slots_last_index = 3;
    /// <summary>
    /// Число необходимое для задания случайного поезда в задаче свободной охоты
    /// </summary>
    public int maintrainpoolCount = -1;
    /// <summary>
    /// Sets only the ten identifying fields. Every collection stays null until ItitArrays runs. The
    /// rest keep their initializers or type defaults, for example Max_wagon_count 60 and
    /// maintrainpoolCount -1.
    /// </summary>
    public GameData(float _version, string _level, string _task, string _train, int _train_color_version, int _train_power_type, int _difficulty, int _season, int _time_of_day, int _sediment)
    {
        // Arguments are copied as given with no checks, so the stored values are exactly what the
        // caller passed.
        version = _version;
        level = _level;
        task = _task;
        train = _train;
        train_color_version = _train_color_version;
        train_power_type = _train_power_type;
        difficulty = _difficulty;
        season = _season;
        time_of_day = _time_of_day;
        sediment = _sediment;
    }

    /// <summary>
    /// Метод для инициализации необходимых массивов состояния объектов
    /// </summary>
    public void ItitArrays()
    {
        // Every call replaces these collections with new empty ones, so calling it on loaded data
        // throws away what was there. trainConfigurationData, PA_targets_queue, messages, targets
        // and the snowdrift, raildirt and cleaning arrays are not created here. They stay null
        // until assigned elsewhere.
        DummyTrains = new Dictionary<string, DummyTrainData>();
        FreevreRa = new Dictionary<string, FreeTrainData>();
        MainTrains = new Dictionary<string, MainTrainData>();
        Cars = new Dictionary<string, CarData>();
        Pereezd = new Dictionary<string, PereezdData>();

        // Both switch lists are recreated together, so they start at equal length. Entry i of
        // switch_last_switcher sits beside entry i of switch_state.
        switch_state = new List<int>();
        switch_last_switcher = new List<int>();

        // Each dictionary and its _reserve counterpart are reset together, so both start empty at
        // the same time.
        blocks = new Dictionary<int, int>();
        blocks_reserve = new Dictionary<int, int>();

        paths = new Dictionary<int, int>();
        paths_reserve = new Dictionary<int, int>();

        RP_blocks = new Dictionary<int, int>();
        blockersState = new List<string>();

        // Only the list is created here; the messages array keeps its current value.
        Messages_list = new List<Message_with_actions_Data>();

        // Keyed by string and empty on a fresh instance. The Dictionary indexer throws
        // KeyNotFoundException on a missing key, so reads need ContainsKey or TryGetValue.
        ukazatel_enabled = new Dictionary<string, int>();
    }
}
