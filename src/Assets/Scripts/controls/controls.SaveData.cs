/*
 * Saves the driving session into GameData, manages a fixed pool of repair signs that attach to
 * wagons, and handles HUD toggles for lights, the settings panel, the interface signal and the
 * camera. It also runs the "all power" coroutines, which collect the other powered main trains
 * coupled into the player's train and add their traction force, and it generates random passenger
 * and sorting tasks. Much state is shared across these parts: the targets slots and currentTarget,
 * mainTrainsInCurrentTrain with realMainTrainCount, and several "_running" flags that stop a
 * coroutine from being started twice. The task generators reuse the target-switch sequence of
 * releasing the reserved path, stopping Check_Target_Pereodicaly, setting currentTarget to 1 and
 * clearing the later slots.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

public partial class controls : MonoBehaviour, IDataPersistence
{
    /// <summary>
    /// Copies live fields into the GameData being persisted. Most values are saved in every mode,
    /// but targets and train configurations are written only in free-hunt mode.
    /// </summary>
    public void SaveData(ref GameData data)
    {
        // The version is overwritten only when one was loaded, so a fresh game keeps whatever
        // version GameData already holds.
        if (loadedVersion > 0)
        {
            data.version = loadedVersion;
        }
        data.freehunt_target_slots_last_index = freehunt_target_slots_last_index;
        data.lastActivePassenderTarget = lastActivePassenderTarget;
        data.realistic_mode_value = realistic_mode_value;
        data.timer = timer;
        data.score = score;
        data.score_add = score_add;
        data.crane_mode = crane_mode;
        data.crane_mode_messages = crane_mode_messages;
        data.track_damage_mode = track_damage_mode;
        data.sortType = sortType;
        data.train_breakdown = train_breakdown;
        data.AI_trains_breakdown = AI_trains_breakdown;
        data.timeOfDay = timeOfDay;
        data.offsetX = offsetX;
        data.offsetY = offsetY;
        data.offsetXRain = offsetXRain;
        data.offsetYRain = offsetYRain;
        data.route = route;
        data.routeComplexTask = routeComplexTask;
        data.mission_help_state = mission_help_state;
        data.exeed_length_value = exeed_length_value;
        data.day_length_value = day_length_value;
        data.speeding_fines_value = speeding_fines_value;
        data.station_passenger_speed_value = station_passenger_speed_value;
        data.station_cargo_speed_value = station_cargo_speed_value;
        data.metro_speed_value = metro_speed_value;
        data.metro_station_speed_value = metro_station_speed_value;
        // Stores whether the open door progress component is enabled, not its progress value.
        data.open_door_progress_enabled = open_door_progress.enabled;
        data.check_not_fully_complete_sorting_targets_running = check_not_fully_complete_sorting_targets_running;
        data.check_not_fully_complete_sorting_targets_count = check_not_fully_complete_sorting_targets_count;
        data.cruise_control_speed = cruise_control_speed;
        data.cruise_control_enabled = cruise_control_enabled;
        // Grinder and measure wagon states are read from the train through its getters, not from
        // fields of this class.
        data.grinder_status = train.GetGrinderStatus();
        data.measure_wagon_status = train.GetTrackMeasureWagonStatus();
        data.allowFreeDisconnect = allowFreeDisconnect;
        // The pool count is saved in every mode, while the matching configuration entries below
        // exist only in free-hunt mode.
        data.maintrainpoolCount = maintrainpool.Count;
        data.currentTarget = currentTarget;
        // Only active signs are saved, each under its object name with the wagon_id of the wagon
        // it is attached to. Inactive signs are free slots that FindFreeRepairSign can hand out
        // again.
        for (int i = 0; i < ukazatel_pool.Length; i++)
        {
            if (ukazatel_pool[i].gameObject.activeSelf)
            {
                data.ukazatel_enabled.Add(ukazatel_pool[i].name, ukazatel_pool[i].tc.wagon_id);
            }
        }
        // A null or empty dictionary leaves addedTrainsGameobjectNames unset. Otherwise the names
        // follow the dictionary's value enumeration order.
        if (addedTrainsDictionary != null && addedTrainsDictionary.Count > 0)
        {
            data.addedTrainsGameobjectNames = new string[addedTrainsDictionary.Count];
            int j = 0;
            foreach (FreeTrain addedTrain in addedTrainsDictionary.Values)
            {
                data.addedTrainsGameobjectNames[j] = addedTrain.sourceName;
                j++;
            }
        }
        if (free_hunt_mode)
        {
            data.targets = new TargetsData[targets.Length];
            for (int i = 0; i < targets.Length; i++)
            {
                data.targets[i] = new TargetsData();
                data.targets[i].type = targets[i].type;
                data.targets[i].station = targets[i].station;
                data.targets[i].path = targets[i].path;
                data.targets[i].start = targets[i].start;
                data.targets[i].end = targets[i].end;
                data.targets[i].start_checked = targets[i].start_checked;
                data.targets[i].end_checked = targets[i].end_checked;
                // Targets without an object are saved with the name "none".
                if (targets[i].gameobject != null)
                {
                    data.targets[i].gameobject_name = targets[i].gameobject.name;
                }
                else
                {
                    data.targets[i].gameobject_name = "none";
                }
                data.targets[i].targetString = targets[i].targetString;
                data.targets[i].completeTime = targets[i].completeTime;
                data.targets[i].timeLimit = targets[i].timeLimit;
                data.targets[i].timeLimit2 = targets[i].timeLimit2;
                data.targets[i].timeLimit_fluctuation = targets[i].timeLimit_fluctuation;
                data.targets[i].train_id = targets[i].train_id;
                data.targets[i].wagonForFreetrainReference = targets[i].wagonForFreetrainReference;
                data.targets[i].check_free_part = targets[i].check_free_part;
                data.targets[i].direction = targets[i].direction;
                // Wagons are saved as wagon_id values so they can be looked up again through
                // GetWagonByID. A null wagon array leaves its id array unset.
                if (targets[i].wagons_tc != null)
                {
                    data.targets[i].wagons_tc_wagon_id = new int[targets[i].wagons_tc.Length];
                    for (int j = 0; j < targets[i].wagons_tc.Length; j++)
                    {
                        data.targets[i].wagons_tc_wagon_id[j] = targets[i].wagons_tc[j].wagon_id;
                    }
                }
                if (targets[i].wagons_tc_full != null)
                {
                    data.targets[i].wagons_tc_full_wagon_id = new int[targets[i].wagons_tc_full.Length];
                    for (int j = 0; j < targets[i].wagons_tc_full.Length; j++)
                    {
                        data.targets[i].wagons_tc_full_wagon_id[j] = targets[i].wagons_tc_full[j].wagon_id;
                    }
                }
            }
            // One configuration is written per maintrainpool entry, in pool order, so index i
            // lines up with maintrainpoolCount saved above.
            data.trainConfigurationData = new List<TrainConfigurationData>();
            for (int i = 0; i < maintrainpool.Count; i++)
            {
                TrainConfigurationData trainConfigurationScripted = new TrainConfigurationData();
                trainConfigurationScripted.is_electric = maintrainpool[i].is_electric;
                trainConfigurationScripted.electricity_type = maintrainpool[i].electricity_type;
                trainConfigurationScripted.is_locomotive = maintrainpool[i].is_locomotive;
                trainConfigurationScripted.allow_connection = maintrainpool[i].allow_connection;
                trainConfigurationScripted.max_speed = maintrainpool[i].max_speed;
                trainConfigurationScripted.min_derail_accel = maintrainpool[i].min_derail_accel;
                trainConfigurationScripted.max_derail_accel = maintrainpool[i].max_derail_accel;
                trainConfigurationScripted.engine_force = maintrainpool[i].engine_force;
                trainConfigurationScripted.friction_force_at_max_speed = maintrainpool[i].friction_force_at_max_speed;
                // The starting brake force is saved, not the live brake_force that
                // CalculateAllBrakePower sums.
                trainConfigurationScripted.brake_force = maintrainpool[i].brake_force_start;
                trainConfigurationScripted.koef_air_resistance = maintrainpool[i].koef_air_resistance;
                trainConfigurationScripted.koef_friction = maintrainpool[i].koef_friction;
                trainConfigurationScripted.fuel_start = maintrainpool[i].fuel_start;
                trainConfigurationScripted.engine_sound = maintrainpool[i].engine_sound;
                trainConfigurationScripted.svistok_sound = maintrainpool[i].svistok_sound;
                trainConfigurationScripted.tifon_sound = maintrainpool[i].tifon_sound;
                trainConfigurationScripted.enginePitchMin = maintrainpool[i].enginePitchMin;
                trainConfigurationScripted.enginePitchMax = maintrainpool[i].enginePitchMax;
                data.trainConfigurationData.Add(trainConfigurationScripted);
            }
        }
    }

    /// <summary>
    /// Returns null for an id that is not in wagon_tc_dictionary, so callers restoring saved wagon
    /// ids must handle missing wagons.
    /// </summary>
    public TrainCollisionMain GetWagonByID(int id)
    {
        if (wagon_tc_dictionary.ContainsKey(id))
        {
            return wagon_tc_dictionary[id];
        }
        return null;
    }
    public int GetRepairSignCount()
    {
        return ukazatel_pool.Length;
    }
    /// <summary>
    /// signnum must be a valid pool index. An inactive sign never matches, even if its tc field
    /// still refers to the given wagon.
    /// </summary>
    public bool CompareRepairSignTCWithGiven(int signnum, TrainCollisionMain tc)
    {
        if (ukazatel_pool[signnum].gameObject.activeSelf == false)
            return false;
        if (tc == ukazatel_pool[signnum].tc)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// True only while the current target is the last slot of targets and the sign sits on that
    /// target's first wagon. For example, with 6 slots, currentTarget must be 5. Any other slot, or
    /// a null or empty wagon list, gives false.
    /// </summary>
    bool CompareRepairSignTCWithTarget(int signnum)
    {
        if (currentTarget == targets.Length - 1)
        {
            if (targets[currentTarget].wagons_tc != null)
            {
                if (targets[currentTarget].wagons_tc.Length > 0)
                {
                    if (targets[currentTarget].wagons_tc[0] == ukazatel_pool[signnum].tc)
                        return true;
                    else
                        return false;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// When showing, only active signs are considered, and the sign on the current target's wagon
    /// keeps its icon hidden. When hiding, every sign in the pool, active or not, gets
    /// ShowIcon(false).
    /// </summary>
    public void ShowRepairSignsOnMap(bool show)
    {
        for (int i = 0; i < ukazatel_pool.Length; i++)
        {
            if (show)
            {
                if (ukazatel_pool[i].gameObject.activeSelf == true)
                {
                    if (CompareRepairSignTCWithTarget(i) == true)
                    {
                        ukazatel_pool[i].ShowIcon(false);
                    }
                    else
                        ukazatel_pool[i].ShowIcon(show);
                }
            }
            else
                ukazatel_pool[i].ShowIcon(show);
        }
    }
    /// <summary>
    /// Returns the first inactive sign, or -1 when every sign is in use. Callers must check for -1
    /// before passing the index to SetRepairSignToWagon.
    /// </summary>
    public int FindFreeRepairSign()
    {
        for (int i = 0; i < ukazatel_pool.Length; i++)
        {
            if (ukazatel_pool[i].gameObject.activeSelf == false)
            {
                return i;
            }
        }
        return -1;
    }
    /// <summary>
    /// Activates the sign on the wagon. The on-train sign is hidden when the wagon has collided.
    /// </summary>
    public void SetRepairSignToWagon(int signnum, TrainCollisionMain tc)
    {
        ukazatel_pool[signnum].tc = tc;
        ukazatel_pool[signnum].gameObject.SetActive(true);
        if (tc.collided == true)
        {
            ukazatel_pool[signnum].ShowSignOnTrain(false);
        }
        else
        {
            ukazatel_pool[signnum].ShowSignOnTrain(true);
        }
        // The position is computed in the wagon's local space, 7 units up and half of second_axis
        // forward. For example, second_axis 20 gives local (0, 7, 10). It is then converted to
        // world space before parenting, so the sign keeps that spot and follows the wagon
        // afterwards.
        Vector3 localpos = Vector3.zero;
        localpos.z = ukazatel_pool[signnum].tc.second_axis * 0.5f;
        localpos.y = 7f;
        ukazatel_pool[signnum].transform.position = ukazatel_pool[signnum].tc.transform.TransformPoint(localpos);
        ukazatel_pool[signnum].transform.parent = ukazatel_pool[signnum].tc.transform;
    }

    /// <summary>
    /// Calls Pause only when not already paused, so repeated calls do not toggle the pause back
    /// off.
    /// </summary>
    public void setPause()
    {
        if (pause == false)
        {
            Pause();
        }
    }

    /// <summary>
    /// Each call advances a four-step cycle. First the signal rect moves to its end position. Next
    /// the image switches to the transparent colour. Then the image goes back to opaque and the
    /// interfaces hide (alpha 0). Finally the interfaces return to alpha 0.6 and 1 and the rect
    /// goes back to its start position.
    /// </summary>
    void move_interface_signal()
    {
        if (signalrect.anchoredPosition == signalendpos)
        {
            if (transparent_interface.alpha > 0.1f)
            {
                if (cur_image.color == opaque_color)
                {
                    cur_image.color = transparent_color;
                }
                else
                {
                    cur_image.color = opaque_color;
                    transparent_interface.alpha = 0;
                    top_interface.alpha = 0;
                    pathanalizer.set_interface_objects_opacity(0);
                }
            }
            else
            {
                transparent_interface.alpha = 0.6f;
                top_interface.alpha = 1f;
                signalrect.anchoredPosition = signalstartpos;
                pathanalizer.set_interface_objects_opacity(1);
            }
        }
        else
        {
            signalrect.anchoredPosition = signalendpos;
        }
    }

    /// <summary>
    /// Toggles the settings panel. The three lamps are synced from the train on both opening and
    /// closing. When opening, each optional button is shown only if the train supports it and the
    /// mission progress or current mission meets the condition written here.
    /// </summary>
    void settings()
    {
        insidelight_lamp.gameObject.SetActive(train.insidelight_status);
        headlight_lamp.gameObject.SetActive(train.headlight_status);
        all_power_lamp.gameObject.SetActive(train.all_power_status);
        if (settings_parent.activeSelf == false)
        {
            audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
            settings_parent.SetActive(true);
            settings_lamp.gameObject.SetActive(true);
            // The inside light button requires a train that allows door opening and a nonzero
            // night_mode_value.
            if (train.allow_door_open && night_mode_value != 0)
            {
                insideLight_image.gameObject.SetActive(true);
            }
            else
            {
                insideLight_image.gameObject.SetActive(false);
            }
            if (((mission_complete_value >= 22f && free_hunt_mode == true) || currentMission == 23) || currentMission == 26)
            {
                // The measure button also needs a measuring wagon in the consist, which
                // GetTrackMeasureWagon reports as an index other than -1.
                if (train.GetTrackMeasureWagon() != -1)
                {
                    measure_track_image.gameObject.SetActive(true);
                    measure_track_image_lamp.gameObject.SetActive(train.GetTrackMeasureWagonStatus());
                }
                else
                {
                    measure_track_image.gameObject.SetActive(false);
                }
            }
            else
            {
                measure_track_image.gameObject.SetActive(false);
            }
            if ((mission_complete_value >= 22f && freeplay == true) || currentMission > 22)
            {
                cruise_control_image.gameObject.SetActive(true);
                cruise_control_image_lamp.gameObject.SetActive(cruise_control_enabled);
            }
            else
            {
                cruise_control_image.gameObject.SetActive(false);
            }
            // The grinding and rail dirt buttons first require the matching train capability, then
            // the progress or mission condition.
            if (train.grinding_train == true)
            {
                if ((mission_complete_value >= 23f && free_hunt_mode == true) || currentMission == 24)
                {
                    grinding_image.gameObject.SetActive(true);
                    grinding_image_lamp.gameObject.SetActive(train.GetGrinderStatus());
                }
                else
                {
                    grinding_image.gameObject.SetActive(false);
                }
            }
            else
                grinding_image.gameObject.SetActive(false);
            if (train.raildirtclean_train == true)
            {
                if ((mission_complete_value >= 28f && free_hunt_mode == true) || currentMission == 29)
                {
                    raildirtclean_image.gameObject.SetActive(true);
                    raildirtclean_image_lamp.gameObject.SetActive(train.GetRailCleanStatus());
                }
                else
                {
                    raildirtclean_image.gameObject.SetActive(false);
                }
            }
            else
                raildirtclean_image.gameObject.SetActive(false);
        }
        else
        {
            settings_parent.SetActive(false);
            settings_lamp.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Ignored after a collision. Otherwise it toggles the headlights and mirrors the new state on
    /// the lamp.
    /// </summary>
    void Headlight()
    {
        if (train.train_collided)
        {
            return;
        }
        audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        if (train.headlight_status == false)
        {
            train.TurnOnLights();
            headlight_lamp.gameObject.SetActive(true);
        }
        else
        {
            train.TurnOffLights();
            headlight_lamp.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only trains that allow door opening can toggle inside lights. The lamp is read back from the
    /// train after the toggle.
    /// </summary>
    void InsideLight()
    {
        if (train.train_collided)
        {
            return;
        }
        if (train.allow_door_open == true)
        {
            audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
            train.TurnOnOffInsideLights();
            insidelight_lamp.gameObject.SetActive(train.insidelight_status);
        }
    }

    /// <summary>
    /// Switching on requires a coupled train (connect_status), while switching off is allowed even
    /// when uncoupled. The status flag is flipped before the coroutine starts, so a second press
    /// already sees the new state.
    /// </summary>
    void AllPower()
    {
        if (train.train_collided)
        {
            return;
        }
        if (train.connect_status == false && train.all_power_status == false)
        {
            return;
        }
        audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        if (train.all_power_status == false)
        {
            train.all_power_status = true;
            StartCoroutine(EnableAllPower());
        }
        else
        {
            train.all_power_status = false;
            StartCoroutine(DisableAllPower());
        }
    }
    /// <summary>
    /// Collects into mainTrainsInCurrentTrain every other main train in the consist whose current
    /// engine force is at least 0.01. maxSpeedAllPower becomes the lowest max_speed among the
    /// player's train and the collected ones.
    /// </summary>
    IEnumerator EnableAllPower()
    {
        yield return null;
        realMainTrainCount = 0;
        soundSecondaryEngineIndex = -1;
        int prev_index = -1;
        maxSpeedAllPower = train.max_speed;
        bool containsDieselTrain = false;
        for (int i = 0; i < train.Real_wagon_count; i++)
        {
            if (train.wagon_tc[i].is_mt_train)
            {
                if (train.GetInstanceID() != train.wagon_tc[i].mt_this_train.GetInstanceID())
                {
                    // A wagon is compared only with the owner of the last collected wagon, so a
                    // run of adjacent wagons of one train yields a single entry.
                    if (prev_index == -1 || train.wagon_tc[prev_index].mt_this_train.GetInstanceID() != train.wagon_tc[i].mt_this_train.GetInstanceID())
                    {
                        if (train.wagon_tc[i].mt_this_train.engine_force_cur >= 0.01f)
                        {
                            mainTrainsInCurrentTrain[realMainTrainCount] = train.wagon_tc[i].mt_this_train;
                            maxSpeedAllPower = Mathf.Min(maxSpeedAllPower, train.wagon_tc[i].mt_this_train.max_speed);
                            if (mainTrainsInCurrentTrain[realMainTrainCount].is_electric == false)
                            {
                                mainTrainsInCurrentTrain[realMainTrainCount].SmokeEnableDisable(true);
                                containsDieselTrain = true;
                            }
                            mainTrainsInCurrentTrain[realMainTrainCount].SetParamsForExternalPower();
                            prev_index = i;
                            realMainTrainCount++;
                        }
                    }
                }
            }
        }
        yield return null;

        // Diesel units get smoke and start the fuel coroutine unless it already runs.
        if (containsDieselTrain == true && fuel_coroutine_running == false)
        {
            StartCoroutine("train_fuel_coroutine");
        }
        // Picks the secondary engine sound. The first unit with a different traction type wins and
        // stops the search. Otherwise the last unit with a different engine is used. For example,
        // with an electric train and units [electric with another engine, diesel], the index
        // becomes 0 and then 1, and the loop breaks.
        for (int i = 0; i < realMainTrainCount; i++)
        {
            if (train.is_electric != mainTrainsInCurrentTrain[i].is_electric)
            {
                soundSecondaryEngineIndex = i;
                break;
            }
            else
            {
                if (train.engine != mainTrainsInCurrentTrain[i].engine)
                    soundSecondaryEngineIndex = i;
            }
        }
        if (soundSecondaryEngineIndex != -1)
        {
            audiomanager.Switch_Main_Train_Sound_Secondary(mainTrainsInCurrentTrain[soundSecondaryEngineIndex].engine);
        }
        else
        {
            audiomanager.Stop_Main_Train_Sound_Secondary();
        }
        yield return null;

        // With no unit collected, all power is switched back off, so the lamp below turns off too.
        // Otherwise the headlights are re-applied and the force loop starts unless already
        // running.
        if (realMainTrainCount == 0)
        {
            train.all_power_status = false;
        }
        else
        {
            if (train.headlight_status == true)
            {
                train.TurnOnLights();
                yield return null;
            }
            if (calculateAllPower_running == false)
                StartCoroutine(CalculateAllPower());
        }

        all_power_lamp.gameObject.SetActive(train.all_power_status);
    }
    /// <summary>
    /// Turns off smoke one unit per frame, stops the secondary sound and clears the external force.
    /// The fuel coroutine is stopped only when the player's own train is electric. all_power_status
    /// was already cleared by AllPower, so CalculateAllPower ends on its next step.
    /// </summary>
    IEnumerator DisableAllPower()
    {
        soundSecondaryEngineIndex = -1;
        for (int i = 0; i < realMainTrainCount; i++)
        {
            if (mainTrainsInCurrentTrain[i].is_electric == false)
            {
                mainTrainsInCurrentTrain[i].SmokeEnableDisable(false);
            }
            yield return null;
        }
        audiomanager.Stop_Main_Train_Sound_Secondary();
        train.engine_force_ext = 0;
        if (train.is_electric == true)
        {
            if (fuel_coroutine_running == true)
            {
                StopCoroutine("train_fuel_coroutine");
                fuel_coroutine_running = false;
            }
        }
        if (train.headlight_status == true)
        {
            yield return null;
            train.TurnOnLights();
        }

        all_power_lamp.gameObject.SetActive(train.all_power_status);
    }

    /// <summary>
    /// Sums the current brake_force of the collected units, excluding the player's train. Returns 0
    /// when none are collected.
    /// </summary>
    public float CalculateAllBrakePower()
    {
        float power = 0f;
        for (int i = 0; i < realMainTrainCount; i++)
        {
            power += mainTrainsInCurrentTrain[i].brake_force;
        }
        return power;
    }
    /// <summary>
    /// Recomputes the combined external force every physics step while all power is on. When it
    /// stops, the force is zeroed and the running flag is cleared so EnableAllPower can start it
    /// again.
    /// </summary>
    IEnumerator CalculateAllPower()
    {
        calculateAllPower_running = true;
        WaitForFixedUpdate waitFixed = new WaitForFixedUpdate();
        float f;
        float e;

        float en_fon;
        byte en_id;
        byte en_id_fon;
        while (train.all_power_status == true)
        {
            train.GetElectricPowerMult(out e, out en_id, out en_fon, out en_id_fon);
            f = 0f;
            for (int i = 0; i < realMainTrainCount; i++)
            {
                // Electric units get the supply level that matches their electricity_type. When
                // both ids are equal, the unit gets the larger of e and en_fon. Otherwise a unit
                // matching en_id gets e, one matching en_id_fon gets en_fon, and any other gets 0.
                // For example, with en_id 1, en_id_fon 2, e 0.8 and en_fon 0.5, a type 2 unit uses
                // 0.5 and a type 3 unit uses 0.
                if (mainTrainsInCurrentTrain[i].is_electric)
                {
                    mainTrainsInCurrentTrain[i].power_mult = 0f;
                    if (en_id == en_id_fon)
                    {
                        if (mainTrainsInCurrentTrain[i].electricity_type == en_id)
                        {
                            f += mainTrainsInCurrentTrain[i].Force_Calculate_Ext(train.speed, train.engine_force_mult, Mathf.Max(e, en_fon));
                        }
                    }
                    else
                    {
                        if (mainTrainsInCurrentTrain[i].electricity_type == en_id)
                        {
                            f += mainTrainsInCurrentTrain[i].Force_Calculate_Ext(train.speed, train.engine_force_mult, e);
                        }
                        else
                        {
                            if (mainTrainsInCurrentTrain[i].electricity_type == en_id_fon)
                            {
                                f += mainTrainsInCurrentTrain[i].Force_Calculate_Ext(train.speed, train.engine_force_mult, en_fon);
                            }
                            else
                            {
                                f += mainTrainsInCurrentTrain[i].Force_Calculate_Ext(train.speed, train.engine_force_mult, 0f);
                            }
                        }
                    }
                }
                else
                {
                    // Non-electric units always run at a supply multiplier of 1.
                    f += mainTrainsInCurrentTrain[i].Force_Calculate_Ext(train.speed, train.engine_force_mult, 1f);
                }
            }
            train.engine_force_ext = f;
            yield return waitFixed;
        }
        train.engine_force_ext = 0f;
        calculateAllPower_running = false;
    }

    /// <summary>
    /// Advances the camera index and wraps it to 0 at cameranumber.
    /// </summary>
    void switchcamera()
    {
        cameracur++;
        if (cameracur >= cameranumber)
        {
            cameracur = 0;
        }
        cameracontrol.set_camera(cameracur);
    }
    /// <summary>
    /// Same cycling as switchcamerapoint, but without starting the sediment coroutine.
    /// </summary>
    void switchcamerapointAfterLoad()
    {
        camerapointcur++;
        if (camerapointcur >= camerapointnumber)
        {
            camerapointcur = 0;
        }
        cameracontrol.set_camera_point(camerapointcur);
        disablefarobjects.set_update_during_camera_change();

    }
    void switchcamerapoint()
    {
        // With sediment_mode_value 1 and more than 30 real wagons, the sediment coroutine starts
        // before the camera point changes.
        if (sediment_mode_value == 1)
        {
            if (train.Real_wagon_count > 30)
            {
                StartCoroutine(sediment.SetMaximumSubstractOpacityDuringFastMove());
            }
        }
        camerapointcur++;
        if (camerapointcur >= camerapointnumber)
        {
            camerapointcur = 0;
        }
        cameracontrol.set_camera_point(camerapointcur);
        disablefarobjects.set_update_during_camera_change();

    }

    /// <summary>
    /// The slider value updates on every call. Colours change only when train.shock_type differs
    /// from the cached value. Type 0 resets only the text colour and leaves the slider fill colour
    /// as it was. Other types update the cache but no colours.
    /// </summary>
    public void set_shock_info(float shockslider_value)
    {
        speed_shock_slider.value = shockslider_value;
        if (shock_type_last != train.shock_type)
        {
            shock_type_last = train.shock_type;
            switch (shock_type_last)
            {
                case 0:
                    txt_speed.color = default_text_color;
                    break;
                case 1:
                    txt_speed.color = positive_shock_color;
                    speed_shock_slider_progress_image.color = positive_shock_color;
                    break;
                case -1:
                    txt_speed.color = negative_shock_color;
                    speed_shock_slider_progress_image.color = negative_shock_color;
                    break;
                default:
                    break;
            }
           
        }
        
    }

    /// <summary>
    /// Returns whatever the time label currently shows.
    /// </summary>
    public string get_current_time()
    {
        return txt_time.text;
    }

    /// <summary>
    /// Slot 2 counts for any non-negative type, and slot 1 only for type 0. Each also needs
    /// completeTime below -99.
    /// </summary>
    public bool checked_random_task_exist()
    {
        bool task_exists = false;
        if (targets[2].type >= 0)
        {
            if (targets[2].completeTime < -99f)
            {
                task_exists = true;
            }
        }
        if (targets[1].type == 0)
        {
            if (targets[1].completeTime < -99f)
            {
                task_exists = true;
            }
        }
        return task_exists;
    }

    /// <summary>
    /// The dialog closes right away while the coroutine goes on generating two tasks with no
    /// excluded previous station.
    /// </summary>
    void generate_random_passenger_task_run()
    {
        target_wagons_indicator.Hide();
        StartCoroutine(generate_random_passenger_task(2, -1));
        close_dialog_window_v2();
    }

    /// <summary>
    /// Returns at once if a run is already active or the train cannot open doors. The active target
    /// is captured before any slot is overwritten, so its path reservation can still be released
    /// afterwards.
    /// </summary>
    public IEnumerator generate_random_passenger_task(int number_of_tasks, int last_station)
    {
        if (generate_random_passenger_task_running == true)
        {
            yield break;
        }
        if (train.allow_door_open == false)
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_use_passenger"], 1, 5f, true);
            yield break;
        }
        generate_random_passenger_task_running = true;
        yield return null;
        var reserved_target = currentTarget >= 0 ? targets[currentTarget] : null;
        for (int i = 0; i < number_of_tasks; i++)
        {
            bool task_not_generated = true;
            int target_num = i + 1;
            // A single-task run fills slot 1 and avoids the station in slot 2. When slot 1 is
            // current, it fills slot 2 and avoids slot 1's station instead. The last_station
            // argument is replaced in both cases.
            if (number_of_tasks == 1)
            {
                last_station = targets[2].station;
                if (currentTarget == 1)
                {
                    last_station = targets[1].station;
                    target_num = 2;
                }
            }
            // Each slot gets up to 199 attempts, and every rejected attempt waits one frame. On
            // failure, slots filled earlier in this run stay filled.
            int count = 0;
            while (task_not_generated)
            {
                count++;
                if (count > 199)
                {
                    if (messagesPanel.activeSelf == true)
                    {
                        messages();
                    }
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_not_generated"], 1, 5f, true);
                    generate_random_passenger_task_running = false;
                    yield break;
                }
                // Random.Range with ints excludes its upper bound. For a station array of length
                // 10, path_random is drawn from 0 to 3, made even (0 or 2), and the point is read
                // at index 0 or 4.
                int st_random = UnityEngine.Random.Range(0, pathanalizer.stations.Length - 1);
                int path_random = UnityEngine.Random.Range(0, pathanalizer.stations[st_random].Length / 2 - 1);
                if (path_random % 2 == 1)
                    path_random--;
                int p_ran = pathanalizer.stations[st_random][path_random * 2];
                // Electric trains need at least 0.5 electricity of their type at the point. Other
                // trains reject points whose electricity type is 3.
                if (train.is_electric == true)
                {
                    if (pathanalizer.get_current_point_electricity(p_ran, train.electricity_type) < 0.5f)
                    {
                        yield return null;
                        continue;
                    }
                }
                else if (pathanalizer.get_current_point_electricity_type(p_ran) == 3)
                {
                    yield return null;
                    continue;
                }
                // Station numbers are one more than the station index. The station of the previous
                // target and the station the train is at are both rejected.
                if (st_random + 1 == last_station || st_random + 1 == train.station_number_cur)
                {
                    yield return null;
                    continue;
                }
                if (Mathf.Abs(pathanalizer.station_border[p_ran]) != 1)
                {
                    yield return null;
                    continue;
                }
                if (pathanalizer.station_type[p_ran][0] != 1 && pathanalizer.station_type[p_ran][0] != 2)
                {
                    yield return null;
                    continue;
                }
                // The platform must exceed the effective train length plus 2. That length is
                // reduced by the larger of lengthExceeding and exeed_length_value_meters. For
                // example, length 120 and exceedance 20 give 100, so the platform must be longer
                // than 102.
                float le = train.length;
                if (Mathf.Max(train.lengthExceeding, exeed_length_value_meters) > 0f)
                {
                    le -= Mathf.Max(train.lengthExceeding, exeed_length_value_meters);
                }
                if (pathanalizer.calculate_station_legth(st_random, path_random) <= le + 2f)
                {
                    yield return null;
                    continue;
                }
                else
                {
                    // The slot becomes a fresh type 0 target at this station, with no wagon lists.
                    // The chosen station becomes last_station so the next slot avoids it.
                    targets[target_num] = new Targets(0, st_random + 1, -1, 0f, 100f, null, "none", -100f, -100f, -100f, 0f, false);
                    if (targets[target_num].wagons_tc != null)
                    {
                        targets[target_num].wagons_tc = null;
                        targets[target_num].wagons_tc_full = null;
                    }
                    last_station = st_random + 1;
                    task_not_generated = false;
                    yield return null;
                }
            }
        }
        // Only the two-task run switches the active target. It releases the old reservation, stops
        // the periodic check started by name, makes slot 1 current, and resets slots 3 up to
        // freehunt_target_slots_last_index - 1.
        if (number_of_tasks == 2)
        {
            if (target_path_reserved == true && reserved_target != null)
            {
                pathanalizer.dereserve_station_path(reserved_target.station, reserved_target.path, last_train_id);
                target_path_reserved = false;
            }
            StopCoroutine("Check_Target_Pereodicaly");
            check_target_pereodicaly_running = false;
            yield return null;
            currentTarget = 1;
            pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1f);
            signal_arrow_on_screen.Set_Train_to_Display(null);
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_generated"], 0, 5f, true);
            for (int i = 3; i < freehunt_target_slots_last_index; i++)
            {
                targets[i] = new Targets(-100, -1, -1, 0f, 100f, null, "none", -100f, -100f, -100f, 0f, false);
            }
            yield return null;
            messages();
        }
        generate_random_passenger_task_running = false;
    }

    /// <summary>
    /// Overwrites the second-to-last slot with a type 11 target. generate_raildirt_clean_task below
    /// does the same with type 16.
    /// </summary>
    public void generate_snow_clean_task()
    {
        targets[targets.Length - 2] = new Targets(11, -1, -1, 0f, 100f, null, "none", -100f, -100f, -100f, 0f, false);
    }

    public void generate_raildirt_clean_task()
    {
        targets[targets.Length - 2] = new Targets(16, -1, -1, 0f, 100f, null, "none", -100f, -100f, -100f, 0f, false);
    }

    /// <summary>
    /// Counts the boundaries where the wagon type changes. For example, types [1,1,2,2,1] give 2.
    /// It reads wagon 0 unconditionally, so the free train must have at least one wagon.
    /// </summary>
    int calculate_num_of_type_changes()
    {
        int num = 0;
        byte type_type = freetrain_temp.wagon_tc[0].type;
        for (int i = 1; i < freetrain_temp.Real_wagon_count; i++)
        {
            if (type_type != freetrain_temp.wagon_tc[i].type)
            {
                type_type = freetrain_temp.wagon_tc[i].type;
                num++;
            }
        }
        return num;
    }

    void generate_random_sorting_task_for_current_freetrain()
    {
        target_wagons_indicator.Hide();
        // Started by string name, which is the form a later StopCoroutine with that name can stop.
        StartCoroutine("generate_random_sorting_task");
        close_dialog_window_v2();
    }

    /// <summary>
    /// Returns at once if a run is active. Otherwise it resets the colours of the previous sorting
    /// wagons, then uses a free train the player preselected or searches for a random one.
    /// </summary>
    public IEnumerator generate_random_sorting_task()
    {
        if (generate_random_sorting_task_running == true)
        {
            yield break;
        }
        generate_random_sorting_task_running = true;
        if (targets[1].wagons_tc_full != null)
        {
            for (int i = 0; i < targets[1].wagons_tc_full.Length; i++)
            {
                targets[1].wagons_tc[i].set_free_to_defaultcolor();
            }
        }
        bool preselected_freetrain = false;
        if (freetrain_temp != null)
        {
            int num_of_type_change = calculate_num_of_type_changes();
            preselected_freetrain = true;
            // A preselected train that is already sorted (no type changes) is refused, unless
            // level_with_sort_type_control is set.
            if (num_of_type_change == 0)
            {
                if (level_with_sort_type_control == false)
                {
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_no_need_sort"], 1, 5f, true);
                    generate_random_sorting_task_running = false;
                    yield break;
                }
            }
        }
        else
        {
            // The random search picks objects named with FreeTrain and needs more than porog type
            // changes. After 50 counted attempts the threshold drops to 1, and after 100 the
            // search gives up. Picks of inactive trains skip count++, so they do not use up
            // attempts.
            int num_of_type_change = -1;
            int count = 0;
            int porog = 3;
            bool freetrain_not_selected = true;
            while (freetrain_not_selected)
            {
                int rand_train_num = UnityEngine.Random.Range(0, trains.Length - 1);
                if (trains[rand_train_num].name.Contains("FreeTrain"))
                {
                    freetrain_temp = trains[rand_train_num].GetComponent<FreeTrain>();
                    if (!freetrain_temp.isActiveAndEnabled)
                    {
                        yield return null;
                        continue;
                    }
                    num_of_type_change = calculate_num_of_type_changes();
                    if (num_of_type_change > porog)
                    {
                        freetrain_not_selected = false;
                        break;
                    }
                }
                yield return null;
                count++;
                if (count > 50)
                {
                    porog = 1;
                    if (count > 100)
                    {
                        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_not_generated"], 1, 5f, true);
                        generate_random_sorting_task_running = false;
                        yield break;
                    }
                }
            }
        }
        yield return null;


        // When every wagon's ft equals its ftcur, the target refers to that free train's object.
        // Otherwise target_string lists each distinct ft name, each preceded by a space.
        string target_string = "";
        bool check_if_wagons_from_the_same_freetrain = true;
        for (int i = 0; i < freetrain_temp.Real_wagon_count; i++)
        {
            if (freetrain_temp.wagon_tc[i].ft != freetrain_temp.wagon_tc[i].ftcur)
            {
                check_if_wagons_from_the_same_freetrain = false;
                break;
            }
        }
        if (!check_if_wagons_from_the_same_freetrain)
        {
            for (int i = 0; i < freetrain_temp.Real_wagon_count; i++)
            {
                if (target_string.Contains(freetrain_temp.wagon_tc[i].ft.name) == false)
                {
                    target_string = target_string + " " + freetrain_temp.wagon_tc[i].ft.name;
                }
            }
        }
        yield return null;
        var reserved_target = currentTarget >= 0 ? targets[currentTarget] : null;
        if (check_if_wagons_from_the_same_freetrain == true)
        {
            targets[1] = new Targets(2, -1, -1, 0f, 100f, freetrain_temp.gameObject, freetrain_temp.gameObject.name, -100f, -100f, -100f, 0f, false);
        }
        else
        {
            targets[1] = new Targets(2, -1, -1, 0f, 100f, null, target_string, -100f, -100f, -100f, 0f, false);
        }
        // Slot 1 (type 2) and slot 2 (type 10) each get a copy of the first Real_wagon_count wagon
        // references. wagons_tc_full refers to the same array as wagons_tc, not a second copy.
        targets[1].wagons_tc = new TrainCollisionMain[freetrain_temp.Real_wagon_count];

        Array.Copy(freetrain_temp.wagon_tc, targets[1].wagons_tc, freetrain_temp.Real_wagon_count);
        targets[1].wagons_tc_full = targets[1].wagons_tc;
        yield return null;
        targets[2] = new Targets(10, -1, -1, 0f, 100f, null, freetrain_temp.name, -100f, -100f, -100f, 0f, false);
        targets[2].wagons_tc = new TrainCollisionMain[freetrain_temp.Real_wagon_count];
        Array.Copy(freetrain_temp.wagon_tc, targets[2].wagons_tc, freetrain_temp.Real_wagon_count);
        targets[2].wagons_tc_full = targets[2].wagons_tc;
        yield return null;

        // The same target switch as the passenger generator, followed by set_target_to_freetrain.
        if (target_path_reserved == true && reserved_target != null)
        {
            pathanalizer.dereserve_station_path(reserved_target.station, reserved_target.path, last_train_id);
            target_path_reserved = false;
        }
        StopCoroutine("Check_Target_Pereodicaly");
        check_target_pereodicaly_running = false;
        currentTarget = 1;
        pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1f);
        set_target_to_freetrain();
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_generated"], 0, 5f, true);
        yield return null;
        for (int i = 3; i < freehunt_target_slots_last_index; i++)
        {
            targets[i] = new Targets(-100, -1, -1, 0f, 100f, null, "none", -100f, -100f, -100f, 0f, false);
        }
        yield return null;

        target_wagons_indicator.Hide();
        // A preselected train returns to the minimap, while a random one opens messages.
        // freetrain_temp is cleared so the next run searches anew unless a train is preselected
        // again.
        if (preselected_freetrain == true)
        {
            minimap(false, false);
        }
        else
        {
            messages();
        }
        freetrain_temp = null;
        generate_random_sorting_task_running = false;
    }
}
