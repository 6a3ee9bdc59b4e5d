/*
 * Scripted hint and tutorial coroutines for missions, plus the screen-highlight effects they use,
 * all sharing the controls partial class's state. Mission-specific coroutines set up the level by
 * difficulty, then start mission_auto_help by name so it can later be stopped and restarted around
 * scripted events. mission_auto_help watches currentTarget and the type of targets[currentTarget],
 * and queues localized messages through ScreenMessages.SM as the train reaches or leaves the
 * target. Helper coroutines (check_last_wagon_in_target, use_map_shower) set the shared flags
 * last_wagon_in_target and use_map_showed, which mission_auto_help reads. ChooseTarget swaps the
 * active target array and starts the matching periodic target checks.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public partial class controls : MonoBehaviour, IDataPersistence
{
    /// <summary>
    /// Sets up mission 30, runs the auto-help, and awards a bonus once the mission is complete if
    /// the dummy train has made fewer than three station stops.
    /// </summary>
    private IEnumerator mission_30_help()
    {
        // first_play gates the one-time setup, so the dummy train's speed is not lowered again
        // when the coroutine reruns.
        if (first_play)
        {
            first_play = false;
            showDummyTrainOnMap = true;
            DummyTrainToShowOnMap = GameObject.Find("D_ep2k_v11_s2").GetComponent<DummyTrain>();
            // Easier levels slow the dummy train by lowering both its current and its absolute top
            // speed: difficulty 0 by 12 and difficulty 1 by 6. Difficulty 2 leaves the speed as it
            // is. Difficulties 1 and 2 call switch_icons.
            switch (difficulty)
            {
                case 0:
                    GameObject.Find("D_ep2k_v11_s2").GetComponent<DummyTrain>().speed_max_cur -= 12;
                    GameObject.Find("D_ep2k_v11_s2").GetComponent<DummyTrain>().speed_max -= 12;
                    break;
                case 1:
                    GameObject.Find("D_ep2k_v11_s2").GetComponent<DummyTrain>().speed_max_cur -= 6;
                    GameObject.Find("D_ep2k_v11_s2").GetComponent<DummyTrain>().speed_max -= 6;
                    switch_icons();
                    break;
                case 2:
                    switch_icons();
                    break;
            }
        }
        // Track damage is outside the first_play block, so it is generated on every run: one spot
        // on difficulty 1 and two spots on difficulty 2.
        switch (difficulty)
        {
            case 1:
                TrackDamage.TD.GenerateTrackDamage(1879, 0.7f);
                break;
            case 2:
                TrackDamage.TD.GenerateTrackDamage(5760, 0.5f);
                TrackDamage.TD.GenerateTrackDamage(1879, 0.7f);
                break;
        }
        // One cached WaitForSeconds is reused for every poll. The two yields delay the auto-help
        // by about 0.2 s.
        WaitForSeconds check_period = new WaitForSeconds(0.1f);
        yield return check_period;
        yield return check_period;
        StartCoroutine("mission_auto_help");
        while (!missionProgress.mission_complete)
            yield return check_period;
        // The bonus adds up to the amount shown in the message: 9700 to score plus 300 to
        // score_add makes 10000.
        if (DummyTrainToShowOnMap.station_stops_count < 3)
        {
            ScreenMessages.SM
                .AddScreenMessage(LocalDictionary.dictionary["message_ext_points"].Replace("#", "10000"), 0, 5f);
            audiomanager.Play_UI_Sound(audiomanager.objective_complete);

            score += 9700;
            score_add += 300;
        }
    }

    /// <summary>
    /// Scripted rescue for mission 31. The player's train derails near a fixed path point, the
    /// player fetches another train, drives it to the wreck and uses the crane to put the wagons
    /// back. The auto-help is stopped during each scripted stretch and restarted afterwards.
    /// </summary>
    private IEnumerator mission_31_help()
    {
        WaitForSeconds check_period = new WaitForSeconds(0.1f);
        yield return check_period;
        yield return check_period;
        // Keeps a reference to the crashed train's FreeTrain before the switch of trains, so later
        // steps can still reach its wagons.
        FreeTrain ft = train.freetrainMirror;
        train.freetrainMirror.not_hide_after_crash = true;
        train.first_collision = false;
        StartCoroutine("mission_auto_help");
        Vector3 breakdownPos = pathanalizer.points[12714];
        float dist = float.MaxValue;
        // Compares squared distance, so 1000 means a radius of about 31.6 units. dist starts at
        // float.MaxValue so the first check always runs.
        while (dist > 1000) {
            dist = Vector3.SqrMagnitude(train.pos - breakdownPos);
            yield return check_period;
        }
        train.crash_wagon(0);
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_derail"], 0, 4f);
        // Stops the auto-help here, so its target messages do not overlap the derail message while
        // the train coasts to a stop.
        StopCoroutine("mission_auto_help");
        while (train.speed > 0.01f)
            yield return check_period;
        yield return delay;
        // Advancing currentTarget by hand makes the restarted auto-help treat this as a new target
        // and reset its message flags.
        currentTarget += 1;
        if (minimap_follow_train_status == true) minimap_follow_train();
        yield return delay;
        StartCoroutine("mission_auto_help");
        PrepareTrainSwitchTarget();
        // идем добывать
        while (currentTarget < 2)

            yield return check_period;

        // едем к месту аварии
        StopCoroutine("mission_auto_help");

        // The 15 s wait that follows gives the player time to start moving before the next check.
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gotoaccident"], 0, 4f);

        yield return new WaitForSeconds(15);
        // поравняться с аварийным поездом
        while (Vector3.Distance(ft.wagon_pos[0], train.wagon_pos[0]) > 300)
            yield return check_period;
        // ждем остановки

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopnearaccident"], 0, 4F);

        // The train counts as stopped below 0.1 speed. The same threshold is used again inside the
        // next loop.
        while (train.speed > 0.1f)
            yield return check_period;


        // ждем, пока аварийный поезд окажется на экране
        bool position_is_good = false;
        // The loop ends once any wagon of the crashed train is on screen while the player's train
        // is stopped. It yields a frame after each wagon that is checked but not visible, which
        // spreads long trains over several frames.
        while (!position_is_good)
        {
            if (train.speed < 0.1f)
            {
                for (int i = 0; i < ft.Real_wagon_count; i++)
                {
                    if (is_position_on_screen(ft.wagon_pos[i]))
                    {
                        position_is_good = true;
                        break;
                    }

                    yield return null;
                }
            }

            yield return check_period;
        }

        // The empty string is overwritten at once. hk_txt adds the hotkey hint to the localized
        // prompt.
        string hk_txt = "";
        hk_txt = " (" + LocalDictionary.dictionary["message_press"] + " «W»)";

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_activatecrane"] + hk_txt, 0, 4f);

        {
            StartCoroutine(Highlight_Button("crane"));
        }


        // Waits until repair_mode has reached 1. The 0.999 threshold accepts values just short of
        // 1.
        while (repair_mode <= 0.999f)
            yield return check_period;

        // If the rear end (wagon_pos_2) is closer to this path point than the front end, the train
        // faces the wrong way and must be reversed first.
        int wagon_num_on_ground = 12710;
        if (Vector3.Distance(pathanalizer.points[wagon_num_on_ground], train.wagon_pos[0]) >
            Vector3.Distance(pathanalizer.points[wagon_num_on_ground], train.wagon_pos_2[0]))
        {
            //выставить поезд правильным боком
            bool train_reversed = train.reversed;
                hk_txt =  " (" + LocalDictionary.dictionary["message_press"] + " «X»)";
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"] + hk_txt, 0, 4f);

            { StartCoroutine(Highlight_Button("reverse")); }

            // Waits 5.1 s, then polls until the reversed flag differs from the value captured when
            // the prompt was shown.
            yield return new WaitForSeconds(5.1f);
            while (train_reversed == train.reversed)
                yield return check_period;
        }


        // нажмите на любой вагон
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_clickanywagon"], 0, 5f);
        // Recovery counts as done once neither the first nor the last wagon of the crashed train
        // is still flagged as collided.
        while (ft.wagon_tc[0].collided || ft.wagon_tc[ft.Real_wagon_count - 1].collided)
            yield return check_period;

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_recoveryend"], 0, 3f);
        yield return new WaitForSeconds(3);
         hk_txt =  " (" + LocalDictionary.dictionary["message_press"] + " «W»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_deactivatecrane"] + hk_txt, 0, 4f);

        {
            StartCoroutine(Highlight_Button("crane"));
        }


        // крутимся по миссии
        yield return check_period;
        // After the scripted part, control goes back to the normal auto-help loop for the rest of
        // the mission.
        StartCoroutine("mission_auto_help");
    }

    /// <summary>
    /// Mission 32 adds one track-damage spot on difficulty 2 only. After a 0.2 s delay it calls
    /// switch_icons on the first play at difficulty 2 and then hands over to the auto-help.
    /// </summary>
    private IEnumerator mission_32_help()
    {
        switch (difficulty)
        {
            case 2:
                TrackDamage.TD.GenerateTrackDamage(458, 0.7f);
                break;
            case 1:
                break;
            case 0:
                break;
        }
        WaitForSeconds check_period = new WaitForSeconds(0.1f);
        yield return check_period;
        yield return check_period;
        if (first_play)
        {
            first_play = false;
            switch (difficulty)
            {
                case 0:
                    break;
                case 1:
                    break;
                case 2:
                    switch_icons();
                    break;
            }
        }

        StartCoroutine("mission_auto_help");
    }

    /// <summary>
    /// Selects which target list drives the mission. Only targetArray 2 changes anything besides
    /// currentTargetArray. It makes targets_2 the active list and starts the periodic checks and
    /// map display that match the type of the current target.
    /// </summary>
    private void ChooseTarget(int targetArray)
    {
        if (targetArray == 2)
        {
            targets = targets_2;
            // Type 6 is a train-switch target. collision_type 1 points the target at a free train
            // and collision_type 0 points it inside the main train, then the display and the
            // periodic train-switch check follow.
            if (targets[currentTarget].type == 6)
            {
                if (targets[currentTarget].wagons_tc[0].collision_type == 1)
                    set_target_to_freetrain();
                if (targets[currentTarget].wagons_tc[0].collision_type == 0)
                    set_target_inside_main();
                pathanalizer.displaytarget_by_num_queue(2, currentTarget);
                StartCoroutine(Check_Target_Pereodicaly_Train_Switch());
                // For station 1, the camera is pointed at the target's first wagon through camera
                // point 4.
                if (targets[currentTarget].station == 1)
                {
                    cameracontrol.wagon_to_show = targets[currentTarget].wagons_tc[0].transform;
                    cameracontrol.set_camera_point(4);
                }
            }

            if (targets[currentTarget].type == 5)
            {
                StartCoroutine(Check_Target_Pereodicaly_Simple());
                pathanalizer.displaytarget_by_num_queue(1, currentTarget);
            }
        }


        // Recorded and the dialog closed for every targetArray value, including values that leave
        // targets unchanged.
        currentTargetArray = targetArray;


        close_dialog_window();
    }


    /// <summary>
    /// Shows the "use map" hint once, after 5 s, if the target is still far away. It waits out any
    /// train-switch (type 6) target first. Setting use_map_showed stops mission_auto_help from
    /// starting it again on later target changes.
    /// </summary>
    private IEnumerator use_map_shower()
    {
        yield return delay_5sec;

        while (targets[currentTarget].type == 6)
            yield return time_check_delay;

        // target_dist here is the same value that mission_auto_help compares against 0.6 for type
        // 5 targets.
        if (signal_arrow_on_screen.target_dist > 0.3f)
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_usemap"], 0, 5f);
            use_map_showed = true;
        }
    }

    /// <summary>
    /// For uncoupling targets (type 1), sets last_wagon_in_target when the train's rear wagon is
    /// one of the wagons to drop. mission_auto_help uses the flag to tell the player to stop with
    /// the last wagons on the target.
    /// </summary>
    private IEnumerator check_last_wagon_in_target()
    {
        // The two waits give the target data time to settle after a target change before it is
        // read.
        yield return time_check_delay;
        yield return time_check_delay;
        if (targets[currentTarget].type != 1)
            yield break;


        // Only checked when the train is longer than the station or when only part of the target's
        // wagons must be dropped. In other cases the flag stays false.
        if (train.length > pathanalizer.station_length ||
            targets[currentTarget].wagons_tc.Length != targets[currentTarget].wagons_tc_full.Length)

        {
            // If the last wagon's parent is the train's own transform, wagon 0 is treated as the
            // rear, as the Russian comment notes for an uncoupled train.
            int last_wagon = train.Real_wagon_count - 1;
            // если отцепленный поезд
            if (train.wagon[last_wagon].transform.parent == train.transform)
                last_wagon = 0;

            for (int i = 0; i < targets[currentTarget].wagons_tc.Length; i++)
                if (targets[currentTarget].wagons_tc[i] == train.wagon_tc[last_wagon])
                {
                    last_wagon_in_target = true;
                    break;
                }
        }
    }


    /// <summary>
    /// Endless hint loop for the current target. When currentTarget changes, it resets its
    /// per-target flags and shows the first hint for the target's type. On later passes the regions
    /// below add follow-up hints when the train stops in the right place. The *_station_message
    /// flags follow -1 = nothing pending, 0 = waiting for the train to get into place, 1 = hint
    /// given. Yields inside a pass pause the whole loop.
    /// </summary>
    private IEnumerator mission_auto_help()
    {
        int last_target = -1;
        int target_1_station_message = -1;
        int target_0_station_message = -1;
        int target_5_station_message = -1;
        bool stop_last_wagons_showed = false;
        bool mission_with_disconnect_wagon_choose = true;
        // Mission 10 never gets the "choose a disconnect point by click" prompt in the
        // target-change branch.
        if (Full_level_name == "mission_10")
            mission_with_disconnect_wagon_choose = false;
        // From mission 32 on, the map hint is treated as already shown, so use_map_shower is never
        // started.
        if (currentMission > 31)
            use_map_showed = true;
        while (true)
        {
            //если текущая цель изменилась
            if (last_target != currentTarget)
            {
                last_target = currentTarget;
                target_5_station_message = -1;
                target_1_station_message = -1;
                target_0_station_message = -1;
                stop_last_wagons_showed = false;
                // Cleared here. The check_last_wagon_in_target run started below for type 1
                // targets can set it again.
                last_wagon_in_target = false;
                //если тип цели равен 0

                if (targets[currentTarget].type == 0 && targets[currentTarget].timeLimit < 0)
                {
                    // State 0 arms the follow-up region that tells the player to open the doors
                    // once stopped at the station.
                    target_0_station_message = 0;
                    if (pathanalizer.check_train_is_on_station()
                        && pathanalizer.check_train_is_near_right_station(targets[currentTarget].station,
                            targets[currentTarget].path))
                    {
                        //если маршрут не указан и просто открыть все двери
                        if (targets[currentTarget].start < 1
                            && targets[currentTarget].end >
                            99) //если станция/путь/посадочные места  соответствует цели,   пусть откроет двери
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_opendoor"], 0,
                                4f);
                        else if (pathanalizer.check_train_is_on_station(targets[currentTarget].station,
                                     targets[currentTarget].path,
                                     targets[currentTarget].start, targets[currentTarget].end))
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_opendoor"], 0,
                                4f);
                    }
                    else // если не туда выставлен поезд то направляем куда надо
                    {
                        // The player is told to close the doors first, because the train is not
                        // where the target wants it.
                        if (train.doors_status)
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_closedoor"],
                                0, 4f);
                        // For station type 3, the hint is chosen by how close the train already
                        // is. Same station and path gives "stop in place", same station only gives
                        // "go to path", otherwise "go to siding".
                        if (pathanalizer.get_station_type_by_target_num(currentTarget) == 3)
                        {
                            //если цель не на станции, то проверить не на равной ли станции или пути
                            //если поезд уже там поставь поезд на нужный путь
                            if (targets[currentTarget].station == train.station_number_cur
                                && targets[currentTarget].path == train.station_path_number_cur)
                                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stoptrainplace"
                                    ], 0, 5f);
                            else if (targets[currentTarget].station == train.station_number_cur)
                                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetpath"], 0,
                                    5f);
                            else
                                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetsiding"], 0,
                                    5f);
                        }
                        else
                        {
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetstation"], 0,
                                5f);
                        }
                    }
                }

                //если тип цели - сцепка (равен 2)
                if (targets[currentTarget].type == 2)
                {
                    // Counts the wagons of the free train that holds the target's last wagon, so
                    // one wagon gets the singular message. If that wagon has no train, the count
                    // stays 0 and the plural message is used.
                    int wagons_on_target = 0;
                    if (targets[currentTarget].wagons_tc[targets[currentTarget].wagons_tc.Length - 1].ftcur != null)
                        wagons_on_target = targets[currentTarget].wagons_tc[targets[currentTarget].wagons_tc.Length - 1]
                            .ftcur.Real_wagon_count;
                    if (wagons_on_target == 1)
                        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttargetwagon_1"], 0, 5f);
                    else
                        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttargetwagons"], 0, 5f);
                }


                //если тип цели - отцепка (равен 1)
                if (targets[currentTarget].type == 1)
                {
                    StartCoroutine("check_last_wagon_in_target");


                    if (!pathanalizer.check_wagons_of_maintrain_is_on_station(currentTarget))
                    {
                        if (train.doors_status)
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_closedoor"], 0,
                                4f);
                        // Train not yet on the station, so the disconnect hint is left to the
                        // follow-up region below.
                        target_1_station_message = 0;

                        if (pathanalizer.get_station_type_by_target_num(currentTarget) == 3)
                        {
                            if (targets[currentTarget].station == train.station_number_cur
                                && targets[currentTarget].path == train.station_path_number_cur)
                                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stoptrainplace"
                                    ], 0, 5f);
                            else if (targets[currentTarget].station == train.station_number_cur)
                                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetpath"], 0,
                                    5f);
                            else
                                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetsiding"], 0,
                                    5f);
                        }
                        else
                        {
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetstation"], 0,
                                5f);
                        }
                    }
                    else
                    {
                        target_1_station_message = 1;


                        // Snapshot of the wagon count. If it is unchanged after the hint and the
                        // message queue clear, the player has not uncoupled yet and gets the click
                        // prompt.
                        int count_wagons_before = train.Real_wagon_count;
                        //если целиком отцепить
                        if (targets[currentTarget].wagons_tc.Length == targets[currentTarget].wagons_tc_full.Length)
                        {
                            //если отцепить надо 1 вагон
                            if (targets[currentTarget].wagons_tc.Length == 1)
                                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagon"], 0
                                    , 5f);
                            //если вагонов > 1
                            else
                                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectallwagons"]
                                    , 0, 5f);

                            // Waits 5 s, then polls every 0.1 s until ScreenMessages has finished
                            // showing its queue, so the next prompt does not cut in.
                            yield return delay_5sec;
                            while (ScreenMessages.SM.MessageCoroutineWorking())
                                yield return delay_01sec;


                            if (mission_with_disconnect_wagon_choose && count_wagons_before == train.Real_wagon_count)
                                ScreenMessages.SM.AddScreenMessage(
                                    LocalDictionary.dictionary["message_choosedisconnectpointbyclick"], 0, 5f);
                        }
                        // если отцепить надо не весь состав
                        else
                        {
                            ScreenMessages.SM.AddScreenMessage(
                                LocalDictionary.dictionary["message_disconnectwagonshighlighted"], 0, 5f);
                            yield return delay_5sec;
                            while (ScreenMessages.SM.MessageCoroutineWorking())
                                yield return delay_01sec;
                            if (mission_with_disconnect_wagon_choose && count_wagons_before == train.Real_wagon_count)
                                ScreenMessages.SM.AddScreenMessage(
                                    LocalDictionary.dictionary["message_choosedisconnectpointbyclick"], 0, 5f);
                        }
                    }
                }

                


                // Started again on each target change until use_map_showed is set.
                if (!use_map_showed) StartCoroutine("use_map_shower");

                //если тип цели равен 5
                if (targets[currentTarget].type == 5)
                {
                    yield return delay;
                    if (pathanalizer.check_target_in_depot(currentTarget))
                    {
                        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gotodepot"], 0, 5f);
                    }
                    else if (target_5_station_message == -1)
                    {
                        // Above 0.6, the target is still far enough away for a "go to" hint.
                        // Either way, state 0 then arms the stop-by-arrows region below.
                        if (signal_arrow_on_screen.target_dist > 0.6f)
                        {
                            if (pathanalizer.get_station_type_by_target_num(currentTarget) == 3)
                                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetsiding"], 0
                                    , 5f);
                            else
                                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetstation"], 0
                                    , 5f);
                        }


                        target_5_station_message = 0;
                    }
                }

                //если тип цели - внутренний поезд (равен 6)
                if (targets[currentTarget].type == 6)
                {
                    // collision_type 1 targets a separate train, which is clicked on screen or,
                    // when station is 2, on the map. Any other collision type means swapping the
                    // lead locomotive within the main train.
                    if (targets[currentTarget].wagons_tc[0].collision_type == 1)
                    {
                        if (targets[currentTarget].station == 2)
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_clicktrainmap"], 0
                                , 5f);
                        else
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_clicktrain"], 0, 5f);
                    }
                    else
                    {
                        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_changemainlocomotive"],
                            0, 5f);
                        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_clicktrainlong"], 0, 5f);
                    }
                }
            }

            #region stop_train_on_place_by_arrows

            // Fires once per type 5 target, when the arrow distance first drops to 0.6 or less. A
            // coupled train is told to stop in place and a lone locomotive is told to move.
            if (targets[currentTarget].type == 5 && target_5_station_message == 0
                                                 && signal_arrow_on_screen.target_dist <= 0.6f
               )
            {
                if (train.connect_status)
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stoptrainplace"], 0, 5f);
                else
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_movelocomotive"], 0, 5f);

                target_5_station_message = 1;
            }

            #endregion


            #region check_train_is_stopped_on_station_for_add_open_door_message

            // Runs every pass while state is 0. It shows the open-door hint once the train is
            // nearly stopped (speed below 0.1) with doors closed at the right station and path,
            // and sets state 1 so the hint is not repeated.
            if (targets[currentTarget].type == 0 && targets[currentTarget].timeLimit < 0 && target_0_station_message == 0
                && train.speed < 0.1 && !train.doors_status &&
                (pathanalizer.check_train_is_on_station() &&
                 pathanalizer.check_train_is_near_right_station(targets[currentTarget].station,
                     targets[currentTarget].path)))
            {
                //если маршрут не указан и просто открыть все двери
                if (targets[currentTarget].start < 1
                    && targets[currentTarget].end > 99) //если путь соответствует цели,   пусть откроет двери
                {
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_opendoor"], 0, 4f);
                    target_0_station_message = 1;
                }
                else if (pathanalizer.check_train_is_on_station(targets[currentTarget].station,
                             targets[currentTarget].path,
                             targets[currentTarget].start, targets[currentTarget].end))
                {
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_opendoor"], 0, 4f);
                    target_0_station_message = 1;
                }
            }


            #endregion


            #region check_train_is_stopped_on_station_for_disconnect_message

            // Follow-up hints for uncoupling targets. A one-time warning to stop with the last
            // wagons on the target, and the disconnect instructions once the train has stopped
            // with its wagons on the station.
            if (targets[currentTarget].type == 1)
            {
                if (!stop_last_wagons_showed && signal_arrow_on_screen.target_dist < dist_to_show_message_about_last_wagons &&
                    last_wagon_in_target)
                {
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stop_last_wagons"], 0, 5f);
                    stop_last_wagons_showed = true;
                }

                if (target_1_station_message == 0
                    && train.speed < 0.1 &&
                    pathanalizer.check_wagons_of_maintrain_is_on_station(currentTarget))
                {
                    target_1_station_message = 1;
                    int count_wagons_before = train.Real_wagon_count;

                    //если целиком отцепить

                    if (targets[currentTarget].wagons_tc.Length == targets[currentTarget].wagons_tc_full.Length)
                    {
                        //если отцепить надо 1 вагон
                        if (targets[currentTarget].wagons_tc.Length == 1)
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagon"], 0
                                , 5f);
                        //если вагонов > 1
                        else
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectallwagons"], 0,
                                5f);
                        yield return delay_5sec;
                        while (ScreenMessages.SM.MessageCoroutineWorking())
                            yield return delay_01sec;

                        if (count_wagons_before == train.Real_wagon_count)
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_choosedisconnectpointbyclick"]
                                , 0, 5f);
                    }
                    // если отцепить надо не весь состав
                    else
                    {
                        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagonshighlighted"], 0,
                            5f);
                        yield return delay_5sec;
                        while (ScreenMessages.SM.MessageCoroutineWorking())
                            yield return delay_01sec;
                        if (count_wagons_before == train.Real_wagon_count)
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_choosedisconnectpointbyclick"]
                                , 0, 5f);
                    }
                }
            }

            #endregion

            // скушать таймер
            yield return time_check_delay;
        }
    }


    /// <summary>
    /// Free-hunt intro message after 1 s. It is skipped when the game was loaded from a save.
    /// </summary>
    private IEnumerator freehunt_help()
    {
        if (loadedFromSave)
            yield break;
        yield return new WaitForSeconds(1);
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_freehunt"], 0, 5f);
    }

    private IEnumerator mission_test_train_help()
    {
        yield break;
    }

    /// <summary>
    /// Intro for sequence mode: go to the target wagons after 1 s, then about 6 s later the map
    /// hint with its «B» hotkey. It is skipped when loaded from a save.
    /// </summary>
    private IEnumerator sequence_help()
    {
        if (loadedFromSave)
            yield break;

        string hk_txt = "";
        yield return new WaitForSeconds(1);
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetwagons"], 0, 5f);

        yield return new WaitForSeconds(6);


        hk_txt = " (" + LocalDictionary.dictionary["message_press"] + " «B»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_usemap"] + hk_txt, 0, 5f);
    }

    /// <summary>
    /// Polls once per delay and calls horn_helper only while speed is below 5. It stops once
    /// horn_helper returns true.
    /// </summary>
    private IEnumerator horn_help()
    {
        bool message_displayed = false;
        yield return delay;
        while (!message_displayed)
        {
            if (train.speed < 5)
                message_displayed = horn_helper();

            yield return delay;
        }
    }

    private IEnumerator Highlight_Button(string type)
    {
        if (type != "target")
            yield break;
        {
            // Set for buttons that live in the settings panel. Their highlight ends early if
            // settings_parent is closed.
            bool button_from_setings = false;
            switch (type)
            {
                case "accelerate":
                    cur_image_hl = go_image_hl;
                    break;
                case "open_door":
                    cur_image_hl = opened_door_image_hl;
                    break;
                case "connect":
                    cur_image_hl = connect_image_hl;
                    break;
                case "disconnect":
                    cur_image_hl = disconnect_image_hl;
                    break;
                case "reverse":
                    cur_image_hl = reverse_image_hl;
                    break;
                case "stop":
                    cur_image_hl = stop_image_hl;
                    break;
                case "switch_switch":
                    cur_image_hl = switch_image_hl;
                    break;
                case "switch_rotation_switch":
                    cur_image_hl = switch_rotation_image_hl;
                    break;
                case "target":
                    cur_image_hl = target_image_hl;
                    break;
                case "camera":
                    cur_image_hl = camera_image_hl;
                    break;
                case "horn":
                    cur_image_hl = horn_image_hl;
                    break;
                case "map":
                    cur_image_hl = map_image_hl;
                    break;
                case "crane":
                    cur_image_hl = crane_image_hl;
                    break;
                case "settings":
                    cur_image_hl = settings_image_hl;
                    break;
                case "allpower":
                    cur_image_hl = all_power_hl;
                    button_from_setings = true;
                    break;
                case "snowplow":
                    cur_image_hl = snowplow_hl;
                    button_from_setings = true;
                    break;
                case "repair_track":
                    cur_image_hl = repair_track_hl;
                    button_from_setings = true;
                    break;
                case "cruise":
                    cur_image_hl = cruise_image_hl;
                    button_from_setings = true;
                    break;
                case "measure":
                    cur_image_hl = measure_image_hl;
                    button_from_setings = true;
                    break;
            }

            // The focus overlay jumps to the chosen button's position and both alphas start at 0
            // for the 3 s animation.
            focus_image.enabled = true;
            focus_image.rectTransform.localPosition = cur_image_hl.rectTransform.localPosition;
            focus_color.a = 0;
            hl_color.a = 0;
            float anim = 0;

            while (anim < 3)
            {
                anim += Time.deltaTime;
                if (button_from_setings && !settings_parent.activeSelf)
                    anim = 3;
                // Focus alpha rises with time up to 0.5 and fades out over the last second, since
                // Lerp clamps its factor. At 0.25 s it is 0.25, at 1 s 0.5, at 2.5 s 0.25 and at 3
                // s 0.
                focus_color.a = Mathf.Clamp(anim, 0f, 0.5f) * Mathf.Lerp(1, 0, anim - 2);
                focus_image.color = focus_color;
                // SmoothStep clamps its time factor, so the radius shrinks from 1 to 0.08 during
                // the first second and then stays at 0.08.
                focus_image.material.SetFloat("_Radius", Mathf.SmoothStep(1, 0.08f, anim));


                // Sawtooth blink that repeats every 0.5 s. At 0.3 s the alpha is 0.6 and at 0.6 s
                // it is 0.2.
                hl_color.a = (anim * 2) % 1;
                cur_image_hl.color = hl_color;
                yield return null;
            }

            // The overlay is hidden and the button highlight cleared, including when a settings
            // button ends early.
            focus_image.enabled = false;
            hl_color.a = 0;
            cur_image_hl.color = hl_color;
        }
    }


    /// <summary>
    /// Same 3 s focus animation as Highlight_Button, but it follows a world object. It reprojects
    /// the object every frame, so the ring tracks it as the camera moves.
    /// </summary>
    private IEnumerator Highlight_Object(GameObject positionObj)
    {
        focus_image.enabled = true;
        focus_color.a = 0;
        float anim = 0;
        while (anim < 3)
        {
            anim += Time.deltaTime;
            Vector2 pos = RectTransformUtility.WorldToScreenPoint(maincamera, positionObj.transform.position);
            // Converts screen pixels to canvas units relative to the canvas centre. With
            // scaleFactor 1 and a 1920×1080 canvas, the screen point (960, 540) maps to (0, 0).
            focus_image.rectTransform.localPosition = pos / canvas.scaleFactor - canvasRect.sizeDelta * 0.5f;
            focus_color.a = Mathf.Clamp(anim, 0f, 0.5f) * Mathf.Lerp(1, 0, anim - 2);
            focus_image.color = focus_color;
            focus_image.material.SetFloat("_Radius", Mathf.SmoothStep(1, 0.08f, anim));

            yield return null;
        }

        focus_image.enabled = false;
    }
}
