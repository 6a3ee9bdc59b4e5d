/*
 * Runs the player's train each frame. When input is enabled, keyboard buttons, axes, mouse clicks,
 * drags and scrolling are turned into train, camera, minimap and menu actions. After that, the
 * signal lamp is set from block, path and blocker occupancy and reservations, the timer and score
 * are advanced, and the HUD text is refreshed. On metro maps it also toggles terrain and water
 * transparency, and it finally runs cruise control. Most display work compares a value with a
 * cached "last" copy and acts only on change; the two force_refresh methods reset those caches so
 * the next Update recomputes. player_conrolling_speed is cleared first, set by the input code and
 * read by cruise control at the end, so this order must be kept.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public partial class controls : MonoBehaviour, IDataPersistence
{
    /// <summary>
    /// Unity calls this once per frame. The input section comes first so that its writes to
    /// engine_force_mult and brake_force_mult are what the signal, score and cruise control code
    /// further down work with.
    /// </summary>
    private void Update()
    {
        // Cleared every frame so that only input from this frame counts as the player controlling
        // speed when cruise control runs at the end.
        this.player_conrolling_speed = false;

        // With input disabled, all key and mouse handling is skipped, but the signal, timer,
        // score, HUD and cruise control code below still runs.
        if (keyboard_input_enabled)
        {
            // -- Klavyeden devam -----------------------------------------

            keyDown = Input.GetButtonDown("SwitchTrack");
            // Time.timeScale != 0 is the paused test for gameplay actions, so switching, horn,
            // doors and similar actions are ignored while time is stopped.
            if (keyDown == true && Time.timeScale != 0)
            {
                Switch_switch();
            }

            // The horn is driven in three phases: 0 on press, 1 while held and 2 on release.
            // GetButton is also true on the press frame, so that frame calls horn(0) and then
            // horn(1). The mouse cases on Image_HORN use the same phase numbers.
            keyDown = Input.GetButtonDown("Horn");
            if (keyDown == true && Time.timeScale != 0)
            {
                horn(0);
            }

            keyDown = Input.GetButton("Horn");
            if (keyDown == true && Time.timeScale != 0)
            {
                horn(1);
            }

            keyDown = Input.GetButtonUp("Horn");
            if (keyDown == true && Time.timeScale != 0)
            {
                horn(2);
            }

            keyDown = Input.GetButtonUp("Reverse");
            if (keyDown == true && Time.timeScale != 0)
            {
                Reverse();
            }

            keyDown = Input.GetButtonUp("Opendoors");
            // Doors can't be opened from the keyboard while the dialog panel is visible.
            if (keyDown == true && Time.timeScale != 0 && dialog_panel.activeSelf == false)
            {
                Open_Door();
            }

            keyDown = Input.GetButtonUp("Couple");
            if (keyDown == true && Time.timeScale != 0)
            {
                connect();
            }

            keyDown = Input.GetButtonUp("Decouple");
            if (keyDown == true && Time.timeScale != 0)
            {
                // The keyboard only sends the release phase 2, after first storing the press time.
                // The on-screen disconnect button goes through phases 0, 1 and 2.
                disconnect_pressed_time = timer;
                disconnect(2);
            }

            keyDown = Input.GetButtonUp("Pause");
            // Pause and Restart are not gated on timeScale, so they still work while paused. They
            // are blocked only while the save panel is open.
            if (keyDown == true && savePanel.activeSelf == false)
            {
                Pause();
            }

            keyDown = Input.GetButtonUp("Restart");
            if (keyDown == true && savePanel.activeSelf == false)
            {
                Restart();
            }

            keyDown = Input.GetButtonDown("CameraPosition");
            if (keyDown == true && Time.timeScale != 0)
            {
                switchcamerapoint();
            }

            keyDown = Input.GetButtonDown("CameraView");
            if (keyDown == true && Time.timeScale != 0)
            {
                switchcamera();
            }

            keyDown = Input.GetButtonDown("Map");
            // The map and message toggles check the pause flag rather than timeScale.
            if (keyDown == true && pause == false)
            {
                minimap(false, false);
            }

            keyDown = Input.GetButtonDown("Crane");
            if (keyDown == true && Time.timeScale != 0)
            {
                Repair();
            }

            keyDown = Input.GetButtonDown("FreeDecoupleSwitch");
            if (keyDown == true && Time.timeScale != 0)
            {
                FreeDisconnectSwitch();
            }

            keyDown = Input.GetButtonDown("Messages");
            if (keyDown == true && pause == false)
            {
                messages();
            }

            keyDown = Input.GetButtonDown("Headlights");
            // The headlight and inside-light keys do nothing unless night_mode_value is above
            // zero.
            if (keyDown == true && pause == false && night_mode_value > 0)
            {
			    Headlight();
            }

            keyDown = Input.GetButtonDown("Insidelights");
            if (keyDown == true && pause == false && night_mode_value > 0 )
            {
			    InsideLight();
            }

            keyDown = Input.GetButtonDown("AllPower");
            if (keyDown == true && pause == false && allowAllPower == true)
            {
			    AllPower();
            }

            keyDown = Input.GetButtonDown("Snowplow");
            // Same three-phase pattern as the horn. It only applies when the train has a snowplow
            // wagon.
            if (keyDown == true && Time.timeScale != 0 && this.train.contains_snowplow_wagon == true)
            {
                SnowPlow(0);
            }

            keyDown = Input.GetButton("Snowplow");
            if (keyDown == true && Time.timeScale != 0 && this.train.contains_snowplow_wagon == true)
            {
                SnowPlow(1);
            }

            keyDown = Input.GetButtonUp("Snowplow");
            if (keyDown == true && Time.timeScale != 0 && this.train.contains_snowplow_wagon == true)
            {
                SnowPlow(2);
            }

            // One key triggers up to three special actions, depending on the kind of train. Each
            // action needs the train flag plus either free hunt mode with enough completed
            // missions or one specific mission. Example: in free hunt mode with
            // mission_complete_value 25, track repair (≥20) and grinding (≥23) are allowed, but
            // rail dirt cleaning (≥28) is not.
            keyDown = Input.GetButtonUp("RepairTrack");
            if (keyDown == true )
            {
                if (Time.timeScale != 0 && this.train.track_repair_train == true)
                {
                    if ((free_hunt_mode == true && mission_complete_value >= 20) || currentMission == 21)
                    {
                        TrackRepair();
                    }
                }
                
                if (Time.timeScale != 0 && this.train.grinding_train == true)
                {
                    if ((mission_complete_value >= 23 && free_hunt_mode == true) || currentMission == 24)
                    {
                        Grinding();
                    }
                }
                
                if (Time.timeScale != 0 && this.train.raildirtclean_train == true)
                {
                    if ((mission_complete_value >= 28 && free_hunt_mode == true) || currentMission == 29)
                    {
                        RailDirtClean();
                    }
                }
            }

            keyDown = Input.GetButtonUp("PathIncrement");
            // Steps the wagon type by +1 or -1, but only while the type-set interface is visible.
            if (keyDown == true && Time.timeScale != 0 && this.type_set_interface.gameObject.activeSelf == true)
            {
			    set_wagon_type(1);
            }
            keyDown = Input.GetButtonUp("PathDecrement");
            if (keyDown == true && Time.timeScale != 0 && this.type_set_interface.gameObject.activeSelf == true)
            {
			    set_wagon_type(-1);
            }

            keyDown = Input.GetButtonUp("AddTrain");
            // Adding a train needs freeplay and at least 20 completed missions.
            if (keyDown == true && pause == false && mission_complete_value >= 20 && freeplay == true)
            {
                AddTrainPanel();
            }

            keyDown = Input.GetButtonUp("CruiseControl");
            if (keyDown == true && pause == false)
            {
                // Cruise control is unlocked in freeplay after 22 completed missions, or during
                // any mission numbered above 22.
                if ((mission_complete_value >= 22 && freeplay == true) || currentMission > 22)
                {
                    CruiseControl();
                }
            }

            keyDown = Input.GetButtonUp("TrackMeasure");
            if (keyDown == true && pause == false)
            {
                if ((mission_complete_value >= 22 && free_hunt_mode == true) || currentMission == 23 || currentMission == 26)
                {
                    // GetTrackMeasureWagon returns -1 when the train has no measuring wagon, and
                    // in that case nothing happens.
                    if (train.GetTrackMeasureWagon() != -1)
                    {
                        TrackMeasure();
                    }
                }
            }

            // Reacts only on the press frame. The sign of the Horizontal axis gives the direction.
            keyDown = Input.GetButtonDown("Horizontal");
            if (keyDown == true)
            {
                horizontalKey = Input.GetAxis("Horizontal");
                // Within 70 units of the rotation switch, left and right rotate it instead.
                // horizontalKey is then zeroed so that none of the track switch cases below can
                // fire.
                if (level_with_rotation_switch == true && Vector3.Distance(train.pos, rotation_switch.RS.transform.position) < 70)
                {
                    if (horizontalKey > 0)
                    {
                        rotation_switch.RS.Rotate_To_Next_Line_Start(1);
                    }
                    if (horizontalKey < 0)
                    {
                        rotation_switch.RS.Rotate_To_Next_Line_Start(-1);
                    }
                    horizontalKey = 0;
                }

                // The switch is toggled only when the key points away from its current state, so a
                // second press in the same direction does nothing. When switch_side_last is 1,
                // right selects state 1 and left selects state 0; otherwise the mapping is
                // mirrored. Example: side 1, state 0, right pressed: toggle. Right pressed again
                // with state now 1: no case matches.
                if (horizontalKey > 0 && pathanalizer.switch_side_last == 1 && pathanalizer.switch_info[0] == 0)
                {
                    Switch_switch();
                }
                if (horizontalKey < 0 && pathanalizer.switch_side_last == 1 && pathanalizer.switch_info[0] == 1)
                {
                    Switch_switch();
                }
                if (horizontalKey < 0 && pathanalizer.switch_side_last != 1 && pathanalizer.switch_info[0] == 0)
                {
                    Switch_switch();
                }
                if (horizontalKey > 0 && pathanalizer.switch_side_last != 1 && pathanalizer.switch_info[0] == 1)
                {
                    Switch_switch();
                }
            }

            // Holding up raises engine_force_mult by 2 per second, with no clamp applied here.
            // verticalWasPressed makes the release reset the engine force to 0 only once, so on
            // later frames the GO button and cruise control are not overwritten.
            verticalKey = Input.GetAxis("Vertical");
            if (verticalKey > 0)
            { 
                train.engine_force_mult += Time.deltaTime * 2;
                verticalWasPressed = true;
                player_conrolling_speed = true;
            }
            else if (verticalWasPressed == true)
            {
                train.engine_force_mult = 0;
                verticalWasPressed = false;
            }

            // Down brakes in proportion to how far the axis is pushed and cancels the engine.
            // Otherwise the brake is zeroed every frame. The held Image_STOP case further down
            // runs after this, so its brake of 1 wins.
            if (verticalKey < 0)
            {
                train.brake_force_mult = -verticalKey;
                player_conrolling_speed = true;
                train.engine_force_mult = 0;
            }
            else
            {
                train.brake_force_mult = 0;
            }

            // The ray from the interface camera is reused by every mouse check below. Those checks
            // only hit colliders in mask within 21 units.
            ray = camera.ScreenPointToRay(Input.mousePosition);

            if (Input.mouseScrollDelta.y != 0)
            {
                // Over the minimap, the viewport point under the cursor is stored before zooming.
                // The zoom then centres either on the followed train or on that point. Scrolling
                // up gives a negative amount, for example one notch gives -200.
                if (minimap_enabled == true)
                {
                    ray = camera.ScreenPointToRay(Input.mousePosition);
                    Physics.Raycast(ray, out hit, 21, mask);
                    zoompoint = camera.WorldToViewportPoint(hit.point);
                    camMinimap.zoom_mem(zoompoint);
                    if (minimap_follow_train_status == true)
                    {
                        camMinimap.zoom(-Input.mouseScrollDelta.y * 200);
                    }
                    else
                    {
                        camMinimap.zoom_to_point(-Input.mouseScrollDelta.y * 200);
                    }
                    map_zoom_was_used = true;
                }
                else
                {
                    // Outside the minimap, scrolling changes only the third camera parameter, at 2
                    // per notch.
                    cameracontrol.setcamparams(0, 0, (-Input.mouseScrollDelta.y) * 2, true);
                }
            }

            // A left press on either panel resets touchtime and records the start point. Those
            // values are what the held and release handlers use to tell a tap, a long press and a
            // drag apart.
            if (Input.GetMouseButtonDown(0) && Physics.Raycast(ray, out hit, 21, mask))
            {
                switch (hit.transform.name)
                {
                    case "Panel_transparent_interface":
                        touchtime = 0;
                        touchpointlast = camera.WorldToViewportPoint(hit.point);
                        touchpointstart = touchpointlast;
                        break;
                    case "Panel_Minimap":
                        touchtime = 0;
                        touchpointlast = camera.WorldToViewportPoint(hit.point);
                        touchpointstart = touchpointlast;
                        break;
                    case "Image_HORN":
                        horn(0);
                        break;
                    case "Image_SNOWBLADE":
                        touchpointlast = camera.WorldToViewportPoint(hit.point);
                        touchpointstart = touchpointlast;
                        SnowPlow(0);
                        break;
                    case "Image_DISCONNECT":
                        disconnect(0);
                        break;
                }
            }
            // A right press records the starting point for the right-drag zoom. On the minimap it
            // also stores that point as the zoom centre.
            if (Input.GetMouseButtonDown(1) && Physics.Raycast(ray, out hit, 21, mask))
            {
                switch (hit.transform.name)
                {
                    case "Panel_transparent_interface":
                        touchpointlast2 = camera.WorldToViewportPoint(hit.point);
                        break;
                    case "Panel_Minimap":
                        touchpointlast2 = camera.WorldToViewportPoint(hit.point);
                        camMinimap.zoom_mem(touchpointlast2);
                        break;
                }
            }
            if (Input.GetMouseButton(1) && Physics.Raycast(ray, out hit, 21, mask))
            {
                switch (hit.transform.name)
                {
                    case "Panel_transparent_interface":
                        touchpoint2 = camera.WorldToViewportPoint(hit.point);
                        // Vertical right-drag movement, scaled by 20, drives the same camera
                        // parameter as the scroll wheel. touchpointlast2 is updated each frame, so
                        // only the change since the last frame counts.
                        cameracontrol.setcamparams(0, 0, (touchpoint2.y - touchpointlast2.y) * 20, true);
                        touchpointlast2 = touchpoint2;
                        break;
                    case "Panel_Minimap":
                        if (minimap_follow_train_status == true)
                        {
                            minimap_follow_train();
                        }
                        touchpoint2 = camera.WorldToViewportPoint(hit.point);
                        // On the minimap, the vertical drag is scaled by 5000 into a zoom toward
                        // the point stored on press. If following the train, follow is first
                        // switched via minimap_follow_train.
                        camMinimap.zoom_to_point((touchpoint2.y - touchpointlast2.y) * 5000);
                        map_zoom_was_used = true;
                        touchpointlast2 = touchpoint2;
                        break;
                }
            }
            if (Input.GetMouseButton(0) && Physics.Raycast(ray, out hit, 21, mask))
            {
                switch (hit.transform.name)
                {
                    case "Image_GO":
                        // Holding GO adds 2 per second of engine force and releases the brake.
                        // Holding STOP applies full brake and cuts the engine. Both mark the
                        // player as controlling speed, which holds off cruise control.
                        train.engine_force_mult += Time.deltaTime * 2;
                        train.brake_force_mult = 0;
                        player_conrolling_speed = true;
                        break;
                    case "Image_STOP":
                        train.brake_force_mult = 1;
                        train.engine_force_mult = 0;
                        player_conrolling_speed = true;
                        break;
                    case "Image_HORN":
                        horn(1);
                        break;
                    case "Image_SNOWBLADE":
                        SnowPlow(1);
                        break;
                    case "Image_DISCONNECT":
                        disconnect(1);
                        break;
                    case "Panel_transparent_interface":
                        touchpoint = camera.WorldToViewportPoint(hit.point);
                        touchtime += Time.deltaTime;
                        // A long press means the pointer stayed within about 0.0032 viewport units
                        // of its start (squared distance under 0.00001) for more than 0.5 s. The
                        // main view adds scaled deltaTime, so this never triggers while timeScale
                        // is 0. Resetting touchtime after a hit stops the long-press action from
                        // repeating every frame.
                        if (Vector3.SqrMagnitude(touchpoint - touchpointstart) < 0.00001f && touchtime > 0.5f)
                        {
                            ray = maincamera.ScreenPointToRay(Input.mousePosition);
                            // The second cast goes from the main camera up to 500 units. It
                            // excludes the layers in maskWithTerrain.
                            if (Physics.Raycast(ray, out hit, 500, ~maskWithTerrain.value))
                            {
                                click_train_long();
                                touchtime = 0;
                            }
                        }
                        // Dragging pans the camera. The horizontal change is scaled by 4 and the
                        // vertical by 200, and the sign is reversed so the view follows the
                        // finger.
                        cameracontrol.setcamparams((touchpointlast.x - touchpoint.x) * 4, (touchpointlast.y - touchpoint.y) * 200, 0, true);
                        touchpointlast = touchpoint;
                        break;
                    case "Panel_Minimap":
                        if (minimap_follow_train_status == true)
                        {
                            minimap_follow_train();
                        }
                        touchpoint = camera.WorldToViewportPoint(hit.point);
                        // The minimap adds unscaled time, so a long press on the map still works
                        // while the game is paused.
                        touchtime += Time.unscaledDeltaTime;
                        if (Vector3.SqrMagnitude(touchpoint - touchpointstart) < 0.00001f && touchtime > 0.5f)
                        {
                            ray = Minimapcamera.ScreenPointToRay(Input.mousePosition);
                            if (Physics.Raycast(ray, out hit, 1500, ~mask.value))
                            {
                                click_train_long();
                                touchtime = 0;
                            }
                        }
                        // Moves the minimap camera by how far the pointer moved since the last
                        // frame, then stores the new point for the next frame.
                        camMinimap.move(touchpointlast - touchpoint);
                        touchpointlast = touchpoint;
                        break;            
                }
            }

            if (Input.GetMouseButtonUp(0) && Physics.Raycast(ray, out hit, 21, mask))
            {
                switch (hit.transform.name)
                {
                    case "Image_GO":
                        train.engine_force_mult = 0;
                        break;
                    case "Image_STOP":
                        train.brake_force_mult = 0;
                        break;
                    case "Image_SWITCH":
                        Switch_switch();
                        break;
                    case "Panel_transparent_interface":
                        touchpoint = camera.WorldToViewportPoint(hit.point);
                        // A tap is a release close to the start point held for less than 0.5 s. It
                        // selects a train through click_train. A longer press has already been
                        // handled by the long-press code above.
                        if (Vector3.SqrMagnitude(touchpoint - touchpointstart) < 0.00001f && touchtime < 0.5f)
                        {
                            ray = maincamera.ScreenPointToRay(Input.mousePosition);
                            if (Physics.Raycast(ray, out hit, 500, ~maskWithTerrain.value))
                            {
                                click_train();
                            }
                        }
                        break;
                    case "Panel_Minimap":
                        touchpoint = camera.WorldToViewportPoint(hit.point);
                        if (Vector3.SqrMagnitude(touchpoint - touchpointstart) < 0.00001f && touchtime < 0.5f)
                        {
                            ray = Minimapcamera.ScreenPointToRay(Input.mousePosition);
                            // The ray origin is raised to the minimap camera's height, so the
                            // 1500-unit cast starts from the camera's altitude wherever the cursor
                            // is.
                            Vector3 temp = ray.origin;
                            temp.y = Minimapcamera.transform.position.y;
                            ray.origin = temp;
                            if (Physics.Raycast(ray, out hit, 1500, ~mask.value))
                            {
                                click_train();
                            }
                        }
                        break;
                    case "Image_RESTART":
                        Restart();
                        break;
                    case "Image_OPEN_DOOR":
                        Open_Door();
                        break;
                    case "Image_CONNECT":
                        connect();
                        break;
                    case "Image_DISCONNECT":
                        // Releasing the disconnect button finishes the 0, 1, 2 phase sequence
                        // started on press.
                        disconnect(2);
                        break;
                    case "Image_REVERSE":
                        Reverse();
                        break;
                    case "Image_HORN":
                        horn(2);
                        break;
                    case "Image_SNOWBLADE":
                        SnowPlow(2);
                        break;
                    case "Image_PAUSE":
                        Pause();
                        break;
                    case "Image_MENU":
                        Menu();
                        break;
                    case "Image_FXSOUND":
                        FXSound();
                        break;
                    case "Image_MUSIC":
                        Music();
                        break;
                    case "Image_SAVE":
                        Save();
                        break;
                    case "Image_CRANE_MODE":
                        Crane_mode();
                        break;
                    case "Image_SETTINGS":
                        settings();
                        break;
                    case "Image_HEADLIGHT":
                        Headlight();
                        break;
                    case "Image_INSIDELIGHT":
                        InsideLight();
                        break;
                    case "Image_ALL_POWER":
                        AllPower();
                        break;
                    case "Image_CAMERA_v2":
                        switchcamera();
                        break;
                    case "Image_CAMERA_POINT":
                        switchcamerapoint();
                        break;
                    case "Image_SIGNAL":
                        move_interface_signal();
                        break;
                    case "Image_MESSAGES":
                        messages();
                        break;
                    case "Image_ADD_TRAIN":
                        AddTrainPanel();
                        break;
                    case "Image_TRACK_REPAIR":
                        TrackRepair();
                        break;
                    case "Image_TRACK_MEASURE":
                        TrackMeasure();
                        break;
                    case "Image_CRUISE_CONTROL":
                        CruiseControl();
                        break;
                    case "Image_GRINDING":
                        Grinding();
                        break;
                    case "Image_RAILDIRTCLEAN":
                        RailDirtClean();
                        break;
                    case "Image_MAP":
                    case "Image_MAP_OFF":
                    case "Image_MAP_ON":
                        minimap(false, false);
                        break;
                    case "Image_FOLLOW_TRAIN":
                        minimap_follow_train();
                        break;
                    case "Image_SHOW_ICONS":
                        switch_icons();
                        break;
                    case "Image_CRANE":
                        Repair();
                        break;
                    case "Image_SWITCH_ROTATION":
                        // The upper and lower halves of the button, split at a world y of -5.6,
                        // rotate the switch in opposite directions. Nothing happens if no rotation
                        // switch exists.
                        if (rotation_switch.RS != null)
                        {
                            if (hit.point.y > -5.6f)
                            {
                                rotation_switch.RS.Rotate_To_Next_Line_Start(1);
                            }
                            else
                            {
                                rotation_switch.RS.Rotate_To_Next_Line_Start(-1);
                            }
                        }
                        break;
                    case "Image_TYPE_SWITCH":
                        // The type switch button only acts when sortType is 1. It uses the same
                        // upper/lower split as the rotation button.
                        if (sortType == 1)
                        {
					        if (hit.point.y > -5.6f)
                            {
                                set_wagon_type(1);
                            }
                            else
                            {
                                set_wagon_type(-1);
                            }                    
                        }
                        break;
                }
            }
        }
        // Copied from the train every frame. A change here is one of the triggers that recomputes
        // the signal points below.
        block_point_to_check = train.block_point_to_check;
        block_point_to_check_increment = train.block_point_to_check_increment;

        // The next block points are recomputed only when the current switch changes, its state
        // changes, or the block point to check moves. point1 to point4 then hold the values from
        // the most recent recompute. force_refresh_semaphore_line forces this branch by resetting
        // last_block_point_to_check.
        if (pathanalizer.cur_switch != last_switch || (pathanalizer.cur_switch == last_switch && last_switch_state != switch_info[0])
            || block_point_to_check != last_block_point_to_check)
        {
            pathanalizer.find_next_2_block_point(block_point_to_check, block_point_to_check_increment,
                out point1, out point2, out point3, out point4);

            last_switch = pathanalizer.cur_switch;
            last_block_point_to_check = block_point_to_check;
            last_switch_state = switch_info[0];

            // The train is given point1 as its next block point only while its current point is in
            // the same block as the current switch.
            if (points_block[train.cur] == switch_block[pathanalizer.switch_num])
            {
                train.set_next_block_point(point1);
            }
        }

        // status is zero only when blocks[block] + paths[path] equals -2, for example both -1. Any
        // larger sum makes it positive, which later shows red.
        block = points_block[point1];
        path = points_path[point1];
        status = blocks[block] + paths[path] + 2;
        //add no_entry_check stopper state
        if (entrance_blocker[point1] != 255 && pathanalizer.stationBlockers[entrance_blocker[point1]].CheckBlockerState(train.train_id) == true)
        {
            status++;
        }

        // Reservations are summed the same way for the same block and path.
        status_reserve = blocks_reserve[block] + paths_reserve[path] + 2;
        // -1 means that no path beyond the switch is taken into account.
        status_switch_next_path_reserve = -1;

        // When the train is about to enter the switch block with the switch in state 1 and a
        // following path in switch_info[5], that path's occupancy plus one is added to status. Its
        // reservation is also recorded, so a diverging route is checked past the switch.
        if (points_block[train.next_block_point] == switch_block[pathanalizer.switch_num]
            && switch_info[0] == 1 && switch_info[5] != -1)
        {
            status += paths[switch_info[5]] + 1;
            status_switch_next_path_reserve = paths_reserve[switch_info[5]];
        }

        // Lamp colour and sounds are re-evaluated only when one of the three values changes, so
        // the alert sound plays once per transition.
        if(laststatus != status || laststatus_reserve != status_reserve
            || laststatus_switch_next_path_reserve != status_switch_next_path_reserve)
        {
            reserved = 0;

            // && binds tighter than ||. The route counts as reserved when the reservation status
            // is positive and neither the block nor the path reservation equals this train's id,
            // or when the path beyond the switch has any reserve value above -1.
            if (status_reserve > 0 && blocks_reserve[block] != train.train_id && paths_reserve[path] != train.train_id
                || status_switch_next_path_reserve > -1) //switched to reserved track - or -1
            {
                reserved = 1;
            }

            if (status > 0 || reserved > 0)
            {
                // Checking the sprite first means the red sound plays only when the lamp was not
                // already red.
                if (cur_image.sprite != red_sprite)
                {
                    cur_image.sprite = red_sprite;
                    semaphore_line_mat.SetColor(tintcolorID, red_color);
                    audiomanager.Play_UI_Sound(audiomanager.alert_red, 1f);
                }
            }
            else
            { 
                // Clearing this makes the yellow check below fire again whenever the next block is
                // busy after the lamp returns to green.
                last_next_block_status = false;

                if (cur_image.sprite != green_sprite)
                {
                    cur_image.sprite = green_sprite;
                    semaphore_line_mat.SetColor(tintcolorID, green_color);
                    audiomanager.Play_UI_Sound(audiomanager.alert_green, 1f);
                }
            }
            laststatus = status;
            laststatus_reserve = status_reserve;
            laststatus_switch_next_path_reserve = status_switch_next_path_reserve;
        }

        // Yellow warns that the block after the next one (point2) is occupied or reserved. The
        // result comes from pathanalizer for this train's id.
        next_block_status = pathanalizer.checkoccupation_and_reservation(point2, train.train_id);

        // Red takes precedence, and yellow or green is applied only when the result changes.
        // Example: occupied at point2 while green turns the lamp yellow once; when point2 clears,
        // it turns green once.
        if (cur_image.sprite != red_sprite && last_next_block_status != next_block_status)  // check if no red, also only once on chagne
        {
            if (next_block_status == true) //occupied - or checked from different train
            {
                if (cur_image.sprite != yellow_sprite)
                {
                    cur_image.sprite = yellow_sprite;
                    semaphore_line_mat.SetColor(tintcolorID, yellow_color);
                    audiomanager.Play_UI_Sound(audiomanager.alert_yellow, 1f);
                }
            }
            else
            {
                if (cur_image.sprite != green_sprite)
                {
                    cur_image.sprite = green_sprite;
                    semaphore_line_mat.SetColor(tintcolorID, green_color);
                    audiomanager.Play_UI_Sound(audiomanager.alert_green, 1f);
                }
            }

            last_next_block_status = next_block_status;
        }

        if (lastpoint3 != point3)
        {
            // The 3D signal line marker is placed at point3 and faces point4. It is moved only
            // when point3 changes, or after force_refresh_semaphore_line_position resets
            // lastpoint3.
            semaphore_line_trans.position = points[point3];
            semaphore_line_trans.LookAt(points[point4]);
            lastpoint3 = point3;
        }

        if (door_anim != train.door_anim)
        {
            // Mirrors the train's door animation value onto the HUD. The value moves the two door
            // images between their start and end positions and sets the lamp alpha, so for example
            // 0.5 places them halfway at half opacity.
            door_anim = train.door_anim;
            door1rect.localPosition = Vector3.Lerp(door1startpos, door1endpos, door_anim);
            door2rect.localPosition = Vector3.Lerp(door2startpos, door2endpos, door_anim);
            door_status_color.a = door_anim;
            door_status_lamp.color = door_status_color;
        }

        if (repair_mode != train.repair_mode)
        {
            // repair_mode drives the crane lamp alpha. Unless the train has collided, it also
            // scales the crash brake force, so a repair_mode of 0 sets it to 0.
            repair_mode = train.repair_mode;
            crane_status_lamp_color.a = repair_mode;
            crane_image_lamp.color = crane_status_lamp_color;
            if(train.train_collided == false)
            {
                train.crash_brake_force = train.brake_force * train.repair_mode;
            }
        }

        if (snowplow_mode != train.snowplow_mode)
        {
            // The snowplow lamp alpha follows the train's snowplow mode.
            snowplow_mode = train.snowplow_mode;
            snowplow_status_lamp_color.a = snowplow_mode;
            snowplow_image_lamp.color = snowplow_status_lamp_color;
        }

        // Time builds up in a double and is scaled by timeMult, which avoids float rounding
        // growing over long sessions. The float copy is what the HUD and disconnect_pressed_time
        // use.
        timerDouble += Time.deltaTime * timeMult;
        timer = (float)timerDouble;
        // Score grows with the square of speed. Example: speed 20 for one second at timeMult 1
        // adds 400 × 0.00005 = 0.02.
        score += train.speed * train.speed * Time.deltaTime * 0.00005f * timeMult;
        // A pending bonus or penalty in score_add is applied one point per frame. A penalty stops
        // at zero: once score is below 1, score is set to 0 and the rest of the penalty is
        // dropped.
        if (score_add != 0)
        {
            if (score_add > 0)
            {
                score++;
                score_add--;
            }
            if (score_add < 0)
            {
                if (score >= 1)
                {
                    score--;
                    score_add++;
                }
                else
                {
                    score = 0;
                    score_add = 0;
                }
            }
        }

        // -- Text Update --------------------------------------------------------------------

        timerMinutes = (int)Mathf.Floor(timer / 60);
        // Example: timer 125.7 gives 02:05. The text is rebuilt only when the whole second
        // changes, and the minutes string only when the minute changes.
        timerSeconds = (int)Mathf.Floor(timer % 60);
        if (timerMinutes != timerMinutesLast || timerSeconds != timerSecondsLast)
        {
            if (timerMinutes != timerMinutesLast)
            {
                timerMinutesString = timerMinutes.ToString("00");
            }
            timerSecondsString = timerSeconds.ToString("00");
            txt_time.text = timerMinutesString + ":" + timerSecondsString;
            timerMinutesLast = timerMinutes;
            timerSecondsLast = timerSeconds;
        }

        // The displayed value is speed × 1.8, truncated and shown with three digits, so speed 10
        // shows 018.
        currentSpeed = (int)(train.speed * 1.8f);
        if (currentSpeed != currentSpeedLast)
        {
            txt_speed.text = currentSpeed.ToString("000");
            currentSpeedLast = currentSpeed;
        }

        scoreInt = (int)score;
        if (scoreInt != scoreIntLast)
        {
            // The label is refreshed only when the integer score changes. "00000" pads to five
            // digits, and longer scores widen the text.
            txt_score.text = score.ToString("00000");
            scoreIntLast = scoreInt;
            if (txt_score.text.Length != txt_score_length_last)
            {
                txt_best_rect_set_pos = txt_best_rect_startpos;
                // The best-score labels shift right by 12 for each character beyond five. A
                // six-character score such as 123456 moves them by 12.
                txt_best_rect_set_pos.x += (txt_score.text.Length - 5) * 12;
                txt_best_rect.localPosition = txt_best_rect_set_pos;

                txt_best_rect_set_pos = txt_best_name_rect_startpos;
                txt_best_rect_set_pos.x += (txt_score.text.Length - 5) * 12;
                txt_best_name_rect.localPosition = txt_best_rect_set_pos;

                txt_score_length_last = txt_score.text.Length;
            }
        }

        // Only on maps with a metro. Terrain turns transparent while the train's current point has
        // electricity type 3. Water turns transparent while the train is below y -20. Both are
        // applied only on change.
        if (pathanalizer.metroOnMap)
        {
            if (pathanalizer.electricity_type[train.cur] != electricity_type_last)
            {
                if (pathanalizer.metroOnMap == true)
                {
                    cameracontrol.set_terrain_transparency(pathanalizer.electricity_type[train.cur] == 3);
                }
                electricity_type_last = pathanalizer.electricity_type[train.cur];
            }

            water_transparent = train.pos.y < -20 ? true : false;
            if (water_transparent != water_transparent_last)
            {
                cameracontrol.set_water_transparency(water_transparent);
                water_transparent_last = water_transparent;
            }
        }
        
       
        // -- cruise control ---------------------------------------
        if(train.brake_force_mult > 0)
        {
            // Any brake still applied, from the keyboard, the STOP button or elsewhere, counts as
            // the player controlling speed, so cruise control never fights it.
            player_conrolling_speed = true;
        }

        // While the player controls speed, the current speed is stored each frame as the cruise
        // target. On the first frame without control, the target is taken again. After that,
        // cruise control holds the speed, but only above 1.
        cruise_control_is_controlling = false;
        if (player_conrolling_speed == true)
        {
            player_conrolling_speed_last = true;
            cruise_control_speed = train.speed;
            engine_force_mult_before_cruise = train.engine_force_mult;
        }
        else if (cruise_control_enabled == true)
        {
            if(player_conrolling_speed_last == true)
            {
                cruise_control_speed = train.speed;
                player_conrolling_speed_last = false;
            }

            if (train.speed > 1f)
            {
                // Only on the first cruising frame after the player was accelerating, the engine
                // starts at speed × max_speed_invert, clamped to 0..1. For example, 0.6 starts it
                // at 0.6. Zeroing engine_force_mult_before_cruise at the end of the branch
                // prevents this seed from repeating.
                if (engine_force_mult_before_cruise > 0f)
                {
                    train.engine_force_mult = Mathf.Clamp01(train.speed * train.max_speed_invert);
                }
                cruise_control_is_controlling = true;
                // Below the target, the brake is released and the engine rises by 1 per second.
                // Above it, the engine falls by 1 per second, down to 0. Cruise control never
                // applies the brake.
                if (train.speed < cruise_control_speed)
                {
                    train.engine_force_mult += Time.deltaTime;
                    train.brake_force_mult = 0f;
                }
                else
                {
                    train.engine_force_mult -= Time.deltaTime;
                    if (train.engine_force_mult < 0f)
                    {
                        train.engine_force_mult = 0f;
                    }
                }
            }
            engine_force_mult_before_cruise = 0f;
        }

    }

    /// <summary>
    /// Resetting the cached block point makes the next Update recompute point1 to point4, unless
    /// block_point_to_check is itself -1.
    /// </summary>
    public void force_refresh_semaphore_line()
    {
        last_block_point_to_check = -1; 
    }

    /// <summary>
    /// Makes the next Update move the signal line marker, unless point3 is itself -1.
    /// </summary>
    public void force_refresh_semaphore_line_position()
    {
        lastpoint3 = -1; 
    }

    // -- Main train switch -------------------------------------------------------------

    private void Switch_main_train_everywhere()
    {
        // Hands the current train to the camera, object generator, path analyzer, audio manager
        // and on-screen signal arrow, then resets the audio and controls for it. It must be called
        // after the train field has been reassigned. last_train_id records which train these
        // references were set for.
        last_train_id = train.train_id;
        cameracontrol.train = train;
        objgen.maintrain = train;
        pathanalizer.train = train;
        audiomanager.maintrain = train;
        audiomanager.Switch_Main_Train_Sound();
        signal_arrow_on_screen.maintrain = train;
        set_controls_for_train_type();
        if (settings_parent.activeSelf == true)
        {
            settings();
        }
    }
}
