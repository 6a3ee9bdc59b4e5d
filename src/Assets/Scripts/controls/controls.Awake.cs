using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using System.Globalization;
using System.Linq;
using UnityEngine.Events;
using TMPro;
using Newtonsoft.Json;

public partial class controls : MonoBehaviour, IDataPersistence
{
	/// <summary>
	/// Caches every scene reference the controls need, builds the target list from a text asset,
	/// and sets season, lighting and blockers. Many objects are looked up here and hidden further
	/// down, and the order matters: GameObject.Find only returns active objects, so each lookup has
	/// to run before its object is deactivated.
	/// </summary>
	private void Awake()
	{
		// The newest instance always wins. Destroy removes only the older controls component, not
		// its GameObject, and then CTRL is pointed at this one.
		if (CTRL != null)
		{
			Destroy(CTRL);
			CTRL = this;
		}
		else
		{
			CTRL = this;
		}
		Max_wagon_count = DataSettings.DS.Max_wagon_count;
		// This is sized from DataSettings before anything else in the method, so the wagon count
		// has to be final by the time Awake runs.
		mainTrainsInCurrentTrain = new MainTrain[Max_wagon_count];
		gameObject.AddComponent<CrashCollidersManager>();
		keyboard_input_enabled = false;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		audiomanager = GameObject.Find("AudioManager").GetComponent<AudioManager>();
		objgen = GameObject.Find("objects").GetComponent<ObjectsGenerator>();
		GameObject.Find("Terrain").layer = LayerMask.NameToLayer("Terrain");
		maincamera = GameObject.Find("Main Camera").GetComponent<Camera>();
		transparent_interface = GameObject.Find("Panel_transparent_interface").GetComponent<CanvasGroup>();
		top_interface = GameObject.Find("Panel_top_interface").GetComponent<CanvasGroup>();
		speed_limit = GameObject.Find("Image_SPEED_LIMIT").GetComponent<CanvasGroup>();
		speed_limit_text = GameObject.Find("Text_SPEED_LIMIT_TEXT").GetComponent<Text>();
		signalrect = GameObject.Find("Image_SIGNAL").GetComponent<RectTransform>();
		signalstartpos = signalrect.anchoredPosition;
		signalendpos = signalstartpos;
		// The signal image slides between its layout position and a point 70 units higher.
		signalendpos.y += 70f;
		// On screens narrower than about 16:9 the signal shrinks in proportion. For example, a 4:3
		// screen (aspect 1.333) scales it by 1.333 / 1.78 ≈ 0.75.
		if (maincamera.aspect < 1.78f)
		{
			RectTransform rectTransform = signalrect;
			rectTransform.localScale *= maincamera.aspect / 1.78f;
		}
		door_1_image = GameObject.Find("Image_OPEN_DOOR_door_1").GetComponent<Image>();
		door_2_image = GameObject.Find("Image_OPEN_DOOR_door_2").GetComponent<Image>();
		door1rect = GameObject.Find("Image_OPEN_DOOR_door_1").GetComponent<RectTransform>();
		door2rect = GameObject.Find("Image_OPEN_DOOR_door_2").GetComponent<RectTransform>();
		door1startpos = door1rect.localPosition;
		door2startpos = door2rect.localPosition;
		door1endpos = door1startpos;
		door2endpos = door2startpos;
		// The two door images open in opposite directions, 20 units each: door 1 to the right and
		// door 2 to the left.
		door1endpos.x = door1startpos.x + 20f;
		door2endpos.x = door2startpos.x - 20f;
		door_status_lamp = GameObject.Find("Image_OPEN_DOOR_lamp").GetComponent<Image>();
		door_status_color = door_status_lamp.color;
		// The lamps keep their tint but start fully transparent. The stored colors let later code
		// change only the alpha.
		door_status_color.a = 0f;
		door_status_lamp.color = door_status_color;
		connect_status_lamp = GameObject.Find("Image_CONNECT_lamp").GetComponent<Image>();
		connect_status_color = connect_status_lamp.color;
		connect_status_color.a = 0f;
		connect_status_lamp.color = connect_status_color;
		switch_rotation_image = GameObject.Find("Image_SWITCH_ROTATION").GetComponent<Image>();
		sort_type_image = GameObject.Find("Image_TYPE_SWITCH").GetComponent<Image>();
		type_set_interface = GameObject.Find("TYPE_SET").GetComponent<CanvasGroup>();
		type_set_interface_rect = GameObject.Find("TYPE_SET").GetComponent<RectTransform>();
		disconnect_status_lamp = GameObject.Find("Image_DISCONNECT_lamp").GetComponent<Image>();
		disconnect_status_lamp.gameObject.SetActive(false);
		connect_free_lamp = GameObject.Find("Image_CONNECT_FREE_lamp").GetComponent<Image>();
		connect_free_lamp.gameObject.SetActive(false);
		connect_free_image = GameObject.Find("Image_CONNECT_FREE").GetComponent<Image>();
		banner = GameObject.Find("Canvas").transform.Find("Banner").GetComponent<Button>();
		banner.onClick.AddListener(BannerAction);
		canvasRect = GameObject.Find("Canvas").GetComponent<RectTransform>();
		canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
		messagesScrollRect = canvas.transform.Find("Panel_Messages").transform.Find("Scroll View").GetComponent<RectTransform>();
		dialog_panel = GameObject.Find("Canvas").transform.Find("Panel_Dialog").gameObject;
		dialog_interface = GameObject.Find("Canvas").transform.Find("Panel_Dialog").GetComponent<CanvasGroup>();
		dialog_interface_box_collider = GameObject.Find("Canvas").transform.Find("Panel_Dialog").GetComponent<BoxCollider>();
		dialog_btn1 = GameObject.Find("Button_1").GetComponent<Button>();
		dialog_btn1_rect = GameObject.Find("Button_1").GetComponent<RectTransform>();
		dialog_btn2 = GameObject.Find("Button_2").GetComponent<Button>();
		dialog_text = GameObject.Find("Text_Message").GetComponent<Text>();
		dialog_btn1_text = GameObject.Find("Text_btn1").GetComponent<Text>();
		dialog_btn2_text = GameObject.Find("Text_btn2").GetComponent<Text>();
		dialog_btn_close = GameObject.Find("Button_Close").GetComponent<Button>();
		dialog_btn_close.onClick.AddListener(close_dialog_window);
		dialog_panel_v2 = GameObject.Find("Canvas").transform.Find("Panel_Dialog_v2").gameObject;
		dialog_v2_btn1 = GameObject.Find("Button_1_v2").GetComponent<Button>();
		dialog_v2_btn2 = GameObject.Find("Button_2_v2").GetComponent<Button>();
		dialog_v2_btn3 = GameObject.Find("Button_3_v2").GetComponent<Button>();
		dialog_v2_text = GameObject.Find("Text_Message_v2").GetComponent<Text>();
		dialog_v2_btn1_text = GameObject.Find("Text_btn1_v2").GetComponent<Text>();
		dialog_v2_btn2_text = GameObject.Find("Text_btn2_v2").GetComponent<Text>();
		dialog_v2_btn3_text = GameObject.Find("Text_btn3_v2").GetComponent<Text>();
		dialog_v2_btn_close = GameObject.Find("Button_Close_v2").GetComponent<Button>();
		dialog_v2_btn_close.onClick.AddListener(close_dialog_window_v2);
		dialog_panel_v2.SetActive(false);
		follow_train_lamp = GameObject.Find("Image_FOLLOW_TRAIN_lamp").GetComponent<Image>();
		follow_train_lamp.color = follow_train_status_color;
		show_icons_lamp = GameObject.Find("Image_SHOW_ICONS_lamp").GetComponent<Image>();
		minimapCamera = GameObject.Find("Camera_minimap");
		Minimapcamera = minimapCamera.GetComponent<Camera>();
		camMinimap = minimapCamera.GetComponent<CameraMinimap>();
		minimapTarget = GameObject.Find("minimap_target");
		// Marker 0 is the scene object and the rest are clones of it. Each clone is named with a
		// suffix, labelled with its one-based number (index 1 shows "2"), hidden, and placed under
		// the same parent. The template is hidden only after the loop, once all copies exist.
		minimapFreetrainDisplayTarget[0] = GameObject.Find("minimap_freetrain_disp_target");
		for (int i = 1; i < minimapFreetrainDisplayTarget.Length; i++)
		{
			minimapFreetrainDisplayTarget[i] = Object.Instantiate(minimapFreetrainDisplayTarget[0].gameObject);
			minimapFreetrainDisplayTarget[i].name += "_" + i;
			minimapFreetrainDisplayTarget[i].gameObject.SetActive(value: false);
			minimapFreetrainDisplayTarget[i].transform.GetChild(0).GetComponent<TMP_Text>().text = $"{i + 1}";
			minimapFreetrainDisplayTarget[i].transform.SetParent(minimapFreetrainDisplayTarget[0].transform.parent);
		}
		minimapFreetrainDisplayTarget[0].SetActive(value: false);
		minimapBackground = GameObject.Find("Canvas").transform.Find("Panel_Minimap").gameObject;
		minimapMainTrain = GameObject.Find("minimapMainTrain").gameObject;
		minimapTargetDummyTrain = GameObject.Find("minimapTargetDummyTrain").gameObject;
		// Requires a Resources prefab named after the level with the "_scheme" suffix.
		minimapMap = Object.Instantiate(Resources.Load(objgen.Level_name + "_scheme")) as GameObject;
		txt_use_zoom = GameObject.Find("Text_USE_ZOOM").GetComponent<Text>();
		minimap_button = GameObject.Find("Button_Minimap").gameObject;
		minimap_button_btn = minimap_button.GetComponent<Button>();
		minimap_button_text = minimap_button.GetComponentInChildren<Text>();
		minimap_button.SetActive(value: false);
		minimap_button_btn_2 = GameObject.Find("Button_Minimap_2").GetComponent<Button>();
		minimap_button_btn_2.onClick.AddListener(SetNewMaintrain);
		minimap_button_text_2 = minimap_button_btn_2.GetComponentInChildren<Text>();
		minimap_button_btn_2.gameObject.SetActive(value: false);
		minimap_button_btn_3 = GameObject.Find("Button_Minimap_3").GetComponent<Button>();
		minimap_button_btn_3.onClick.AddListener(RemoveFreetrainFromMap);
		minimap_button_text_3 = minimap_button_btn_3.GetComponentInChildren<Text>();
		minimap_button_btn_3.gameObject.SetActive(value: false);
		headlight_lamp = GameObject.Find("Image_HEADLIGHT_lamp").GetComponent<Image>();
		insidelight_lamp = GameObject.Find("Image_INSIDELIGHT_lamp").GetComponent<Image>();
		insideLight_image = GameObject.Find("Image_INSIDELIGHT").GetComponent<Image>();
		all_power_image = GameObject.Find("Image_ALL_POWER").GetComponent<Image>();
		all_power_lamp = GameObject.Find("Image_ALL_POWER_lamp").GetComponent<Image>();
		snowplow_image = GameObject.Find("Image_SNOWBLADE").GetComponent<Image>();
		snowplow_image_lamp = GameObject.Find("Image_SNOWBLADE_lamp").GetComponent<Image>();
		repair_track_image_lamp = GameObject.Find("Image_TRACK_REPAIR_lamp").GetComponent<Image>();
		repair_track_image = GameObject.Find("Image_TRACK_REPAIR").GetComponent<Image>();
		measure_track_image_lamp = GameObject.Find("Image_TRACK_MEASURE_lamp").GetComponent<Image>();
		measure_track_image = GameObject.Find("Image_TRACK_MEASURE").GetComponent<Image>();
		cruise_control_image_lamp = GameObject.Find("Image_CRUISE_CONTROL_lamp").GetComponent<Image>();
		cruise_control_image = GameObject.Find("Image_CRUISE_CONTROL").GetComponent<Image>();
		grinding_image_lamp = GameObject.Find("Image_GRINDING_lamp").GetComponent<Image>();
		grinding_image = GameObject.Find("Image_GRINDING").GetComponent<Image>();
		raildirtclean_image_lamp = GameObject.Find("Image_RAILDIRTCLEAN_lamp").GetComponent<Image>();
		raildirtclean_image = GameObject.Find("Image_RAILDIRTCLEAN").GetComponent<Image>();
		settings_lamp = GameObject.Find("Image_SETTINGS_lamp").GetComponent<Image>();
		settings_lamp.gameObject.SetActive(value: false);
		headlight_lamp.gameObject.SetActive(value: false);
		insidelight_lamp.gameObject.SetActive(value: false);
		all_power_lamp.gameObject.SetActive(value: false);
		repair_track_image_lamp.gameObject.SetActive(value: false);
		settings_parent = GameObject.Find("SETTINGS_PARENT");
		messagesPanel = GameObject.Find("Canvas").transform.Find("Panel_Messages").gameObject;
		savePanel = GameObject.Find("Canvas").transform.Find("Panel_Save").gameObject;
		addTrainPanel = GameObject.Find("Canvas").transform.Find("Panel_Add_Train").gameObject;
		load_indicator = GameObject.Find("Image_LOAD_INDICATOR").GetComponent<Image>();
		load_indicator_rect = load_indicator.transform.parent.GetComponent<RectTransform>();
		load_indicator_rect.gameObject.SetActive(value: false);
		txt_score_add_train = GameObject.Find("Text_SCORES_Add_Train").GetComponent<Text>();
		txt_score_add_train_full = GameObject.Find("Text_SCORES_FULL_Add_Train").GetComponent<Text>();
		add_wagon_counter = GameObject.Find("Text_WAGON_COUNT").GetComponent<Text>();
		addTrainPanel.transform.Find("Button_Next_Train").GetComponent<Button>().onClick.AddListener(Next_Train);
		addTrainPanel.transform.Find("Button_Prev_Train").GetComponent<Button>().onClick.AddListener(Prev_Train);
		add_train_btn = addTrainPanel.transform.Find("Button_Add_Train").GetComponent<Button>();
		add_train_btn.onClick.AddListener(AddTrainButtonClick);
		colorAddTrainButtons = new Button[10];
		colorAddTrainButtonsStartPos = new Vector3[10];
		color_buttons_ruble_sign = new GameObject[colorAddTrainButtons.Length];
		color_buttons_download_sign = new GameObject[colorAddTrainButtons.Length];
		add_wagon_btn = addTrainPanel.transform.Find("Button_Add_Wagon").GetComponent<Button>();
		add_wagon_btn.onClick.AddListener(Add_Wagon);
		remove_wagon_btn = addTrainPanel.transform.Find("Button_Remove_Wagon").GetComponent<Button>();
		remove_wagon_btn.onClick.AddListener(Remove_Wagon);
		for (int i = 0; i < colorAddTrainButtons.Length; i++)
		{
			colorAddTrainButtons[i] = addTrainPanel.transform.Find("Button_Color_" + (i + 1)).GetComponent<Button>();
			color_buttons_ruble_sign[i] = colorAddTrainButtons[i].transform.GetChild(0).gameObject;
			color_buttons_download_sign[i] = colorAddTrainButtons[i].transform.GetChild(1).gameObject;
			// The copy gives each listener its own index. A C# for loop shares one variable across
			// iterations, so capturing i directly would make every button pass 10.
			int param = i;
			colorAddTrainButtons[i].onClick.AddListener(delegate
			{
				Set_Train_Color(param);
			});
			// The world position is recorded while the panel is still active, before it is hidden
			// further down.
			colorAddTrainButtonsStartPos[i] = colorAddTrainButtons[i].transform.position;
		}
		colorSelectOfTrainToAdd = addTrainPanel.transform.Find("Image_Button_Color_Select").gameObject;
		// These elements can be found only now, while they are still active. Once hidden,
		// GameObject.Find no longer returns them.
		GameObject.Find("Image_GO").SetActive(value: false);
		GameObject.Find("Image_REVERSE").SetActive(value: false);
		GameObject.Find("Image_STOP").SetActive(value: false);
		GameObject.Find("Image_SWITCH").SetActive(value: false);
		GameObject.Find("Image_HORN").SetActive(value: false);
		GameObject.Find("Image_CAMERA_v2").SetActive(value: false);
		GameObject.Find("Image_CAMERA_POINT").SetActive(value: false);
		GameObject.Find("Image_MAP_OFF").SetActive(value: false);
		GameObject.Find("Image_MAP_OFF_lamp").SetActive(value: false);
		GameObject.Find("Image_SWITCH_ROTATION").SetActive(value: false);
		GameObject.Find("Image_SETTINGS").SetActive(value: false);
		minimapCamera.SetActive(value: false);
		minimapTarget.SetActive(value: false);
		minimapBackground.SetActive(value: false);
		minimapMainTrain.SetActive(value: false);
		minimapTargetDummyTrain.SetActive(value: false);
		minimapMap.SetActive(value: false);
		messagesPanel.SetActive(value: false);
		savePanel.SetActive(value: false);
		addTrainPanel.SetActive(value: false);
		speed_limit.gameObject.SetActive(value: false);
		returnobj = GameObject.Find("return_in_menu_link");
		fuel_slider = GameObject.Find("Slider_FUEL").GetComponent<Slider>();
		fuel_slider_image = GameObject.Find("Slider_FUEL").transform.Find("Fill Area").Find("Fill").GetComponent<Image>();
		fuel_parent = GameObject.Find("FUEL_PARENT");
		recover_slider = GameObject.Find("Slider_RECOVER").GetComponent<Slider>();
		recover_parent = GameObject.Find("RECOVER_PARENT");
		recover_parent.SetActive(value: false);
		repair_slider = GameObject.Find("Slider_REPAIR").GetComponent<Slider>();
		repair_parent = GameObject.Find("REPAIR_PARENT");
		txt_repair = GameObject.Find("Text_REPAIR_NAME").GetComponent<Text>();
		repair_parent.SetActive(value: false);
		speed_shock_slider = GameObject.Find("Slider_Speed_Shock_Time").GetComponent<Slider>();
		speed_shock_slider_progress_image = GameObject.Find("Slider_Speed_Shock_Time").transform.Find("Fill Area").Find("Fill").GetComponent<Image>();
		cameracontrol = GameObject.Find("Main Camera").GetComponent<CameraControl>();
		signal_arrow_on_screen = GameObject.Find("Image_TARGET_ARROW").GetComponent<Signal_Arrow_on_screen>();
		sarrow = GameObject.Find("display_target_arrow").GetComponentInChildren<Signal_Arrow>();
		opened_door_image_hl = GameObject.Find("Image_OPEN_DOOR_HL").GetComponent<Image>();
		connect_image_hl = GameObject.Find("Image_CONNECT_HL").GetComponent<Image>();
		disconnect_image_hl = GameObject.Find("Image_DISCONNECT_HL").GetComponent<Image>();
		go_image_hl = GameObject.Find("Image_GO_HL").GetComponent<Image>();
		reverse_image_hl = GameObject.Find("Image_REVERSE_HL").GetComponent<Image>();
		stop_image_hl = GameObject.Find("Image_STOP_HL").GetComponent<Image>();
		switch_image_hl = GameObject.Find("Image_SWITCH_HL").GetComponent<Image>();
		switch_rotation_image_hl = GameObject.Find("Image_SWITCH_ROTATION_HL").GetComponent<Image>();
		target_image_hl = GameObject.Find("Image_TARGET_HL").GetComponent<Image>();
		camera_image_hl = GameObject.Find("Image_CAMERA_HL").GetComponent<Image>();
		horn_image_hl = GameObject.Find("Image_HORN_HL").GetComponent<Image>();
		map_image_hl = GameObject.Find("Image_MAP_HL").GetComponent<Image>();
		crane_image_hl = GameObject.Find("Image_CRANE_HL").GetComponent<Image>();
		settings_image_hl = GameObject.Find("Image_SETTINGS_HL").GetComponent<Image>();
		all_power_hl = GameObject.Find("Image_ALL_POWER_HL").GetComponent<Image>();
		snowplow_hl = GameObject.Find("Image_SNOWBLADE_HL").GetComponent<Image>();
		repair_track_hl = GameObject.Find("Image_TRACK_REPAIR_HL").GetComponent<Image>();
		cruise_image_hl = GameObject.Find("Image_CRUISE_HL").GetComponent<Image>();
		measure_image_hl = GameObject.Find("Image_MEASURE_HL").GetComponent<Image>();
		focus_image = GameObject.Find("Image_BUTTON_FOCUS").GetComponent<Image>();
		Full_level_name = SceneManager.GetActiveScene().name;
		// In mission scenes the highlight and focus images stay enabled but transparent, so they
		// can be faded in later. In every other scene they are switched off.
		if (Full_level_name.Contains("mission"))
		{
			focus_color = new Color(0.5f, 0.5f, 0.5f, 0f);
			focus_image.color = focus_color;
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
			// A scene whose name contains "mission" must be named exactly "mission_" followed by
			// an integer, because any other text makes int.Parse throw. For example, "mission_16"
			// gives 16.
			currentMission = int.Parse(Full_level_name.Replace("mission_", ""));
		}
		else
		{
			opened_door_image_hl.enabled = false;
			connect_image_hl.enabled = false;
			disconnect_image_hl.enabled = false;
			go_image_hl.enabled = false;
			reverse_image_hl.enabled = false;
			stop_image_hl.enabled = false;
			switch_image_hl.enabled = false;
			switch_rotation_image_hl.enabled = false;
			target_image_hl.enabled = false;
			camera_image_hl.enabled = false;
			horn_image_hl.enabled = false;
			map_image_hl.enabled = false;
			crane_image_hl.enabled = false;
			settings_image_hl.enabled = false;
			all_power_hl.enabled = false;
			snowplow_hl.enabled = false;
			repair_track_hl.enabled = false;
			cruise_image_hl.enabled = false;
			measure_image_hl.enabled = false;
		}
		focus_image.enabled = false;
		int templevel = 0;
		// The presence of Freeplay_link marks a free-play session.
		if (GameObject.Find("Freeplay_link"))
		{
			// Both objects are moved into the active scene so that they belong to it from now on.
			// DataPersistenceManager must exist whenever Freeplay_link does.
			SceneManager.MoveGameObjectToScene(GameObject.Find("Freeplay_link"), SceneManager.GetActiveScene());
			SceneManager.MoveGameObjectToScene(GameObject.Find("DataPersistenceManager"), SceneManager.GetActiveScene());
			// A non-empty loadFromFile means the session resumes a save. That changes blocker
			// setup and skips the random time-of-day and sediment coroutines below.
			if (GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().loadFromFile != "")
			{
				loadedFromSave = true;
			}
			freeplay = true;
			decouple_speed_limit = 14f;
			GameObject.Find("Image_MISSION_PROGRESS").SetActive(value: false);
			// The free-play name becomes scene_task_difficulty, so it never equals "mission_16" in
			// the check near the end.
			Full_level_name = Full_level_name + "_" + GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().task + "_" + GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().difficulty;
			// Power type 1 prefers a "_diesel" target file and type 3 a "_metro" one. Each is used
			// only if the asset exists.
			if (GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().train_power_type == 1 && Resources.Load<TextAsset>("Freeplay/" + SceneManager.GetActiveScene().name + "_" + GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().task + "_diesel"))
			{
				targets_text = Resources.Load<TextAsset>("Freeplay/" + SceneManager.GetActiveScene().name + "_" + GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().task + "_diesel").text;
			}
			if (GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().train_power_type == 3 && Resources.Load<TextAsset>("Freeplay/" + SceneManager.GetActiveScene().name + "_" + GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().task + "_metro"))
			{
				targets_text = Resources.Load<TextAsset>("Freeplay/" + SceneManager.GetActiveScene().name + "_" + GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().task + "_metro").text;
			}
			// Falls back to the base task file when targets_text is still empty after the variant
			// checks.
			if (targets_text == "")
			{
				targets_text = Resources.Load<TextAsset>("Freeplay/" + SceneManager.GetActiveScene().name + "_" + GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().task).text;
			}
			// In free play the first line is a start-point header, not a target.
			templevel = 1;
			if (GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().task.Contains("free_hunt"))
			{
				free_hunt_mode = true;
			}
			difficulty = GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().difficulty;
			if (free_hunt_mode)
			{
				// Free hunt appends three fixed targets and inserts two "-100" entries at the
				// start of the third line, that is, after the header and the first target. For
				// example, "H\nA\nB" becomes "H\nA\n-100:-1:-1:none\n-100:-1:-1:none\nB".
				targets_text += "\n12:-1:-1:none\n11:-1:-1:none\n8:-1:-1:none";
				int insert_position = 0;
				for (int j = 0; j < 2; j++)
				{
					insert_position = targets_text.IndexOf("\n", insert_position) + 1;
				}
				targets_text = targets_text.Insert(insert_position, "-100:-1:-1:none\n-100:-1:-1:none\n");
			}
			night_mode_value = GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().time_of_day;
			sediment_mode_value = GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().sediment;
		}
		else
		{
			targets_text = Resources.Load<TextAsset>("targets/" + SceneManager.GetActiveScene().name + "_targets").text;
		}
		// Every line after the header is parsed as a target, so the text must not end with an
		// empty line.
		string[] lines = targets_text.Split('\n');
		if (templevel == 1)
		{
			// The header line is excluded from the target array.
			targets = new Targets[lines.Length - 1];
			// Header format: every field except the last is a start point, and the last is the
			// increment. For example, "5:9:12:2" gives start points {5, 9, 12}, first start point
			// 5 and increment 2.
			string[] start_fields = lines[0].Split(':');
			int[] start_points = new int[start_fields.Length - 1];
			for (int i = 0; i < start_points.Length; i++)
			{
				start_points[i] = int.Parse(start_fields[i]);
			}
			objgen.Main_train_name = GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().train;
			objgen.Main_train_color_version = GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().train_color_version;
			objgen.Main_train_start_point = int.Parse(start_fields[0]);
			objgen.Main_train_start_points = start_points;
			objgen.Main_train_start_increment = int.Parse(start_fields[start_fields.Length - 1]);
		}
		else
		{
			targets = new Targets[lines.Length];
		}
		if (GameObject.Find("Freeplay_link"))
		{
			// Free play derives the material suffix from the chosen season. Values outside 0–3
			// leave the suffix unchanged.
			season = GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().season;
			switch (season)
			{
			case 0:
				objgen.Material_sufix = "_summer";
				break;
			case 1:
				objgen.Material_sufix = "_autumn";
				break;
			case 2:
				objgen.Material_sufix = "_winter";
				break;
			case 3:
				objgen.Material_sufix = "_spring";
				break;
			}
		}
		else
		{
			// Outside free play it works the other way: the season comes from the suffix already
			// set on objgen.
			switch (objgen.Material_sufix)
			{
			case "_summer":
				season = 0;
				break;
			case "_autumn":
				season = 1;
				break;
			case "_winter":
				season = 2;
				break;
			case "_spring":
				season = 3;
				break;
			}
		}
		// Default ambient light, replaced by a bluer tone in winter.
		ColorUtility.TryParseHtmlString("#E6F1FF", out Color color);
		if (objgen.Material_sufix == "_winter")
		{
			ColorUtility.TryParseHtmlString("#B2CEFF", out color);
		}
		RenderSettings.ambientLight = color;
		LoadUserPrefs();
		bool has_sort_positions = false;
		int[] sort_positions = new int[0];
		// Target line format is type:a:b:objectName, optionally followed by max and min angle,
		// optionally followed by an order field. With 5 fields the order field is at index 4, with
		// 6 fields there are only angles, and with 7 fields there are angles plus an order field
		// at index 6.
		for (int i = templevel; i < lines.Length; i++)
		{
			has_sort_positions = false;
			float order_max_angle = 0f;
			float order_min_angle = 100f;
			float order_first_target_time = -100f;
			float order_appear_time = -100f;
			float order_disappear_time = 0f;
			string[] fields = lines[i].Split(':');
			// A trailing carriage return is stripped from the last field only. That field is the
			// object name on four-field lines, so this matters for files with Windows line
			// endings.
			fields[fields.Length - 1] = fields[fields.Length - 1].Replace("\r", "");
			if (fields.Length >= 6)
			{
				order_max_angle = float.Parse(fields[4], CultureInfo.InvariantCulture);
				order_min_angle = float.Parse(fields[5], CultureInfo.InvariantCulture);
			}
			if (fields.Length == 5 || fields.Length == 7)
			{
				int order_field = 4;
				if (fields.Length == 7)
				{
					order_field = 6;
				}
				// Order fields take the form "time|first|lead|disappear" or "sort|p1|p2|…".
				string[] order_parts = fields[order_field].Split('|');
				if (fields[order_field].Contains("time"))
				{
					order_first_target_time = float.Parse(order_parts[1], CultureInfo.InvariantCulture);
					// In missions below difficulty 2, each target's first time is pushed back by
					// its line index × 40, or × 20 at difficulty 1. For example, at difficulty 1,
					// first time 30, index 2 and lead 10, the time becomes 70 and the appear time
					// 60.
					if (!freeplay && difficulty != 2)
					{
						float time_step = 40f;
						if (difficulty == 1)
						{
							time_step = 20f;
						}
						order_first_target_time += i * time_step;
					}
					order_appear_time = order_first_target_time - float.Parse(order_parts[2], CultureInfo.InvariantCulture);
					order_disappear_time = float.Parse(order_parts[3], CultureInfo.InvariantCulture);
				}
				else if (fields[order_field].Contains("sort"))
				{
					has_sort_positions = true;
					// A new array is allocated for each sort line, so targets never share a
					// position list.
					sort_positions = new int[order_parts.Length - 1];
					for (int k = 1; k < order_parts.Length; k++)
					{
						sort_positions[k - 1] = int.Parse(order_parts[k]);
					}
				}
			}
			int target_type = int.Parse(fields[0]);
			bool is_closed = false;
			// Type 101 is stored as type 1 with the closed flag set.
			if (target_type == 101)
			{
				target_type = 1;
				is_closed = true;
			}
			if (has_sort_positions)
			{
				targets[i - templevel] = new Targets(target_type, int.Parse(fields[1]), int.Parse(fields[2]), order_max_angle, order_min_angle, GameObject.Find(fields[3]), fields[3], -100f, order_first_target_time, order_appear_time, order_disappear_time, is_closed, sort_positions);
			}
			else
			{
				targets[i - templevel] = new Targets(target_type, int.Parse(fields[1]), int.Parse(fields[2]), order_max_angle, order_min_angle, GameObject.Find(fields[3]), fields[3], -100f, order_first_target_time, order_appear_time, order_disappear_time, is_closed);
			}
		}
		// Difficulty values other than 0–2 keep a probability of 1.
		float blocker_propability = 1f;
		switch (difficulty)
		{
		case 0:
			blocker_propability = difficulty_blocker_prop_easy;
			break;
		case 1:
			blocker_propability = difficulty_blocker_prop_medium;
			break;
		case 2:
			blocker_propability = difficulty_blocker_prop_hard;
			break;
		}
		blockers = GameObject.Find("tupiki").GetComponentsInChildren<Blocker>();
		for (int i = 0; i < blockers.Length; i++)
		{
			// A resumed save sets every blocker to 100 and disables the component. A fresh start
			// uses the difficulty value instead.
			if (loadedFromSave)
			{
				blockers[i].propability = 100f;
				blockers[i].enabled = false;
			}
			else
			{
				blockers[i].propability = blocker_propability;
			}
		}
		if (!freeplay)
		{
			// Missions ignore free play's time_of_day and use the mission setting instead.
			night_mode_value = time_of_day_missions_value;
		}
		dirLight = GameObject.Find("Directional Light").GetComponent<Light>();
		if (night_mode_value > 0)
		{
			// The value is set to 1 just before it is tested, so the built-in depth texture path
			// is the one taken here, with _CUSTOM_DEPTH turned off on depth-using materials.
			z_depth_quality_value = 1;
			if (z_depth_quality_value == 1)
			{
				maincamera.depthTextureMode = DepthTextureMode.Depth;
				for (int i = 0; i < MaterialChangedByTimeofDay.Length; i++)
				{
					if (MaterialChangedByTimeofDay[i].usesDepth)
					{
						MaterialChangedByTimeofDay[i].material.DisableKeyword("_CUSTOM_DEPTH");
					}
				}
			}
			else
			{
				GameObject depth_camera = Object.Instantiate(Resources.Load("DepthCamera") as GameObject);
				depth_camera.transform.parent = maincamera.transform;
				depth_camera.transform.localPosition = Vector3.zero;
				depth_camera.transform.localRotation = Quaternion.identity;
				for (int i = 0; i < MaterialChangedByTimeofDay.Length; i++)
				{
					if (MaterialChangedByTimeofDay[i].usesDepth)
					{
						MaterialChangedByTimeofDay[i].material.EnableKeyword("_CUSTOM_DEPTH");
					}
				}
			}
			// The 0.3 shift is subtracted from entries 1–3 only. For example, entry 1 gets an
			// intensity of 3.51 − 0.3 = 3.21. The array needs at least four slots.
			float light_intensity_shift = 0.3f;
			ColorUtility.TryParseHtmlString("#FFECC9", out Color light_color);
			ColorUtility.TryParseHtmlString("#CFD9E7", out Color fog_color);
			timeOfDaySettingsArray[0] = new TimeOfDaySettings(2.1f, light_color, new Color(0.9019608f, 0.94509804f, 1f), fog_color, 0.25f);
			ColorUtility.TryParseHtmlString("#FF6500", out light_color);
			ColorUtility.TryParseHtmlString("#3F4348", out fog_color);
			timeOfDaySettingsArray[1] = new TimeOfDaySettings(3.51f - light_intensity_shift, light_color, new Color(0.53333336f, 0.69411767f, 0.90588236f), fog_color, 0.6f);
			ColorUtility.TryParseHtmlString("#088BB4", out light_color);
			ColorUtility.TryParseHtmlString("#272727", out fog_color);
			timeOfDaySettingsArray[2] = new TimeOfDaySettings(1.4f - light_intensity_shift, light_color, new Color(0f, 0.5647059f, 0.93333334f), fog_color, 1f);
			ColorUtility.TryParseHtmlString("#EE9218", out light_color);
			ColorUtility.TryParseHtmlString("#3F4348", out fog_color);
			timeOfDaySettingsArray[3] = new TimeOfDaySettings(3.07f - light_intensity_shift, light_color, new Color(0.75686276f, 0.8156863f, 0.8980392f), fog_color, 0.6f);
			_Opacity = Shader.PropertyToID("_Opacity");
			_Emission = Shader.PropertyToID("_Emission");
			// Mode 3 picks a random start from 0 to 3 (the integer Random.Range excludes its max)
			// and runs the cycling coroutine, but only on a fresh start. Any other positive mode
			// is applied directly as a fixed time of day.
			if (night_mode_value == 3)
			{
				if (!loadedFromSave)
				{
					timeOfDay = Random.Range(0, 4);
					StartCoroutine(TimeOfTheDayCoroutine());
				}
			}
			else
			{
				timeOfDay = night_mode_value;
				SetTimeOfTheDay(timeOfDay);
				SetMaterialsByTimeOfDay(timeOfDay, setSkyboxMaterial: true);
			}
		}
		if (sediment_mode_value == 1 && !loadedFromSave)
		{
			// The light's starting values are stored before StartCoroutine, because the coroutine
			// body runs up to its first yield inside that call.
			dirLightColorStart = dirLight.color;
			dirLightIntensityStart = dirLight.intensity;
			StartCoroutine(SedimentControl());
		}
		if (night_mode_value == 0)
		{
			timeOfDay = 0;
		}
		// Hidden only at the very end. Code that needs to Find objects under it must come earlier.
		settings_parent.SetActive(value: false);
		// All-power is allowed in mission 16, or in free play once the mission progress value
		// reaches 16.
		if (Full_level_name == "mission_16" || (mission_complete_value >= 16f && freeplay))
		{
			allowAllPower = true;
		}
		brakersTextAsset = Resources.Load<TextAsset>("terrain/" + objgen.Level_name + "_brakers");
		// A level counts as having a sorting hill only if its "_brakers" terrain asset exists.
		if (brakersTextAsset)
		{
			level_with_sorting_hill = true;
		}
	}
}
