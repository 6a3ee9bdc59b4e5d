/*
 * Builds random pickup-and-delivery tasks and runs the game's modal dialogs and background train
 * checks. generate_random_task is a coroutine that draws a free train and a station path it fits
 * on, spreading its attempts over frames. It then writes a pickup target into targets[1] and a
 * delivery target into targets[2], resets the later slots and makes slot 1 current. dialog_window
 * and dialog_window_v2 rewire button listeners, and dialog_window also sets the escape action, on
 * every open; most window methods go through them. freetrain_temp is shared: it can be preselected
 * before generation and is cleared when generation finishes; the remaining coroutines poll train
 * state at fixed delays for breakdowns, fuel, power, refuelling and repair.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.Events;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine.AddressableAssets;
using System;
using Random = UnityEngine.Random;

public partial class controls : MonoBehaviour, IDataPersistence
{
    /// <summary>
    /// Sums the three axis values of each wagon plus the between-wagon gap over the half-open range
    /// [startIndex, endIndex), and requires the station to be longer than that by more than 8. For
    /// example, two wagons with axes 4+4+2 and a gap of 1 give length 22, so the station must
    /// exceed 30. An empty range gives length 0 and only needs station_length &gt; 8.
    /// </summary>
    private bool check_wagons_length(TrainCollisionMain[] wagon_tc, float station_length, int startIndex, int endIndex, out float length)
    {
        length = 0;
        for (int i = startIndex; i < endIndex; i++)
        {
            length += wagon_tc[i].first_axis + wagon_tc[i].second_axis + wagon_tc[i].third_axis + train.between_wagon_distance;
        }
        return (station_length > length + 8f);
    }

    public IEnumerator generate_random_task()
    {
        // Only one generation may run at a time; both exit paths in this method reset the flag.
        if (generate_random_task_running)
            yield break;
        generate_random_task_running = true;
        int index;
        int i = 0;
        // Puts the wagons of the previous pickup target back to their default colour before slot 1
        // is replaced.
        if (targets[1].wagons_tc_full != null)
        {
            for (i = 0; i < targets[1].wagons_tc_full.Length; i++)
            {
                targets[1].wagons_tc[i].set_free_to_defaultcolor();
            }
        }
        bool preselected_freetrain = false;
        bool generation_is_failed = false;
        // A train chosen before the call is used for every attempt; otherwise a random train is
        // drawn on each outer pass.
        if (freetrain_temp != null)
        {
            preselected_freetrain = true;
        }
        int stationnum = -1, pathnum = -1;
        int index_temp = -1;
        // These defaults are overwritten by the out parameters of the free-path check once a
        // station is accepted.
        int start = 0, end = 100;
        bool station_not_found;
        bool task_not_generated = true;
        int count_try = 0;
        while (task_not_generated)
        {
            // Generation stops after 500 outer passes, or at once when a preselected train found
            // no station in 99 draws. The short-circuit means count_try is not incremented on the
            // failing pass. Cleanup clears the selection, closes the minimap and message panel,
            // and clears the target display.
            if (generation_is_failed || ++count_try > 500)
            {
                freetrain_temp = null;
                if (minimap_enabled)
                    minimap(false, false);
                if (messagesPanel.activeSelf)
                    messages();
                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_not_generated"], 1);
                pathanalizer.displaytarget_by_num_queue(-1, 0, 1f);
                generate_random_task_running = false;
                yield break;
            }
            index_temp = Random.Range(0, trains.Length - 1);
            // Only objects whose name contains "FreeTrain" qualify, unless a train was
            // preselected.
            if (trains[index_temp].name.Contains("FreeTrain") | preselected_freetrain)
            {
                if (!preselected_freetrain)
                {
                    freetrain_temp = trains[index_temp].GetComponent<FreeTrain>();
                    // A drawn train is rejected if it is inactive. It is also rejected if its
                    // current point has too little power of the player's electricity type for an
                    // electric locomotive, or is of electricity type 3 for a non-electric one.
                    // Each rejection waits a frame before the next draw.
                    if (freetrain_temp.isActiveAndEnabled == false)
                    {
                        yield return null;
                        continue;
                    }
                    if (train.is_electric)
                    {
                        if (pathanalizer.get_current_point_electricity(freetrain_temp.cur, train.electricity_type) < 0.5f)
                        {
                            yield return null;
                            continue;
                        }
                    }
                    else
                    {
                        if (pathanalizer.get_current_point_electricity_type(freetrain_temp.cur) == 3)
                        {
                            yield return null;
                            continue;
                        }
                    }
                }
                // The free train's length, together with the player's train length, decides
                // whether a station path can hold both.
                float length = freetrain_temp.calculate_train_length();
                int count = 0;
                station_not_found = true;
                while (station_not_found)
                {
                    // After 99 station draws, a preselected train fails the whole generation. A
                    // randomly drawn train only leaves this loop, so the outer loop draws another
                    // train.
                    if (++count > 99)
                    {
                        if (preselected_freetrain)
                        {
                            generation_is_failed = true;
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                    // Each stations entry stores indices in pairs, one pair per path. pathnum
                    // picks a pair, and its first index is used unless that point's station_border
                    // is -10, in which case the second index is used.
                    stationnum = Random.Range(0, pathanalizer.stations.Length);
                    pathnum = Random.Range(0, (pathanalizer.stations[stationnum].Length / 2));
                    index = pathanalizer.stations[stationnum][pathnum * 2];
                    if (pathanalizer.station_border[index] == -10)
                        index = pathanalizer.stations[stationnum][pathnum * 2 + 1];
                    // The chosen station point must meet the same electricity rule as the free
                    // train's position.
                    if (train.is_electric)
                    {
                        if (pathanalizer.get_current_point_electricity(index, train.electricity_type) < 0.5f)
                        {
                            yield return null;
                            continue;
                        }
                    }
                    else
                    {
                        if (pathanalizer.get_current_point_electricity_type(index) == 3)
                        {
                            yield return null;
                            continue;
                        }
                    }
                    // A point is accepted only when its station_border is 1 or -1 and the first
                    // entry of its station_type is 3. It must then also pass pathanalizer's
                    // free-stretch check, which returns start and end on success.
                    if (Mathf.Abs(pathanalizer.station_border[index]) == 1)
                    {
                        if (pathanalizer.station_type[index][0] == 3)
                        {
                            if (pathanalizer.check_path_is_free_between_two_points_and_return_params(false, length, train.length, 100f, stationnum, pathnum, out start, out end))
                            {
                                task_not_generated = false;
                                station_not_found = false;
                            }
                            else
                            {
                                // Each failed station draw yields a frame, so up to 99 draws are
                                // spread over as many frames.
                                yield return null;
                            }
                        }
                        else
                        {
                            yield return null;
                        }
                    }
                    else
                    {
                        yield return null;
                    }
                }
            }
            else
            {
                yield return null;
                continue;
            }
            // Yields once after every outer pass, including the successful one.
            yield return null;
        }
        // Targets store station and path numbers one-based; activate_random_task subtracts one
        // again when it looks up station length.
        stationnum++;
        pathnum++;
        string target_string = "";
        // If every real wagon's ft equals its ftcur, the target points at the free train object
        // itself. Otherwise the label lists the ft names of the wagons, each added with a leading
        // space, skipping names already contained in the string.
        bool check_if_wagons_from_the_same_freetrain = true;
        for (i = 0; i < freetrain_temp.Real_wagon_count; i++)
            if (freetrain_temp.wagon_tc[i].ft != freetrain_temp.wagon_tc[i].ftcur)
            {
                check_if_wagons_from_the_same_freetrain = false;
                break;
            }
        if (!check_if_wagons_from_the_same_freetrain)
            for (i = 0; i < freetrain_temp.Real_wagon_count; i++)
            {
                if (!target_string.Contains(freetrain_temp.wagon_tc[i].ft.name))
                {
                    target_string += " " + freetrain_temp.wagon_tc[i].ft.name;
                }
            }
        yield return null;
        // Captured before the slots are overwritten, so the path reserved for the old target can
        // still be released below.
        var reserved_target = currentTarget >= 0 ? targets[currentTarget] : null;
        
        // Slot 1 gets a type 2 target with no station and a 0..100 range; slot 2 below gets a type
        // 1 target at the found station path with the start..end range.
        if (check_if_wagons_from_the_same_freetrain)
            targets[1] = new Targets(2, -1, -1, 0f, 100f, freetrain_temp.gameObject, freetrain_temp.gameObject.name);
        else
            targets[1] = new Targets(2, -1, -1, 0f, 100f, null, target_string);
        // Copies the first Real_wagon_count wagon references into a new array; slot 1 and slot 2
        // then share that same array as both their wagons_tc and wagons_tc_full.
        targets[1].wagons_tc = new TrainCollisionMain[freetrain_temp.Real_wagon_count];
        Array.Copy(freetrain_temp.wagon_tc, targets[1].wagons_tc, freetrain_temp.Real_wagon_count);
        targets[1].wagons_tc_full = targets[1].wagons_tc;
        
        if (check_if_wagons_from_the_same_freetrain)
            targets[2] = new Targets(1, stationnum, pathnum, start, end, freetrain_temp.gameObject, freetrain_temp.gameObject.name);
        else
            targets[2] = new Targets(1, stationnum, pathnum, start, end, null, target_string);
        targets[2].wagons_tc = targets[1].wagons_tc;
        targets[2].wagons_tc_full = targets[1].wagons_tc;
        // Slots from 3 up to, but not including, freehunt_target_slots_last_index become type -100
        // placeholders named "none".
        for (i = 3; i < freehunt_target_slots_last_index; i++)
        {
            targets[i] = new Targets(-100, -1, -1, 0f, 100f, null, "none");
        }
        if (target_path_reserved && reserved_target != null)
        {
            pathanalizer.dereserve_station_path(reserved_target.station, reserved_target.path, last_train_id);
            target_path_reserved = false;
        }
        // StopCoroutine with a string only stops coroutines that were started with the same
        // string.
        StopCoroutine("Check_Target_Pereodicaly");
        check_target_pereodicaly_running = false;
        // Makes the pickup slot current, shows it on the display and points the target at the free
        // train.
        currentTarget = 1;
        pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1f);
        set_target_to_freetrain();
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_generated"], 0);
        yield return null;
        if (minimap_enabled)
            minimap(false, false);
        if (messagesPanel.activeSelf)
            messages();
        // Clears the selection so the next call draws a new train, then restarts the accident
        // check from scratch.
        freetrain_temp = null;
        StopCoroutine("Check_Target_Pereodicaly_For_Accident");
        StartCoroutine("Check_Target_Pereodicaly_For_Accident");
        generate_random_task_running = false;
    }

    /// <summary>
    /// Makes slot 1 current, or for a type 0 target in slot 1, the passenger slot that is still
    /// pending.
    /// </summary>
    public void activate_random_task()
    {
        // An active slot 2 target whose type is not 0 is left untouched.
        if (currentTarget == 2 && targets[currentTarget].type != 0)
            return;
        // The reservation is released and the periodic check stopped before any later early
        // return. A rejection for length therefore still leaves currentTarget changed.
        if (target_path_reserved)
        {
            pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, last_train_id);
            target_path_reserved = false;
        }
        StopCoroutine("Check_Target_Pereodicaly");
        check_target_pereodicaly_running = false;
        currentTarget = 1;
        // With doors allowed, slot 2 is chosen when slot 1 already has a completeTime of at least
        // 0. lastActivePassenderTarget wins when its completeTime is below -99.
        if (targets[currentTarget].type == 0)
        {
            if (train.allow_door_open)
            {
                if (targets[currentTarget].completeTime >= 0f)
                    currentTarget = 2;
                if ((lastActivePassenderTarget != -1) && (targets[lastActivePassenderTarget].completeTime < -99f))
                    currentTarget = lastActivePassenderTarget;
                // The train needs the station length plus 2 units of slack: a 60-unit train at a
                // 61-unit station gives 62 > 61 and is rejected with a message.
                if ((train.length + 2f) > pathanalizer.calculate_station_legth(targets[currentTarget].station - 1))
                {
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_too_long"], 1);
                    return;
                }
                signal_arrow_on_screen.Set_Train_to_Display(null);
                pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1f);
                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_activated"], 0);
            }
        }
        else
        {
            pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1f);
            set_target_to_freetrain();
            StopCoroutine("Check_Target_Pereodicaly_For_Accident");
            StartCoroutine("Check_Target_Pereodicaly_For_Accident");
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_activated"], 0);
        }
        messages();
    }
    private void dialog_next_mission_pressed()
    {
        // The current scene name is stored on returnobj's return_in_menu component, and that
        // object is kept across the load into the main menu.
        returnobj.GetComponent<return_in_menu>().scene_name = SceneManager.GetActiveScene().name;
        DontDestroyOnLoad(returnobj);
        SceneManager.LoadScene("main_menu");
    }

    private void dialog_exit_to_menu_pressed()
    {
        SceneManager.LoadScene("main_menu");
    }
    /// <summary>
    /// Shows the shared two-button dialog; escapeAction decides which callback the escape key runs
    /// while the dialog is open.
    /// </summary>
    public void dialog_window(string text, string button1_text, string button2_text, UnityAction btn1_event, UnityAction btn2_event, bool close_button = false, bool single_button = false, int escapeFunctionIndex = -1, bool do_not_close_map = false)
    {
        bool escapeFunctionOverride = false;
        if (messagesPanel.activeSelf)
        {
            messages();
        }
        if (minimap_enabled && !do_not_close_map)
        {
            minimap(false, false);
        }
        // Labels are rewritten only when the message text changes, so a reopen with the same text
        // but different button labels keeps the old labels.
        if (dialog_text.text != text)
        {
            dialog_text.text = text;
            dialog_btn1_text.text = button1_text;
            dialog_btn2_text.text = button2_text;
        }
        Vector3 btn1_local_pos = dialog_btn1_rect.localPosition;
        // A single-button dialog hides button 2, centres button 1 and maps escape to button 1;
        // otherwise button 1 moves back to x = -232.
        if (single_button == true)
        {
            dialog_btn2.gameObject.SetActive(false);
            btn1_local_pos.x = 0f;
            dialog_btn1_rect.localPosition = btn1_local_pos;
            escapeAction = btn1_event;
            escapeFunctionOverride = true;

        }
        else
        {
            dialog_btn2.gameObject.SetActive(true);
            btn1_local_pos.x = -232f;
            dialog_btn1_rect.localPosition = btn1_local_pos;
        }
        dialog_btn1.interactable = true;
        dialog_btn2.interactable = true;
        // Old listeners are removed first so repeated opens don't stack callbacks on the shared
        // buttons.
        dialog_btn1.onClick.RemoveAllListeners();
        dialog_btn2.onClick.RemoveAllListeners();
        dialog_btn1.onClick.AddListener(btn1_event);
        dialog_btn2.onClick.AddListener(btn2_event);
        // The close button maps escape to close_dialog_window, replacing a single-button choice
        // made above.
        if (close_button)
        {
            dialog_btn_close.gameObject.SetActive(true);
            escapeAction = close_dialog_window;
            escapeFunctionOverride = true;
        }
        else
        {
            dialog_btn_close.gameObject.SetActive(false);
        }
        // Index 0 maps escape to button 1 and index 1 maps it to button 2. Other values leave
        // escapeAction as it was from earlier dialogs.
        if (!escapeFunctionOverride)
        {
            switch (escapeFunctionIndex)
            {
                case 0:
                    escapeAction = btn1_event;
                    break;
                case 1:
                    escapeAction = btn2_event;
                    break;
            }
        }
        // The panel and its CanvasGroup must both be enabled for the dialog to be visible and to
        // take input.
        dialog_panel.SetActive(true);
        dialog_interface.alpha = 1f;
        dialog_interface.blocksRaycasts = true;
        dialog_interface_box_collider.enabled = true;
        dialog_interface.interactable = true;
    }
    /// <summary>
    /// Three-button dialog; each button is wired only when its callback is not null, and a null
    /// callback leaves that button non-interactable.
    /// </summary>
    void dialog_window_v2(string text, string button1_text, string button2_text, string button3_text, UnityAction btn1_event, UnityAction btn2_event, UnityAction btn3_event)
    {
        if (dialog_v2_text.text != text)
        {
            dialog_v2_text.text = text;
            dialog_v2_btn1_text.text = button1_text;
            dialog_v2_btn2_text.text = button2_text;
            dialog_v2_btn3_text.text = button3_text;
        }
        //remove events
        dialog_v2_btn1.onClick.RemoveAllListeners();
        dialog_v2_btn2.onClick.RemoveAllListeners();
        dialog_v2_btn3.onClick.RemoveAllListeners();
        if (btn1_event != null)
        {
            dialog_v2_btn1.onClick.AddListener(btn1_event);
            dialog_v2_btn1.interactable = true;
        }
        else
            dialog_v2_btn1.interactable = false;
        if (btn2_event != null)
        {
            dialog_v2_btn2.onClick.AddListener(btn2_event);
            dialog_v2_btn2.interactable = true;
        }
        else
            dialog_v2_btn2.interactable = false;
        if (btn3_event != null)
        {
            dialog_v2_btn3.onClick.AddListener(btn3_event);
            dialog_v2_btn3.interactable = true;
        }
        else
            dialog_v2_btn3.interactable = false;
        dialog_panel_v2.SetActive(true);
    }

    public void ResetFreeTrainSelection()
    {
        freetrain_temp = null;
    }

    public bool BannerStatus()
    {
        return banner.gameObject.activeSelf;
    }

    public void BannerEnable(bool enable)
    {
        banner.gameObject.SetActive(enable);
    }

    void BannerAction()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.otherapp");
    }



    public void ErrorWindow(string text)
    {
        dialog_window(text, LocalDictionary.dictionary["okay"], "", close_dialog_window, null, false, true, -1, false);
    }

    /// <summary>
    /// Without a selected train, passenger and freight are offered, and sorting only on levels with
    /// a sorting hill. With a selected train, levels without a hill go straight to cargo type
    /// choice. Levels with a hill offer freight and sorting but not passenger.
    /// </summary>
    public void random_task_selection_window()
    {
        if (freetrain_temp == null)
        {
            if (level_with_sorting_hill)
            {
                dialog_window_v2(LocalDictionary.dictionary["target_type_question"],
                    LocalDictionary.dictionary["target_passenger"],
                    LocalDictionary.dictionary["target_freight"],
                    LocalDictionary.dictionary["target_sort"],
                    generate_random_passenger_task_run,
                    ChooseCargoTaskType,
                    generate_random_sorting_task_for_current_freetrain);
            }
            else
            {
                dialog_window_v2(LocalDictionary.dictionary["target_type_question"],
                LocalDictionary.dictionary["target_passenger"],
                LocalDictionary.dictionary["target_freight"],
                LocalDictionary.dictionary["target_sort"],
                generate_random_passenger_task_run,
                ChooseCargoTaskType,
                null);
            }
            return;
        }
        if (!level_with_sorting_hill)
        {
            ChooseCargoTaskType();
            return;
        }
        dialog_window_v2(LocalDictionary.dictionary["target_type_question"],
                LocalDictionary.dictionary["target_passenger"],
                LocalDictionary.dictionary["target_freight"],
                LocalDictionary.dictionary["target_sort"],
                null,
                ChooseCargoTaskType,
                generate_random_sorting_task_for_current_freetrain);
    }


    /// <summary>
    /// Stops time and the engine, and keeps the highest completed level number in PlayerPrefs: for
    /// scene "mission_5" with 3 stored, 5 is written. The scene name must be "mission_" followed by
    /// an integer, or int.Parse throws.
    /// </summary>
    void mission_complete_window()
    {
        timeMult = 0f;
        train.engine_force_mult = 0f;
        int levelnum = int.Parse(SceneManager.GetActiveScene().name.Replace("mission_", ""));
        int completelevel = PlayerPrefs.GetInt("MissionComplete");
        if (levelnum > completelevel)
            PlayerPrefs.SetInt("MissionComplete", levelnum);
        InvokeSaveUserPrefs();
        InvokeSavePointsPref();
        missionProgress.Complete();
        // The dialog opens 0.15 s later through Invoke by method name; the interstitial is shown
        // only above level 3 when an ad instance exists.
        Invoke("mission_complete_window_late", 0.15f);
        if ((levelnum > 3) && Advertisment.AD)
        {
            Advertisment.AD.ShowInterstitial();
        }
    }

    void mission_complete_window_late()
    {
        // Escape index 1 makes the escape key go to the next mission.
        dialog_window(LocalDictionary.dictionary["mission_done"], LocalDictionary.dictionary["restart"], LocalDictionary.dictionary["next_mission"], quick_restart, dialog_next_mission_pressed, false, false, 1, false);
    }

    void select_bot_action_type_window()
    {
        dialog_window(LocalDictionary.dictionary["ask_bot"], LocalDictionary.dictionary["ask_stop"], LocalDictionary.dictionary["ask_go_back"], set_dummy_to_stop, set_dummy_to_reverse, true, false, -1, false);
    }

    /// <summary>
    /// Waits up to 2.5 s of frame time, stopping early once the dialog panel opens. It then shows
    /// an interstitial only when mission_complete_value is at least 2.
    /// </summary>
    public IEnumerator ShowAdCoroutine()
    {
        float timeToWait = 2.5f;
        while (timeToWait > 0f)
        {
            timeToWait -= Time.deltaTime;
            if (dialog_panel.activeSelf == true)
            {
                break;
            }
            yield return null;
        }
        if ((Advertisment.AD != null) && (mission_complete_value >= 2))
        {
            Advertisment.AD.ShowInterstitial();
        }
    }

    /// <summary>
    /// Turns the selected free train into a main train taken from the pool; a configNum of -1 means
    /// no configuration fits, and nothing changes.
    /// </summary>
    private IEnumerator SetNewMaintrainCoroutine()
    {
        int configNum = trainConfigurationManager.IsConfigurationAvailable(freetrain_temp);
        if (configNum == -1)
            yield break;        
        int maintrainNum = GetMaintrainFromPool();
        yield return null;
        // The configuration is chosen by the first wagon's trainType.
        trainConfigurationManager.SetMainTrainParams(configNum, freetrain_temp.wagon_tc[0].trainType, maintrainpool[maintrainNum]);
        maintrainpool[maintrainNum].train_disabled = false;
        maintrainpool[maintrainNum].Real_wagon_count = freetrain_temp.Real_wagon_count;
        ftmaintrainpool[maintrainNum].Real_wagon_count = freetrain_temp.Real_wagon_count;
        // Each real wagon's previous main train is disabled first. Its main-train and free-train
        // links are then pointed at the pool pair, and the pool arrays receive the wagon
        // references. Its current train id becomes the pool free train's id.
        for (int i = 0; i < freetrain_temp.Real_wagon_count; i++)
        {
            if (freetrain_temp.wagon_tc[i].mt_this_train != null)
            {
                freetrain_temp.wagon_tc[i].mt_this_train.train_disabled = true;
            }
            freetrain_temp.wagon_tc[i].is_mt_train = true;
            freetrain_temp.wagon_tc[i].mt_this_train = maintrainpool[maintrainNum];
            freetrain_temp.wagon_tc[i].mtcur = maintrainpool[maintrainNum];
            maintrainpool[maintrainNum].wagon_tc[i] = freetrain_temp.wagon_tc[i];
            maintrainpool[maintrainNum].wagon[i] = freetrain_temp.wagon[i];
            freetrain_temp.wagon_tc[i].ft = ftmaintrainpool[maintrainNum];
            ftmaintrainpool[maintrainNum].wagon_tc[i] = freetrain_temp.wagon_tc[i];
            ftmaintrainpool[maintrainNum].wagon[i] = freetrain_temp.wagon[i];
            freetrain_temp.wagon_tc[i].train_id_current = ftmaintrainpool[maintrainNum].train_id;
        }
        ResetFreeTrainSelection();
        minimap(false, false);
    }

    public void SetNewMaintrain()
    {
        StartCoroutine(SetNewMaintrainCoroutine());
    }

    /// <summary>
    /// A positive trainType opens the configuration page filtered by that type; zero or a negative
    /// value opens it unfiltered.
    /// </summary>
    public void OpenConfigs(int trainType)
    {
        if (trainType > 0)
        {
            Application.OpenURL("https://configs.example/train_configurations?type=" + trainType.ToString());
        }
        else
        {
            Application.OpenURL("https://configs.example/train_configurations");
        }
    }
    void set_sort_type(int type)
    {
        sortType = type;
        close_dialog_window();
    }
    /// <summary>
    /// An inc of 1 raises the wagon's userType up to path_by_type.Length - 1; any other value
    /// lowers it down to 0. With 4 paths, the range is 0..3. The label and click sound change only
    /// when the value moves.
    /// </summary>
    void set_wagon_type(int inc)
    {
        if (inc == 1)
        {
            if (train.wagon_tc[typeIndex].userType < (braker.BR.path_by_type.Length - 1))
            {
                train.wagon_tc[typeIndex].userType++;
                text_type.text = typeString[(int)train.wagon_tc[typeIndex].userType];
                audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
            }
        }
        else
        {
            if (train.wagon_tc[typeIndex].userType > 0)
            {
                train.wagon_tc[typeIndex].userType--;
                text_type.text = typeString[(int)train.wagon_tc[typeIndex].userType];
                audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
            }
        }
    }
    void set_dummy_to_stop()
    {
        clicked_wagon.dt.ask_stop_action();
        close_dialog_window();
    }
    void set_dummy_to_reverse()
    {
        clicked_wagon.dt.ask_reverse_action();
        close_dialog_window();
    }
    /// <summary>
    /// Cuts engine force while asking; escape index 0 picks the passenger option.
    /// </summary>
    void select_target_type_window()
    {
        train.engine_force_mult = 0f;
        dialog_window(LocalDictionary.dictionary["target_type_question"], LocalDictionary.dictionary["target_passenger"], LocalDictionary.dictionary["target_freight"], set_target_to_passenger, set_target_to_freight, false, false, 0, false);
    }
    /// <summary>
    /// Releases any reserved path and restores wagon colours of a type 1 or type 2 target. It then
    /// sets currentTarget to -10, so no slot is active, and points the screen arrow at the player's
    /// own train.
    /// </summary>
    void set_target_to_passenger()
    {
        if (target_path_reserved)
        {
            pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, last_train_id);
            target_path_reserved = false;
        }
        if (currentTarget >= 0)
            if ((targets[currentTarget].type == 2) || (targets[currentTarget].type == 1))
                for (int i = 0; i < targets[currentTarget].wagons_tc.Length; i++)
                    targets[currentTarget].wagons_tc[i].set_color_by_collision_type();
        StopCoroutine("Check_Target_Pereodicaly");
        check_target_pereodicaly_running = false;
        currentTarget = -10;
        signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
        pathanalizer.displaytarget_by_num_queue(-1, 0, 1f);
        // Hides the dialog with the same steps as close_dialog_window.
        dialog_panel.SetActive(false);
        dialog_interface.alpha = 0;
        dialog_interface.blocksRaycasts = false;
        dialog_interface_box_collider.enabled = false;
        dialog_interface.interactable = false;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_freehuntpass"], 0);
    }
    void set_target_to_freight()
    {
        dialog_panel.SetActive(false);
        dialog_interface.alpha = 0;
        dialog_interface.blocksRaycasts = false;
        dialog_interface_box_collider.enabled = false;
        dialog_interface.interactable = false;
    }
    void restart_window()
    {
        train.engine_force_mult = 0f;
        dialog_window(LocalDictionary.dictionary["restart_question"], LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], quick_restart, close_dialog_window, false, false, 1, false);
    }
    /// <summary>
    /// Every "9" in the localized text is replaced by the mission number, so show_mission 12 turns
    /// each "9" into "12".
    /// </summary>
    public void switch_train_fail_window(int show_mission)
    {
        dialog_window(LocalDictionary.dictionary["locomotive_mission_pass"].Replace("9", show_mission.ToString()), LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], close_dialog_window, close_dialog_window, false, true, -1, false);
    }
    void exit_to_menu_question_window()
    {
        dialog_window(LocalDictionary.dictionary["to_menu_question"], LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], dialog_exit_to_menu_pressed, close_dialog_window, false, false, 1, false);
    }
    /// <summary>
    /// Crash braking takes the normal brake force and cruise control is turned off before prefs are
    /// saved; escape index 0 restarts.
    /// </summary>
    void mission_fail_window()
    {
        timeMult = 0f;
        train.engine_force_mult = 0f;
        train.crash_brake_force = train.brake_force;
        mission_failed = true;
        cruise_control_enabled = false;
        SaveUserPrefs();
        dialog_window(LocalDictionary.dictionary["mission_fail"], LocalDictionary.dictionary["restart"], LocalDictionary.dictionary["exit_to_menu"], quick_restart, dialog_exit_to_menu_pressed, false, false, 0, false);
    }
    void mission_fail_by_accidend_window()
    {
        timeMult = 0f;
        train.engine_force_mult = 0f;
        SaveUserPrefs();
        dialog_window(LocalDictionary.dictionary["mission_fail_accident"], LocalDictionary.dictionary["restart"], LocalDictionary.dictionary["exit_to_menu"], quick_restart, dialog_exit_to_menu_pressed, false, false, 0, false);
    }
    public void close_dialog_window()
    {
        dialog_panel.SetActive(false);
        dialog_interface.alpha = 0;
        dialog_interface.blocksRaycasts = false;
        dialog_interface_box_collider.enabled = false;
        dialog_interface.interactable = false;    
    }

    void close_dialog_window_v2()
    {
        dialog_panel_v2.SetActive(false);
    }

    /// <summary>
    /// Hides the recovery slider after 1 s through Invoke by method name.
    /// </summary>
    public void recover_slider_control_hide_invoke()
    {
        Invoke("recover_slider_control_hide", 1f);
    }

    public void recover_slider_control_hide()
    {
        recover_slider_control(0f, false);
    }

    /// <summary>
    /// SetActive is called only when the state differs, and the value is written only while the
    /// slider is shown.
    /// </summary>
    public void recover_slider_control(float value, bool active)
    {
        if (recover_parent.activeSelf != active)
            recover_parent.SetActive(active);
        if (active == true)
            recover_slider.value = value;
    }

    /// <summary>
    /// An empty name keeps the current label text.
    /// </summary>
    public void repair_slider_control(float value, bool active, string name)
    {
        if (name != "")
            txt_repair.text = name;
        if (repair_parent.activeSelf != active)
            repair_parent.SetActive(active);
        if (active == true)
            repair_slider.value = value;
    }

    /// <summary>
    /// Only one instance runs. Every delay_5sec while train_breakdown is set, a worn, moving,
    /// powered train may break down. Random.Range(-14, 1) exceeds resource with chance (1 -
    /// resource) / 15: about 3.3% at 0.5 and 6.7% at 0.
    /// </summary>
    public IEnumerator Breakdown_Coroutine()
    {
        if (breakdown_coroutine_running == true)
            yield break;
        breakdown_coroutine_running = true;
        while (train_breakdown == true)
        {
            if ((train.resource < 0.9f) && (train.speed > 5f) && (train.engine_force_cur > 0f) && (!train.contains_broken_wheels_wagon) && !breakWheelsOnBrake_running && (Random.Range(-14f, 1f) > train.resource))
                if (Random.value > 0.5)
                {
                    train.BrakedownTrain();
                    if (breakdown_help_showed == false)
                    {
                        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_breakdownhelp"], 0);
                        breakdown_help_showed = true;
                    }
                }
                else
                    if (!breakWheelsOnBrake_running)
                    StartCoroutine(BreakWheelsOnBrake(-1f));
            yield return delay_5sec;
        }
        breakdown_coroutine_running = false;
    }

    /// <summary>
    /// Runs until a wagon has broken wheels. A positive distToTarget pauses the check while the
    /// target is closer than that distance. Wheels break only under more than half brake at over
    /// 30% of max speed.
    /// </summary>
    IEnumerator BreakWheelsOnBrake(float distToTarget)
    {
        breakWheelsOnBrake_running = true;
        while (!train.contains_broken_wheels_wagon)
        {
            if ((distToTarget > 0f) && (signal_arrow_on_screen.target_dist < distToTarget))
            {
                yield return delay;
                continue;
            }
            if ((train.brake_force_mult > 0.5f) && (train.speed > train.max_speed * 0.3f))
            {
                train.BrakedownTrainWheels();
                // The speed limit display and periodic speed check are started one frame apart
                // after the wheels break.
                yield return null;
                StartCoroutine(ShowSpeedLimit(true));
                yield return null;
                StartCoroutine(Check_Speed_Pereodicaly());
                yield return null;
                if ((free_hunt_mode == true) && train.contains_broken_wheels_wagon)
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_breakdownwheelshelp"], 0, 6f);
                break;
            }
            yield return delay;
        }
        breakWheelsOnBrake_running = false;
    }

    /// <summary>
    /// All warnings share lastmessagetime. Power loss repeats at most every 30 timer units, empty
    /// fuel every 20 and low fuel below 20% every 120. Fuel at or above 20% resets the time to
    /// -100, so the next low warning shows at once.
    /// </summary>
    IEnumerator train_power_check_coroutine()
    {
        yield return fuel_check_delay;
        while (true)
        {
            if (train.is_electric) 
            {
                // The no-electricity warning needs throttle applied with almost no external force.
                if ((train.power_mult < 0.5f) && (train.engine_force_cur > 0.01f) && (Mathf.Abs(train.engine_force_ext) < 0.005f) && (timer > lastmessagetime + 30))
                {
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_noelectricity"], 1, 3);
                    lastmessagetime = timer;
                }
            }
            else
            {
                if (fuel_slider.value < 0.2f)
                {
                    if (fuel_slider.value < 0.0001f)
                    {
                        if (timer > lastmessagetime + 20)
                        {
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_nofuel"], 1, 3);
                            lastmessagetime = timer;
                        }
                    }
                    else
                    {
                        if (timer > lastmessagetime + 120)
                        {
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_lowfuel"], 1, 5);
                            lastmessagetime = timer;
                        }
                    }
                }
                else
                {
                    lastmessagetime = -100;
                }
            }
            // In free hunt, a stopped, uncollided train that needs a station or has broken wheels
            // starts repair when it stands on a type 3 station.
            if ((free_hunt_mode == true) && (train.speed < 0.1f) && (train.train_collided == false))
                if ((train.need_to_station == true) || train.contains_broken_wheels_wagon)
                    if ((train.station_type_cur == 3) && (train.repair_train_functionality_running == false) && train.check_train_point_is_on_station())
                        train.repair_train_functionality();
            yield return fuel_check_delay;
        }
    }

    /// <summary>
    /// stoptime counts check ticks while stopped, not seconds. After more than 3 ticks on a type 3
    /// station without collision, each tick adds 20 fuel while fuel is below fuel_start. It also
    /// tops up coupled non-electric main trains when all_power_status is set.
    /// </summary>
    IEnumerator train_fuel_coroutine()
    {
        fuel_coroutine_running = true;
        float stoptime = 0f;
        bool refuel = false;
        bool reload = false;
        yield return fuel_check_delay;
        while (true)
        {
            if (train.speed < 0.1f)
            {
                stoptime += 1f;
                if ((stoptime > 3f) && (train.station_type_cur == 3) && (train.train_collided == false) && train.check_train_point_is_on_station())
                {
                    if (train.fuel < train.fuel_start)
                    {
                        train.fuel += 20f;
                        refuel = true;
                    }
                    else
                    {
                        refuel = false;
                    }
                    if (train.all_power_status == true)
                    {
                        for (int i = 0; i < realMainTrainCount; i++)
                        {

                            if ((mainTrainsInCurrentTrain[i].fuel < mainTrainsInCurrentTrain[i].fuel_start) && (!mainTrainsInCurrentTrain[i].is_electric))
                                mainTrainsInCurrentTrain[i].fuel += 20f;
                        }
                    }
                    // The reload starts only once per stop; moving again resets reload, refuel and
                    // stoptime.
                    if (train.track_repair_train == true)
                    {
                        if (reload == false)
                            train.StartReload();
                        reload = true;
                    }
                    if (train.raildirtclean_train == true)
                    {
                        train.RailCleanerLoad(0.05f);
                    }

                }
            }
            else
            {
                stoptime = 0f;
                refuel = false;
                reload = false;
            }
            // The slider shows the fuel ratio only for non-electric trains. Its colour is the
            // refuel colour while refuelling, otherwise the warning colour below 20%.
            if (!train.is_electric)
                fuel_slider.value = train.fuel / train.fuel_start;
            if (!refuel)
                fuel_slider_image.color = (fuel_slider.value < 0.2f) ? fuel_warning_color : fuel_normal_color;
            else
                fuel_slider_image.color = fuel_refuel_color;
            yield return fuel_check_delay;
        }
    }
}
