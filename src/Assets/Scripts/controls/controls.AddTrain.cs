/*
 * Lets the player pick, preview and pay for an extra train placed on the main train's track, and
 * also holds a few related UI toggles: lamp fades, minimap fly-to, task switching, and the save
 * and messages panels. Opening the panel pauses time, measures the free track ahead and starts
 * Add_Train, which builds a preview from the current catalogue entry, colour and wagon count. The
 * selection handlers rebuild that preview and are ignored while add_train_running is set.
 * AddTrainButtonClick prices the choice and sends the player to points, a rewarded ad or a
 * purchase. Each of these ends in AddTrainSuccess, which gives the preview an id and a name and
 * registers it in addedTrainsDictionary. Add_Train_Before_Load rebuilds saved trains with the same
 * id and naming scheme.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Newtonsoft.Json;
using System.Linq;

public partial class controls : MonoBehaviour, IDataPersistence
{
    /// <summary>
    /// Fades the connect lamp toward to_alpha. Each frame lerps from the current alpha, not a fixed
    /// start, with t growing by scaled deltaTime, so the fade eases out and lands exactly on
    /// to_alpha once animtime reaches 1, about one second. With timeScale at 0 it makes no
    /// progress.
    /// </summary>
    private IEnumerator Animate_connect_status_lamp(float to_alpha)
    {
        connect_status_color = connect_status_lamp.color;
        float animtime = 0;
        while (animtime < 1)
        {
            animtime += Time.deltaTime;
            connect_status_color.a = Mathf.Lerp(connect_status_color.a, to_alpha, animtime);
            connect_status_lamp.color = connect_status_color;
            yield return null;
        }
        yield break;
    }

    
    /// <summary>
    /// Fades the follow lamp and, when turning on, flies the minimap camera to its follow position.
    /// Unscaled time doubled gives about half a second, even while the game is paused. When turning
    /// off, the camera switches to free mode at once and only the lamp fades.
    /// Animate_follow_train_running stays true for the whole transition.
    /// </summary>
    private IEnumerator Animate_follow_train(bool turn_on)
    {
        Animate_follow_train_running = true;
        // Fixed start point for the fly-in; each frame interpolates from here by animtime rather
        // than from the moving camera.
        Vector3 from_pos = camMinimap.transform.position;
        float to_alpha = 0;
        if (turn_on)
            to_alpha = 1;
        else
            camMinimap.minimap_camera_position = camMinimap.minimap_camera_position_to_free;

        follow_train_status_color = follow_train_lamp.color;
        float animtime = 0;
        while (animtime < 1)
        {
            animtime += Time.unscaledDeltaTime*2;
            follow_train_status_color.a = Mathf.Lerp(follow_train_status_color.a, to_alpha, animtime);
            follow_train_lamp.color = follow_train_status_color;
            if (turn_on)
                camMinimap.anim_minimap_camera_position_to_follow_main_train(from_pos, animtime);
            yield return null;
        }


        // Follow mode is set only after the fly-in ends, so the follow logic does not move the
        // camera during the animation.
        if (turn_on)
        {
            camMinimap.minimap_reset_pos();
            camMinimap.minimap_camera_position = camMinimap.minimap_camera_position_to_follow_main_train;
        }
        Animate_follow_train_running = false;

    }

    /// <summary>
    /// Moves the minimap to the first wagon of the current target at the minimum zoom. It needs
    /// currentTarget to be a valid index with at least one wagon. An initial call at progress 0 and
    /// two single-frame waits, with the minimal scale set in between, come before a SmoothStep ease
    /// of about two seconds of unscaled time.
    /// </summary>
    private IEnumerator ShowTargetOnMap()
    {
        float zoom = camMinimap.GetMinZoom();
        Vector3 from_pos = camMinimap.transform.position;
        Vector3 to_pos = targets[currentTarget].wagons_tc[0].transform.position;
        camMinimap.anim_minimap_camera_pos_and_zoom(from_pos, to_pos, zoom,0);
        yield return null;
        camMinimap.SetFreetrainTargetMimimalScale(15);
        yield return null;
        float animtime = 0;
        while (animtime < 1)
        {
            animtime += Time.unscaledDeltaTime*0.5f;
            camMinimap.anim_minimap_camera_pos_and_zoom(from_pos, to_pos, zoom, Mathf.SmoothStep(0,1,animtime));
            yield return null;
        }
    }

    /// <summary>
    /// Switches the active task to save_target and records which wagon was clicked for it.
    /// </summary>
    private void activate_task()
    {
        audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        // A negative currentTarget means no task yet. A previous type 1 task first gives up this
        // train's station path reservation before the switch.
        if(currentTarget>=0 && targets[currentTarget].type == 1)
        {
            pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, train.train_id);
            target_path_reserved = false;
        }
        
        train.index_for_target = clicked_wagon.index;
        currentTarget = save_target;

        // A type 1 task whose wagons are all connected is shown and checked periodically. A type 1
        // task without that goes to set_target_to_freetrain. A type 10 task is shown and the
        // periodic check is stopped.
        if(check_all_target_wagons_are_connected() && targets[currentTarget].type == 1)
        {
            pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget);
            // The flag keeps a single instance of the checker running. Starting it by name lets
            // the later StopCoroutine by name find it.
            if (!check_target_pereodicaly_running)
            {
                StartCoroutine("Check_Target_Pereodicaly");
            }
                
            signal_arrow_on_screen.Set_Train_to_Display(null);
        }
        else
        {
            if (targets[currentTarget].type == 1)
            {
                set_target_to_freetrain();
            }
            if (targets[currentTarget].type == 10)
            {
                signal_arrow_on_screen.Set_Train_to_Display(null);
                pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget);
                if (check_target_pereodicaly_running)
                {
                    // Resetting the flag lets a later type 1 activation start the checker again.
                    StopCoroutine("Check_Target_Pereodicaly");
                    check_target_pereodicaly_running = false;
                }
            }
        }
        minimap(false);

    }

    private void Save()
    {
        if (savePanel.activeSelf)
        {
            savePanel.SetActive(false);
        }
        else
        {
            savePanel.SetActive(true);
        }
    }

    /// <summary>
    /// Merges paid colour variants from the addressables catalogue into trainsFromJSON. For each
    /// paid entry and each name in its apply_list, every catalogue train with that name gets the
    /// colours and costs appended, its basename overwritten, and one color_order entry per new
    /// colour, numbered on from the current count. Example: color_order [1,2,3] plus two paid
    /// colours becomes [1,2,3,4,5]. A second run would append everything again.
    /// </summary>
    private void AddPaidTrainsByName(PaidTrains paidTrains)
    {
        for(int a = 0; a < paidTrains.train.Length; a++)
        {
            for(int b = 0; b < paidTrains.train[a].apply_list.Count; b++)
            {
                for (int c = 0; c < trainsFromJSON.train.Length; c++)
                {
                    if(paidTrains.train[a].apply_list[b] == trainsFromJSON.train[c].name)
                    {
                        trainsFromJSON.train[c].color.AddRange(paidTrains.train[a].color);
                        trainsFromJSON.train[c].cost.AddRange(paidTrains.train[a].cost);
                        trainsFromJSON.train[c].basename = paidTrains.train[a].basename;
                        for(int g = 0; g < paidTrains.train[a].color.Count; g++)
                        {
                            trainsFromJSON.train[c].color_order.Add(trainsFromJSON.train[c].color_order.Count + 1);
                        }
                    }
                }
            }
        }
    }

    public bool AddTrainPanelActiveSelf()
    {
        return this.addTrainPanel.activeSelf;
    }

    /// <summary>
    /// Toggles the add-train panel. Closing restores time and audio and destroys any preview that
    /// was not bought. Opening is refused after a collision or during recovery. It closes the other
    /// panels, requires the conditions below, then pauses the game and starts the preview.
    /// </summary>
    private void AddTrainPanel()
    {
        // Cleared on every toggle so a money lock from an earlier session cannot make
        // AddTrainByMoneySuccessWithCheck add a train later.
        wasLockedByMoney = false;
        if (addTrainPanel.activeSelf)
        {
            audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
            Time.timeScale = 1f;
            AudioListener.pause = false;
            this.addTrainPanel.SetActive(false);
            if (dialog_panel.activeSelf)
                dialog_panel.SetActive(false);
            if (addedTrainFromJSONGameobject != null)
            {
                // Only an unbought preview is still referenced here, because AddTrainSuccess
                // clears the field before closing.
                Destroy(addedTrainFromJSONGameobject);
                addedTrainFromJSONGameobject = null;
            }
        }
        else
        {
            if (this.train.train_collided)
                return;
            if (recovery_in_progress())
                return;
            audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
            // The merge happens once, and only after addressables have loaded. If they are not
            // ready yet, the next opening tries again.
            if (!paidTrainsAreAdded)
            {
                if (AddressablesManager.AM.addressablesLoaded)
                {
                    AddPaidTrainsByName(AddressablesManager.AM.trains);
                    paidTrainsAreAdded = true;
                }
            }

            if (minimap_enabled)
                minimap(false);
            if (messagesPanel.activeSelf)
                messages();
            if (dialog_panel.activeSelf)
                dialog_panel.SetActive(false);
            if (dialog_panel_v2.activeSelf)
                dialog_panel_v2.SetActive(false);
            // The main train must stand on a station point, the station type must be 3, speed must
            // be at most 0.01, and the station path must not be a hump yard. The station and path
            // numbers are passed minus one. Otherwise a message is shown and the panel stays
            // closed.
            if (!pathanalizer.check_train_point_is_on_station(train.cur) ||
                pathanalizer.get_maintrain_station_type() != 3 ||
                train.speed > 0.01f || pathanalizer.isHumpYard(train.station_number_cur - 1, train.station_path_number_cur - 1))
            {
                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_cargostationfunc"],0,5.0f);
                return;
            }
            Time.timeScale = 0f;
            AudioListener.pause = true;
            this.addTrainPanel.SetActive(true);
            txt_score_add_train.text = txt_score.text;
            // Pads to five digits, so 42 shows as "00042".
            txt_score_add_train_full.text = available_points_value.ToString("00000");
            // Free space is the smallest of the distance to the next block point minus 1.5 and two
            // ray checks, minus a margin of 8. Example: block point 60 away, rays 50 and 45 gives
            // min(58.5, 50, 45) - 8 = 37. Preview placement and buying both compare this with the
            // train length.
            freeDistance = Mathf.Min(Vector3.Distance(train.pos, pathanalizer.points[train.next_block_point]) - 1.5f, CheckPathFreeDistanceByRay(3.0f), CheckPathFreeDistanceByRay(0.5f)) - 8;
            addedTrainFromJSONGameobject = null;
            // Add_Train runs up to its first yield right here, so the preview exists before
            // Set_Train_Buttons is called.
            StartCoroutine(Add_Train());
            Set_Train_Buttons();
        }
    }
    /// <summary>
    /// Maps an added train's id back to its entry. It only works in freeplay. Ids are 12000 plus
    /// the dictionary count at insertion, so 12002 gives t = 2, the third value in enumeration
    /// order, provided Count is above 2.
    /// </summary>
    public bool GetAddedTrain(int train_id, out FreeTrain ft)
    {
        ft = null;
        if (!freeplay)
            return false;
        int t = train_id - 12000;
        if (addedTrainsDictionary.Count > t)
        {
            ft = addedTrainsDictionary.Values.ElementAt(t);
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// Prices the selected train and opens the matching dialog. It does nothing while the preview
    /// is rebuilding, and it shows an error when the train is longer than freeDistance.
    /// </summary>
    private void AddTrainButtonClick()
    {
        if (add_train_running)
        {
            return;
        }
        wasLockedByMoney = false;
        audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        if (freeDistance > addedTrainFromJSONGameobject.GetComponent<FreeTrain>().calculate_train_length())
        {
            if (trainsFromJSON.train[currentTrainFromJSON].type != 3)
            {
                // Base price for a non-type-3 train. With 2 trains already added it is 3 × 200 =
                // 600, or 300 with noadv; pro is a flat 100.
                scores_needed = (addedTrainsDictionary.Count + 1) * 200;
                if (Advertisment.AD.noadv)
                    scores_needed = (addedTrainsDictionary.Count + 1) * 100;
                if (Advertisment.AD.Is_Pro)
                {
                    scores_needed = 100;
                }
                else
                {
                    // The PlayerPrefs key is name_order for normal colours and name_pN for money
                    // colours, where N is the order minus paid_for_money_from. A colour without a
                    // key costs extra. Example: index 1 with paid_from 2 adds (1 - 2 + 2) × 200 =
                    // 200. The clamp keeps the extra at 0 or more.
                    string addtrain_pref = trainsFromJSON.train[currentTrainFromJSON].name+ "_" + trainsFromJSON.train[currentTrainFromJSON].color_order[currentTrainColorFromJSON];
                    if (trainsFromJSON.train[currentTrainFromJSON].paid_for_money_from < trainsFromJSON.train[currentTrainFromJSON].color_order[currentTrainColorFromJSON])
                    {
                        addtrain_pref = trainsFromJSON.train[currentTrainFromJSON].name+ "_p" + (trainsFromJSON.train[currentTrainFromJSON].color_order[currentTrainColorFromJSON] - trainsFromJSON.train[currentTrainFromJSON].paid_for_money_from);
                    }
                    if (!PlayerPrefs.HasKey(addtrain_pref))
                    {
                        scores_needed += Mathf.Clamp((currentTrainColorFromJSON - trainsFromJSON.train[currentTrainFromJSON].paid_from + 2) * 200, 0, int.MaxValue);
                    }
                }
            }
            else
            {
                // Type 3 pricing scales with wagons. Example: 4 wagons and 1 train already added
                // gives 4 × 25 + 100 = 200, or 140 with noadv; pro pays 40.
                scores_needed = add_wagon_count * 25 + addedTrainsDictionary.Count * 100;
                if (Advertisment.AD.noadv)
                    scores_needed = add_wagon_count * 10 + addedTrainsDictionary.Count * 100;
                if (Advertisment.AD.Is_Pro)
                {
                    scores_needed = add_wagon_count * 10;
                }
            }
            
            // Colours past paid_for_money_from need a purchase for non-pro players. Unless all
            // items are free, an unbought one sets wasLockedByMoney and shows the unavailable
            // dialog. A bought one costs 100. When all are free, bought ones still cost 100 and
            // unbought ones keep the computed price.
            if (!Advertisment.AD.Is_Pro && trainsFromJSON.train[currentTrainFromJSON].paid_for_money_from < trainsFromJSON.train[currentTrainFromJSON].color_order[currentTrainColorFromJSON])
            {
                if (!IAPManager.IAPM.allAreFree)
                {
                    if (!IAPManager.IAPM.CheckIsInPurchases(trainsFromJSON.train[currentTrainFromJSON].basename + "_p" + (trainsFromJSON.train[currentTrainFromJSON].color_order[currentTrainColorFromJSON] - trainsFromJSON.train[currentTrainFromJSON].paid_for_money_from)))
                    {
                        wasLockedByMoney = true;
                        dialog_window(LocalDictionary.dictionary["purchases_not_available"], LocalDictionary.dictionary["okay"], "", close_dialog_window,null, false, true);
                        return;
                    }
                    else
                    {
                        scores_needed = 100;
                    }
                }

                else
                {
                    if (IAPManager.IAPM.CheckIsInPurchases(trainsFromJSON.train[currentTrainFromJSON].basename + "_p" + (trainsFromJSON.train[currentTrainFromJSON].color_order[currentTrainColorFromJSON] - trainsFromJSON.train[currentTrainFromJSON].paid_for_money_from)))
                    {
                        scores_needed = 100;
                    }
                }
            }
            // Either balance must be strictly above the price, so an exact balance is not enough.
            // The literal "3000" in the localised text is replaced by the price. Without noadv,
            // the second button offers an ad instead of cancel.
            if (available_points_value>scores_needed || score>scores_needed)
            {
                if (Advertisment.AD.noadv)
                    dialog_window(LocalDictionary.dictionary["add_train_points_needed"].Replace("3000", scores_needed.ToString()), LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], AddTrainByPoints, close_dialog_window, false, false);
                else
                    dialog_window(LocalDictionary.dictionary["add_train_points_needed"].Replace("3000", scores_needed.ToString()), LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["ad"], AddTrainByPoints, AddTrainByAds, true, false);
            }
            else
            {
                // When points are short and ads are on, the primary button offers the rewarded ad.
                if (Advertisment.AD.noadv)
                    dialog_window(LocalDictionary.dictionary["add_train_points_not_enough"], LocalDictionary.dictionary["okay"], "", close_dialog_window,null, false, true);
                else
                    dialog_window(LocalDictionary.dictionary["add_train_points_not_enough"], LocalDictionary.dictionary["ad"], LocalDictionary.dictionary["cancel"], AddTrainByAds, close_dialog_window, false, false);
            }
        }
        else
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_notenoughspace"],MessageStatus.STATUS_ERROR,5.0f);
        }

    }

    private void AddTrainByMoney()
    {
        // Product id built as basename_pN, the same as in AddTrainButtonClick.
        IAPManager.IAPM.BuyProduct(trainsFromJSON.train[currentTrainFromJSON].basename + "_p" + (trainsFromJSON.train[currentTrainFromJSON].color_order[currentTrainColorFromJSON] - trainsFromJSON.train[currentTrainFromJSON].paid_for_money_from));
        close_dialog_window();
    }
    private void AddTrainByAds()
    {
        // The dialog closes first. If no rewarded ad is loaded, nothing further happens and no
        // train is added.
        close_dialog_window();
        if (Advertisment.AD.RewardedAdIsLoaded())
        {
            Advertisment.AD.ShowRewardedAd();
        }
    }

    public void AddTrainByAdsSuccess()
    {
        // Invoke with a zero delay defers AddTrainSuccess instead of calling it from inside the
        // callback.
        Invoke("AddTrainSuccess",0);
    }
    public void AddTrainByMoneySuccess()
    {
        wasLockedByMoney = false;
        Invoke("AddTrainSuccess", 0);
    }

    /// <summary>
    /// Adds the train after a purchase only if the panel is still open, this choice was blocked by
    /// money, and the current colour's product is now owned. A purchase of any other product adds
    /// nothing.
    /// </summary>
    public void AddTrainByMoneySuccessWithCheck()
    {
        if (addTrainPanel.activeSelf)
        {
            if (wasLockedByMoney)
            {
                if (IAPManager.IAPM.CheckIsInPurchases(trainsFromJSON.train[currentTrainFromJSON].basename + "_p" + (trainsFromJSON.train[currentTrainFromJSON].color_order[currentTrainColorFromJSON] - trainsFromJSON.train[currentTrainFromJSON].paid_for_money_from)))
                {
                    wasLockedByMoney = false;
                    Invoke("AddTrainSuccess", 0);
                }
            }
        }
    }
    /// <summary>
    /// Pays from score when it is strictly above the price, otherwise from the stored points, which
    /// are then saved.
    /// </summary>
    private void AddTrainByPoints() //добавить поезд при помощи очков
    {
        if (score > scores_needed)
        {
            // Above 400 the cost is split. Example: 800 takes 600 from score and 200 from
            // score_add. Prices of 400 or less come entirely from score_add.
            if (scores_needed > 400)
            {
                score -= scores_needed - 200;
                score_add -= 200;
            }
            else
            {
                score_add -= scores_needed;
            }
        }
        else
        {
            available_points_value -= scores_needed;
            SavePointsPrefCurrent();
        }
        close_dialog_window();
        AddTrainSuccess();
    }
    /// <summary>
    /// Turns the preview into a permanent added train, then closes the panel. Name and id both use
    /// the count before insertion, so the first train becomes name_custom_000 with id 12000. This
    /// matches GetAddedTrain and the names Add_Train_Before_Load rebuilds.
    /// </summary>
    private void AddTrainSuccess()
    {
        if (addedTrainFromJSONGameobject.GetComponent<MainTrain>())
        {
            audiomanager.SetAddedMaintrainSounds(addedTrainFromJSONGameobject.GetComponent<MainTrain>());
        }
        addedTrainFromJSONGameobject.name = trainsFromJSON.train[currentTrainFromJSON].name + "_custom_" + addedTrainsDictionary.Count.ToString("000");
        addedTrainFromJSONGameobject.GetComponent<FreeTrain>().train_id = 12000 + addedTrainsDictionary.Count;
        addedTrainFromJSONGameobject.GetComponent<FreeTrain>().set_wagons_ids();
        addedTrainFromJSONGameobject.GetComponent<FreeTrain>().AddWagonsToDictionary(ref wagon_tc_dictionary);
        addedTrainFromJSONGameobject.GetComponent<FreeTrain>().sourceName = trainsFromJSON.train[currentTrainFromJSON].name;
        addedTrainsDictionary.Add(addedTrainFromJSONGameobject.name, addedTrainFromJSONGameobject.GetComponent<FreeTrain>());
        // Cleared before AddTrainPanel runs its closing path, which would otherwise destroy the
        // train just added.
        addedTrainFromJSONGameobject = null;
        AddTrainPanel();
    }

    /// <summary>
    /// Picks a colour and rebuilds the preview; it is ignored during a rebuild.
    /// </summary>
    private void Set_Train_Color(int colornum)
    {
        if (add_train_running)
        {
            return;
        }
        audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        currentTrainColorFromJSON = colornum;
        // Add_Train runs up to its yield immediately and sets the add button from the mission
        // check. The disable below therefore overrides that for money colours until
        // AddTrainPaidTextureLoadSuccess decides.
        StartCoroutine(Add_Train());
        colorSelectOfTrainToAdd.GetComponent<RectTransform>().position = colorAddTrainButtons[currentTrainColorFromJSON].GetComponent<RectTransform>().position;
        if (trainsFromJSON.train[currentTrainFromJSON].paid_for_money_from < trainsFromJSON.train[currentTrainFromJSON].color_order[currentTrainColorFromJSON])
        {
            add_train_btn.interactable = false;
        }
    }

    /// <summary>
    /// Wagon count stays between 1 and 10, and each change rebuilds the preview. Add_Train copies
    /// add_wagon_count into the new preview.
    /// </summary>
    private void Add_Wagon()
    {
        if (add_train_running)
        {
            return;
        }
        if (add_wagon_count < 10)
        {
            add_wagon_count++;
            addedTrainFromJSONGameobject.GetComponent<FreeTrain>().bornWagonCount = add_wagon_count;
            StartCoroutine(Add_Train());
            audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        }
    }
    private void Remove_Wagon()
    {
        if (add_train_running)
        {
            return;
        }
        if (add_wagon_count > 1)
        {
            add_wagon_count--;
            addedTrainFromJSONGameobject.GetComponent<FreeTrain>().bornWagonCount = add_wagon_count;
            StartCoroutine(Add_Train());
            audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        }
    }

    /// <summary>
    /// Paid texture download failed. If the panel is open, an error dialog shows and adding is
    /// blocked. The loading indicator is hidden either way.
    /// </summary>
    public void AddTrainPaidTextureLoadError()
    {
        if (addTrainPanel != null)
        {
            if (addTrainPanel.activeSelf)
            {
                dialog_window(LocalDictionary.dictionary["loadTextureError"], LocalDictionary.dictionary["okay"], "", close_dialog_window, null, false, true);
                add_train_btn.interactable = false;

            }
            if (load_indicator_rect.gameObject.activeSelf)
            {
                load_indicator_rect.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Paid texture loaded. Adding is enabled only if the mission requirement is met, then blocked
    /// again for unbought money colours, using the same test as AddTrainButtonClick.
    /// </summary>
    public void AddTrainPaidTextureLoadSuccess()
    {
        if (addTrainPanel != null)
        {
            if (addTrainPanel.activeSelf)
            {
                if (trainsFromJSON.train[currentTrainFromJSON].missioncomplete <= mission_complete_value)
                {
                    add_train_btn.interactable = true;
                }
                if (!Advertisment.AD.Is_Pro && trainsFromJSON.train[currentTrainFromJSON].paid_for_money_from < trainsFromJSON.train[currentTrainFromJSON].color_order[currentTrainColorFromJSON])
                {

                    if (!IAPManager.IAPM.allAreFree)
                    {
                        if (!IAPManager.IAPM.CheckIsInPurchases(trainsFromJSON.train[currentTrainFromJSON].basename + "_p" + (trainsFromJSON.train[currentTrainFromJSON].color_order[currentTrainColorFromJSON] - trainsFromJSON.train[currentTrainFromJSON].paid_for_money_from)))
                        {
                            add_train_btn.interactable = false;
                        }
                    }
                }
            }
            load_indicator_rect.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Wagons reset to 1 and colour to 0 because colour indices differ between trains. The bound
    /// keeps the index inside the catalogue.
    /// </summary>
    private void Next_Train()
    {
        if (currentTrainFromJSON < trainsFromJSON.train.Length - 1 && !add_train_running)
        {
            add_wagon_count = 1;
            currentTrainFromJSON++;
            currentTrainColorFromJSON = 0;
            StartCoroutine(Add_Train());
            audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
            Set_Train_Buttons();
        }
    }

    private void Prev_Train()
    {
        if (currentTrainFromJSON > 0 && !add_train_running)
        {
            add_wagon_count = 1;
            currentTrainFromJSON--;
            currentTrainColorFromJSON = 0;
            StartCoroutine(Add_Train());
            audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
            Set_Train_Buttons();
        }
    }

    /// <summary>
    /// Shows one colour button per colour, up to the number of buttons. Each is tinted from the hex
    /// colour that color_order points to: order 4 reads color[3]. With fewer than 6 colours the row
    /// shifts down 0.22. Index a at or past paid_for_money_from shows the download sign. This
    /// matches order &gt; paid_for_money_from when color_order is sequential.
    /// </summary>
    public void Set_Train_Buttons()
    {
        if (trainsFromJSON.train[currentTrainFromJSON].color.Count == 1) //если 1 цвет - скрыть все кнопки
        {
            for (int a = 0; a < colorAddTrainButtons.Length; a++)
            {
                colorAddTrainButtons[a].gameObject.SetActive(false);
            }
            colorSelectOfTrainToAdd.SetActive(false);
            return;
        }
        else //цветов больше 1
        {
            Color color;
            for (int a = 0; a < colorAddTrainButtons.Length; a++)
            {
                if (a < trainsFromJSON.train[currentTrainFromJSON].color.Count)
                {
                    colorAddTrainButtons[a].gameObject.SetActive(true);
                    int color_number = trainsFromJSON.train[currentTrainFromJSON].color_order[a] - 1;
                    ColorUtility.TryParseHtmlString("#" + trainsFromJSON.train[currentTrainFromJSON].color[color_number], out color);
                    colorAddTrainButtons[a].GetComponent<Image>().color = color;
                    if (trainsFromJSON.train[currentTrainFromJSON].color.Count < 6)
                    {
                        colorAddTrainButtons[a].transform.position = colorAddTrainButtonsStartPos[a] - Vector3.up * 0.22f;
                    }
                    else
                    {
                        colorAddTrainButtons[a].transform.position = colorAddTrainButtonsStartPos[a];
                    }
                    color_buttons_ruble_sign[a].SetActive(false);
                    color_buttons_download_sign[a].SetActive(a >= trainsFromJSON.train[currentTrainFromJSON].paid_for_money_from);
                }
                else
                {
                    colorAddTrainButtons[a].gameObject.SetActive(false);
                }
            }
        }
        // The selection frame ends on the current colour's button.
        colorSelectOfTrainToAdd.GetComponent<RectTransform>().position = colorAddTrainButtons[0].GetComponent<RectTransform>().position;
        colorSelectOfTrainToAdd.SetActive(true);
        colorSelectOfTrainToAdd.GetComponent<RectTransform>().position = colorAddTrainButtons[currentTrainColorFromJSON].GetComponent<RectTransform>().position;
    }

    /// <summary>
    /// Rebuilds saved added trains from their prefab names, in list order. Ids and _custom_NNN
    /// suffixes follow the dictionary count, so the same order gives the same ids. Names containing
    /// FreeTrain load from the prefab folder, and each train starts at point 0.
    /// </summary>
    public void Add_Train_Before_Load(string[] addedTrainsGameobjectNames)
    {
        for (int a = 0; a < addedTrainsGameobjectNames.Length; a++)
        {
            if (addedTrainsGameobjectNames[a].Contains("FreeTrain"))
            {
                addedTrainFromJSONGameobject = Instantiate(Resources.Load("prefab/" + addedTrainsGameobjectNames[a])) as GameObject;
            }
            else
            {
                addedTrainFromJSONGameobject = Instantiate(Resources.Load(addedTrainsGameobjectNames[a])) as GameObject;
            }
            freetrain_temp = addedTrainFromJSONGameobject.GetComponent<FreeTrain>();
            freetrain_temp.start_cur = 0;
            freetrain_temp.start_increment = 1;
            if (addedTrainFromJSONGameobject.GetComponent<MainTrain>())
            {
                addedTrainFromJSONGameobject.GetComponent<MainTrain>().start_cur = 0;
                addedTrainFromJSONGameobject.GetComponent<MainTrain>().start_increment = 1;
                audiomanager.SetAddedMaintrainSounds(addedTrainFromJSONGameobject.GetComponent<MainTrain>());
            }
            addedTrainFromJSONGameobject.name = addedTrainsGameobjectNames[a] + "_custom_" + addedTrainsDictionary.Count.ToString("000");
            freetrain_temp.train_id = 12000 + addedTrainsDictionary.Count;
            // The saved wagon count is looked up by the rebuilt name. -1 means none was stored,
            // and Add_Wagons is skipped.
            freetrain_temp.bornWagonCount = DataPersistenceManager.DPM.GetFreetrainBornCountByName(addedTrainFromJSONGameobject.name);
            if (freetrain_temp.bornWagonCount != -1)
                freetrain_temp.Add_Wagons();
            freetrain_temp.sourceName = addedTrainsGameobjectNames[a];
            freetrain_temp.set_wagons_ids();
            freetrain_temp.AddWagonsToDictionary(ref wagon_tc_dictionary);
            addedTrainsDictionary.Add(addedTrainFromJSONGameobject.name, freetrain_temp);
        }
        freetrain_temp = null;
        addedTrainFromJSONGameobject = null;
    }

    /// <summary>
    /// Builds the preview. Everything before the yield runs synchronously when started: it replaces
    /// the old preview, starts at the far station point and uses id -1 because the preview is
    /// unregistered.
    /// </summary>
    private IEnumerator Add_Train()
    {
        add_train_running = true;
        if (addedTrainFromJSONGameobject != null)
        {
            Destroy(addedTrainFromJSONGameobject);
        }
        if (trainsFromJSON.train[currentTrainFromJSON].name.Contains("FreeTrain"))
        {
            addedTrainFromJSONGameobject = Instantiate(Resources.Load("prefab/" + trainsFromJSON.train[currentTrainFromJSON].name)) as GameObject;
        }
        else
        {
            addedTrainFromJSONGameobject = Instantiate(Resources.Load(trainsFromJSON.train[currentTrainFromJSON].name)) as GameObject;
        }
        freetrain_temp = addedTrainFromJSONGameobject.GetComponent<FreeTrain>();
        int start = pathanalizer.find_far_station_point();
        freetrain_temp.start_cur = start;
        freetrain_temp.start_increment = 1;
        freetrain_temp.train_id = -1;
        if (addedTrainFromJSONGameobject.GetComponent<MainTrain>())
        {
            addedTrainFromJSONGameobject.GetComponent<MainTrain>().start_cur = start;
            addedTrainFromJSONGameobject.GetComponent<MainTrain>().start_increment = 1;
        }
        // Money colours get 1000 plus their offset past paid_for_money_from. Example: order 5 with
        // a limit of 3 gives 1002. Any value above 1000 shows the loading indicator until a
        // texture load callback hides it.
        if (trainsFromJSON.train[currentTrainFromJSON].color_order[currentTrainColorFromJSON] > trainsFromJSON.train[currentTrainFromJSON].paid_for_money_from)
        {
            freetrain_temp.texture_version = 1000 + trainsFromJSON.train[currentTrainFromJSON].color_order[currentTrainColorFromJSON] - trainsFromJSON.train[currentTrainFromJSON].paid_for_money_from;
        }
        else
        {
            freetrain_temp.texture_version = trainsFromJSON.train[currentTrainFromJSON].color_order[currentTrainColorFromJSON];
        }

        if(freetrain_temp.texture_version > 1000)
        {
            if (!load_indicator_rect.gameObject.activeSelf)
            {
                load_indicator_rect.gameObject.SetActive(true);
                StartCoroutine(AnimateLoadIndicator());
            }
            
        }
        else
        {
            load_indicator_rect.gameObject.SetActive(false);
        }

        // Locks adding when the required mission value is above mission_complete_value.
        if (trainsFromJSON.train[currentTrainFromJSON].missioncomplete > mission_complete_value)
        {
            add_train_btn.interactable = false;
        }
        else
        {
            add_train_btn.interactable = true;
        }

        if (trainsFromJSON.train[currentTrainFromJSON].type != 3 || trainsFromJSON.train[currentTrainFromJSON].powertype == 100) //если не грузовой - не показывать кнопки для + и - вагонов
        {
            add_wagon_btn.gameObject.SetActive(false);
            remove_wagon_btn.gameObject.SetActive(false);
        }
        else
        {
            freetrain_temp.bornWagonCount = add_wagon_count;
            add_wagon_btn.gameObject.SetActive(true);
            remove_wagon_btn.gameObject.SetActive(true);
            freetrain_temp.Add_Wagons();
        }
        // One frame lets the new object's Start run before its counts and length are read.
        yield return null;
        // If the panel closed during that frame, nothing is positioned, but the flag is still
        // cleared.
        if (addTrainPanel.activeSelf)
        {
            if (trainsFromJSON.train[currentTrainFromJSON].type != 3 || trainsFromJSON.train[currentTrainFromJSON].powertype == 100)
            {
                add_wagon_counter.text = freetrain_temp.Real_wagon_count.ToString();
            }
            else
            {
                add_wagon_counter.text = freetrain_temp.bornWagonCount.ToString();
            }


            // The preview is placed only if it fits. It takes the main train's position, direction
            // and passed-points history. The destination arrays must be at least as long as the
            // main train's. The first axle position is then derived from that copy.
            if (freeDistance > freetrain_temp.calculate_train_length())
            {
                freetrain_temp.speed = 0;
                freetrain_temp.calc_speed = 0;
                freetrain_temp.pos = train.pos;
                freetrain_temp.pos_for_reverse = train.pos_for_reverse;
                freetrain_temp.cur = train.cur;
                freetrain_temp.increment = train.increment;
                freetrain_temp.points_passed_cur = train.points_passed_cur;
                Array.Copy(train.points_passed, freetrain_temp.points_passed, train.points_passed.Length);
                Array.Copy(train.points_passed_increment, freetrain_temp.points_passed_increment, train.points_passed_increment.Length);
                freetrain_temp.pos = freetrain_temp.first_axis_pos_for_repair();
                freetrain_temp.points_passed_wagon_cur = freetrain_temp.points_passed_cur;
                freetrain_temp.axis_P = freetrain_temp.pos;
                freetrain_temp.setpos();
            }
            else
            {
                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_notenoughspace"], MessageStatus.STATUS_ERROR, 5.0f);
            }
        }
        freetrain_temp = null;
        add_train_running = false;
    }

    /// <summary>
    /// Toggles the messages panel. Closing resumes time. Opening closes the minimap and the
    /// add-train panel; closing that panel sets timeScale to 1, which is why the pause comes after
    /// it.
    /// </summary>
    private void messages()
    {
        if (messagesPanel.activeSelf)
        {
            Time.timeScale = 1f;
            AudioListener.pause = false;
            messagesPanel.SetActive(false);
        }
        else
        {
            if (minimap_enabled)
                minimap(false);
            if (addTrainPanel.activeSelf)
                AddTrainPanel();
            Time.timeScale = 0f;
            AudioListener.pause = true;
            // Wide screens with an aspect above 2.15 size the list to 0.7222222 of the canvas
            // height. Example: 2700×1200 gives 866.7. Narrower screens use 780.
            if (canvasRect.rect.width / canvasRect.rect.height > 2.15f)
            {
                messagesScrollRect.sizeDelta = new Vector2(messagesScrollRect.sizeDelta.x, 0.7222222f * canvasRect.rect.height);
            }
            else
            {
                messagesScrollRect.sizeDelta = new Vector2(messagesScrollRect.sizeDelta.x, 780);
            }
            messagesPanel.SetActive(true);
            Messages.MES.generate_messages();
            Messages.MES.move_down_invoke();
        }
    }
}
