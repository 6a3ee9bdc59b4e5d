/*
 * Drives the mission target flow: it picks and shows the entry of targets that currentTarget
 * points at, starts the coroutines that watch that entry, and moves currentTarget on when a
 * passenger stop completes. Set_Target_Train_at_Start prepares the first target or rebuilds one
 * after a save load. The set_target_to_* handlers jump currentTarget to fixed slots near the end
 * of targets. Passenger_Load_Progress advances the index or ends the mission. These methods share
 * the minimap display, the two arrows, the reserved-path flag and
 * check_target_pereodicaly_running, and each handler resets them before switching. The rest loads
 * and writes PlayerPrefs, turns stored settings into quality, day length, overhang and speed-limit
 * values, forwards camera slider changes and reports time-of-day lighting windows.
 */
using UnityEngine;
using System.Collections;
using System;
using static braker;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.ResourceManagement;
using UnityEngine.Scripting;
using UnityEngine.Rendering;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using static Advertisment;
using static Menu;
using static controls;
using static ScreenMessages;

public partial class controls : MonoBehaviour, IDataPersistence
{
    #region monobehaviours
    #endregion

    #region main methods


    /// <summary>
    /// Sets up the HUD and the checks for whichever target currentTarget points at. Order matters
    /// here: a type 3 entry is consumed first and currentTarget moves past it, so every later check
    /// reads the following entry. The early returns in the free hunt branch skip the type 2, 4, 5
    /// and 7 setup at the end. In free hunt, -10 means there is no target at all.
    /// </summary>
    public void Set_Target_Train_at_Start()
    {
        // Clears both arrows and hides the time-limit text so nothing from a previous target stays
        // visible; later branches turn back on only what the chosen target needs.
        signal_arrow_on_screen.Set_Train_to_Display(null);
        sarrow.SetOpacity(0);
        txt_timelimit_name.gameObject.SetActive(false);
        txt_timelimit.gameObject.SetActive(false);
        if(free_hunt_mode)
        {            
            signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
            if (currentTarget == -10)
            {  //нет никаких целей - свободная поездка
                return;
            }                 
        }

        // A type 3 entry is not played itself. Its object goes to sarrow, its index is kept in
        // targetNumSave and currentTarget steps to the next entry; Passenger_Load_Progress later
        // reads targetNumSave to choose between mission fail and complete. Example: targets [type
        // 3, type 0] with currentTarget 0 end with targetNumSave 0 and currentTarget 1.
        if (targets[currentTarget].type == 3)
        { //если это целевой поезд с двигающимся окружением (с линиями двигающимися назад относительно состава, указывает, что состав едет)

            sarrow.opacity = 1;

            target_shift_for_mission_progress = 1; //это нужно для работы отображения прогресса, а то начинается с последней задачи, при этом не работает прогресс поезда
            targetNumSave = currentTarget;
            sarrow.Set_Train_to_Display(targets[currentTarget].gameobject);

            currentTarget++;

        }

        // Only the screen arrow is set here; the DummyTrain lookup and the check coroutine for
        // type 4 run further down, after the mode branches.
        if (targets[currentTarget].type == 4)
            {
                signal_arrow_on_screen.Set_Train_to_Display(targets[currentTarget].gameobject); //это для указателя на поезд
            }

        // Outside free hunt the target goes onto the minimap right away; in freeplay a type 1
        // target goes through set_target_after_connect instead.
        if (!free_hunt_mode)
        {
            if (freeplay)
            {
                if (targets[currentTarget].type == 1)
                {
                    set_target_after_connect();
                }
                else
                {
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 0);
                }
            }
            else
            {
                pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 0);
            }
        }
        else
        {//для режима свободной охоты
            // Rebuilds a free hunt session loaded from a save. Index 0 is the slot
            // Passenger_Load_Progress reuses for ad-hoc stops, so only later indices need their
            // mission state restored. Several cases fall back to currentTarget 0 when the saved
            // situation can't be continued, and their returns skip the rest of the method.
            if (loadedFromSave && currentTarget > 0) //если была загрузка из сохранения
            { //отображение миссии, если не первая
                if (targets[currentTarget].type == 10 && !level_with_sorting_hill)
                { //если забег, и первая миссия "сортировочная горка"
                    currentTarget = 0; //начинаем заново
                    return;
                }
                // A saved type 1 target whose train is not coupled resumes the periodic check only
                // if the wagons still stand on the station; otherwise the mission restarts from
                // index 0. Both paths return here.
                if (targets[currentTarget].type == 1 && !train.connect_status)
                { //если миссия - подключить состав, и поезд не подключен к составу
                    if (pathanalizer.check_wagons_is_on_station(currentTarget))
                    { //если вагоны находятся на станции
                        StartCoroutine("Check_Target_Pereodicaly"); //начало проверок выполнения миссии
                        return;
                    }
                    else currentTarget = 0; //начинаем заново
                    return;
                }
                // A saved type 0 target stays idle until the train reports allow_door_open; in
                // that case nothing is put on the minimap.
                if (targets[currentTarget].type == 0 && !train.allow_door_open)
                {
                    return;
                }
                // Restarts the periodic check when the train is already coupled to every target
                // wagon but the check is not running; check_target_pereodicaly_running keeps it
                // from being started twice.
                if (targets[currentTarget].type == 1 && train.connect_status && !check_target_pereodicaly_running
                    && check_all_target_wagons_are_connected())
                { //если запущена миссия подключения составов, и поезд подключен, но миссия не запущена
                    StartCoroutine("Check_Target_Pereodicaly"); //начало проверок выполнения миссии
                }
                signal_arrow_on_screen.Set_Train_to_Display(null); //убираем стрелку над составом из миникарты
                pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 0); //обновление задания на миникарте
                if (targets[currentTarget].type == 8) //если аварийка
                {
                    signal_arrow_on_screen.Set_Wagon_to_Display(targets[currentTarget].wagons_tc[0].gameObject);
                }
                if (targets[currentTarget].type == 11) //если ремонт пути
                {
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 0); //обновление задания на миникарте
                }
                if (targets[currentTarget].type == 16) //если мусор на путях
                {
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 0); //обновление задания на миникарте
                }
            }
            else
            {
                // A new free hunt session, or one at index 0, starts with no tasks on the minimap.
                pathanalizer.displaytarget_by_num_queue(-1, 0, 0); //убираем все задания из окна миникарты
            }
        }

        // In a fresh free hunt, type 2 only points the arrow at the player's own train; otherwise
        // the free train is selected and the accident-overlap check starts.
        if (targets[currentTarget].type == 2)
        { //если присоедениться к правящему составу
            if (free_hunt_mode && !loadedFromSave)
            {
                signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
            }
            else
            {
                set_target_to_freetrain();
                StartCoroutine("Check_Target_Pereodicaly_For_Accident"); //для того чтоб проверялось пересечение состава с аварией если на них обоих нет скорости
            }
        } 
        if (targets[currentTarget].type == 4)
            {
                // Cached for the crazy-train check coroutine started on the next line.
                dummytrain = targets[currentTarget].gameobject.GetComponent<DummyTrain>();
                StartCoroutine(Check_Target_Pereodicaly_Stop_Crazy_Train());
            }
        if (targets[currentTarget].type == 5)
        {
            StartCoroutine(Check_Target_Pereodicaly_Simple()); //запуск проверки целей с типом 5
            pathanalizer.displaytarget_by_num_queue(1, currentTarget, 1); //это для того чтоб на миникарте точки переходов не пропадали
        }
        // Type 7 hides the destination marker, starts the speed check and shows the countdown
        // text. Example: timeLimit 125 shows 02:05, from floor(125/60)=2 and floor(125%60)=5, each
        // padded to two digits.
        if (targets[currentTarget].type == 7) //если неразрушать состав //time_limits
        {
            minimapTarget.GetComponent<SpriteRenderer>().enabled = false; //отключаем на миникарте точку назначения
            signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
            StartCoroutine(Check_Speed_Pereodicaly());
            txt_timelimit_name.gameObject.SetActive(true);
            txt_timelimit.gameObject.SetActive(true);
            txt_timelimit_name.text = LocalDictionary.dictionary["limit"];
            txt_timelimit.text = Mathf.Floor(targets[currentTarget].timeLimit / 60).ToString("00") + ":" + Mathf.Floor(targets[currentTarget].timeLimit % 60).ToString("00");
        }
        // Any other target with a positive timeLimit gets the generic time check; type 7 is left
        // out because its own speed check was started above.
        if (targets[currentTarget].type != 7 && targets[currentTarget].timeLimit > 0)
        {
            StartCoroutine(Check_Passenger_Task_Time_Pereodicaly());
        }       
    }

    /// <summary>
    /// Points the wagon arrow at the first free wagon of the current target. It then recolors that
    /// wagon and every later one that has collision_type 1 and shares its train_id. Wagons before
    /// the found index are never recolored. It does nothing when no wagon has collision_type 1.
    /// </summary>
    void set_target_to_freetrain()
    {
        find_freetrain_by_wagon_result = find_freetrain_by_wagon();
        if (find_freetrain_by_wagon_result == -1) return;
        signal_arrow_on_screen.Set_Wagon_to_Display(targets[currentTarget].wagons_tc_full[find_freetrain_by_wagon_result].gameObject);
        for (int i = find_freetrain_by_wagon_result; i < targets[currentTarget].wagons_tc_full.Length; i++)
        {
            if (targets[currentTarget].wagons_tc_full[i].collision_type == 1 && targets[currentTarget].wagons_tc_full[find_freetrain_by_wagon_result].ftcur.train_id == targets[currentTarget].wagons_tc_full[i].ftcur.train_id)
            {
                targets[currentTarget].wagons_tc_full[i].set_free_to_selectedcolor();
            }
        }
    }
    /// <summary>
    /// Linear scan of wagons_tc_full that returns the index of the first wagon with collision_type
    /// 1, or -1 if there is none.
    /// </summary>
    int find_freetrain_by_wagon()
    {
        for (int i = 0; i < targets[currentTarget].wagons_tc_full.Length; i++)       
        {
            if (targets[currentTarget].wagons_tc_full[i].collision_type == 1)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Guides the player through coupling the wagons of the entry before a type 10 target until
    /// each stands on its station path. It steps currentTarget back by one, polls every delay and,
    /// on success, returns to the type 10 target. Example: with currentTarget 5 (type 10) it works
    /// on target 4; once no unsorted wagon remains it sets currentTarget back to 5 and shows target
    /// 5 on the minimap.
    /// </summary>
    IEnumerator set_target_to_freetrain_unsorted() //во время работы этого короутина не додолжны разниматься UpdatePathFollowerPos()
    {
        if (currentTarget < 0) yield break;
        if (targets[currentTarget].type != 10) yield break;

        // Stays set for the coroutine's whole run and is cleared on each exit below, so other code
        // can tell the unsorted-wagon search is active.
        set_target_to_freetrain_unsorted_running = true;

        currentTarget--; //в этом randomtask личность целевого поезда зависит от цели, и если поставить пограничную цель, физика поезда будет не соответствовать целевому поезду и он пойдёт 
        int a = 100000000;
        int last_wagon_num = -1;
        int last_Real_Wagon_Count = -1;
        // Snapshot of the index this coroutine owns; the loop stops as soon as anything else
        // changes currentTarget.
        int targetForProcess = currentTarget;
        while (targetForProcess == currentTarget) //цикл, выключающийся тогда когда currentTarget изменился не этой милей
        {            
            a = find_freetrain_by_unsorted_wagon();
            if(a != -1)
            {
                // The work is redone only when the found wagon changes or its group size changes,
                // so the highlight, arrow and message are not repeated on every poll.
                if(last_Real_Wagon_Count != targets[currentTarget].wagons_tc_full[a].ftcur.Real_wagon_count || last_wagon_num != a)
                {
                    // Gives up on this target if coupling the found group would exceed the train's
                    // maximum wagon count. Example: 8 wagons in the train and 5 in the group
                    // against a maximum of 12 gives 13 > 12, so currentTarget is advanced.
                    if(train.Real_wagon_count + targets[currentTarget].wagons_tc_full[a].ftcur.Real_wagon_count > train.GetMaxWagonCount())
                    { //если пытается присоединится составы, которые не влезут к текущему составу(с отпиской, даже если контроллер на кнопку не нажал)
                        currentTarget++;
                        break;
                    }
                    targets[currentTarget].wagonForFreetrainReference = a;
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                    targets[currentTarget].wagons_tc_full[a].ftcur.set_selected_color();
                    signal_arrow_on_screen.Set_Wagon_to_Display(targets[currentTarget].wagons_tc_full[a].gameObject);
                    last_Real_Wagon_Count = targets[currentTarget].wagons_tc_full[a].ftcur.Real_wagon_count;
                    // The message appears only when the target wagon itself changes, not when only
                    // its group size changes.
                    if (last_wagon_num != a) ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttargetwagons"], 0, 5f);
                }
                last_wagon_num = a;
            }
            else
            {
                // No wagon is off its station path any more, so the preceding target is done and
                // the type 10 target becomes current again.
                currentTarget++;
                break;
            }
            yield return delay;
        }

        // Finishes only when this coroutine moved currentTarget exactly one step; if another
        // handler changed it in the meantime, the display is left to that handler.
        if(currentTarget != targetForProcess+1)
        {
            set_target_to_freetrain_unsorted_running = false;
            yield break;
        }
        
        pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
        signal_arrow_on_screen.Set_Train_to_Display(null);

        set_target_to_freetrain_unsorted_running = false;
    }

    /// <summary>
    /// Returns the index of the first free wagon (collision_type 1) whose current track point,
    /// points_passed at points_passed_wagon_cur, is not on the station path for its type; returns
    /// -1 when all such wagons are in place. It reads targets[currentTarget + 1], so a following
    /// entry must exist. When that entry is a sorting target, its extIntArray and wagons_tc_full
    /// are indexed with the same i as this target's wagons.
    /// </summary>
    int find_freetrain_by_unsorted_wagon()
    {
        for (int i = 0; i < targets[currentTarget].wagons_tc_full.Length; i++)
        {
            if (targets[currentTarget].wagons_tc_full[i].collision_type == 1)
            {
                byte subType = targets[currentTarget].wagons_tc_full[i].userType;
                int effectiveSortType = sortType; // Используем локальную переменную

                // Если следующий таргет - сортировка, то effectiveSortType должен быть 1 (hard),
                // чтобы check_train_point_is_on_station смотрел в extLocoSpot/extLocoExStation для поездов.
                if (targets[currentTarget + 1].type == 10 && targets[currentTarget + 1].extIntArray != null)
                {
                    effectiveSortType = 1;
                    if (targets[currentTarget + 1].extIntArray[i] == -1) // -1 означает привязку к типу вагона
                    {
                        subType = targets[currentTarget + 1].wagons_tc_full[i].type;
                    }
                    else // Конкретное назначение из UI (напр. Mails=0, Uangular=6 и т.д.)
                    {
                        subType = (byte)targets[currentTarget + 1].extIntArray[i];
                    }
                }

                if (!pathanalizer.check_train_point_is_on_station(
                    targets[currentTarget].wagons_tc_full[i].ftcur.points_passed[targets[currentTarget].wagons_tc_full[i].ftcur.points_passed_wagon_cur], 
                    BR.station, 
                    BR.get_station_path_by_type(targets[currentTarget].wagons_tc_full[i].type, subType, effectiveSortType)
                ))
                {
                    return i;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns -1 when there is no current target or the target is not type 1; otherwise returns
    /// the block value that pathanalizer computes for the target's station and path.
    /// </summary>
    public int get_target_station_path_block() //возвращает 2 если надо резервировать станцию, и этот путь на станции вычисляется для последнего таргета
    {
        int a = -1;
        if (currentTarget >= 0)
        {
            if (targets[currentTarget].type != 1) return a; //если не подключить состав
            a = pathanalizer.get_station_path_block(targets[currentTarget].station, targets[currentTarget].path);
        }
       
        return a;
    }

    /// <summary>
    /// Removes the blocker at index from the map, then refreshes the minimap and closes the dialog,
    /// the same closing pair the other dialog handlers use.
    /// </summary>
    void RemoveTupikFromMap(int index)
    {
        blockers[index].RemoveFromMap();
        minimap(false, false);
        close_dialog_window();
    }


    /// <summary>
    /// Dialog entry point: objNum indexes ukazatel_pool, and the tc of that entry becomes the
    /// target before the minimap is refreshed and the dialog closed.
    /// </summary>
    public void set_target_to_collided_train(int objNum)
    {
        set_target_to_collided_train_and_show(ukazatel_pool[objNum].tc);
        minimap(false, false);
        close_dialog_window();
    }

    /// <summary>
    /// Makes the collision train tc the current target. The reserved path is released first because
    /// dereserve reads the old target's station and path, which are lost once currentTarget moves.
    /// In Unity, stopping by name only stops coroutines started by that name, which is how this
    /// file starts Check_Target_Pereodicaly. The last entry of targets is reused as a target that
    /// holds only tc.
    /// </summary>
    public void set_target_to_collided_train_and_show(TrainCollisionMain tc)
    {
        if (target_path_reserved)
        {
            pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, last_train_id); //резерв при загрузке станции в нашу станцию очищается впоследующем вызове
            target_path_reserved = false;
        }
        pathanalizer.displaytarget_by_num_queue(-1, 0, 1);
        StopCoroutine("Check_Target_Pereodicaly");
        check_target_pereodicaly_running = false;
        currentTarget = targets.Length - 1; //ставим самую последнюю цель, т.к. если раньше был подключен состав то запустится его мигание а не аварийного состава        
        // Replaces the entry's wagon array with a single element, so any wagons it held before are
        // dropped.
        targets[currentTarget].wagons_tc = new TrainCollisionMain[1];
        targets[currentTarget].wagons_tc[0] = tc; //записываем в текущую цель
        signal_arrow_on_screen.Set_Wagon_to_Display(tc.gameObject);
        // When minimap_enabled is false, the minimap camera is moved to tc, after first following
        // the locomotive if that mode is on.
        if (!minimap_enabled)
        {
            if (minimap_follow_train_status)
            {
                minimap_follow_train(); //показ локомотива в центре карты
            }
            camMinimap.minimap_set_camera_to_pos(tc.transform.position);
            minimap(false, false);
        }
    }

    /// <summary>
    /// Reuses the third-from-last entry as a track damage target: its station is set to objNum and
    /// its type forced to 12 before the minimap reads it. The same teardown as in the
    /// collided-train handler comes first.
    /// </summary>
    public void set_target_to_track_damage(int objNum)
    {
        if (target_path_reserved)
        {
            pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, last_train_id); //резерв при загрузке станции в нашу станцию очищается впоследующем вызове
            target_path_reserved = false;
        }
        pathanalizer.displaytarget_by_num_queue(-1, 0, 1);
        StopCoroutine("Check_Target_Pereodicaly");
        check_target_pereodicaly_running = false;
        currentTarget = targets.Length-3; //ставим самую последнюю цель, т.к. если раньше был подключен состав то запустится его мигание а не аварийного состава        
        targets[currentTarget].station = objNum; //записываем в текущую цель
        targets[currentTarget].type = 12;
        pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
        signal_arrow_on_screen.Set_Train_to_Display(null);
        TrackDamage.TD.SetAsTarget(objNum, 0);
        minimap(false, false);
        close_dialog_window();
    }

    /// <summary>
    /// Works like the track damage handler but with type 14 and no TrackDamage call. Both use the
    /// third-from-last slot, so selecting one overwrites the other.
    /// </summary>
    public void set_target_to_track_roughness(int objNum)
    {
        if (target_path_reserved)
        {
            pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, last_train_id); //резерв при загрузке станции в нашу станцию очищается впоследующем вызове
            target_path_reserved = false;
        }
        pathanalizer.displaytarget_by_num_queue(-1, 0, 1);
        StopCoroutine("Check_Target_Pereodicaly");
        check_target_pereodicaly_running = false;
        currentTarget = targets.Length - 3; //ставим самую последнюю цель, т.к. если раньше был подключен состав то запустится его мигание а не аварийного состава        
        targets[currentTarget].station = objNum; //записываем в текущую цель
        targets[currentTarget].type = 14;
        pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
        signal_arrow_on_screen.Set_Train_to_Display(null);
        minimap(false, false);
        close_dialog_window();
    }

    /// <summary>
    /// Dialog wrapper: selects the snow target, then refreshes the minimap and closes the dialog;
    /// set_target_to_dirt does the same for rail dirt.
    /// </summary>
    public void set_target_to_snow()
    {
        set_target_to_snow_and_show();
        minimap(false, false);
        close_dialog_window();
    }

    public void set_target_to_dirt()
    {
        set_target_to_raildirt_and_show();
        minimap(false, false);
        close_dialog_window();
    }

    /// <summary>
    /// Switches to the second-to-last entry, which snow and rail dirt share without rewriting its
    /// type, so the entry's stored type decides which task the minimap shows. The snow pass runs
    /// only after the index is set.
    /// </summary>
    public void set_target_to_snow_and_show()
    {
        if (target_path_reserved)
        {
            pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, last_train_id); //резерв при загрузке станции в нашу станцию очищается впоследующем вызове
            target_path_reserved = false;
        }
        pathanalizer.displaytarget_by_num_queue(-1, 0, 1);
        StopCoroutine("Check_Target_Pereodicaly");
        check_target_pereodicaly_running = false;
        currentTarget = targets.Length - 2; //ставим самую последнюю цель, т.к. если раньше был подключен состав то запустится его мигание а не аварийного состава        
        pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget,1);        
        signal_arrow_on_screen.Set_Train_to_Display(null);
        Check_Snow_Pereodicaly_For_Clean_Run(); //очищаем снег до миссии "уборка снега"      
        if (!minimap_enabled)
        {
            if (minimap_follow_train_status)
            {
                minimap_follow_train(); //показ локомотива в центре карты
            }
            minimap(false,false);
        }
    }

    public void set_target_to_raildirt_and_show()
    {
        if (target_path_reserved)
        {
            pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, last_train_id); //резерв при загрузке станции в нашу станцию очищается впоследующем вызове
            target_path_reserved = false;
        }
        pathanalizer.displaytarget_by_num_queue(-1, 0, 1);
        StopCoroutine("Check_Target_Pereodicaly");
        check_target_pereodicaly_running = false;
        currentTarget = targets.Length - 2; //ставим самую последнюю цель, т.к. если раньше был подключен состав то запустится его мигание а не аварийного состава        
        pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
        signal_arrow_on_screen.Set_Train_to_Display(null);
        Check_RailDirt_Pereodicaly_For_Clean_Run(); //очищаем загрязнение путей до миссии "очистка путей"      
        if (!minimap_enabled)
        {
            if (minimap_follow_train_status)
            {
                minimap_follow_train(); //показ локомотива в центре карты
            }
            minimap(false, false);
        }

    }

    /// <summary>
    /// Points the wagon arrow at the first wagon of the current target; wagons_tc must have at
    /// least one element.
    /// </summary>
    void set_target_inside_main()
    {
        signal_arrow_on_screen.Set_Wagon_to_Display(targets[currentTarget].wagons_tc[0].gameObject);
    }

    /// <summary>
    /// -10 is the no-target value that Set_Target_Train_at_Start treats as a free ride in free hunt
    /// mode; the arrow goes back to the player's own train.
    /// </summary>
    public void set_target_to_none()
    {
        signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
        currentTarget = -10;
    }

    #endregion

    #region Co routines
    /// <summary>
    /// Penalizes driving with open doors. After one delay it polls while the doors are open or
    /// moving, and each poll with speed above 0.1 adds score_open_door_penalty again, so the
    /// penalty grows with the time spent moving. In free hunt, a target past index 0 that is not
    /// type 0 suppresses the penalty.
    /// </summary>
    IEnumerator Check_Open_Door_Pereodicaly()
    {
        yield return check_open_door_delay;
        while (train.doors_status|| train.doors_moving)
        {
            bool free_hunt_is_active = false;
            if (free_hunt_mode && currentTarget >0 && targets[currentTarget].type != 0)
            {
                free_hunt_is_active = true;
            }

            if (train.speed>0.1f && !free_hunt_is_active)
            {
                score_add += score_open_door_penalty;
                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_open_door"], 1, 3f);
                audiomanager.Play_UI_Sound(audiomanager.alert_opendoor);
            }            
            yield return check_open_door_delay;
        }
    }


    /// <summary>
    /// Runs a passenger stop: it checks that the train is at the target station, waits until it
    /// stands still with doors open on the right platform, fills the progress bar, then scores and
    /// advances the mission. In free hunt, a stop that is not a real passenger mission reuses index
    /// 0 as an ad-hoc stop at the current station; that stop scores points but does not advance
    /// targets.
    /// </summary>
    IEnumerator Passenger_Load_Progress()
    {
        bool free_hunt_is_active = false;
        float lengthExceeding = -1f; // алгоритм расчёта длины пассажирских платформ за пределами конечных станций на ветках отключен
        // In freeplay the allowed overhang is the larger of the train's own value and the setting
        // from SetExeedStationLength. Example: train 30 and setting 100 give 100; with the setting
        // off (-1) the train value is used.
        if (freeplay)
        {
            lengthExceeding = Mathf.Max(train.lengthExceeding, exeed_length_value_meters); //не ссылка! Структура
        }

        
        if (free_hunt_mode)
        {
            free_hunt_is_active = true;
            if (train.station_type_cur == 3) yield break; //если на станции депо не считается пассажирская миссия в режиме свободной охоты
            // Only index 1 or 2 holding a type 0 target counts as a real passenger mission; every
            // other free hunt stop becomes the ad-hoc slot 0 stop.
            if (currentTarget > 0 )
            {
                if (currentTarget == 1 || currentTarget == 2)
                {
                    if (targets[currentTarget].type == 0)
                    {
                        free_hunt_is_active = false;
                    }
                }
            }
            if (free_hunt_is_active)
            {
                currentTarget = 0;
                // Rewrites slot 0 to the station the train is at; arriving back at the station
                // last served ends the coroutine without scoring.
                targets[currentTarget].station = train.station_number_cur;                
                if (train.station_number_cur == train.station_number_last) yield break; //не должно добавляться, если приехали на ту же станцию, на которую въехали, т.к. была раздвоенная станция или
                                                                                        //особенные пути
            }

        }

        if (targets[currentTarget].type != 0) yield break;
        if (!pathanalizer.check_train_is_near_right_station(targets[currentTarget].station, targets[currentTarget].path)) yield break;
        // When the target has a specific train object, only a train whose freetrain name matches
        // it may load.
        if (!ReferenceEquals(targets[currentTarget].gameobject, null))
        {
            if (train.freetrain.name != targets[currentTarget].gameobject.name) yield break;
        }
        
        float Passenger_Load_Progress = 0;

        open_door_progress_color.a = 1;
        open_door_progress.enabled = true;
        open_door_progress.color = open_door_progress_color;
        open_door_progress.fillAmount = Passenger_Load_Progress;

        yield return null; //для того чтоб пройтись по условию красного цвета
        
        int currentTargetSave = currentTarget;

        int train_id = train.freetrainMirror.train_id; //защита от удаления поезда чтоб не было ошибок. ID поезда вечно, он не меняется, тогда как указатель может указывать на несуществующий элемент массива
        // A start below 1 with an end above 99 selects the general on-station check with the
        // overhang allowance, polled every frame. Any other range uses the section check with
        // start and end on the target station, polled every speed_check_delay.
        if (targets[currentTargetSave].start < 1 && targets[currentTargetSave].end > 99)
        {
            while (train.speed > 0.1f || !train.doors_status || !pathanalizer.check_train_is_on_station(lengthExceeding) 
                || ! pathanalizer.check_train_is_near_right_station(targets[currentTargetSave].station, targets[currentTargetSave].path)) yield return null;
        }
        else
        {
            while (train.speed > 0.1f || !train.doors_status || !pathanalizer.check_train_is_on_station(targets[currentTargetSave].station, targets[currentTargetSave].path, targets[currentTargetSave].start, targets[currentTargetSave].end)) yield return speed_check_delay;
        }

        // The fill advances only while the train stands with doors open; at 0.33 per second it
        // reaches 1 after about 3.03 seconds. Moving or closing the doors resets it to 0, and
        // leaving the station area ends the coroutine without scoring. A changed train_id also
        // ends it.
        while (Passenger_Load_Progress < 1)
        {
            if (train.freetrainMirror.train_id != train_id) yield break;
            
            if (train.speed < 0.1f && train.doors_status)
            {
                Passenger_Load_Progress += Time.deltaTime * 0.33f; //1 секунда на прогружку, т.е. 3 сек на миссию
                open_door_progress.fillAmount = Passenger_Load_Progress;
            }
            else
            {
                Passenger_Load_Progress = 0;
                open_door_progress.fillAmount = Passenger_Load_Progress;
                if (!pathanalizer.check_train_is_on_station(lengthExceeding) || !pathanalizer.check_train_is_near_right_station(targets[currentTargetSave].station, targets[currentTargetSave].path))
                {
                    yield break;
                }
            }
            yield return null;
        }


        // On completion the horn flags are reset and the station is remembered, so free hunt won't
        // score it again right away. Points are then added; freeplay writes them to prefs without
        // raising available_points_value.
        horned_before_target = false;
        horned_before_go = false;
        train.station_number_last = train.station_number_cur;
        score_add += score_passenger_transportation;
        if (freeplay) SavePointsPrefNotAdditive();  


        // Mission progress happens only for counted stops. In free hunt, index 2 is set to 0 so
        // the increment below lands on 1, and a new random passenger task is generated. In
        // freeplay the last index is set to -1, so the increment restarts at 0 and the target list
        // repeats.
        if (!free_hunt_is_active && !mission_failed) //если не считаем эту миссию, то есть на новой станции задание, то это будет не считаться выполнением миссии и счётом, т.е. все пункты проигнорятся циклом
        {
            targets[currentTarget].completeTime = timer;

            if (free_hunt_mode)
            { //архив
                if (currentTarget == 2)
                {
                    currentTarget = 0;
                }

                StartCoroutine(generate_random_passenger_task(1, train.station_number_cur));
            }
            
            if (currentTarget == targets.Length-1 && freeplay)
            {
                currentTarget = -1;
            }


            // Steps to the next target and starts what it needs. Type 0 updates
            // lastActivePassenderTarget. Type 6 selects the free train, shows it as a type 2
            // minimap task and starts the switch check. Type 5 starts the simple check. Any other
            // type, type 0 included, is shown and plays the objective sound.
            if(currentTarget<targets.Length-1) //если есть ещё таргеты
            {
                currentTarget++;
                if(targets[currentTarget].type == 0)
                {
                    lastActivePassenderTarget = currentTarget; //запоминаем номер последнего таргета-пассажирской миссии
                }
                if (targets[currentTarget].type == 6)
                {
                    set_target_to_freetrain();
                    pathanalizer.displaytarget_by_num_queue(2, currentTarget, 1);
                    StartCoroutine(Check_Target_Pereodicaly_Train_Switch());
                    // On a type 6 entry, station 1 also moves the camera to its first wagon using
                    // camera point 4.
                    if(targets[currentTarget].station == 1)
                    {
                        cameracontrol.wagon_to_show = targets[currentTarget].wagons_tc[0].transform;
                        cameracontrol.set_camera_point(4);
                    }
                }
                else if (targets[currentTarget].type == 5)
                {
                    StartCoroutine(Check_Target_Pereodicaly_Simple());
                    pathanalizer.displaytarget_by_num_queue(1, currentTarget, 1); //это для того чтоб на миникарте точки переходов не пропадали
                }
                else
                {
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                    audiomanager.Play_UI_Sound(audiomanager.objective_complete);
                }
            }
            
            else
            {
                // Past the last target the minimap is cleared and the mission ends. If a type 3
                // train was recorded at start, a station_stops_count above 0 on its DummyTrain
                // fails the mission; otherwise the mission completes.
                pathanalizer.displaytarget_by_num_queue(-1, currentTarget,1);
                if(targetNumSave!=-1)
                {
                    if (targets[targetNumSave].gameobject.GetComponent<DummyTrain>().station_stops_count > 0) //если автоном пропустил станцию
                    {
                        audiomanager.Play_UI_Sound(audiomanager.mission_fail);
                        mission_fail_window();
                    }
                    else
                    {
                        audiomanager.Play_UI_Sound(audiomanager.mission_complete);
                        mission_complete_window();
                    }
                }
                else
                {
                    audiomanager.Play_UI_Sound(audiomanager.mission_complete);
                    mission_complete_window();
                }
            }
        }

        if(free_hunt_is_active)
        {
            audiomanager.Play_UI_Sound(audiomanager.objective_complete);
        }

        // Fades the bar by lowering alpha by deltaTime each frame, about one second from alpha 1,
        // then hides it.
        while (open_door_progress_color.a > 0)
        {
            open_door_progress_color.a -= Time.deltaTime;
            open_door_progress.color = open_door_progress_color;
            yield return null;
        }
        open_door_progress.enabled = false;
    }

    #endregion

    #region delegate callbacks
    /// <summary>
    /// Each camera slider callback stores its own value and reapplies all three last values, so
    /// changing one keeps the other two at their latest setting.
    /// </summary>
    void onDistanceChanged(float value)
    {
        cameradistance_value_last = value;
        cameracontrol.setcamparams(cameraangle_value_last, cameraheight_value_last, cameradistance_value_last,false,false);
    }

    void onHeightChanged(float value)
    {
        cameraheight_value_last = value;
        cameracontrol.setcamparams(cameraangle_value_last, cameraheight_value_last, cameradistance_value_last,false,false);
    }

    void onAngleChanged(float value)
    {
        cameraangle_value_last = value;
        cameracontrol.setcamparams(cameraangle_value_last, cameraheight_value_last, cameradistance_value_last,false,false);
    }
    #endregion

    #region Player Prefs

    /// <summary>
    /// Deferred saves: when both are invoked together, SaveUserPrefs (0.5 s) runs before
    /// SavePointsPref (0.6 s).
    /// </summary>
    public void InvokeSaveUserPrefs()
    {
        Invoke(nameof(SaveUserPrefs), 0.5f);
    }

    /// <summary>
    /// Writes a new best only when the running total beats it; the stored value rounds score to an
    /// int before adding score_add. Example: score 1234.6 and score_add 100 against a best of 1300
    /// stores 1335. The volumes are written on every call, and nothing is flushed with
    /// PlayerPrefs.Save here.
    /// </summary>
    public void SaveUserPrefs()
    {
        if (score+score_add > best_score)
        { 
            best_score = Mathf.RoundToInt(score) + score_add;
            PlayerPrefs.SetInt(Full_level_name, best_score);
            txt_best.text = best_score.ToString("00000");            
        }        
        PlayerPrefs.SetFloat(fxvolume, fxvolume_value);
        PlayerPrefs.SetFloat(musicvolume, musicvolume_value);
    }

    public void InvokeSavePointsPref()
    {
        Invoke(nameof(SavePointsPref), 0.6f);
    }

    /// <summary>
    /// Writes and flushes at once; LoadCustomIntPref returns 0 for a key that was never written.
    /// </summary>
    public void SaveCustomIntPref(string prefName, int prefValue)
    {
        PlayerPrefs.SetInt(prefName,prefValue);
        PlayerPrefs.Save();
    }

    public int LoadCustomIntPref(string prefName)
    {
        return PlayerPrefs.GetInt(prefName, 0);
    }

    /// <summary>
    /// Adds the gain since load to the stored points. Nothing is added when timer is below 60, and
    /// a negative gain clamps to 0. Example: score 1500.7, score_add 200 and scoreLoad 1000 add 700
    /// after truncation. It flushes to disk only outside freeplay.
    /// </summary>
    public void SavePointsPref()
    {
        if (timer < 60) return; //если машинист запорол состав, не сохраняем его очки (чтоб не могли грайндить очки на крахах составов)
        available_points_value += (int)Mathf.Clamp((score + score_add)-scoreLoad,0,2147483647);
        PlayerPrefs.SetInt(available_points, available_points_value);
        if(!freeplay) PlayerPrefs.Save();
    }

    /// <summary>
    /// Computes the same gain as SavePointsPref but writes it on top of available_points_value
    /// without changing the field, so repeated calls overwrite one value instead of adding up.
    /// </summary>
    public void SavePointsPrefNotAdditive()
    {
        if (timer < 60) return; //если машинист запорол состав, не сохраняем его очки (чтоб не могли грайндить очки на крахах составов)
        PlayerPrefs.SetInt(available_points, available_points_value+ (int)Mathf.Clamp((score+score_add)-scoreLoad,0,2147483647));
    }

    /// <summary>
    /// Writes the field as it is, which overwrites any gain that SavePointsPrefNotAdditive stored
    /// under the same key.
    /// </summary>
    public void SavePointsPrefCurrent()
    {
        PlayerPrefs.SetInt(available_points, available_points_value);
    }

    

    /// <summary>
    /// Reads the stored settings into fields and applies quality settings at once; keys that are
    /// absent read as 0. A stored antialiasing level n becomes n*2 samples, so 2 gives 4. Shadow
    /// codes other than 0, 1 and 2 leave the current shadow settings unchanged.
    /// </summary>
    private void LoadUserPrefs()
    {
        QualitySettings.antiAliasing = PlayerPrefs.GetInt(antialiasing) * 2; //возможна проблема - что в антиалиасинге, пока шейдера не инициализированы, т.е. поменять значение только после что
        switch (PlayerPrefs.GetInt(shadowquality))
        {
            case 0:
                QualitySettings.shadows = ShadowQuality.Disable;
                break;
            case 1:
                QualitySettings.shadows = ShadowQuality.HardOnly;
                QualitySettings.shadowResolution = ShadowResolution.Medium;
                break;
            case 2:
                QualitySettings.shadows = ShadowQuality.HardOnly;
                QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
                break;
        }



        mission_complete_value = PlayerPrefs.GetInt(mission_complete);
        // Adds one to mission_complete_value when AD.noadv is true; the stored key itself is not
        // changed.
        if (AD.noadv) mission_complete_value += 1;
        time_of_day_missions_value= PlayerPrefs.GetInt(time_of_day_missions);

        // Sediment mode and difficulty come from prefs only outside freeplay; in freeplay those
        // fields keep whatever they held.
        if (!freeplay) //если не свободный режим
        {
            sediment_mode_value = PlayerPrefs.GetInt(sediment_missions);
            difficulty = PlayerPrefs.GetInt(mission_difficulty);
        }
        fxvolume_value = PlayerPrefs.GetFloat(fxvolume);
        musicvolume_value = PlayerPrefs.GetFloat(musicvolume);
        cameraangle_value = PlayerPrefs.GetFloat(cameraangle);

        realistic_mode_value = Convert.ToBoolean(PlayerPrefs.GetInt(realistic_mode));

        // A loaded session takes the realism flag from the save data instead of the current pref.
        if (loadedFromSave) //сохранить параметр реализма при загрузке
        {
            realistic_mode_value = DataPersistenceManager.DPM.GetRealisticModeValue();
        }

        simple_terrain_shader_value = Convert.ToBoolean(PlayerPrefs.GetInt(simple_terrain_shader));
        use_different_wagon_color_multiplier_value = Convert.ToBoolean(PlayerPrefs.GetInt(use_different_wagon_color_multiplier));
        
        use_postprocess_value = Convert.ToBoolean(PlayerPrefs.GetInt(use_postprocess));
        z_depth_quality_value = PlayerPrefs.GetInt(z_depth_quality);

        best_score = PlayerPrefs.GetInt(Full_level_name);

        available_points_value = PlayerPrefs.GetInt(available_points);
        exeed_length_value = PlayerPrefs.GetInt(exeed_length);
        day_length_value = PlayerPrefs.GetInt(day_length);
        random_placement_value = PlayerPrefs.GetInt(random_placement);
        speeding_fines_value = PlayerPrefs.GetInt(speeding_fines);

        station_passenger_speed_value = PlayerPrefs.GetInt(station_passenger_speed);
        station_cargo_speed_value = PlayerPrefs.GetInt(station_cargo_speed);
        metro_speed_value = PlayerPrefs.GetInt(metro_speed);
        metro_station_speed_value = PlayerPrefs.GetInt(metro_station_speed);

        // Both conversions read the values loaded just above, so they must run after those reads.
        SetDayLength();
        SetExeedStationLength();

        // With post processing off the camera component is disabled; with it on, the vignette
        // image gets its alpha set.
        if (!use_postprocess_value)
        {
            maincamera.GetComponent<CameraPostProcess>().enabled = false;
        }
        else
        {
            GameObject.Find("Image_VINETKA").GetComponent<Image>().color = new Color(1, 1, 1, 0.8627451f);
        }
    }

    /// <summary>
    /// Replaces the four speed settings read from prefs with values from a save, then recomputes
    /// the limits with long_init false.
    /// </summary>
    public void SetSpeedLimitsAfterLoad(int station_passenger_speed_value_loaded, int station_cargo_speed_value_loaded, int metro_speed_value_loaded, int metro_station_speed_value_loaded)
    {
        station_passenger_speed_value = station_passenger_speed_value_loaded;
        station_cargo_speed_value = station_cargo_speed_value_loaded;
        metro_speed_value = metro_speed_value_loaded;
        metro_station_speed_value = metro_station_speed_value_loaded;
        SetSpeedLimits(false);
    }



    /// <summary>
    /// Maps each setting from 1 to 4 to fixed values in a seven-slot array; slots that get no value
    /// stay -1 and are passed on as -1. Slots 0 and 2 come from the passenger setting, 1 and 3 from
    /// cargo, 4 from metro, and 5 and 6 from the metro station setting. Example: passenger 2 and
    /// cargo 4 give slot 0=50, 2=67, 1=83 and 3=100.
    /// </summary>
    void SetSpeedLimits(bool long_init)
    {
        int[] loadedValues = { -1, -1, -1, -1, -1, -1, -1 };
        switch (station_passenger_speed_value)
        {
            case 1: 
                loadedValues[0] = 33; 
                loadedValues[2] = 50; 
                break;
            case 2: 
                loadedValues[0] = 50;
                loadedValues[2] = 67;
                break;
            case 3: 
                loadedValues[0] = 67; 
                loadedValues[2] = 83;
                break;
            case 4: 
                loadedValues[0] = 83; 
                loadedValues[2] = 100;
                break;
        }

        switch (station_cargo_speed_value)
        {
            case 1:
                loadedValues[1] = 33;
                loadedValues[3] = 50;
                break;
            case 2:
                loadedValues[1] = 50;
                loadedValues[3] = 67;
                break;
            case 3:
                loadedValues[1] = 67;
                loadedValues[3] = 83;
                break;
            case 4:
                loadedValues[1] = 83;
                loadedValues[3] = 100;
                break;
        }

        switch (metro_speed_value)
        {
            case 1:
                loadedValues[4] = 33;
                break;
            case 2:
                loadedValues[4] = 44;
                break;
            case 3:
                loadedValues[4] = 56;
                break;
            case 4:
                loadedValues[4] = 67;
                break;
        }

        switch (metro_station_speed_value)
        {
            case 1:
                loadedValues[5] = 33;
                loadedValues[6] = 50;
                break;
            case 2:
                loadedValues[5] = 44;
                loadedValues[6] = 56;
                break;
            case 3:
                loadedValues[5] = 56;
                loadedValues[6] = 67;
                break;
            case 4:
                loadedValues[5] = 67;
                loadedValues[6] = 78;
                break;
        }

        // The coroutine starts when either station setting differs from -1 or a metro slot was
        // filled. A station setting of 0 is not -1, so the coroutine still starts, with that
        // setting's slots at -1.
        if(station_cargo_speed_value != -1 || station_passenger_speed_value != -1 || loadedValues[4] != -1 || loadedValues[5] != -1 || loadedValues[6] != -1)
        {
            StartCoroutine(pathanalizer.SetSpeedLimits(loadedValues[0], loadedValues[1], loadedValues[2], loadedValues[3], loadedValues[4], loadedValues[5], loadedValues[6], long_init));
        }
    }

    /// <summary>
    /// Converts the overhang setting to meters: 0 gives -1, and 1 to 4 give 50, 100, 150 and 200.
    /// Any other value keeps the previous meters.
    /// </summary>
    void SetExeedStationLength()
    {
        switch (exeed_length_value)
        {
            case 0: exeed_length_value_meters = -1; break;
            case 1: exeed_length_value_meters = 50; break;
            case 2: exeed_length_value_meters = 100; break;
            case 3: exeed_length_value_meters = 150; break;
            case 4: exeed_length_value_meters = 200; break;
        }
    }

    /// <summary>
    /// Each step halves both rates, and in each case the sunrise-sunset rate is twice the day-night
    /// rate; case 2 uses a quarter of case 0's values. Other settings leave the rates unchanged.
    /// </summary>
    void SetDayLength()
    {
        switch (day_length_value)
        {
            case 0: dayNightDuration = 0.0027777778f; sunriseSunsetDuration = 0.0055555557f; break;
            case 1: dayNightDuration = 0.0013888889f; sunriseSunsetDuration = 0.0027777778f; break;
            case 2: dayNightDuration = 0.00069444446f; sunriseSunsetDuration = 0.0013888889f; break;
        }
    }
    #endregion

    /// <summary>
    /// The four light checks use open intervals on timeOfDay, each nested inside the next: station
    /// light 1.25 to 2.75, station inside light 1.15 to 2.85, post processing 1.1 to 2.9 and wagon
    /// inside light 1 to 3. Whenever station light is on, the other three are on too.
    /// </summary>
    public bool IsTimeToLight() //для постобработки
    {
        if (timeOfDay > 1.1f && timeOfDay < 2.9f) return true;
        return false;
    }

    public bool IsTimeToInsideLight() //для убывающих вагонов
    {
        if (timeOfDay > 1 && timeOfDay < 3f) return true;
        return false;
    }

    public bool IsTimeToStationLight() //для станций
    {
        if (timeOfDay > 1.25f && timeOfDay < 2.75f) return true;
        return false;
    }

    public bool IsTimeToStationInsideLight() //для станций
    {
        if (timeOfDay > 1.15f && timeOfDay < 2.85f) return true;
        return false;
    }
}
