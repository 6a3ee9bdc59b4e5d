/*
 * Handles player clicks and control presses that act on trains. click_train reads the raycast
 * result in hit and either opens a confirmation dialog for a freeplay minimap icon, opens a
 * sort-type dialog for a "post", or stores the hit wagon in clicked_wagon. That wagon's
 * collision_type then decides what happens: a bot action window, a repair, switching control to
 * its train (with camera, lights, power and sound carried over), or choosing a wagon to uncouple
 * at. The other methods guard and toggle equipment modes (repair, track repair, measuring, cruise
 * control, grinder, rail cleaner, snowplow), connect and disconnect wagons, and award score when a
 * repair or recovery finishes. recovery_in_progress depends on last_clicked_wagon_for_repair,
 * which is set whenever a click starts a repair.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using UnityEngine.Events;



public partial class controls : MonoBehaviour, IDataPersistence {

   /// <summary>
   /// Expects hit to hold a hit with a collider, since hit.collider.name is read before any null
   /// check.
   /// </summary>
   void click_train() {
      // Set when a freeplay minimap icon click is handled, so a wagon rigidbody under the same hit
      // is not also selected further down.
      bool click_ukazatel = false;
      if (minimap_enabled) {
         if (hit.collider.name == "Minimap_Icon") {
            if (freeplay) {
               click_ukazatel = true;
               // The icon kind is told apart by keywords in the collider's parent name. Each check
               // is a separate if, not else-if, so every matching keyword opens its own dialog.
               if (hit.collider.transform.parent.name.Contains("TrackDamageSign")) {
                  TrackDamageObj tdo = hit.collider.GetComponentInParent<TrackDamageObj>();
                  if (tdo) {
                     // The delegate captures tdo, so the confirm button targets this object's
                     // objNum whenever it is pressed.
                     dialog_window(LocalDictionary.dictionary["repairtracktarget"],
                           LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], delegate { set_target_to_track_damage(tdo.objNum); }, close_dialog_window, false, false, -1, true);
                  }
               }
               if (hit.collider.transform.parent.name.Contains("TrackRoughnessObj")) {
                  TrackRoughnessObj tro = hit.collider.GetComponentInParent<TrackRoughnessObj>();
                  if (tro) {
                     dialog_window(LocalDictionary.dictionary["settarget"],
                           LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], delegate { set_target_to_track_roughness(tro.objNum); }, close_dialog_window, false, false, -1, true);
                  }
               }
               if (hit.collider.transform.parent.name.Contains("ukazatel")) {
                  Ukazatel_repair ur = hit.collider.GetComponentInParent<Ukazatel_repair>();
                  if (ur) {
                     dialog_window(LocalDictionary.dictionary["settarget"],
                        LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], delegate { set_target_to_collided_train(ur.objNum); }, close_dialog_window, false, false, -1, true);
                  }
               }
               if (hit.collider.transform.parent.name.Contains("Snowdrifts_Icon")) {
                  dialog_window(LocalDictionary.dictionary["settarget"],
                         LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], set_target_to_snow, close_dialog_window, false, false, -1, true);
               }
               if (hit.collider.transform.parent.name.Contains("RailDirt_Icon")) {
                  dialog_window(LocalDictionary.dictionary["settarget"],
                         LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], set_target_to_dirt, close_dialog_window, false, false, -1, true);
               }
               if (hit.collider.transform.parent.name.Contains("tupik")) {
                  // The parent's sibling index is read at click time and captured by value for
                  // RemoveTupikFromMap on confirm.
                  int index = hit.collider.transform.parent.GetSiblingIndex();
                  dialog_window(LocalDictionary.dictionary["removefrompath"],
                           LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], delegate { RemoveTupikFromMap(index); }, close_dialog_window, false, false, -1, true);
               }
            }
         }
      }
      // Colliders without a rigidbody clear the selection. The "post" dialog maps its two buttons
      // to sort type 0 and sort type 1.
      if (hit.rigidbody == null) {
         clicked_wagon = null;
         if (hit.collider.name == "post") {
            dialog_window(LocalDictionary.dictionary["sorttypesel"],
                  LocalDictionary.dictionary["sorttype1"], LocalDictionary.dictionary["sorttype2"], delegate { set_sort_type(0); }, delegate { set_sort_type(1); }, true, false, -1, false);
         }
      } else if (hit.rigidbody.CompareTag("wagon") && !click_ukazatel) {
         clicked_wagon = hit.rigidbody.GetComponent<TrainCollisionMain>();
      } else {
         clicked_wagon = null;
      }
      if (clicked_wagon) {
         if (clicked_wagon.collision_type == 2) {
            if (!clicked_wagon.dt.train_collided) {
               select_bot_action_type_window();
            }
            // repair_mode is compared against 0.999 and 0.001 throughout, so only values at the
            // two ends count as on or off, and values in between pass neither check.
            if (clicked_wagon.dt.train_collided && repair_mode > 0.999f) {
               // A running track repair ends the whole handler here, so no repair or train switch
               // happens on this click.
               if (track_repair_in_progress) {
                  return;
               }
               // A new repair starts only if the previously clicked repair has finished, the
               // minimap is closed and the controlled train is not collided itself.
               if (!recovery_in_progress() && !minimap_enabled && !train.train_collided) {
                  clicked_wagon.dt.repair_train();
                  // Kept so recovery_in_progress can poll this wagon's repair state later.
                  last_clicked_wagon_for_repair = clicked_wagon;
                  if (!freeplay) {
                     if (targets[currentTarget].type == 8) {
                        pathanalizer.displaytarget_by_num_queue(-1, 0, 1f);
                     }
                  }
               }
            }
         }
         // Outside freeplay, switching is allowed only for target types 6 and 8, and their
         // targetString is passed to switch_train as check_train_name. Any other target type ends
         // the handler. Freeplay passes an empty name.
         if (clicked_wagon.collision_type == 1) {
            if (freeplay) {
               check_train_name = "";
            } else if (targets[currentTarget].type == 6 || targets[currentTarget].type == 8) {
               check_train_name = targets[currentTarget].targetString;
            } else {
               return;
            }
            // switch_train is called on the old train, so the old train's rail cleaner is turned
            // off before train is reassigned.
            if (train.switch_train(clicked_wagon.ftcur, check_train_name)) {
               if (train.raildirtclean_train) {
                  train.EnableRailCleaner(false);
               }
               // From here on train is the newly controlled train, and every following call acts
               // on it.
               train = clicked_wagon.mtcur;
               train.set_shock_after_switch();
               Switch_main_train_everywhere();
               set_switched_train_targets_in_free_hunt_mode();
               locomotive_indicator.Show();
               disconnect_indicator.gameObject.SetActive(train.connect_status && train.allow_connection);
               inverted_index_wagon_need_recalculate = true;
               // The camera's y is zeroed before the squared distance is measured. Comparing
               // against 800*800 = 640000 avoids a square root, so the fast move runs when the
               // wagon is more than 800 units away.
               var cam_pos = maincamera.transform.position;
               cam_pos.y = 0f;
               if ((cam_pos - clicked_wagon.transform.position).sqrMagnitude > 800*800) {
                  cameracontrol.SetSmoothZero();
                  disablefarobjects.fast_enable_near_pos(clicked_wagon.transform.position);
                  if (sediment_mode_value == 1) {
                     StartCoroutine(sediment.SetMaximumSubstractOpacityDuringFastMove());
                  }
               }
               cameracontrol.collided_just_now = true;
               cameracontrol.wagon_to_show = clicked_wagon.transform;
               cameracontrol.set_camera_point(4);
               disablefarobjects.set_update_during_camera_change();
               // Sets lastmessagetime as if a message had been shown 29.8 seconds before the
               // current timer.
               lastmessagetime = timer - 29.8f;
               if (minimap_enabled) {
                  minimap(false, false);
                  if (!freeplay) {
                     camMinimap.SetMiddleZoom();
                  }
               }

               // The new train's stored light and power states are reapplied. Without all power,
               // engine force is zeroed and the secondary engine sound is stopped, with
               // soundSecondaryEngineIndex set to -1.
               if (train.headlight_status) {
                  train.TurnOnLights();
               }
               if (train.all_power_status) {
                  StartCoroutine(EnableAllPower());
               } else {
                  train.engine_force_ext = 0f;
                  soundSecondaryEngineIndex = -1;
                  audiomanager.Stop_Main_Train_Sound_Secondary();
               }
               // Cruise control is cleared so the previous train's captured speed does not carry
               // over.
               cruise_control_enabled = false;
            }
            // This runs whether or not the switch above succeeded, and it uses the clicked wagon's
            // ftcur.
            if (clicked_wagon.ftcur.train_collided) {
               if (track_repair_in_progress) {
                  return;
               }
               if (repair_mode > 0.999f && !minimap_enabled && !recovery_in_progress() && !train.train_collided) {
                  // mass_new becomes the largest repair_mass_limit among the train's repair
                  // wagons, and any -1 makes it -1 for good. Limits 50 and 120 give 120, limits
                  // 50, -1 and 120 give -1, and a train with no repair wagons gives 0.
                  int mass_new = 0;
                  for (int i = 0; i < train.Real_wagon_count; i++) {
                     if (train.wagon_tc[i].repair_wagon) {
                        if (train.wagon_tc[i].repair_mass_limit == -1) {
                           mass_new = -1;
                        }
                        if (mass_new != -1) {
                           mass_new = Mathf.Max(mass_new, train.wagon_tc[i].repair_mass_limit);
                        }
                     }
                  }
                  clicked_wagon.ftcur.repair_train(mass_new);
                  last_clicked_wagon_for_repair = clicked_wagon;
                  if (!freeplay) {
                     if (targets[currentTarget].type == 8) {
                        pathanalizer.displaytarget_by_num_queue(-1, 0, 1f);
                        return;
                     }
                  }
               }
            }
         } else if (clicked_wagon.mtcur == train && clicked_wagon.collision_type == 0 && train.connect_status && train.speed < decouple_speed_limit && !train.train_collided) {
            train.set_disconnect_index(clicked_wagon.index);

            // The camera moves to point 3 only when the train is nearly stopped, below 0.15.
            if (train.speed < 0.15f) {
               cameracontrol.set_camera_point(3);
            }
         }
      }
   }

   /// <summary>
   /// Returns true if the ftcur or dt component of the last wagon sent for repair is enabled and
   /// still running its repair. It returns false before any repair has been clicked.
   /// </summary>
   public bool recovery_in_progress() {
      bool res = false;
      if (last_clicked_wagon_for_repair != null) {
         if (last_clicked_wagon_for_repair.ftcur != null && last_clicked_wagon_for_repair.ftcur.enabled &&
              last_clicked_wagon_for_repair.ftcur.repair_train_running) {
            res = true;
         }
         if (last_clicked_wagon_for_repair.dt != null && last_clicked_wagon_for_repair.dt.enabled &&
              last_clicked_wagon_for_repair.dt.repair_train_running) {
            res = true;
         }
      }
      return res;
   }

   /// <summary>
   /// Does nothing, not even the click sound, unless mission_complete_value is at least 24 in free
   /// hunt mode or currentMission is past 24. Otherwise it toggles allowFreeDisconnect together
   /// with both lamps and a screen message.
   /// </summary>
   private void FreeDisconnectSwitch() {
      if ((mission_complete_value >= 24f && free_hunt_mode) || currentMission > 24) {
         if (allowFreeDisconnect) {
            disconnect_status_lamp.gameObject.SetActive(false);
            connect_free_lamp.gameObject.SetActive(false);
            allowFreeDisconnect = false;
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectfreeoff"], 0, 4f, true);
         } else {
            disconnect_status_lamp.gameObject.SetActive(true);
            connect_free_lamp.gameObject.SetActive(true);
            allowFreeDisconnect = true;
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectfreeon"], 0, 4f, true);
         }
         audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
      }
   }

   /// <summary>
   /// type 0 records the press time. On release, a hold of more than 10 s does nothing, and a hold
   /// of more than 2 s toggles free disconnect. Only a type 2 release within 0.5 s of the press
   /// goes on to uncouple: a press at 10.0 and release at 10.3 uncouples, while a release at 11.0
   /// does nothing. Other type values skip the timing block entirely.
   /// </summary>
   private void disconnect(byte type) {
      if (train.train_collided) {
         return;
      }
      if (type == 0) {           //key down
         disconnect_pressed_time = timer;
         return;
      } else if (type == 1 || type == 2) {         //key up
         if (timer > (disconnect_pressed_time + 10f)) {                 //If button pressed more than 10s - nothing will happen
            // Pushing the press time 30000 s ahead makes later releases fail every hold check and
            // the 0.5 s window until a new press, so one long press acts at most once.
            disconnect_pressed_time = ((timer + 30000f));
            return;
         }
         if (timer > (disconnect_pressed_time + 2f)) {
            FreeDisconnectSwitch();
            disconnect_pressed_time = ((timer + 30000f));
         }
         // After a long-press toggle, the press time lies 30000 s ahead, so this returns and no
         // uncoupling follows.
         if (type != 2 || Mathf.Abs(timer - disconnect_pressed_time) > 0.5f) {
            return;
         }
      }
      if (!train.allow_connection) {
         return;
      }
      if (train.repair_mode > 0.999f && recovery_in_progress()) {
         return;
      }
      if (train.turn_snowplow_mode_coroutine_running) {
         return;
      }
      if (train.turn_repair_mode_coroutine_running) {
         return;
      }
      inverted_index_wagon_need_recalculate = true;
      // Uncoupling runs as a coroutine on the train, so this method returns before it is done.
      StartCoroutine(train.DisconnectCoroutine());
      disablefarobjects.set_update_during_camera_change();
   }

   /// <summary>
   /// Refreshes targets, controls, wagon indicators and camera after an uncouple. It hides the
   /// disconnect indicator when the train is no longer connected but never shows it.
   /// </summary>
   public void disconnect_success() {
      if (!train.connect_status) {
         disconnect_indicator.gameObject.SetActive(false);
      }
      set_target_after_connect();
      set_controls_for_train_type();
      pathanalizer.target_wagons_indicator_full.Re_set_wagons_indicator_full_after_connect();
      cameracontrol.RunSetSmoothAfterWagonClick();
      cameracontrol.set_camera_point_after_disconnect(3);
      if (train.all_power_status) {
         StartCoroutine(EnableAllPower());
      }
   }

   /// <summary>
   /// Unlike disconnect, a fully active repair mode blocks coupling even when no recovery is
   /// running. The follow-up updates run only when train.connect() returns true.
   /// </summary>
   private void connect() {
      if (train.train_collided || !train.allow_connection) {
         return;
      }
      if (train.repair_mode > 0.999f) {
         return;
      }
      if (train.turn_snowplow_mode_coroutine_running) {
         return;
      }
      if (train.connect()) {
         if (train.connect_status) {
            disconnect_indicator.gameObject.SetActive(true);
         }
         set_target_after_connect();
         set_controls_for_train_type();
         pathanalizer.target_wagons_indicator_full.Re_set_wagons_indicator_full_after_connect();
         inverted_index_wagon_need_recalculate = true;
         if (train.all_power_status) {
            StartCoroutine(EnableAllPower());
         }
      }
   }

   private void Repair() {
      if (train.repair_mode > 0.999f && recovery_in_progress()) {
         return;
      }
      // Repair mode toggles only with a repair wagon present, the train stopped (below 0.01), not
      // collided and no mode switch already running.
      if (train.contains_repair_wagon && train.speed < 0.01f && !train.train_collided && !train.turn_repair_mode_coroutine_running) {
         if (train.repair_mode > 0.999f) {
            pathanalizer.highlight_repair_path_hide();
         }
         // When starting from fully off, the path highlight is scheduled one second later, and
         // only if neither the current point nor the last passed point has station_border -10.
         if (train.repair_mode < 0.001f) {
            if (pathanalizer.station_border[train.cur] != -10 && pathanalizer.station_border[train.points_passed[train.points_passed_cur]] != -10) {
               Invoke("highlight_repair_path_with_check", 1f);
            }
         }
         train.turn_repair_mode();
      }
   }

   /// <summary>
   /// Calls SetActive only when the lamp's state actually changes.
   /// </summary>
   public void TrackRepairStatusLamp(bool show) {
      if (show) {
         if (!repair_track_image_lamp.gameObject.activeSelf) {
            repair_track_image_lamp.gameObject.SetActive(true);
         }
      }
      if (!show) {
         if (repair_track_image_lamp.gameObject.activeSelf) {
            repair_track_image_lamp.gameObject.SetActive(false);
         }
      }
   }

   /// <summary>
   /// Needs a standstill (speed at most 0.001), no collision, no running track repair and a track
   /// repair train.
   /// </summary>
   private void TrackRepair() {
      if (train.train_collided || train.speed > 0.001f) {
         return;
      }
      if (track_repair_in_progress) {
         return;
      }
      if (train.track_repair_train == false) {
         return;
      }
      audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
      int id;
      Vector3 pos = train.GetTrackRepairWagonPos(out id);
      // Looks for damage near the repair wagon's position and id. -1 means none was found, and
      // objects a bot is already repairing are skipped.
      int num = TrackDamage.TD.FindNearTrackDamageObj(pos, id);
      if (num != -1 && !TrackDamage.TD.CheckIfBotAlreadyRepairingThisObj(num)) {
         train.StartRepairTrack(num);
      }
   }

   private void TrackMeasure() {
      if (train.train_collided) {
         return;
      }
      audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
      if (train.GetTrackMeasureWagon() != -1) {
         train.TrackMeasureWagonSwitch();
      }
      // The lamp is set from the reported status even when the train has no measuring wagon (-1).
      measure_track_image_lamp.gameObject.SetActive(train.GetTrackMeasureWagonStatus());
   }

   private void CruiseControl() {
      if (train.train_collided) {
         return;
      }
      audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
      // Each toggle captures the current speed as the cruise speed. Switching off zeroes
      // engine_force_mult.
      cruise_control_speed = train.speed;
      cruise_control_enabled = !cruise_control_enabled;
      if (!cruise_control_enabled) {
         train.engine_force_mult = 0f;
      }
      cruise_control_image_lamp.gameObject.SetActive(cruise_control_enabled);
   }

   private void Grinding() {
      if (train.train_collided) {
         return;
      }
      if (train.grinding_train) {
         audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
         if (train.GetGrinderStatus()) {
            train.EnableGrinder(false);
         } else {
            train.EnableGrinder(true);
         }
         // The lamp reads the status back after the toggle, so it shows what the train reports.
         grinding_image_lamp.gameObject.SetActive(train.GetGrinderStatus());
      }
   }

   private void RailDirtClean() {
      if (train.train_collided) {
         return;
      }
      if (train.raildirtclean_train) {
         audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
         if (train.GetRailCleanStatus()) {
            train.EnableRailCleaner(false);
         } else {
            train.EnableRailCleaner(true);
         }
         // As with the grinder, the lamp reflects the status read back from the train.
         raildirtclean_image_lamp.gameObject.SetActive(train.GetRailCleanStatus());
      }
   }

   /// <summary>
   /// type 0 records the press time. type 1 (held) starts the coroutine with 1f once 0.2 s have
   /// passed. A type 2 release within 0.2 s starts it with 0f, otherwise with 1f: a press at 5.0
   /// and release at 5.1 passes 0f, while a release at 5.5 passes 1f. The running check keeps it to
   /// one coroutine at a time.
   /// </summary>
   private void SnowPlow(int type) {
      if (!train.contains_snowplow_wagon || train.train_collided) {
         return;
      }
      if (type == 0) {
         snowplow_pressed_time = timer;
      }
      if (type == 1 && timer > snowplow_pressed_time + 0.2f && !train.turn_snowplow_mode_coroutine_running) {
         StartCoroutine(train.turn_snowplow_mode_coroutine(1f, 1f, -1));
      }
      if (type == 2) {
         if (timer < snowplow_pressed_time + 0.2f) {
            if (!train.turn_snowplow_mode_coroutine_running) {
               StartCoroutine(train.turn_snowplow_mode_coroutine(0f, 1f, -1));
            }
         } else if (!train.turn_snowplow_mode_coroutine_running) {
            StartCoroutine(train.turn_snowplow_mode_coroutine(1f, 1f, -1));
         }
      }
   }

   /// <summary>
   /// Runs one second after Repair via Invoke and checks that repair mode is still on, so no
   /// highlight appears if it was switched back off.
   /// </summary>
   void highlight_repair_path_with_check() {
      if (train.repair_mode > 0.001f) {
         pathanalizer.highlight_repair_path();
      }
   }

   /// <summary>
   /// Adds score_recovery. In free hunt mode, a type 8 target whose first wagon is not collided
   /// gets completeTime only if that wagon's object is active, and the target is then cleared.
   /// </summary>
   public void RecoveryComplete() {
      audiomanager.Play_UI_Sound(audiomanager.objective_complete, 1.0f);
      score_add += score_recovery;
      if (currentTarget >= 0) {
         if (free_hunt_mode && targets[currentTarget].type == 8 && !targets[currentTarget].wagons_tc[0].collided) {
            if (targets[currentTarget].wagons_tc[0].gameObject.activeSelf)
               targets[currentTarget].completeTime = timer;
            set_target_to_none();
         }
      }

      // Outside free hunt mode, the same condition moves currentTarget on by one and displays the
      // next target.
      if (!free_hunt_mode) {
         if (targets[currentTarget].type == 8 && !targets[currentTarget].wagons_tc[0].collided) {
            currentTarget += 1;
            set_target_to_freetrain();
            pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1f);
         }
      }
   }

   /// <summary>
   /// with_points decides whether score_repair is added. Outside free hunt mode, a type 9 target
   /// completes the mission only on the last target with an enabled dt on its first wagon. Other
   /// target types restart the periodic check.
   /// </summary>
   public void RepairComplete(bool with_points) {
      if (with_points) {
         score_add += score_repair;
      }
      if (!free_hunt_mode) {
         if (targets[currentTarget].type == 9) {
            if (currentTarget >= targets.Length - 1) {
               if (targets[currentTarget].wagons_tc[0].dt != null && targets[currentTarget].wagons_tc[0].dt.enabled) {
                  audiomanager.Play_UI_Sound(audiomanager.mission_complete, 1f);
                  mission_complete_window();
               }
            }
         } else {
            // Stopping the coroutine by name before starting it keeps a single instance running.
            StopCoroutine("Check_Repair_Tagget_Pereodicaly");
            StartCoroutine("Check_Repair_Tagget_Pereodicaly");
         }
      } else {
         audiomanager.Play_UI_Sound(audiomanager.objective_complete, 1f);
      }

   }

   public void WheelRepairComplete() {
      // Half of score_repair, truncated to int: a score_repair of 25 adds 12.
      score_add += (int)(score_repair * 0.5f);
      audiomanager.Play_UI_Sound(audiomanager.objective_complete, 1.0f);
      if (!train.contains_broken_wheels_wagon) {
         // Once no broken-wheels wagon remains, the speed limit display is refreshed, with false
         // when speed_limit_in_block_cur is -1.
         if (train.speed_limit_in_block_cur == -1) {
            StartCoroutine(ShowSpeedLimit(false));
         } else {
            StartCoroutine(ShowSpeedLimit(true));
         }
      }
   }

   /// <summary>
   /// Returns true only when every current target wagon's ftcur speed is below maximum_speed. It
   /// returns false without a current target and true for an empty wagon array.
   /// </summary>
   private bool check_all_target_wagons_speed(float maximum_speed) {
      if (currentTarget < 0) {
         return false;
      }
      for (int i = 0; i < targets[currentTarget].wagons_tc.Length; i++) {
         if (targets[currentTarget].wagons_tc[i].ftcur.speed >= maximum_speed) {
            return false;
         }
      }
      return true;
   }

   /// <summary>
   /// The default -1 means the current target. The result is cached in
   /// all_target_wagons_are_connected, but the no-target and null-array returns leave that field
   /// unchanged. An empty array counts as connected.
   /// </summary>
   private bool check_all_target_wagons_are_connected(int target_to_check = -1) {
      if (target_to_check == -1) {
         target_to_check = currentTarget;
      }
      if (target_to_check < 0) {
         return false;
      }
      if (targets[target_to_check].wagons_tc_full == null) {
         return false;
      }
      for (int i = 0; i < targets[target_to_check].wagons_tc_full.Length; i++) {
         if (targets[target_to_check].wagons_tc_full[i].collision_type != 0) {
            all_target_wagons_are_connected = false;
            return false;
         }
      }
      all_target_wagons_are_connected = true;
      return true;
   }

   /// <summary>
   /// Matches by wagon_id, comparing the train's wagon at index_for_target against each wagon of
   /// the target.
   /// </summary>
   private bool is_target_wagon_in_target(int target_num) {
      for (int i = 0; i < targets[target_num].wagons_tc.Length; i++) {
         if (train.wagon_tc[train.index_for_target].wagon_id == targets[target_num].wagons_tc[i].wagon_id) {
            return true;
         }
      }
      return false;
   }

   /// <summary>
   /// Matches by reference, unlike the wagon_id comparison above.
   /// </summary>
   private bool is_clicked_wagon_in_target(int target_num) {
      for (int i = 0; i < targets[target_num].wagons_tc.Length; i++) {
         if (clicked_wagon == targets[target_num].wagons_tc[i]) {
            return true;
         }
      }
      return false;
   }
}
