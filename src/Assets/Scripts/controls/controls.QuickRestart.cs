/*
 * Resets a running level in place, without reloading the scene. quick_restart works in a fixed
 * order: it mutes audio and hides dialogs and lamps, then calls restart on the level's subsystems.
 * Next it stops and re-runs Start on trains, pools and cars. It then zeroes score, timers and the
 * coroutine "running" flags before starting the coroutines the level's modes need again. Audio
 * comes back 0.2 seconds later through EnableListener, and
 * ResetElectricityTypeAndWaterTransparency clears the remembered electricity and water values.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.AddressableAssets;
using System.Linq;
using System;
public partial class controls : MonoBehaviour, IDataPersistence {
    /// <summary>
    /// The order matters: this controller's coroutines are stopped before the running flags are
    /// cleared and before any coroutine is started again, so no stale loop survives the restart.
    /// </summary>
    private void quick_restart() {
        // Pause() is only called while the pause flag is set.
        if (pause) {
            Pause();
        }
        // The listener stays paused until EnableListener runs through the Invoke at the end, so
        // sounds set off while objects restart are not heard.
        AudioListener.pause = true;
        timeMult = 1f;
        touchtime = 0f;
        loadedFromSave = false;
        speed_limit.gameObject.SetActive(false);
        dialog_panel.SetActive(false);
        dialog_interface.alpha = 0;
        dialog_interface_box_collider.enabled = false;
        dialog_interface.interactable = false;
        mission_failed = false;
        messages_status_lamp_color.a = 0f;
        messages_lamp.color = messages_status_lamp_color;
        inverted_index_wagon_need_recalculate = true;

        connect_free_lamp.gameObject.SetActive(false);
        disconnect_status_lamp.gameObject.SetActive(false);
        allowFreeDisconnect = false;
        set_rotation_switch_controller_opacity(0f);
        if (level_with_rotation_switch)
            rotation_switch.RS.restart();
        if (level_with_sort_type_control) {
            set_sort_type_controller_opacity(0f);
        }

        pathanalizer.restart();
        // This stops only coroutines on this component; other objects stop their own below. The
        // *_running flags cleared further down let the stopped loops be started again.
        StopAllCoroutines();
        if (level_with_sorting_hill)
            braker.BR.restart();
        ScreenMessages.SM.Start();
        Messages.MES.restart();
        // These subsystems may be absent from a level and are null-checked;
        // CrashCollidersManager.CCM and Crash_FX.FX below are called without a check, so they must
        // exist.
        if (TrainChecker.TC != null) {
            TrainChecker.TC.restart();
        }

        if (Snowdrifts.SD != null) {
            Snowdrifts.SD.Restart();
        }

        if (RailDirtGenerator.RDG != null) {
            RailDirtGenerator.RDG.Restart();
        }

        if (TrackDamage.TD != null) {
            TrackDamage.TD.Restart();
        }

        if (TrackRoughness.TR != null) {
            TrackRoughness.TR.Restart();
        }

        // Cars are restarted only on levels that have RoadPaths.
        if (RoadPaths.RP != null) {
            RoadPaths.RP.restart();
            for (int i = 0; i < cars.Length; i++) {
                cars[i].StopAllCoroutines();
                cars[i].Start();
            }
        }

        last_clicked_wagon_for_repair = null;

        CrashCollidersManager.CCM.Restart();
        Crash_FX.FX.restart();
        // Every pooled pointer goes back under the pool parent and is hidden, so none stays
        // attached to a wagon from the last run.
        for (int i = 0; i < ukazatel_pool.Length; i++) {
            ukazatel_pool[i].transform.parent = ukazatel_pool_parent;
            ukazatel_pool[i].gameObject.SetActive(false);
        }

        audiomanager.SourcesParentToWorld();

        if (free_hunt_mode) {
            // Starts at 1 and stops before freehunt_target_slots_last_index, so slot 0 is kept;
            // with a last index of 4, slots 1, 2 and 3 are reset.
            for (int i = 1; i < freehunt_target_slots_last_index; i++) {
                targets[i] = new Targets(-100, -1, -1, 0f, 100f, null, "none", -100f, -100f, -100f, 0f);
            }
        }

        target_wagons_indicator.Hide();
        // Each added train's wagons are taken out of wagon_tc_dictionary before it is destroyed.
        // The dictionary is then replaced rather than changed inside the foreach, which would
        // break the enumeration.
        if (addedTrainsDictionary != null) {
            foreach (FreeTrain ft in addedTrainsDictionary.Values) {
                ft.RemoveWagonsFromDictionary(ref wagon_tc_dictionary);
                Destroy(ft.gameObject);
            }
            addedTrainsDictionary = new Dictionary<string, FreeTrain>();
        }


        for (int i = 0; i < blockers.Length; i++) {
            blockers[i].Restart();
        }


        // Finds the first object named "train" whose MainTrain is the base train. If that
        // component was disabled, it becomes the controlled train again and is switched in
        // everywhere. It must carry both MainTrain and FreeTrain; break stops after the first
        // match.
        for (int i = 0; i < trains.Length; i++) {
            if (trains[i].name == "train" && trains[i].GetComponent<MainTrain>().base_train) {
                if (!trains[i].GetComponent<MainTrain>().enabled) {
                    train = trains[i].GetComponent<MainTrain>();
                    train.connect_status = false;
                    Switch_main_train_everywhere();
                }
                trains[i].GetComponent<MainTrain>().StopAllCoroutines();
                trains[i].GetComponent<MainTrain>().Start();
                trains[i].GetComponent<FreeTrain>().StopAllCoroutines();
                trains[i].GetComponent<FreeTrain>().Start();
                break;
            }
        }
        // Restarts every other train by the component it has; the base train is skipped here
        // because it was restarted above.
        for (int i = 0; i < trains.Length; i++) {
            if (trains[i].GetComponent<MainTrain>() != null) {
                if (!trains[i].GetComponent<MainTrain>().base_train) {
                    trains[i].GetComponent<FreeTrain>().StopAllCoroutines();
                    trains[i].GetComponent<FreeTrain>().Start();
                    trains[i].GetComponent<MainTrain>().StopAllCoroutines();
                    trains[i].GetComponent<MainTrain>().Start();
                }
            } else if (trains[i].GetComponent<DummyTrain>() != null) {
                trains[i].GetComponent<DummyTrain>().StopAllCoroutines();
                trains[i].GetComponent<DummyTrain>().Start();
            } else if (trains[i].GetComponent<FreeTrain>() != null) {
                trains[i].GetComponent<FreeTrain>().StopAllCoroutines();
                trains[i].GetComponent<FreeTrain>().Start();
            }
        }
        for (int i = 0; i < freetrainpool.Length; i++) {
            freetrainpool[i].StopAllCoroutines();
            freetrainpool[i].Start();
        }

        // ftmaintrainpool is read with the same index as maintrainpool, so it must be at least as
        // long.
        for (int i = 0; i < maintrainpool.Count; i++) {
            maintrainpool[i].StopAllCoroutines();
            maintrainpool[i].Start();
            ftmaintrainpool[i].StopAllCoroutines();
            ftmaintrainpool[i].Start();
        }

        // Diesel trains show fuel as a fraction of the starting fuel: 15 of 100 gives 0.15, which
        // is under 0.2 and so gets the warning color.
        fuel_coroutine_running = false;
        if (!train.is_electric) {
            fuel_slider.value = train.fuel / train.fuel_start;
            fuel_slider_image.color = fuel_slider.value < 0.2f ? fuel_warning_color : fuel_normal_color;
        }

        recover_parent.SetActive(false);
        repair_parent.SetActive(false);

        cameracontrol.set_camera_point_from_mem();
        for (int i = 0; i < smoke_diesel_dummy.Length; i++) {
            smoke_diesel_dummy[i].restart();
        }

        for (int i = 0; i < smoke_diesel.Length; i++) {
            smoke_diesel[i].restart();
        }

        disconnect_indicator.gameObject.SetActive(false);
        cleaner.SetActive(false);
        cameracontrol.Start();
        // Looked up by name on every restart; an object with this name and component must exist in
        // the scene.
        GameObject.Find("ElectricShockGenerator").GetComponent<ElectricShockGenerator>().restart();
        disablefarobjects.restart();
        if (freeplay) {
            SavePointsPref();
        }

        // settings() is only called while the settings panel is active.
        if (settings_parent.activeSelf) {
            settings();
        }

        timer = 0f;
        timerDouble = (double)0f;
        score = 0f;
        score_add = 0;
        scoreLoad = 0f;
        currentTarget = 0;

        last_switch = -1;
        last_block_point_to_check = -1;
        last_switch_state = -1;

        horned_before_target = false;
        horned_before_go = false;

        connect_status_last = false;

        check_target_pereodicaly_running = false;
        check_sorting_hill_target_pereodicaly_running = false;
        check_not_fully_complete_sorting_targets_running = false;
        set_target_to_freetrain_unsorted_running = false;
        generate_random_sorting_task_running = false;
        generate_random_passenger_task_running = false;
        generate_random_task_running = false;
        target_path_reserved = false;
        all_target_wagons_are_connected = false;
        calculateAllPower_running = false;
        breakdown_coroutine_running = false;
        check_snow_pereodicaly_for_clean_running = false;
        check_raildirt_pereodicaly_for_clean_running = false;
        breakWheelsOnBrake_running = false;
        checkSpeedPereodicaly_running = false;
        add_train_running = false;
        penaltyForSpeeding_running = false;

        track_repair_in_progress = false;
        reversed_last_time = -1;

        cruise_control_enabled = false;

        mission_help_state = 0;

        //level restart
        for (int i = 0; i < targets.Length; i++) {
            targets[i].completeTime = -100f;
            targets[i].wagonForFreetrainReference = -1;
        }
        currentTargetArray = -1;
        if (targets_1 != null) {
            for (int i = 0; i < targets_1.Length; i++) {
                targets_1[i].completeTime = -100f;
                targets_1[i].wagonForFreetrainReference = -1;
            }
        }

        if (targets_2 != null) {
            for (int i = 0; i < targets_2.Length; i++) {
                targets_2[i].completeTime = -100f;
                targets_2[i].wagonForFreetrainReference = -1;
            }
        }


        set_shock_info(0f);

        busy_indicator.enabled = false;

        // float.MaxValue marks that no disconnect press is in progress.
        disconnect_pressed_time = float.MaxValue;
        open_door_progress.fillAmount = 0f;
        door_anim = -1f;
        verticalWasPressed = false;
        animate_camera_angle_by_key_coroutine = false;
        Animate_follow_train_running = false;
        // Chooses which delegate positions the minimap camera: following the main train, or free.
        if (minimap_follow_train_status) {
            camMinimap.minimap_reset_pos();
            camMinimap.minimap_camera_position = new CameraMinimap.delegate_minimap_camera_position(camMinimap.minimap_camera_position_to_follow_main_train);
        } else {
            camMinimap.minimap_camera_position = new CameraMinimap.delegate_minimap_camera_position(camMinimap.minimap_camera_position_to_free);
        }
        freetrain_temp = null;
        targetNumSave = -1;

        // Runs after targets and currentTarget are reset, so the first target is set up from a
        // clean state.
        Set_Target_Train_at_Start();

        set_controls_for_train_type();

        lastmessagetime = -100f;
        // This is the only coroutine started on every level; the others below depend on the
        // level's modes.
        StartCoroutine(train_power_check_coroutine());
        // StopCoroutine with a string only stops coroutines that were started by that name.
        StopCoroutine("Check_Target_Pereodicaly_For_Accident");
        locomotive_indicator.gameObject.SetActive(false);

        if (missionProgress != null)
            missionProgress.Start();

        // The help coroutine is started by name, so a method called exactly the level name
        // followed by "_help" must exist on this class. All highlight images are set to
        // transparent white.
        if (Full_level_name.Contains("mission")) {
            focus_image.enabled = false;
            StartCoroutine(Full_level_name + "_help");
            hl_color = new Color(1f, 1f, 1f, 0f);
            opened_door_image_hl.color = hl_color;
            connect_image_hl.color = hl_color;
            disconnect_image_hl.color = hl_color;
            go_image_hl.color = hl_color;
            reverse_image_hl.color = hl_color;
            stop_image_hl.color = hl_color;
            switch_image_hl.color = hl_color;
            switch_rotation_image_hl.color = hl_color;
            target_image_hl.color = hl_color;
            camera_image_hl.color = hl_color;
            horn_image_hl.color = hl_color;
            map_image_hl.color = hl_color;
            crane_image_hl.color = hl_color;
            settings_image_hl.color = hl_color;
            all_power_hl.color = hl_color;
            snowplow_hl.color = hl_color;
            repair_track_hl.color = hl_color;
            cruise_image_hl.color = hl_color;
            measure_image_hl.color = hl_color;
        }

        // The directional light goes back to its start color and intensity, except when
        // night_mode_value is 3.
        if (sediment_mode_value == 1) {
            if (night_mode_value != 3) {
                dirLight.color = dirLightColorStart;
                dirLight.intensity = dirLightIntensityStart;
            }
            StartCoroutine(SedimentControl());
        }

        if (night_mode_value != 0) {
            SetTimeOfTheDay(timeOfDay);
        }

        if (night_mode_value == 3) {
            StartCoroutine(TimeOfTheDayCoroutine());
        }

        if (train_breakdown) {
            StartCoroutine(Breakdown_Coroutine());
        }

        insidelight_lamp.gameObject.SetActive(false);
        headlight_lamp.gameObject.SetActive(false);

        // Train parameters are set after all resets, so they are not overwritten by the steps
        // above.
        train.SetParamsAtStart();
        realMainTrainCount = 0;
        soundSecondaryEngineIndex = -1;
        audiomanager.Stop_Main_Train_Sound_Secondary();

        // Forces the next check of electricity type and water transparency to see a change.
        ResetElectricityTypeAndWaterTransparency();
        Invoke(nameof(EnableListener), 0.2f);
    }

    public void ResetElectricityTypeAndWaterTransparency() {
        // water_transparent_last is set to the opposite of the current flag, so it can never match
        // it; electricity_type_last is set to 255.
        electricity_type_last = 255;
        water_transparent_last = !water_transparent;
    }

    /// <summary>
    /// Called through Invoke by its name 0.2 seconds after quick_restart and ends the audio mute
    /// set there.
    /// </summary>
    void EnableListener() {
        AudioListener.pause = false;
    }
}
