/*
 * Runs the minimap overlay and the horn for the controls class. Opening the map pauses time and
 * audio, shows the map layers, and picks which target marker, hazard icons and free-hunt route to
 * show from the current target's type. Clicking a wagon on the map either switches the player into
 * another train inside its own consist, or finds the target entry tied to the clicked train,
 * places up to the available freetrain markers and reopens the map centred there with context
 * buttons. The raycast helpers share the ray and horn_hit fields, so each call overwrites the last
 * hit. Horn scoring and the dummy-train reaction are built on those fields.
 */
using UnityEngine;
using UnityEngine.UI; 
using UnityEngine.EventSystems;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using TMPro;

public partial class controls : MonoBehaviour, IDataPersistence {

    /// <summary>
    /// Toggles the overlay: if it is open and force_show is false it closes, otherwise it
    /// (re)opens. force_show lets callers refresh an already open map without closing it. With
    /// display_freetrain_target true, the freetrain markers are shown instead of the current target
    /// marker.
    /// </summary>
    private void minimap(bool display_freetrain_target, bool force_show = false)
    {
        // The messages and add-train panels are each handed to their own method first, whenever
        // they are open.
        if (messagesPanel.activeSelf)
        {
            messages();
        }
        if (addTrainPanel.activeSelf)
        {
            AddTrainPanel();
        }
        if(minimap_enabled && force_show ==false)
        {
            //deactivate
            Time.timeScale = 1;
            // Closing undoes the pause set on opening: timeScale goes back to 1 just above and
            // audio resumes.
            AudioListener.pause = false;
            minimap_enabled = false;
            minimap_button_btn_2.gameObject.SetActive(false);
            minimap_button_btn_3.gameObject.SetActive(false);
            minimap_button.SetActive(false);
            minimapCamera.SetActive(false);
            minimapTarget.SetActive(false);
            minimapBackground.SetActive(false);
            minimapMainTrain.SetActive(false);
            minimapTargetDummyTrain.SetActive(false);
            minimapMap.SetActive(false);
            // Freetrain markers are only hidden here. Their positions are kept until
            // show_wagon_target rewrites them.
            for(int i = 0; i< minimapFreetrainDisplayTarget.Length; i++)
            {
                minimapFreetrainDisplayTarget[i].gameObject.SetActive(false);
            }
            // Icons are only hidden when the lamp is on, because they are only shown while it is
            // on.
            if (show_icons_lamp.gameObject.activeSelf)
            {
                minimap_show_icons(false);
            }
            pathanalizer.show_route_on_map(false);
        }
        else
        {
            //activate
            Time.timeScale = 0;
            // The game stays frozen while the map is open: timeScale was set to 0 just above, and
            // listener audio is paused too.
            AudioListener.pause = true;
            minimap_enabled = true;
            minimapCamera.SetActive(true);
            if (show_icons_lamp.gameObject.activeSelf)
            {
                minimap_show_icons(true);
            }
            // A marker left at Vector3.zero is an unused slot (show_wagon_target zeroes spare
            // slots), so only markers with a real position are shown.
            if (display_freetrain_target)
            {
                for(int i = 0; i< minimapFreetrainDisplayTarget.Length; i++)
                {
                    if (minimapFreetrainDisplayTarget[i].transform.position != Vector3.zero)
                    {
                        minimapFreetrainDisplayTarget[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        minimapFreetrainDisplayTarget[i].gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                // Outside free hunt the target marker is always shown. In free hunt it needs a
                // connected train and currentTarget above 0.
                if((free_hunt_mode && train.connect_status==true && currentTarget > 0) || !free_hunt_mode)
                {
                    minimapTarget.SetActive(true);
                }
                // currentTarget below 0 means no target, and this guard keeps the targets indexing
                // below in range.
                if(currentTarget >= 0)
                {
                    if (free_hunt_mode)
                    {
                        // In free hunt, a type 8 target shows its marker only while the first
                        // wagon of that target is active.
                        if(targets[currentTarget].type == 8 && targets[currentTarget].wagons_tc[0].gameObject.activeSelf)
                        {
                            minimapTarget.SetActive(true);
                        }

                        // Target slots 1 and 2 always show the marker in free hunt.
                        if(currentTarget == 1 || currentTarget == 2)
                        {
                            minimapTarget.SetActive(true);
                        }
                        if(targets[currentTarget].type == 11)
                        {
                            // GetFirstSnowdriftNotClear returns -1 once every drift is cleared.
                            // Otherwise the camera and the signal arrow both move to that first
                            // drift.
                            int first_not_clear = Snowdrifts.SD.GetFirstSnowdriftNotClear();
                            if(first_not_clear != -1)
                            {
                                Snowdrifts.SD.SetDriftsToSelected();
                                camMinimap.minimap_set_camera_to_pos(Snowdrifts.SD.GetSnowdriftPosition(first_not_clear));
                                pathanalizer.target_pos_for_signal_arrow = Snowdrifts.SD.GetSnowdriftPosition(first_not_clear);
                                minimapTarget.SetActive(true);
                            }
                        }
                        if (targets[currentTarget].type == 16)
                        {
                            // Same as the type 11 case, but for rail dirt: the first uncleared
                            // spot centres the camera and sets the arrow target.
                            int first_not_clear = RailDirtGenerator.RDG.GetFirstRailDirtNotClear();
                            if (first_not_clear != -1)
                            {
                                RailDirtGenerator.RDG.SetDriftsToSelected();
                                camMinimap.minimap_set_camera_to_pos(RailDirtGenerator.RDG.GetRailDirtPosition(first_not_clear));
                                pathanalizer.target_pos_for_signal_arrow = RailDirtGenerator.RDG.GetRailDirtPosition(first_not_clear);
                                minimapTarget.SetActive(true);
                            }
                        }
                    }
                    // Types 12 and 14 show the marker whether or not free hunt is on.
                    if(targets[currentTarget].type == 12)
                    {
                        minimapTarget.SetActive(true);
                    }
                    if (targets[currentTarget].type == 14)
                    {
                        minimapTarget.SetActive(true);
                    }
                }
            }
            // The zoom hint stays visible until the zoom has been used once, and never appears in
            // freeplay.
            if (!map_zoom_was_used && !freeplay)
            {
                txt_use_zoom.gameObject.SetActive(true);
            }
            else
            {
                txt_use_zoom.gameObject.SetActive(false);
            }
            minimapBackground.SetActive(true);
            minimapMainTrain.SetActive(true);
            if (showDummyTrainOnMap)
            {
                minimapTargetDummyTrain.SetActive(true);
            }
            minimapMap.SetActive(true);
            // In follow mode the camera is put back on the train each time the map opens.
            if (minimap_follow_train_status)
            {
                camMinimap.minimap_reset_pos();
            }
            //freehunt route show
            bool show = false;
            // The route shows only in free hunt when currentTarget is strictly between 0 and
            // freehunt_target_slots_last_index. It also needs slots 1 and 2 to both be type 2, or
            // slots 2 and 3 to both be type 1. Example: currentTarget 2 with targets[1] and
            // targets[2] both type 2 shows the route.
            if(free_hunt_mode && currentTarget>0 && currentTarget < freehunt_target_slots_last_index)
            {
                if((targets[1].type == 2 && targets[2].type == 2) || (targets[2].type == 1 && targets[3].type == 1) )
                {
                    show = true;
                }
            }
            // Passing false still matters, because it clears a route left visible from an earlier
            // opening.
            pathanalizer.show_route_on_map(show);
        }
    }

    /// <summary>
    /// The lamp's active state is the stored on/off flag for icons. minimap() reads it when opening
    /// and closing.
    /// </summary>
    private void switch_icons()
    {
        if (show_icons_lamp.gameObject.activeSelf)
        {
            show_icons_lamp.gameObject.SetActive(false);
            minimap_show_icons(false);
        }
        else
        {
            show_icons_lamp.gameObject.SetActive(true);
            minimap_show_icons(true);
        }
    }

    /// <summary>
    /// Shows or hides all hazard icons on the map. The singletons are null-checked because a level
    /// may not contain them.
    /// </summary>
    private void minimap_show_icons(bool show)
    {
        if (show)
        {
            if(TrackRoughness.TR != null)
            {
                TrackRoughness.TR.ShowIcons();
            }
            if (TrackDamage.TD != null)
            {
                TrackDamage.TD.ShowIcons();
            }
            for (int i = 0; i < blockers.Length; i++)
            {
                blockers[i].ShowIconOnMap(true);
            }
            // Repair signs, drifts and rail dirt are only shown in free hunt. Outside it the
            // repair signs are hidden.
            if (free_hunt_mode)
            {
                ShowRepairSignsOnMap(true);
                if (Snowdrifts.SD != null)
                {
                    bool show_drifts = true;
                    // When the current target is type 11, the drift icons are left unchanged here,
                    // since minimap() has already selected the drifts for that target.
                    if (currentTarget >= 0 && targets[currentTarget].type == 11)
                    {
                        show_drifts = false;
                    }
                    if (show_drifts)
                    {
                        int first_not_clear = Snowdrifts.SD.GetFirstSnowdriftNotClear();
                        // Only the first uncleared drift gets an icon. When none remain (-1), the
                        // icon is hidden using index 0.
                        if (first_not_clear != -1)
                        {
                            Snowdrifts.SD.ShowMinimapIcon(true, first_not_clear);
                        }
                        else
                        {
                            Snowdrifts.SD.ShowMinimapIcon(false, 0);
                        }
                    }
                }
                if(RailDirtGenerator.RDG != null)
                {
                    bool show_raildirt = true;
                    // Rail dirt follows the snowdrift rule, with type 16 as the target that leaves
                    // its icons unchanged here.
                    if (currentTarget >= 0 && targets[currentTarget].type == 16)
                    {
                        show_raildirt = false;
                    }
                    if (show_raildirt)
                    {
                        int first_not_clear = RailDirtGenerator.RDG.GetFirstRailDirtNotClear();
                        if (first_not_clear != -1)
                        {
                            RailDirtGenerator.RDG.ShowMinimapIcon(true, first_not_clear);
                        }
                        else
                        {
                            RailDirtGenerator.RDG.ShowMinimapIcon(false, 0);
                        }
                    }
                }
            }
            else
            {
                ShowRepairSignsOnMap(false);
            }
            // After the general ShowIcons calls, a type 12 or type 14 target also calls the
            // ShowIcons overload with that target's station.
            if (currentTarget >= 0)
            {
                if(targets[currentTarget].type == 12)
                {
                    TrackDamage.TD.ShowIcons(targets[currentTarget].station);
                }
                if (targets[currentTarget].type == 14)
                {
                    TrackRoughness.TR.ShowIcons(targets[currentTarget].station);
                }
            }
        }
        else
        {
            // Hiding covers every icon source, regardless of mode or target.
            if (TrackRoughness.TR != null)
            {
                TrackRoughness.TR.HideIcons();
            }
            if (TrackDamage.TD != null)
            {
                TrackDamage.TD.HideIcons();
            }
            if (Snowdrifts.SD != null)
            {
                Snowdrifts.SD.ShowMinimapIcon(false, 0);
            }
            if (RailDirtGenerator.RDG != null)
            {
                RailDirtGenerator.RDG.ShowMinimapIcon(false, 0);
            }
            ShowRepairSignsOnMap(false);
            for (int i = 0; i < blockers.Length; i++)
            {
                blockers[i].ShowIconOnMap(false);
            }
            for (int i = 0; i < blockers.Length; i++)
            {
                blockers[i].ShowIconOnMap(false);
            }
        }

    }

    /// <summary>
    /// Clicks are ignored while the animation coroutine is running, so two animations never
    /// overlap. Otherwise the status flips at once and the coroutine animates toward the new state.
    /// </summary>
    private void minimap_follow_train()
    {
        if (Animate_follow_train_running)
        {
            return;
        }
        if (minimap_follow_train_status)
        {
            minimap_follow_train_status = false;
            StartCoroutine(Animate_follow_train(false));
        }
        else
        {
            minimap_follow_train_status = true;
            StartCoroutine(Animate_follow_train(true));
        }
    }

    /// <summary>
    /// The result is stored in horn_hit through the shared ray. A layer mask of -1 includes every
    /// layer.
    /// </summary>
    public bool Raycast(Vector3 pos, Vector3 dir, float length)
    {
        ray.origin = pos;
        ray.direction = dir;
        if (Physics.Raycast(ray, out horn_hit, length,-1))
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Same as Raycast, except ~mask leaves out the layers set in mask.
    /// </summary>
    public bool RaycastMaked(Vector3 pos, Vector3 dir, float length)
    {
        ray.origin = pos;
        ray.direction = dir;
        if (Physics.Raycast(ray, out horn_hit, length, ~mask))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Casts 20 units ahead from the lead wagon at horn height. The direction is wagon_pos minus
    /// wagon_pos_2 of the first wagon. It returns true, and shows the horn prompt, only when the
    /// hit is the lead wagon of a dummy train that has not collided.
    /// </summary>
    private bool horn_helper()
    {
        ray.origin = train.wagon_pos[0] + horn_height;
        ray.direction = (train.wagon_pos[0] - train.wagon_pos_2[0]);
        if (Physics.Raycast(ray, out horn_hit, 20f, ~mask))
        {
            if (horn_hit.collider.CompareTag("wagon"))
            {
                // dt is the dummy train that owns the hit wagon's TrainCollisionMain.
                horn_dummy = horn_hit.collider.GetComponent<TrainCollisionMain>().dt;
                if (horn_dummy != null)
                {
                    // Only a hit on the dummy's first wagon counts, not a hit on any wagon behind
                    // it.
                    if (horn_hit.collider.gameObject == horn_dummy.wagon[0].gameObject)
                    {
                        if (horn_dummy.train_collided == false)
                        {
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_horn_to_ask"], 0, 5, true);
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    private void horn_action()
    {
        ray.origin = train.wagon_pos[0] + horn_height;
        ray.direction = (train.wagon_pos[0] - train.wagon_pos_2[0]);
        // Same ray as horn_helper, but with 200 units of reach, so distant dummy trains can still
        // react.
        if (Physics.Raycast(ray, out horn_hit, 200f, ~mask))
        {
            if (horn_hit.collider.CompareTag("wagon"))
            {
                horn_dummy = horn_hit.collider.GetComponent<TrainCollisionMain>().dt;
                if (horn_dummy != null)
                {
                    // This is a squared distance, with no square root. A hit 10 units away passes
                    // 100 to the dummy's horn_action.
                    float distance = Vector3.SqrMagnitude(train.wagon_pos[0] + horn_height - horn_hit.point);
                    // The dummy reacts only when the hit collider's rigidbody is its first wagon.
                    if (horn_dummy.wagon[0] == horn_hit.collider.attachedRigidbody)
                    {
                        horn_dummy.horn_action(train.cur, train.train_id, distance);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the free distance ahead of the train, or 1000 if nothing is hit within 1000. The ray
    /// starts raised by height, but the distance is measured from the unraised wagon_pos[0], minus
    /// the first axis offset. Example: a hit 50 away with first_axis_distance[0] of 5 returns 45.
    /// </summary>
    private float CheckPathFreeDistanceByRay(float height)
    {
        float length = 1000;
        Vector3 CheckRayHeight = new Vector3(0, height, 0);
        ray.origin = train.wagon_pos[0] + CheckRayHeight;
        ray.direction = (train.wagon_pos[0] - train.wagon_pos_2[0]);
        if (Physics.Raycast(ray, out horn_hit, length, ~mask))
        {
            length = Vector3.Distance(horn_hit.point, train.wagon_pos[0]) - train.first_axis_distance[0];
        }
        return length;
    }
    //horn : types of signal: 0 - save timer for horn_last_time, 1 - play horn sound, 2- play whistle sound
    private void horn(int type)
    {
        // A collided train can't sound the horn for any type.
        if (train.train_collided)
        {
            return;
        }
        if (type == 0)
        {
            // Type 0 marks the press. Each bonus is scored once per flag: once while nearly
            // stopped (speed below 0.1), and once above speed 5 with the target distance between
            // 0.05 and 0.45.
            if(train.speed < 0.1f && horned_before_go == false)
            {
                horned_before_go = true;
                score_add += score_horn;
            }
            if (train.speed > 5.0f && horned_before_target == false && signal_arrow_on_screen.target_dist < 0.45f && signal_arrow_on_screen.target_dist > 0.05f)
            {
                horned_before_target = true;
                score_add += score_horn;
            }
            // Recording the press time and clearing horned re-arms types 1 and 2 for this press.
            horn_last_time = timer;
            horned = false;
        }
        // Type 1 plays the horn once, only after more than 0.2 s since the last type 0. The horned
        // flag blocks repeats until the next type 0.
        if (type == 1 && timer > (horn_last_time + 0.2f) && !horned)
        {
            // -1 means the train has no main-train wagon, so no sound is played and the dummy is
            // not notified.
            int first_main_train_wagon = train.GetFirstMainTrainWagon();
            if(first_main_train_wagon != -1)
            {
                audiomanager.Play_Positional_Sound_Parented(train.tifon, train.wagon[first_main_train_wagon].gameObject, audiomanager.max_main_sound_distance, 1);
                horned = true;
                horn_action();
            }
        }
        //long horn - click and hold
        if (type == 2 && timer < (horn_last_time + 0.2f))
        {
            // Type 2 plays the whistle only within 0.2 s of the last type 0. It has no horned
            // flag, so every call inside that window plays it.
            int first_main_train_wagon = train.GetFirstMainTrainWagon();
            if (first_main_train_wagon != -1)
            {
                audiomanager.Play_Positional_Sound_Parented(train.svistok, train.wagon[first_main_train_wagon].gameObject, audiomanager.max_main_sound_distance, 0.8f);
                horn_action();
            }
        }
    }

    /// <summary>
    /// For switch to another game from the same session
    /// </summary>
    public void SetTrainAfterLoad(MainTrain mt)
    {
        // The new train is assigned first, so that Switch_main_train_everywhere and the checks
        // below read the loaded train. The disconnect indicator shows only when the train is
        // connected and connection is allowed.
        train = mt;
        Switch_main_train_everywhere();
        disconnect_indicator.gameObject.SetActive(train.connect_status && train.allow_connection);
        cameracontrol.SetSmoothZero();
        StartCoroutine(cameracontrol.SetPositionAfterLoad());
        disablefarobjects.fast_enable_after_load();
        disablefarobjects.set_update_during_camera_change();
        // A powered train is brought back up by the EnableAllPower coroutine. An unpowered one has
        // its external engine force zeroed.
        if (train.all_power_status)
        {
            StartCoroutine(EnableAllPower());
        }
        else
        {
            train.engine_force_ext = 0;
        }
    }

    private void RemoveFreetrainFromMap()
    {
        // After hiding the train and clearing the selection, minimap(false, false) toggles the
        // map, which closes it if it is open.
        freetrain_temp.Hide_Train();
        ResetFreeTrainSelection();
        minimap(false, false);
    }

    private void show_wagon_target(bool this_train)
    {
        // this_train is true when the clicked wagon belongs to the player's own train (see
        // click_train_long). The method sets up up to three buttons, searches for a target index
        // for the clicked train, places the markers and reopens the map.
        freetrain_temp = clicked_wagon.ftcur;

        // In free hunt, clicking another train offers the random task button unless a random task
        // is already being generated.
        if (free_hunt_mode && this_train==false && generate_random_task_running==false)
        {
            minimap_button_btn.onClick.RemoveAllListeners();
            minimap_button_btn.onClick.AddListener(random_task_selection_window);
            minimap_button_text.text = LocalDictionary.dictionary["random_task_btn"];
            minimap_button.SetActive(true);
        }

        // The second button needs trainType above 0, a different train from the player's own, and
        // mission_complete_value of at least 24.
        if (clicked_wagon.trainType > 0 && this_train == false && mission_complete_value >= 24)
        {
            bool diff_trains = false;
            // diff_trains becomes true if any real wagon's train_id_current differs from the first
            // wagon's.
            for(int i = 0; i < freetrain_temp.Real_wagon_count; i++)
            {
                if(freetrain_temp.wagon_tc[i].train_id_current != freetrain_temp.wagon_tc[0].train_id_current)
                {
                    diff_trains = true;
                    break;
                }
            }
            if(clicked_wagon.is_mt_train==false || diff_trains == true)
            {
                // A result of 0 or more from IsConfigurationAvailable offers forming a train.
                // trainType 100 or above picks the "form_train" text, and lower values pick
                // "form_loco".
                if (trainConfigurationManager.IsConfigurationAvailable(freetrain_temp) >= 0)
                {
                    if (clicked_wagon.trainType >= 100)
                    {
                        minimap_button_text_2.text = LocalDictionary.dictionary["form_train"];
                    }
                    else
                    {
                        minimap_button_text_2.text = LocalDictionary.dictionary["form_loco"];
                    }
                    minimap_button_btn_2.onClick.RemoveAllListeners();
                    minimap_button_btn_2.onClick.AddListener(SetNewMaintrain);
                    minimap_button_btn_2.gameObject.SetActive(true);
                }
                else if(free_hunt_mode)
                {
                    minimap_button_text_2.text = LocalDictionary.dictionary["configs"];
                    // The type is copied into a local so the lambda keeps the value from this
                    // click.
                    int type = clicked_wagon.trainType;
                    minimap_button_btn_2.onClick.RemoveAllListeners();
                    minimap_button_btn_2.onClick.AddListener(()=> {OpenConfigs(type); });
                    minimap_button_btn_2.gameObject.SetActive(true);

                }
                else
                {
                    minimap_button_btn_2.gameObject.SetActive(false);
                }
            }
            else
            {
                minimap_button_btn_2.gameObject.SetActive(false);
            }
        }
        else
        {
            minimap_button_btn_2.gameObject.SetActive(false);
        }
        if (free_hunt_mode)
        {
            // Removing from the map is offered only in free hunt, for another train whose
            // near_main_status is true.
            if (this_train == false && freetrain_temp.near_main_status == true)
            {
                minimap_button_text_3.text = LocalDictionary.dictionary["removefrommap"];
                minimap_button_btn_3.onClick.RemoveAllListeners();
                minimap_button_btn_3.onClick.AddListener(RemoveFreetrainFromMap);
                minimap_button_btn_3.gameObject.SetActive(true);
            }
            else
            {
                minimap_button_btn_3.gameObject.SetActive(false);
            }
        }
        else
        {
            minimap_button_btn_3.gameObject.SetActive(false);
        }

        string find_name = clicked_wagon.ft.name;
        // -10 is the "no target found" sentinel that later checks test against.
        save_target = -10;
        for(int i= 0; i< targets.Length; i++)
        {
            if (targets[i].gameobject != null)
            {
                // A type 2 entry whose object name matches and which is followed by a type 1 entry
                // is handled as a pair. If both have completeTime below -99, the type 1 entry is
                // chosen. Otherwise the search jumps past the pair to the next type 1 entry and
                // takes it if its completeTime is also below -99.
                if (targets[i].gameobject.name == find_name && targets[i].type == 2 && targets[i + 1].type == 1)// targets[i + 1].type == 1 - exception for parking lot with segments
                {
                    if (targets[i].completeTime < -99f && targets[i + 1].completeTime < -99f)
                    {
                        save_target = i + 1;
                        break;
                    }
                    else
                    {
                        // If that jumped-to entry doesn't qualify, the outer loop carries on from
                        // where the scan stopped.
                        i += 2;
                        while (i < targets.Length && targets[i].type != 1)
                        {
                            i++;
                        }
                        if (i < targets.Length && targets[i].completeTime < -99f)
                        {
                            save_target = i;
                            break;
                        }
                    }
                }
            }
            else if(targets[i].type ==1 && targets[i].targetString.Contains(find_name) && targets[i].completeTime < -99f)
            {
                // A type 1 entry without a gameobject matches when its targetString contains the
                // clicked train's name, and its completeTime must be below -99.
                save_target = i;
                break;
            }
            else if(targets[i].type == 10 && targets[i].completeTime < -99f)
            {
                // A type 10 entry matches through is_clicked_wagon_in_target rather than by name.
                if (is_clicked_wagon_in_target(i))
                {
                    save_target = i;
                    break;
                }
            }
        }
        // The free-hunt fallback repeats the search without any completeTime test. Type 2 matches
        // here also need station 1, and the scan stops even if no later type 1 entry exists.
        if(free_hunt_mode && save_target == -10)
        {
            for (int i = 0; i < targets.Length; i++)
            {
                if (targets[i].gameobject != null)
                {
                    if (targets[i].gameobject.name == find_name && targets[i].type == 1)
                    {
                        save_target = i;
                        break;
                    }
                    else if (targets[i].gameobject.name == find_name && targets[i].type == 2 && targets[i].station == 1)
                    {
                        i = i + 2;
                        while (i < targets.Length && targets[i].type != 1)
                        {
                            i++;
                        }
                        if (i < targets.Length)
                        {
                            save_target = i;
                        }
                        break;
                    }
                }
                else if (targets[i].type == 1 && targets[i].targetString.Contains(find_name))
                {
                    save_target = i;
                    break;
                }
            }
        }
        if (save_target != -10)
        {
            // An activate button is offered for the player's own train when the found target isn't
            // already current. Type 10 targets get it only on levels with a sorting hill.
            if (this_train && save_target != currentTarget && free_hunt_mode)
            {
                if(targets[save_target].type != 10 || level_with_sorting_hill)
                {
                    minimap_button_btn.onClick.RemoveAllListeners();
                    minimap_button_btn.onClick.AddListener(activate_task);
                    minimap_button_text.text = LocalDictionary.dictionary["target_activate"];
                    minimap_button.SetActive(true);
                }
            }

            Vector3 target_pos = Vector3.zero;
            if (targets[save_target].type != 10)
            {
                bool gate_show = false;
                // The scan walks back over consecutive type 1 entries to find where the group
                // starts, stopping before index 0. Example: save_target 5 with entries 3 and 4 of
                // type 1 and entry 2 not gives a start of 3 and turns gate_show on.
                int save_target_start = save_target;
                if(save_target > 0)
                {
                    for (int i = save_target - 1; i > 0; i--)
                    {
                        if (targets[i].type != 1)
                        {
                            break;
                        }
                        else
                        {
                            save_target_start = i;
                            gate_show = true;
                        }
                    }
                }
                // A lone entry still counts as a group when the next entry is type 1.
                if(save_target < (targets.Length - 1) && gate_show == false)
                {
                    if(targets[save_target + 1].type == 1)
                    {
                        gate_show = true;
                    }
                }
                if (gate_show)
                {
                    int j = 0;
                    int tmpi = -1;
                    // One marker is placed for each change of station along the group, limited by
                    // the number of markers. Each marker is raised 20 units. Example: stations 7,
                    // 7, 9 give two markers, and target_pos becomes their average.
                    for (int i = save_target_start; i < targets.Length; i++)
                    {
                        if (targets[i].type != 1 || j>= minimapFreetrainDisplayTarget.Length)
                        {
                            break;
                        }
                        else
                        {
                            if (targets[i].station != tmpi)
                            {
                                Vector3 pos = pathanalizer.targetpos(targets[i].station, targets[i].path, targets[i].start, targets[i].end);
                                pos.y += 20;
                                minimapFreetrainDisplayTarget[j].transform.position = pos;
                                target_pos += pos;
                                tmpi = targets[i].station;
                                j++;
                            }
                        }
                    }
                    target_pos /= j;
                    // Leftover markers go to Vector3.zero, which minimap() treats as unused and
                    // hides.
                    for (int i = j; i < minimapFreetrainDisplayTarget.Length; i++)
                    {
                        minimapFreetrainDisplayTarget[i].transform.position = Vector3.zero;
                    }
                    // For a group of targets, SetMinZoom is called before the map is centred.
                    camMinimap.SetMinZoom();
                }
                else
                {
                    // A single target gets one marker at its path position, raised 20 units. The
                    // other markers are cleared.
                    target_pos = pathanalizer.targetpos(targets[save_target].station, targets[save_target].path, targets[save_target].start, targets[save_target].end);
                    target_pos.y += 20;
                    minimapFreetrainDisplayTarget[0].transform.position = target_pos;
                    for (int i = 1; i < minimapFreetrainDisplayTarget.Length; i++)
                    {
                        minimapFreetrainDisplayTarget[i].transform.position = Vector3.zero;
                    }
                }
            }
            else
            {
                if (level_with_sorting_hill)
                {
                    // On sorting-hill levels, a type 10 target uses the braker's target position.
                    // Otherwise every marker is cleared and target_pos stays at zero.
                    target_pos = braker.BR.pos_for_target;
                    target_pos.y += 20;
                    minimapFreetrainDisplayTarget[0].transform.position = target_pos;
                    for (int i = 1; i < minimapFreetrainDisplayTarget.Length; i++)
                    {
                        minimapFreetrainDisplayTarget[i].transform.position = Vector3.zero;
                    }
                }
                else
                {
                    for (int i = 0; i < minimapFreetrainDisplayTarget.Length; i++)
                    {
                        minimapFreetrainDisplayTarget[i].transform.position = Vector3.zero;
                    }
                }
            }

            // The map is forced open with freetrain markers, so an already open map isn't toggled
            // shut.
            minimap(true, true);
            // Calling the toggle while follow mode is on turns it off, so the camera isn't pulled
            // back to the train.
            if (minimap_follow_train_status)
            {
                minimap_follow_train();
            }

            // Only x and z move to the target, and the minimap camera keeps its current height.
            target_pos.y = camMinimap.transform.position.y; //fix camera height
            camMinimap.transform.position = target_pos;
            if (freeplay)
            {
                // In freeplay the target wagons indicator shows the found target index.
                target_wagons_indicator.Show(save_target);
            }
            
        }
        else
        {
            // With no target found, the map is still forced open but without freetrain markers,
            // and follow mode is turned off the same way.
            minimap(false, true);
            if (minimap_follow_train_status)
            {
                minimap_follow_train();
            }
        }

    }

    //minimap map click functions. Click to freight train wagon
    private void click_train_long()
    {
        // hit comes from an earlier map raycast. Only a rigidbody tagged "wagon" gives a
        // TrainCollisionMain, and anything else clears the selection.
        if (hit.rigidbody == null)
        {
            clicked_wagon = null;
        }
        else if (hit.rigidbody.CompareTag("wagon"))
        {
            clicked_wagon = hit.rigidbody.GetComponent<TrainCollisionMain>();
        }
        else
        {
            clicked_wagon = null;
        }
        if (clicked_wagon)
        {
            // A wagon of the player's current train with collision_type 0 starts a switch attempt.
            // Collided trains and an active track repair return early.
            if (clicked_wagon.mtcur == train && clicked_wagon.collision_type == 0)
            {
                if (train.train_collided)
                {
                    return;
                }
                if (track_repair_in_progress)
                {
                    return;
                }
                // Outside freeplay, switching is allowed only while the current target is type 6,
                // whose targetString is passed as the name to check. Freeplay passes an empty
                // name.
                if (!freeplay)
                {
                    if (targets[currentTarget].type == 6)
                    {
                        check_train_name = targets[currentTarget].targetString;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    check_train_name = "";
                }

                // The grinder and rail cleaner of the old train are turned off before the switch.
                if (train.grinding_train)
                {
                    train.EnableGrinder(false);
                }
                if(train.raildirtclean_train)
                {
                    train.EnableRailCleaner(false);
                }
                // The inside-light state is saved before switching and reapplied below in night
                // mode, after the headlight calls.
                bool insidelight_save = train.insidelight_status;
                // When the switch succeeds, train is reassigned to the clicked wagon's main train,
                // and the shared references, free-hunt targets and indicators are refreshed from
                // it.
                if (train.switch_train_inside_train(clicked_wagon.index, check_train_name))
                {
                    train = clicked_wagon.mtcur;
                    train.set_shock_after_switch();
                    Switch_main_train_everywhere();
                    set_switched_train_targets_in_free_hunt_mode();
                    locomotive_indicator.Show();
                    inverted_index_wagon_need_recalculate = true;
                    disconnect_indicator.gameObject.SetActive(train.connect_status && train.allow_connection);
                    cameracontrol.wagon_to_show = clicked_wagon.transform;
                    cameracontrol.set_camera_point(4);//4 - switch train. MovingTrain /special goal
                    disablefarobjects.set_update_during_camera_change();
                    // Backdating lastmessagetime by 29.8 s makes the message timer treat the last
                    // message as almost 30 s old.
                    lastmessagetime = timer - 29.8f;
                    if (night_mode_value > 0)
                    {
                        if (train.headlight_status)
                        {
                            train.TurnOnLights();
                        }
                        else
                        {
                            train.TurnOffLights();
                        }
                        train.insidelight_status = insidelight_save;
                    }
                    // Power is restored as in SetTrainAfterLoad. An unpowered train also drops its
                    // secondary engine sound index to -1 and stops that sound.
                    if (train.all_power_status)
                    {
                        StartCoroutine(EnableAllPower());
                    }
                    else
                    {
                        train.engine_force_ext = 0;
                        soundSecondaryEngineIndex = -1;
                        audiomanager.Stop_Main_Train_Sound_Secondary();
                    }
                }
                else if(clicked_wagon.ft != null && clicked_wagon.mt_this_train == null)
                {
                    // If the switch is refused and the wagon has an ft but no mt_this_train, its
                    // target is shown as the player's own train.
                    show_wagon_target(true);
                }
            }
            //dummy trains
            else if (clicked_wagon.ft != null)
            {
                // A wagon from any other train that has an ft opens the target view for that
                // train, with this_train false.
                show_wagon_target(false);
            }
        }
    }
}
