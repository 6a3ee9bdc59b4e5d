/*
 * Prepares the level when the scene starts, and does so by side effects on the controls fields, on
 * singletons such as Messages.MES and DataPersistenceManager.DPM, and on the scene. It adds
 * mode-dependent subsystems as components and builds pools of free trains, main trains and repair
 * markers. It caches scene objects looked up by name, hiding some of them after lookup. Trains
 * from older saves get their ids reassigned, and every wagon is registered in wagon_tc_dictionary.
 * It then lays out the HUD buttons by mission progress and starts the coroutines and delayed calls
 * that run the level. The order matters: indicators and UI images are found while still active and
 * are only hidden afterwards.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class controls : MonoBehaviour, IDataPersistence {
    /// <summary>
    /// Unity calls this once, before the first Update, and every field read below must already hold
    /// its serialized or loaded value by then.
    /// </summary>
    private void Start() {

        trainConfigurationManager = gameObject.AddComponent<TrainConfigurationManager>();

        // Snowdrifts are added in free hunt only in winter with sediment mode 1, or always in
        // mission 18. In mission 18 without free hunt the component is added but neither generator
        // branch runs.
        if ((season == (int)Season.Winter && sediment_mode_value == 1 && free_hunt_mode) || currentMission == 18) {
            gameObject.AddComponent<Snowdrifts>();
            if (free_hunt_mode) {
                // A loaded game restores drifts through the StartAfterLoad coroutine, while a
                // fresh game generates random ones. The static Snowdrifts.SD is read right after
                // AddComponent, so it has to point at the instance just added.
                if (loadedFromSave)
                    StartCoroutine(Snowdrifts.SD.StartAfterLoad());
                else
                    Snowdrifts.SD.RunRandomSnowdriftsGenerator();
            }
        }

        // Rail dirt needs a non-winter season, so in free hunt the season test keeps it and
        // snowdrifts from both being added. It also needs mission progress 28 or more, or mission
        // 29.
        if ((season != (int)Season.Winter && free_hunt_mode && mission_complete_value >= 28) || currentMission == 29) {
            gameObject.AddComponent<RailDirtGenerator>();
            if (free_hunt_mode) {
                if (loadedFromSave)
                    StartCoroutine(RailDirtGenerator.RDG.StartAfterLoad());
                else
                    RailDirtGenerator.RDG.RunRandomRaildirtGenerator();
            }
        }

        // The component is added in missions 21, 30 and 32 and in free hunt. Below progress 20 the
        // mode is switched off through Messages, so early free hunt carries the component without
        // track damage.
        if (currentMission == 21 || currentMission == 30 || currentMission == 32 || free_hunt_mode) {
            gameObject.AddComponent<TrackDamage>();
            if (mission_complete_value < 20f)
                Messages.MES.disable_track_damage_mode();
        }
        // Same pattern as track damage, but with a threshold of 22: the component exists, and the
        // flag is cleared when progress is lower.
        if (currentMission == 23 || currentMission == 24 || currentMission == 26 || free_hunt_mode) {
            gameObject.AddComponent<TrackRoughness>();
            if (mission_complete_value < 22f)
                TrackRoughness.TR.enabledTrackRoughness = false;
        }


        //Create a pool of 100 trains
        GameObject _freetrain = new GameObject();
        _freetrain.name = "Freetrain_pool";
        // Fills indices 0 to 99 of freetrainpool, so the array must hold at least 100 slots.
        // Pooled trains get ids 15000 to 15099, apart from the range starting at 11000 used for
        // scene trains below.
        for (int i = 0; i < 100; i++) {
            GameObject _go = new GameObject();
            _go.name = "Freetrain_pool_" + i;
            _go.transform.parent = _freetrain.transform;
            freetrainpool[i] = _go.AddComponent<FreeTrain>();
            freetrainpool[i].train_id = 15000 + i;
        }


        mtpoolparent = new GameObject();
        mtpoolparent.name = "Maintrain_pool";
        // Both lists are created fresh before AddMaintrainToPool runs for indices 0 to 9.
        maintrainpool = new List<MainTrain>();
        ftmaintrainpool = new List<FreeTrain>();
        for (int i = 0; i < 10; i++) {
            AddMaintrainToPool(i);
        }


        ukazatel_pool = new Ukazatel_repair[20];
        // Slot 0 is the scene object named "ukazatel", and it is the template for the other 19.
        // GameObject.Find sees only active objects, so it must be active in the scene.
        ukazatel_pool[0] = GameObject.Find("ukazatel").GetComponent<Ukazatel_repair>();
        ukazatel_pool[0].objNum = 0;
        ukazatel_pool_parent = ukazatel_pool[0].transform.parent;
        for (int i = 1; i < ukazatel_pool.Length; i++) {
            // Instantiate names a clone "<name>(Clone)", so slot 5 ends up named with "(Clone)_5"
            // appended. Each clone keeps objNum equal to its index and shares the template's
            // parent.
            ukazatel_pool[i] = Instantiate(ukazatel_pool[0].gameObject).GetComponent<Ukazatel_repair>();
            ukazatel_pool[i].objNum = i;
            ukazatel_pool[i].transform.parent = ukazatel_pool_parent;
            ukazatel_pool[i].gameObject.name = ukazatel_pool[i].gameObject.name + "_" + i;
            ukazatel_pool[i].gameObject.SetActive(false);
        }
        // The template is hidden only after cloning, so each clone starts from an active copy
        // before being hidden itself.
        ukazatel_pool[0].gameObject.SetActive(false);

        train = GameObject.Find("train").GetComponent<MainTrain>();
        // Each indicator is found by name and then deactivated. Find will not return it once
        // inactive, so these references are the only handle to it afterwards.
        disconnect_indicator = GameObject.Find("disconnect_indicator").GetComponent<Disconnect_Indicator>();
        disconnect_indicator.gameObject.SetActive(false);

        locomotive_indicator = GameObject.Find("locomotive_indicator").GetComponent<Locomotive_Indicator>();
        locomotive_indicator.gameObject.SetActive(false);

        target_wagons_indicator = GameObject.Find("target_wagons_indicator").GetComponent<Target_wagons_indicator>();
        target_wagons_indicator.gameObject.SetActive(false);
        cleaner = GameObject.Find("cleaner");
        cleaner.SetActive(false);
        semaphore_line_trans = GameObject.Find("semaphore_line").transform;
        semaphore_line_mat = GameObject.Find("semaphore_line").GetComponentInChildren<Renderer>().material;
        // Caches the integer id of the _TintColor shader property, so later material calls can
        // skip the string lookup.
        tintcolorID = Shader.PropertyToID("_TintColor");
        pathanalizer = GameObject.Find("path").GetComponent<PathAnalizer>();
        // Reads switch_info from the same PathAnalizer already cached in pathanalizer.
        switch_info = GameObject.Find("path").GetComponent<PathAnalizer>().switch_info;

        smoke_diesel = FindObjectsOfType<Smoke_Diesel>();
        smoke_diesel_dummy = FindObjectsOfType<Smoke_Diesel_Dummy>();


        disablefarobjects = GameObject.Find("objects").GetComponent<DisableFarObjects>();


        camera = GameObject.Find("Interface Camera").GetComponent<Camera>();
        mask = LayerMask.GetMask("UI", "Ignore Raycast");
        // Two raycast masks that differ only by the Terrain layer, so a caller can choose whether
        // terrain hits count.
        maskWithTerrain = LayerMask.GetMask("UI", "Ignore Raycast", "Terrain");


        bool useRandomTrainId = false;
        // Saves made before version 0.786 get their free-train ids rebuilt in the loop below.
        // Newer saves keep the ids they already carry.
        if (loadedFromSave && DataPersistenceManager.DPM.GetLoadedGameVersion() < 0.786f) {
            useRandomTrainId = true;
        }

        trains = GameObject.FindGameObjectsWithTag("train");
        // FindObjectsSortMode.None returns the cars in no guaranteed order.
        cars = FindObjectsByType<Car>(FindObjectsSortMode.None);

        // The mission progress image is optional: missionProgress stays unset when no object with
        // that name is active.
        if (GameObject.Find("Image_MISSION_PROGRESS"))
            missionProgress = GameObject.Find("Image_MISSION_PROGRESS").GetComponent<MissionProgress>();
        text_type = GameObject.Find("Text_PATH_NUMBER").GetComponent<Text>();

        typeString = new string[16];
        // Builds the labels "1" to "16" for indices 0 to 15.
        for (int i = 0; i < typeString.Length; i++) {
            typeString[i] = (i + 1).ToString();
        }

        set_rotation_switch_controller_opacity(0);
        set_sort_type_controller_opacity(0);

        wagon_tc_dictionary = new Dictionary<int, TrainCollisionMain>();

        // Lower bound for ids given to old-save trains whose name has no stored id. It only grows,
        // so ids handed out in this loop do not repeat.
        int minTrainIdFreeplay = 11000;
        for (int i = 0; i < trains.Length; i++) {
            FreeTrain _ft = trains[i].GetComponent<FreeTrain>();
            DummyTrain _dummy = trains[i].GetComponent<DummyTrain>();
            // One object may carry both FreeTrain and DummyTrain, and then both branches run and
            // both register wagons.
            if (_ft != null) {
                if (useRandomTrainId) {
                    int newtrainid = DataPersistenceManager.DPM.GetFreetrainIdByName(_ft.name);
                    // A result of -1 means the name has no saved id, so the first id the
                    // persistence manager reports free is used. If 11000 and 11001 are taken, this
                    // train gets 11002 and the counter moves on to 11003.
                    if (newtrainid == -1) {
                        while (!DataPersistenceManager.DPM.CheckFreetrainIdIsFree(minTrainIdFreeplay)) {
                            minTrainIdFreeplay += 1;
                        }
                        _ft.train_id = minTrainIdFreeplay;
                        minTrainIdFreeplay += 1;
                    } else
                        _ft.train_id = newtrainid;
                }
                // Wagon ids are set after the train id is settled and before the wagons are added
                // to the shared dictionary, which is passed by ref.
                _ft.set_wagons_ids();
                _ft.AddWagonsToDictionary(ref wagon_tc_dictionary);
            }
            if (_dummy != null) {
                _dummy.set_wagons_ids();
                _dummy.AddWagonsToDictionary(ref wagon_tc_dictionary);
            }
        }

        // targets must have at least one entry. When the first entry's type is -1234 the targets
        // are generated by a coroutine; otherwise the existing ones are processed at once.
        if (targets[0].type != -1234)
            processAllTargets();
        else
            StartCoroutine(GenerateTargets());

        // Speed limits are applied only to a fresh freeplay game, so a loaded one keeps what it
        // restored.
        if (freeplay && !loadedFromSave) {
            SetSpeedLimits(true);
        }


        // Electric trains hide the fuel UI. Others start the fuel coroutine by its string name,
        // which lets StopCoroutine stop it with the same string.
        if (train.is_electric) {
            fuel_parent.SetActive(false);
        } else {
            StartCoroutine("train_fuel_coroutine");
        }

        lastmessagetime = -100;
        // The power check coroutine starts for every train type.
        StartCoroutine(train_power_check_coroutine());

        cur_door_image = GameObject.Find("Image_OPEN_DOOR").GetComponent<Image>();
        cur_pause_image = GameObject.Find("Image_PAUSE").GetComponent<Image>();
        cur_fxsound_image = GameObject.Find("Image_FXSOUND").GetComponent<Image>();
        // A volume under 0.05 counts as muted, so the disabled sprite is shown. The button itself
        // is then hidden.
        if (fxvolume_value < 0.05f)
            cur_fxsound_image.sprite = fxsound_sprite_disabled;
        cur_fxsound_image.gameObject.SetActive(false);
        cur_music_image = GameObject.Find("Image_MUSIC").GetComponent<Image>();
        if (musicvolume_value < 0.05f)
            cur_music_image.sprite = music_sprite_disabled;
        cur_music_image.gameObject.SetActive(false);
        cur_crane_mode_image = GameObject.Find("Image_CRANE_MODE").GetComponent<Image>();
        // The crane mode icon always starts with its disabled sprite and hidden.
        cur_crane_mode_image.sprite = crane_mode_sprite_disabled;
        cur_crane_mode_image.gameObject.SetActive(false);
        cur_connect_image = GameObject.Find("Image_CONNECT").GetComponent<Image>();
        cur_disconnect_image = GameObject.Find("Image_DISCONNECT").GetComponent<Image>();
        menu_image = GameObject.Find("Image_MENU").GetComponent<Image>();
        menu_image.gameObject.SetActive(false);
        save_image = GameObject.Find("Image_SAVE").GetComponent<Image>();
        save_image.gameObject.SetActive(false);
        cur_image = GameObject.Find("Image_SIGNAL").GetComponent<Image>();
        open_door_progress = GameObject.Find("Image_OPEN_DOOR_PROGRESS").GetComponent<Image>();
        // The original colour is kept before the progress image is turned off, so it can be
        // restored later.
        open_door_progress_color = open_door_progress.color;
        open_door_progress.enabled = false;

        busy_indicator = GameObject.Find("Image_BUSY_INDICATOR").GetComponent<Image>();
        busy_indicator_rect = busy_indicator.transform.parent.GetComponent<RectTransform>();
        // Keeps the busy indicator's colour and its parent's RectTransform, then hides the image
        // until needed.
        busy_indicator_color = busy_indicator.color;
        busy_indicator.enabled = false;

        add_train_image = GameObject.Find("Image_ADD_TRAIN").GetComponent<Image>();
        crane_image = GameObject.Find("Image_CRANE").GetComponent<Image>();  // this is main button for cranes
        crane_image_lamp = GameObject.Find("Image_CRANE_lamp").GetComponent<Image>();
        messages_lamp = GameObject.Find("Image_MESSAGES_lamp").GetComponent<Image>();
        // These path tables are all read from the PathAnalizer on the "path" object cached
        // earlier.
        blocks = pathanalizer.GetComponent<PathAnalizer>().blocks;
        blocks_reserve = pathanalizer.GetComponent<PathAnalizer>().blocks_reserve;
        switch_block = pathanalizer.GetComponent<PathAnalizer>().switch_block;
        points_block = pathanalizer.GetComponent<PathAnalizer>().points_block;
        paths = pathanalizer.GetComponent<PathAnalizer>().paths;
        paths_reserve = pathanalizer.GetComponent<PathAnalizer>().paths_reserve;
        points = pathanalizer.GetComponent<PathAnalizer>().points;
        points_path = pathanalizer.GetComponent<PathAnalizer>().points_path;
        entrance_blocker = pathanalizer.GetComponent<PathAnalizer>().entrance_blocker;

        txt_speed = GameObject.Find("Text_SPEED").GetComponent<Text>();
        txt_score = GameObject.Find("Text_SCORES").GetComponent<Text>();
        txt_best = GameObject.Find("Text_BEST_SCORES").GetComponent<Text>();
        txt_best_rect = GameObject.Find("Text_BEST_SCORES").GetComponent<RectTransform>();
        txt_best_name_rect = GameObject.Find("Text_BEST_SCORES_NAME").GetComponent<RectTransform>();
        // Starting positions of the best-score text and its label are stored so later moves can be
        // reset to them.
        txt_best_rect_startpos = txt_best_rect.localPosition;
        txt_best_name_rect_startpos = txt_best_name_rect.localPosition;
        txt_time = GameObject.Find("Text_TIME").GetComponent<Text>();
        txt_timelimit_name = GameObject.Find("Text_TIMELIMIT_NAME").GetComponent<Text>();
        txt_timelimit = GameObject.Find("Text_TIMELIMIT").GetComponent<Text>();
        default_text_color = txt_speed.color;
        // Timers, score and the target index are reset to zero for the new session.
        timer = 0;
        timerDouble = 0;
        score = 0;
        score_add = 0;
        currentTarget = 0;


        // The "00000" format pads to five digits, so 42 shows as 00042. Values above 99999 show
        // all their digits.
        txt_best.text = best_score.ToString("00000");

        // Shock info is reset to 0 at start.
        set_shock_info(0);

        horned_before_target = false;
        horned_before_go = false;

        connect_status_last = false;
        all_target_wagons_are_connected = false;

        // The target-type dialog gets localized question and button texts, then starts hidden.
        dialog_text.text = LocalDictionary.dictionary["target_type_question"];
        dialog_btn1_text.text = LocalDictionary.dictionary["target_passenger"];
        dialog_btn2_text.text = LocalDictionary.dictionary["target_freight"];
        dialog_panel.SetActive(false);

        // The dialog canvas group is made invisible, stops blocking raycasts and takes no input,
        // and its box collider is turned off, so it cannot catch touches while hidden.
        dialog_interface.alpha = 0;
        dialog_interface.blocksRaycasts = false;
        dialog_interface_box_collider.enabled = false;
        dialog_interface.interactable = false;

        repair_mode = 0;
        snowplow_mode = 0;

        // Lamp colours are kept in fields; alpha 0 is written to the field and then copied to the
        // image, so each lamp starts invisible.
        crane_status_lamp_color.a = 0;
        crane_image_lamp.color = crane_status_lamp_color;

        snowplow_status_lamp_color.a = 0;
        snowplow_image_lamp.color = snowplow_status_lamp_color;

        messages_status_lamp_color.a = 0;
        messages_lamp.color = messages_status_lamp_color;

        touchtime = 0;

        // Only new games set the target train after 0.1 s and the train parameters after 1 s. A
        // loaded game restores both itself.
        if (!loadedFromSave) {
            Invoke("Set_Target_Train_at_Start", 0.1f);
            Invoke("SetTrainParamsAtStart", 1);
        }
        if (freeplay) {
            // The dictionary of added trains exists only in freeplay.
            addedTrainsDictionary = new Dictionary<string, FreeTrain>();
        }

        if (freeplay && mission_complete_value >= 20f) {
            // Loads the FreePlay text asset from Resources and parses it with JsonUtility. If the
            // asset is missing, Resources.Load returns null and .text throws.
            string _trJSON = (Resources.Load("FreePlay") as TextAsset).text;

            trainsFromJSON = JsonUtility.FromJson<Trains>(_trJSON);
            for (int i = 0; i < trainsFromJSON.train.Length; i++) {
                // Each parsed train gets paid_for_money_from equal to its colour count, plus one
                // zero cost per colour. A train with 3 colours gets 3 and three zeros appended to
                // cost.
                trainsFromJSON.train[i].paid_for_money_from = trainsFromJSON.train[i].color.Count;
                for (int j = 0; j < trainsFromJSON.train[i].color.Count; j++) {
                    trainsFromJSON.train[i].cost.Add(0);
                }
            }
        } else
            add_train_image.gameObject.SetActive(false);

        // The add-train button ends up hidden on both paths.
        add_train_image.gameObject.SetActive(false);

        // Find must return an active object here, or SetActive throws on null.
        GameObject.Find("Image_MESSAGES").SetActive(false);

        // The door button is anchored to the top-left corner at half scale, and its collider is
        // turned off. Left-column buttons sit at x 55, 70 units apart: headlight -315, inside
        // light -385, door -455, disconnect -525, all power -595, map -665. Cruise control takes
        // -245.
        cur_door_image.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
        cur_door_image.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
        cur_door_image.GetComponent<RectTransform>().localScale = new Vector3(0.5f, 0.5f, 0.5f);
        cur_door_image.GetComponent<RectTransform>().anchoredPosition = new Vector3(55, -455, 0);
        var boxCollider = cur_door_image.GetComponent<BoxCollider>();
        boxCollider.enabled = false;
        open_door_progress.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
        open_door_progress.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
        // The progress image copies the door button's scale and position so it draws over the
        // button.
        open_door_progress.GetComponent<RectTransform>().localScale = cur_door_image.GetComponent<RectTransform>().localScale;
        open_door_progress.GetComponent<RectTransform>().anchoredPosition = cur_door_image.GetComponent<RectTransform>().anchoredPosition;
        // Outside day mode the inside light and headlight buttons are moved up one level to their
        // grandparent, then anchored top-left. The anchored position set afterwards decides where
        // each one sits.
        if (night_mode_value != (int)NightMode.Day) {
            insideLight_image.transform.SetParent(insideLight_image.transform.parent.transform.parent);
            insideLight_image.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
            insideLight_image.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
            insideLight_image.GetComponent<RectTransform>().localScale = new Vector3(0.5f, 0.5f, 0.5f);
            insideLight_image.GetComponent<RectTransform>().anchoredPosition = new Vector3(55, -385, 0);
            boxCollider = insideLight_image.GetComponent<BoxCollider>();
            boxCollider.enabled = false;

            // Transform.Find searches only the direct children of settings_parent by name, and it
            // finds inactive ones too.
            GameObject go = settings_parent.transform.Find("Image_HEADLIGHT").gameObject;
            go.transform.SetParent(go.transform.parent.transform.parent);
            go.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
            go.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
            go.GetComponent<RectTransform>().localScale = new Vector3(0.5f, 0.5f, 0.5f);
            go.GetComponent<RectTransform>().anchoredPosition = new Vector3(55, -315, 0);
            boxCollider = go.GetComponent<BoxCollider>();
            boxCollider.enabled = false;
        }
        // Cruise control moves into the left column from freeplay progress 22, or in any mission
        // after 22, and its lamp is hidden.
        if ((freeplay && mission_complete_value >= 22) || currentMission > 22) {
            cruise_control_image.transform.SetParent(cruise_control_image.transform.parent.transform.parent);
            cruise_control_image.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
            cruise_control_image.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
            cruise_control_image.GetComponent<RectTransform>().localScale = new Vector3(0.5f, 0.5f, 0.5f);
            cruise_control_image.GetComponent<RectTransform>().anchoredPosition = new Vector3(55, -245, 0);
            boxCollider = cruise_control_image.GetComponent<BoxCollider>();
            boxCollider.enabled = false;

            cruise_control_image_lamp.gameObject.SetActive(false);
        }
        // From free hunt progress 24, or in missions after 24, the connect button is hidden and
        // disconnect takes its slot at -525.
        if ((free_hunt_mode && mission_complete_value >= 24) || currentMission > 24) {
            cur_connect_image.gameObject.SetActive(false);
            cur_disconnect_image.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
            cur_disconnect_image.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
            cur_disconnect_image.GetComponent<RectTransform>().localScale = new Vector3(0.5f, 0.5f, 0.5f);
            cur_disconnect_image.GetComponent<RectTransform>().anchoredPosition = new Vector3(55, -525, 0);
            boxCollider = cur_disconnect_image.GetComponent<BoxCollider>();
            boxCollider.enabled = false;
        }

        // The all-power button is moved into the left column only when allowAllPower is set.
        if (allowAllPower) {
            all_power_image.transform.SetParent(all_power_image.transform.parent.transform.parent);
            all_power_image.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
            all_power_image.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
            all_power_image.GetComponent<RectTransform>().localScale = new Vector3(0.5f, 0.5f, 0.5f);
            all_power_image.GetComponent<RectTransform>().anchoredPosition = new Vector3(55, -595, 0);
            boxCollider = all_power_image.GetComponent<BoxCollider>();
            boxCollider.enabled = false;
        }
        GameObject tempGameObj = GameObject.Find("Image_MAP");
        tempGameObj.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
        tempGameObj.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
        tempGameObj.GetComponent<RectTransform>().localScale = new Vector3(0.5f, 0.5f, 0.5f);
        tempGameObj.GetComponent<RectTransform>().anchoredPosition = new Vector3(55, -665, 0);

        // The crane button is fixed in the second column, at x 120 and y -280.
        crane_image.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
        crane_image.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
        crane_image.GetComponent<RectTransform>().localScale = new Vector3(0.5f, 0.5f, 0.5f);
        crane_image.GetComponent<RectTransform>().anchoredPosition = new Vector3(120, -280, 0);
        boxCollider = crane_image.GetComponent<BoxCollider>();
        boxCollider.enabled = false;

        // Track measurement shows in free hunt from progress 22 and in missions 23 and 26. It is
        // moved to the second column at -350 and starts hidden.
        if ((free_hunt_mode && mission_complete_value >= 22) || currentMission == 23 || currentMission == 26) {
            measure_track_image.gameObject.SetActive(false);
            measure_track_image.transform.SetParent(measure_track_image.transform.parent.transform.parent);
            measure_track_image.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
            measure_track_image.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
            measure_track_image.GetComponent<RectTransform>().localScale = new Vector3(0.5f, 0.5f, 0.5f);
            measure_track_image.GetComponent<RectTransform>().anchoredPosition = new Vector3(120, -350, 0);
            boxCollider = measure_track_image.GetComponent<BoxCollider>();
            boxCollider.enabled = false;
        }

        // The snowplow button is moved to -420 and hidden on every path.
        snowplow_image.gameObject.SetActive(false);
        snowplow_image.transform.SetParent(snowplow_image.transform.parent.transform.parent);
        snowplow_image.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
        snowplow_image.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
        snowplow_image.GetComponent<RectTransform>().localScale = new Vector3(0.5f, 0.5f, 0.5f);
        snowplow_image.GetComponent<RectTransform>().anchoredPosition = new Vector3(120, -420, 0);
        boxCollider = snowplow_image.GetComponent<BoxCollider>();
        boxCollider.enabled = false;

        // Grinding, repair and rail-dirt cleaning all use the slot at (120, -490). Each is hidden
        // here and set up only under its own progress or mission condition.
        if ((free_hunt_mode && mission_complete_value >= 23) || currentMission == 24) {
            grinding_image_lamp.gameObject.SetActive(false);
            grinding_image.gameObject.SetActive(false);
            grinding_image.transform.SetParent(grinding_image.transform.parent.transform.parent);
            grinding_image.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
            grinding_image.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
            grinding_image.GetComponent<RectTransform>().localScale = new Vector3(0.5f, 0.5f, 0.5f);
            grinding_image.GetComponent<RectTransform>().anchoredPosition = new Vector3(120, -490, 0);
            boxCollider = grinding_image.GetComponent<BoxCollider>();
            boxCollider.enabled = false;
        }

        // Track repair applies from free hunt progress 20 or in mission 21, the same point at
        // which track damage mode turns on.
        if ((free_hunt_mode && mission_complete_value >= 20) || currentMission == 21) {
            repair_track_image.gameObject.SetActive(false);
            repair_track_image.transform.SetParent(repair_track_image.transform.parent.transform.parent);
            repair_track_image.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
            repair_track_image.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
            repair_track_image.GetComponent<RectTransform>().localScale = new Vector3(0.5f, 0.5f, 0.5f);
            repair_track_image.GetComponent<RectTransform>().anchoredPosition = new Vector3(120, -490, 0);
            boxCollider = repair_track_image.GetComponent<BoxCollider>();
            boxCollider.enabled = false;
        }

        // Rail-dirt cleaning uses the same test as the RailDirtGenerator above, minus the season
        // check.
        if ((free_hunt_mode && mission_complete_value >= 28) || currentMission == 29) {
            raildirtclean_image_lamp.gameObject.SetActive(false);
            raildirtclean_image.gameObject.SetActive(false);
            raildirtclean_image.transform.SetParent(raildirtclean_image.transform.parent.transform.parent);
            raildirtclean_image.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
            raildirtclean_image.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
            raildirtclean_image.GetComponent<RectTransform>().localScale = new Vector3(0.5f, 0.5f, 0.5f);
            raildirtclean_image.GetComponent<RectTransform>().anchoredPosition = new Vector3(120, -490, 0);
            boxCollider = raildirtclean_image.GetComponent<BoxCollider>();
            boxCollider.enabled = false;
        }

        // The show-icons lamp is kept only in free hunt.
        if (!free_hunt_mode) {
            show_icons_lamp.gameObject.SetActive(false);
        }

        pause = false;


        // Invoke with a delay of 0 runs set_controls_for_train_type after Start returns, not
        // during it.
        Invoke("set_controls_for_train_type", 0);

        // The banner is shown only when an Advertisment instance exists.
        if (Advertisment.AD)
            Advertisment.AD.ShowBanner();

        StartCoroutine(Show_Transparent_Interface());

        // A random task is added only to a fresh free hunt game. A loaded one keeps its saved
        // tasks.
        if (free_hunt_mode && !loadedFromSave)
            Messages.MES.add_random_task();

        // Train breakdowns start at free hunt progress 17 and track damage mode at 20. Messages
        // gets the current flags before the breakdown coroutine starts.
        if (mission_complete_value >= 17 && free_hunt_mode) {
            train_breakdown = true;
            if (mission_complete_value >= 20) {
                track_damage_mode = true;
            }
            Messages.MES.SetParamsAfterLoad(crane_mode, AI_trains_breakdown, train_breakdown, track_damage_mode);
            StartCoroutine(Breakdown_Coroutine());
        }
        // Uses the same test as the connect-button branch above, so connect_free appears exactly
        // when the plain connect button is hidden.
        if ((free_hunt_mode && mission_complete_value >= 24) || currentMission > 24)
            connect_free_image.gameObject.SetActive(true);
        else
            connect_free_image.gameObject.SetActive(false);

        // The help coroutine name is built from the level name: a level whose name contains
        // "mission" starts the method named Full_level_name + "_help". Contains is case-sensitive,
        // and a name that matches more than one of these tests starts more than one help
        // coroutine.
        if (Full_level_name.Contains("mission")) {
            mission_help_state = 0;
            StartCoroutine(Full_level_name + "_help");
        }
        if (Full_level_name.Contains("free_hunt")) {
            StartCoroutine("freehunt_help");
        }
        if (Full_level_name.Contains("sequence")) {
            StartCoroutine("sequence_help");
        }
    }
}
