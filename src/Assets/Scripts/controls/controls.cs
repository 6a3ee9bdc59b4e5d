/*
 * Holds the gameplay state that one Unity scene component keeps: the controlled train, interface
 * references, scores and timers, track block data, mission targets and settings values, plus a
 * static CTRL reference to an instance. As an IDataPersistence it restores a save in two passes.
 * LoadData copies values out of GameData, remaps saved route points when the map numbering
 * changed, restarts the time-of-day, sediment and sorting-target coroutines, and in free hunt mode
 * rebuilds the targets array from saved wagon IDs. LoadDataLate then reattaches repair signs,
 * train sound, grinder and measure-wagon state, and sets the target train. OnDestroy clears CTRL
 * only while it still points to the instance being destroyed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public partial class controls : MonoBehaviour, IDataPersistence {

	/// <summary>
	/// Static reference shared by every caller of controls.CTRL; LoadData reaches other components
	/// through the same kind of static reference (Messages.MES, DataPersistenceManager.DPM,
	/// TrackRoughness.TR).
	/// </summary>
	public static controls CTRL;
	public Material simpleTrainMaterial;
	public Material shadowCasterTrainMaterial;
	private Ray ray;
	private RaycastHit hit;
	private RaycastHit horn_hit;
	private DummyTrain horn_dummy;
	private LayerMask mask;
	private LayerMask maskWithTerrain;
	/// <summary>
	/// LoadDataLate calls EnableGrinder and TrackMeasureWagonSwitch on this train without a null
	/// check, so it must be set before that pass runs.
	/// </summary>
	public MainTrain train;
	public string train_to_reverse;
	public bool showDummyTrainOnMap;
	public DummyTrain DummyTrainToShowOnMap;
	private TrainCollisionMain clicked_wagon;
	private TrainCollisionMain last_clicked_wagon_for_repair;
	private Disconnect_Indicator disconnect_indicator;
	private Locomotive_Indicator locomotive_indicator;
	private Target_wagons_indicator target_wagons_indicator;
	private PathAnalizer pathanalizer;
	private DisableFarObjects disablefarobjects;
	private GameObject dialog_panel;
	private GameObject dialog_panel_v2;
	private GameObject minimap_button;
	private GameObject settings_parent;
	private GameObject returnobj;
	private bool keyDown;
	private bool verticalWasPressed;
	private float verticalKey;
	private float horizontalKey;
	private GameObject[] trains;
	/// <summary>
	/// Typed as the nested Trains class, which adds no members to FreePlay_Menu.Trains, so it holds
	/// exactly the shape FreePlay_Menu.Trains defines.
	/// </summary>
	private controls.Trains trainsFromJSON;
	private int currentTrainFromJSON;
	private int currentTrainColorFromJSON;
	private GameObject addedTrainFromJSONGameobject;
	private int scores_needed;
	private float freeDistance;
	private Dictionary<string, FreeTrain> addedTrainsDictionary;
	private Button[] colorAddTrainButtons;
	private GameObject[] color_buttons_ruble_sign;
	private GameObject[] color_buttons_download_sign;
	private Vector3[] colorAddTrainButtonsStartPos;
	private GameObject colorSelectOfTrainToAdd;
	private Car[] cars;
	private Dictionary<int, TrainCollisionMain> wagon_tc_dictionary;
	private Smoke_Diesel[] smoke_diesel;
	private Smoke_Diesel_Dummy[] smoke_diesel_dummy;
	private Camera camera;
	private Camera maincamera;
	public Camera Minimapcamera;
	public CameraControl cameracontrol;
	private CameraMinimap camMinimap;
	private Light dirLight;
	private Button dialog_btn1;
	private Button dialog_btn2;
	private Button dialog_btn_close;
	private Button minimap_button_btn;
	private Button minimap_button_btn_2;
	private Button minimap_button_btn_3;
	private Button dialog_v2_btn1;
	private Button dialog_v2_btn2;
	private Button dialog_v2_btn3;
	private Button dialog_v2_btn_close;
	private Button banner;
	private Button add_wagon_btn;
	private Button remove_wagon_btn;
	private Button add_train_btn;
	private Text dialog_text;
	private Text dialog_btn1_text;
	private Text dialog_btn2_text;
	private Text minimap_button_text;
	private Text minimap_button_text_2;
	private Text minimap_button_text_3;
	private Text dialog_v2_text;
	private Text dialog_v2_btn1_text;
	private Text dialog_v2_btn2_text;
	private Text dialog_v2_btn3_text;
	private Text text_type;
	private Text speed_limit_text;
	private Text add_wagon_counter;
	private Color default_text_color;
	private Slider slider_height;
	private Slider slider_angle;
	private Slider slider_distance;
	public CanvasGroup transparent_interface;
	public CanvasGroup top_interface;
	public CanvasGroup dialog_interface;
	public CanvasGroup type_set_interface;
	public CanvasGroup speed_limit;
	private Canvas canvas;
	private BoxCollider dialog_interface_box_collider;
	private RectTransform door1rect;
	private RectTransform door2rect;
	private RectTransform signalrect;
	private RectTransform dialog_btn1_rect;
	private RectTransform type_set_interface_rect;
	private RectTransform canvasRect;
	private Vector3 door1startpos;
	private Vector3 door2startpos;
	private Vector3 door1endpos;
	private Vector3 door2endpos;
	private Vector2 signalstartpos;
	private Vector2 signalendpos;
	private Image door_status_lamp;
	private Color door_status_color;
	private float door_anim;
	private float repair_mode;
	private float snowplow_mode;
	private float cruise_control_speed;
	private float engine_force_mult_before_cruise;
	private Image connect_status_lamp;
	private Image disconnect_status_lamp;
	private Image follow_train_lamp;
	private Image crane_image_lamp;
	private Image messages_lamp;
	private Image settings_lamp;
	private Image headlight_lamp;
	private Image insidelight_lamp;
	private Image all_power_lamp;
	private Image snowplow_image_lamp;
	private Image repair_track_image_lamp;
	private Image show_icons_lamp;
	private Image measure_track_image_lamp;
	private Image cruise_control_image_lamp;
	private Image grinding_image_lamp;
	private Image connect_free_lamp;
	private Image connect_free_image;
	private Image raildirtclean_image_lamp;
	private Color connect_status_color;
	private Color disconnect_status_color;
	private Coroutine connect_status_coroutine;
	public bool target_path_reserved;
	private int last_train_id;
	private int speed_limit_text_state;
	public bool next_block_status;
	private bool last_next_block_status;
	private bool player_conrolling_speed;
	private bool player_conrolling_speed_last;
	private bool cruise_control_enabled;
	public bool cruise_control_is_controlling;
	private bool fuel_coroutine_running;
	private bool Animate_follow_train_running;
	private int block_point_to_check;
	private int block_point_to_check_increment;
	private int[] blocks;
	private int[] blocks_reserve;
	private Vector3[] points;
	private int[] paths;
	private int[] paths_reserve;
	private int[] switch_block;
	private byte[] entrance_blocker;
	private int block;
	private int path;
	private int point1;
	private int point2;
	private int point3;
	private int point4;
	private int status;
	private int status_reserve;
	private int status_switch_next_path_reserve;
	private int reserved;
	private int[] points_block;
	private int[] points_path;
	private int[] switch_info;
	public Sprite red_sprite;
	public Sprite yellow_sprite;
	public Sprite green_sprite;
	public Sprite opened_door_sprite;
	public Sprite closed_door_sprite;
	public Sprite connected_sprite;
	public Sprite disconnected_sprite;
	public Sprite pause_sprite;
	public Sprite unpause_sprite;
	public Sprite fxsound_sprite;
	public Sprite fxsound_sprite_disabled;
	public Sprite music_sprite;
	public Sprite music_sprite_disabled;
	public Sprite crane_mode_sprite;
	public Sprite crane_mode_sprite_disabled;
	private Image opened_door_image_hl;
	private Image connect_image_hl;
	private Image disconnect_image_hl;
	private Image go_image_hl;
	private Image reverse_image_hl;
	private Image stop_image_hl;
	private Image switch_image_hl;
	private Image switch_rotation_image_hl;
	private Image cruise_image_hl;
	private Image measure_image_hl;
	private Image cur_image_hl;
	private Image target_image_hl;
	private Image map_image_hl;
	private Image horn_image_hl;
	private Image camera_image_hl;
	private Image crane_image_hl;
	private Image settings_image_hl;
	private Image snowplow_hl;
	private Image all_power_hl;
	private Image repair_track_hl;
	private Image focus_image;
	private Image switch_rotation_image;
	private Image sort_type_image;
	private Color hl_color;
	private Color focus_color;
	private Renderer focus_image_rend;
	private Image cur_image;
	private Image cur_door_image;
	private Image cur_connect_image;
	private Image cur_disconnect_image;
	private Image open_door_progress;
	private Image busy_indicator;
	private Image load_indicator;
	private Image cur_pause_image;
	private Image menu_image;
	private Image save_image;
	private Image cur_fxsound_image;
	private Image cur_music_image;
	private Image cur_crane_mode_image;
	private Image speed_shock_slider_progress_image;
	private Image fuel_slider_image;
	private Image door_1_image;
	private Image door_2_image;
	private Image crane_image;
	private Image insideLight_image;
	private Image all_power_image;
	private Image snowplow_image;
	private Image add_train_image;
	private Image repair_track_image;
	private Image measure_track_image;
	private Image cruise_control_image;
	private Image grinding_image;
	private Image raildirtclean_image;
	private Color open_door_progress_color;
	private Color busy_indicator_color;
	private RectTransform busy_indicator_rect;
	private RectTransform load_indicator_rect;
	private RectTransform txt_best_rect;
	private RectTransform txt_best_name_rect;
	private Vector3 txt_best_rect_startpos;
	private Vector3 txt_best_name_rect_startpos;
	private Vector3 txt_best_rect_set_pos;
	private Text txt_speed;
	private Text txt_score;
	private Text txt_time;
	private Text txt_best;
	private Text txt_timelimit_name;
	private Text txt_timelimit;
	private Text txt_use_zoom;
	private Text txt_score_add_train;
	private Text txt_score_add_train_full;
	private Text txt_repair;
	private Slider speed_shock_slider;
	private Slider fuel_slider;
	private Slider recover_slider;
	private Slider repair_slider;
	private GameObject fuel_parent;
	private GameObject recover_parent;
	private GameObject repair_parent;
	private string[] typeString;
	public int sortType;
	private int typeIndex;
	private bool inverted_index_wagon;
	/// <summary>
	/// In free hunt mode LoadData replaces this array with a new one of the saved length; in other
	/// modes loading leaves it untouched.
	/// </summary>
	public Targets[] targets;
	private Targets[] targets_1;
	private Targets[] targets_2;
	public int currentTarget;
	public int save_target;
	public int targetForCheck;
	public int lastTargetBeforeConnect;
	public bool free_hunt_mode;
	public bool level_with_sorting_hill;
	public bool level_with_rotation_switch;
	public bool level_with_sort_type_control;
	/// <summary>
	/// NonSerialized keeps Unity from saving this public field or showing it in the Inspector, so
	/// it is never filled from the scene and must be assigned in code.
	/// </summary>
	[NonSerialized]
	public TextAsset brakersTextAsset;
	public bool auto_repair_is_disabled;
	private int season;
	public int target_shift_for_mission_progress;
	public float timer;
	/// <summary>
	/// LoadData sets both score and scoreLoad to the saved score, e.g. a save holding 1500 leaves
	/// both at 1500.
	/// </summary>
	public float score;
	public float scoreLoad;
	public float missionTimelimit;
	/// <summary>
	/// LoadData rebuilds this from the float timer, so it carries only float precision across a
	/// save.
	/// </summary>
	public double timerDouble;
	private int best_score;
	public int score_add;
	private bool door_status;
	private bool pause;
	private bool connect_status;
	private bool animate_camera_angle_by_key_coroutine;
	private bool check_target_pereodicaly_running;
	private bool generate_random_task_running;
	private bool check_sorting_hill_target_pereodicaly_running;
	private bool check_not_fully_complete_sorting_targets_running;
	private bool generate_random_sorting_task_running;
	private bool generate_random_passenger_task_running;
	private bool set_target_to_freetrain_unsorted_running;
	private bool calculateAllPower_running;
	private bool breakdown_coroutine_running;
	private bool check_snow_pereodicaly_for_clean_running;
	private bool check_raildirt_pereodicaly_for_clean_running;
	private bool breakWheelsOnBrake_running;
	private bool checkSpeedPereodicaly_running;
	private bool add_train_running;
	private bool penaltyForSpeeding_running;
	public bool track_repair_in_progress;
	private int check_not_fully_complete_sorting_targets_count;
	private int shock_type_last;
	private Quaternion curquat;
	private Vector3 curpos;
	private Transform semaphore_line_trans;
	public Color green_color;
	public Color yellow_color;
	public Color red_color;
	private int tintcolorID;
	private Material semaphore_line_mat;
	private DummyTrain dummytrain;
	public bool door_message_ones;
	public bool crane_mode;
	public bool crane_mode_messages;
	public bool train_breakdown;
	public bool AI_trains_breakdown;
	public bool track_damage_mode;
	public GameObject cleaner;
	private bool water_transparent;
	private bool water_transparent_last;
	private MissionProgress missionProgress;
	private int Max_wagon_count;
	public MainTrain[] mainTrainsInCurrentTrain;
	private int realMainTrainCount;
	private float maxSpeedAllPower;
	private bool allowAllPower;
	public bool allowFreeDisconnect;
	public bool loadedFromSave;
	public Signal_Arrow_on_screen signal_arrow_on_screen;
	private Signal_Arrow sarrow;
	private GameObject minimapCamera;
	private GameObject minimapTarget;
	private GameObject minimapBackground;
	private GameObject minimapMainTrain;
	private GameObject minimapTargetDummyTrain;
	private GameObject minimapMap;
	private bool minimap_follow_train_status;
	public bool minimap_enabled;
	private GameObject messagesPanel;
	private GameObject savePanel;
	private GameObject addTrainPanel;
	private bool wasLockedByMoney;
	private RectTransform messagesScrollRect;
	private bool paidTrainsAreAdded;
	/// <summary>
	/// route and routeComplexTask are taken straight from GameData in LoadData, and their point
	/// numbers may then be rewritten in place when the map numbering changed.
	/// </summary>
	public byte routeGenerationState;
	public Route route;
	public Route routeComplexTask;
	private int difficulty;
	public int available_points_value;
	public int night_mode_value;
	public int sediment_mode_value;
	public int z_depth_quality_value;
	public int exeed_length_value;
	public int exeed_length_value_meters;
	public int day_length_value;
	public int random_placement_value;
	public int speeding_fines_value;
	public int station_passenger_speed_value;
	public int station_cargo_speed_value;
	public int metro_speed_value;
	public int metro_station_speed_value;
	public float fxvolume_value;
	public float musicvolume_value;
	public float cameraangle_value;
	public float cameraangle_value_last;
	public float cameraheight_value_last;
	public float cameradistance_value_last;
	public float mission_complete_value;
	public int time_of_day_missions_value;
	private bool camera_touch_control_enabled;
	private bool camera_touch_control_zoom_enabled;
	public bool realistic_mode_value;
	public bool simple_terrain_shader_value;
	private float touchsize;
	private float touchsizelast;
	private float touchtime;
	private bool touchsizebegan;
	public int cameracur;
	private int cameratouchcount;
	/// <summary>
	/// Like brakersTextAsset, excluded from Unity serialization, so the scene file never sets it.
	/// </summary>
	[NonSerialized]
	public int camerapointcur;
	private bool freeplay;
	private float offsetX;
	private float offsetY;
	private float offsetXRain;
	private float offsetYRain;
	private float noise;
	private UnityEngine.Events.UnityAction escapeAction;
	private int find_freetrain_by_wagon_result;
	private ObjectsGenerator objgen;
	private Sediment sediment;
	private Color dirLightColorStart;
	private float dirLightIntensityStart;
	public FreeTrain[] freetrainpool;
	private FreeTrain freetrain_temp;
	private GameObject mtpoolparent;
	private List<MainTrain> maintrainpool;
	private List<FreeTrain> ftmaintrainpool;
	private Transform ukazatel_pool_parent;
	/// <summary>
	/// LoadDataLate matches these entries by GameObject name against saved keys, so two entries
	/// with the same name would both receive the same saved wagon.
	/// </summary>
	public Ukazatel_repair[] ukazatel_pool;
	private TrainConfigurationManager trainConfigurationManager;
	private Blocker[] blockers;
	private AudioManager audiomanager;
	private float horn_last_time;
	private float snowplow_pressed_time;
	private bool horned;
	private bool horned_before_target;
	private bool horned_before_go;
	private bool connect_status_last;
	private bool all_target_wagons_are_connected;
	private int mission_help_state;
	public bool keyboard_input_enabled;
	/// <summary>
	/// Public UnityEvents whose listeners can be wired in the Inspector or added in code; invoking
	/// one calls all of its listeners.
	/// </summary>
	public UnityEngine.Events.UnityEvent TurnOnOffHeadLightsEvent;
	public UnityEngine.Events.UnityEvent TurnOnOffInsideLightsEvent;
	private bool use_map_showed;
	private bool breakdown_help_showed;
	private bool map_zoom_was_used;
	private bool last_wagon_in_target;
	private bool mission_failed;
	/// <summary>
	/// Public array of the serializable nested type, so its entries can be filled in the Inspector.
	/// </summary>
	public controls.TimeOfDayMaterial[] MaterialChangedByTimeofDay;
	private int _Opacity;
	private int _Emission;
	private float timeOfDay;
	private int timerMinutes;
	private int timerSeconds;
	private int scoreInt;
	private int currentSpeed;
	private int currentSpeedLast = -1;
	private int scoreIntLast = -1;
	private int timerMinutesLast = -1;
	private int timerSecondsLast = -1;
	private string timerMinutesString = "00";
	private string timerSecondsString = "00";
	private int txt_score_length_last;
	/// <summary>
	/// Yield instructions built once per component; the same WaitForSeconds object can be yielded
	/// again, so coroutines can reuse these rather than allocate a new wait each time. These waits
	/// are scaled by Time.timeScale.
	/// </summary>
	private WaitForSeconds delay = new WaitForSeconds(1f);
	private WaitForSeconds delay_5sec = new WaitForSeconds(5f);
	private WaitForSeconds delay_01sec = new WaitForSeconds(0.1f);
	/// <summary>
	/// Realtime waits ignore Time.timeScale, so they keep counting while game time is paused or
	/// slowed.
	/// </summary>
	private WaitForSecondsRealtime delay_1sec_realtime = new WaitForSecondsRealtime(1f);
	private WaitForSecondsRealtime delay_halfsec_realtime = new WaitForSecondsRealtime(0.5f);
	private WaitForSeconds time_check_delay = new WaitForSeconds(1f);
	private WaitForSeconds speed_check_delay = new WaitForSeconds(0.5f);
	private WaitForSeconds fuel_check_delay = new WaitForSeconds(1f);
	private WaitForSeconds check_open_door_delay = new WaitForSeconds(3f);
	private Vector3 touchpoint;
	private Vector3 touchpoint2;
	private Vector3 touchpointlast;
	private Vector3 touchpointlast2;
	private Vector3 touchpointstart;
	private Vector3 zoompoint;
	private int cameranumber = 3;
	private int camerapointnumber = 3;
	private Vector3 horn_height = new Vector3(0f, 2f, 0f);
	private int currentMission;
	private string Full_level_name;
	private string targets_text = "";
	private bool first_play = true;
	private int freehunt_target_slots_last_index = 3;
	private int lastActivePassenderTarget = -1;
	private int currentTargetArray = -1;
	private int targetNumSave = -1;
	/// <summary>
	/// LoadData sets this from the save's version, and LoadDataLate overwrites it after a load
	/// whose points had to be remapped.
	/// </summary>
	private float loadedVersion;
	private int add_wagon_count = 1;
	/// <summary>
	/// The array has four slots from construction.
	/// </summary>
	private TimeOfDaySettings[] timeOfDaySettingsArray = new TimeOfDaySettings[4];
	private float dayNightDuration;
	private float sunriseSunsetDuration;
	private float TimeOfDayLightnessMultiplier;
	private float timeMult = 1f;
	/// <summary>
	/// Private score amounts come only from these initializers; the public ones below can instead
	/// be overridden by values stored with the scene.
	/// </summary>
	private int score_free_train_transportation = 1000;
	private int score_free_train_connect = 200;
	private int score_500 = 500;
	private int score_crazy_train_stop = 1000;
	private int score_horn = 100;
	private int score_open_door_penalty = -100;
	private int score_repair = 300;
	private int score_passenger_transportation = 500;
	private int score_recovery = 300;
	public int score_positive_shock = 100;
	public int score_negative_shock = -100;
	private float difficulty_blocker_prop_easy = 0.3f;
	private float difficulty_blocker_prop_medium = 0.5f;
	private float difficulty_blocker_prop_hard = 0.7f;
	private Color follow_train_status_color = new Color(1f, 1f, 1f, 0f);
	private Color crane_status_lamp_color = Color.white;
	private Color messages_status_lamp_color = Color.white;
	private Color snowplow_status_lamp_color = Color.white;
	private Color rotation_switch_color = Color.white;
	private Color sort_type_color = Color.white;
	private Color fuel_normal_color = Color.white;
	private Color fuel_warning_color = Color.red;
	private Color fuel_refuel_color = new Color(0f, 1f, 0f, 1f);
	private Color positive_shock_color = new Color(0f, 1f, 0f, 1f);
	private Color negative_shock_color = Color.red;
	private Color opaque_color = Color.white;
	private Color transparent_color = new Color(1f, 1f, 1f, 0f);
	private float lastmessagetime = -100f;
	private float disconnect_pressed_time = float.MaxValue;
	private float reversed_last_time = -1f;
	private bool inverted_index_wagon_need_recalculate = true;
	private string check_train_name = "";
	private int last_block_point_to_check = -1;
	private int last_switch = -1;
	private int last_switch_state = -1;
	private int lastpoint3 = -1;
	private int laststatus = -1;
	private int laststatus_reserve = -1;
	private int laststatus_switch_next_path_reserve = -1;
	private byte electricity_type_last = 255;
	private float dist_to_show_message_about_last_wagons = 0.5f;
	public float decouple_speed_limit = 0.5f;
	/// <summary>
	/// The initializer makes ten slots, but as a public serialized field its size and contents come
	/// from the serialized scene data when the component is loaded.
	/// </summary>
	public GameObject[] minimapFreetrainDisplayTarget = new GameObject[10];
	public int soundSecondaryEngineIndex = -1;
	public bool use_different_wagon_color_multiplier_value;
	public bool use_postprocess_value;

	private void OnApplicationFocus(bool hasFocus) {

	}

	/// <summary>
	/// The identity check means destroying an extra instance does not clear a CTRL that belongs to
	/// another live instance.
	/// </summary>
	private void OnDestroy() {
		if (CTRL == this) {
			CTRL = null;
		}
	}

	/// <summary>
	/// First restore pass. It copies scalars, applies modes, restarts coroutines and, in free hunt
	/// mode, rebuilds targets. It dereferences pathanalizer, dirLight, the connect-free images,
	/// Messages.MES and DataPersistenceManager.DPM without null checks, so all must be set before
	/// loading starts.
	/// </summary>
	public void LoadData(ref GameData data) {
		this.loadedVersion = data.version;
		this.freehunt_target_slots_last_index = data.freehunt_target_slots_last_index;
		this.timer = data.timer;
		this.score = data.score;
		this.scoreLoad = data.score;
		this.score_add = data.score_add;
		this.scoreLoad = this.score;
        this.exeed_length_value = data.exeed_length_value;
        this.day_length_value = data.day_length_value;
        this.speeding_fines_value = data.speeding_fines_value;
		this.timerDouble = this.timer;
		// Crane, breakdown and track damage modes are restored through Messages.MES only in free
		// hunt mode; in other modes these saved flags are not applied here.
		if (this.free_hunt_mode) {
			Messages.MES.SetParamsAfterLoad(data.crane_mode, data.AI_trains_breakdown, data.train_breakdown, data.track_damage_mode);
			if (data.version < 0.834f) { //для загружаемых сохранений с версией до версии, включающей новую систему износа, выключаем режим исходя из прошлой механики
				Messages.MES.disable_track_damage_mode();
				// The null check lets loading continue when no TrackRoughness instance is set.
				if (TrackRoughness.TR != null) {
					TrackRoughness.TR.enabledTrackRoughness = false;
				}
			}
		}
        this.lastActivePassenderTarget = data.lastActivePassenderTarget;
		this.sortType = data.sortType;
		this.timeOfDay = data.timeOfDay;
		this.offsetX = data.offsetX;
		this.offsetY = data.offsetY;
		this.offsetXRain = data.offsetXRain;
		this.offsetYRain = data.offsetYRain;
		this.route = data.route;
		this.routeComplexTask = data.routeComplexTask;
		// When the saved point numbering no longer matches the map, each stored point number is
		// used as an index into pathanalizer.ref_points and replaced by the value found there;
		// e.g. a stored 5 with ref_points[5] equal to 12 becomes 12. A stored number outside
		// ref_points throws IndexOutOfRangeException. Only the route objects are null-checked, so
		// their point arrays must exist.
		if (DataPersistenceManager.DPM.loadPointsReferenceRequired) {
			if (this.route != null) {
				for (int i = 0; i < this.route.point.Length; i++) {
					this.route.point[i] = this.pathanalizer.ref_points[this.route.point[i]];
				}
				for (int j = 0; j < this.route.point_to_reserve.Length; j++) {
					this.route.point_to_reserve[j] = this.pathanalizer.ref_points[this.route.point_to_reserve[j]];
				}
			}
			if (this.routeComplexTask != null) {
				for (int k = 0; k < this.routeComplexTask.point.Length; k++) {
					this.routeComplexTask.point[k] = this.pathanalizer.ref_points[this.routeComplexTask.point[k]];
				}
				for (int l = 0; l < this.routeComplexTask.point_to_reserve.Length; l++) {
					this.routeComplexTask.point_to_reserve[l] = this.pathanalizer.ref_points[this.routeComplexTask.point_to_reserve[l]];
				}
			}
		}
        this.mission_help_state = data.mission_help_state;
		// Runs after the remapping above, so the map is drawn from the new point numbers. As a
		// coroutine on this component it stops if this GameObject is deactivated or the component
		// is destroyed.
		if (this.routeComplexTask != null) {
			base.StartCoroutine(this.pathanalizer.set_route_on_map(this.routeComplexTask));
		}
        // night_mode_value is a setting not read from data here. Any value above 0 applies the
        // saved timeOfDay to materials and lighting once, and only the value 3 also starts the
        // ongoing time-of-day coroutine.
        if (this.night_mode_value > 0) {
            this.SetMaterialsByTimeOfDay(this.timeOfDay, true);
            this.SetTimeOfTheDay(this.timeOfDay);
            this.SetDayLength();
            if (this.night_mode_value == 3) {
                base.StartCoroutine(this.TimeOfTheDayCoroutine());
            }
        }
        // The light's color and intensity are captured before SedimentControl starts, so they hold
        // the values the light had at load time.
        if (this.sediment_mode_value == 1) {
            this.dirLightColorStart = this.dirLight.color;
            this.dirLightIntensityStart = this.dirLight.intensity;
            base.StartCoroutine(this.SedimentControl());
        }
        // StartCoroutine runs the coroutine body up to its first yield at once, so that part
        // executes before check_not_fully_complete_sorting_targets_count is restored on the next
        // lines.
        if (data.check_not_fully_complete_sorting_targets_running) {
			base.StartCoroutine(this.Check_Not_Fully_Complete_Sorting_Targets());
		}
		this.check_not_fully_complete_sorting_targets_count = data.check_not_fully_complete_sorting_targets_count;
		this.cruise_control_speed = data.cruise_control_speed;
		this.cruise_control_enabled = data.cruise_control_enabled;
        // This only switches free disconnect on: a save with false leaves allowFreeDisconnect and
        // the three images in whatever state they already had.
        if (data.allowFreeDisconnect) {
            this.connect_free_image.gameObject.SetActive(true);
            this.connect_free_lamp.gameObject.SetActive(true);
            this.disconnect_status_lamp.gameObject.SetActive(true);
			this.allowFreeDisconnect = true;
        }
		// Set before the free hunt check, so every mode restores the current target index.
		this.currentTarget = data.currentTarget;
		SetExeedStationLength();
        switchcamerapointAfterLoad();

        // Outside free hunt mode loading stops here, so targets keep their existing contents and
        // re_set_targets is not called.
        if (!this.free_hunt_mode) {
			return;
		}
		// Each entry is a new Targets object filled field by field, so no saved target object is
		// shared with the live array.
		this.targets = new Targets[data.targets.Length];
		for (int m = 0; m < this.targets.Length; m++) {
			this.targets[m] = new Targets();
			this.targets[m].type = data.targets[m].type;
			this.targets[m].station = data.targets[m].station;
			this.targets[m].path = data.targets[m].path;
			this.targets[m].start = data.targets[m].start;
			this.targets[m].end = data.targets[m].end;
			this.targets[m].start_checked = data.targets[m].start_checked;
			this.targets[m].end_checked = data.targets[m].end_checked;
			// The string "none" marks a target without an object. Otherwise GameObject.Find looks
			// the object up by name; it returns only active objects and gives null when none
			// matches.
			if (data.targets[m].gameobject_name != "none") {
				this.targets[m].gameobject = GameObject.Find(data.targets[m].gameobject_name);
			}
			this.targets[m].targetString = data.targets[m].targetString;
			this.targets[m].completeTime = data.targets[m].completeTime;
			this.targets[m].timeLimit = data.targets[m].timeLimit;
			this.targets[m].timeLimit2 = data.targets[m].timeLimit2;
			this.targets[m].timeLimit_fluctuation = data.targets[m].timeLimit_fluctuation;
			this.targets[m].train_id = data.targets[m].train_id;
			this.targets[m].wagonForFreetrainReference = data.targets[m].wagonForFreetrainReference;
			this.targets[m].check_free_part = data.targets[m].check_free_part;
			this.targets[m].direction = data.targets[m].direction;
			// Wagon lists are saved as wagon IDs and turned back into TrainCollisionMain
			// references through GetWagonByID. A null ID array leaves the field at its default.
			if (data.targets[m].wagons_tc_wagon_id != null) {
				this.targets[m].wagons_tc = new TrainCollisionMain[data.targets[m].wagons_tc_wagon_id.Length];
				for (int n = 0; n < this.targets[m].wagons_tc.Length; n++) {
					this.targets[m].wagons_tc[n] = GetWagonByID(data.targets[m].wagons_tc_wagon_id[n]);
                }
			}
			if (data.targets[m].wagons_tc_full_wagon_id != null) {
				this.targets[m].wagons_tc_full = new TrainCollisionMain[data.targets[m].wagons_tc_full_wagon_id.Length];
				for (int num = 0; num < this.targets[m].wagons_tc_full.Length; num++) {
					this.targets[m].wagons_tc_full[num] = GetWagonByID(data.targets[m].wagons_tc_full_wagon_id[num]);
				}
			}
		}
		// Called after the targets array has been replaced, so the on-screen arrows work from the
		// rebuilt targets.
		this.signal_arrow_on_screen.re_set_targets();
	}

	/// <summary>
	/// Second restore pass, for state that needs the wagons and the train to exist. Its steps run
	/// in this order: repair signs, train sound, grinder, measure wagon, target train, then the
	/// map-changed notice.
	/// </summary>
	public void LoadDataLate(ref GameData data) {
		for (int i = 0; i < this.ukazatel_pool.Length; i++) {
			// A pool entry gets a repair sign only when its name is a key in the saved dictionary.
			// The value stored under that key is a wagon ID, e.g. an entry saved with 42 is
			// attached to the wagon GetWagonByID(42) returns.
			if (data.ukazatel_enabled.ContainsKey(this.ukazatel_pool[i].name)) {
				this.SetRepairSignToWagon(i, GetWagonByID(data.ukazatel_enabled[this.ukazatel_pool[i].name]));
			}
		}
		this.audiomanager.Switch_Main_Train_Sound();
		// The grinder is only switched on here, so a false flag leaves it as it is. The measure
		// wagon switch below, by contrast, is always applied with the saved value.
		if (data.grinder_status) {
			this.train.EnableGrinder(true);
		}
		this.train.TrackMeasureWagonSwitch(data.measure_wagon_status);
		this.Set_Target_Train_at_Start();
		// After a remapped load, loadedVersion becomes the stored "Version" preference plus
		// 0.0005, so 0.85 gives 0.8505. A missing key gives 0.0005, since GetFloat falls back to
		// 0. A dialog then shows the localized mapchanged text, with an okay button wired to
		// close_dialog_window.
		if (DataPersistenceManager.DPM.loadPointsReferenceRequired) {
			this.loadedVersion = PlayerPrefs.GetFloat("Version") + 0.0005f;
            dialog_window(LocalDictionary.dictionary["mapchanged"], LocalDictionary.dictionary["okay"], "", new UnityEngine.Events.UnityAction(this.close_dialog_window), null, false, true, -1, false);
        }
	}

	// Nested types of controls: the trains JSON has the shape that FreePlay_Menu reads; the materials whose lightness or emission follows the time of day.
	[Serializable]
	public class Trains : FreePlay_Menu.Trains
	{
	}

	/// <summary>
	/// Serializable so Unity can save the MaterialChangedByTimeofDay entries and edit them in the
	/// Inspector.
	/// </summary>
	[Serializable]
	public class TimeOfDayMaterial
	{
		public Material material;
		public bool usesDepth;
		public bool needToSwitchOnOff;
		public int timeCheckType; //0 - station lights time, otherwise station inside lights time
		public int paramToChangeType; //0 - _Opacity, otherwise _Emission
		public float Opacity;
		public Color Emission;
	}
}
