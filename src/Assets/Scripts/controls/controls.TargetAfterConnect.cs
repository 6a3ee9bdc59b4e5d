/*
 * Chooses and drives the mission target after the player's train couples or uncouples wagons. It
 * also holds the handlers behind the on-screen buttons (switch, door, reverse, menu, pause,
 * restart, sound, music, crane mode) and the coroutines that poll the world until a target is
 * done. All of them share currentTarget, an index into targets where -10 means no target, along
 * with score_add, lastTargetBeforeConnect and the *_running flags that stop a poller from being
 * started twice. A finished step usually writes timer into completeTime, moves currentTarget
 * forward, and then asks pathanalizer and signal_arrow_on_screen to show the next target.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public partial class controls : MonoBehaviour, IDataPersistence
{
    /// <summary>
    /// Re-evaluates currentTarget from train.connect_status, so it serves both coupling and
    /// uncoupling. In free hunt, uncoupling resets the display and returns early. Coupling searches
    /// targets for an entry that matches the wagon at train.index_for_target. Outside free hunt it
    /// moves past a finished type 2 step and starts the watcher for the new target's type. Outside
    /// free hunt, currentTarget must already be a valid index, because the general part near the
    /// end indexes targets without a bounds check.
    /// </summary>
    private void set_target_after_connect()
    {
        // The minimap target marker is only touched in free hunt, where it is visible exactly
        // while the train is coupled.
        if (minimap_enabled)
        {
            if(free_hunt_mode)
            {
                if (train.connect_status)
                {
                    minimapTarget.SetActive(true);
                }
                else
                {
                    minimapTarget.SetActive(false);
                }
            }
        }
        // Frees the path reserved for train.train_id on a current type 1 target before anything
        // else is decided, so the flag below correctly reports that nothing is reserved.
        if (currentTarget >= 0)
        {
            if (targets[currentTarget].type == 1)
            {
                pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, train.train_id);
                target_path_reserved = false;
            }
        }
        // Uncoupled in free hunt: the arrow points back at the player's train, the target display
        // is cleared with -1, and target wagons get their default colour. currentTarget is left as
        // it was, except that a type 10 target drops to 0.
        if (free_hunt_mode && !train.connect_status)
        {
            signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
            pathanalizer.displaytarget_by_num_queue(-1, 0, 1);
            if (currentTarget >= 0)
            {
                if (targets[currentTarget].type == 2 || targets[currentTarget].type == 1)
                {
                    // Types 1 and 2 are expected to have a non-null wagons_tc array here.
                    for (int i = 0; i < targets[currentTarget].wagons_tc.Length; i++)
                    {
                        targets[currentTarget].wagons_tc[i].set_free_to_defaultcolor();
                    }
                }
            }
            if (currentTarget >= 0)
            {
                // A type 8 target whose first wagon has collided keeps the arrow on that wagon
                // instead of on the train.
                if (targets[currentTarget].type == 8 && targets[currentTarget].wagons_tc[0].collided)
                {
                    signal_arrow_on_screen.Set_Wagon_to_Display(targets[currentTarget].wagons_tc[0].gameObject);
                }
                if (targets[currentTarget].type == 10)
                {
                    signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
                    // A type 10 target is reset to slot 0 unless the not-fully-complete sorting
                    // check is still running.
                    if (!check_not_fully_complete_sorting_targets_running)
                    {
                        currentTarget = 0;
                    }
                }
            }
            return;
        }
        else if (free_hunt_mode && train.connect_status)
        {
            // Coupled in free hunt: the arrow is hidden, a pending type 1 delivery is credited,
            // and then a new target is searched for from scratch.
            signal_arrow_on_screen.Set_Train_to_Display(null);
            if(train.connect_status && currentTarget >= 0)
            {
                if(targets[currentTarget].type == 1)
                {
                    // The code treats completeTime below -99 as not done, because completion
                    // writes timer and resets write -100. Writing timer here means the same
                    // delivery cannot be scored again on a later coupling.
                    if (targets[currentTarget].completeTime < -99 && pathanalizer.check_wagons_is_on_station(currentTarget))
                    {
                        score_add += score_free_train_transportation;
                        targets[currentTarget].completeTime = timer;
                        audiomanager.Play_UI_Sound(audiomanager.objective_complete);
                    }
                }
            }
            // lastTargetBeforeConnect is used further down to detect the same type 2 step, to
            // handle type 10 changes and to fall back to a type 8 target. The -10 sentinel tells
            // every later step that nothing has been chosen yet.
            lastTargetBeforeConnect = currentTarget;
            currentTarget = -10;
            // Scans targets in order and compares each one against the name of the ft object on
            // the wagon at train.index_for_target. The find branches are tested in sequence; the
            // first branch that reaches a break ends the scan, and if none does, currentTarget
            // stays -10.
            for (int i = 0; i < targets.Length; i++)
            {
                // Entries that have a gameobject are matched on its exact name; entries without
                // one are matched when targetString contains that name.
                if (targets[i].gameobject != null)
                {
                    //find 1
                    if (targets[i].gameobject.name == train.wagon_tc[train.index_for_target].ft.name && targets[i].type == 1)
                    {
                        // An unfinished type 1 match selects the step just before it. For example,
                        // a match at index 4 gives currentTarget 3. A finished match is skipped
                        // with continue.
                        if (targets[i].completeTime < -99)
                        {
                            currentTarget = i - 1;
                            break;
                        }
                        continue;
                    }
                    //find 2
                    if (targets[i].gameobject.name == train.wagon_tc[train.index_for_target].ft.name && targets[i].type == 2 && targets[i].station == 1)
                    {
                        // A matching type 2 entry at station 1 jumps i forward to the next type 1
                        // entry. For example, with 5 as type 2 and 6 as type 1, i becomes 6 and,
                        // if 6 is unfinished, currentTarget becomes 5. Because i itself is moved,
                        // the scan continues after that type 1 entry.
                        i++;
                        while (i < targets.Length && targets[i].type != 1)
                        {   
                            i++;
                            if(i >= targets.Length)
                            break;
                        }
                        // No type 1 entry follows, so the whole scan ends and currentTarget stays
                        // -10.
                        if (i >= targets.Length)
                            break;
                        if (targets[i].completeTime < -99)
                        {
                            currentTarget = i - 1;
                            break;
                        }
                        continue;
                    }
                }
                else // find 3
                if (targets[i].type == 1 && targets[i].targetString.Contains(train.wagon_tc[train.index_for_target].ft.name) && targets[i].completeTime < -99)
                {
                    // Find 3 handles an unfinished type 1 entry with no gameobject whose
                    // targetString names the wagon. It looks forward from i, then backward from i
                    // - 1, for the first entry whose targetString also names the wagon and that
                    // is_target_wagon_in_target accepts. When i lies inside the slot area, the
                    // forward pass stops at freehunt_target_slots_last_index. If neither pass
                    // finds an entry, the outer scan continues.
                    bool foundWagon = false;
                    int end = targets.Length;
                    if (i < freehunt_target_slots_last_index)
                    {
                        end = freehunt_target_slots_last_index;
                    }
                    for (int ii = i; ii < end; ii++)
                    {
                        if (targets[ii].targetString.Contains(train.wagon_tc[train.index_for_target].ft.name) && is_target_wagon_in_target(ii))
                        {
                            foundWagon = true;
                            currentTarget = ii;
                            break;
                        }
                    }
                    if (foundWagon)
                    {
                        break;
                    }
                    // The backward pass runs only after the forward pass found nothing, so later
                    // entries win over earlier ones.
                    for (int ii = i - 1; ii >= 0; ii--)
                    {
                        if (targets[ii].targetString.Contains(train.wagon_tc[train.index_for_target].ft.name) && is_target_wagon_in_target(ii))
                        {
                            foundWagon = true;
                            currentTarget = ii;
                            break;
                        }
                    }
                    if (foundWagon)
                    {
                        break;
                    }
                }
                else // find 4
                if (targets[i].type == 2 && i < freehunt_target_slots_last_index && targets[i].targetString.Contains(train.wagon_tc[train.index_for_target].ft.name) && targets[i].completeTime < -99)
                {
                    // Find 4 applies the same forward-then-backward search to an unfinished type 2
                    // slot entry, but the forward pass is always limited to the slot area.
                    bool foundWagon = false;
                    int end = freehunt_target_slots_last_index;
                    for (int ii = i; ii < end; ii++)
                    {
                        if (targets[ii].targetString.Contains(train.wagon_tc[train.index_for_target].ft.name) && is_target_wagon_in_target(ii))
                        {
                            foundWagon = true;
                            currentTarget = ii;
                            break;
                        }
                    }
                    if (foundWagon)
                    {
                        break;
                    }
                    for (int ii = i - 1; ii >= 0; ii--)
                    {
                        if (targets[ii].targetString.Contains(train.wagon_tc[train.index_for_target].ft.name) && is_target_wagon_in_target(ii))
                        {
                            currentTarget = ii;
                            break;
                        }
                    }
                    // The first type 2 slot entry that qualifies ends the scan whether or not a
                    // wagon match was found.
                    break;
                }

                else //find 5
                if (targets[i].type == 10)
                {
                    // Find 5 handles type 10. Without a sorting hill it leaves currentTarget at
                    // -10 and the scan goes on. With a hill, an unfinished entry that
                    // is_target_wagon_in_target accepts is chosen. The step before it is chosen
                    // instead when the unsorted free-train routine is running and that step was
                    // the target before coupling.
                    if (!level_with_sorting_hill) //no hill
                    {
                        currentTarget = -10;
                    }
                    else
                    {
                        if (targets[i].completeTime < -99 && is_target_wagon_in_target(i))
                        {
                            if (set_target_to_freetrain_unsorted_running)
                            {
                                if (lastTargetBeforeConnect == i - 1)
                                {
                                    currentTarget = i - 1;
                                    break;
                                }
                            }
                            currentTarget = i;
                            break;
                        }
                    }
                    
                }
            }
            // Applies only inside the slot area. When the chosen type 1 entry follows another type
            // 1 entry that is still unfinished, the earlier one is taken, one step back at most.
            // For example, 5 and 4 both type 1 with 4 unfinished gives 4.
            if(currentTarget > 0 && currentTarget < freehunt_target_slots_last_index)
            {
                if(targets[currentTarget].type == 1 && targets[currentTarget - 1].type == 1)
                {
                    if (targets[currentTarget - 1].completeTime < -99)
                    {
                        currentTarget--;
                    }
                }
                // When target 2 is chosen while target 1 is an unfinished type 2 step, target 1 is
                // marked done if check_all_target_wagons_are_connected(1) holds. No score or sound
                // is given for this.
                if(currentTarget == 2 && targets[1].type == 2 && targets[1].completeTime < -99)
                {
                    bool all_wagons_in_target = false;
                    all_wagons_in_target = check_all_target_wagons_are_connected(1);
                    if (all_wagons_in_target)
                    {
                        targets[1].completeTime = timer;
                    }
                }
            }	
            // Recoupling to the same unfinished type 2 slot step completes it once all its wagons
            // are connected. Only the score line depends on currentTarget > 1; the completion time
            // and the sound follow whenever the wagons are connected.
            if (currentTarget > 0 && currentTarget == lastTargetBeforeConnect && currentTarget < freehunt_target_slots_last_index && targets[currentTarget].completeTime < -99 && targets[currentTarget].type == 2)
            {
                bool all_wagons_in_target = false;
                all_wagons_in_target = check_all_target_wagons_are_connected(-1);
                if (all_wagons_in_target)
                {
                    if(currentTarget > 1)
                    score_add += score_free_train_connect;
                        targets[currentTarget].completeTime = timer;
                        audiomanager.Play_UI_Sound(audiomanager.objective_complete);
                }
            }

            // Nothing matched inside the slots, so the entries from
            // freehunt_target_slots_last_index onward are scanned. Unlike the first scan, this one
            // does not stop early: every matching type 1 entry is reopened with -100, and only the
            // first match sets currentTarget.
            if (currentTarget == -10)
            {
                bool firstcomplete = true;
                for (int i = freehunt_target_slots_last_index; i < targets.Length; i++)
                {
                    if (targets[i].gameobject != null)
                    {
                        //find 1
                        if (targets[i].gameobject.name == train.wagon_tc[train.index_for_target].ft.name && targets[i].type == 1)
                        {
                            // Setting -100 reopens the entry, so it counts as unfinished again
                            // everywhere the code tests for below -99.
                            targets[i].completeTime = -100;
                            if (firstcomplete)
                            {
                                firstcomplete = false;
                                currentTarget = i - 1;
                            }
                        }
                        //find 2
                        else if (targets[i].gameobject.name == train.wagon_tc[train.index_for_target].ft.name && targets[i].type == 2 && targets[i].station == 1)
                        {
                            // Same jump to the next type 1 entry as in the first scan; the scan
                            // ends if there is none.
                            i++;
                            while (i < targets.Length && targets[i].type != 1)
                            {
                                i++;
                                if (i >= targets.Length)
                                    break;
                            }
                            if (i >= targets.Length)
                                break;
                            targets[i].completeTime = -100;
                            if (firstcomplete)
                            {
                                firstcomplete = false;
                                currentTarget = i - 1;
                            }
                        }
                    }
                    else
                    if (targets[i].type == 1 && targets[i].targetString.Contains(train.wagon_tc[train.index_for_target].ft.name)) // find 3
                    {
                        // The forward search here runs to the end of the array, with no backward
                        // pass.
                        targets[i].completeTime = -100;
                        if (firstcomplete)
                        {
                            for (int ii = i; ii < targets.Length; ii++)
                            {
                                if (targets[ii].targetString.Contains(train.wagon_tc[train.index_for_target].ft.name) && is_target_wagon_in_target(ii))
                                {
                                    firstcomplete = false;
                                    currentTarget = ii;
                                    break;
                                }
                            }
                        }

                        continue;
                    }
                }
            }

            // A type 2 slot step cannot be taken while the step before it is unfinished. For
            // example, currentTarget 3 (type 2) with target 2 at -100 goes back to -10.
            if(currentTarget > 1 && currentTarget < freehunt_target_slots_last_index && targets[currentTarget].type == 2 && targets[currentTarget - 1].completeTime < -99)
            {
                currentTarget = -10;
            }

            // Still no target: a type 8 target from before coupling whose wagon has collided is
            // restored. Otherwise checking stops and the display is cleared. Both paths return.
            if(currentTarget == -10)
            {
                if(lastTargetBeforeConnect >= 0)
                {
                    if(targets[lastTargetBeforeConnect].type == 8)
                    {
                        if (targets[lastTargetBeforeConnect].wagons_tc[0].collided)
                        {
                            currentTarget = lastTargetBeforeConnect;
                            signal_arrow_on_screen.Set_Wagon_to_Display(targets[currentTarget].wagons_tc[0].gameObject);
                        }
                    }
                }
                if (currentTarget == -10)
                {
                    signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
                    // Stopping by string works because Check_Target_Pereodicaly is started by
                    // string; the flag is cleared by hand to match.
                    StopCoroutine("Check_Target_Pereodicaly");
                    check_target_pereodicaly_running = false;
                    pathanalizer.displaytarget_by_num_queue(-1, 0, 1);
                }
                return;
            }
            // Type 10 targets return here and never reach the general part below. A real change of
            // target updates the display, stops the periodic check and frees the path of the
            // previous target.
            if (targets[currentTarget].type == 10)
            {
                if(currentTarget != lastTargetBeforeConnect)
                {
                    signal_arrow_on_screen.Set_Train_to_Display(null);
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                    if (check_target_pereodicaly_running)
                    {
                        StopCoroutine("Check_Target_Pereodicaly");
                        check_target_pereodicaly_running = false;
                        pathanalizer.dereserve_station_path(targets[lastTargetBeforeConnect].station, targets[lastTargetBeforeConnect].path, train.train_id);
                        target_path_reserved = false;
                    }
                }
                return;
            }
        }

        // Reached outside free hunt, or in free hunt once a target other than type 10 is chosen.
        // Type 5 targets skip everything here.
        if (targets[currentTarget].type != 5)
        {


            // A type 2 step whose wagons are all connected is finished by moving to the next
            // entry. Score and sound are only given outside free hunt, because the free hunt award
            // happens in the recoupling check above. The next entry then gets the setup that its
            // type needs.
            if (check_all_target_wagons_are_connected(-1) && targets[currentTarget].type == 2)
            {
                currentTarget++;
                if (!free_hunt_mode)
                {
                    audiomanager.Play_UI_Sound(audiomanager.objective_complete);
                    score_add += score_free_train_connect;
                }

                // Types 10, 11 and 16 are shown with the arrow hidden. Types 11 and 16 also start
                // the snow or rail dirt poller, and each poller guards itself against running
                // twice.
                if(targets[currentTarget].type == 10)
                {
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                    signal_arrow_on_screen.Set_Train_to_Display(null);
                }
                if(targets[currentTarget].type == 11)
                {
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                    signal_arrow_on_screen.Set_Train_to_Display(null);
                    Check_Snow_Pereodicaly_For_Clean_Run();
                }
                if(targets[currentTarget].type == 16)
                {
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                    signal_arrow_on_screen.Set_Train_to_Display(null);
                    Check_RailDirt_Pereodicaly_For_Clean_Run();
                }

                if (targets[currentTarget].type == 6)
                {
                    PrepareTrainSwitchTarget();
                }

                // Type 13 starts the roughness poller, is shown with display type 1, and returns
                // before the generic display code.
                if (targets[currentTarget].type == 13)
                {
                    StartCoroutine(Check_Target_Pereodicaly_Roughness_Found());
                    pathanalizer.displaytarget_by_num_queue(1, currentTarget, 1);
                    signal_arrow_on_screen.Set_Train_to_Display(null);
                    return;
                }
                // Type 0 is handled separately at the end of the method.
                if (targets[currentTarget].type == 0)
                {

                }
                else
                {
                    if (!free_hunt_mode)
                    {
                        // Outside free hunt a type 8 target is shown only once its first wagon has
                        // collided: the arrow goes to that wagon, display type 2 is used and the
                        // path highlight is hidden.
                        if (targets[currentTarget].type == 8)
                        {
                            if (targets[currentTarget].wagons_tc[0].collided)
                            {
                                signal_arrow_on_screen.Set_Wagon_to_Display(targets[currentTarget].wagons_tc[0].gameObject);
                                pathanalizer.displaytarget_by_num_queue(2, currentTarget, 1);
                                pathanalizer.highlight_target_path_hide();
                            }
                        }
                        else
                        {
                            pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                        }
                    }
                    else
                    {
                        pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                    }
                    // A new type 2 step past the slot area in free hunt only points the arrow at
                    // the train. Anywhere else it guides the player to the free train and starts
                    // the accident watcher by name.
                    if(targets[currentTarget].type == 2)
                    {
                        if(free_hunt_mode && currentTarget >= freehunt_target_slots_last_index)
                        {
                            signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
                        }
                        else
                        {
                            set_target_to_freetrain();
                            StartCoroutine("Check_Target_Pereodicaly_For_Accident");
                        }
                    }
                    // The running flag prevents a second copy of the type 1 checker.
                    if (targets[currentTarget].type == 1)
                    {
                        if (!check_target_pereodicaly_running)
                        {
                            StartCoroutine("Check_Target_Pereodicaly");
                        }
                        signal_arrow_on_screen.Set_Train_to_Display(null);

                    }
                }
            }
            else
            {
                // Here the current step is not a finished type 2 step. Free hunt stops the type 1
                // checker. For type 2 it guides to the free train, except when the unsorted
                // routine is running and a type 10 entry follows. Short-circuiting means
                // currentTarget + 1 is read only while that routine is running.
                if (free_hunt_mode)
                {
                    StopCoroutine("Check_Target_Pereodicaly");
                    check_target_pereodicaly_running = false;
                    if (targets[currentTarget].type == 2)
                    {
                        if(!set_target_to_freetrain_unsorted_running || targets[currentTarget + 1].type != 10)
                        {
                            set_target_to_freetrain();
                            pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                        }
                    }
                }
                // Type 1 with the checker idle: if all wagons are connected, show the target and
                // start checking; if the wagons already stand at the station, only start checking;
                // otherwise send the player back to the free train with display type 2.
                if (targets[currentTarget].type == 1 && !check_target_pereodicaly_running)
                {

                    if (check_all_target_wagons_are_connected(-1))
                    {
                        pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                        StartCoroutine("Check_Target_Pereodicaly");
                        signal_arrow_on_screen.Set_Train_to_Display(null);
                    }
                    else
                    if (pathanalizer.check_wagons_is_on_station(currentTarget))
                    {
                        StartCoroutine("Check_Target_Pereodicaly");
                    }
                    else
                    {
                        set_target_to_freetrain();
                        pathanalizer.displaytarget_by_num_queue(2, currentTarget, 1);
                    }

                }
            }

            // Type 0 needs a gameobject or wagons. When all wagons are connected, the target is
            // shown, and the reservation poller starts only when path is not -1. Otherwise the
            // method steps back to a preceding type 2 step and takes back
            // score_free_train_connect.
            if (targets[currentTarget].type == 0)
            {
                if (targets[currentTarget].gameobject != null || targets[currentTarget].wagons_tc != null)
                {
                    if (check_all_target_wagons_are_connected(-1))
                    {
                        if(targets[currentTarget].path != -1)
                        {
                        StartCoroutine(Check_Reservation_For_Passenger_Tasks_Pereodicaly());
                        }

                        signal_arrow_on_screen.Set_Train_to_Display(null);
                        pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                    }
                    else
                    {
                        if(currentTarget > 0)
                        {
                            if(targets[currentTarget - 1].type == 2)
                            {
                                score_add -= score_free_train_connect;
                                currentTarget--;
                            }
                        }
                        set_target_to_freetrain();
                        pathanalizer.displaytarget_by_num_queue(2, currentTarget, 1);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Ignored while repair_mode is above 0.999 and a recovery is in progress. Otherwise it flips
    /// pathanalizer.switch_num in the direction of train.increment and redraws the repair path
    /// highlight if it is showing.
    /// </summary>
    private void Switch_switch() //стрелка
    {
        if (train.repair_mode > 0.999f && recovery_in_progress())
        {
            return;
        }

        audiomanager.Play_UI_Sound(audiomanager.arrow_switch, 0.5f);
        pathanalizer.switch_switch(pathanalizer.switch_num, train.increment, 0);
        if (pathanalizer.highlight_repair_path_state())
        {
            pathanalizer.highlight_repair_path();
        }
    }
    private void Open_Door() //дверь открыть
    {
        // The door opens only when the train has not collided and train.allow_door_open is set.
        if (!train.train_collided && train.allow_door_open)
        {
            train.open_door();
        }
    }
    /// reverse - реверс
    private void Reverse()
    {
        // Presses within 0.1 of timer after the last accepted press are ignored, which stops
        // double reversals from a single tap.
        if (reversed_last_time + 0.1f > timer)
        {
            return;
        }
        if (train.repair_mode > 0.999f && recovery_in_progress())
        {
            return;
        }
        if (train.turn_snowplow_mode_coroutine_running)
        {
            return;
        }
        // Inputs in the first 0.05 of timer and while the train is collided are ignored. Only an
        // accepted press updates reversed_last_time.
        if (!train.train_collided && timer > 0.05f)
        {
            reversed_last_time = timer;
            // train.reverse() may leave the direction unchanged, so the side effects below run
            // only when reversed really changed.
            bool wasReversed = train.reversed;

            train.reverse();
            if (wasReversed != train.reversed)
            {
                audiomanager.Play_UI_Sound(audiomanager.side_switch, 1);


                // When the headlights are on, TurnOnLights is called again after the flip.
                if (train.headlight_status)
                    train.TurnOnLights();
                disablefarobjects.set_update_during_camera_change();
                if (sediment_mode_value == 1)
                    StartCoroutine(sediment.SetMaximumSubstractOpacityDuringFastMove());
                if (pathanalizer.highlight_repair_path_state())
                {
                    pathanalizer.highlight_repair_path();
                }
                // Toggled on every real reversal, so it tracks whether the number of reversals is
                // odd or even.
                inverted_index_wagon = !inverted_index_wagon;
            }
        }
    }

    /// reverse selected train - реверс выбранного поезда
    private void reverse_selected_train()
    {
        // Needs an active object named train_to_reverse that has a DummyTrain component;
        // GameObject.Find returns null when there is none.
        GameObject.Find(train_to_reverse).GetComponent<DummyTrain>().reverse();
    }

    /// menu - menu_button - меню, меню кнопка
    private void Menu()
    {
        // Freeplay saves points before the exit question is shown.
        if (freeplay)
        {
            SavePointsPref();
        }
        audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        exit_to_menu_question_window();
    }
    /// pause3d - пауза в трехмерке
    private void Pause()
    {
        // Pause is blocked while the add-train panel is open. Each toggle saves user prefs first.
        if(addTrainPanel.activeSelf)
        {
            return;
        }
        ///save_state - сохранить состояние
        SaveUserPrefs();
        audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        if (pause)
        {
            transparent_interface.gameObject.SetActive(true);
            cur_pause_image.sprite = pause_sprite;
            menu_image.gameObject.SetActive(false);
            save_image.gameObject.SetActive(false);
            cur_fxsound_image.gameObject.SetActive(false);
            cur_music_image.gameObject.SetActive(false);
            cur_crane_mode_image.gameObject.SetActive(false);

            // Unpausing restores timeScale 1 and listener audio and keeps the screen awake during
            // play.
            Time.timeScale = 1;
            AudioListener.pause = false;
            pause = false;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

        }
        else
        {
            // Pausing hides the banner and the minimap. The save button appears only in freeplay.
            // timeScale 0 freezes Time.deltaTime and scaled WaitForSeconds in the coroutines
            // below, and the screen falls back to the system sleep setting.
            Advertisment.AD.HideBanner();

            if (minimap_enabled)
            {
                minimap(false, false);
            }
            transparent_interface.gameObject.SetActive(false);
            cur_pause_image.sprite = unpause_sprite;
            menu_image.gameObject.SetActive(true);
            if (freeplay)
                save_image.gameObject.SetActive(true);
            cur_fxsound_image.gameObject.SetActive(true);
            cur_music_image.gameObject.SetActive(true);

            Time.timeScale = 0;
            AudioListener.pause = true;
            pause = true;
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }
    }
    /// Restart - перезапуск
    private void Restart()
    {
        // Closes the messages and save panels through their own toggles and shuts the minimap. If
        // paused, it unpauses through Pause, which also saves prefs and clicks; otherwise it does
        // the click and save itself. Prefs are therefore saved on both paths before the restart
        // window opens.
        if(messagesPanel.activeSelf)
        {
            messages();
        }
        if(savePanel.activeSelf)
        {
            Save();
        }
        if (minimap_enabled)
        {
            minimap(false, false);
        }
        if (pause)
        {
            Pause();
        }
        else
        {
            audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
            SaveUserPrefs();
        }
        restart_window(); 
    }

    /// FX sound
    private void FXSound()
    {
        // The global listener volume is used as the on/off state. Unmuting restores
        // fxvolume_value, or full volume when it is 0.05 or less; for example, 0.03 becomes 1.
        // Muting writes 0 into fxvolume_value, so the next unmute through this button returns to
        // 1.
        if (AudioListener.volume == 0)
        {
            cur_fxsound_image.sprite = fxsound_sprite;
            if(fxvolume_value > 0.05f)
            {
            AudioListener.volume = fxvolume_value;
            }
            else
            {
                fxvolume_value = 1;
                AudioListener.volume = 1;
            }
            audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        }
        else
        {
            cur_fxsound_image.sprite = fxsound_sprite_disabled;
            AudioListener.volume = 0;
            fxvolume_value = 0;
        }
        SaveUserPrefs();
    }

    /// Music
    private void Music()
    {
        audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        // The on/off state comes from whether the music source is playing. Stopping sets
        // musicvolume_value to 0, so a restart after a stop here always sets the source volume and
        // the value to 1.
        if (audiomanager.sounds[audiomanager.music].source.isPlaying)
        {
            cur_music_image.sprite = music_sprite_disabled;
            audiomanager.Stop(audiomanager.music);
            musicvolume_value = 0;
        }
        else
        {
            cur_music_image.sprite = music_sprite;
            if (musicvolume_value < 0.05f)
            {
                audiomanager.sounds[audiomanager.music].source.volume = 1;
                musicvolume_value = 1;
            }
            audiomanager.Play(audiomanager.music);
        }
        SaveUserPrefs();
    }

    /// Crane_mode
    private void Crane_mode()
    {
        // Flips crane_mode and its button sprite; unlike the sound toggles, this does not save
        // prefs.
        audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        if (crane_mode)
        {
            cur_crane_mode_image.sprite = crane_mode_sprite_disabled;
            crane_mode = false;
        }
        else
        {
            cur_crane_mode_image.sprite = crane_mode_sprite;
            crane_mode = true;
        }
    }

    /// <summary>
    /// Waits 0.3 s of scaled time, then fades alpha from 0 to 1 at 1.5 per second, about 0.67 s,
    /// and back down to 0.6 at 1 per second, about 0.4 s.
    /// </summary>
    private IEnumerator Show_Transparent_Interface()
    {
        float animtime = 0;
        transparent_interface.alpha = 0;

        yield return new WaitForSeconds(0.3f);

        while(animtime < 1f)
        {
            animtime += Time.deltaTime * 1.5f;
            transparent_interface.alpha = animtime;
            yield return null;
        }

        while (animtime > 0.6f)
        {
            animtime -= Time.deltaTime;
            transparent_interface.alpha = animtime;
            yield return null;
        }

    }
    /// <summary>
    /// Polls every delay. Both trains below speed 0.02 with neither collided is a success: the
    /// dummy train's crash brake is set to its normal brake force and score is added. Both stopped
    /// with a collision, or the dummy train collided at any speed, is a failure. Either window ends
    /// the loop.
    /// </summary>
    private IEnumerator Check_Target_Pereodicaly_Stop_Crazy_Train()
    {
        yield return delay;
        while(true)
        {
            if(train.calc_speed < 0.02f && dummytrain.calc_speed < 0.02f)
            {
                if(!train.train_collided && !dummytrain.train_collided)
                {
                    dummytrain.crash_brake_force = dummytrain.brake_force;
                    score_add += score_crazy_train_stop;
                    audiomanager.Play_UI_Sound(audiomanager.mission_complete);
                    mission_complete_window();
                    break;
                }
                else
                {
                    audiomanager.Play_UI_Sound(audiomanager.mission_fail);
                    mission_fail_window();
                    break;
                }
            }
            if (dummytrain.train_collided)
            {
                audiomanager.Play_UI_Sound(audiomanager.mission_fail);
                mission_fail_window();
                break;
            }
            yield return delay;
        }

    }

    /// <summary>
    /// Waits one frame, then colours the wagon using currentTarget and
    /// find_freetrain_by_wagon_result as they stand after that frame.
    /// </summary>
    private IEnumerator Set_Color_Delayed()
    {
        yield return null;
        signal_arrow_on_screen.targets[currentTarget].wagons_tc[find_freetrain_by_wagon_result].ftcur.set_selected_color_by_train_id(targets[currentTarget].wagons_tc[find_freetrain_by_wagon_result].train_id);

    }

    /// <summary>
    /// StartCoroutine runs the iterator up to its first yield at once, and the coroutine sets its
    /// running flag before that yield, so a second call right away is already blocked.
    /// </summary>
    public void Check_Snow_Pereodicaly_For_Clean_Run()
    {
        if(!check_snow_pereodicaly_for_clean_running)
        {
            StartCoroutine(Check_Snow_Pereodicaly_For_Clean());
        }
    }
    public void Check_RailDirt_Pereodicaly_For_Clean_Run()
    {
        if (!check_raildirt_pereodicaly_for_clean_running)
        {
            StartCoroutine(Check_RailDirt_Pereodicaly_For_Clean());
        }
    }
    /// <summary>
    /// Always adds score_500. Outside free hunt, it moves to the next target unless this was the
    /// last one, which opens mission complete instead; a type 5 next target starts the simple
    /// checker and uses display type 1. In free hunt, a type 12 target is cleared once TrackDamage
    /// reports no damage at its station.
    /// </summary>
    public void TrackReapairComplete()
    {
        score_add += score_500;
        if (currentTarget < targets.Length - 1 || free_hunt_mode)
        {
            audiomanager.Play_UI_Sound(audiomanager.objective_complete);
            if (!free_hunt_mode)
            {
                currentTarget++;
                if (targets[currentTarget].type == 5)
                {
                    StartCoroutine(Check_Target_Pereodicaly_Simple());
                    pathanalizer.displaytarget_by_num_queue(1, currentTarget, 1);
                }
            }
            else
            {
                if (currentTarget >= 0)
                {
                    if (targets[currentTarget].type == 12)
                    {
                        if (!TrackDamage.TD.GetTrackDamageState(targets[currentTarget].station))
                        {
                            set_target_to_none();
                        }
                    }
                }
            }
        }
        else
        {
            audiomanager.Play_UI_Sound(audiomanager.mission_complete);
            mission_complete_window();
        }
    }

    /// <summary>
    /// Adds a fixed 600 and the objective sound, then moves forward like track repair. In free
    /// hunt, a type 14 target is cleared once its roughness is no longer shown on the map.
    /// </summary>
    public void TrackGrindingComplete()
    {
        score_add += 600;
        audiomanager.Play_UI_Sound(audiomanager.objective_complete);
        if (!free_hunt_mode)
        {
            currentTarget++;
            if (targets[currentTarget].type == 5)
            {
                StartCoroutine(Check_Target_Pereodicaly_Simple());
                pathanalizer.displaytarget_by_num_queue(1, currentTarget, 1);
            }
        }
        else
        {
            if (currentTarget >= 0)
            {
                if (targets[currentTarget].type == 14)
                {
                    if (!TrackRoughness.TR.CheckTrackRoughnessShowedOnMap(targets[currentTarget].station))
                    {
                        set_target_to_none();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Outside free hunt it runs only for a type 11 target. Free hunt always checks the entry at
    /// targets.Length - 2.
    /// </summary>
    private IEnumerator Check_Snow_Pereodicaly_For_Clean()
    {
        if (!free_hunt_mode)
        {
            if (targets[currentTarget].type != 11)
            {
                yield break;
            }
        }
        check_snow_pereodicaly_for_clean_running = true;
        int check_target = currentTarget;
        // For example, with 10 targets, free hunt reads entry 8 for its snowdrift range and later
        // marks entry 8 done.
        if(free_hunt_mode)
        {
            check_target = targets.Length - 2;
        }
        yield return delay;
        int start = 0;
        int end = Snowdrifts.SD.GetSnowdriftsCount();
        // A station other than -1 limits the check to drift indexes station up to path - 1. For
        // example, station 3 and path 6 check drifts 3, 4 and 5; otherwise all drifts are checked.
        if (targets[check_target].station != -1)
        {
            start = targets[check_target].station;
            end = targets[check_target].path;
        }
        bool is_all_snow_cleared = true;
        // One drift is checked per frame. The first uncleared drift moves the signal arrow to it
        // (only when currentTarget > 0 and is type 11) and ends the run, so the poller has to be
        // started again to recheck.
        for (int i = start; i < end; i++)
        {
            if (!Snowdrifts.SD.GetSnowdriftIsClear(i))
            {
                if (currentTarget > 0)
                {
                    if (targets[currentTarget].type == 11)
                    {
                        pathanalizer.target_pos_for_signal_arrow = Snowdrifts.SD.GetSnowdriftPosition(i);
                    }
                }
                is_all_snow_cleared = false;
                check_snow_pereodicaly_for_clean_running = false;
                yield break;
            }
            yield return null;
        }
        // All clear: free hunt goes back to slot 0, marks the targets.Length - 2 entry done,
        // clears the display and spawns new random snowdrifts. Otherwise the current target is
        // marked done and the next one is shown. The last target opens mission complete.
        if (is_all_snow_cleared)
        {
            score_add += score_free_train_transportation;
            if (currentTarget < targets.Length - 1)
            {
                audiomanager.Play_UI_Sound(audiomanager.objective_complete);
                if(!free_hunt_mode)
                {
                    targets[currentTarget].completeTime = timer;
                }
                currentTarget++;
                if(free_hunt_mode)
                {
                    currentTarget = 0;
                    targets[targets.Length - 2].completeTime = timer;
                    signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
                    pathanalizer.displaytarget_by_num_queue(-1, 0, 1);
                    Snowdrifts.SD.RunRandomSnowdriftsGenerator();
                }
                else
                {
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                }
            }
            else
            {
                audiomanager.Play_UI_Sound(audiomanager.mission_complete);
                mission_complete_window();
            }
        }
        check_snow_pereodicaly_for_clean_running = false;
    }
    /// <summary>
    /// Rail dirt works the same way but always covers every dirt. The walk follows
    /// generationIncrement: with 4 dirts and an increment of -1 the indexes go 3, 2, 1, 0, while i
    /// only counts the steps.
    /// </summary>
    private IEnumerator Check_RailDirt_Pereodicaly_For_Clean()
    {
        if (!free_hunt_mode)
        {
            if (targets[currentTarget].type != 16)
            {
                yield break;
            }
        }
        check_raildirt_pereodicaly_for_clean_running = true;
        yield return delay;
        int start = 0;
        int end = RailDirtGenerator.RDG.GetRailDirtsCount();
        bool is_all_snow_cleared = true;
        int index = 0;
        if (RailDirtGenerator.RDG.generationIncrement == -1)
        {
            index = end - 1;
        }
        for (int i = start; i < end; i++)
        {

            if (!RailDirtGenerator.RDG.GetRailDirtIsClear(index))
            {
                if (currentTarget > 0)
                {
                    if (targets[currentTarget].type == 16)
                    {
                        pathanalizer.target_pos_for_signal_arrow = RailDirtGenerator.RDG.GetRailDirtPosition(index);
                    }
                }
                is_all_snow_cleared = false;
                check_raildirt_pereodicaly_for_clean_running = false;
                yield break;
            }
            yield return null;
            if (RailDirtGenerator.RDG.generationIncrement == 1)
            {
                index ++;
            }
            else
            {
                index--;
            }

        }
        if (is_all_snow_cleared)
        {
            score_add += score_500;
            if (currentTarget < targets.Length - 1)
            {
                audiomanager.Play_UI_Sound(audiomanager.objective_complete);
                if (!free_hunt_mode)
                {
                    targets[currentTarget].completeTime = timer;
                }
                currentTarget++;
                if (free_hunt_mode)
                {
                    currentTarget = 0;
                    targets[targets.Length - 2].completeTime = timer;
                    signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
                    pathanalizer.displaytarget_by_num_queue(-1, 0, 1);
                    RailDirtGenerator.RDG.RunRandomRaildirtGenerator();

                }
                else
                {
                    // A type 5 next target starts the simple checker and uses display type 1, as
                    // track repair does.
                    if (targets[currentTarget].type == 5)
                    {
                        StartCoroutine(Check_Target_Pereodicaly_Simple());
                        pathanalizer.displaytarget_by_num_queue(1, currentTarget, 1);
                    }
                    else
                    {
                        pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                    }
                  
                }
            }
            else
            {
                audiomanager.Play_UI_Sound(audiomanager.mission_complete);
                mission_complete_window();
            }
        }
        check_raildirt_pereodicaly_for_clean_running = false;
    }

    /// <summary>
    /// Watches the target that was current when it started and quits quietly once currentTarget
    /// changes. A collision means a type 1 wagon whose ftcur train has collided.
    /// </summary>
    private IEnumerator Check_Target_Pereodicaly_For_Accident()
    {
        int check_target = currentTarget;
        bool collided = false;
        yield return delay;
        while(!collided)
        {
            if(currentTarget != check_target)
            {
                yield break;
            }
            for(int i = 0; i < targets[check_target].wagons_tc.Length; i++)
            {
                if (targets[check_target].wagons_tc[i].collision_type == 1)
                    if (targets[check_target].wagons_tc[i].ftcur.train_collided)
                    {
                        collided = true;
                        break;
                    }
            }
            yield return delay;
        }
        if(collided)
        {
            audiomanager.Play_UI_Sound(audiomanager.mission_fail);
            if(freeplay)
            {
                // Free hunt in freeplay reports the accident and drops to no target.
                if(free_hunt_mode)
                {
                    dialog_window(LocalDictionary.dictionary["mission_fail_accident"], LocalDictionary.dictionary["okay"], "", close_dialog_window, null, false, true, -1, false);
                    currentTarget = -10;
                    signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
                    pathanalizer.displaytarget_by_num_queue(-1, 0, 1);
                }
                else
                {
                    dialog_window(LocalDictionary.dictionary["mission_fail_accident"], LocalDictionary.dictionary["okay"], "", close_dialog_window, null, false, true, -1, false);

                    // Other freeplay modes cycle forward through targets, wrapping to 0 and
                    // checking one candidate per frame. collided stays true coming into this loop
                    // and is cleared only for type 2 candidates, so only a type 2 target with no
                    // collided type 1 wagon is accepted. A new watcher then starts for it.
                    bool not_found = true;
                    while(not_found)
                    {
                        if(check_target < targets.Length - 1)
                        {
                            check_target++;
                        }
                        else
                        {
                            check_target = 0;
                        }
                        if (targets[check_target].type == 2)
                        {
                            collided = false;
                            for (int i = 0; i < targets[check_target].wagons_tc.Length; i++)
                            {
                                if (targets[check_target].wagons_tc[i].collision_type == 1)
                                    if (targets[check_target].wagons_tc[i].ftcur.train_collided)
                                    {
                                        collided = true;
                                        break;
                                    }
                            }
                        }
                        if (!collided)
                        {
                            currentTarget = check_target;
                            not_found = false;
                        }
                        yield return null;
                    }

                    set_target_to_freetrain();
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                    StartCoroutine("Check_Target_Pereodicaly_For_Accident");
                    yield break;
                }
            }
            else
            {
                // Outside freeplay an accident opens the mission-failed window.
                mission_fail_by_accidend_window();
            }
        }
    }

    /// <summary>
    /// Each pass checks one wagon per frame and waits delay between passes, repeating until every
    /// wagon in wagons_tc_full is is_mt_train and shares train_id_current with wagon 0. An empty
    /// array passes on the first check. Score and sound follow; when this is not the last target it
    /// is marked done and the next one is set up, with type 6 preparing a train switch and type 2
    /// guiding to the free train.
    /// </summary>
    private IEnumerator Check_Target_Pereodicaly_Form_Train()
    {
        yield return delay;
        bool not_converted_to_main = true;
        while(not_converted_to_main)
        {
            not_converted_to_main = false;
            for (int i = 0; i < targets[currentTarget].wagons_tc_full.Length; i++)
            {
                if (!targets[currentTarget].wagons_tc_full[i].is_mt_train)
                {
                    not_converted_to_main = true;
                    break;
                }
                if (targets[currentTarget].wagons_tc_full[i].train_id_current != targets[currentTarget].wagons_tc_full[0].train_id_current)
                {
                    not_converted_to_main = true;
                    break;
                }
                yield return null;
            }
            yield return delay;
        }
        score_add += score_free_train_transportation;
        audiomanager.Play_UI_Sound(audiomanager.objective_complete);
        if (currentTarget < targets.Length - 1)
        {
            targets[currentTarget].completeTime = timer;
            currentTarget++;
            
            if (targets[currentTarget].type == 6)
            {
                PrepareTrainSwitchTarget();
            }

            if (targets[currentTarget].type == 2)
            {
                set_target_to_freetrain();
                pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
            }
        }
    }
}
